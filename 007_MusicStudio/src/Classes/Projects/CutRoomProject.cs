/*
 * The cut-start-and-end and audio-splitter jobs: the editor page stores one track XML per piece
 * (each starting at 0) and the untrimmed source file; CutRoomWorker renders every piece into a
 * file of its own. The splitter's automatic cut settings are kept with the output settings.
 */
using MusicStudio.Classes.Worker;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes.Projects
{
    public class CutRoomProject : Video2MusicProject
    {
        /// <summary>
        /// Owned here: the setter stores a copy, because the given Uri belongs to a track. Another
        /// source also names the output after it (the output page lets the user change the name).
        /// </summary>
        private Peru.Uri m_sourceUri = null;

        public override string ID
        {
            get { return "cutroom"; }
        }

        public System.Collections.Generic.List<string> TrackXmlList { get; set; }

        public Peru.Uri SourceUri
        {
            get { return m_sourceUri; }
            set
            {
                if (value != null && (m_sourceUri == null || m_sourceUri.ToString() != value.ToString()))
                {
                    Filename = Peru.Pathes.GetFileNameWithoutExtension(value);
                }
                if (m_sourceUri != null) { m_sourceUri.Dispose(); }
                m_sourceUri = Utils.ClonePeruUri(value);
            }
        }

        /// <summary>
        /// Whether the splitter sets its cut markers by itself when a file is loaded.
        /// </summary>
        public bool AutoCut { get; set; }
        /// <summary>
        /// The shortest piece, in seconds, the automatic cut makes.
        /// </summary>
        public double AutoCutLength { get; set; }
        /// <summary>
        /// The level, in percent of full scale, at or below which the automatic cut sees silence.
        /// </summary>
        public double AutoCutVolLevel { get; set; }

        public override IWorker CreateWorker()
        {
            return new CutRoomWorker(this);
        }

        public override void CleanUp()
        {
            base.CleanUp();
            TrackXmlList = null;
            SourceUri = null;
        }

        public override void Load(string baseID)
        {
            base.Load(baseID);
            AutoCut = AppInfo.ValueStore.LoadBool(baseID.Replace("%SETTING%", Constants.Registry_Audio_Splitter_AutoCut), false);
            AutoCutLength = AppInfo.ValueStore.LoadDouble(baseID.Replace("%SETTING%", Constants.Registry_CutRoom_AutoCutLength), 30);
            AutoCutVolLevel = AppInfo.ValueStore.LoadDouble(baseID.Replace("%SETTING%", Constants.Registry_CutRoom_AutoCutVolLevel), 5);
        }

        public override void Store(string baseID)
        {
            base.Store(baseID);
            AppInfo.ValueStore.StoreBool(baseID.Replace("%SETTING%", Constants.Registry_Audio_Splitter_AutoCut), AutoCut);
            AppInfo.ValueStore.StoreDouble(baseID.Replace("%SETTING%", Constants.Registry_CutRoom_AutoCutLength), AutoCutLength);
            AppInfo.ValueStore.StoreDouble(baseID.Replace("%SETTING%", Constants.Registry_CutRoom_AutoCutVolLevel), AutoCutVolLevel);
        }
    }
}
