// Stand-in for the server's utility library (namespace Util): program folder, files, XSLT, INI files and
// DataContract files. Only what src/ calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Xsl;

namespace Util
{
    public static class Application
    {
        /// <summary>The folder of the running program.</summary>
        public static string GetProgramDirectory()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }
    }

    public static class FileUtil
    {
        /// <summary>A new, not yet created folder path under the system's temporary folder.</summary>
        public static string GetTempPath()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        }

        /// <summary>Copies the folder's files and subfolders into dst, creating it and overwriting files.</summary>
        public static void CopyDirectory(string src, string dst)
        {
            Directory.CreateDirectory(dst);
            foreach (var file in Directory.GetFiles(src))
            {
                File.Copy(file, Path.Combine(dst, Path.GetFileName(file)), true);
            }
            foreach (var dir in Directory.GetDirectories(src))
            {
                CopyDirectory(dir, Path.Combine(dst, Path.GetFileName(dir)));
            }
        }

        /// <summary>The files of the folder that match the pattern; none when the folder is missing.</summary>
        public static IEnumerable<FileInfo> GetFiles(string path, string pattern, bool recursive)
        {
            if (!Directory.Exists(path))
            {
                return new FileInfo[0];
            }
            return new DirectoryInfo(path).GetFiles(pattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        }
    }

    public static class XML
    {
        /// <summary>Transforms the XML stream by the XSLT file and returns the output as text.</summary>
        public static string XslTransformToString(Stream input, string xsltfile, XsltArgumentList arguments = null)
        {
            var xslt = new XslCompiledTransform();
            xslt.Load(xsltfile);
            using (var reader = XmlReader.Create(input))
            using (var writer = new StringWriter())
            {
                xslt.Transform(reader, arguments, writer);
                return writer.ToString();
            }
        }
    }

    public static class Ini
    {
        /// <summary>The value of key in [section]; empty for a missing file, section or key. The file may be a Windows path.</summary>
        public static string Read(string section, string key, string filename)
        {
            var entry = Entries(filename.Replace('\\', Path.DirectorySeparatorChar)).FirstOrDefault(e => string.Equals(e.Item1, section, StringComparison.OrdinalIgnoreCase)
                && string.Equals(e.Item2, key, StringComparison.OrdinalIgnoreCase));
            return entry == null ? string.Empty : entry.Item3;
        }

        /// <summary>The file's key = value lines with their section; none for a missing file.</summary>
        internal static IEnumerable<Tuple<string, string, string>> Entries(string filename)
        {
            string[] lines;
            try { lines = File.ReadAllLines(filename); }
            catch (FileNotFoundException) { yield break; }
            catch (DirectoryNotFoundException) { yield break; }
            string section = null;
            foreach (var raw in lines)
            {
                var line = raw.Trim();
                var eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (eq > 0 && section != null)
                {
                    yield return Tuple.Create(section, line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
                }
            }
        }
    }

    public static class Serializer<T> where T : class
    {
        /// <summary>Writes the object to the file by its data contract.</summary>
        public static void Serialize2(T obj, string file)
        {
            using (var stream = new FileStream(file, FileMode.Create, FileAccess.Write))
            {
                new DataContractSerializer(typeof(T)).WriteObject(stream, obj);
            }
        }

        /// <summary>Reads the object from the file by its data contract; null when the file is missing.</summary>
        public static T Deserialize2(string file)
        {
            try
            {
                using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    return (T)new DataContractSerializer(typeof(T)).ReadObject(stream);
                }
            }
            catch (FileNotFoundException) { return null; }
            catch (DirectoryNotFoundException) { return null; }
        }
    }
}
