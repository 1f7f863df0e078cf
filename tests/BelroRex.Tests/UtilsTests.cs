using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Android.App;
using BelroRex.Utils;
using Xunit;

namespace BelroRex.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void FileObscuredInTwoChunksReadsBackWhole()
        {
            string folder = AppHost.NewFolder();
            Application.Context = new Activity(folder);
            // 600 lines of 7 to 9 bytes make 5290 bytes, so the second chunk holds 1194.
            string text = string.Concat(Enumerable.Range(0, 600).Select(i => "line " + i + "\n"));
            byte[] plain = Encoding.UTF8.GetBytes(text);
            string file = Path.Combine(folder, "lib.idx");
            byte[] key = Security.GetEncryptKey(file);
            using (FileStream fs = File.Create(file))
            {
                // Written as ContentDownloader does: each chunk obscured at its offset in the file.
                foreach (int[] chunk in new[] { new[] { 0, 4096 }, new[] { 4096, plain.Length - 4096 } })
                {
                    byte[] buffer = plain.Skip(chunk[0]).Take(chunk[1]).ToArray();
                    // Each chunk is obscured from its own offset in the file, so the key runs on
                    // across the boundary and the file reads back as if obscured in one pass.
                    Security.XORBuffer(buffer, key, chunk[0], buffer.Length);
                    fs.Write(buffer, 0, buffer.Length);
                }
            }
            // Without this check, a file left unobscured would also pass the read-back.
            Assert.NotEqual(plain, File.ReadAllBytes(file));
            // The text ends in a newline, so Split gives a final empty string, and the file must
            // read back with that empty last line.
            Assert.Equal(text.Split('\n'), FIO.GetLinesFromFile("lib.idx"));
        }

        [Fact]
        public void UnPackInflatesAPackedStreamAndCopiesAPlainOne()
        {
            byte[] data = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("packed index ", 100)));
            var packed = new MemoryStream();
            var header = new BinaryWriter(packed);
            header.Write(Compress.CDC_IDMAGIC);
            header.Write(2);
            header.Write(data.Length);
            // The stream is left open so it can be rewound. Disposing the DeflateStream first
            // writes out the last block.
            using (var deflate = new DeflateStream(packed, CompressionLevel.Optimal, true))
                deflate.Write(data, 0, data.Length);
            packed.Position = 0;
            Assert.Equal(data, Compress.UnPack(packed).ToArray());

            Assert.Equal(data, Compress.UnPack(new MemoryStream(data)).ToArray());

            // A header with another magic is not a packed stream: it is copied as it is.
            byte[] otherMagic = packed.ToArray();
            otherMagic[0] ^= 0xFF;
            Assert.Equal(otherMagic, Compress.UnPack(new MemoryStream(otherMagic)).ToArray());
        }

        [Fact]
        public void TimesAndQueryStringsReadAsTheLessonAndCommandsNeed()
        {
            Assert.Equal(3723, Time.StrToNum("1:02:03"));
            // A value with no colon reads as 0, not as seconds.
            Assert.Equal(0, Time.StrToNum("90"));
            // 90061 seconds is 25 hours, 1 minute and 1 second, and the hours do not wrap at 24.
            Assert.Equal("25:01:01", Time.NumToStr(90061));

            // A plus reads as a space and the word null as empty. Only the first equals sign
            // splits a pair, so the padding in data is kept.
            var qs = Text.ParseQueryString("?name=Ana+Lopez&session=null&server=127.0.0.1%3A80&data=YWI=");
            Assert.Equal("Ana Lopez", qs["name"]);
            Assert.Equal("", qs["session"]);
            Assert.Equal("127.0.0.1:80", qs["server"]);
            Assert.Equal("YWI=", qs["data"]);

            // The emoji's surrogate pair sits at indexes 1999 and 2000, so a cut after 2000
            // characters would split it. The result must still equal a single EscapeDataString
            // call.
            string longText = new string('a', 1999) + "\U0001F600b";
            Assert.Equal(System.Uri.EscapeDataString(longText), Text.UriEscapeLongDataString(longText));
        }

        [Fact]
        public void TextsAreInTheDeviceLanguageAndInEnglishWhenItHasNone()
        {
            // The culture is static and shared, so it is put back for the other tests.
            CultureInfo device = Lang.defaultCulture;
            try
            {
                Lang.defaultCulture = new CultureInfo("zh-CN");
                Assert.Equal("退出", Lang.Text("Salir"));
                Assert.Equal(8, Lang.GetIdxIdiom());
                Lang.defaultCulture = new CultureInfo("ja-JP");
                Assert.Equal("Exit", Lang.Text("Salir"));
            }
            finally
            {
                Lang.defaultCulture = device;
            }
        }

        [Fact]
        public void ResponseIsStoredObscuredWithTheHashOfItsPlainText()
        {
            var response = new DatabaseModels.Response(1);
            response.SetCommand("LMSGetValue(cmi.core.lesson_status)");
            response.SetResponse("LMS.Return('completed')");
            Assert.DoesNotContain("completed", response.Respond);
            Assert.Equal("LMSGetValue(cmi.core.lesson_status)", response.GetCommand("http://server"));
            Assert.Equal("LMS.Return('completed')", response.GetResponse());
            Assert.Equal(Security.ComputeMD5("LMS.Return('completed')"), response.Hash);
        }

        [Fact]
        public void BackDownloaderMarksCancelledFailedAndMissingVoconFiles()
        {
            Application.Context = new Activity(AppHost.NewFolder());
            // Nothing listens on a free port, so every request fails.
            App.REMOTE_COURSESPATH[0] = "http://127.0.0.1:" + AppHost.FreePort() + "/courses/";
            var downloader = new BackDownloader();
            var failed = new DatabaseModels.DownloadFile("0001/COURSE01/L01/page.js", "1");
            var vocon = new DatabaseModels.DownloadFile("0001/COURSE01/L01/vocon/words.js", "1");
            downloader.DownloadFile(failed, "COURSE01-L01");
            downloader.DownloadFile(vocon, "COURSE01-L01");
            Assert.Equal(490, failed.Status);
            Assert.Equal(200, vocon.Status);

            var cancelled = new DatabaseModels.DownloadFile("0001/COURSE01/L01/page.js", "1");
            // Cancelling COURSE01 also applies to the lesson key COURSE01-L01.
            downloader.Cancel("COURSE01");
            downloader.DownloadFile(cancelled, "COURSE01-L01");
            Assert.Equal(-1, cancelled.Status);
            Assert.False(ContentDownloader.Download("0001/../../outside.js"));
        }

        [Fact]
        public void LogKeepsTimeStampedLinesAtOrAboveItsLevel()
        {
            string file = Path.Combine(AppHost.NewFolder(), "log");
            Logging.LogEvent.LogFile = file;
            Logging.LogEvent.Level = Logging.LogLevel.Warn;
            Logging.LogEvent.Log.Info("not kept");
            Logging.LogEvent.Log.Warn("kept");
            Logging.LogEvent.Log.Error("failed", new IOException("disk"));
            string[] lines = File.ReadAllLines(file);
            Assert.Equal(2, lines.Length);
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} WARN kept$", lines[0]);
            Assert.Contains("ERROR failed System.IO.IOException: disk", lines[1]);
        }
    }
}
