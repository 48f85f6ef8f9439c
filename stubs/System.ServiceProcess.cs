// Stand-in for the Windows service list: the keys under SYSTEM\CurrentControlSet\Services in the stand-in registry.
using System.Linq;
using Microsoft.Win32;

namespace System.ServiceProcess;

public class ServiceController
{
    public string ServiceName { get; private set; }

    public static ServiceController[] GetServices()
    {
        RegistryKey services = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services");
        return (services?.SubKeys.Keys ?? Enumerable.Empty<string>()).Select(name => new ServiceController { ServiceName = name }).ToArray();
    }
}
