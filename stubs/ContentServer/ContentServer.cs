// Replacement for the maker's servers: the CNCP local content server, its CDN and the LMS web
// server. It serves a folder on 127.0.0.1: GET /check answers "CNCP OK", GET / the folder's
// index.htm, GET and HEAD of a file the file with its hash as ETag, and GET of .../libidx in a
// folder without such a file that folder's packed index, computed from its files.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.IO.Hashing;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace ContentServer
{
    public sealed class Server : IDisposable
    {
        /// <summary>The magic of a packed stream's header, as the app's Compress reads it.</summary>
        const int IdMagic = 0x1a59dc03;

        readonly HttpListener listener = new HttpListener();
        readonly string root;

        public Server(string folder, int port)
        {
            root = Path.GetFullPath(folder);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(Listen);
        }

        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: ContentServer PORT FOLDER");
                return 2;
            }
            using (new Server(args[1], port))
            {
                Console.WriteLine("serving " + Path.GetFullPath(args[1]) + " on http://127.0.0.1:" + port + "/");
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
            return 0;
        }

        public void Dispose() { listener.Close(); }

        async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception) { context.Response.StatusCode = 500; }
                context.Response.Close();
            }
        }

        void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
            if (path == "")
                path = "index.htm";
            string file = Path.GetFullPath(Path.Combine(root, path));
            byte[] body;
            if (path == "check")
                body = Encoding.UTF8.GetBytes("CNCP OK");
            else if (!file.StartsWith(root + Path.DirectorySeparatorChar))
                body = null;
            else if (File.Exists(file))
            {
                body = File.ReadAllBytes(file);
                response.Headers["ETag"] = "\"" + Convert.ToHexStringLower(MD5.HashData(body)) + "\"";
            }
            else if (Path.GetFileName(file) == "libidx" && Directory.Exists(Path.GetDirectoryName(file)))
                body = PackIndex(IndexOf(Path.GetDirectoryName(file)));
            else
                body = null;
            if (body == null)
            {
                response.StatusCode = 404;
                return;
            }
            response.ContentLength64 = body.Length;
            if (context.Request.HttpMethod != "HEAD")
                response.OutputStream.Write(body, 0, body.Length);
        }

        /// <summary>Each file under the folder, by its path from there, with its CRC-32.</summary>
        static IEnumerable<KeyValuePair<string, uint>> IndexOf(string folder)
        {
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => new KeyValuePair<string, uint>(Path.GetRelativePath(folder, f).Replace(Path.DirectorySeparatorChar, '/'), Crc32.HashToUInt32(File.ReadAllBytes(f))));
        }

        /// <summary>
        /// A packed index: the 12-byte header (magic, type 2 for Deflate, unpacked size), then the
        /// Deflate of an Int32 count and, per file, a UInt32 crc, an Int16 name length and the
        /// ISO-8859-1 name.
        /// </summary>
        public static byte[] PackIndex(IEnumerable<KeyValuePair<string, uint>> files)
        {
            var records = new MemoryStream();
            var writer = new BinaryWriter(records);
            var list = files.ToList();
            writer.Write(list.Count);
            foreach (var item in list)
            {
                byte[] name = Encoding.Latin1.GetBytes(item.Key);
                writer.Write(item.Value);
                writer.Write((short)name.Length);
                writer.Write(name);
            }
            writer.Flush();
            var packed = new MemoryStream();
            var header = new BinaryWriter(packed);
            header.Write(IdMagic);
            header.Write(2);
            header.Write((int)records.Length);
            using (var deflate = new DeflateStream(packed, CompressionLevel.Optimal, true))
                records.WriteTo(deflate);
            return packed.ToArray();
        }
    }
}
