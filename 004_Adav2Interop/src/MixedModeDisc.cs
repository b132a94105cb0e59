/*
 * Disc for media with both audio and data components. It wraps the same native handle in an
 * AudioCDDisc and a DataDisc and forwards each call to one of them. Audio members take a track
 * index and end in Audio; data members take no index and end in Data.
 */
using System;

using Peru;

namespace Adav2.Interop
{
    public class MixedModeDisc: Disc
    {
        AudioCDDisc audioDisc;
        DataDisc dataDisc;

        /// <summary>
        /// Both views share this object's native handle and URI.
        /// </summary>
        public MixedModeDisc(IntPtr adavDisc, Peru.Uri uri)
            : base(adavDisc, uri)
        {
            audioDisc = new AudioCDDisc(adavDisc, uri);
            dataDisc = new DataDisc(adavDisc, uri);
        }

        public int TrackCountAudio
        {
            get { return audioDisc.TrackCount; }
        }

        public AudioCDTrackMetaData GetMetaDataAudio(int track)
        {
            return audioDisc.GetMetaData(track);
        }

        public int GetLengthSecondsAudio(int index)
        {
            return audioDisc.GetLengthSeconds(index);
        }

        public long GetStartBlockAudio(int index)
        {
            return audioDisc.GetStartBlock(index);
        }

        public long GetLengthBlocksAudio(int index)
        {
            return audioDisc.GetLengthBlocks(index);
        }

        public long GetPregapAudio(int index)
        {
            return audioDisc.GetPregap(index);
        }

        public long GetStartBlockData()
        {
            return dataDisc.GetStartBlock();
        }

        public long GetLengthBlocksData()
        {
            return dataDisc.GetLengthBlocks();
        }

        public long GetPregapData()
        {
            return dataDisc.GetPregap();
        }
    }
}
