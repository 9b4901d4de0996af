/*
 * Drives the agent actions through the shared Host server by module name, checking only each
 * answer's media type or body. SetupAgent is tested against a temporary smb.conf named by
 * SMB_CONF. ManagementObjectSearcher.Get reads that file on every request, so the share list
 * changes without restarting the server. The licence tests rely on LicenseReader and
 * LicenseChecker refusing every check.
 */
using System;
using System.IO;
using Xunit;

/// <summary>
/// Shares the one Host with the other test classes; the assembly turns off parallel runs, so tests
/// change the program's files one at a time.
/// </summary>
[Collection("server")]
public class AgentTests
{
    readonly Host _host;

    public AgentTests(Host host)
    {
        _host = host;
    }

    /// <summary>
    /// Returns the media type of the SetupAgent answer; query is appended as it stands, so it must
    /// begin with ? and be escaped.
    /// </summary>
    string SetupAgent(string query)
    {
        return Host.Type(_host.Get("SetupAgent" + query));
    }

    [Fact]
    public void SetupAgentCopiesTheAgentIntoAShare()
    {
        var share = Util.FileUtil.GetTempPath();
        var hidden = Util.FileUtil.GetTempPath();
        Directory.CreateDirectory(share);
        var conf = Path.Combine(share, "smb.conf");
        // Get skips [global], leaving [agent] and [admin$]; the test expects folders under hidden,
        // the [admin$] path, to be refused as not shared.
        File.WriteAllText(conf, "[global]\n   workgroup = WORKGROUP\n[agent]\n   path = " + share + "\n[admin$]\n   path = " + hidden + "\n");
        Environment.SetEnvironmentVariable("SMB_CONF", conf);

        // Without dst the answer is the null error; the next four folders are not inside the agent
        // share: an unlisted one, one under admin$, one that climbs out with .., and a sibling
        // whose path only begins with the share's.
        Assert.Equal("application/x-setup-null-error", SetupAgent(""));
        Assert.Equal("application/x-setup-notshared-error", SetupAgent("?dst=" + Uri.EscapeDataString(Util.FileUtil.GetTempPath())));
        Assert.Equal("application/x-setup-notshared-error", SetupAgent("?dst=" + Uri.EscapeDataString(Path.Combine(hidden, "pc"))));
        Assert.Equal("application/x-setup-notshared-error", SetupAgent("?dst=" + Uri.EscapeDataString(Path.Combine(share, "..", "pc"))));
        Assert.Equal("application/x-setup-notshared-error", SetupAgent("?dst=" + Uri.EscapeDataString(share + "x")));

        var dst = Path.Combine(share, "pc");
        // A folder inside the share succeeds, and without src the agent comes from pcdata/client,
        // checked by comparing methods.xml.
        Assert.Equal("application/x-setup-success", SetupAgent("?dst=" + Uri.EscapeDataString(dst)));
        Assert.Equal(File.ReadAllText(Path.Combine(Host.Pcdata("client"), "methods.xml")), File.ReadAllText(Path.Combine(dst, "client", "methods.xml")));

        var src = Util.FileUtil.GetTempPath();
        Directory.CreateDirectory(Path.Combine(src, "client"));
        File.WriteAllText(Path.Combine(src, "client", "agent.txt"), "new agent");
        // With src, the agent comes from src/client instead and lands under dst/client, here the
        // share itself.
        Assert.Equal("application/x-setup-success", SetupAgent("?src=" + Uri.EscapeDataString(src) + "&dst=" + Uri.EscapeDataString(share)));
        Assert.Equal("new agent", File.ReadAllText(Path.Combine(share, "client", "agent.txt")));
    }

    [Fact]
    public void LisenceCheckAnswersExpiredForTheRefusedLicence()
    {
        // The licence reader refuses every check, and the test expects 2 for this serial.
        Assert.Equal("2", _host.Text("LisenceCheck?SerialNumber=SN001"));
    }

    [Fact]
    public void LisenceConsumeAnswersExpiredForTheRefusedLicence()
    {
        Assert.Equal("2", _host.Text("LisenceConsume?SerialNumber=SN001"));
    }

    [Fact]
    public void LinkWindowsIsHiddenWithoutTheWindowsOption()
    {
        // LicenseChecker.CheckOption always returns false, so the view tag is expected to give
        // empty HTML.
        Assert.Equal("", _host.Text("LinkWindows"));
    }
}
