// Stand-in for the web application server that hosts the modules. It loads the [Module] classes of the
// assemblies in its own folder and serves them on the loopback prefix given as its argument:
// /<module name> calls an action or renders a view tag, /download serves the last export's file.
// No sign-in and no pages.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.ws.view.tag;

public class Server
{
    readonly HttpListener _listener = new HttpListener();
    readonly Type[] _modules;
    string _download;

    public static void Main(string[] args)
    {
        var server = new Server(args[0]);
        Console.WriteLine("Listening on " + args[0]);
        server.Run();
    }

    /// <summary>Loads the modules of the program's folder, makes it the current folder and starts listening.</summary>
    public Server(string prefix)
    {
        var folder = Util.Application.GetProgramDirectory();
        Environment.CurrentDirectory = folder;
        var assemblies = Directory.GetFiles(folder, "*.dll").Select(file =>
        {
            try { return Assembly.LoadFrom(file); }
            catch (Exception) { return null; }
        }).Where(a => a != null);
        _modules = ModuleAttribute.Find<object>(assemblies, null)
            .Where(t => typeof(HttpAction).IsAssignableFrom(t) || typeof(ITagHelper).IsAssignableFrom(t)).ToArray();
        _listener.Prefixes.Add(prefix);
        _listener.Start();
    }

    /// <summary>Answers requests one at a time until Stop.</summary>
    public void Run()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = _listener.GetContext(); }
            catch (Exception) { return; }
            try { Answer(context); }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                try { context.Response.StatusCode = 500; } catch (Exception) { }
            }
            finally { context.Response.Close(); }
        }
    }

    public void Stop()
    {
        _listener.Close();
    }

    void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;
        var name = request.Url.AbsolutePath.Trim('/');
        if (name == "download" && _download != null && File.Exists(_download))
        {
            response.ContentType = "application/octet-stream";
            var data = File.ReadAllBytes(_download);
            response.OutputStream.Write(data, 0, data.Length);
            return;
        }
        var type = _modules.FirstOrDefault(t => t.GetCustomAttribute<ModuleAttribute>().Name == name);
        if (type == null)
        {
            response.StatusCode = 404;
            return;
        }
        var module = Activator.CreateInstance(type);
        var tag = module as ITagHelper;
        if (tag != null)
        {
            var html = Encoding.UTF8.GetBytes(Convert.ToString(tag.Process(null)));
            response.ContentType = "text/html; charset=utf-8";
            response.OutputStream.Write(html, 0, html.Length);
            return;
        }
        string file = null;
        if (request.HasEntityBody)
        {
            file = Path.GetTempFileName();
            using (var stream = File.Create(file))
            {
                request.InputStream.CopyTo(stream);
            }
        }
        ((HttpAction)module).Proceed(new RequestParser(request.QueryString, file), null, response);
        if (file != null) File.Delete(file);
        var export = module as IExportAction;
        if (export != null)
        {
            _download = export.FileName;
        }
    }
}
