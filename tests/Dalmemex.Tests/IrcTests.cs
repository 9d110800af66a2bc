/*
 * Tests for Debug's IRC output. The constructor starts an IRC server from ngircd.conf and retries
 * the TCP connection until it succeeds. It then registers as a watcher and joins #debug, waiting
 * for the 001 welcome and the 366 end-of-names replies. The WaitFor overloads read lines until one
 * contains the given text and throw at end of stream. Dispose shuts Debug down before it closes
 * the connection and kills the server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Dalmemex.Tests
{
    /// <summary>
    /// IRC-Ausgabe gegen einen echten ngircd aus tests/ngircd.conf (127.0.0.1:16667).
    /// </summary>
    public class IrcTests : IDisposable
    {
        readonly Process _server;
        readonly TcpClient _client;
        readonly StreamReader _reader;
        readonly StreamWriter _writer;

        public IrcTests()
        {
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ngircd.conf");
            _server = Process.Start(new ProcessStartInfo("ngircd", "-n -f " + config) { UseShellExecute = false, RedirectStandardOutput = true });
            // i counts failed attempts. The 51st failure (i == 50) rethrows, which gives the
            // server about five seconds to start listening.
            for (int i = 0; _client == null; i++)
            {
                try
                {
                    _client = new TcpClient("127.0.0.1", 16667);
                }
                catch (SocketException)
                {
                    if (i == 50) throw;
                    Thread.Sleep(100);
                }
            }
            // A read that waits more than 10 s throws IOException, so a missing reply fails the
            // test instead of hanging it.
            _client.ReceiveTimeout = 10000;
            _reader = new StreamReader(_client.GetStream());
            _writer = new StreamWriter(_client.GetStream());
            // Der Zuhoerer belegt den Nick "dbgbot", den der Bot dann haben will.
            Send("NICK dbgbot\r\nUSER watcher 0 * :watcher");
            WaitFor(" 001 ");
            Send("JOIN #debug");
            WaitFor(" 366 ");
        }

        public void Dispose()
        {
            Debug.Dispose();
            _client.Close();
            _server.Kill();
            _server.WaitForExit();
        }

        void Send(string line)
        {
            _writer.Write(line + "\r\n");
            _writer.Flush();
        }

        string WaitFor(string part)
        {
            return WaitFor(_reader, part);
        }

        static string WaitFor(StreamReader reader, string part)
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Contains(part))
                {
                    return line;
                }
            }
            throw new EndOfStreamException(part);
        }

        [Fact]
        public void EachLineArrivesAsNoticeFromTheRenamedBot()
        {
            // SetUpIrc runs on a task because it blocks until registration. The watcher already
            // holds the nick dbgbot, so the bot is expected to join as dbgbot0.
            Task setUp = Task.Run(() => Debug.SetUpIrc("127.0.0.1", 16667, "#debug", "dbgbot"));
            Assert.True(setUp.Wait(10000), "the bot did not register");
            Assert.StartsWith(":dbgbot0!", WaitFor(" JOIN "));

            Debug.AddText("hello channel");

            // The notice is expected to go to the channel with two non-space tokens before the
            // text, as in the log file.
            Assert.Matches(@"^:dbgbot0!\S+ NOTICE #debug :\S+ \S+ hello channel$", WaitFor(" NOTICE "));
        }

        [Fact]
        public void BotAnswersPingsAndFailsWhenTheServerCloses()
        {
            // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint. From
            // here the test plays the IRC server itself.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task setUp = Task.Run(() => Debug.SetUpIrc("127.0.0.1", port, "#debug", "bot"));
            using (TcpClient bot = listener.AcceptTcpClient())
            {
                bot.ReceiveTimeout = 5000;
                StreamReader reader = new StreamReader(bot.GetStream());
                StreamWriter writer = new StreamWriter(bot.GetStream());
                // A PING sent before the welcome must already be answered with the same token.
                writer.Write("PING :during\r\n");
                writer.Flush();
                WaitFor(reader, "PONG :during");
                // Numeric 001 completes registration, after which setUp must finish. A later PING
                // must still get its PONG, so the bot keeps reading.
                writer.Write(":srv 001 bot :Welcome\r\n");
                writer.Flush();
                Assert.True(setUp.Wait(5000), "the bot did not register");
                writer.Write("PING :after\r\n");
                writer.Flush();
                WaitFor(reader, "PONG :after");
            }

            // The second connection is closed right after its NICK arrives. SetUpIrc is then
            // expected to fail with an IOException wrapped in the task's AggregateException.
            Task closed = Task.Run(() => Debug.SetUpIrc("127.0.0.1", port, "#debug", "bot"));
            using (TcpClient bot = listener.AcceptTcpClient())
            {
                WaitFor(new StreamReader(bot.GetStream()), "NICK bot");
            }
            listener.Stop();
            Assert.IsType<IOException>(Assert.Throws<AggregateException>(() => closed.Wait(5000)).InnerException);
        }
    }
}
