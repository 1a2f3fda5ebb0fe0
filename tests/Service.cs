using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace KNmIncolBD.Tests
{
    /// <summary>Runs the stand-in service under mono on a free port with a temporary database.</summary>
    public class Service : IDisposable
    {
        public const string Password = "secret";
        public readonly string Port = FreePort();
        public readonly List<string> Lines = new List<string>();
        private readonly string database = Path.GetTempFileName();
        private Process process;

        public Service()
        {
            Start();
        }

        public static string FreePort()
        {
            // Port 0 lets the system choose an unused port, which is read back from the listener's
            // endpoint before the listener is stopped to free it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            return port;
        }

        private void Start()
        {
            string root = AppContext.BaseDirectory;
            // Climbs from the test output directory, itself included, to the nearest directory
            // holding stubs, where the service's build output lies.
            while (!Directory.Exists(Path.Combine(root, "stubs")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            string exe = Path.Combine(root, "stubs/KNmIncolWCF/bin/Debug/net48/KNmIncolWCF.exe");
            process = Process.Start(new ProcessStartInfo("mono", $"{exe} {Port} {Password} {database}") { RedirectStandardOutput = true });
            TaskCompletionSource listening = new TaskCompletionSource();
            process.OutputDataReceived += (sender, e) =>
            {
                lock (Lines)
                {
                    Lines.Add(e.Data);
                }
                // Data is null once output ends, and that null is still added to Lines.
                if (e.Data != null && e.Data.StartsWith("Listening"))
                {
                    listening.TrySetResult();
                }
            };
            process.BeginOutputReadLine();
            if (!listening.Task.Wait(TimeSpan.FromSeconds(30)))
            {
                throw new TimeoutException("the stand-in service did not start");
            }
        }

        public void Restart()
        {
            process.Kill();
            process.WaitForExit();
            Start();
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            File.Delete(database);
        }
    }
}
