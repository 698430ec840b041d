/*
 * Sends named events to one console analytics logger shared by all instances. Each call merges the
 * instance's default string parameters with that call's own, and the call's values win when keys
 * clash.
 */
using System.Collections.Generic;
using System.Linq;
using BRIBEVEL.Modules.AnalyticsModule;

namespace BRIBEVEL.Modules
{
    public class Monitor
    {
        public Monitor(string id, IDictionary<string, string> defaultParameters = null)
        {
            Id = id;
            DefaultParameters = defaultParameters ?? new Dictionary<string, string>();
        }

        public void LogEvent(string eventId, IDictionary<string, string> parameters = null)
        {
            IDictionary<string, string> finalParams = DefaultParameters;

            if (parameters != null)
            {
                // Caller parameters come after the defaults in the concatenation, so Last picks
                // the caller's value: defaults {a:1} plus {a:2,b:3} give {a:2,b:3}.
                finalParams = finalParams.Concat(parameters).GroupBy(d => d.Key)
                                         .ToDictionary(d => d.Key, d => d.Last().Value);
            }

            Logger.LogEvent(eventId, finalParams.ToDictionary(d => d.Key, d => (object)d.Value));
        }

        static readonly IAnalyticsLogger Logger = new ConsoleAnalyticsLogger();

        string Id;
        IDictionary<string, string> DefaultParameters;
    }
}
