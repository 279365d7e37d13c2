/*
 * Event categories with fixed numeric values; EventEntry serializes them by name.
 */
namespace ZALRILIO.Cardiograph.Core
{
    public enum EventType
    {
        NEW = 0,
        RECOGNISED = 1,
        VERIFIED = 2,
        EXPORTED = 3,
        ERROR = 4,
        OTHER = 5,
        PERFLOG = 6,
        COMPLETE = 7
    }
}
