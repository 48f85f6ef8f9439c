/*
 * Holds the settings for one application pool entry. IISManager creates numbered copies of it, or
 * one unsuffixed copy when Instances is 0. It passes Runtime as the managed runtime version and
 * uses IsClassic to choose the pipeline mode. The constructor's values are the defaults a pool
 * gets when only its name is set, as ReadVDInfo does.
 */
namespace MqIISUtil
{
    public class MqApplicationPool
    {
        public MqApplicationPool()
        {
            this.Name = "";
            this.AppPoolQueueLength = 65535;
            this.CPULimit = 0;
            this.IdleTimeoutSeconds = 0;
            this.PeriodicRestartMemory = 0;
            this.PeriodicRestartPrivateMemory = 0;
            this.PeriodicRestartRequests = 0;
            this.PeriodicRestartTimeSeconds = 0;
            this.PingingEnabled = true;
            this.RapidFailProtection = false;
            this.ProcessesLimit = 1;
            this.IsClassic = false;
            this.Runtime = "v4.0";
            this.Enable32bit = true;
            this.Identity = "";
            this.Instances = 0;
        }

        public string Name { get; set; }

        public int AppPoolQueueLength { get; set; }
        public int CPULimit { get; set; }
        public int IdleTimeoutSeconds { get; set; }
        public int PeriodicRestartMemory { get; set; }
        public int PeriodicRestartPrivateMemory { get; set; }
        public int PeriodicRestartRequests { get; set; }
        public int PeriodicRestartTimeSeconds { get; set; }
        public bool PingingEnabled { get; set; }
        public bool RapidFailProtection { get; set; }
        public int ProcessesLimit { get; set; }
        public bool IsClassic { get; set; }
        public string Runtime { get; set; }
        public bool Enable32bit { get; set; }
        public string Identity { get; set; }
        public int Instances { get; set; }

        /// <summary>
        /// All members are strings and value types, so this shallow copy is fully independent of
        /// the original.
        /// </summary>
        public object Clone()
        {
            // for shallow copies
            return this.MemberwiseClone();
        }
    }
}
