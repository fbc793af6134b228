/*
 * Stand-in for the add-in's web service (not the real one): starts BelvenixService on loopback.
 * Usage: BelvenixService.exe PORT [USER:PASSWORD ...] [--setting FOLDER]
 * With --setting it writes the add-in's SKETPGHA setting file into FOLDER, pointing the add-in here.
 */
using System;
using System.Threading;

namespace Belvenix.Stubs
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var service = new BelvenixService(int.Parse(args[0])))
            {
                for (int i = 1; i < args.Length; i++)
                {
                    if (args[i] == "--setting")
                        service.WriteSetting(args[++i]);
                    else
                    {
                        var parts = args[i].Split(new[] { ':' }, 2);
                        service.AddUser(parts[0], parts[1]);
                    }
                }
                service.Start();
                Console.WriteLine("Serving " + service.Address);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
