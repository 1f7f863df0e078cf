using System.IO;
using System.IO.Compression;

namespace BelroRex.Utils
{
	internal static class Compress
	{
		internal static readonly int CDC_IDMAGIC = 0x1A434443;

		/// <summary>
		/// Header is 12 little-endian bytes: magic, mode byte (0 to 2) and positive payload length.
		/// Always rewinds the stream, so it must be seekable.
		/// </summary>
		internal static bool IsCompressed(Stream fstream)
		{
			try
			{
				byte[] buffer = new byte[12]; // 4[b] magic + 4[b] flag + 4[b] size
				int size = fstream.Read(buffer, 0, buffer.Length);
				fstream.Position = 0;
				if (size != buffer.Length)
					return false;
				if (buffer[0] != (byte)CDC_IDMAGIC || buffer[1] != (byte)(CDC_IDMAGIC >> 8) ||
					buffer[2] != (byte)(CDC_IDMAGIC >> 16) || buffer[3] != (byte)(CDC_IDMAGIC >> 24))
					return false;
				int cd = buffer[4];
				if (cd < 0 || cd > 2)
					return false;
				int len = (int)(buffer[8] | ((int)buffer[9] << 8) | ((int)buffer[10] << 16) | ((int)buffer[11] << 24));
				if (len > 0)
					return true;
			}
			catch { }

			return false;
		}

		internal static MemoryStream UnPack(Stream strm)
		{
			MemoryStream texted_stream = new MemoryStream();
			if (IsCompressed(strm))
			{
				// Deflate data starts right after the header; the stored length is not used to
				// limit reading.
				strm.Position = 12; // skip header
				DeflateStream uncompress = new DeflateStream(strm, CompressionMode.Decompress);
				FIO.CopyStream(uncompress, texted_stream);
				uncompress.Dispose();
			}
			else
				FIO.CopyStream(strm, texted_stream);
			// Rewound so callers read from the start; the caller owns the returned stream.
			texted_stream.Position = 0;
			return texted_stream;
		}
	}
}
