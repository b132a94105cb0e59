/*
 * Builds two static registries at startup, one of audio codecs and one of device format profiles,
 * and adds each entry only when its feature flag in AppInfo.Features is on. Init must run before
 * any lookup, because both lists start empty and the find methods and read-only properties only
 * read them. A lookup scans codecs first and then device formats, and returns the first entry
 * whose name or ID contains the lower-cased search text. Calling Init twice appends a second copy
 * of every enabled entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace MusicStudio.Classes
{
    public class CodecFactory
    {
        /// <summary>
        /// Init fills this list in the order the flags are tested, and that order decides which
        /// codec a partial-text lookup finds first.
        /// </summary>
        private static List<MusicStudio.Interfaces.ICodec> codecs = new List<MusicStudio.Interfaces.ICodec>();
        /// <summary>
        /// Device profiles use the same ICodec interface as codecs, so the same lookup methods can
        /// return them.
        /// </summary>
        private static List<MusicStudio.Interfaces.ICodec> deviceFormats = new List<MusicStudio.Interfaces.ICodec>();

        /// <summary>
        /// Initilaizes the codec object
        /// </summary>
        public static void Init()
        {
            // Add the supported codecs
            if (AppInfo.Features.EnableMp3Support)
                CodecFactory.codecs.Add(new MusicStudio.Codecs.MP3Codec());
            if (AppInfo.Features.EnableWmaSupport)
                CodecFactory.codecs.Add(new MusicStudio.Codecs.WMACodec());
            if (AppInfo.Features.EnableOggSupport)
                CodecFactory.codecs.Add(new MusicStudio.Codecs.OGGCodec());
            if (AppInfo.Features.EnableWavSupport)
                CodecFactory.codecs.Add(new MusicStudio.Codecs.WAVCodec());
            if (AppInfo.Features.EnableFlacSupport)
                CodecFactory.codecs.Add(new MusicStudio.Codecs.FLACCodec());
            if (AppInfo.Features.EnableOpusSupport)
                CodecFactory.codecs.Add(new MusicStudio.Codecs.OPUSCodec());
            if (AppInfo.Features.EnableAacSupport)
                CodecFactory.codecs.Add(new MusicStudio.Codecs.AACCodec());
            if (AppInfo.Features.EnableApeSupport)
                CodecFactory.codecs.Add(new MusicStudio.Codecs.APECodec());

            // Add the supported device formats
            if (AppInfo.Features.EnableMp3Support)
                CodecFactory.deviceFormats.Add(new MusicStudio.Codecs.AndroidFormat());
            if (AppInfo.Features.EnableWmaSupport)
                CodecFactory.deviceFormats.Add(new MusicStudio.Codecs.WindowsFormat());
            // For example, with only the AAC and WMA flags on, the list ends as AppleFormat,
            // WindowsFormat.
            if (AppInfo.Features.EnableAacSupport)
                CodecFactory.deviceFormats.Insert(0, new MusicStudio.Codecs.AppleFormat()); // Apple device first in the order list, followed by Android devices and Windows devices

        }


        /// <summary>
        /// Gets a codec by its name
        /// </summary>
        /// <param name="name">Name of the codec</param>
        /// <returns>Codec found; otherwise null</returns>
        public static MusicStudio.Interfaces.ICodec FindCodecByName(string name)
        {
            // Matching tests for a case-insensitive substring, not equality. Searching for "mp"
            // returns the first codec whose name contains "mp", in registration order. A null name
            // throws here.
            name = name.ToLower();
            foreach (MusicStudio.Interfaces.ICodec codec in codecs)
            {
                if (codec.Name.ToLower().Contains(name))
                    return codec;
            }

            // Device formats are checked only after no codec matched, so a codec whose name
            // contains the text hides a device format that also contains it.
            foreach (MusicStudio.Interfaces.ICodec device in deviceFormats)
            {
                if (device.Name.ToLower().Contains(name))
                    return device;
            }

            return null;
        }

        /// <summary>
        /// Gets a codec by its id
        /// </summary>
        /// <param name="id">Id of the codec</param>
        /// <returns>Codec found; otherwise null</returns>
        public static MusicStudio.Interfaces.ICodec FindCodecById(string id)
        {
            // The same substring rule applies to the ID. For example, "a" returns the first
            // registered entry whose ID contains an "a".
            id = id.ToLower();
            foreach (MusicStudio.Interfaces.ICodec codec in codecs)
            {
                if (codec.ID.ToLower().Contains(id))
                    return codec;
            }

            foreach (MusicStudio.Interfaces.ICodec device in deviceFormats)
            {
                if (device.ID.ToLower().Contains(id))
                    return device;
            }

            return null;
        }

        #region Properties

        /// <summary>
        /// Gets a list of all supported codecs
        /// </summary>
        public static ReadOnlyCollection<MusicStudio.Interfaces.ICodec> Codecs
        {
            // The wrapper reads the live list, so entries added by a later Init appear in it, but
            // callers cannot add or remove entries through it.
            get { return CodecFactory.codecs.AsReadOnly(); }
        }

        public static ReadOnlyCollection<MusicStudio.Interfaces.ICodec> DeviceFormats
        {
            get { return CodecFactory.deviceFormats.AsReadOnly(); }
        }

        #endregion

    }
}
