using System.Net;
using System.Net.Sockets;
using Base;

// Forms, the renderer and the client's singletons are process-wide: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Two ends of a real loopback connection, each in a StreamContext made by StreamFactory.
    /// </summary>
    public static class Loopback
    {
        public static (TcpClient Server, TcpClient Client) Connect()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            TcpClient server = listener.AcceptTcpClient();
            listener.Stop();
            return (server, client);
        }

        public static (StreamContext Server, StreamContext Client) Plain()
        {
            var (server, client) = Connect();
            return (StreamFactory.CreateContext(server), StreamFactory.CreateContext(client));
        }

        /// <summary>
        /// A port on which nothing listens.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
