using System;
using System.IO;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace RemoteLanded {
    internal static class Launcher {
        public const string Version = "1.0.0.0";
        private const int Port = 4173;
        private const string ServerProcess = "RemoteLanded-Server";

        [STAThread]
        private static int Main(string[] args) {
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            // Flags are matched anywhere in args, in any order.
            bool background = Array.IndexOf(args, "--background") >= 0;
            // Stop wins over every other flag and returns 0 even when no matching process exists.
            if (Array.IndexOf(args, "--stop") >= 0) {
                foreach (Process process in Process.GetProcessesByName(ServerProcess)) {
                    // Errors such as a process that already exited are ignored, and each kill
                    // waits at most 5 seconds.
                    try { process.Kill(); process.WaitForExit(5000); } catch {}
                }
                return 0;
            }

            if (!Listening()) {
                ProcessStartInfo serverInfo = new ProcessStartInfo(
                    Path.Combine(directory, "runtime", "RemoteLanded-Server.exe"),
                    "\"" + Path.Combine(directory, "app", "server.js") + "\"");
                serverInfo.UseShellExecute = false;
                serverInfo.CreateNoWindow = true;
                serverInfo.WorkingDirectory = Path.Combine(directory, "app");
                try { Process.Start(serverInfo); }
                catch (Exception error) {
                    if (!background) Fail("RemoteLanded could not start: " + error.Message);
                    return 1;
                }

                // At most 80 polls of 250 ms, so roughly 20 seconds plus up to 300 ms per probe,
                // before the start counts as failed.
                for (int attempt = 0; attempt < 80 && !Listening(); attempt++) {
                    Thread.Sleep(250);
                }
                if (!Listening()) {
                    if (!background) {
                        // The path is only shown in the message; nothing here reads or checks that
                        // file.
                        string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RemoteLanded", "remotelanded.log");
                        Fail("RemoteLanded didn't start.\n\nDetails are in:\n" + log);
                    }
                    return 1;
                }
            }

            if (!background) {
                string url = "http://localhost:" + Port + "/";
                // UseShellExecute hands the URL to the default browser on Windows; Mono can't
                // shell-execute a URL on Unix, so xdg-open picks the browser there.
                ProcessStartInfo browserInfo = Environment.OSVersion.Platform == PlatformID.Unix
                    ? new ProcessStartInfo("xdg-open", url) : new ProcessStartInfo(url);
                browserInfo.UseShellExecute = true;
                Process.Start(browserInfo);
            }
            return 0;
        }

        private static bool Listening() {
            try {
                using (TcpClient client = new TcpClient()) {
                    IAsyncResult result = client.BeginConnect("127.0.0.1", Port, null, null);
                    // The handle also signals when a connection fails, so Connected separates
                    // success from refusal; a timeout or any exception yields false.
                    if (result.AsyncWaitHandle.WaitOne(300) && client.Connected) {
                        client.EndConnect(result);
                        return true;
                    }
                }
            } catch {}
            return false;
        }

        private static void Fail(string message) {
            MessageBox.Show(message, "RemoteLanded", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
