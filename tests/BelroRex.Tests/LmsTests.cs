using System.Collections.Generic;
using System.IO;
using System.IO.Hashing;
using System.Linq;
using Android.App;
using BelroRex.DatabaseModels;
using BelroRex.Utils;
using Xunit;

namespace BelroRex.Tests
{
    public class LmsTests
    {
        static Downloads Row(MainView main, string lesson)
        {
            return main.Mdb.TableDownloads.Single(d => d.Course == "COURSE01" && d.Lesson == lesson);
        }

        [Fact]
        public void LessonDownloadStoresEveryListedFileWithItsStatusAndCrc()
        {
            using (AppHost.Site(out string url, out string site))
            {
                var host = new AppHost(AppHost.NewFolder());
                MainView main = host.StartLesson(url);
                string served = Path.Combine(site, "courses", "0001", "COURSE01", "L01");
                string local = Path.Combine(host.DataFolder, "data", "0001", "COURSE01", "L01");
                // lesson.js is not stored as served; read back through FIO with a path relative to
                // the data folder, it gives the served text. intro.mp4 is stored byte for byte.
                Assert.NotEqual(File.ReadAllBytes(Path.Combine(served, "lesson.js")), File.ReadAllBytes(Path.Combine(local, "lesson.js")));
                Assert.Equal(File.ReadAllText(Path.Combine(served, "lesson.js")), FIO.ReadFileIntoString(Path.Combine("data", "0001", "COURSE01", "L01", "lesson.js")));
                Assert.Equal(File.ReadAllBytes(Path.Combine(served, "intro.mp4")), File.ReadAllBytes(Path.Combine(local, "intro.mp4")));

                // The row lists a COURSE-LESSON entry first, then each file as
                // version/course/lesson/name, in this order.
                Assert.Equal(new[] { "COURSE01-L01", "0001/COURSE01/L01/index.htm", "0001/COURSE01/L01/intro.mp4", "0001/COURSE01/L01/lesson.js" }, Row(main, "L01").DownloadFiles.Select(f => f.File));
                Assert.All(Row(main, "L01").DownloadFiles, f => Assert.Equal(200, f.Status));
                CourseBase course = main.Mdb.TableCourseBase.Single(c => c.Code == "COURSE01");
                // The content file's Crc is the decimal CRC-32 of the served bytes, keyed by a
                // path relative to the course.
                Assert.Equal(Crc32.HashToUInt32(File.ReadAllBytes(Path.Combine(served, "lesson.js"))).ToString(), course.ContentFiles.Single(c => c.Path == "L01/lesson.js").Crc);

                string missing = Directory.CreateDirectory(Path.Combine(site, "courses", "0001", "COURSE01", "L02")).FullName;
                File.WriteAllText(Path.Combine(missing, "index.htm"), "<html></html>");
                // The index lists gone.js, which the server does not have.
                File.WriteAllBytes(Path.Combine(missing, "libidx"), ContentServer.Server.PackIndex(new Dictionary<string, uint> { { "index.htm", 1 }, { "gone.js", 2 } }));
                // Goes back to the course list before following the next lesson link.
                host.OnUi(() => host.SellaFen.BackPressed());
                host.Top.FollowLink("cmd://run_lesson?id=8&course=COURSE01&lesson=L02&version=0001");
                AppHost.WaitFor(() => main.RunningLesson);
                // The entries are COURSE01-L02, index.htm and gone.js; the file that cannot be
                // fetched ends with status 490.
                Assert.Equal(new[] { 200, 200, 490 }, Row(main, "L02").DownloadFiles.Select(f => f.Status));
            }
        }

        static string PendingDownloads(string url)
        {
            string folder = AppHost.NewFolder();
            var first = new AppHost(folder);
            first.SetSetting("CNCPServer", url.Substring("http://".Length));
            MasterDB mdb = first.Start(url).Mdb;
            // A row left part done: status 0 on the first entry, 490 on lesson.js and 200 on
            // intro.mp4. Save(true) stores it before the restart.
            mdb.AddItem(new Downloads(7, "COURSE01", "L01", new List<DownloadFile> {
                new DownloadFile("COURSE01-L01", "6-0001", 0), new DownloadFile("0001/COURSE01/L01/lesson.js", "9", 490), new DownloadFile("0001/COURSE01/L01/intro.mp4", "5", 200) }));
            mdb.Save(true);
            return folder;
        }

        [Fact]
        public void PendingDownloadsResumeOnYes()
        {
            using (AppHost.Site(out string url, out _))
            {
                var host = new AppHost(PendingDownloads(url));
                Assert.Equal(0, host.Execute(url));
                host.Dialog("ResumeDownloadsKey").Press(Lang.Text("Sí"));
                AppHost.WaitFor(() => MainView._this.LmsPage.pageLoaded);
                // On Yes the row ends with four entries, all 200.
                AppHost.WaitFor(() => Row(MainView._this, "L01").DownloadFiles.Count == 4 && Row(MainView._this, "L01").DownloadFiles.All(f => f.Status == 200));
                Assert.True(File.Exists(Path.Combine(host.DataFolder, "data", "0001", "COURSE01", "L01", "index.htm")));
                // lesson.js can appear on disk after the row shows 200, so this waits for it
                // separately.
                AppHost.WaitFor(() => File.Exists(Path.Combine(host.DataFolder, "data", "0001", "COURSE01", "L01", "lesson.js")));
            }
        }

        [Fact]
        public void PendingDownloadsAreAbandonedOnNoAndSaved()
        {
            using (AppHost.Site(out string url, out _))
            {
                var host = new AppHost(PendingDownloads(url));
                Assert.Equal(0, host.Execute(url));
                host.Dialog("ResumeDownloadsKey").Press(Lang.Text("No"));
                AppHost.WaitFor(() => MainView._this.LmsPage.pageLoaded);
                // On No the row shrinks from three entries to two.
                AppHost.WaitFor(() => Row(MainView._this, "L01").DownloadFiles.Count == 2);
                Assert.Equal(new[] { -1, 200 }, Row(MainView._this, "L01").DownloadFiles.Select(f => f.Status));
                host.OnUi(() => host.SellaFen.AppEnterBackground());
                // The abandoned status of -1 is stored when the app goes to the background.
                Assert.Contains("<Status>-1</Status>", File.ReadAllText(Path.Combine(host.DataFolder, "databases", "SellaFen-DB", "DB.Downloads.xml")));
            }
        }

        [Fact]
        public void LoginFromThePageIsKeptAfterARestartAndABadCommandIsLogged()
        {
            using (AppHost.Site(out string url, out _))
            {
                string folder = AppHost.NewFolder();
                var host = new AppHost(folder);
                host.Start(url);
                // The name is percent-decoded, so Ana%20Lopez is stored as "Ana Lopez".
                host.Top.FollowLink("cmd://login?user=u1&name=Ana%20Lopez&session=s-1");
                // A non-numeric id is a bad command: it is logged and no lesson starts.
                host.Top.FollowLink("cmd://run_lesson?id=x");
                AppHost.WaitFor(() => File.ReadAllText(Path.Combine(folder, "BelroRexTest")).Contains("Command [cmd://run_lesson] error: "));
                Assert.False(MainView._this.RunningLesson);
                host.OnUi(() => host.SellaFen.AppEnterBackground());

                Account account = new AppHost(folder).Start(url).Account;
                Assert.Equal("u1", account.UserName);
                Assert.Equal("Ana Lopez", account.UserFullName);
                Assert.Equal("s-1", account.Session);
            }
        }

        [Fact]
        public void BackBeforeTheCourseListLoadsEndsAndAfterGoesBackInThePage()
        {
            var down = new AppHost(AppHost.NewFolder());
            // Nothing listens on a free port, so the app shows the connection form.
            Assert.Equal(0, down.Execute("http://127.0.0.1:" + AppHost.FreePort()));
            AppHost.WaitFor(() => MainView._this.FormErrorConnection != null && down.Top == MainView._this.FormErrorConnection.WebView);
            // Before the list loads, Back returns true, and the app still runs until the form
            // answers with result=0.
            Assert.True(down.OnUi(() => down.SellaFen.BackPressed()));
            down.Top.FollowLink("cmd://form_connection?result=0");
            Assert.True(down.Exited.Wait(20000));

            using (AppHost.Site(out string url, out string site))
            {
                File.WriteAllText(Path.Combine(site, "page2.htm"), "<html></html>");
                var host = new AppHost(AppHost.NewFolder());
                MainView main = host.Start(url);
                host.Top.FollowLink(url + "/page2.htm");
                AppHost.WaitFor(() => host.Top.Url == url + "/page2.htm");
                Assert.False(host.OnUi(() => host.SellaFen.BackPressed()));
                // After the list has loaded, Back goes back inside the page through a script.
                Assert.StartsWith("(Contenedor.vista", main.LmsPage.WebView.Scripts.Last());
                AppHost.WaitFor(() => host.Top.Url == url);
            }
        }

        [Fact]
        public void FileChosenForThePageIsHandedOnOnce()
        {
            using (AppHost.Site(out string url, out _))
            {
                var host = new AppHost(AppHost.NewFolder());
                MainView main = host.Start(url);
                // A result that arrives before any file input asked for one is not handed on.
                host.SellaFen.ActivityResult(new Java.Lang.String("/tmp/nothing-asked.pdf"));
                main.LmsPage.WebView.TapFileInput();
                AppHost.WaitFor(() => App.mUploadMessage != null);
                Assert.NotNull(host.Activity.StartedForResult);
                host.OnUi(() => host.SellaFen.ActivityResult(new Java.Lang.String("/tmp/answer.pdf")));
                // A second result after the first has been handed on is dropped.
                host.OnUi(() => host.SellaFen.ActivityResult(new Java.Lang.String("/tmp/again.pdf")));
                Assert.Equal(new[] { "/tmp/answer.pdf" }, main.LmsPage.WebView.UploadedFiles);

                main.LmsPage.WebView.TapFileInput();
                AppHost.WaitFor(() => App.mUploadMessage != null);
                // A result that is not a Java object clears the pending request without handing on
                // a file.
                host.OnUi(() => host.SellaFen.ActivityResult("not a Java object"));
                Assert.Null(App.mUploadMessage);
                Assert.Single(main.LmsPage.WebView.UploadedFiles);
            }
        }
    }
}
