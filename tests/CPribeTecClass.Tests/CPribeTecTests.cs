using System.Net;
using System.Net.Sockets;
using CSharp;
using Xunit;

// The client keeps its state in the static Globals: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CPribeTecClass.Tests
{
    public class CPribeTecTests
    {
        private static string FreeLoopbackUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        [Fact]
        public void IsAlive_WithNothingListening_IsFalseAndSaysWhy()
        {
            Globals._baseUrl = FreeLoopbackUrl();
            Globals._isAliveAPI = "api/IsAlive";
            var client = new CPribeTec();

            Assert.False(client.IsAlive());
            Assert.NotNull(client._ErrorMsg);
        }
    }
}
