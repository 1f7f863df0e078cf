using System;
using System.IO;
using System.Linq;
using System.Threading;
using BelroRex.DatabaseModels;
using CAE.Media.Audio.WaveLib;
using Xunit;

namespace BelroRex.Tests
{
    public class LessonTests
    {
        [Fact]
        public void LessonPageTakesTheCourseListsPlace()
        {
            using (AppHost.Site(out string url, out string site))
            {
                var host = new AppHost(AppHost.NewFolder());
                MainView main = host.StartLesson(url);
                // The lesson is opened from its local copy under data/<version>/<course>/<lesson>.
                Assert.Equal("file://" + Path.Combine(host.DataFolder, "data", "0001", "COURSE01", "L01", "index.htm"), main.LessonPage.WebView.Url);
                Assert.Equal(File.ReadAllText(Path.Combine(site, "courses", "0001", "COURSE01", "L01", "index.htm")), main.LessonPage.WebView.Page);
                // The lesson view goes on top only after loading, so this waits instead of
                // asserting at once.
                AppHost.WaitFor(() => host.Top == main.LessonPage.WebView);
                Assert.False(host.OnUi(() => main.IsChildView(main.LmsPage.WebView)));
            }
        }

        [Fact]
        public void BackLeavesTheLessonWithItsProgressStored()
        {
            using (AppHost.Site(out string url, out _))
            {
                var host = new AppHost(AppHost.NewFolder());
                MainView main = host.StartLesson(url);
                // Granting the microphone starts a recorder, so leaving the lesson has one to
                // stop.
                host.OnUi(() => host.SellaFen.MicroPermission(true));
                Lesson lesson = main.Mdb.TableLesson.Single(l => l.Id == 7);
                // Over one second passes, so the session time, kept in whole seconds, is no longer
                // 00:00:00.
                Thread.Sleep(1100);

                Assert.False(host.OnUi(() => host.SellaFen.BackPressed()));
                Assert.Contains("Flujo.ExitCommandDone();", main.LessonPage.WebView.Scripts);
                Assert.Null(main.LessonPage.AudioRecorder);
                Assert.NotEqual("00:00:00", lesson.SessionTime);
                Assert.Equal(lesson.SessionTime, lesson.TotalTime);
                Assert.False(lesson.IsSynchronized);
                Assert.False(main.RunningLesson);
                Assert.Same(main.LmsPage.WebView, host.Top);
                // The course list is told lesson 7's new total time.
                Assert.Contains("UpdateLesson(7,'',0,'" + lesson.TotalTime + "');", main.LmsPage.WebView.Scripts);
            }
        }

        [Fact]
        public void BackgroundStoresInterimProgressAndForegroundBringsTheMediaBack()
        {
            using (AppHost.Site(out string url, out _))
            {
                var host = new AppHost(AppHost.NewFolder());
                MainView main = host.StartLesson(url);
                host.OnUi(() => host.SellaFen.MicroPermission(true));
                Assert.NotNull(main.LessonPage.AudioRecorder);
                Thread.Sleep(1100);

                host.OnUi(() => host.SellaFen.AppEnterBackground());
                Lesson lesson = main.Mdb.TableLesson.Single(l => l.Id == 7);
                Assert.NotEqual("00:00:00", lesson.SessionTime);
                // Going to the background stores only the session time; TotalTime is still unset.
                Assert.Null(lesson.TotalTime);
                Assert.Null(main.LessonPage.AudioRecorder);
                Assert.True(main.RunningLesson);
                string saved = File.ReadAllText(Path.Combine(host.DataFolder, "databases", "SellaFen-DB", "DB.Lesson.xml"));
                Assert.Contains("<SessionTime>" + lesson.SessionTime + "</SessionTime>", saved);

                host.OnUi(() => host.SellaFen.AppBecomeActive());
                Assert.NotNull(main.LessonPage.AudioRecorder);
            }
        }

        [Fact]
        public void ClosingStoresTheFinalProgressSavesAndEnds()
        {
            using (AppHost.Site(out string url, out _))
            {
                var host = new AppHost(AppHost.NewFolder());
                MainView main = host.StartLesson(url);
                host.Quit();
                Assert.Equal(0, host.ExitCode);
                Assert.False(main.RunningLesson);
                string saved = File.ReadAllText(Path.Combine(host.DataFolder, "databases", "SellaFen-DB", "DB.Lesson.xml"));
                // Matches any total under ten seconds, since the test quits right after the start.
                Assert.Contains("<TotalTime>00:00:0", saved);
                // The log file is named after the app name passed to Execute.
                Assert.Contains("Exit BelroRexTest", File.ReadAllText(Path.Combine(host.DataFolder, "BelroRexTest")));
            }
        }

        [Fact]
        public void MicrophoneGrantedRecordsAndDeniedTellsTheLesson()
        {
            string wav = Path.Combine(AppHost.NewFolder(), "voice.wav");
            using (var writer = new BinaryWriter(File.Create(wav)))
            {
                // 8000 samples of 16-bit mono at 8000 Hz make one second of audio, which is 16000
                // data bytes.
                short[] samples = Enumerable.Range(0, 8000).Select(i => (short)(8000 * Math.Sin(i / 5.0))).ToArray();
                // RIFF size is 36 + 16000 = 16036: the rest of the header plus the data.
                writer.Write("RIFF".ToCharArray()); writer.Write(36 + samples.Length * 2); writer.Write("WAVE".ToCharArray());
                writer.Write("fmt ".ToCharArray()); writer.Write(16); writer.Write((short)1); writer.Write((short)1);
                // Byte rate is 8000 Hz × 2 bytes = 16000; block align is 2 bytes per mono sample.
                writer.Write(8000); writer.Write(16000); writer.Write((short)2); writer.Write((short)16);
                writer.Write("data".ToCharArray()); writer.Write(samples.Length * 2);
                foreach (short sample in samples)
                    writer.Write(sample);
            }
            // The recorder reads this file instead of a microphone. It is cleared in finally so
            // later tests do not record from it.
            Environment.SetEnvironmentVariable(WaveRecorder.InputVariable, wav);
            try
            {
                using (AppHost.Site(out string url, out _))
                {
                    var host = new AppHost(AppHost.NewFolder());
                    MainView main = host.StartLesson(url);
                    host.OnUi(() => host.SellaFen.MicroPermission(true));
                    AppHost.WaitFor(() => main.LessonPage.AudioRecorder.AudioBytes != null);
                    // Only the data bytes are recorded, without the 44-byte header.
                    Assert.Equal(16000, main.LessonPage.AudioRecorder.AudioBytes.Length);

                    host.OnUi(() => host.SellaFen.MicroPermission(false));
                    Assert.Contains("AudioRecorder.MicrofonoProhibido(" + App.RECORDER_ID + ");", main.LessonPage.WebView.Scripts);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable(WaveRecorder.InputVariable, null);
            }
        }

        [Fact]
        public void ChangeInvalidatesBothPages()
        {
            using (AppHost.Site(out string url, out _))
            {
                var host = new AppHost(AppHost.NewFolder());
                MainView main = host.Start(url);
                host.OnUi(() => host.SellaFen.Change());
                // The lesson page exists and is invalidated even with no lesson running.
                Assert.Equal(1, main.LmsPage.WebView.InvalidateCount);
                Assert.Equal(1, main.LessonPage.WebView.InvalidateCount);
            }
        }
    }
}
