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
                    Security.XORBuffer(buffer, key, chunk[0], buffer.Length);
                    fs.Write(buffer, 0, buffer.Length);
                }
            }
            Assert.NotEqual(plain, File.ReadAllBytes(file));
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
            using (var deflate = new DeflateStream(packed, CompressionLevel.Optimal, true))
                deflate.Write(data, 0, data.Length);
            packed.Position = 0;
            Assert.Equal(data, Compress.UnPack(packed).ToArray());

            Assert.Equal(data, Compress.UnPack(new MemoryStream(data)).ToArray());
        }
    }
}
