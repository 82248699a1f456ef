/*
 * Echoes each line a client sends back to it, on the host and port given as the first two
 * arguments, until Enter is pressed.
 */
using brirelio.Next.Net.Socket;

var server = new TcpServer(new TcpListenerBuilder(args[0], int.Parse(args[1])), async (client, ct) =>
{
    var reader = new StreamReader(client.GetStream());
    var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
    string line;
    // ReadLineAsync returns null once the client closes its side, which ends this handler.
    while ((line = await reader.ReadLineAsync(ct)) != null)
        await writer.WriteLineAsync(line);
});
server.Start();
Console.WriteLine($"Listening on {server.HostName}:{server.PortNum}. Press Enter to stop.");
Console.ReadLine();
server.Stop();
