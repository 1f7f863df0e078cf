using System.Linq;
using System.Net;
using Android.App;
using Xunit;

namespace BelroRex.Tests
{
    public class StartTests
    {
        [Fact]
        public void SavedCncpServerGivesTheCoursePathsAndTheLmsLoads()
        {
            using (AppHost.Site(out string url, out _))
            {
                var host = new AppHost(AppHost.NewFolder());
                host.SetSetting("CNCPServer", url.Substring("http://".Length));
                MainView main = host.Start(url);
                Assert.Equal(url + "/courses/", App.REMOTE_COURSESPATH[0]);
                Assert.Equal(url + "/courses/", App.REMOTE_RUNTIMEPATH[0]);
                Assert.Same(main.LmsPage.WebView, host.Top);
                Assert.Equal(url, host.Top.Url);
            }
        }

        [Fact]
        public void CncpServerThatDoesNotAnswerKeepsTheCoursesPath()
        {
            using (AppHost.Site(out string url, out _))
            {
                var host = new AppHost(AppHost.NewFolder());
                // Nothing listens on this port, so both paths keep the default.
                host.SetSetting("CNCPServer", "127.0.0.1:" + AppHost.FreePort());
                host.Start(url);
                Assert.Equal(App.REMOTE_DEFAULTPATH, App.REMOTE_COURSESPATH[0]);
                Assert.Equal(App.REMOTE_DEFAULTPATH, App.REMOTE_RUNTIMEPATH[0]);
            }
        }

        [Fact]
        public void ConnectionPageRetrySavesAndAppliesTheSettingsAndRetriesTheLms()
        {
            int port = AppHost.FreePort();
            string server = "127.0.0.1:" + port;
            var host = new AppHost(AppHost.NewFolder());
            // The stored login is shown in the form. The retry then clears it, because the form
            // sends proxy_user empty.
            host.SetSetting("ProxyLogin", "old-user");
            Assert.Equal(0, host.Execute("http://" + server));
            AppHost.WaitFor(() => MainView._this.FormErrorConnection != null && host.Top == MainView._this.FormErrorConnection.WebView);
            Assert.Contains(host.Top.Scripts, s => s.StartsWith("FormConnection(") && s.Contains("'old-user'"));
            Assert.Contains("FormConnection", host.Top.Page);

            // The site starts on the port that did not answer before, so the retry reaches it.
            using (AppHost.Site(out string url, out _, port))
            {
                host.Top.FollowLink("cmd://form_connection?result=1&proxy_server=proxy.example%3A3128&proxy_user=&proxy_password=&cncp_server=" + server);
                AppHost.WaitFor(() => MainView._this.LmsPage.pageLoaded);
                Assert.Equal("proxy.example:3128", host.GetSetting("ProxyServer"));
                Assert.Null(host.GetSetting("ProxyLogin"));
                Assert.Equal(server, host.GetSetting("CNCPServer"));
                // The proxy is applied to the process-wide default web proxy.
                Assert.Equal("proxy.example", ((WebProxy)WebRequest.DefaultWebProxy).Address.Host);
                Assert.Equal(url + "/courses/", App.REMOTE_COURSESPATH[0]);
                AppHost.WaitFor(() => host.Top == MainView._this.LmsPage.WebView);
            }
        }

        [Fact]
        public void ConnectionPageCancelEndsTheApp()
        {
            var host = new AppHost(AppHost.NewFolder());
            Assert.Equal(0, host.Execute("http://127.0.0.1:" + AppHost.FreePort()));
            AppHost.WaitFor(() => MainView._this.FormErrorConnection != null && host.Top == MainView._this.FormErrorConnection.WebView);
            host.Top.FollowLink("cmd://form_connection?result=0");
            Assert.True(host.Exited.Wait(20000));
            Assert.Equal(0, host.ExitCode);
        }

        [Fact]
        public void ExceptionInExecuteShowsTheErrorAndReturnsMinusOne()
        {
            var host = new AppHost(AppHost.NewFolder());
            // Port 1 is a server that does not answer, and a null app name makes Execute fail. The
            // constructor cleared Shown, so exactly one dialog is expected.
            Assert.Equal(-1, host.Execute("http://127.0.0.1:1", appName: null));
            lock (AlertDialog.Shown)
                Assert.StartsWith("Application (dll) error:", AlertDialog.Shown.Single().Message);
        }
    }
}
