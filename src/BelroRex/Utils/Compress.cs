/*
 * Recognises a stream that starts with a 12-byte header and inflates the data after it into
 * memory, copying other streams through unchanged. IsCompressed reads the header and rewinds to
 * position 0, which both branches of UnPack depend on, so the stream must be seekable.
 */
using System.IO;
using System.IO.Compression;

namespace BelroRex.Utils
{
    internal static class Compress
    {
        /// <summary>
        /// Matched in little-endian byte order against the first four header bytes.
        /// </summary>
        internal static readonly int CDC_IDMAGIC = 0x1a59dc03;

        internal static bool IsCompressed(Stream fstream)
        {
            try
            {
#pragma warning disable CA2022 // Evitar la lectura inexacta con Stream.Read
                byte[] head = new byte[12];
                int bytesRead = fstream.Read(head, 0, head.Length);
                fstream.Position = 0;
                if (bytesRead != head.Length)
                {
                    return false;
                }
                if (head[0] != (byte)CDC_IDMAGIC || head[1] != (byte)(CDC_IDMAGIC >> 8) || head[2] != (byte)(CDC_IDMAGIC >> 16) || head[3] != (byte)(CDC_IDMAGIC >> 24))
                {
                    return false;
                }
                // The type byte sits at offset 4; values 0 to 2 are accepted, and bytes 5 to 7 are
                // not checked.
                int cType = head[4];
                if (cType < 0 || cType > 2) //NONE,GZIP,DEFL,4,5,6,7,8,9
                {
                    return false;
                }
                // Bytes 8 to 11 form a little-endian int, and the shifts are done on int. A top
                // byte of 0x80 or more therefore yields a negative size, and the stream is
                // reported as not compressed, as it is for a size of 0.
                long unpackSize = (head[8]) | (head[9] << 8) | (head[10] << 16) | (head[11] << 24);
                if (unpackSize > 0)
                {
                    return true;
                }
#pragma warning restore CA2022 // Evitar la lectura inexacta con Stream.Read
            }
            catch { }
            // Short reads, a wrong header and any exception from Read or Position all end here.
            return false;
        }
        internal static MemoryStream UnPack(Stream strm)
        {
            MemoryStream outStream = new MemoryStream();
            if (Compress.IsCompressed(strm))
            {
                // Whatever the type byte says, everything after the header is inflated as raw
                // deflate data. Disposing the DeflateStream also closes strm, which the plain-copy
                // branch leaves open.
                strm.Position = 12;
                Stream cstream = new DeflateStream(strm, CompressionMode.Decompress);
                FIO.CopyStream(cstream, outStream);
                cstream.Dispose();
            }
            else
            {
                FIO.CopyStream(strm, outStream);
            }
            // Rewound so the caller reads the result from its start.
            outStream.Position = 0;
            return outStream;
        }
    }
}
