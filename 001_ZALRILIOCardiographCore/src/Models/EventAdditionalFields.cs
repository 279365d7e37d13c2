/*
 * Holds the extra per-document details attached to an event. The user name is kept only as an MD5
 * hash, and the line count is derived from the invoice line list.
 */
using System.Collections.Generic;
using ZALRILIO.Cardiograph.Core.Helper;

namespace ZALRILIO.Cardiograph.Core.Models
{
    public class EventAdditionalFields
    {
        /// <summary>
        /// Json.NET writes this hashed backing field under the name User and ignores the public
        /// property, so only the hash is serialized.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("User")]
        private string _user;
        internal EventAdditionalFields()
        {
        }

        public decimal Value { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public string User { get { return _user; } set { _user = value.CreateMD5(); } }
        public string Supplier { get; set; }
        public string BusinessUnit { get; set; }
        public int SymbolsForVerification { get; set; }
        public string DocumentNumber { get; set; }
        public string BatchName { get; set; }
        public int UncertainSymbols { get; set; }
        public int RuleWarnings { get; set; }
        public int RuleErrors { get; set; }
        public int LineCount
        {
            get
            {
                // A null list counts as zero lines rather than throwing.
                if (InvoiceLines != null)
                {
                    return InvoiceLines.Count;
                }
                else
                {
                    return 0;
                }
            }
        }
        public List<EventInvoiceLine> InvoiceLines { get; set; }
    }
}
