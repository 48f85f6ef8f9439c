using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Microsoft.Web.Administration;
using System.ServiceProcess;

using MqUtilsNET;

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
        /// <summary>
        /// DispIds are fixed in the COM contract; callers bind by them, so renumbering or reusing
        /// one breaks existing clients.
        /// </summary>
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
        /// Overloads share one COM name here, so scripting clients reach this form only through its
        /// own DispId.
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
        /// <summary>
        /// The argument is typed object so COM callers can pass the class instance; CreateAppPool
        /// defaults to false.
        /// </summary>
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
        /// <summary>
        /// DispId 29 is not used; the next entry continues at 30.
        /// </summary>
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
}
