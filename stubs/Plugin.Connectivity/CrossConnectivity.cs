// Stand-in for Plugin.Connectivity (Xam.Plugin.Connectivity, not served here): reachability by a real TCP connection.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Plugin.Connectivity
{
    public class CrossConnectivity
    {
        public static CrossConnectivity Current { get; } = new CrossConnectivity();

        public async Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
        {
            // A blank or null host gives false in this stub, where Plugin.Connectivity throws
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(host))
                return false;
            using (var client = new TcpClient())
            {
                try
                {
                    var connect = client.ConnectAsync(host, port);
                    if (await Task.WhenAny(connect, Task.Delay(msTimeout)) != connect)
                        return false;
                    await connect;
                    return client.Connected;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
