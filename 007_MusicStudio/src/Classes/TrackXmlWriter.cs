/*
 * Serializes tracks and their modifiers to the application's XML format and reads them back. Every
 * writer wraps its output in a MusicStudio root with Version 4 and a Tracks element, and emits
 * each track through writeXmlForTrack so the layout is always the same. The readers read the
 * root's Version, find Tracks, and pass each Track element to createTrackFromXml. Numbers are
 * written with '.' as the separator whatever the culture, and converted back to the culture's
 * separator before parsing. The track-manager variants also store each track's row index, so
 * tracks can be put back into three rows.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

using Peru;
using Common.Logging;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using System.Globalization;
using MusicStudio.Classes.Editor;
using System.Collections.ObjectModel;

namespace MusicStudio.Classes
{
	public class TrackXmlWriter
    {
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Uses the round-trip 'R' format, then swaps the culture separator for '.', so values
        /// keep all their digits on save. For example, 12.345 becomes "12.345" even where the
        /// culture writes 12,345.
        /// </summary>
        static private string doubleToXmlString(double fValue)
        {
            return string.Format("{0:R}", fValue).Replace(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, ".");
        }

        /// <summary>
        /// GetElementsByTagName searches all descendants, not just direct children, so this returns
        /// the first match anywhere below parent in document order, or null when there is none.
        /// </summary>
        static private XmlElement getElementByTagName(XmlElement parent, string sTagName)
        {
            XmlNodeList nodeList = parent.GetElementsByTagName(sTagName);
            if (nodeList.Count == 0)
                return null;
            return (XmlElement)nodeList[0];
        }

        static private string getStringValue(XmlElement parent, string sElementName, string sDefault)
        {
            XmlElement element = getElementByTagName(parent, sElementName);
            if (element != null)
                return element.InnerText;
            return sDefault;
        }

        static private double getDoubleValue(XmlElement parent, string sElementName, double fDefault)
        {
            return getDoubleValue( getStringValue(parent, sElementName, ""), fDefault);
        }

        /// <summary>
        /// Turns '.' back into the culture separator so the culture-aware TryParse accepts the
        /// written form. Empty or unparsable text gives fDefault.
        /// </summary>
        static private double getDoubleValue(string value, double fDefault)
        {
            double fValue;
            value = value.Replace(".", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
            if (double.TryParse(value, out fValue))
                return fValue;
            return fDefault;
        }

        /// <summary>
        /// A missing element falls back to the default's own text, which parses back to the
        /// default.
        /// </summary>
        static private int getIntValue(XmlElement parent, string sElementName, int nDefault)
        {
            int iValue;
            if (int.TryParse(getStringValue(parent, sElementName, nDefault.ToString()), out iValue))
                return iValue;
            return nDefault;
        }

        /// <summary>
        /// Reads an attribute, not an element. A missing attribute comes back as an empty string,
        /// which fails to parse and gives nDefault.
        /// </summary>
        static private int getIntAttribute(XmlElement parent, string sAttributeName, int nDefault)
        {
            int iValue;
            if (int.TryParse(parent.GetAttribute(sAttributeName), out iValue))
                return iValue;
            return nDefault;
        }

        /// <summary>
        /// Builds a Normal track from one Track element. Each Modifier may yield fade, equalizer,
        /// speed, tempo and pitch modifiers, and all of them take Timestamp and Duration from the
        /// Modifier element itself.
        /// </summary>
        static private Track createTrackFromXml(XmlElement trackElement, int nXmlVersion)
        {
            Track track = new Track();
            track.TrackType = Track.TrackTypeEnum.Normal;

            track.TrackStart = getDoubleValue(trackElement, "TrackStart", 0);
            track.SourceStartTime = getDoubleValue(trackElement, "SourceStartTime", 0);
            track.SourceEndTime = getDoubleValue(trackElement, "SourceEndTime", 0);
            track.SetUri(getStringValue(trackElement, "Uri", ""));

            XmlElement xmlModifiers = getElementByTagName(trackElement, "Modifiers");
            if (xmlModifiers != null)
            {
                foreach (XmlElement xmlModifier in xmlModifiers.GetElementsByTagName("Modifier"))
                {
                    // Fades are read in a loop, so every TrackModifierFade inside one Modifier
                    // becomes its own modifier sharing that Modifier's Timestamp and Duration. The
                    // other kinds yield at most one each.
                    foreach (XmlElement xmlFade in xmlModifier.GetElementsByTagName("TrackModifierFade"))
                    {
                        TrackModifierFade fade = new TrackModifierFade();
                        fade.Timestamp = getDoubleValue(xmlModifier, "Timestamp", 0);
                        fade.StartValue = getDoubleValue(xmlFade, "StartValue", 0);
                        fade.EndValue = getDoubleValue(xmlFade, "EndValue", 0);
                        fade.Duration = getDoubleValue(xmlModifier, "Duration", 0);

                        // Applies to version 1, which includes documents with no Version
                        // attribute, since that defaults to 1. Fade timestamps there are shifted
                        // by the source start; for example, Timestamp 2 with SourceStartTime 10
                        // becomes 12.
                        if (nXmlVersion <= 1) // this is for older version of musicstudio
                            fade.Timestamp += track.SourceStartTime;

                        track.TrackModifier.Add(fade);
                    }

                    if (getElementByTagName(xmlModifier, "TrackModifierEqualizer") != null)
                    {
                        TrackModifierEqualizer equalizer = new TrackModifierEqualizer();
                        equalizer.Timestamp = getDoubleValue(xmlModifier, "Timestamp", 0);
                        equalizer.Duration = getDoubleValue(xmlModifier, "Duration", 0);

                        // All ten band values stay 0 unless a Value element supplies them.
                        double[] values = new double[10];

                        // read array
                        if (getElementByTagName(xmlModifier, "Values") != null)
                        {
                            foreach (XmlElement xmlValue in xmlModifier.GetElementsByTagName("Value"))
                            {
                                // Index attribute
                                int nIndex = getIntAttribute(xmlValue, "Index", 0);
                                // A missing or unparsable Index maps to slot 0, so such a value
                                // overwrites the first band. Value elements are searched anywhere
                                // under the Modifier.
                                values[nIndex] = getDoubleValue(xmlValue.InnerText, 0);
                            }
                        }

                        equalizer.DBValues = values;
                        track.TrackModifier.Add(equalizer);
                    }

                    XmlElement xmlSpeed = getElementByTagName(xmlModifier, "TrackModifierSpeed");
                    if (xmlSpeed != null)
                    {
                        TrackModifierSpeed speed = new TrackModifierSpeed();
                        speed.Timestamp = getDoubleValue(xmlModifier, "Timestamp", 0);
                        speed.Duration = getDoubleValue(xmlModifier, "Duration", 0);
                        // The 1.0f default is widened to double, so a missing SpeedFactor gives a
                        // factor of 1.
                        speed.SpeedFactor = getDoubleValue(xmlSpeed, "SpeedFactor", 1.0f);
                        track.TrackModifier.Add(speed);
                    }

                    xmlSpeed = getElementByTagName(xmlModifier, "TrackModifierTempo");
                    if (xmlSpeed != null)
                    {
                        TrackModifierTempo speed = new TrackModifierTempo();
                        speed.Timestamp = getDoubleValue(xmlModifier, "Timestamp", 0);
                        speed.Duration = getDoubleValue(xmlModifier, "Duration", 0);
                        speed.SpeedFactor = getDoubleValue(xmlSpeed, "SpeedFactor", 1.0f);
                        track.TrackModifier.Add(speed);
                    }

                    XmlElement xmlPitch = getElementByTagName(xmlModifier, "TrackModifierPitch");
                    if (xmlPitch != null)
                    {
                        TrackModifierPitch pitch = new TrackModifierPitch();
                        pitch.Timestamp = getDoubleValue(xmlModifier, "Timestamp", 0);
                        pitch.Duration = getDoubleValue(xmlModifier, "Duration", 0);
                        pitch.PitchFactor = getDoubleValue(xmlPitch, "PitchFactor", 1.0f);
                        track.TrackModifier.Add(pitch);
                    }
                }
            }

            return track;
        }

        /// <summary>
        /// Returns null for malformed XML, a document without elements, or a root without Tracks.
        /// Otherwise returns one Track per Track element in document order, ignoring any row index.
        /// </summary>
        static public List<Track> readTracklistFromXml(string sXml)
        {
            XmlDocument document = new XmlDocument();
            try
            {
                document.LoadXml(sXml);
            }
            catch (Exception ex)
            {
                log.Exception(ex);
                return null;
            }

            List<Track> trackList = new List<Track>();

            // The "*" query lists every element in document order, so the first one is the root.
            XmlNodeList nodeElements = document.GetElementsByTagName("*");
            if (nodeElements.Count == 0)
                return null;
            XmlElement musicStudioElement = (XmlElement)nodeElements[0];
            if (musicStudioElement == null)
                return null;

            // A missing Version counts as 1, which turns on the older fade timestamp shift.
            int nVersion = getIntAttribute(musicStudioElement, "Version", 1);
            XmlElement tracksElement = getElementByTagName(musicStudioElement, "Tracks");
            if (tracksElement == null)
                return null;

            foreach (XmlElement xmlTrack in tracksElement.GetElementsByTagName("Track"))
            {
                Track track = createTrackFromXml(xmlTrack, nVersion);
                trackList.Add(track);
            }

            return trackList;
        }

        static public ObservableCollection<ObservableCollection<Track>> readTrackManagerFromXml(string sXml)
        {
            XmlDocument document = new XmlDocument();
            try
            {
                document.LoadXml(sXml);
            }
            catch (Exception ex)
            {
                log.Exception(ex);
                return null;
            }

            ObservableCollection<ObservableCollection<Track>> managerList = new ObservableCollection<ObservableCollection<Track>>();
            // All three rows are created before parsing, so each row exists even when no track
            // lands in it.
            for (int i = 0; i < 3; i++)
                managerList.Add(new ObservableCollection<Track>());

            XmlNodeList nodeElements = document.GetElementsByTagName("*");
            if (nodeElements.Count == 0)
                return null;
            XmlElement musicStudioElement = (XmlElement)nodeElements[0];
            if (musicStudioElement == null)
                return null;

            int nVersion = getIntAttribute(musicStudioElement, "Version", 1);
            XmlElement tracksElement = getElementByTagName(musicStudioElement, "Tracks");
            if (tracksElement == null)
                return null;

            foreach (XmlElement xmlTrack in tracksElement.GetElementsByTagName("Track"))
            {
                Track track = createTrackFromXml(xmlTrack, nVersion);
                int nRowIndex = getIntValue(xmlTrack, "TracksEditorRowIndex", 0);
                // A missing row index reads as 0, and indices outside 0..2 are also sent to row 0.
                if (nRowIndex >= 3 || nRowIndex < 0)
                    nRowIndex = 0;
                managerList[nRowIndex].Add(track);
            }

            return managerList;
        }

        static private float[] parseFloatValues(string sValues)
        {
            // Splits on single spaces. Entries that fail to parse, including empty ones from
            // repeated spaces, stay 0.
            string[] samples = sValues.Split(' ');
            float[] fResult = new float[samples.Length];
            for (int i = 0; i < samples.Length; i++)
            {
                float fValue;
                if (float.TryParse(samples[i], out fValue))
                    fResult[i] = fValue;
            }
            return fResult;
        }

        static public string createXmlFromTracklist(IList<Track> trackList)
        {
            // Writes one Version 4 document holding all given tracks. Silent tracks are skipped by
            // writeXmlForTrack, and no row index is stored.
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(stringWriter);
            writer.WriteStartElement("MusicStudio");

            writer.WriteAttributeString("Version", "4");

            writer.WriteStartElement("Tracks");

            foreach (Track track in trackList)
            {
                writeXmlForTrack(track, writer, null);
            }

            writer.WriteEndElement();

            writer.WriteEndElement();

            // Closing flushes the XML writer into the StringWriter, so ToString must come after
            // it.
            writer.Close();

            return stringWriter.ToString();
        }

        static public string createXmlFromTrackManager(TrackEditorManager trackmanager)
        {
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(stringWriter);
            writer.WriteStartElement("MusicStudio");

            writer.WriteAttributeString("Version", "4");

            Dictionary<string, string> additionalTrackValues = new Dictionary<string, string>();

            writer.WriteStartElement("Tracks");

            for (int i = 0; i < trackmanager.GetRowCount(); i++)
            {
                // One dictionary is reused per row and holds only that row's index.
                // writeXmlForTrack emits it as a TracksEditorRowIndex element, which
                // readTrackManagerFromXml reads back.
                additionalTrackValues.Clear();
                additionalTrackValues.Add("TracksEditorRowIndex", i.ToString());

                foreach (Track track in trackmanager.GetRow(i))
                {
                    writeXmlForTrack(track, writer, additionalTrackValues);
                }
            }

            writer.WriteEndElement();

            writer.WriteEndElement();

            writer.Close();

            return stringWriter.ToString();
        }

        static public  List<string> createXmlListFromTrackManager(TrackEditorManager trackmanager)
        {
            // Produces a complete Version 4 document for each track rather than one for all. Each
            // document carries the track's row index, so any single string can be read with
            // readTrackManagerFromXml.
            List<string> xmlTrackList = new List<string>();

            StringWriter stringWriter = null;
            XmlTextWriter writer = null;
            Dictionary<string, string> additionalTrackValues = new Dictionary<string, string>();

            for (int i = 0; i < trackmanager.GetRowCount(); i++)
            {
                additionalTrackValues.Clear();
                additionalTrackValues.Add("TracksEditorRowIndex", i.ToString());

                foreach (Track track in trackmanager.GetRow(i))
                {
                    stringWriter = new StringWriter();
                    writer = new XmlTextWriter(stringWriter);
                    writer.WriteStartElement("MusicStudio");
                    writer.WriteAttributeString("Version", "4");
                    writer.WriteStartElement("Tracks");

                    writeXmlForTrack(track, writer, additionalTrackValues);

                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.Close();
                    xmlTrackList.Add(stringWriter.ToString());
                }
            }

            return xmlTrackList;
        }

        // this function is needed for consistent trackdata read/write routines
        static private void writeXmlForTrack(Track track, XmlTextWriter writer, Dictionary<string, string> additionalTrackValues)
        {
            // A null writer or track writes nothing, and Silent tracks are skipped entirely, so
            // they never reach the XML.
            if (writer == null || track == null)
                return;

            if (track.TrackType == Track.TrackTypeEnum.Silent)
                return;

            writer.WriteStartElement("Track");

            writer.WriteElementString("TrackStart", doubleToXmlString(track.TrackStart));
            writer.WriteElementString("SourceStartTime", doubleToXmlString(track.SourceStartTime));
            writer.WriteElementString("SourceEndTime", doubleToXmlString(track.SourceEndTime));
            if (track.Uri != null)
                writer.WriteElementString("Uri", track.Uri.ToString());

            // Extra name/value pairs become plain child elements of Track, placed after Uri and
            // before Modifiers.
            if (additionalTrackValues != null)
            {
                foreach (KeyValuePair<string, string> additionalValue in additionalTrackValues)
                    writer.WriteElementString(additionalValue.Key, additionalValue.Value);
            }

            writer.WriteStartElement("Modifiers");
            foreach (ITrackModifier modifier in track.TrackModifier)
            {
                writer.WriteStartElement("Modifier");
                // Timestamp and Duration go directly under Modifier for every kind, which is where
                // createTrackFromXml looks for them.
                writer.WriteElementString("Timestamp", doubleToXmlString(modifier.Timestamp));
                writer.WriteElementString("Duration", doubleToXmlString(modifier.Duration));

                // Exact type comparison rather than an is-check, so a subclass of one of these
                // types would be written with only Timestamp and Duration.
                Type modifierType = modifier.GetType();

                if (modifierType == typeof(TrackModifierFade))
                {
                    TrackModifierFade fade = (TrackModifierFade)modifier;
                    writer.WriteStartElement("TrackModifierFade");
                    writer.WriteElementString("StartValue", doubleToXmlString(fade.StartValue));
                    writer.WriteElementString("EndValue", doubleToXmlString(fade.EndValue));
                    writer.WriteEndElement();
                }

                if (modifierType == typeof(TrackModifierEqualizer))
                {
                    TrackModifierEqualizer equalizer = (TrackModifierEqualizer)modifier;
                    writer.WriteStartElement("TrackModifierEqualizer");
                    // These copies inside the equalizer element are not the ones read back. The
                    // reader finds the Modifier-level values first because they come earlier in
                    // document order.
                    writer.WriteElementString("Timestamp", doubleToXmlString(modifier.Timestamp));
                    writer.WriteElementString("Duration", doubleToXmlString(modifier.Duration));

                    writer.WriteStartElement("Values");
                    // Always writes exactly ten values, each tagged with its Index, matching the
                    // ten-slot array the reader fills.
                    for (int nIndex = 0; nIndex < 10; nIndex++)
                    {
                        writer.WriteStartElement("Value");
                        writer.WriteAttributeString("Index", nIndex.ToString());
                        writer.WriteString(doubleToXmlString(equalizer.DBValues[nIndex]));
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                }

                if (modifierType == typeof(TrackModifierSpeed))
                {
                    writer.WriteStartElement("TrackModifierSpeed");
                    writer.WriteElementString("SpeedFactor", doubleToXmlString(((TrackModifierSpeed)modifier).SpeedFactor));
                    writer.WriteEndElement();
                }

                if (modifierType == typeof(TrackModifierTempo))
                {
                    writer.WriteStartElement("TrackModifierTempo");
                    writer.WriteElementString("SpeedFactor", doubleToXmlString(((TrackModifierTempo)modifier).SpeedFactor));
                    writer.WriteEndElement();
                }

                if (modifierType == typeof(TrackModifierPitch))
                {
                    writer.WriteStartElement("TrackModifierPitch");
                    writer.WriteElementString("PitchFactor", doubleToXmlString(((TrackModifierPitch)modifier).PitchFactor));
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }
    }
}
