using System;
using System.IO;
using System.Linq;
using Microsoft.Web.Administration;
using MqIISUtil;
using Xunit;

// The IIS stand-in keeps its state for the whole run, so each test uses a server of its own.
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

    private static ConfigurationSection Section(string server, string path, string location = "") => ServerManager.OpenRemote(server).GetApplicationHostConfiguration().GetSection(path, location);

    /// <summary>
    /// Lists each pool as Name:Runtime:Pipeline, then each application of the first site as
    /// Path:Pool followed by its virtual directories past the root; for example
    /// "/Shop:ShopPool/Images" is /Shop in ShopPool with an extra /Images, and "/:" is the root
    /// with no pool.
    /// </summary>
    private static string State(string server)
    {
        ServerManager iis = ServerManager.OpenRemote(server);
        return string.Join(" ", iis.ApplicationPools.Select(p => p.Name + ":" + p.ManagedRuntimeVersion + ":" + p.ManagedPipelineMode).Concat(iis.Sites[0].Applications.Select(a => a.Path + ":" + a.ApplicationPoolName + string.Concat(a.VirtualDirectories.Skip(1).Select(d => d.Path)))));
    }

    [Fact]
    public void InitConnectsCommitsAndListsSitesAndPools()
    {
        IISManager m = new IISManager();
        // Commit is expected to fail before any Init.
        Assert.False(m.Commit());
        Web("sites");
        m.Init("sites");
        m.CreateApplicationPool("P", "v2.0", true);
        // The expected state holds one pool P with v4.0 and Integrated, so creating an existing
        // pool again takes the second call's settings.
        m.CreateApplicationPool("P", "v4.0", false);
        m.AssignSiteAppPool("Web", "P");
        // An unknown site ID is expected to give an empty name.
        Assert.Equal(new object[] { "Web", 1, "Web", "", "P:v4.0:Integrated /:P", true }, new[] { m.GetSites()[0], m.GetSitesByID()[0], m.GetSiteName(1), m.GetSiteName(2), State("sites"), m.Commit() });
        m.Init();
        // No test creates sites on the default server, so its list is empty.
        Assert.Empty(m.GetSites());
    }

    [Fact]
    public void ApplicationsDirectoriesDocumentsAndUrls()
    {
        IISManager m = Web("apps");
        m.CreateApplication("Web", "A", "/a");
        m.CreateVirtualDirectory("Web", "V", "/v");
        // Adding b.htm a second time is expected to return false, and a virtual directory does not
        // count as an application.
        Assert.Equal(new[] { true, true, true, false, false, true, true, false }, new[] { m.ApplicationExists("Web", "A"), m.VirtualDirectoryExists("Web", "V"), m.ApplicationOrVirtualDirectoryExists("Web", "V"), m.ApplicationExists("Web", "V"), m.ApplicationOrVirtualDirectoryExists("X", "A"), m.AddDefaultDocumentToApplication("Web", "", "b.htm"), m.AddDefaultDocumentToApplication("Web", "", "a.htm"), m.AddDefaultDocumentToApplication("Web", "", "b.htm") });
        // Default documents went to the root, so A has none; the root URL is expected to end in
        // a.htm, the document added last.
        Assert.Equal(("/a", "", "http://localhost:80/a.htm", "http://localhost:80/A"), (m.GetPhysicalPath(1, "A"), m.GetDefaultDoc(1, "A"), m.GetURL(1, "", true), m.GetURL(1, "A", true)));
    }

    [Fact]
    public void AnonymousUserAndOverridePerLocation()
    {
        IISManager m = Web("auth");
        m.SetAnonymousUser("Web", "guest", "pw", false);
        m.DisableAnonymousUser("Web");
        m.EnableOverride("x", "Web");
        // The password is expected to survive disabling; the override is set only at location Web,
        // so the global section x keeps the default Inherit.
        Assert.Equal(new object[] { "pw", false, OverrideMode.Allow, OverrideMode.Inherit }, new[] { m.GetAnonymousPassword(1, ""), Section("auth", Anonymous, "Web")["enabled"], Section("auth", "x", "Web").OverrideMode, Section("auth", "x").OverrideMode });
    }

    [Fact]
    public void ExecuteConfigIISBatRunsTheFileInItsFolderAndLogsFailures()
    {
        // The script succeeds only if its working directory is /tmp, so a true result shows it was
        // run from its own folder.
        File.WriteAllText("/tmp/config.bat", "#!/bin/sh\n[ $PWD = /tmp ]");
        File.SetUnixFileMode("/tmp/config.bat", UnixFileMode.UserRead | UnixFileMode.UserExecute);
        IISManager m = new IISManager();
        m.EnableLoggingToFile("trace.log");
        // /bin/false exits with a non-zero code and missing.bat does not exist, so both are
        // expected to return false.
        Assert.Equal((true, false, false), (m.ExecuteConfigIISBat("/tmp/config.bat"), m.ExecuteConfigIISBat("/bin/false"), m.ExecuteConfigIISBat("missing.bat")));
        Assert.Contains("missing.bat: ", File.ReadAllText("trace.log"));
    }

    [Fact]
    public void SetupFileApplied()
    {
        IISManager m = Web("setup");
        m.CreateApplication("Web", "OldShop", "/old");
        m.ReadConfigAndCommit("setup.xml");
        // OldShop, created just before, is expected to be gone once the file is applied.
        Assert.Equal("ShopPool:v4.0:Classic WorkerPool1:v4.0:Integrated WorkerPool2:v4.0:Integrated /: /Shop:ShopPool/Images /Worker1:WorkerPool1 /Worker2:WorkerPool2", State("setup"));
        // Windows authentication at Web/Worker1 is expected to stay unset, so its value reads as
        // null.
        Assert.Equal(new object[] { OverrideMode.Allow, "shopguest", true, true, null, "index.htm" }, new object[] { Section("setup", Anonymous).OverrideMode, m.GetAnonymousUsername(1, "Shop"), Section("setup", Anonymous, "Web/Shop")["enabled"], Section("setup", Windows, "Web/Shop")["enabled"], Section("setup", Windows, "Web/Worker1")["enabled"], m.GetDefaultDoc(1, "Shop") });
    }

    [Fact]
    public void ReadVDInfoSetsUpWhatWriteConfigSaves()
    {
        Web("read");
        File.WriteAllText("read.xml", "<MqIISConfig><ServerName>read</ServerName></MqIISConfig>");
        IISManager m = new IISManager();
        m.ReadConfig("read.xml");
        // Instances = 2 is expected to yield applications B1 and B2.
        MqApplication b = new MqApplication { Name = "B", SiteID = 1, AppPoolName = "P", Instances = 2, WindowsAuthentication = false };
        m.ReadVDInfo(b, true);
        b.Name = "C";
        b.AppPoolName = "Q";
        // The same object is changed and passed again; the saved names "B C" show the first entry
        // kept B, and only pool P, not Q, is expected to exist.
        m.ReadVDInfo(b);
        m.WriteConfig("written.xml");
        MqIISConfig written = XMLHelper.DeserializeObject<MqIISConfig>(File.ReadAllText("written.xml"));
        // The first byte being '<' means the file starts with the XML itself, with no byte-order
        // mark before it.
        Assert.Equal(((byte)'<', "read", "B C", "P:v4.0:Integrated /: /B1:P /B2:P /C1:Q /C2:Q", false), (File.ReadAllBytes("written.xml")[0], written.ServerName, string.Join(" ", written.MqApplications.Select(a => a.Name)), State("read"), Section("read", Windows, "Web/C2")["enabled"]));
    }
}
