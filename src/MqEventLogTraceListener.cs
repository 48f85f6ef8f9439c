using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace MqIISUtil
{
    #region MqEventLogTraceListener class

    /// <summary>
    /// Exposed to COM with fixed Guid and ProgId; every override returns at once, so messages sent
    /// here are dropped.
    /// </summary>
    [ComVisible(true)]
    [GuidAttribute("A84A02F3-3F66-3EAB-A2DF-6EFE3FADAB0A")]
    [ProgId("MqIISUtil.MqEventLogTraceListener")]
    [ClassInterface(ClassInterfaceType.None)]
    public class MqEventLogTraceListener : TraceListener, _MqEventLogTraceListener
    {
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            return;
        }

        public override void Write(string message)
        {            
            return;
        }

        public override void WriteLine(string message)
        {
            return;
        }
    }
    #endregion
}
