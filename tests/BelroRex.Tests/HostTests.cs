using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace BelroRex.Tests
{
    public class HostTests
    {
        [Fact]
        public void HostRunsTheShippedSiteLessonAndQuitEndsItWithStatusZero()
        {
            // Finds Host.dll by swapping this project's folder for example/Host in the same build
            // output path. Both projects must use the same configuration and target framework.
            string hostDll = Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "BelroRex.Tests"), Path.Combine("example", "Host")), "Host.dll");
            // Five levels up from tests/BelroRex.Tests/bin/<config>/<framework>/ is the repository
            // root.
            string site = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "ContentServer", "site");
            int port = AppHost.FreePort();
            using (new ContentServer.Server(site, port))
            {
                string url = "http://127.0.0.1:" + port, data = AppHost.NewFolder();
                Directory.CreateDirectory(Path.Combine(data, "shared_prefs"));
                // The colon of host:port is stored percent-encoded, as %3A.
                File.WriteAllText(Path.Combine(data, "shared_prefs", "Settings.prefs"), "CNCPServer=127.0.0.1%3A" + port + "\n");
                var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
                foreach (string argument in new[] { hostDll, "Demo", url, data })
                    start.ArgumentList.Add(argument);
                var output = new StringBuilder();
                using (Process host = Process.Start(start))
                {
                    host.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
                    host.BeginOutputReadLine();
                    // Commands are sent on stdin only after the LMS page has finished loading.
                    AppHost.WaitFor(() => { lock (output) return output.ToString().Contains("page finished: " + url); });
                    host.StandardInput.WriteLine("open cmd://run_lesson?id=7&course=COURSE01&lesson=L01&version=0001");
                    AppHost.WaitFor(() => { lock (output) return output.ToString().Contains("index.htm \"Lesson one\""); });
                    host.StandardInput.WriteLine("back");
                    host.StandardInput.WriteLine("quit");
                    Assert.True(host.WaitForExit(30000));
                    host.WaitForExit(); // also waits for the redirected output to be read to its end
                    Assert.Equal(0, host.ExitCode);
                }
                // The host prints "exit 0" as it ends.
                Assert.Contains("exit 0", output.ToString());
            }
        }
    }
}
