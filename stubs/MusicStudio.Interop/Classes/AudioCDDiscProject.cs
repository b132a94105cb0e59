// Stand-in for the maker's MusicStudio.Interop library: AudioCDDiscProject, an audio CD to burn from audio sources.
using System;
using System.Collections.Generic;
using System.IO;

namespace MusicStudio.Interop.Classes
{
    /// <summary>
    /// The disc library's audio CD project (so it can be handed to SetDestDisc and DiscWriter) fed with sources: each
    /// is rendered to a temp WAV (44.1 kHz, 16-bit, stereo), which Dispose deletes after the burn.
    /// </summary>
    public class AudioCDDiscProject : Adav2.Interop.AudioCDDiscProject, IDisposable
    {
        private readonly List<string> tempFiles = new List<string>();

        /// <summary>
        /// Takes ownership of the source: it is disposed here.
        /// </summary>
        public void AddTrack(AudioSource source, double pauseSeconds)
        {
            try
            {
                Peru.Uri temp = Peru.System.CreateTempFile("ms", ".wav");
                tempFiles.Add(Peru.Pathes.UriToNativePath(temp));
                using (AudioFormat format = new AudioFormat(temp, 44100, 2, 2, 0, 0, 0, 0))
                using (AudioEncoder encoder = new AudioEncoder(source, format))
                    encoder.Encode();
                AddTrackFromFile(new System.Uri(Peru.Pathes.UriToNativePath(temp)), pauseSeconds);
            }
            finally
            {
                source.Dispose();
            }
        }

        public void Dispose()
        {
            foreach (string file in tempFiles)
                File.Delete(file);
            tempFiles.Clear();
        }
    }
}
