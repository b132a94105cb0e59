// Stand-in for the maker's native audio engine: Ogg Opus files — Opus through Concentus, Ogg paging in plain code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Concentus;
using Concentus.Enums;

namespace MusicStudio.Interop.Audio
{
    /// <summary>
    /// Reads the packets of the first logical stream of an Ogg file.
    /// </summary>
    internal class OggPacketReader
    {
        private readonly Stream stream;
        private readonly Queue<byte[]> packets = new Queue<byte[]>();
        private readonly MemoryStream partial = new MemoryStream();
        private int serial = -1;

        public OggPacketReader(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// The next packet, null at the end.
        /// </summary>
        public byte[] Next()
        {
            while (packets.Count == 0)
            {
                byte[] header = new byte[27];
                if (stream.Read(header, 0, 27) < 27 || Encoding.ASCII.GetString(header, 0, 4) != "OggS")
                    return null;
                byte[] segments = new byte[header[26]];
                stream.Read(segments, 0, segments.Length);
                int pageSerial = BitConverter.ToInt32(header, 14);
                if (serial == -1)
                    serial = pageSerial;
                foreach (byte size in segments)
                {
                    byte[] data = new byte[size];
                    stream.Read(data, 0, size);
                    if (pageSerial != serial)
                        continue;
                    partial.Write(data, 0, size);
                    if (size < 255)
                    {
                        packets.Enqueue(partial.ToArray());
                        partial.SetLength(0);
                    }
                }
            }
            return packets.Dequeue();
        }

        /// <summary>
        /// The granule position of the stream's last page (its length in samples for Opus).
        /// </summary>
        public static long LastGranule(Stream stream)
        {
            long position = stream.Position;
            long granule = 0;
            byte[] header = new byte[27];
            int serial = -1;
            while (stream.Read(header, 0, 27) == 27 && Encoding.ASCII.GetString(header, 0, 4) == "OggS")
            {
                int bodySize = 0;
                for (int i = 0; i < header[26]; i++)
                    bodySize += stream.ReadByte();
                if (serial == -1)
                    serial = BitConverter.ToInt32(header, 14);
                if (serial == BitConverter.ToInt32(header, 14) && BitConverter.ToInt64(header, 6) >= 0)
                    granule = BitConverter.ToInt64(header, 6);
                stream.Position += bodySize;
            }
            stream.Position = position;
            return granule;
        }
    }

    /// <summary>
    /// Writes packets into Ogg pages of one logical stream (CRC, granule positions, BOS/EOS flags).
    /// </summary>
    internal class OggPacketWriter
    {
        private static readonly uint[] crcTable = makeCrcTable();
        private readonly Stream stream;
        private readonly int serial = new Random().Next();
        private readonly List<byte> segments = new List<byte>();
        private readonly MemoryStream body = new MemoryStream();
        private int sequence;
        private bool started;

        public OggPacketWriter(Stream stream)
        {
            this.stream = stream;
        }

        private static uint[] makeCrcTable()
        {
            uint[] table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint r = i << 24;
                for (int k = 0; k < 8; k++)
                    r = (r & 0x80000000) != 0 ? (r << 1) ^ 0x04C11DB7 : r << 1;
                table[i] = r;
            }
            return table;
        }

        /// <summary>
        /// Adds a packet to the current page; a full page is written first.
        /// </summary>
        public void Add(byte[] packet, int length, long granule)
        {
            if (segments.Count + length / 255 + 1 > 255)
                Flush(granule, false);
            body.Write(packet, 0, length);
            for (int rest = length; ; rest -= 255)
            {
                segments.Add((byte)Math.Min(rest, 255));
                if (rest < 255)
                    break;
            }
            pageGranule = granule;
        }

        private long pageGranule;

        /// <summary>
        /// Writes the collected packets as one page, ending at the given granule.
        /// </summary>
        public void Flush(long granule, bool last)
        {
            if (segments.Count == 0 && !last)
                return;
            byte[] page = new byte[27 + segments.Count + body.Length];
            Encoding.ASCII.GetBytes("OggS").CopyTo(page, 0);
            page[5] = (byte)((started ? 0 : 2) | (last ? 4 : 0));
            BitConverter.GetBytes(segments.Count == 0 ? granule : pageGranule).CopyTo(page, 6);
            BitConverter.GetBytes(serial).CopyTo(page, 14);
            BitConverter.GetBytes(sequence++).CopyTo(page, 18);
            page[26] = (byte)segments.Count;
            segments.CopyTo(page, 27);
            body.ToArray().CopyTo(page, 27 + segments.Count);
            uint crc = 0;
            foreach (byte b in page)
                crc = (crc << 8) ^ crcTable[((crc >> 24) ^ b) & 0xFF];
            BitConverter.GetBytes(crc).CopyTo(page, 22);
            stream.Write(page, 0, page.Length);
            segments.Clear();
            body.SetLength(0);
            started = true;
        }
    }

    /// <summary>
    /// Ogg Opus decoding at 48 kHz (pre-skip and end trimming by the granule positions).
    /// </summary>
    internal class OpusReader : SampleReader
    {
        private readonly Stream stream;
        private readonly OggPacketReader packets;
        private readonly IOpusDecoder decoder;
        private readonly float[] decoded;
        private int decodedCount;
        private int decodedIndex;
        private long toSkip;
        private long remaining;

        public OpusReader(Stream stream)
        {
            this.stream = stream;
            try
            {
                packets = new OggPacketReader(stream);
                byte[] head = packets.Next();
                if (head == null || head.Length < 19 || Encoding.ASCII.GetString(head, 0, 8) != "OpusHead")
                    throw new InvalidDataException("No Opus header.");
                Channels = head[9];
                toSkip = BitConverter.ToUInt16(head, 10);
                SampleRate = 48000;
                packets.Next();
                Length = Math.Max(0, OggPacketReader.LastGranule(stream) - toSkip);
                remaining = Length;
                decoder = OpusCodecFactory.CreateDecoder(48000, Channels);
                decoded = new float[5760 * Channels];
            }
            catch
            {
                stream.Dispose();
                throw;
            }
        }

        public override int Read(float[] buffer, int offset, int count)
        {
            int done = 0;
            count -= count % Channels;
            while (done < count && remaining > 0)
            {
                if (decodedIndex >= decodedCount)
                {
                    byte[] packet = packets.Next();
                    if (packet == null)
                        break;
                    decodedCount = decoder.Decode(packet, decoded, 5760, false) * Channels;
                    decodedIndex = (int)Math.Min(toSkip * Channels, decodedCount);
                    toSkip -= decodedIndex / Channels;
                    continue;
                }
                int n = (int)Math.Min(Math.Min(count - done, decodedCount - decodedIndex), remaining * Channels);
                Array.Copy(decoded, decodedIndex, buffer, offset + done, n);
                decodedIndex += n;
                done += n;
                remaining -= n / Channels;
            }
            return done;
        }

        public override void Dispose()
        {
            stream.Dispose();
        }
    }

    /// <summary>
    /// Ogg Opus encoding: 20 ms frames at 48 kHz, the nominal bit rate.
    /// </summary>
    internal class OpusWriter : SampleWriter
    {
        private const int FrameSize = 960;
        private readonly Stream stream;
        private readonly OggPacketWriter ogg;
        private readonly IOpusEncoder encoder;
        private readonly int channels;
        private readonly int preSkip;
        private readonly float[] frame;
        private readonly byte[] packet = new byte[4000];
        private int frameFill;
        private long samples;
        private long encoded;

        public OpusWriter(Stream stream, int inputSampleRate, int channels, int bitRate)
        {
            this.stream = stream;
            this.channels = channels;
            encoder = OpusCodecFactory.CreateEncoder(48000, channels, OpusApplication.OPUS_APPLICATION_AUDIO);
            encoder.Bitrate = bitRate;
            preSkip = encoder.Lookahead;
            frame = new float[FrameSize * channels];
            ogg = new OggPacketWriter(stream);
            byte[] head = new byte[19];
            Encoding.ASCII.GetBytes("OpusHead").CopyTo(head, 0);
            head[8] = 1;
            head[9] = (byte)channels;
            BitConverter.GetBytes((ushort)preSkip).CopyTo(head, 10);
            BitConverter.GetBytes(inputSampleRate).CopyTo(head, 12);
            ogg.Add(head, head.Length, 0);
            ogg.Flush(0, false);
            byte[] vendor = Encoding.UTF8.GetBytes("MusicStudio.Interop");
            byte[] tags = new byte[8 + 4 + vendor.Length + 4];
            Encoding.ASCII.GetBytes("OpusTags").CopyTo(tags, 0);
            BitConverter.GetBytes(vendor.Length).CopyTo(tags, 8);
            vendor.CopyTo(tags, 12);
            ogg.Add(tags, tags.Length, 0);
            ogg.Flush(0, false);
        }

        public override void Write(float[] buffer, int count)
        {
            for (int i = 0; i < count;)
            {
                int n = Math.Min(count - i, frame.Length - frameFill);
                Array.Copy(buffer, i, frame, frameFill, n);
                frameFill += n;
                i += n;
                samples += n / channels;
                if (frameFill == frame.Length)
                    encodeFrame();
            }
        }

        private void encodeFrame()
        {
            int length = encoder.Encode(frame, FrameSize, packet, packet.Length);
            encoded += FrameSize;
            ogg.Add(packet, length, Math.Min(encoded, samples + preSkip));
            frameFill = 0;
        }

        protected override void Finish()
        {
            // The encoder's look-ahead is flushed with silence; the last granule trims it off.
            long end = samples + preSkip;
            while (encoded < end)
            {
                Array.Clear(frame, frameFill, frame.Length - frameFill);
                frameFill = frame.Length;
                encodeFrame();
            }
            ogg.Flush(end, true);
            stream.Dispose();
        }
    }
}
