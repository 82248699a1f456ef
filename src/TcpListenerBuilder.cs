/*
 * Keeps a host name and port, and builds from them a listener on the first address the name
 * resolves to.
 */
using System.Net;
using System.Net.Sockets;

namespace brirelio.Next.Net.Socket
{
    public class TcpListenerBuilder
    {
        public string HostName { get; }
        public int PortNum { get; }

        public TcpListenerBuilder(string hostName, int portNum)
        {
            HostName = hostName;
            PortNum = portNum;
        }

        public TcpListener Build()
        {
            return new TcpListener(Dns.GetHostAddresses(HostName)[0], PortNum);
        }
    }
}
