/*
 * Serves as the root object that XMLHelper turns to and from the configuration file. ReadConfig
 * applies its lists in this order: overrides, pools, removals, applications, then virtual
 * directories. An empty ServerName keeps the current server connection.
 */
using System.Collections.Generic;

namespace MqIISUtil
{
    public class MqIISConfig
    {
        public string ServerName;
        public List<MqApplicationPool> MqApplicationPools;
        public List<MqVirtualDirectory> MqVirtualDirectories;
        public List<MqApplication> MqApplications;
        public List<string> MqOverrides;
        public List<MqApplication> MqApplicationsRemove;

        public MqIISConfig()
        {
            this.ServerName = "";            
            this.MqApplicationPools = new List<MqApplicationPool>();
            this.MqVirtualDirectories = new List<MqVirtualDirectory>();
            this.MqApplications = new List<MqApplication>();
            this.MqOverrides = new List<string>();
            this.MqApplicationsRemove = new List<MqApplication>();
        }
    }
}
