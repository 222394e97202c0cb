/*
 * Sets up what the updater tests run against. It copies the built program into temporary folders
 * and launches the updater under mono as a child process with its standard error captured. It
 * starts a long-lived process named BI.exe for the updater to stop, and a one-request loopback
 * HTTP server that can send part of a body and then hold the connection open.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

// Update.dir is static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BI.Update.Tests {
    static class Built {
        /// <summary>
        /// Read once from assembly metadata; a missing key makes First throw, so type
        /// initialization and every test using Built fail.
        /// </summary>
        public static readonly string ProgramDir = Metadata("ProgramDir"), StandInBI = Metadata("StandInBI");

        static string Metadata(string key) {
            return Path.GetFullPath(typeof(Built).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == key).Value);
        }

        public static string Folder(params string[] path) {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.Combine(path))).FullName;
        }

        public static void Copy(string from, string to) {
            // Runs cp -r without checking its exit code; when to already exists as a folder, cp
            // copies from into it instead of onto it.
            Process.Start("cp", string.Format("-r \"{0}\" \"{1}\"", from, to)).WaitForExit();
        }

        // BI.Update.exe with the README's start command's environment.
        public static Process StartUpdater(string programDir, string url) {
            // The url goes in unquoted, so an empty one leaves mono with only the exe path as
            // argument.
            var start = new ProcessStartInfo("mono", Path.Combine(programDir, "BI.Update.exe") + " " + url) {
                WorkingDirectory = programDir, UseShellExecute = false, RedirectStandardError = true
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["MONO_BROWSER_ENGINE"] = "webkit";
            start.EnvironmentVariables["MONO_PATH"] = Path.Combine(programDir, "Plugins");
            return Process.Start(start);
        }

        // A running BI: a native program named BI.exe, which Mono finds by name.
        public static Process StartRunningBI(string dir) {
            var path = Path.Combine(Folder(dir, "run"), "BI.exe");
            Copy("/bin/sleep", path);
            return Process.Start(path, "300");
        }

        // Serves one request on 127.0.0.1: the first `sent` bytes of the body, then waits for `release`.
        public static string Serve(byte[] body, int sent, WaitHandle release) {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() => {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream()) {
                    var reader = new StreamReader(stream);
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    // Content-Length always announces the whole body, so with sent at 100000 of
                    // 1000000 bytes the client sees a stalled download rather than an ended one.
                    var head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, sent);
                    // The connection stays open until release is set; an already set event closes
                    // it right after writing.
                    release.WaitOne();
                }
                listener.Stop();
            });
            return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/BI.rar";
        }

        public static bool WaitFor(Func<bool> condition) {
            // Polls every 100 ms for up to 30 seconds, then checks once more so a condition met at
            // the deadline still counts.
            for (var end = DateTime.Now.AddSeconds(30); !condition() && DateTime.Now < end; ) {
                Thread.Sleep(100);
            }
            return condition();
        }
    }
}
