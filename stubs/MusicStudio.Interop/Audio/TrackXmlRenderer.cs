// Stand-in for the maker's native audio engine: renders the editor's track XML (TrackXmlWriter) into one sample stream.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace MusicStudio.Interop.Audio
{
    /// <summary>
    /// Tracks placed on a timeline: each plays its file from SourceStartTime to SourceEndTime at TrackStart, sped up by
    /// its Speed and Tempo factors, with its fades; overlapping tracks are summed and clipped, gaps are silence. Pitch
    /// and equalizer modifiers are not applied.
    /// </summary>
    internal class TrackXmlRenderer : SampleReader
    {
        internal class Fade
        {
            public double Start;
            public double Duration;
            public double From;
            public double To;
        }

        internal class Item
        {
            public string Path;
            public double TrackStart;
            public double SourceStart;
            public double SourceEnd;
            public double Speed = 1.0;
            public readonly List<Fade> Fades = new List<Fade>();
            public long StartFrame;
            public long EndFrame;
            public long NextFrame;
            public SampleReader Reader;

            public double End
            {
                get { return TrackStart + (SourceEnd - SourceStart) / Speed; }
            }

            public double Gain(double seconds)
            {
                foreach (Fade fade in Fades)
                    if (seconds >= fade.Start && seconds < fade.Start + fade.Duration)
                        return fade.From + (fade.To - fade.From) * (seconds - fade.Start) / fade.Duration;
                return 1.0;
            }
        }

        private readonly List<Item> items;
        private long position;
        private float[] temp = new float[0];

        private static double number(XmlElement parent, string name, double fallback)
        {
            XmlElement element = parent[name];
            return element == null ? fallback : double.Parse(element.InnerText, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The tracks of the document; throws when it does not parse or a file cannot be read.
        /// </summary>
        public static List<Item> Parse(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            List<Item> items = new List<Item>();
            foreach (XmlElement track in document.SelectNodes("/MusicStudio/Tracks/Track"))
            {
                Item item = new Item();
                item.Path = Peru.Pathes.UriToNativePath(new Peru.Uri(track["Uri"].InnerText));
                item.TrackStart = number(track, "TrackStart", 0);
                item.SourceStart = number(track, "SourceStartTime", 0);
                item.SourceEnd = number(track, "SourceEndTime", 0);
                XmlElement modifiers = track["Modifiers"];
                if (modifiers != null)
                {
                    foreach (XmlElement modifier in modifiers.GetElementsByTagName("Modifier"))
                    {
                        XmlElement fade = modifier["TrackModifierFade"];
                        if (fade != null)
                        {
                            item.Fades.Add(new Fade
                            {
                                Start = number(modifier, "Timestamp", 0) - item.SourceStart + item.TrackStart,
                                Duration = number(modifier, "Duration", 0),
                                From = number(fade, "StartValue", 1),
                                To = number(fade, "EndValue", 1)
                            });
                        }
                        foreach (string name in new[] { "TrackModifierSpeed", "TrackModifierTempo" })
                            if (modifier[name] != null)
                                item.Speed *= number(modifier[name], "SpeedFactor", 1);
                    }
                }
                using (AudioFile.Open(item.Path))
                {
                }
                items.Add(item);
            }
            return items;
        }

        public TrackXmlRenderer(List<Item> items, int sampleRate, int channels)
        {
            this.items = items;
            SampleRate = sampleRate;
            Channels = channels;
            Length = 0;
            foreach (Item item in items)
            {
                item.Reader = null;
                item.StartFrame = (long)Math.Round(item.TrackStart * sampleRate);
                item.EndFrame = (long)Math.Round(item.End * sampleRate);
                Length = Math.Max(Length, item.EndFrame);
            }
        }

        public override int Read(float[] buffer, int offset, int count)
        {
            int frames = (int)Math.Min(count / Channels, Length - position);
            if (frames <= 0)
                return 0;
            Array.Clear(buffer, offset, frames * Channels);
            foreach (Item item in items)
            {
                long from = Math.Max(position, item.StartFrame);
                long to = Math.Min(position + frames, item.EndFrame);
                if (from >= to)
                    continue;
                if (item.Reader == null || item.NextFrame != from)
                    open(item, from);
                int samples = (int)(to - from) * Channels;
                if (temp.Length < samples)
                    temp = new float[samples];
                int read = item.Reader.ReadFully(temp, 0, samples);
                for (int i = 0; i < read; i += Channels)
                {
                    float gain = (float)item.Gain((from + i / Channels) / (double)SampleRate);
                    int o = offset + (int)(from - position) * Channels + i;
                    for (int c = 0; c < Channels; c++)
                        buffer[o + c] += temp[i + c] * gain;
                }
                item.NextFrame = to;
                if (to == item.EndFrame)
                    close(item);
            }
            for (int i = offset; i < offset + frames * Channels; i++)
                buffer[i] = Math.Max(-1f, Math.Min(1f, buffer[i]));
            position += frames;
            return frames * Channels;
        }

        private void open(Item item, long frame)
        {
            close(item);
            SampleReader file = AudioFile.Open(item.Path);
            file.Skip((long)Math.Round(item.SourceStart * file.SampleRate));
            item.Reader = file.ConvertTo(SampleRate, Channels, item.Speed);
            item.Reader.Skip(frame - item.StartFrame);
            item.NextFrame = frame;
        }

        private static void close(Item item)
        {
            if (item.Reader != null)
                item.Reader.Dispose();
            item.Reader = null;
        }

        public override void Skip(long frames)
        {
            position = Math.Min(Length, position + frames);
        }

        public override void Dispose()
        {
            foreach (Item item in items)
                close(item);
        }
    }
}
