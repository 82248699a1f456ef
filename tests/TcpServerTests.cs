/*
 * Tests TcpServer over real loopback sockets: two clients are echoed at once, and each connection
 * ends when its handler returns. A second Start throws, Stop cancels handlers and refuses new
 * connections, a repeated Stop doesn't throw, and Start serves again.
 */
using brirelio.Next.Net.Socket;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

public class TcpServerTests
{
    static TcpServer NewServer(Func<TcpClient, CancellationToken, Task> handler)
    {
        // Binding port 0 makes the OS pick a free port; the probe is stopped so the server can
        // take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return new TcpServer(new TcpListenerBuilder("127.0.0.1", port), handler);
    }

    static async Task<NetworkStream> Connect(TcpServer server)
    {
        var client = new TcpClient();
        await client.ConnectAsync(server.HostName, server.PortNum);
        return client.GetStream();
    }

    static async Task<string> Read(NetworkStream stream)
    {
        var buffer = new byte[64];
        // Returns the text of one read of up to 64 bytes; an empty string means the peer closed
        // the connection, since ReadAsync returns 0 then.
        return Encoding.ASCII.GetString(buffer, 0, await stream.ReadAsync(buffer));
    }

    [Fact(Timeout = 10000)]
    public async Task Serves_clients_at_the_same_time_and_closes_each_when_its_handler_ends()
    {
        var server = NewServer(async (client, ct) =>
        {
            var buffer = new byte[64];
            int count = await client.GetStream().ReadAsync(buffer, ct);
            await client.GetStream().WriteAsync(buffer.AsMemory(0, count), ct);
        });
        server.Start();
        var first = await Connect(server);
        var second = await Connect(server);
        // The second client is answered before the first sends anything, which shows that handlers
        // run concurrently.
        await second.WriteAsync("two"u8.ToArray());
        Assert.Equal("two", await Read(second));
        await first.WriteAsync("one"u8.ToArray());
        Assert.Equal("one", await Read(first));
        // The handler returned after one echo, so the server closed this connection.
        Assert.Equal("", await Read(first));
        Assert.Equal("", await Read(second));
        server.Stop();
    }

    [Fact(Timeout = 10000)]
    public async Task Stop_cancels_running_handlers_and_Start_serves_again()
    {
        var server = NewServer(async (client, ct) =>
        {
            await client.GetStream().WriteAsync("hi"u8.ToArray(), ct);
            // Keeps the handler running until Stop cancels its token.
            await Task.Delay(Timeout.Infinite, ct);
        });
        server.Start();
        Assert.Throws<Exception>(() => server.Start());
        var running = await Connect(server);
        Assert.Equal("hi", await Read(running));
        server.Stop();
        Assert.Equal("", await Read(running));
        await Assert.ThrowsAsync<SocketException>(() => Connect(server));
        server.Stop();
        server.Start();
        Assert.Equal("hi", await Read(await Connect(server)));
        server.Stop();
    }
}
