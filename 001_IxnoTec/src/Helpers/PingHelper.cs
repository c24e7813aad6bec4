/*
 * PingHost tries a TCP connection to a port for up to two seconds; Ping sends one ICMP echo with a
 * one-second timeout.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace IxnoTec.Helpers
{
    public static class PingHelper
    {
        public static bool PingHost(string hostUri, int portNumber)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    // Wait returns false on timeout, and a failed connect surfaces as an exception
                    // caught below, so both cases give false.
                    return client.ConnectAsync(hostUri, portNumber).Wait(2000);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool Ping(string hostUri)
        {
            using Ping ping = new Ping();
            // Unlike PingHost, this method does not catch exceptions from Send, so they reach the
            // caller.
            var result = ping.Send(hostUri, 1000); // 1 sec time out
            return result.Status == IPStatus.Success;
        }
    }
}
