/*
 * The program's player: play/pause, stop, previous and next, a position slider and the title and
 * album of what plays. It plays either the tracks of a project's list (Project, SetProjectTrack;
 * at the end of a track it moves on to the next playable one by itself) or one source an editor
 * page hands over (AudioSource, from PlayStartOffset). The sound goes through the engine's player,
 * which is registered as AppInfo.Player under AppInfo.PlayerLock while it plays. The engine
 * reports from its output thread; the reports are passed on to the UI thread without waiting,
 * since stopping the engine waits for that thread. The control disposes the sources it replaces.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Ash_Lang2.Interop;
using MusicStudio.Classes;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;

namespace MusicStudio.Controls
{
    public class Player : UserControl
    {
        public delegate void PlayerPositionHandler(Player sender, double fCurrentPosition, double fDuration);
        /// <summary>
        /// false cancels the click.
        /// </summary>
        public delegate bool PlayerButtonClickHandler(Player sender);
        public delegate void PlayerStoppedHandler(Player sender);

        public event PlayerPositionHandler PlayerPosition;
        public event PlayerButtonClickHandler PlayButtonClick;
        public event PlayerButtonClickHandler PauseButtonClick;
        public event PlayerStoppedHandler PlayerStopped;
        /// <summary>
        /// Old and new track index when the player moves on to the next track by itself.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<int> PlayerChangedProjectTrack;

        private MusicStudio.Interop.Player m_player;
        private AudioSource m_source;
        private IMusicTracks m_project;
        private int m_trackIndex = -1;
        private bool m_bStopRequested;
        private bool m_bEditorMode;
        private bool m_bDoPlayCheckedTracksOnly = true;
        private double m_fPlayStartOffset;

        private readonly Button m_previousButton = new Button { Content = "\u23EE", Width = 32, Margin = new Thickness(2) };
        private readonly Button m_playButton = new Button { Content = "\u25B6", Width = 32, Margin = new Thickness(2) };
        private readonly Button m_stopButton = new Button { Content = "\u25A0", Width = 32, Margin = new Thickness(2) };
        private readonly Button m_nextButton = new Button { Content = "\u23ED", Width = 32, Margin = new Thickness(2) };
        private readonly Slider m_positionSlider = new Slider { Minimum = 0, Maximum = 1, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 6, 0) };
        private readonly TextBlock m_titleText = new TextBlock { FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis };
        private readonly TextBlock m_albumText = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        private readonly StackPanel m_titlePanel = new StackPanel { Margin = new Thickness(6, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };

        public Player()
        {
            m_previousButton.ToolTip = Lang._("MusicStudio.Controls.Player.Previous", "Previous track");
            m_playButton.ToolTip = Lang._("MusicStudio.Controls.Player.PlayPause", "Play / pause");
            m_stopButton.ToolTip = Lang._("MusicStudio.Controls.Player.Stop", "Stop");
            m_nextButton.ToolTip = Lang._("MusicStudio.Controls.Player.Next", "Next track");
            m_previousButton.Click += (sender, e) => moveToTrack(-1);
            m_nextButton.Click += (sender, e) => moveToTrack(1);
            m_playButton.Click += (sender, e) => playButton_Click();
            m_stopButton.Click += (sender, e) => Stop();
            m_positionSlider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler((sender, e) => seek(m_positionSlider.Value)));

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            foreach (Button button in new[] { m_previousButton, m_playButton, m_stopButton, m_nextButton })
                buttons.Children.Add(button);
            m_titlePanel.Children.Add(m_titleText);
            m_titlePanel.Children.Add(m_albumText);
            DockPanel panel = new DockPanel { Margin = new Thickness(4) };
            DockPanel.SetDock(buttons, Dock.Left);
            DockPanel.SetDock(m_titlePanel, Dock.Right);
            m_titlePanel.Width = 220;
            panel.Children.Add(buttons);
            panel.Children.Add(m_titlePanel);
            panel.Children.Add(m_positionSlider);
            Content = panel;
        }

        /// <summary>
        /// The list whose tracks are played.
        /// </summary>
        public IMusicTracks Project
        {
            set
            {
                Stop();
                m_project = value;
                m_trackIndex = -1;
                m_bEditorMode = false;
                replaceSource(null);
                SetTitleAndAlbum(null, null);
            }
        }

        /// <summary>
        /// Editor mode: this source is played (null: nothing).
        /// </summary>
        public AudioSource AudioSource
        {
            set
            {
                m_bEditorMode = true;
                replaceSource(value);
            }
        }

        /// <summary>
        /// Where the next Play of an editor source starts, in seconds.
        /// </summary>
        public double PlayStartOffset
        {
            set { m_fPlayStartOffset = value; }
        }

        /// <summary>
        /// Whether the player moves on only to checked tracks.
        /// </summary>
        public bool DoPlayCheckedTracksOnly
        {
            set { m_bDoPlayCheckedTracksOnly = value; }
        }

        public bool DoAllowTracklistNavigation
        {
            set
            {
                m_previousButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                m_nextButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The state the engine reported last.
        /// </summary>
        public MusicStudio.Interop.Player.PlayerState LastEventPlayerState { get; private set; }

        public void SetTitleAndAlbumVisibility(bool bVisible)
        {
            m_titlePanel.Visibility = bVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        public void SetTitleAndAlbum(string title, string album)
        {
            m_titleText.Text = title ?? "";
            m_albumText.Text = album ?? "";
        }

        /// <summary>
        /// The project track the next Play plays; playback of another track stops.
        /// </summary>
        public void SetProjectTrack(int index)
        {
            if (m_project == null || index < 0 || index >= m_project.Tracks.Count || (index == m_trackIndex && m_source != null))
                return;
            Stop();
            m_bEditorMode = false;
            m_trackIndex = index;
            replaceSource(null);
            MusicTrack track = m_project.Tracks[index];
            SetTitleAndAlbum(track.TitleOrFilename, track.Album);
        }

        /// <summary>
        /// Plays the current track (the first playable one if none is chosen) or the editor
        /// source; a paused player goes on where it stopped.
        /// </summary>
        public void Play()
        {
            if (m_player != null && m_player.State == MusicStudio.Interop.Player.PlayerState.Pause)
            {
                startPlayer(m_player.Position);
                return;
            }
            if (!m_bEditorMode)
            {
                if (m_trackIndex < 0)
                    SetProjectTrack(nextTrackIndex(-1, 1));
                if (m_source == null && m_trackIndex >= 0)
                    replaceSource(Utils.CreateAudioSourceFromMusicTrack(m_project.Tracks[m_trackIndex], 44100, 2, 2, false));
            }
            startPlayer(m_bEditorMode ? m_fPlayStartOffset : 0.0);
        }

        public void Stop()
        {
            if (m_player == null)
                return;
            m_bStopRequested = true;
            m_player.Stop();
        }

        /// <summary>
        /// Lets go of the engine's player (and of AppInfo.Player); a later Play makes a new one.
        /// </summary>
        public void ReleasePlayer()
        {
            if (m_player == null)
                return;
            Stop();
            lock (AppInfo.PlayerLock)
            {
                if (AppInfo.Player == m_player)
                    AppInfo.Player = null;
                m_player.Dispose();
                m_player = null;
            }
        }

        /// <summary>
        /// A track leaving the list: the player lets go of it if it is the current one.
        /// </summary>
        public void DeselectTrackIfSelected(MusicTrack track)
        {
            if (m_project == null || m_trackIndex < 0 || m_trackIndex >= m_project.Tracks.Count || m_project.Tracks[m_trackIndex] != track)
                return;
            Stop();
            m_trackIndex = -1;
            replaceSource(null);
            SetTitleAndAlbum(null, null);
        }

        private void startPlayer(double fFromSeconds)
        {
            if (m_source == null)
                return;
            if (m_player == null)
            {
                m_player = new MusicStudio.Interop.Player();
                m_player.PlayerEvent += player_PlayerEvent;
            }
            if (m_player.Source != m_source)
                m_player.Source = m_source;
            lock (AppInfo.PlayerLock)
            {
                // Only one player sounds at a time.
                if (AppInfo.Player != null && AppInfo.Player != m_player)
                    AppInfo.Player.Stop();
                AppInfo.Player = m_player;
            }
            m_bStopRequested = false;
            m_player.Play(fFromSeconds);
        }

        private void replaceSource(AudioSource source)
        {
            if (m_player != null)
                m_player.Source = null;
            if (m_source != null && m_source != source)
                m_source.Dispose();
            m_source = source;
            m_positionSlider.Value = 0;
        }

        private void playButton_Click()
        {
            if (m_player != null && m_player.State == MusicStudio.Interop.Player.PlayerState.Play)
            {
                if (PauseButtonClick == null || PauseButtonClick(this))
                    m_player.Pause();
            }
            else if (PlayButtonClick == null || PlayButtonClick(this))
            {
                Play();
            }
        }

        private void seek(double fPosition)
        {
            if (m_player != null && m_player.State == MusicStudio.Interop.Player.PlayerState.Play)
                startPlayer(fPosition);
        }

        /// <summary>
        /// The next (step 1) or previous (step -1) playable track, -1 when there is none.
        /// </summary>
        private int nextTrackIndex(int from, int step)
        {
            if (m_project == null)
                return -1;
            for (int i = from + step; i >= 0 && i < m_project.Tracks.Count; i += step)
            {
                MusicTrack track = m_project.Tracks[i];
                if (track.IsPlayable && (track.IsChecked || !m_bDoPlayCheckedTracksOnly))
                    return i;
            }
            return -1;
        }

        private void moveToTrack(int step)
        {
            int next = nextTrackIndex(m_trackIndex, step);
            if (next < 0)
                return;
            bool bWasPlaying = m_player != null && m_player.State == MusicStudio.Interop.Player.PlayerState.Play;
            SetProjectTrack(next);
            if (bWasPlaying)
                Play();
        }

        private void player_PlayerEvent(MusicStudio.Interop.Player sender, MusicStudio.Interop.Player.PlayerState state, double position, double duration)
        {
            Dispatcher.BeginInvoke(new Action(() => onPlayerEvent(sender, state, position, duration)));
        }

        private void onPlayerEvent(MusicStudio.Interop.Player sender, MusicStudio.Interop.Player.PlayerState state, double position, double duration)
        {
            if (sender != m_player)
                return;
            LastEventPlayerState = state;
            m_playButton.Content = state == MusicStudio.Interop.Player.PlayerState.Play ? "\u275A\u275A" : "\u25B6";
            m_positionSlider.Maximum = Math.Max(duration, 0.001);
            if (!m_positionSlider.IsMouseCaptureWithin)
                m_positionSlider.Value = position;
            PlayerPosition?.Invoke(this, position, duration);
            if (state != MusicStudio.Interop.Player.PlayerState.Stop || sender.State != MusicStudio.Interop.Player.PlayerState.Stop)
                return;

            lock (AppInfo.PlayerLock)
            {
                if (AppInfo.Player == m_player)
                    AppInfo.Player = null;
            }
            // At the end of a project track the player moves on by itself.
            int next = m_bStopRequested || m_bEditorMode ? -1 : nextTrackIndex(m_trackIndex, 1);
            if (next >= 0)
            {
                int old = m_trackIndex;
                SetProjectTrack(next);
                Play();
                PlayerChangedProjectTrack?.Invoke(this, new RoutedPropertyChangedEventArgs<int>(old, next));
                return;
            }
            PlayerStopped?.Invoke(this);
        }
    }
}
