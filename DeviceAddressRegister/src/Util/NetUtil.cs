using System;
using System.Net.Sockets;

namespace DeviceAddressRegister.Util
{
    public class NetUtil
    {
        /// <summary>
        /// True when the url's host accepts a connection on its port within five seconds.
        /// </summary>
        public static bool CheckConnection(string url)
        {
            try
            {
                var uri = new Uri(url);
                using (var client = new TcpClient())
                {
                    return client.ConnectAsync(uri.Host, uri.Port).Wait(TimeSpan.FromSeconds(5)) && client.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
