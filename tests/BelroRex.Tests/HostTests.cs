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
        public void HostRunsTheAppAgainstTheContentServerAndQuitEndsItWithStatusZero()
        {
            string hostDll = Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "BelroRex.Tests"), Path.Combine("example", "Host")), "Host.dll");
            using (AppHost.Site(out string url, out _))
            {
                var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
                foreach (string argument in new[] { hostDll, "Demo", url, AppHost.NewFolder() })
                    start.ArgumentList.Add(argument);
                var output = new StringBuilder();
                using (Process host = Process.Start(start))
                {
                    host.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
                    host.BeginOutputReadLine();
                    AppHost.WaitFor(() => { lock (output) return output.ToString().Contains("page finished: " + url); });
                    host.StandardInput.WriteLine("quit");
                    Assert.True(host.WaitForExit(30000));
                    Assert.Equal(0, host.ExitCode);
                }
                Assert.Contains("exit 0", output.ToString());
            }
        }
    }
}
