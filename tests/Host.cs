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
        return Get(path).Content.ReadAsStringAsync().Result;
    }

    public void Dispose()
    {
        _server.Stop();
    }
}

[CollectionDefinition("server")]
public class ServerCollection : ICollectionFixture<Host> { }
