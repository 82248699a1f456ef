/*
 * Accepts TCP clients in a loop and hands each one, with a shared cancellation token, to a handler
 * the caller supplies. Start opens the listener, creates a new cancellation source and launches
 * the accept loop without awaiting it. Stop cancels that source, stops the listener and disposes
 * the source. The loop and every handler see the same token, so cancelling both ends accepting and
 * signals handlers that are still running.
 */
using brirelio.Next.Threading.Tasks;
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace brirelio.Next.Net.Socket
{
    public class TcpServer
    {
        private readonly TcpListenerBuilder _listenerBuilder;
        private readonly Func<TcpClient, CancellationToken, Task> _clientHandler;
        private readonly TcpListener _listener;

        private CancellationTokenSource _cts;
        private CancellationToken _ct;

        public string HostName => _listenerBuilder.HostName;
        public int PortNum => _listenerBuilder.PortNum;

        private bool _isRunning = false;

        public TcpServer(TcpListenerBuilder listenerBuilder, Func<TcpClient, CancellationToken, Task> clientHandler)
        {
            _listenerBuilder = listenerBuilder ?? throw new ArgumentNullException(nameof(listenerBuilder));
            _clientHandler = clientHandler ?? throw new ArgumentNullException(nameof(clientHandler));

            // The listener is built once here, so every Start and Stop cycle reuses the same
            // TcpListener instance.
            _listener = _listenerBuilder.Build();
        }

        public void Start()
        {
            if (_isRunning)
                throw new Exception("Already running");

            _listener.Start();
            DebugHelper.WriteLine("New listener Started.");
            _isRunning = true;

            _cts = new CancellationTokenSource();
            _ct = _cts.Token;

            // This call is not awaited, so Start returns once the loop reaches its first pending
            // accept.
            startRecieving();
        }

        private async Task startRecieving()
        {
            while (!_ct.IsCancellationRequested)
            {
                DebugHelper.WriteLine("Waiting for TCP client...");
                TcpClient client;
                try
                {
                    // When Stop stops the listener, this pending accept throws. Cancellation is
                    // already requested by then, so the filter below lets the exception leave the
                    // loop.
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (SocketException) when (!_ct.IsCancellationRequested)
                {
                    // A client that fails while being accepted does not stop the server.
                    continue;
                }

                // A client accepted just as cancellation arrives is closed instead of being
                // handled.
                if (_ct.IsCancellationRequested)
                {
                    client.CloseIfNotNull();
                    break;
                }

                DebugHelper.WriteLine("TCP client accepted...");

                TaskHelper.Run(async () =>
                {
                    // The client is disposed once the handler's task completes, including when it
                    // throws.
                    using (client)
                    {
                        await _clientHandler(client, _ct);
                    }
                });
            }
        }

        public void Stop()
        {
            if (!_isRunning)
                DebugHelper.WriteLine("Listener Not running.");

            else
            {
                // Cancelling before stopping the listener means the accept failure that the stop
                // causes is already seen as cancellation.
                _cts?.Cancel();
                _isRunning = false;
                _listener.Stop();
                DebugHelper.WriteLine("Listener stopped.");
                _cts?.Dispose();
            }
        }

    }
}
