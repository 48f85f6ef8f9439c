/*
 * Holds the settings for one web application entry, which IISManager creates under a site,
 * optionally in numbered copies, and then gives a pool, authentication settings and a default
 * document. Empty strings, a null SiteID and a null WindowsAuthentication each mean "leave unset".
 * Every member is a string or a value type, so Clone's shallow copy shares nothing with the
 * original.
 */
namespace MqIISUtil
{
    public class MqApplication
    {
        public MqApplication()
        {
            this.Name = "";
            this.AppPoolName = "";
            this.SiteName = "";
            this.PhysicalLocation = "";
            this.AnonymousUsername = "";
            this.AnonymousPassword = "";
            this.DefaultDoc = "";
            this.AnonymousPasswordEncrypted = false;
            this.SiteID = null;
            this.Instances = 0;
            this.WindowsAuthentication = null;
            this.CreateAppPoolInstances = false;
        }

        public string Name { get; set; }

        public string AppPoolName { get; set; }

        public string SiteName { get; set; }        

        public string DefaultDoc { get; set; }

        public int? SiteID { get; set; }
        public string PhysicalLocation { get; set; }

        public string AnonymousUsername { get; set; }
        public string AnonymousPassword { get; set; }
        public bool AnonymousPasswordEncrypted { get; set; }

        public bool? WindowsAuthentication { get; set; }

        public int Instances { get; set; }

        public bool CreateAppPoolInstances { get; set; }

        public object Clone()
        {
            // for shallow copies
            return this.MemberwiseClone();
        }
    }
}
