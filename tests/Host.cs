using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The stand-in server, started once in this process on a free loopback port, and what the tests send it.</summary>
public class Host : IDisposable
{
    public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
    readonly Server _server;
    readonly HttpClient _client = new HttpClient();

    public Host()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        _server = new Server("http://127.0.0.1:" + port + "/");
        new Thread(_server.Run) { IsBackground = true }.Start();
        _client.BaseAddress = new Uri("http://127.0.0.1:" + port + "/");
    }

    public HttpResponseMessage Get(string path)
    {
        return _client.GetAsync(path).Result;
    }

    public HttpResponseMessage Post(string path, byte[] body)
    {
        return _client.PostAsync(path, new ByteArrayContent(body)).Result;
    }

    public string Text(string path)
    {
        return Body(Get(path));
    }

    /// <summary>The file of the last export, as the browser downloads it.</summary>
    public string Download()
    {
        return Encoding.UTF8.GetString(Get("download").Content.ReadAsByteArrayAsync().Result).TrimStart('\uFEFF').Replace("\r\n", "\n");
    }

    public static string Body(HttpResponseMessage response)
    {
        return response.Content.ReadAsStringAsync().Result;
    }

    public static string Type(HttpResponseMessage response)
    {
        return response.Content.Headers.ContentType.MediaType;
    }

    /// <summary>A file of the program's pcdata folder.</summary>
    public static string Pcdata(string name)
    {
        return Path.Combine(Folder, "pcdata", name);
    }

    /// <summary>A CSV file as the admin uploads it: Shift_JIS, CRLF lines.</summary>
    public static byte[] Csv(params string[] lines)
    {
        return Encoding.GetEncoding("Shift_JIS").GetBytes(string.Join("\r\n", lines) + "\r\n");
    }

    /// <summary>Sets clientPath in the program's conf/config.ini.</summary>
    public static void ClientPath(string folder)
    {
        File.WriteAllText(Path.Combine(Folder, "conf", "config.ini"), "[Windows]\r\nclientPath=" + folder + "\r\n");
    }

    /// <summary>A new folder holding the agent as SetupAgent deploys it, set as clientPath.</summary>
    public static string Deploy()
    {
        var folder = Util.FileUtil.GetTempPath();
        Util.FileUtil.CopyDirectory(Pcdata("client"), Path.Combine(folder, "client"));
        ClientPath(folder);
        return folder;
    }

    /// <summary>Runs the action with another current folder than the program's, as a host may start the program.</summary>
    public static void FromOtherFolder(Action action)
    {
        Environment.CurrentDirectory = Path.GetTempPath();
        try { action(); }
        finally { Environment.CurrentDirectory = Folder; }
    }

    /// <summary>Runs the action while the program's pcdata/client/methods.xml is missing.</summary>
    public static void WithoutMethods(Action action)
    {
        var methods = Path.Combine(Pcdata("client"), "methods.xml");
        File.Move(methods, methods + ".away");
        try { action(); }
        finally { File.Move(methods + ".away", methods); }
    }

    /// <summary>Imports, checks and applies a PC list; the answer of ApplyPCList.</summary>
    public string ApplyPCList(params string[] lines)
    {
        Post("ImportPCList", Csv(lines));
        Get("CheckPCList");
        return Type(Get("ApplyPCList"));
    }

    public void Dispose()
    {
        _server.Stop();
    }
}

[CollectionDefinition("server")]
public class ServerCollection : ICollectionFixture<Host> { }
