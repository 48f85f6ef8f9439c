extern alias stubs;
using System;
using System.IO;
using MqIISUtil;
using Xunit;
using stubs::Microsoft.Web.Administration;
using stubs::Microsoft.Win32;
using stubs::System.Diagnostics;

// Tests that commit use a server of their own: committed stand-in state lasts for the process.
public class IISManagerTests
{
    private const string Anonymous = "system.webServer/security/authentication/anonymousAuthentication";
    private const string Windows = "system.webServer/security/authentication/windowsAuthentication";

    private static IISManager Web(string server)
    {
        IISManager m = new IISManager();
        m.Init(server);
        m.CreateSite("Web", "/web", 80);
        return m;
    }

    private static Configuration Config(string server) => ServerManager.OpenRemote(server).GetApplicationHostConfiguration();

    [Fact]
    public void InitConnectsToLocalOrNamedServer()
    {
        Web("connect").Commit();
        IISManager m = new IISManager();
        m.Init("connect");
        Assert.Equal(new object[] { "Web" }, m.GetSites());
        m.Init();
        Assert.Empty(m.GetSites());
    }

    [Fact]
    public void SitesByNameAndId()
    {
        IISManager m = Web("");
        Assert.Equal(new object[] { "Web", 1, "Web", "" }, new[] { m.GetSites()[0], m.GetSitesByID()[0], m.GetSiteName(1), m.GetSiteName(2) });
    }

    [Fact]
    public void PoolsAddedUpdatedAndAssigned()
    {
        IISManager m = Web("pools");
        m.CreateApplicationPool("P", "v2.0", true);
        m.CreateApplicationPool("P", "v4.0", false);
        m.AssignSiteAppPool("Web", "P");
        m.Commit();
        ServerManager iis = ServerManager.OpenRemote("pools");
        Assert.Equal(ManagedPipelineMode.Integrated, Assert.Single(iis.ApplicationPools).ManagedPipelineMode);
        Assert.Equal("P", iis.Sites["Web"].Applications["/"].ApplicationPoolName);
    }

    [Fact]
    public void ApplicationsAndVirtualDirectories()
    {
        IISManager m = Web("");
        m.CreateApplication("Web", "A", "/a");
        m.CreateVirtualDirectory("Web", "V", "/v");
        Assert.True(m.ApplicationExists("Web", "A") && m.VirtualDirectoryExists("Web", "V") && m.ApplicationOrVirtualDirectoryExists("Web", "V"));
        Assert.False(m.ApplicationExists("Web", "V") || m.VirtualDirectoryExists("Web", "A") || m.ApplicationOrVirtualDirectoryExists("X", "A"));
        Assert.Equal("/a", m.GetPhysicalPath(1, "A"));
    }

    [Fact]
    public void AuthenticationPerLocation()
    {
        IISManager m = Web("auth");
        m.SetAnonymousUser("Web", "guest", "pw", false);
        m.EnableAnonymousUser("Web/A");
        m.DisableAnonymousUser("Web");
        m.EnableWindowsAuthentication("Web");
        m.DisableWindowsAuthentication("Web/A");
        m.Commit();
        Configuration c = Config("auth");
        Assert.Equal(("guest", "pw"), (m.GetAnonymousUsername(1, ""), m.GetAnonymousPassword(1, "")));
        Assert.Equal(new object[] { true, false, true, false }, new[] { c.GetSection(Anonymous, "Web/A")["enabled"], c.GetSection(Anonymous, "Web")["enabled"], c.GetSection(Windows, "Web")["enabled"], c.GetSection(Windows, "Web/A")["enabled"] });
    }

    [Fact]
    public void DefaultDocumentsAndUrls()
    {
        IISManager m = Web("");
        m.CreateApplication("Web", "A", "/a");
        Assert.Equal(("", "http://localhost:80/A"), (m.GetDefaultDoc(1, "A"), m.GetURL(1, "A", true)));
        Assert.True(m.AddDefaultDocumentToApplication("Web", "A", "b.htm") && m.AddDefaultDocumentToApplication("Web", "A", "a.htm"));
        Assert.False(m.AddDefaultDocumentToApplication("Web", "A", "b.htm"));
        m.AddDefaultDocumentToApplication("Web", "", "c.htm");
        Assert.Equal(new object[] { "a.htm", "b.htm" }, m.GetDefaultDocs(1, "A"));
        Assert.Equal(("a.htm", "http://localhost:80/A/a.htm", "http://localhost:80/A", "http://localhost:80/c.htm"), (m.GetDefaultDoc(1, "A"), m.GetURL(1, "A", true), m.GetURL(1, "A", false), m.GetURL(1, "", true)));
    }

    [Fact]
    public void EnableOverrideAtRootOrSite()
    {
        IISManager m = Web("override");
        m.EnableOverride("x");
        m.EnableOverride("y", "Web");
        m.Commit();
        Configuration c = Config("override");
        Assert.Equal(new[] { OverrideMode.Allow, OverrideMode.Allow, OverrideMode.Inherit }, new[] { c.GetSection("x").OverrideMode, c.GetSection("y", "Web").OverrideMode, c.GetSection("y").OverrideMode });
    }

    [Fact]
    public void CommitKeepsOnlyWhatWasCommitted()
    {
        IISManager m = Web("commit");
        Assert.True(m.Commit());
        m.CreateSite("Later", "/later", 81);
        m.Init("commit");
        Assert.Single(m.GetSites());
        Assert.False(new IISManager().Commit());
    }

    [Fact]
    public void IISVersionAndDefaultUserFromTheRegistry()
    {
        IISManager m = new IISManager();
        Assert.Equal(0, m.GetIISMajorVersion());
        RegistryKey inetStp = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\InetStp");
        inetStp.SetValue("MajorVersion", 6);
        Assert.Equal("IUSR_" + Environment.MachineName, m.GetDefaultWAMUserName());
        inetStp.SetValue("MajorVersion", 7);
        Assert.Equal((7, "IUSR"), (m.GetIISMajorVersion(), m.GetDefaultWAMUserName()));
    }

    [Fact]
    public void W3SVCListedOrNot()
    {
        Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\Spooler");
        Assert.False(new IISManager().IsW3SVCInstalled());
        Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\W3SVC");
        Assert.True(new IISManager().IsW3SVCInstalled());
    }

    [Fact]
    public void ExecuteConfigIISBatRunsTheFileInItsFolder()
    {
        foreach (string file in new[] { "/tmp/config.bat", "config.bat" })
        {
            File.WriteAllText(file, "#!/bin/sh\n[ $PWD = /tmp ]");
            File.SetUnixFileMode(file, UnixFileMode.UserRead | UnixFileMode.UserExecute);
        }
        IISManager m = new IISManager();
        Assert.Equal((true, false, false), (m.ExecuteConfigIISBat("/tmp/config.bat"), m.ExecuteConfigIISBat("config.bat"), m.ExecuteConfigIISBat("missing.bat")));
    }

    [Fact]
    public void EnableLoggingToFileWritesTheTraces()
    {
        IISManager m = Web("");
        m.EnableLoggingToFile("trace.log");
        m.CreateSite("Logged", "/logged", 80);
        Assert.Contains("Created site Logged", File.ReadAllText("trace.log"));
    }

    [Fact]
    public void EnableLoggingToEventLogWritesLinesAndErrors()
    {
        IISManager m = Web("");
        m.EnableLoggingToEventLog();
        m.CreateSite("Evented", "/evented", 80);
        new IISManager().Commit();
        Assert.Contains(new EventLog("Application").Entries, e => (e.Source, e.Message, e.EntryType) == ("MqIISUtil", "Created site Evented", EventLogEntryType.Information));
        Assert.Contains(new EventLog("Application").Entries, e => e.EntryType == EventLogEntryType.Error && e.Message.StartsWith("Commit failed"));
    }
}
