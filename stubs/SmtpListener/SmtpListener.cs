// Stand-in for an outside SMTP server, which runs and tests must never reach: a small SMTP listener on
// 127.0.0.1 (a free port unless one is given) that takes each message (MAIL FROM, RCPT TO, DATA), keeps
// it, and answers 250. AUTH PLAIN/LOGIN are accepted for any user, since the mail, not the login, is
// what a run checks. No TLS.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SmtpListener
{
    public class ReceivedMail
    {
        public string From { get; init; } = "";
        public List<string> To { get; init; } = new();
        /// <summary>The message as sent after DATA (headers and body), dot-stuffing undone.</summary>
        public string Data { get; init; } = "";
    }

    public sealed class LocalSmtpListener : IDisposable
    {
        private readonly TcpListener listener;
        private readonly CancellationTokenSource stop = new();
        private readonly ConcurrentQueue<ReceivedMail> messages = new();

        public LocalSmtpListener(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            _ = AcceptLoop();
        }

        public string Host => "127.0.0.1";

        public int Port { get; }

        public IReadOnlyCollection<ReceivedMail> Messages => messages.ToArray();

        /// <summary>Waits until at least <paramref name="count"/> messages have arrived or the time is up.</summary>
        public bool WaitFor(int count, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (messages.Count < count && DateTime.UtcNow < end)
            {
                Thread.Sleep(20);
            }
            return messages.Count >= count;
        }

        private async Task AcceptLoop()
        {
            while (!stop.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync(stop.Token);
                }
                catch
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, new UTF8Encoding(false));
                var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
                string from = "";
                var to = new List<string>();
                await writer.WriteLineAsync("220 localhost SMTP ready");
                string? line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    var verb = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                    switch (verb)
                    {
                        case "EHLO":
                            await writer.WriteLineAsync("250-localhost");
                            await writer.WriteLineAsync("250-AUTH PLAIN LOGIN");
                            await writer.WriteLineAsync("250 8BITMIME");
                            break;
                        case "HELO":
                            await writer.WriteLineAsync("250 localhost");
                            break;
                        case "AUTH":
                            await Authenticate(line, reader, writer);
                            break;
                        case "MAIL":
                            from = Address(line);
                            to.Clear();
                            await writer.WriteLineAsync("250 OK");
                            break;
                        case "RCPT":
                            to.Add(Address(line));
                            await writer.WriteLineAsync("250 OK");
                            break;
                        case "DATA":
                            await writer.WriteLineAsync("354 End data with <CR><LF>.<CR><LF>");
                            var data = new StringBuilder();
                            string? dataLine;
                            while ((dataLine = await reader.ReadLineAsync()) != null && dataLine != ".")
                            {
                                data.Append(dataLine.StartsWith("..") ? dataLine.Substring(1) : dataLine).Append("\r\n");
                            }
                            messages.Enqueue(new ReceivedMail { From = from, To = new List<string>(to), Data = data.ToString() });
                            await writer.WriteLineAsync("250 OK queued");
                            break;
                        case "RSET":
                            from = "";
                            to.Clear();
                            await writer.WriteLineAsync("250 OK");
                            break;
                        case "NOOP":
                            await writer.WriteLineAsync("250 OK");
                            break;
                        case "QUIT":
                            await writer.WriteLineAsync("221 Bye");
                            return;
                        default:
                            await writer.WriteLineAsync("502 Command not implemented");
                            break;
                    }
                }
            }
        }

        private static async Task Authenticate(string line, StreamReader reader, StreamWriter writer)
        {
            var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var mechanism = parts.Length > 1 ? parts[1].ToUpperInvariant() : "";
            if (mechanism == "PLAIN")
            {
                if (parts.Length < 3)
                {
                    await writer.WriteLineAsync("334 ");
                    await reader.ReadLineAsync();
                }
                await writer.WriteLineAsync("235 Authentication successful");
            }
            else if (mechanism == "LOGIN")
            {
                if (parts.Length < 3)
                {
                    await writer.WriteLineAsync("334 VXNlcm5hbWU6");
                    await reader.ReadLineAsync();
                }
                await writer.WriteLineAsync("334 UGFzc3dvcmQ6");
                await reader.ReadLineAsync();
                await writer.WriteLineAsync("235 Authentication successful");
            }
            else
            {
                await writer.WriteLineAsync("504 Unrecognized authentication type");
            }
        }

        private static string Address(string line)
        {
            var start = line.IndexOf('<');
            var end = line.IndexOf('>', start + 1);
            return start >= 0 && end > start ? line.Substring(start + 1, end - start - 1) : line.Substring(line.IndexOf(':') + 1).Trim();
        }

        public void Dispose()
        {
            stop.Cancel();
            listener.Stop();
        }
    }
}
