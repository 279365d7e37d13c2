/*
 * One invoice line, recording only whether it was fully matched.
 */
namespace ZALRILIO.Cardiograph.Core.Models
{
    public class EventInvoiceLine
    {
        public bool IsFullyMatched { get; set; }
    }
}
