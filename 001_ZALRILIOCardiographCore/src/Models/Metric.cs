/*
 * Event type for a named numeric measurement with a unit. The base class's Submit checks for this
 * type and posts it to the metric endpoint instead of the event endpoint.
 */
using Newtonsoft.Json;

namespace ZALRILIO.Cardiograph.Core.Models
{
    public class Metric : EventEntryBase
    {
        /// <summary>
        /// Default private constructor for deserialization
        /// </summary>
        [JsonConstructor]
        private Metric()
        {
        }

        /// <summary>
        /// Unit defaults to Count. EventDate is stamped with local time at construction.
        /// </summary>
        public Metric(string client, string applicationName, string metricName, double metricValue, MetricUnit unit = MetricUnit.Count)
        {
            ClientId = client;
            ApplicationName = applicationName;
            MetricName = metricName;
            MetricValue = metricValue;
            Unit = unit;
            EventDate = System.DateTime.Now;
        }

        [JsonProperty]
        public string MetricName { get; private set; }

        [JsonProperty]
        public string ApplicationName { get; private set; }

        [JsonProperty]
        public double MetricValue { get; private set; }

        public override string EventObjectType => "Metric";

        [JsonProperty]
        public MetricUnit Unit { get; private set; }

        /// <summary>
        /// Rate units are rewritten for display, so KilobytesPerSecond becomes Kilobytes/Second.
        /// Other names pass through unchanged.
        /// </summary>
        public string ParsedMetricUnit => Unit.ToString().Replace("PerSecond", "/Second");

        public override bool Validate()
        {
            // Both names must be non-empty. ClientId is not checked, so a Metric with a null
            // client still validates.
            if (!string.IsNullOrEmpty(MetricName) && !string.IsNullOrEmpty(ApplicationName))
            {
                return true;
            }
            return false;
        }
    }
}
