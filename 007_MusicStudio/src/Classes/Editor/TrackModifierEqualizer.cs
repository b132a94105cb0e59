/*
 * Equalizer setting for a span of a clip's source time, holding an array of dB values and a preset
 * index; the constructors set the index to -1 unless one is given. CutAt splits the span at a
 * source timestamp: this instance keeps the front and the returned clone takes the rear.
 * StartValue and EndValue are split by linear interpolation, so the values stay continuous across
 * the cut.
 */
using System;

namespace MusicStudio.Classes.Editor
{
    public class TrackModifierEqualizer : ITrackModifier, ICloneable
    {
        /// <summary>
        /// Defaults to ten zeros. The constructors that take an array store the caller's array
        /// itself.
        /// </summary>
        private double[] m_aDBvalues = new double[10];
        private int m_sPresetFilterIndex = -1;

        public TrackModifierEqualizer()
        {
        }

        public TrackModifierEqualizer(double[] dbValues)
        {
            m_aDBvalues = dbValues;
            m_sPresetFilterIndex = -1;
            Timestamp = 0;
        }

        public TrackModifierEqualizer(double[] dbValues, int presetFilterIndex)
        {
            m_aDBvalues = dbValues;
            m_sPresetFilterIndex = presetFilterIndex;
            Timestamp = 0;
        }

        public double[] DBValues
        {
            get { return m_aDBvalues; }
            set { m_aDBvalues = value; }
        }

        public int PresetFilter
        {
            get { return m_sPresetFilterIndex; }
            set { m_sPresetFilterIndex = value; }
        }

        public ITrackModifier CutAt(double fAtTimeStamp)
        {
            // Only a timestamp strictly inside the span splits it; otherwise null is returned and
            // nothing changes. Example: Timestamp 0, Duration 10 and values 0 to 1, cut at 4,
            // leave this covering 0..4 and ending at 0.4, while the returned part covers 4..10 and
            // starts at 0.4.
            if (Timestamp < fAtTimeStamp && Timestamp + Duration > fAtTimeStamp)
            {
                TrackModifierEqualizer newModifier = (TrackModifierEqualizer)this.Clone();
                newModifier.Timestamp = fAtTimeStamp;
                double fOldDuration = Duration;
                Duration = fAtTimeStamp - Timestamp;
                newModifier.Duration = newModifier.Duration - this.Duration;

                this.EndValue = Duration / fOldDuration * (EndValue - StartValue) + StartValue;
                newModifier.StartValue = this.EndValue;

                return newModifier;
            }
            return null;
        }

        public double Timestamp
        {
            get;
            set;
        }

        public double Duration
        {
            get;
            set;
        }

        public double StartValue
        {
            get;
            set;
        }

        public double EndValue
        {
            get;
            set;
        }

        /// <summary>
        /// The clone shares the DBValues array, so changing an element changes it for both.
        /// </summary>
        public object Clone()
        {
            return new TrackModifierEqualizer()
            {
                StartValue = this.StartValue,
                EndValue = this.EndValue,
                Duration = this.Duration,
                Timestamp = this.Timestamp,
                DBValues = this.DBValues,
                PresetFilter = this.PresetFilter
            };
        }
    }
}
