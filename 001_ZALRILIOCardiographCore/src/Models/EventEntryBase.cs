using RestSharp;
using System;
using System.Net;
using ZALRILIO.Cardiograph.Core.Helper;

namespace ZALRILIO.Cardiograph.Core.Models
{
    public abstract class EventEntryBase
    {
        [Newtonsoft.Json.JsonProperty("MachineId")]
        private string _machineId;

        public abstract string EventObjectType { get; }

        public abstract bool Validate();

        /// <summary>
        /// Never throws: any exception becomes its message as the return value, so callers must
        /// compare against "OK".
        /// </summary>
        public string Submit()
        {
            try
            {
                string endpoint = "event";
                // Exact type check, so a class derived from Metric would be posted to the event
                // route.
                if (GetType() == typeof(Metric))
                {
                    endpoint = "metric";
                }

                var client = new RestClient($"{StatsContext.Endpoint}/{endpoint}");
                var request = new RestRequest(Method.POST);
                request.AddJsonBody(this);
                var response = client.Post(request);
                // RestSharp reports a failed post in the response rather than throwing it.
                if (response.ErrorException != null)
                {
                    throw response.ErrorException;
                }
                // Only 200 counts as success; other 2xx codes are reported as failures with their
                // status and body.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return "OK";
                }
                else
                {
                    return $"{response.StatusCode} - {response.Content}";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Should be a credential but not PII e.g WFDCONNECT-123456
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public string ClientId { get; set; }

        /// <summary>
        /// Date and time that this event occurred.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public DateTime EventDate { get; set; }

        /// <summary>
        /// Set Machine ID for the Client.
        /// This value is stored as an MD5 hash.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string MachineId { get { return _machineId; } set { _machineId = value.CreateMD5(); } }
    }
}
