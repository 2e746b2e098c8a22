// Stand-in for the Plugin.Connectivity package (not served): only the member the app calls.
// IsRemoteReachable is a real TCP connect to host:port within the timeout.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Plugin.Connectivity
{
    public class CrossConnectivity
    {
        public static CrossConnectivity Current { get; } = new CrossConnectivity();

        /// <summary>
        /// True when a TCP connection to the host (a URL's scheme and path are dropped) and port
        /// opens within msTimeout.
        /// </summary>
        public async Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
        {
            host = host.Replace("https://", "").Replace("http://", "").Split('/')[0];
            using (var client = new TcpClient())
            {
                try
                {
                    var connect = client.ConnectAsync(host, port);
                    return await Task.WhenAny(connect, Task.Delay(msTimeout)) == connect && client.Connected;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
