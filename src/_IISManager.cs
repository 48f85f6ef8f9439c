/*
 * Lets COM clients set up IIS: it creates sites, application pools, applications and virtual
 * directories, sets authentication, default documents and section overrides, and reads back paths,
 * users and URLs. Init or Init(ServerName) must run first, because most calls go through the
 * ServerManager it creates. ReadConfig loads an MqIISConfig from an XML file and applies it
 * through the private SetUp overloads. ReadVDInfo adds single entries to that same config, and
 * WriteConfig saves it back. Trace output reaches the listeners that EnableLoggingToFile and
 * EnableLoggingToEventLog add.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Microsoft.Web.Administration;
using System.ServiceProcess;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace MqIISUtil
{
    #region interface definition

    /// <summary>
    /// Default COM interface for the IIS manager
    /// </summary>
    [Guid("676EC7CA-009E-493E-9F41-4647B9BB5A7D"), ComVisible(true),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface _IISManager
    {
        [DispId(1)]
        void AssignSiteAppPool(string SiteName, string ApplicationPoolName);
        [DispId(2)]
        void CreateApplication(string SiteName, string ApplicationName, string PhysicalPath);
        [DispId(3)]
        void CreateApplicationPool(string ApplicationPoolName, string RuntimeVerion, bool IsClassic);
        [DispId(4)]
        void CreateSite(string SiteName, string PhysicalLocation, int Port);
        [DispId(5)]
        void CreateVirtualDirectory(string SiteName, string VirtualDirectoryName, string VirtualDirectoryPhysicalLocation);
        [DispId(6)]
        void EnableOverride(string Configuartion);
        /// <summary>
        /// This form scopes the override to a site location; the one-argument form, which
        /// ReadConfig uses, sets it on the server-wide section.
        /// </summary>
        [DispId(7)]
        void EnableOverride(string Configuartion, string SiteName);
        [DispId(8)]
        object[] GetSites();
        [DispId(9)]
        bool Commit();
        [DispId(10)]
        void SetAnonymousUser(string Location, string Username, string Password, bool PasswordEncrytped);
        [DispId(11)]
        void EnableAnonymousUser(string Location);
        [DispId(12)]
        void DisableAnonymousUser(string Location);
        [DispId(13)]
        void EnableWindowsAuthentication(string Location);
        [DispId(14)]
        void DisableWindowsAuthentication(string Location);
        [DispId(15)]
        void ReadConfig(string ConfigPathFileName);
        [DispId(16)]
        void Init();
        [DispId(17)]
        void Init(string ServerName);
        [DispId(18)]
        int GetIISMajorVersion();
        [DispId(19)]
        void ReadVDInfo(object mqVDInfoClassObj, bool CreateAppPool = false);
        [DispId(20)]
        object[] GetSitesByID();
        [DispId(21)]
        string GetSiteName(int SiteID);
        [DispId(22)]
        void EnableLoggingToFile(string LogFilePathFileName);
        [DispId(23)]
        string GetAnonymousUsername(int SiteID, string ApplicationName);
        [DispId(24)]
        string GetAnonymousPassword(int SiteID, string ApplicationName);
        [DispId(25)]
        string GetPhysicalPath(int SiteID, string ApplicationName);
        [DispId(26)]
        string GetDefaultWAMUserName();
        [DispId(27)]
        bool IsW3SVCInstalled();
        [DispId(28)]
        string GetURL(int SiteID, string ApplicationName, bool ReturnDefaultDoc);
        [DispId(30)]
        void WriteConfig(string ConfigPathFileName);
        [DispId(31)]
        void EnableLoggingToEventLog();
        [DispId(32)]
        object[] GetDefaultDocs(int SiteID, string ApplicationName);
        [DispId(33)]
        string GetDefaultDoc(int SiteID, string ApplicationName);
        [DispId(34)]
        bool AddDefaultDocumentToApplication(string SiteName, string ApplicationName, string DocumentName);
        [DispId(35)]
        bool ApplicationExists(string SiteName, string ApplicationName);
        [DispId(36)]
        bool VirtualDirectoryExists(string SiteName, string VirtualDirectoryName);
        [DispId(37)]
        bool ApplicationOrVirtualDirectoryExists(string SiteName, string Name);
        [DispId(38)]
        bool ExecuteConfigIISBat(string BatchFile);
        [DispId(39)]
        void ReadConfigAndCommit(string ConfigPathFileName);
    }
    #endregion

    #region IISManager class

    /// <summary>
    /// Sets up IIS through its configuration API; changes stay staged until Commit.
    /// </summary>
    [ComVisible(true)]
    [GuidAttribute("5C0B3E4D-8F1A-4C6B-9E27-3D5A1F8B6C42")]
    [ProgId("MqIISUtil.IISManager")]
    [ClassInterface(ClassInterfaceType.None)]
    public class IISManager : _IISManager
    {
        /// <summary>
        /// These are section paths in the applicationHost configuration whose userName, password
        /// and enabled attributes the methods below read and write.
        /// </summary>
        private const string Anonymous = "system.webServer/security/authentication/anonymousAuthentication";
        private const string Windows = "system.webServer/security/authentication/windowsAuthentication";
        /// <summary>
        /// Stays null until Init runs.
        /// </summary>
        private ServerManager serverManager;
        /// <summary>
        /// Accumulates entries from ReadConfig or ReadVDInfo; WriteConfig serializes whatever it
        /// holds at that moment.
        /// </summary>
        private MqIISConfig config = new MqIISConfig();

        public void Init() => this.serverManager = new ServerManager();
        /// <summary>
        /// Replacing serverManager leaves any changes staged on the previous instance out of the
        /// next Commit.
        /// </summary>
        public void Init(string ServerName) => this.serverManager = ServerManager.OpenRemote(ServerName);

        public bool Commit()
        {
            try
            {
                this.serverManager.CommitChanges();
                return true;
            }
            catch (Exception ex)
            {
                // The exception goes only to the trace listeners; the caller gets just false.
                Trace.TraceError("Commit failed: " + ex.Message);
                return false;
            }
        }

        public void CreateSite(string SiteName, string PhysicalLocation, int Port) => this.serverManager.Sites.Add(SiteName, PhysicalLocation, Port);
        public object[] GetSites() => this.serverManager.Sites.Select(s => (object)s.Name).ToArray();
        /// <summary>
        /// Each ID is cast to int, the type that GetSiteName and the other SiteID parameters take.
        /// </summary>
        public object[] GetSitesByID() => this.serverManager.Sites.Select(s => (object)(int)s.Id).ToArray();
        /// <summary>
        /// Returns "" when no site has that ID.
        /// </summary>
        public string GetSiteName(int SiteID) => this.serverManager.Sites.Find(s => s.Id == SiteID)?.Name ?? "";

        public void CreateApplicationPool(string ApplicationPoolName, string RuntimeVerion, bool IsClassic)
        {
            // An existing pool of that name is reused, so calling this again only updates its
            // runtime version and pipeline mode.
            ApplicationPool pool = this.serverManager.ApplicationPools[ApplicationPoolName] ?? this.serverManager.ApplicationPools.Add(ApplicationPoolName);
            pool.ManagedRuntimeVersion = RuntimeVerion;
            pool.ManagedPipelineMode = IsClassic ? ManagedPipelineMode.Classic : ManagedPipelineMode.Integrated;
        }

        /// <summary>
        /// Application(SiteName, "") looks up "/", the site's root application.
        /// </summary>
        public void AssignSiteAppPool(string SiteName, string ApplicationPoolName) => this.Application(SiteName, "").ApplicationPoolName = ApplicationPoolName;
        /// <summary>
        /// The name gets a leading slash, so "Shop" becomes "/Shop". Nothing checks for an existing
        /// application here; SetUp calls ApplicationExists first.
        /// </summary>
        public void CreateApplication(string SiteName, string ApplicationName, string PhysicalPath) => this.serverManager.Sites[SiteName].Applications.Add("/" + ApplicationName, PhysicalPath);
        public void CreateVirtualDirectory(string SiteName, string VirtualDirectoryName, string VirtualDirectoryPhysicalLocation) => this.Application(SiteName, "").VirtualDirectories.Add("/" + VirtualDirectoryName, VirtualDirectoryPhysicalLocation);
        public bool ApplicationExists(string SiteName, string ApplicationName) => this.Application(SiteName, ApplicationName) != null;
        /// <summary>
        /// Only the root application's virtual directories are searched; a missing site gives false
        /// through the null-conditional.
        /// </summary>
        public bool VirtualDirectoryExists(string SiteName, string VirtualDirectoryName) => this.Application(SiteName, "")?.VirtualDirectories["/" + VirtualDirectoryName] != null;
        public bool ApplicationOrVirtualDirectoryExists(string SiteName, string Name) => this.ApplicationExists(SiteName, Name) || this.VirtualDirectoryExists(SiteName, Name);
        /// <summary>
        /// Reads the physical path of the application's own root virtual directory "/".
        /// </summary>
        public string GetPhysicalPath(int SiteID, string ApplicationName) => this.Application(this.GetSiteName(SiteID), ApplicationName).VirtualDirectories["/"].PhysicalPath;

        public void SetAnonymousUser(string Location, string Username, string Password, bool PasswordEncrytped)
        {
            this.GetSection(Anonymous, Location)["userName"] = Username;
            // Location is a configuration path such as "Site1/Shop"; both values are written at
            // that location.
            this.GetSection(Anonymous, Location)["password"] = Password;
        }

        public void EnableAnonymousUser(string Location) => this.SetEnabled(Anonymous, Location, true);
        public void DisableAnonymousUser(string Location) => this.SetEnabled(Anonymous, Location, false);
        public void EnableWindowsAuthentication(string Location) => this.SetEnabled(Windows, Location, true);
        public void DisableWindowsAuthentication(string Location) => this.SetEnabled(Windows, Location, false);
        /// <summary>
        /// For ApplicationName "" the location "Site1/" is trimmed by GetSection to "Site1", so the
        /// site-level value is read.
        /// </summary>
        public string GetAnonymousUsername(int SiteID, string ApplicationName) => (string)this.GetSection(Anonymous, this.GetSiteName(SiteID) + "/" + ApplicationName)["userName"];
        public string GetAnonymousPassword(int SiteID, string ApplicationName) => (string)this.GetSection(Anonymous, this.GetSiteName(SiteID) + "/" + ApplicationName)["password"];

        public bool AddDefaultDocumentToApplication(string SiteName, string ApplicationName, string DocumentName)
        {
            ConfigurationElementCollection files = this.DefaultDocuments(SiteName + "/" + ApplicationName);
            // Returns false when the document is already listed, so repeated setup adds no
            // duplicates.
            if (files.Any(f => (string)f["value"] == DocumentName))
                return false;
            ConfigurationElement document = files.CreateElement("add");
            document["value"] = DocumentName;
            // Inserting at index 0 makes the new document first, which is the one GetDefaultDoc
            // returns.
            files.AddAt(0, document);
            return true;
        }

        public object[] GetDefaultDocs(int SiteID, string ApplicationName) => this.DefaultDocuments(this.GetSiteName(SiteID) + "/" + ApplicationName).Select(f => f["value"]).ToArray();
        public string GetDefaultDoc(int SiteID, string ApplicationName) => (string)this.GetDefaultDocs(SiteID, ApplicationName).FirstOrDefault() ?? "";

        public string GetURL(int SiteID, string ApplicationName, bool ReturnDefaultDoc)
        {
            // Only the site's first binding is used.
            Binding binding = this.serverManager.Sites[this.GetSiteName(SiteID)].Bindings[0];
            string[] parts = binding.BindingInformation.Split(':');
            string url = binding.Protocol + "://" + (parts[2] == "" ? "localhost" : parts[2]) + ":" + parts[1] + "/" + ApplicationName;
            string document = ReturnDefaultDoc ? this.GetDefaultDoc(SiteID, ApplicationName) : "";
            return document == "" ? url : url.TrimEnd('/') + "/" + document;
        }

        /// <summary>
        /// Setting OverrideMode to Allow on the server-wide section lets lower-level configuration
        /// set that section; ReadConfig passes each MqOverrides entry here.
        /// </summary>
        public void EnableOverride(string Configuartion) => this.serverManager.GetApplicationHostConfiguration().GetSection(Configuartion).OverrideMode = OverrideMode.Allow;
        public void EnableOverride(string Configuartion, string SiteName) => this.GetSection(Configuartion, SiteName).OverrideMode = OverrideMode.Allow;

        public int GetIISMajorVersion() => this.GetIISVersion().Major;
        /// <summary>
        /// A missing InetStp key gives version 0, so that case returns "IUSR_" plus the machine
        /// name.
        /// </summary>
        public string GetDefaultWAMUserName() => this.GetIISMajorVersion() >= 7 ? "IUSR" : "IUSR_" + Environment.MachineName;
        /// <summary>
        /// Service names are compared exactly, case included.
        /// </summary>
        public bool IsW3SVCInstalled() => ServiceController.GetServices().Any(s => s.ServiceName == "W3SVC");

        public bool ExecuteConfigIISBat(string BatchFile)
        {
            try
            {
                // Runs without the shell and from the batch file's own directory, so relative
                // paths inside the batch file resolve there.
                Process process = Process.Start(new ProcessStartInfo(BatchFile) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(BatchFile)) });
                process.WaitForExit();
                Trace.WriteLine(BatchFile + " exited with " + process.ExitCode);
                // Only exit code 0 counts as success; a start failure is caught below and also
                // returns false.
                return process.ExitCode == 0;
            }
            catch (Exception ex)
            {
                Trace.TraceError(BatchFile + ": " + ex.Message);
                return false;
            }
        }

        public void EnableLoggingToFile(string LogFilePathFileName)
        {
            Trace.Listeners.Add(new TextWriterTraceListener(LogFilePathFileName));
            // AutoFlush writes each entry to the file at once instead of holding it in a buffer.
            Trace.AutoFlush = true;
        }

        /// <summary>
        /// Trace messages then also go to the event log through MqEventLogTraceListener.
        /// </summary>
        public void EnableLoggingToEventLog() => Trace.Listeners.Add(new MqEventLogTraceListener());

        public void ReadConfig(string ConfigPathFileName)
        {
            // Replaces the whole config, so entries that ReadVDInfo added earlier are dropped from
            // what WriteConfig later saves.
            this.config = XMLHelper.DeserializeObject<MqIISConfig>(File.ReadAllText(ConfigPathFileName));
            // An empty ServerName keeps the ServerManager from an earlier Init; otherwise a remote
            // one for that server replaces it.
            if (this.config.ServerName != "")
                this.Init(this.config.ServerName);
            this.config.MqOverrides.ForEach(this.EnableOverride);
            // Pools are staged before the applications that name them.
            this.config.MqApplicationPools.ForEach(this.SetUp);
            // Removals run before additions, so an application listed in both lists is removed and
            // then created again from its MqApplications entry.
            foreach (MqApplication application in this.config.MqApplicationsRemove)
            {
                string site = this.SiteOf(application.SiteID, application.SiteName);
                foreach (string suffix in Suffixes(application.Instances))
                {
                    Application existing = this.Application(site, application.Name + suffix);
                    // Instances that do not exist are skipped.
                    if (existing != null)
                        this.serverManager.Sites[site].Applications.Remove(existing);
                }
            }
            this.config.MqApplications.ForEach(this.SetUp);
            // Virtual directories come last because SetUp looks up their parent application and
            // would throw if it did not exist yet.
            this.config.MqVirtualDirectories.ForEach(this.SetUp);
        }

        public void ReadConfigAndCommit(string ConfigPathFileName)
        {
            this.ReadConfig(ConfigPathFileName);
            // Commit's result is not passed on; a failed commit shows only in the trace output.
            this.Commit();
        }

        public void WriteConfig(string ConfigPathFileName) => File.WriteAllText(ConfigPathFileName, XMLHelper.SerializeObject(this.config));

        public void ReadVDInfo(object mqVDInfoClassObj, bool CreateAppPool = false)
        {
            // The argument arrives as object and must be an MqApplication, otherwise the cast
            // throws. The clone keeps the stored entry unaffected by later changes to the caller's
            // object.
            MqApplication application = (MqApplication)((MqApplication)mqVDInfoClassObj).Clone();
            if (CreateAppPool)
            {
                // Only the name is set, so the pool gets the MqApplicationPool defaults: runtime
                // v4.0, integrated pipeline and a single unsuffixed instance.
                MqApplicationPool pool = new MqApplicationPool { Name = application.AppPoolName };
                this.config.MqApplicationPools.Add(pool);
                // The pool is staged before the application that uses it.
                this.SetUp(pool);
            }
            this.config.MqApplications.Add(application);
            this.SetUp(application);
        }

        /// <summary>
        /// Returns null when either the site or the application is missing; ApplicationName "" maps
        /// to the root path "/".
        /// </summary>
        private Application Application(string SiteName, string ApplicationName) => this.serverManager.Sites[SiteName]?.Applications["/" + ApplicationName];
        /// <summary>
        /// The trailing slash is trimmed so that "Site1/", built from an empty ApplicationName,
        /// addresses the site itself.
        /// </summary>
        private ConfigurationSection GetSection(string SectionPath, string Location) => this.serverManager.GetApplicationHostConfiguration().GetSection(SectionPath, Location.TrimEnd('/'));
        /// <summary>
        /// Returns the files collection of the defaultDocument section, in the order IIS tries the
        /// documents.
        /// </summary>
        private ConfigurationElementCollection DefaultDocuments(string Location) => this.GetSection("system.webServer/defaultDocument", Location).GetCollection("files");

        private void SetEnabled(string SectionPath, string Location, bool Enabled) => this.GetSection(SectionPath, Location)["enabled"] = Enabled;

        private void SetUp(MqApplicationPool pool)
        {
            // Instances 2 with name "Pool" stages "Pool1" and "Pool2"; Instances 0 stages just
            // "Pool".
            foreach (string suffix in Suffixes(pool.Instances))
                this.CreateApplicationPool(pool.Name + suffix, pool.Runtime, pool.IsClassic);
        }

        private void SetUp(MqApplication application)
        {
            string site = this.SiteOf(application.SiteID, application.SiteName);
            foreach (string suffix in Suffixes(application.Instances))
            {
                string name = application.Name + suffix;
                // An existing application keeps its physical path, but the settings below are
                // still applied to it.
                if (!this.ApplicationExists(site, name))
                    this.CreateApplication(site, name, application.PhysicalLocation);
                if (application.AppPoolName != "")
                    this.Application(site, name).ApplicationPoolName = application.AppPoolName + (application.CreateAppPoolInstances ? suffix : "");
                // Credentials are written and anonymous authentication enabled only when a
                // username is given.
                if (application.AnonymousUsername != "")
                {
                    this.SetAnonymousUser(site + "/" + name, application.AnonymousUsername, application.AnonymousPassword, application.AnonymousPasswordEncrypted);
                    this.EnableAnonymousUser(site + "/" + name);
                }
                // WindowsAuthentication has three states: true enables it, false disables it, and
                // null leaves the setting alone.
                if (application.WindowsAuthentication == true)
                    this.EnableWindowsAuthentication(site + "/" + name);
                if (application.WindowsAuthentication == false)
                    this.DisableWindowsAuthentication(site + "/" + name);
                if (application.DefaultDoc != "")
                    this.AddDefaultDocumentToApplication(site, name, application.DefaultDoc);
            }
        }

        private void SetUp(MqVirtualDirectory directory)
        {
            // The parent application is resolved once for all instances; ApplicationName "" means
            // the site's root application.
            VirtualDirectoryCollection directories = this.Application(this.SiteOf(directory.SiteID, directory.SiteName), directory.ApplicationName).VirtualDirectories;
            foreach (string suffix in Suffixes(directory.Instances))
            {
                // Existing virtual directories are left unchanged; each new one points at the same
                // PhysicalLocation.
                if (directories["/" + directory.Name + suffix] == null)
                    directories.Add("/" + directory.Name + suffix, directory.PhysicalLocation);
            }
        }

        /// <summary>
        /// A SiteID takes precedence over SiteName; an unknown ID yields "".
        /// </summary>
        private string SiteOf(int? SiteID, string SiteName) => SiteID == null ? SiteName : this.GetSiteName(SiteID.Value);

        /// <summary>
        /// Instances 0 gives [""], one unsuffixed copy, and 3 gives "1", "2", "3". A negative count
        /// makes Enumerable.Range throw ArgumentOutOfRangeException.
        /// </summary>
        private static string[] Suffixes(int Instances) => Instances == 0 ? new[] { "" } : Enumerable.Range(1, Instances).Select(i => i.ToString()).ToArray();

        private Version GetIISVersion()
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp");
            // A missing key gives version 0.0, and a missing value inside the key converts from
            // null to 0.
            return key == null ? new Version(0, 0) : new Version(Convert.ToInt32(key.GetValue("MajorVersion")), Convert.ToInt32(key.GetValue("MinorVersion")));
        }
    }
    #endregion
}
