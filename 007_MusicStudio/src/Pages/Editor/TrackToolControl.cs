/*
 * The track tools of the editor: speed, tempo and pitch by a factor in percent, fade in and fade
 * out over a number of seconds, and a reset that removes these modifiers. The canvas creates one
 * over the track under the mouse, or the page places one outside the canvas (IsExternal) that acts
 * on the tracks of the canvas selection. Each tool records an undo point and raises
 * TrackToolFunctionPerformed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using MusicStudio.Classes;
using MusicStudio.Classes.Editor;

namespace MusicStudio.Pages.Editor
{
    public class TrackToolControl : UserControl
    {
        /// <summary>
        /// The tracks the tools act on.
        /// </summary>
        private List<Track> m_tracks = new List<Track>();
        /// <summary>
        /// Kept by ClearTracks(true): the tools go on acting on these tracks, as long as they are
        /// on the timeline, until the canvas selects others.
        /// </summary>
        private List<Track> m_backupTracks = null;
        /// <summary>
        /// Set after a tool changed a track, so the canvas rebuilds its control at the new size.
        /// </summary>
        private bool m_bRefresh = false;
        private StackPanel m_panel = new StackPanel { Orientation = Orientation.Horizontal };
        private TextBox m_factorBox = new TextBox { Text = "100", MinWidth = 40, VerticalContentAlignment = VerticalAlignment.Center };
        private TextBox m_fadeBox = new TextBox { Text = "3", MinWidth = 30, VerticalContentAlignment = VerticalAlignment.Center };

        public event EventHandler TrackToolFunctionPerformed;

        public TrackToolControl()
        {
            m_panel.Children.Add(new Label { Content = Ash_Lang2.Interop.Lang._("MusicStudio.TrackToolControl.Factor", "Factor (%)") });
            m_panel.Children.Add(m_factorBox);
            addButton(Ash_Lang2.Interop.Lang._("MusicStudio.TrackToolControl.Speed", "Speed"), () => setFactorModifier(typeof(TrackModifierSpeed), TrackModifierSpeed.createSpeedModifier));
            addButton(Ash_Lang2.Interop.Lang._("MusicStudio.TrackToolControl.Tempo", "Tempo"), () => setFactorModifier(typeof(TrackModifierTempo), TrackModifierTempo.createSpeedModifier));
            addButton(Ash_Lang2.Interop.Lang._("MusicStudio.TrackToolControl.Pitch", "Pitch"), () => setFactorModifier(typeof(TrackModifierPitch), TrackModifierPitch.createPitchModifier));
            m_panel.Children.Add(new Label { Content = Ash_Lang2.Interop.Lang._("MusicStudio.TrackToolControl.FadeSeconds", "Fade (s)") });
            m_panel.Children.Add(m_fadeBox);
            addButton(Ash_Lang2.Interop.Lang._("MusicStudio.TrackToolControl.FadeIn", "Fade in"), () => addFade(track => TrackModifierFade.createFadeInModifier(readFadeSeconds(track), track)));
            addButton(Ash_Lang2.Interop.Lang._("MusicStudio.TrackToolControl.FadeOut", "Fade out"), () => addFade(track => TrackModifierFade.createFadeOutModifier(readFadeSeconds(track), track)));
            addButton(Ash_Lang2.Interop.Lang._("MusicStudio.TrackToolControl.Reset", "Reset"), reset);
            Content = m_panel;
            UpdateControls();
        }

        /// <summary>
        /// The canvas's own control for the track under the mouse, placed at left/top in the canvas.
        /// </summary>
        public TrackToolControl(TrackEditorCanvas editor, Track track, double left, double top)
            : this()
        {
            Editor = editor;
            m_tracks.Add(track);
            Canvas.SetLeft(this, left);
            Canvas.SetTop(this, top);
            UpdateControls();
        }

        public bool IsExternal { get; set; }
        public TrackEditorCanvas Editor { get; set; }

        /// <summary>
        /// Takes the tracks of the canvas selection (external control).
        /// </summary>
        public void Update()
        {
            if (Editor == null || !IsExternal)
                return;
            m_tracks = new List<Track>(Editor.TracksInSelection);
            if (m_tracks.Count > 0)
                m_backupTracks = null;
            else if (m_backupTracks != null)
                m_tracks = m_backupTracks.FindAll(track => Editor.TrackManager.GetRowOf(track) >= 0);
            UpdateControls();
        }

        public void ClearTracks(bool bKeepBackup)
        {
            m_backupTracks = bKeepBackup ? m_tracks : null;
            m_tracks = new List<Track>();
            UpdateControls();
        }

        public bool RefreshControl()
        {
            bool bRefresh = m_bRefresh;
            m_bRefresh = false;
            return bRefresh;
        }

        public bool IsTrackSelected(Track track)
        {
            return m_tracks.Contains(track);
        }

        public void UpdateControls()
        {
            m_panel.IsEnabled = Editor != null && m_tracks.Count > 0;
        }

        private void addButton(string sText, Action action)
        {
            Button button = new Button { Content = sText, Margin = new Thickness(2, 0, 2, 0) };
            button.Click += (sender, e) =>
            {
                // Undo and redo replace the timeline's tracks by copies; tracks no longer on it
                // are left alone.
                m_tracks = m_tracks.FindAll(track => Editor != null && Editor.TrackManager.GetRowOf(track) >= 0);
                if (m_tracks.Count == 0)
                    return;
                action();
                Editor.TrackManager.CreateUndoPoint();
                m_bRefresh = true;
                Editor.InvalidateVisual();
                TrackToolFunctionPerformed?.Invoke(this, EventArgs.Empty);
            };
            m_panel.Children.Add(button);
        }

        /// <summary>
        /// The factor box in percent as a factor, kept within the allowed pitch factors; text that
        /// is not a number counts as 100.
        /// </summary>
        private double readFactor()
        {
            double fPercent;
            if (!double.TryParse(m_factorBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out fPercent))
                fPercent = 100;
            double fFactor = Math.Min(Constants.MAX_ALLOWED_PITCH_FACTOR, Math.Max(Constants.MIN_ALLOWED_PITCH_FACTOR, fPercent / 100));
            m_factorBox.Text = (fFactor * 100).ToString(CultureInfo.CurrentCulture);
            return fFactor;
        }

        /// <summary>
        /// The fade box in seconds, at most the track's length; text that is not a number counts
        /// as 3.
        /// </summary>
        private double readFadeSeconds(Track track)
        {
            double fSeconds;
            if (!double.TryParse(m_fadeBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out fSeconds) || fSeconds <= 0)
                fSeconds = 3;
            return Math.Min(fSeconds, track.Duration);
        }

        /// <summary>
        /// Replaces the modifiers of the given type by one of the new factor (none for 100 %).
        /// Speed and tempo change the track's length, which the manager passes on to the row.
        /// </summary>
        private void setFactorModifier(Type modifierType, Func<double, Track, ITrackModifier> create)
        {
            double fFactor = readFactor();
            foreach (Track track in m_tracks)
            {
                double fOldSpeedFactor = track.SpeedFactor;
                track.RemoveAllModifierOfType(modifierType);
                if (Track.isChangedSpeedOrPitchFactor(fFactor))
                {
                    // The new modifier spans the clip at the old speed, as the others do, before
                    // the speed change rescales them all.
                    ITrackModifier modifier = create(fFactor, track);
                    modifier.Duration /= fOldSpeedFactor;
                    track.TrackModifier.Add(modifier);
                }
                if (Track.isChangedSpeedOrPitchFactor(track.SpeedFactor / fOldSpeedFactor))
                    Editor.TrackManager.HandleTrackSpeedChanged(track, fOldSpeedFactor);
            }
        }

        private void addFade(Func<Track, TrackModifierFade> create)
        {
            foreach (Track track in m_tracks)
                track.TrackModifier.Add(create(track));
        }

        private void reset()
        {
            foreach (Track track in m_tracks)
            {
                double fOldSpeedFactor = track.SpeedFactor;
                foreach (Type type in new[] { typeof(TrackModifierSpeed), typeof(TrackModifierTempo), typeof(TrackModifierPitch), typeof(TrackModifierFade) })
                    track.RemoveAllModifierOfType(type);
                if (Track.isChangedSpeedOrPitchFactor(fOldSpeedFactor))
                    Editor.TrackManager.HandleTrackSpeedChanged(track, fOldSpeedFactor);
            }
        }
    }
}
