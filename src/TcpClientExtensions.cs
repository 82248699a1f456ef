/*
 * Closes a TcpClient when one is given, and does nothing for null.
 */
using System.Net.Sockets;

namespace brirelio.Next.Net.Socket
{
    public static class TcpClientExtensions
    {
        public static void CloseIfNotNull(this TcpClient client)
        {
            client?.Close();
        }
    }
}
