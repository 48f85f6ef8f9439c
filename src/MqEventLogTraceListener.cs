using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace MqIISUtil
{
    #region interface definition

    /// <summary>
    /// COM interface of the event log trace listener
    /// </summary>
    [Guid("3E8C1B52-7D4A-4F0E-A6B9-2C5D8E1F4A73"), ComVisible(true),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface _MqEventLogTraceListener
    {
        [DispId(1)]
        void Write(string message);
        [DispId(2)]
        void WriteLine(string message);
    }
    #endregion

    #region MqEventLogTraceListener class

    /// <summary>
    /// Exposed to COM with fixed Guid and ProgId; every message sent here is written to the event log
    /// under the source "MqIISUtil".
    /// </summary>
    [ComVisible(true)]
    [GuidAttribute("A84A02F3-3F66-3EAB-A2DF-6EFE3FADAB0A")]
    [ProgId("MqIISUtil.MqEventLogTraceListener")]
    [ClassInterface(ClassInterfaceType.None)]
    public class MqEventLogTraceListener : TraceListener, _MqEventLogTraceListener
    {
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            EventLogEntryType type = eventType <= TraceEventType.Error ? EventLogEntryType.Error : eventType == TraceEventType.Warning ? EventLogEntryType.Warning : EventLogEntryType.Information;
            EventLog.WriteEntry("MqIISUtil", message, type, id);
        }

        public override void Write(string message)
        {            
            EventLog.WriteEntry("MqIISUtil", message, EventLogEntryType.Information, 0);
        }

        public override void WriteLine(string message)
        {
            this.Write(message);
        }
    }
    #endregion
}
