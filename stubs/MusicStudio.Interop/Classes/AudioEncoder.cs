// Stand-in for the maker's MusicStudio.Interop library: AudioEncoder, writes an AudioSource into the file an AudioFormat describes.
using System;
using MusicStudio.Interop.Audio;
using MusicStudio.Interop.Exceptions;

namespace MusicStudio.Interop.Classes
{
    public class AudioEncoder : IDisposable
    {
        public delegate bool AudioEncoderCallback(double progress, int streamIndex);

        private readonly AudioSource source;
        private readonly AudioFormat output;

        public AudioEncoder(AudioSource source, AudioFormat output)
        {
            this.source = source;
            this.output = output;
        }

        public AudioEncoderCallback Callback { get; set; }

        /// <summary>
        /// Creates the output file, reads the source to its end converted to the output's format, encodes and finishes
        /// the file. Callback(progress, 0) comes about every 0.1 s of audio (progress 0 for a device); false from it, or
        /// the end of a device recording, ends the job normally and keeps what was written.
        /// </summary>
        public void Encode()
        {
            if (source == null || !source.IsOk)
                throw new MusicStudioInteropException("The audio source could not be read.");
            if (output == null || !output.IsOk)
                throw new MusicStudioInteropException("The output format is not supported.");
            try
            {
                output.Open();
            }
            catch (Exception ex)
            {
                throw new MusicStudioInteropException("The file could not be created: " + ex.Message, ex);
            }
            try
            {
                int rate = output.EncodeSampleRate;
                SampleReader reader = source.Reader.ConvertTo(rate, output.Channels);
                float[] buffer = new float[Math.Max(1, rate / 10) * output.Channels];
                long total = source.LengthFrames;
                long done = 0;
                while (true)
                {
                    int read = reader.ReadFully(buffer, 0, buffer.Length);
                    if (read == 0)
                        break;
                    output.Write(buffer, read);
                    done += read / output.Channels;
                    double progress = total > 0 ? Math.Min(1.0, done * (double)source.SampleRate / rate / total) : 0.0;
                    AudioEncoderCallback callback = Callback;
                    if (callback != null && !callback(progress, 0))
                        break;
                }
                output.Close();
            }
            catch (Exception ex)
            {
                try
                {
                    output.Close();
                }
                catch (Exception)
                {
                }
                throw new MusicStudioInteropException("The audio could not be converted: " + ex.Message, ex);
            }
        }

        public void Dispose()
        {
        }
    }
}
