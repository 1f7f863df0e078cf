// Stand-in for the microphone behind CAE.Media.Audio.WaveLib, the maker's audio library: StartRec
// "records" the 16-bit PCM samples of the WAV file that the environment variable WAVELIB_INPUT
// names, and makes them available in AudioGrabado; with no file set it records nothing.
using System;
using System.IO;
using System.Text;

namespace CAE.Media.Audio.WaveLib
{
    public class WaveRecorder : IDisposable
    {
        public const string InputVariable = "WAVELIB_INPUT";

        readonly RecordedAudio audio = new RecordedAudio();

        /// <summary>What was recorded and not yet read.</summary>
        public Stream AudioGrabado { get { return audio; } }

        public void StartRec()
        {
            string file = Environment.GetEnvironmentVariable(InputVariable);
            if (!string.IsNullOrEmpty(file))
                audio.Append(ReadPcm16(file));
        }

        public void StopRec() { }

        public void Dispose() { audio.Flush(); }

        /// <summary>The data chunk of a 16-bit PCM WAV file.</summary>
        static byte[] ReadPcm16(string file)
        {
            using (var reader = new BinaryReader(File.OpenRead(file)))
            {
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
                    throw new InvalidDataException("Not a WAV file: " + file);
                reader.ReadInt32();
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE")
                    throw new InvalidDataException("Not a WAV file: " + file);
                bool pcm16 = false;
                while (true)
                {
                    string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    int size = reader.ReadInt32();
                    byte[] chunk = reader.ReadBytes(size + (size & 1));
                    if (id == "fmt ")
                        pcm16 = BitConverter.ToInt16(chunk, 0) == 1 && BitConverter.ToInt16(chunk, 14) == 16;
                    else if (id == "data")
                    {
                        if (!pcm16)
                            throw new InvalidDataException("Not 16-bit PCM: " + file);
                        Array.Resize(ref chunk, size);
                        return chunk;
                    }
                }
            }
        }

        /// <summary>Recorded bytes: Read takes them, Flush drops them.</summary>
        class RecordedAudio : Stream
        {
            readonly MemoryStream buffer = new MemoryStream();
            int readPosition;

            internal void Append(byte[] data)
            {
                lock (buffer)
                    buffer.Write(data, 0, data.Length);
            }

            public override long Length { get { lock (buffer) return buffer.Length - readPosition; } }

            public override int Read(byte[] destination, int offset, int count)
            {
                lock (buffer)
                {
                    int n = (int)Math.Min(count, buffer.Length - readPosition);
                    Array.Copy(buffer.GetBuffer(), readPosition, destination, offset, n);
                    readPosition += n;
                    return n;
                }
            }

            public override void Flush()
            {
                lock (buffer)
                {
                    buffer.SetLength(0);
                    readPosition = 0;
                }
            }

            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return false; } }
            public override long Position { get { return 0; } set { throw new NotSupportedException(); } }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
            public override void Write(byte[] data, int offset, int count) { throw new NotSupportedException(); }
        }
    }
}
