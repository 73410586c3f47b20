using System.Diagnostics;

namespace IxmeZo.Utility.SANConfig.CommonLib
{
    public class Logger
    {
        public enum EventSeverity
        {
            error,
            information
        }

        private string m_source;

        // the log's entries carry the name as their source
        public void CreateLog(string name)
        {
            m_source = name;
            if (!EventLog.SourceExists(m_source))
            {
                EventLog.CreateEventSource(m_source, "Application");
            }
        }

        public void Write(string message)
        {
            Write(message, EventSeverity.error);
        }

        public void Write(string message, EventSeverity severity)
        {
            EventLogEntryType type = (severity == EventSeverity.error) ? EventLogEntryType.Error : EventLogEntryType.Information;
            EventLog.WriteEntry(m_source, message, type);
        }
    }
}
