/*
 * Records microphone audio into an in-memory stream and turns recorded bytes into a compact Base64
 * payload. StartRecording creates a fresh MemoryStream, starts the WaveRecorder and arms a 50 ms
 * timer. Each tick copies whatever the recorder's AudioGrabado stream holds into that
 * MemoryStream, until StopRecording disarms the timer or the tick count passes its cap. AudioBytes
 * returns the accumulated bytes afterwards, and the static GetAudioDataBase64 trims the quiet
 * start and end of such bytes and scales them to one byte per step.
 */
using CAE.Media.Audio.WaveLib;
using static Logging.LogEvent;
using System;
using System.IO;
using System.Threading;

namespace BelroRex
{
    public class AudioRecorder : IDisposable
    {
        /// <summary>
        /// Timer period in milliseconds; each tick adds this amount to elapsedTime, so elapsedTime
        /// counts ticks rather than wall-clock time.
        /// </summary>
        private const int TIME_INTERVAL = 50;
        private WaveRecorder recorder;
        private MemoryStream audioStream;
        private System.Threading.Timer timer;
        private long elapsedTime;
        private bool recording;
        /// <summary>
        /// Copy buffer reused by every tick; it is replaced by a larger array when a tick finds
        /// more bytes than it holds, and it never shrinks.
        /// </summary>
        private byte[] audioBuffer = new byte[441000];

        public Stream AudioStream { get { return audioStream; } }
        public byte[] AudioBytes
        {
            get
            {
                if (audioStream == null)
                    return null;
                // Recordings under 1024 bytes or over 134217727 bytes yield null, so callers must
                // handle null even after a recording ran.
                if (audioStream.Length < 1024 || audioStream.Length > 134217727)
                    return null;
                audioStream.Flush();
                return audioStream.ToArray();
            }
        }

        //----------------------------------------------------------------
        internal static string GetAudioDataBase64(byte[] recordedBytes)
        {
            string audioData = "";
            try
            {
                // Inputs of four bytes or fewer yield an empty string, and any exception below is
                // swallowed with the same result.
                if (recordedBytes != null && recordedBytes.Length > 4)
                {
                    int i_ini = 0, i, value;
                    int MaxValue = 4096// 32768 / 8 = 4096 / 16 = 256
                                , i_fin = recordedBytes.Length - 4
                                , i_ini_m = 0, i_fin_m = 0;

                    // Find the loudest signed 16-bit value read at every fourth byte offset;
                    // because MaxValue starts at 4096, quiet input never gets a smaller reference
                    // level.
                    for (i = i_ini; i < i_fin; i += 4)
                    {
                        value = Math.Abs(BitConverter.ToInt16(recordedBytes, i));
                        if (value > MaxValue)
                            MaxValue = value;
                    }
                    // Values above a tenth of the peak count as sound; for example, a peak of
                    // 20000 gives a threshold of 2000.
                    int umbral = MaxValue / 10;
                    for (i = i_ini; i < i_fin; i += 4)
                    {
                        value = Math.Abs(BitConverter.ToInt16(recordedBytes, i));
                        if (value > umbral)
                        {
                            // Keep 22000 bytes before the first loud value, clamped to the start
                            // below; if nothing is loud, both bounds stay 0 and the result is an
                            // empty string.
                            i_ini_m = i - 22000;
                            break;
                        }
                    }
                    if (i_ini_m < i_ini)
                        i_ini_m = i_ini;
                    // Search backwards for the last loud value and keep 22000 bytes after it,
                    // clamped to i_fin.
                    for (i = i_fin; i > i_ini_m; i -= 4)
                    {
                        value = Math.Abs(BitConverter.ToInt16(recordedBytes, i));
                        if (value > umbral)
                        {
                            i_fin_m = i + 22000;
                            break;
                        }
                    }
                    if (i_fin_m > i_fin)
                        i_fin_m = i_fin;

                    int maxScript = 29491;
                    if (MaxValue > maxScript)
                        MaxValue = maxScript;
                    // Example: a peak of 20000 gives a factor of 29491 / 20000 ≈ 1.475, so the
                    // value 20000 becomes round(20000 × 1.475 / 256) = 115, and -1000 becomes
                    // round(-5.76) = -6.
                    float FactorEscala = (float)maxScript / MaxValue;
                    int count = (i_fin_m - i_ini_m) / 4;
                    byte[] dataBuffer = new byte[count];
                    i_ini = i_ini_m;
                    for (i = 0; i < count; i++)
                    {
                        value = (int)Math.Round(BitConverter.ToInt16(recordedBytes, i_ini) * FactorEscala / 256f);
                        // Negative results are shifted by 256 to fit an unsigned byte, so -6 is
                        // stored as 250.
                        if (value < 0) value += 256;
                        dataBuffer[i] = (byte)value;
                        i_ini += 4;
                    }
                    audioData = Convert.ToBase64String(dataBuffer, 0, count);
                }
            }
            catch { }
            return audioData;
        }

        //----------------------------------------------------------------
        public AudioRecorder()
        {
            recording = false;
            elapsedTime = 0;
            try
            {
                // If creation fails, recorder stays null: StartRecording and StopRecording then do
                // nothing, and Dispose only disposes the timer.
                recorder = new WaveRecorder();
            }
            catch { }
            // Created disarmed (infinite due time and period); only StartRecording arms it.
            timer = new Timer(TimerOnTick, null, Timeout.Infinite, Timeout.Infinite);
        }

        //----------------------------------------------------------------
        public void Dispose()
        {
            if (recorder != null)
            {
                // Stopping first halts the timer so it no longer reads from a recorder that is
                // about to be released.
                StopRecording();
                try
                {
                    recorder.Dispose();
                }
                catch { }
                recorder = null;
            }
            timer.Dispose();
            GC.SuppressFinalize(this);
        }

        //----------------------------------------------------------------
        private void TimerOnTick(object obj)
        {
            elapsedTime += TIME_INTERVAL;
            // 3,000,000 ms at 50 ms per tick is 60,000 ticks; past that, recording stops on its
            // own.
            if (elapsedTime > 50 * 60 * 1000) // 50 Minutos max
            {
                StopRecording();
                return;
            }
            try
            {
                if (recorder != null && recording)
                {
                    if (recorder.AudioGrabado.Length > 0)
                    {
                        int bufferLength = (int)recorder.AudioGrabado.Length;
                        if (bufferLength > audioBuffer.Length)
                            audioBuffer = new byte[bufferLength];

                        int count = recorder.AudioGrabado.Read(audioBuffer, 0, bufferLength);
                        audioStream.Write(audioBuffer, 0, count);
                    }
                }
            }
            catch
            { }
        }

        //----------------------------------------------------------------
        public void StartRecording()
        {
            if (recorder != null)
            {
                // Starting while already recording restarts the capture, and the old stream is
                // discarded below.
                if (recording)
                    StopRecording();
                try
                {
                    recorder.AudioGrabado.Flush();
                    if (audioStream != null)
                        audioStream.Dispose();
                    audioStream = new MemoryStream();
                    recorder.StartRec();
                    elapsedTime = 0;
                    // The flag is set before the timer is armed so that the first tick already
                    // copies data; if StartRec throws, neither step happens and recording stays
                    // false.
                    recording = true;
                    timer.Change(TIME_INTERVAL, TIME_INTERVAL);
                }
                catch (Exception ex)
                {
                    // A busy device is logged as a warning and any other failure as an error; in
                    // both cases the exception does not reach the caller.
                    if (ex.Message.Contains("Device is busy."))
                        Log.Warn("Audio recording. " + ex.Message);
                    else
                        Log.Error("Audio recording. Error: " + ex.ToString());
                }
            }
        }

        //----------------------------------------------------------------
        public void StopRecording()
        {
            if (recorder != null && recording)
            {
                try
                {
                    // The timer is disarmed and the flag cleared before StopRec so that no tick
                    // appends while the recorder shuts down; audioStream is kept so AudioBytes
                    // still works after stopping.
                    elapsedTime = 0;
                    timer.Change(Timeout.Infinite, Timeout.Infinite);
                    recording = false;
                    recorder.StopRec();
                    recorder.AudioGrabado.Flush();
                }
                catch (Exception ex)
                {
                    Log.Error("Audio stop recording. Error: " + ex.ToString());
                }
            }
        }
    }
    //--------------------------------------------------------------------
}
