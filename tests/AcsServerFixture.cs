/*
 * Starts one test server for each use. Each time it loads acs-data.json from the test folder, lets
 * the caller edit that data, builds the server on the given port with an optional TLS certificate,
 * and runs it on a background thread. Dispose stops the server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using AccessControlServer;

namespace Dranetia.AccessControl.Tests
{
    /// <summary>
    /// Runs the access control server stand-in on a free loopback port with a fresh copy of its data.
    /// </summary>
    public sealed class AcsServerFixture : IDisposable
    {
        public AcsServer Server { get; }

        public AcsServerFixture(bool tls = false, int port = 0, Action<AcsData> change = null)
        {
            // Loading the file anew gives each fixture its own data, so one test's changes never
            // reach the next.
            AcsData data = AcsData.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "acs-data.json"));
            // The edit runs before the server is built, so the server starts with the changed
            // data.
            change?.Invoke(data);
            Server = new AcsServer(data, port, tls ? MakeCertificate() : null);
            // A background thread does not keep the test process alive if Stop is never reached.
            new Thread(Server.Run) { IsBackground = true }.Start();
        }

        public int Port { get { return Server.Port; } }

        public void Dispose()
        {
            Server.Stop();
        }

        /// <summary>
        /// A self-signed certificate for 127.0.0.1, made with openssl in a PFX that Mono reads.
        /// </summary>
        private static string MakeCertificate()
        {
            // A new folder for each call keeps the key files of different fixtures apart.
            string dir = Path.Combine(Path.GetTempPath(), "acs-tls-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Openssl(dir, "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -subj /CN=127.0.0.1 -days 2");
            Openssl(dir, "pkcs12 -export -inkey key.pem -in cert.pem -out server.pfx -passout pass: " +
                "-certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
            return Path.Combine(dir, "server.pfx");
        }

        private static void Openssl(string dir, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("openssl", arguments)
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(start))
            {
                // Standard error is read to the end before waiting, so a full pipe cannot block
                // openssl and hang WaitForExit.
                process.StandardError.ReadToEnd();
                process.WaitForExit();
            }
        }
    }
}
