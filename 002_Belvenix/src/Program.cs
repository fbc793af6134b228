/*
 * Sends each command-line argument, with every "belvenixplus:" removed, as ASCII text to local TCP
 * port 9808, opening one connection per argument.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Belvenix
{
    class Program
    {


        private static void Main(string[] args)
        {
            int i = 0;
            while (i < args.Length)
            {
                try
                {
                    // Released on every path, also when connecting or writing fails.
                    using TcpClient client = new TcpClient();
                    client.Connect("127.0.0.1", 9808);
                    // Replace removes every occurrence, not only a leading one.
                    string msg = args[i].Replace("belvenixplus:", "");
                    Stream stream = client.GetStream();

                    ASCIIEncoding encoding = new ASCIIEncoding();
                    // ASCIIEncoding turns any non-ASCII character into '?'.
                    byte[] bytes = encoding.GetBytes(msg);

                    stream.Write(bytes, 0, bytes.Length);

                    client.Close();
                }
                catch(Exception)
                {

                }
                // Also reached after a swallowed exception, so one failed send doesn't stop the
                // remaining arguments.
                i = i + 1;
            }


        }
    }
}
