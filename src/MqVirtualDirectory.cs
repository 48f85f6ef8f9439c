/*
 * Describes a virtual directory placed under application ApplicationName of a site. SiteID picks
 * the site when set, otherwise SiteName does, and Instances works as for applications.
 */
namespace MqIISUtil
{
    public class MqVirtualDirectory
    {
        public MqVirtualDirectory()
        {
            this.Name = "";
            this.SiteName = "";
            this.SiteID = null;
            this.PhysicalLocation = "";
            this.ApplicationName = "";
            this.Instances = 0;
        }

        public string Name { get; set; }

        public string ApplicationName { get; set; }

        public string SiteName { get; set; }

        public string PhysicalLocation { get; set; }

        public int? SiteID { get; set; }

        public int Instances { get; set; }
    }
}
