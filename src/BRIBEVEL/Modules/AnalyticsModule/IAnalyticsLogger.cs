using System.Collections.Generic;

namespace BRIBEVEL.Modules.AnalyticsModule {
    /// <summary>
    /// Receives analytics events with their parameters.
    /// </summary>
    public interface IAnalyticsLogger {
        void LogEvent (string eventId, Dictionary<string, object> parameters = null, bool timed = false);
    }
}
