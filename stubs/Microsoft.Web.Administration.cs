// Stand-in for IIS's configuration API: one live state in memory per server name.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Web.Administration;

public enum ManagedPipelineMode { Integrated, Classic }
public enum OverrideMode { Inherit, Allow }

public class ServerManager
{
    private static readonly Dictionary<string, Host> hosts = new Dictionary<string, Host>();
    private readonly Host host;

    public ServerManager() : this("")
    {
    }

    private ServerManager(string serverName) => this.host = ConfigurationElement.Get(hosts, serverName);

    /// <summary>
    /// Connects to no machine, unlike the real ServerManager: it only picks the in-memory state
    /// kept under that name in a static dictionary, so every manager opened with the same name
    /// shares one state.
    /// </summary>
    public static ServerManager OpenRemote(string serverName) => new ServerManager(serverName);
    public SiteCollection Sites => this.host.Sites;
    public ApplicationPoolCollection ApplicationPools => this.host.ApplicationPools;
    public Configuration GetApplicationHostConfiguration() => this.host.Configuration;

    /// <summary>
    /// Does nothing here, whereas the real ServerManager writes pending changes to the
    /// configuration files; in this stub every change is live as soon as it is made.
    /// </summary>
    public void CommitChanges()
    {
    }

    private class Host
    {
        public SiteCollection Sites = new SiteCollection();
        public ApplicationPoolCollection ApplicationPools = new ApplicationPoolCollection();
        public Configuration Configuration = new Configuration();
    }
}

public class Configuration
{
    internal Dictionary<string, ConfigurationSection> Sections = new Dictionary<string, ConfigurationSection>();

    public ConfigurationSection GetSection(string sectionPath) => this.GetSection(sectionPath, "");
    public ConfigurationSection GetSection(string sectionPath, string locationPath) => ConfigurationElement.Get(this.Sections, locationPath + "|" + sectionPath);
}

public class ConfigurationSection : ConfigurationElement
{
    public OverrideMode OverrideMode;
}

public class ConfigurationElement
{
    internal Dictionary<string, object> Attributes = new Dictionary<string, object>();
    internal Dictionary<string, ConfigurationElementCollection> Collections = new Dictionary<string, ConfigurationElementCollection>();

    public object this[string attributeName]
    {
        get => this.Attributes.TryGetValue(attributeName, out object value) ? value : null;
        set => this.Attributes[attributeName] = value;
    }

    public ConfigurationElementCollection GetCollection(string collectionName) => Get(this.Collections, collectionName);

    internal static T Get<T>(Dictionary<string, T> items, string key) where T : new()
    {
        if (!items.ContainsKey(key))
            items[key] = new T();
        return items[key];
    }
}

public class ConfigurationElementCollection : List<ConfigurationElement>
{
    /// <summary>
    /// The tag name is ignored and the new element has no schema, unlike the real collection, which
    /// builds an element of the named tag.
    /// </summary>
    public ConfigurationElement CreateElement(string elementTagName) => new ConfigurationElement();
    public void AddAt(int index, ConfigurationElement element) => this.Insert(index, element);
}

public class SiteCollection : List<Site>
{
    public Site this[string name] => this.Find(s => s.Name == name);

    public void Add(string name, string physicalPath, int port) => this.Add(new Site
    {
        Name = name,
        Id = this.Select(s => s.Id).DefaultIfEmpty().Max() + 1,
        Bindings = { new Binding { Protocol = "http", BindingInformation = "*:" + port + ":" } },
        Applications = { { "/", physicalPath } },
    });
}

public class Site
{
    public string Name;
    public long Id;
    public ApplicationCollection Applications = new ApplicationCollection();
    public List<Binding> Bindings = new List<Binding>();
}

public class Binding
{
    public string Protocol, BindingInformation;
}

public class ApplicationCollection : List<Application>
{
    public Application this[string path] => this.Find(a => a.Path == path);
    public void Add(string path, string physicalPath) => this.Add(new Application { Path = path, VirtualDirectories = { { "/", physicalPath } } });
}

public class Application
{
    public string Path, ApplicationPoolName;
    public VirtualDirectoryCollection VirtualDirectories = new VirtualDirectoryCollection();
}

public class VirtualDirectoryCollection : List<VirtualDirectory>
{
    public VirtualDirectory this[string path] => this.Find(d => d.Path == path);
    public void Add(string path, string physicalPath) => this.Add(new VirtualDirectory { Path = path, PhysicalPath = physicalPath });
}

public class VirtualDirectory
{
    public string Path, PhysicalPath;
}

public class ApplicationPoolCollection : List<ApplicationPool>
{
    public ApplicationPool this[string name] => this.Find(p => p.Name == name);

    public ApplicationPool Add(string name)
    {
        this.Add(new ApplicationPool { Name = name });
        return this.Last();
    }
}

public class ApplicationPool
{
    public string Name, ManagedRuntimeVersion;
    public ManagedPipelineMode ManagedPipelineMode;
}
