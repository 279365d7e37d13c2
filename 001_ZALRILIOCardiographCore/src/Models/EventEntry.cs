using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.IO;
using ZALRILIO.Cardiograph.Core.Helper;

namespace ZALRILIO.Cardiograph.Core.Models
{
    public class EventEntry : EventEntryBase
    {
        private string _storedFilePath = string.Empty;

        /// <summary>
        /// Event Entry object to be Submitted to cardiograph.
        /// </summary>
        /// <exception cref="System.ArgumentException">Thrown when clientId is null or empty.</exception>
        /// <param name="clientId">Your ZALRILIO Connect Client Id</param>
        public EventEntry(string clientId)
        {
            if (string.IsNullOrEmpty(clientId))
            {
                throw new ArgumentException("Client Id cannot be null or empty.", nameof(clientId));
            }
            ClientId = clientId;
            AdditionalFields = new EventAdditionalFields();
            EventDate = DateTime.Now;
        }

        /// <summary>
        /// Default private constructor for deserialization
        /// </summary>
        [JsonConstructor]
        private EventEntry()
        {
        }

        [JsonProperty]
        public string ApplicationName { get; set; }

        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public EventType Type { get; set; }

        /// <summary>
        /// The string that Represents the Enum for the Event Type
        /// </summary>
        [JsonProperty]
        public string EventTypeString
        {
            get { return Type.ToString(); }
        }

        [JsonProperty]
        public string SubType { get; set; }

        [JsonProperty]
        public string CorrelationId { get; set; }

        [JsonProperty]
        public string Description { get; set; }

        [JsonProperty]
        public string DocumentClass { get; set; }

        [JsonProperty]
        public string DocumentSubClass { get; set; }

        [JsonProperty]
        public double TimeFromNew { get; private set; }

        /// <summary>
        /// Class that represents all other data fields in Cardiograph.
        /// </summary>
        [JsonProperty]
        public EventAdditionalFields AdditionalFields { get; set; }

        [JsonProperty]
        public bool ShouldStoreLocal { get; set; }

        [JsonIgnore]
        public bool HasDocumentSearchData
        {
            get
            {
                // Both BatchName and DocumentNumber must be non-empty for the entry to count as
                // searchable.
                if (AdditionalFields != null
                        && !string.IsNullOrEmpty(AdditionalFields.BatchName)
                        && !string.IsNullOrEmpty(AdditionalFields.DocumentNumber))
                {
                    return true;
                }
                return false;
            }
        }

        public override string EventObjectType => "Event";

        /// <summary>
        /// Validate the current Event Entry.
        /// Unsuccessful if SubType is null for ERROR or OTHER events.
        /// ClientId is NOT set and is NOT one of the two Event Types listed above.
        /// </summary>
        /// <returns>Successful validation of event.</returns>
        public override bool Validate()
        {
            // ERROR and OTHER need only a SubType; every other type needs only a ClientId.
            if (Type == EventType.ERROR || Type == EventType.OTHER)
            {
                if (string.IsNullOrEmpty(SubType))
                {
                    return false;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(ClientId))
                {
                    return false;
                }
            }
            return true;
        }

        public void StoreNewDate()
        {
            // The marker file lives in Data under the current working directory, so every call for
            // one CorrelationId must run from the same directory, and the Data folder must already
            // exist.
            _storedFilePath = Path.Combine(Environment.CurrentDirectory, "Data", $"{CorrelationId}.txt");
            // An existing marker is left untouched so a repeated NEW keeps the first creation
            // time.
            if (!File.Exists(_storedFilePath))
            {
                File.WriteAllText(_storedFilePath, CorrelationId);
            }
        }

        /// <summary>
        /// Deleting the marker means a later SetTimeFromNew for this CorrelationId leaves
        /// TimeFromNew unchanged.
        /// </summary>
        public void HandleCompleted()
        {
            _storedFilePath = Path.Combine(Environment.CurrentDirectory, "Data", $"{CorrelationId}.txt");
            if (File.Exists(_storedFilePath))
            {
                File.Delete(_storedFilePath);
            }
        }

        /// <summary>
        /// Uses the marker's creation time as the start, so the result depends on StoreNewDate
        /// having run first with the same CorrelationId.
        /// </summary>
        public void SetTimeFromNew()
        {
            _storedFilePath = Path.Combine(Environment.CurrentDirectory, "Data", $"{CorrelationId}.txt");
            if (File.Exists(_storedFilePath))
            {
                FileInfo fileStart = new FileInfo(_storedFilePath);

                // Minutes as a fraction, for example a marker created 90 seconds ago gives 1.5.
                TimeFromNew = (DateTime.Now - fileStart.CreationTime).TotalMinutes;
            }
        }
    }
}
