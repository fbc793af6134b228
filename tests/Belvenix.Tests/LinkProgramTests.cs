/*
 * Runs the BelvenixLink program's private Main through reflection with "belvenixplus:" arguments.
 * It checks that each argument, without that prefix, is sent as ASCII over its own TCP connection
 * to loopback port 9808. It also checks that Main returns without throwing when nothing listens on
 * that port.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Belvenix.Tests
{
    public class LinkProgramTests
    {
        static void RunLink(params string[] args) =>
            Assembly.Load("BelvenixLink").GetType("Belvenix.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });

        /// <summary>
        /// Accepts one connection and reads until the sender closes it, so the result is the full
        /// text of a single link.
        /// </summary>
        static async Task<string> ReadOne(TcpListener listener)
        {
            using (var client = await listener.AcceptTcpClientAsync())
            {
                var buffer = new byte[1024];
                var stream = client.GetStream();
                var text = new StringBuilder();
                int read;
                while ((read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    text.Append(Encoding.ASCII.GetString(buffer, 0, read));
                return text.ToString();
            }
        }

        [Fact]
        public async Task HandsEachLinkToTheListenerWithoutItsPrefix()
        {
            var listener = new TcpListener(IPAddress.Loopback, 9808);
            listener.Start();
            try
            {
                // The accept starts before Main runs, so the first connection is already awaited.
                // The second connection waits in the listener's backlog until ReadOne is called
                // again.
                var first = ReadOne(listener);
                RunLink("belvenixplus:token-abc", "belvenixplus:token-def");
                Assert.Equal("token-abc", await first);
                Assert.Equal("token-def", await ReadOne(listener));
            }
            finally { listener.Stop(); }
        }

        [Fact]
        public void WithoutListenerEveryArgumentIsTriedAndNoneThrows()
        {
            // The test passes if Invoke returns, because any exception from Main would surface as
            // a TargetInvocationException.
            RunLink("belvenixplus:a", "belvenixplus:b");
        }
    }
}
