using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using KGnHivalBD;
using Xunit;

namespace KGnHivalBD.Tests
{
    /// <summary>
    /// Each test drives a real KGnHival against the stand-in app server, hosted in this process on a
    /// free localhost port.
    /// </summary>
    public class KGnHivalTests : IDisposable
    {
        private readonly int port = FreePort();
        private ServiceHost host;
        private readonly KGnHival hival = new KGnHival();

        public KGnHivalTests()
        {
            host = HivalServer.HivalService.Open(port);
            hival.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            host.Abort();
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void ProgramLoginReturnsTheUser()
        {
            object dataOut;
            string error;
            Assert.Equal(0, hival.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal("ana", ((object[])dataOut)[0]);
        }
    }
}
