// Stand-in for the Windows registry: in memory and empty at start, so IIS is not installed.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Win32;

public static class Registry
{
    public static readonly RegistryKey LocalMachine = new RegistryKey();
}

public class RegistryKey
{
    internal readonly Dictionary<string, RegistryKey> SubKeys = new Dictionary<string, RegistryKey>();
    private readonly Dictionary<string, object> values = new Dictionary<string, object>();

    public RegistryKey OpenSubKey(string name) => name.Split('\\').Aggregate(this, (key, part) => key != null && key.SubKeys.TryGetValue(part, out RegistryKey sub) ? sub : null);
    public RegistryKey CreateSubKey(string subkey) => subkey.Split('\\').Aggregate(this, (key, part) => key.SubKeys.ContainsKey(part) ? key.SubKeys[part] : key.SubKeys[part] = new RegistryKey());
    public object GetValue(string name) => this.values.TryGetValue(name, out object value) ? value : null;
    public void SetValue(string name, object value) => this.values[name] = value;
}
