/*
 * Drives the PC list actions through the shared server. ImportPCList keeps an upload, and
 * CheckPCList validates it against the agent at clientPath. NewPCList and CurrentPCList render the
 * checked and applied lists as HTML. ApplyPCList writes one XML data file per serial into the
 * agent's data folder, which the Count, Register and Clear actions read or remove. Most tests call
 * Host.Deploy first so that clientPath names a fresh agent copy, and Host.ApplyPCList runs import,
 * check and apply as three requests in that order.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Xunit;

[Collection("server")]
public class PCListTests
{
    /// <summary>
    /// Keyed by シリアル番号; SN002 has no wired address and no secondary DNS, so the rows are blank in
    /// different cells. ExportTests applies this list too.
    /// </summary>
    internal static readonly string[] TwoPCs =
    {
        "シリアル番号,IPアドレス有線,DHCP有線,コンピューター名,DNSサーバー[Primary],DNSサーバー[Secondary]",
        "SN001,192.168.0.10,no,PC-A,10.0.0.1,10.0.0.2",
        "SN002,,yes,PC-B,10.0.0.1,",
    };
    readonly Host _host;

    public PCListTests(Host host)
    {
        _host = host;
    }

    /// <summary>
    /// A PC's data file is the SHA-1 of the serial's UTF-8 bytes under client/data: BitConverter
    /// gives 20 byte pairs such as 0A-1B, and dropping the dashes leaves 40 uppercase hex digits
    /// before .xml.
    /// </summary>
    internal static string DataFile(string folder, string serial)
    {
        var hash = BitConverter.ToString(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(serial))).Replace("-", "");
        return Path.Combine(folder, "client", "data", hash + ".xml");
    }

    [Fact]
    public void CountPCListIsZeroWithoutPCs()
    {
        // A fresh deploy has no data files, so the count is 0 whatever earlier tests applied.
        Host.Deploy();
        Assert.Equal("0", _host.Text("CountPCList"));
    }

    [Fact]
    public void ImportPCListKeepsTheUploadedFile()
    {
        var csv = Host.Csv(TwoPCs);
        _host.Post("ImportPCList", csv);
        // The upload is kept byte for byte as pcdata/tmplist.csv.
        Assert.Equal(csv, File.ReadAllBytes(Host.Pcdata("tmplist.csv")));
    }

    [Fact]
    public void CheckedListIsShownByNewPCList()
    {
        Host.Deploy();
        _host.Post("ImportPCList", Host.Csv(TwoPCs));
        Assert.Equal("application/x-pclist-import-ok", Host.Type(_host.Get("CheckPCList")));
        // A passing check also leaves pcdata/tmp2list.csv.
        Assert.True(File.Exists(Host.Pcdata("tmp2list.csv")));

        var table = _host.Text("NewPCList");
        Assert.Contains(">SN001</td><td class=\"t_line04 no_img\" title=\"192.168.0.10\">", table);
        Assert.Contains(">SN002</td>", table);
    }

    [Fact]
    public void CheckPCListNamesTheError()
    {
        Func<string[], HttpResponseMessage> check = lines =>
        {
            _host.Post("ImportPCList", Host.Csv(lines));
            return _host.Get("CheckPCList");
        };
        // An empty clientPath gives noclient, and the test expects tmplist.csv to be gone
        // afterwards.
        Host.ClientPath("");
        var answer = check(TwoPCs);
        Assert.Equal("application/x-pclist-import-error-noclient", Host.Type(answer));
        Assert.False(File.Exists(Host.Pcdata("tmplist.csv")));

        Host.Deploy();
        // With no upload left from the noclient case, a check answers none.
        Assert.Equal("application/x-pclist-import-none", Host.Type(_host.Get("CheckPCList")));
        Host.WithoutMethods(() => Assert.Equal("application/x-pclist-import-error", Host.Type(check(TwoPCs))));
        // count: a row with more cells than the header.
        Assert.Equal("application/x-pclist-import-error-count", Host.Type(check(new[] { "シリアル番号,DHCP有線", "SN1,yes,x" })));
        // duplicatekey: SN1 again on row 3, counting the header as row 1; ErrorSerial names the
        // repeated key.
        answer = check(new[] { "シリアル番号,DHCP有線", "SN1,yes", "SN1,no" });
        Assert.Equal("application/x-pclist-import-error-duplicatekey", Host.Type(answer));
        Assert.Equal("3", answer.Headers.GetValues("ErrorRow").Single());
        Assert.Equal("SN1", answer.Headers.GetValues("ErrorSerial").Single());

        // invalid: ErrorColumn counts from 1, and the body names that column's header.
        answer = check(new[] { "シリアル番号,DHCP有線,DHCP無線", "SN1,yes,maybe" });
        Assert.Equal("application/x-pclist-import-error-invalid", Host.Type(answer));
        Assert.Equal("3", answer.Headers.GetValues("ErrorColumn").Single());
        Assert.Equal("DHCP無線", Host.Body(answer));

        // constraint: the body gives a number, 0 for DHCP有線 no with an empty wired address and 1
        // for a wireless address with DHCP無線 YES, which passes as a value rather than giving
        // invalid.
        answer = check(new[] { "シリアル番号,IPアドレス有線,DHCP有線", "SN1,,no" });
        Assert.Equal("application/x-pclist-import-error-constraint", Host.Type(answer));
        Assert.Equal("0", Host.Body(answer));
        answer = check(new[] { "シリアル番号,IPアドレス無線,DHCP無線", "SN1,10.0.0.5,YES" });
        Assert.Equal("1", Host.Body(answer));

        // toomany: a row with an empty serial together with a PC row; after the failed check,
        // ApplyPCList answers error.
        answer = check(new[] { "シリアル番号,DHCP有線", ",yes", "SN1,no" });
        Assert.Equal("application/x-pclist-import-error-toomany", Host.Type(answer));
        Assert.Equal("application/x-pclist-import-error", Host.Type(_host.Get("ApplyPCList")));
    }

    [Fact]
    public void ApplyPCListWritesOneDataFilePerPC()
    {
        var folder = Host.Deploy();
        Assert.Equal("application/x-pclist-import-complete", _host.ApplyPCList(TwoPCs));

        // Values are stored under short names, such as Name for コンピューター名 and Secondary for the
        // second DNS server.
        var data = File.ReadAllText(DataFile(folder, "SN001"));
        Assert.Contains("<Serial>SN001</Serial>", data);
        Assert.Contains("<Value Name=\"Name\">PC-A</Value>", data);
        Assert.Contains("<Value Name=\"Secondary\">10.0.0.2</Value>", data);
        Assert.True(File.Exists(DataFile(folder, "SN002")));
        // items lists each applied column once as name_0;name, with both DNS columns merged under
        // DNSサーバー.
        Assert.Equal(new[] { "IPアドレス有線_0;IPアドレス有線", "DHCP有線_0;DHCP有線", "コンピューター名_0;コンピューター名", "DNSサーバー_0;DNSサーバー" },
            File.ReadAllLines(Host.Pcdata("items")));
    }

    [Fact]
    public void CommonListWritesTheCommonFile()
    {
        var folder = Host.Deploy();
        // A row with an empty serial applies to every PC: NewPCList shows it as すべて, ApplyPCList
        // writes common.xml rather than a per-serial file, and CountPCList stays 0.
        _host.Post("ImportPCList", Host.Csv("シリアル番号,DHCP有線", ",yes"));
        _host.Get("CheckPCList");
        Assert.Contains(">すべて</td><td class=\"t_line04 no_img\" title=\"yes\">yes</td>", _host.Text("NewPCList"));
        _host.Get("ApplyPCList");

        Assert.Contains("<Common>true</Common>", File.ReadAllText(Path.Combine(folder, "client", "data", "common.xml")));
        Assert.Contains("<td class=\"t_line01 no_img\">すべて</td><td class=\"t_line01 no_img\">-</td><td class=\"t_line04 no_img\" title=\"yes\">yes</td>",
            _host.Text("CurrentPCList"));
        Assert.Equal("0", _host.Text("CountPCList"));
    }

    [Fact]
    public void CurrentPCListShowsTheAppliedPCsAndWhatIsDone()
    {
        var folder = Host.Deploy();
        _host.ApplyPCList(TwoPCs);
        var file = DataFile(folder, "SN002");
        // Marks SN002 done and gives it an Inventory name with markup; the table should show ○ for
        // done and keep the name escaped.
        File.WriteAllText(file, File.ReadAllText(file).Replace("</Data>", "<Done>true</Done><Inventory><ComputerName>&lt;b&gt;</ComputerName></Inventory></Data>"));

        var table = _host.Text("CurrentPCList");
        Assert.Contains("<th class=\"t_top\" width=\"180\" title=\"シリアル番号\">シリアル番号</th>", table);
        Assert.Contains("<th class=\"t_top\" width=\"130\" title=\"DNSサーバー[Secondary]\">", table);
        Assert.Contains("<td class=\"t_line01 no_img\">SN001</td><td class=\"t_line01 no_img\"></td><td class=\"t_line04 no_img\" title=\"192.168.0.10\">192.168.0.10</td>"
            + "<td class=\"t_line04 no_img\" title=\"no\">no</td><td class=\"t_line04 no_img\" title=\"PC-A\">PC-A</td>"
            + "<td class=\"t_line04 no_img\" title=\"10.0.0.1\">10.0.0.1</td><td class=\"t_line04 no_img\" title=\"10.0.0.2\">10.0.0.2</td>", table);
        Assert.Contains("<td class=\"t_line02 no_img\">○</td><td class=\"t_line01 no_img\">SN002</td><td class=\"t_line01 no_img\">&lt;b&gt;</td>", table);
        Assert.Equal("2", _host.Text("CountPCList"));
        Assert.Equal("1", _host.Text("CountDonePCList"));

        // A clientPath with no agent gives a successful, empty answer rather than an error.
        Host.ClientPath(Util.FileUtil.GetTempPath());
        var empty = _host.Get("CurrentPCList");
        Assert.True(empty.IsSuccessStatusCode);
        Assert.Equal("", Host.Body(empty));
    }

    [Fact]
    public void PCRegisterActionAnswersARegisteredPC()
    {
        Host.Deploy();
        _host.Get("ClearPCList");
        // Clearing first makes the registration state start empty, and applying from another
        // current folder checks that the list is still found.
        Host.FromOtherFolder(() => _host.ApplyPCList(TwoPCs));
        // An empty pcdata/SN001.txt marks SN001 as registered; PCRegisterAction then answers its
        // values as tab-separated CRLF lines, while SN002 gets 0.
        File.WriteAllText(Host.Pcdata("SN001.txt"), "");

        Assert.Equal("IPアドレス有線\t192.168.0.10\r\nDHCP有線\tno\r\nコンピューター名\tPC-A\r\nDNSサーバー[Primary]\t10.0.0.1\r\nDNSサーバー[Secondary]\t10.0.0.2\r\n",
            _host.Text("PCRegisterAction?SerialNumber=SN001"));
        Assert.Equal("0", _host.Text("PCRegisterAction?SerialNumber=SN002"));
        File.Delete(Host.Pcdata("SN001.txt"));
    }

    [Fact]
    public void ClearPCListDeletesTheDataFilesAndTheSavedList()
    {
        var folder = Host.Deploy();
        _host.ApplyPCList(TwoPCs);
        File.WriteAllText(Host.Pcdata("SN001.txt"), "");
        _host.Get("ClearPCList");

        Assert.False(File.Exists(DataFile(folder, "SN001")));
        Assert.False(File.Exists(DataFile(folder, "SN002")));
        Assert.Equal("0", _host.Text("CountPCList"));
        // After clearing, the registered serial answers 1 instead of its values.
        Assert.Equal("1", _host.Text("PCRegisterAction?SerialNumber=SN001"));
        // Removes the marker so that later tests start without a registered PC.
        File.Delete(Host.Pcdata("SN001.txt"));
    }
}
