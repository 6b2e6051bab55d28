// Stand-in for the access control server: a console program that serves the IPC protocol on 127.0.0.1.
using System;
using System.IO;

namespace AccessControlServer
{
    /// <summary>
    /// Starts the stand-in: AccessControlServer.exe PORT [--tls CERT.pfx] [DATA.json]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: AccessControlServer.exe PORT [--tls CERT.pfx] [DATA.json]");
                return 2;
            }

            int tls = Array.IndexOf(args, "--tls");
            string certificate = tls >= 0 && tls + 1 < args.Length ? args[tls + 1] : null;
            string dataFile = Array.Find(args, a => a.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "acs-data.json");

            AcsServer server = new AcsServer(AcsData.Load(dataFile), port, certificate);
            Console.WriteLine("Access control server stand-in on 127.0.0.1:" + server.Port + (certificate != null ? " (TLS)" : ""));
            server.Run();
            return 0;
        }
    }
}
