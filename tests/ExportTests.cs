/*
 * Checks the CSV exports: the action's body is the export's file name, and the file itself is
 * fetched from /download, where Host.Download drops a UTF-8 BOM and turns CRLF into LF. The
 * constructor deploys a fresh agent folder, applies the two-PC list and adds an Inventory
 * ComputerName to each PC's data file.
 */
using System.IO;
using Xunit;

[Collection("server")]
public class ExportTests
{
    readonly Host _host;
    readonly string _folder;

    /// <summary>Two PCs applied, each data file with the computer name that the agent reports.</summary>
    public ExportTests(Host host)
    {
        _host = host;
        _folder = Host.Deploy();
        _host.ApplyPCList(PCListTests.TwoPCs);
        foreach (var serial in new[] { "SN002", "SN001" })
        {
            var file = PCListTests.DataFile(_folder, serial);
            // Inserting before </Data> gives each file the ComputerName HOST-<serial>, which the
            // inventory and evidence exports show as PC name.
            File.WriteAllText(file, File.ReadAllText(file).Replace("</Data>", "<Inventory><ComputerName>HOST-" + serial + "</ComputerName></Inventory></Data>"));
        }
    }

    [Fact]
    public void ExportPCListGivesEachPCsValues()
    {
        Assert.Equal("pclist.csv", _host.Text("ExportPCList"));
        // The header and every row end with a comma, and empty cells stay empty.
        Assert.Equal("SerialNumber,IPアドレス有線,DHCP有線,コンピューター名,DNSサーバー[Primary],DNSサーバー[Secondary],\n"
            + "SN001,192.168.0.10,no,PC-A,10.0.0.1,10.0.0.2,\nSN002,,yes,PC-B,10.0.0.1,,\n", _host.Download());

        var file = PCListTests.DataFile(_folder, "SN002");
        // A value holding quotes and a comma is written in quotes, with its quotes doubled.
        File.WriteAllText(file, File.ReadAllText(file).Replace("PC-B", "PC \"B\", 2F"));
        _host.Get("ExportPCList");
        Assert.Contains("\nSN002,,yes,\"PC \"\"B\"\", 2F\",10.0.0.1,,\n", _host.Download());

        // Without methods.xml in the agent folder the export answers noprog instead of a file
        // name.
        File.Delete(Path.Combine(_folder, "client", "methods.xml"));
        Assert.Equal("application/x-iosinspector-noprog", Host.Type(_host.Get("ExportPCList")));
    }

    [Fact]
    public void ExportPCInventoryGivesEachPCsName()
    {
        Assert.Equal("inventory.csv", _host.Text("ExportPCInventory"));
        Assert.Equal("シリアル番号,PC名,\nSN001,HOST-SN001,\nSN002,HOST-SN002,\n", _host.Download());
    }

    [Fact]
    public void ExportPCEvidenceGivesEachPCsSettings()
    {
        // The evidence file puts both DNS columns into one cell, separated by a space.
        Assert.Equal("設定結果.csv", _host.Text("ExportPCEvidence"));
        Assert.Equal("シリアル番号,PC名,IPアドレス有線,DHCP有線,コンピューター名,DNSサーバー,\n"
            + "SN001,HOST-SN001,192.168.0.10,no,PC-A,10.0.0.1 10.0.0.2,\nSN002,HOST-SN002,,yes,PC-B,10.0.0.1,\n", _host.Download());
    }
}
