using System.Net;
using System.Net.Sockets;
using Xunit;

// StatsContext, Constants and the working directory are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZALRILIO.Tests
{
    internal static class Ports
    {
        /// <summary>
        /// A loopback port that nothing listens on when this returns.
        /// </summary>
        public static int Free()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
