/*
 * Drives the network setting actions. A CSV keyed by 設定名 is uploaded to ImportNetworkConf, checked
 * by CheckNetworkConf and shown by NewNetworkConf. ApplyNetworkConf then applies it, and
 * SetupNWAgent turns it into one agent copy per key. Each step is a separate request, so a test
 * imports and checks before it applies. Tests inspect only media types, the ErrorRow and
 * ErrorColumn headers, files under pcdata and the HTML of the view tags.
 */
using System;
using System.IO;
using System.Net.Http;
using Xunit;

[Collection("server")]
public class NetworkTests
{
    /// <summary>
    /// Two keys: 1F takes DHCP with both DNS servers, and 2F a fixed wireless address with only a
    /// primary server, so each has blank cells.
    /// </summary>
    static readonly string[] TwoKeys =
    {
        "設定名,IPアドレス無線,DHCP無線,DNSサーバー[Primary],DNSサーバー[Secondary]",
        "1F,,yes,10.0.0.1,10.0.0.2",
        "2F,192.168.1.5,no,10.0.0.1,",
    };
    readonly Host _host;

    public NetworkTests(Host host)
    {
        _host = host;
    }

    /// <summary>
    /// Uploads and checks in one step, returning the CheckNetworkConf answer for its media type and
    /// headers.
    /// </summary>
    HttpResponseMessage Check(params string[] lines)
    {
        _host.Post("ImportNetworkConf", Host.Csv(lines));
        return _host.Get("CheckNetworkConf");
    }

    [Fact]
    public void ImportNetworkConfKeepsTheUploadedFile()
    {
        var csv = Host.Csv(TwoKeys);
        _host.Post("ImportNetworkConf", csv);
        // The upload is kept byte for byte as pcdata/tmpnetwork.csv, Shift_JIS and CRLF included.
        Assert.Equal(csv, File.ReadAllBytes(Host.Pcdata("tmpnetwork.csv")));
    }

    [Fact]
    public void CheckedConfIsShownByNewNetworkConf()
    {
        Assert.Equal("application/x-pclist-import-ok", Host.Type(Check(TwoKeys)));
        Assert.Contains("<td class=\"t_line04 no_img\">2F</td><td class=\"t_line04 no_img\">192.168.1.5</td>", _host.Text("NewNetworkConf"));
    }

    [Fact]
    public void CheckNetworkConfNamesTheError()
    {
        // Error cases in turn: a header named twice, a row with fewer cells than the header, a key
        // repeated on row 4 (the header is row 1), a DHCP value such as maybe in column 2 (counted
        // from 1), and no methods.xml in pcdata/client.
        Assert.Equal("application/x-pclist-import-error-duplicateheader", Host.Type(Check("設定名,DHCP無線,DHCP無線", "1F,yes,no")));
        Assert.Equal("application/x-pclist-import-error-count", Host.Type(Check("設定名,DHCP無線", "1F")));
        var answer = Check("設定名,DHCP無線", "1F,yes", "2F,no", "1F,no");
        Assert.Equal("application/x-pclist-import-error-duplicatekey", Host.Type(answer));
        Assert.Equal("4", string.Join(",", answer.Headers.GetValues("ErrorRow")));
        answer = Check("設定名,DHCP無線", "1F,maybe");
        Assert.Equal("application/x-pclist-import-error-invalid", Host.Type(answer));
        Assert.Equal("2", string.Join(",", answer.Headers.GetValues("ErrorColumn")));
        Host.WithoutMethods(() => Assert.Equal("application/x-pclist-import-error", Host.Type(Check(TwoKeys))));
    }

    [Fact]
    public void ApplyNetworkConfKeepsTheListForCurrentNetworkConf()
    {
        Check(TwoKeys);
        Assert.Equal("application/x-pclist-import-complete", Host.Type(_host.Get("ApplyNetworkConf")));
        // Applying keeps the checked file unchanged as pcdata/network.csv, which
        // CurrentNetworkConf shows, with 1F's empty address as an empty cell.
        Assert.Equal(Host.Csv(TwoKeys), File.ReadAllBytes(Host.Pcdata("network.csv")));
        Assert.Contains("<td class=\"t_line04 no_img\">1F</td><td class=\"t_line04 no_img\"></td><td class=\"t_line04 no_img\">yes</td>", _host.Text("CurrentNetworkConf"));
    }

    [Fact]
    public void SetupNWAgentWritesAnAgentCopyPerKey()
    {
        Check(TwoKeys);
        _host.Get("ApplyNetworkConf");
        var dst = Util.FileUtil.GetTempPath();
        Directory.CreateDirectory(dst);
        // Without dst the null error comes before any copying.
        Assert.Equal("application/x-setup-null-error", Host.Type(_host.Get("SetupNWAgent")));
        Assert.Equal("application/x-setup-success", Host.Type(_host.Get("SetupNWAgent?dst=" + Uri.EscapeDataString(dst))));

        // Each key gets its own agent folder under dst, whose data/initial.xml holds that key's
        // values, the DNS values under their bracket names.
        Assert.True(File.Exists(Path.Combine(dst, "1F", "methods.xml")));
        var initial = File.ReadAllText(Path.Combine(dst, "2F", "data", "initial.xml"));
        Assert.Contains("<Value Name=\"IPアドレス無線\" Method=\"IPアドレス無線\">192.168.1.5</Value>", initial);
        Assert.Contains("<Value Name=\"Primary\">10.0.0.1</Value>", initial);

        // After a successful run the same request answers noconf until a list is applied again.
        Assert.Equal("application/x-setup-noconf-error", Host.Type(_host.Get("SetupNWAgent?dst=" + Uri.EscapeDataString(dst))));

        Check(TwoKeys);
        // The test expects the applied list to be found even though ApplyNetworkConf ran with
        // another current folder.
        Host.FromOtherFolder(() => _host.Get("ApplyNetworkConf"));
        Assert.Equal("application/x-setup-success", Host.Type(_host.Get("SetupNWAgent?dst=" + Uri.EscapeDataString(dst))));
    }

    [Fact]
    public void ExportNetworkGivesTheHeaderOfTheChosenList()
    {
        // The export gives the header row only, wireless columns by default; wired=1 gives the
        // wired ones instead.
        Assert.Equal("networkconf.csv", _host.Text("ExportNetwork"));
        Assert.Equal("設定名,IPアドレス無線,DHCP無線,DNSサーバー[Primary],DNSサーバー[Secondary],", _host.Download());
        _host.Get("ExportNetwork?wired=1");
        Assert.Equal("設定名,IPアドレス有線,DHCP有線,DNSサーバー[Primary],DNSサーバー[Secondary],", _host.Download());
    }
}
