// Stand-in for the server framework (jp.co.belnoria.ws): the module attribute, the action and view tag
// contracts and the request that the server hands to an action. Only what src/ calls.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Principal;

namespace jp.co.belnoria.ws
{
    /// <summary>Marks a class that the server loads and finds by Name.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ModuleAttribute : Attribute
    {
        public string Name { get; set; }
        public bool requireAuth { get; set; } = true;

        /// <summary>The concrete classes of the given assemblies that are marked with this name and derive from T.</summary>
        internal static IEnumerable<Type> Find<T>(IEnumerable<Assembly> assemblies, string name)
        {
            foreach (var assembly in assemblies)
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                catch (Exception) { continue; }
                foreach (var type in types)
                {
                    var module = type.GetCustomAttribute<ModuleAttribute>(false);
                    if (module != null && (name == null || module.Name == name) && !type.IsAbstract && typeof(T).IsAssignableFrom(type))
                        yield return type;
                }
            }
        }
    }
}

namespace jp.co.belnoria.ws.controller
{
    public interface HttpAction
    {
        void Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response);
    }

    /// <summary>An action whose answer is a file that the server serves afterwards.</summary>
    public interface IExportAction
    {
        string FileName { get; }
    }

    public class RequestParser
    {
        readonly NameValueCollection _parameters;

        public RequestParser(NameValueCollection parameters, string file)
        {
            _parameters = parameters;
            File = file;
        }

        /// <summary>The uploaded file, saved to a temporary path; null when the request carries none.</summary>
        public string File { get; }

        public string GetParameter(string name)
        {
            return _parameters[name];
        }
    }
}

namespace jp.co.belnoria.ws.view.tag
{
    /// <summary>A view tag: Process gives the HTML fragment of a page.</summary>
    public interface ITagHelper
    {
        object Process(object obj);
    }
}
