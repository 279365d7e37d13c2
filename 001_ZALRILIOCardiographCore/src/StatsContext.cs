/*
 * Process-wide base URL used by Submit. An unset or empty value falls back to a local address, and
 * /sysstats is appended to any configured value.
 */
namespace ZALRILIO.Cardiograph.Core
{
    public static class StatsContext
    {
        private static string _endpoint;
        public static string Endpoint
        {
            get
            {
                if (string.IsNullOrEmpty(_endpoint))
                {
                    return "http://localhost:6578/sysstats";
                }
                else
                {
                    return $"{_endpoint}/sysstats";
                }
            }
            set { _endpoint = value; }
        }
    }
}
