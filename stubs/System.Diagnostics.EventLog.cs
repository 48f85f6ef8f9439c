// Stand-in for the Windows event log: every source writes to the Application log, kept in memory.
using System.Collections.Generic;

namespace System.Diagnostics;

public enum EventLogEntryType { Error = 1, Warning = 2, Information = 4 }

public class EventLogEntry
{
    public string Source, Message;
    public EventLogEntryType EntryType;
}

public class EventLog
{
    private static readonly List<EventLogEntry> application = new List<EventLogEntry>();
    private readonly string logName;

    public EventLog(string logName) => this.logName = logName;
    public List<EventLogEntry> Entries => this.logName == "Application" ? application : new List<EventLogEntry>();
    public static void WriteEntry(string source, string message, EventLogEntryType type, int eventID) => application.Add(new EventLogEntry { Source = source, Message = message, EntryType = type });
}
