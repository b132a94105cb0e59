/*
 * Builds and runs the output-format page: the constructor binds each codec or device format from
 * CodecFactory to a toggle button, loads its per-project settings, and checks the button matching
 * the saved or forced choice. OnEnter then hooks the settings frame's LoadCompleted and shows the
 * selected codec's settings page, button_Click switches the project's codec and settings page, and
 * OnLeave clears the frame, unhooks the handler and stores loaded codecs' settings. The project's
 * ISelectedCodec.Codec and the selectedButton field must stay in step, since the settings page
 * receives its codec from the button's DataContext.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;

using Ash_Lang2.Interop;

using Common.Logging.Classes;
using Common.Logging.Interfaces;

using MusicStudio.Interfaces;
using MusicStudio.Classes;
using MusicStudio.Controls.Codec;

namespace MusicStudio.Pages
{
	/// <summary>
	/// Interaktionslogik für CodecPage.xaml
	/// </summary>
	public partial class CodecPage : WizardPage
	{
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		/// <summary>
		/// The checked button; its DataContext is the codec the project currently uses, and it is
		/// null until a button matches the saved or forced ID.
		/// </summary>
		private ToggleButton selectedButton;
		/// <summary>
		/// Kept so OnLeave can remove the same delegate that OnEnter added; otherwise each visit
		/// would add another handler to the frame.
		/// </summary>
		private LoadCompletedEventHandler	m_onSettingsPageLoadedCallback;
		private bool	m_bForcedToSingleCodec;
		private readonly string FALLBACK_FILE_FORMAT = "mp3";

		public CodecPage(ICodec	forcedPreSelectedCodec)
		{
			InitializeComponent();

			PageTitle = Lang._("MusicStudio.Pages.CodecPage.Title", "Select output format and quality");
			HelpTopic = Constants.HelpTopic_CodecPage;

			checkFeatuesSupported();

			// clear the saved codec
			if(AppInfo.Project is ISelectedCodec)
				(AppInfo.Project as ISelectedCodec).Codec = null;

			// Only the project placeholder is filled in here; each loop below fills %CODECID% per
			// codec, so every codec keeps separate settings for each project.
			string codec_registry_key = Constants.Registry_Codec_Settings.Replace("%PROJECTID%", AppInfo.Project.ID);

			// In forced mode the stored selection is ignored and is not written back in OnLeave.
			m_bForcedToSingleCodec = forcedPreSelectedCodec != null;
			string previouslySelectedCodecId;
			if(m_bForcedToSingleCodec)
				previouslySelectedCodecId = forcedPreSelectedCodec.ID;
			else
				previouslySelectedCodecId = AppInfo.ValueStore.LoadString(Constants.Registry_Codec_Selected.Replace("%PROJECTID%", AppInfo.Project.ID), FALLBACK_FILE_FORMAT);

			// A forced device format cannot fall back to mp3 the way a saved one does, so the page
			// refuses to build.
			if(m_bForcedToSingleCodec && forcedPreSelectedCodec.IsDeviceFormat && !AppInfo.Features.EnableDeviceFormats)
			{
				throw new ArgumentException("Device formats not allowed, while page is forced to select one!");
			}

			// force to single-codec mode by hiding the devices
			if(m_bForcedToSingleCodec && !forcedPreSelectedCodec.IsDeviceFormat)
			{
				DeviceSelectionPanel.Visibility = Visibility.Collapsed;
			}
			else if(!AppInfo.Features.EnableDeviceFormats)
			{
				// A saved device ID is replaced by mp3 because its button will never be created or
				// checked.
				DeviceSelectionPanel.Visibility = Visibility.Collapsed;
				// if a device was selected, deselect it and revert to mp3
				for(int i = 0; i < CodecFactory.DeviceFormats.Count; ++i)
				{
					if(CodecFactory.DeviceFormats[i].ID == previouslySelectedCodecId)
					{
						previouslySelectedCodecId = FALLBACK_FILE_FORMAT;
						break;
					}
				}
			}
			// load device output formats
			else
			{
				for(int i = 0; i < CodecFactory.DeviceFormats.Count; ++i)
				{
					ICodec codec = CodecFactory.DeviceFormats[i];
					codec.Load(codec_registry_key.Replace("%CODECID%", codec.ID));

					// Buttons declared in the XAML are reused; formats without one get a button
					// built from a style named after the codec.
					ToggleButton button = GetAvailableCodecButton(DeviceStackPanel, codec.Name);

					// The forced codec is compared by reference, so it must be the same instance
					// held in CodecFactory; every other button is removed.
					if(m_bForcedToSingleCodec && forcedPreSelectedCodec != codec)
					{
						if(button != null) DeviceStackPanel.Children.Remove(button);
						continue;
					}
					if(button == null)
					{
						// create new button
						button = CreateNewCodecButton(codec.Name);
						DeviceStackPanel.Children.Add(button);
					}

					button.DataContext = codec;
					if(previouslySelectedCodecId == codec.ID)
					{
						button.IsChecked = true;
						selectedButton = button;
					}
					else
					{
						button.IsChecked = false;
					}
				}
			}

			// the device mode has only device codecs
			if(m_bForcedToSingleCodec && forcedPreSelectedCodec.IsDeviceFormat)
			{
				CodecSelectionPanel.Visibility = Visibility.Collapsed;
				// Returning here leaves the regular codec buttons without a DataContext, which is
				// harmless because their panel is hidden.
				return;
			}

			// load output formats
			for(int i = 0; i < CodecFactory.Codecs.Count; ++i)
			{
				ICodec codec = CodecFactory.Codecs[i];
				codec.Load(codec_registry_key.Replace("%CODECID%", codec.ID));

				ToggleButton button = GetAvailableCodecButton(CodecStackPanel, codec.Name);
				if(m_bForcedToSingleCodec && forcedPreSelectedCodec != codec)
				{
					if(button != null) CodecStackPanel.Children.Remove(button);
					continue;
				}
				if(button == null)
				{
					// create new button
					button = CreateNewCodecButton(codec.Name);
					CodecStackPanel.Children.Add(button);
				}

				button.DataContext = codec;
				if(previouslySelectedCodecId == codec.ID)
				{
					button.IsChecked = true;
					selectedButton = button;
				}
				else
				{
					button.IsChecked = false;
				}
			}
		}

        /// <summary>
        /// The project gets the final say after the base check, so it can block leaving for reasons
        /// this page does not know.
        /// </summary>
        public override bool CanLeavePage(bool nextPage)
		{
			if(!base.CanLeavePage(nextPage))
				return false;

			return AppInfo.Project.CanLeavePage(nextPage, this);
		}

		public override void OnEnter(bool nextPage)
		{
			base.OnEnter(nextPage);

			// listen to the settings page event
			m_onSettingsPageLoadedCallback = new LoadCompletedEventHandler(NavigationService_LoadCompleted);
			this.CodecSettings.NavigationService.LoadCompleted += m_onSettingsPageLoadedCallback;

			// navigate to what we selected before
			if(selectedButton != null)
			{
				// The constructor cleared the project's codec, so it is set again here from the
				// restored button before its settings page is shown.
				ISelectedCodec selected_codec = AppInfo.GetProjectAs<ISelectedCodec>();
				if(selected_codec != null)
				{
					ICodec codec = selectedButton.DataContext as ICodec;
					selected_codec.Codec = codec;
					AppInfo.GetProjectAs<IMusicTracks>()?.updateEstimatedSize();
					NavigateToCodecSettingsPage(codec.SettingsPage);
				}
			}
		}

		public override void OnLeave(bool nextPage)
		{
			base.OnLeave(nextPage);

			// Passing null fades the settings out and then empties the frame.
			NavigateToCodecSettingsPage(null);

			// free the reference on the settings page event
			if(m_onSettingsPageLoadedCallback != null)
				this.CodecSettings.NavigationService.LoadCompleted -= m_onSettingsPageLoadedCallback;
			m_onSettingsPageLoadedCallback = null;

			// store all settings; the device mode never loaded the regular codecs, so it keeps
			// their stored settings
			foreach(ICodec codec in CodecFactory.Codecs)
			{
				if(CodecSelectionPanel.Visibility == Visibility.Collapsed)
					break;

				// Same key scheme as in the constructor, so the next visit loads exactly what is
				// stored here.
				string codec_registry_key = Constants.Registry_Codec_Settings.Replace("%PROJECTID%", AppInfo.Project.ID).Replace("%CODECID%", codec.ID);
				codec.Store(codec_registry_key);
			}

			if(nextPage)
			{
				if(AppInfo.Project is ISelectedCodec)
				{
					ISelectedCodec selected_codec = AppInfo.GetProjectAs<ISelectedCodec>();
					log.Info("Selected Codec: " + Utils.printCodec(selected_codec.Codec));

					if(!m_bForcedToSingleCodec)
						AppInfo.ValueStore.StoreString(Constants.Registry_Codec_Selected.Replace("%PROJECTID%", AppInfo.Project.ID), selected_codec.Codec.ID);
				}

				var project = AppInfo.GetProjectAs<IProject>();
				if(project != null && project.CloseAppWithoutMessage)
					project.CloseAppWithoutMessage = false;
			}
		}

		private void checkFeatuesSupported()
		{
			// Buttons are only collapsed, not removed, so the loops in the constructor still find
			// them and set their DataContext.
			if(!AppInfo.Features.EnableMp3Support)
				CodecButton_MP3.Visibility = Visibility.Collapsed;
			if(!AppInfo.Features.EnableWmaSupport)
				CodecButton_WMA.Visibility = Visibility.Collapsed;
			if(!AppInfo.Features.EnableOggSupport)
				CodecButton_OGG.Visibility = Visibility.Collapsed;
			if(!AppInfo.Features.EnableWavSupport)
				CodecButton_WAV.Visibility = Visibility.Collapsed;
			if(!AppInfo.Features.EnableFlacSupport)
				CodecButton_FLAC.Visibility = Visibility.Collapsed;
			if(!AppInfo.Features.EnableOpusSupport)
				CodecButton_OPUS.Visibility = Visibility.Collapsed;
			if(!AppInfo.Features.EnableAacSupport)
				CodecButton_AAC.Visibility = Visibility.Collapsed;
			if(!AppInfo.Features.EnableApeSupport)
				CodecButton_APE.Visibility = Visibility.Collapsed;
		}

		private void button_Click(object sender, RoutedEventArgs e)
		{
			// The panel is disabled while the click is handled and enabled again afterwards.
			CodecStackPanel.IsEnabled = false;

			ISelectedCodec selected_codec = AppInfo.GetProjectAs<ISelectedCodec>();
			if(selected_codec != null)
			{
				ToggleButton button = sender as ToggleButton;
				// Clicking the checked button would toggle it off; checking it again makes the
				// buttons behave like radio buttons.
				if(button.IsChecked != true)
					button.IsChecked = true;

				ICodec codec = button.DataContext as ICodec;
				// Reclicking the current codec does nothing more, so its settings page is not
				// reloaded.
				if(codec != selected_codec.Codec)
				{
					// open the selected settings codec page
					selected_codec.Codec = codec;
					AppInfo.GetProjectAs<IMusicTracks>()?.updateEstimatedSize();

					if(selectedButton != null && selectedButton != button)
						selectedButton.IsChecked = false;
					selectedButton = button;

					NavigateToCodecSettingsPage(codec.SettingsPage);
				}
			}
			else throw new Exception("ISelectedCodec not found");

			CodecStackPanel.IsEnabled = true;
		}

		private ToggleButton GetAvailableCodecButton(FrameworkElement parentPanel, string codecName)
		{
			// FindName searches the page's name scope, so a codec named FLAC finds
			// CodecButton_FLAC; anything not found or not a ToggleButton yields null.
			ToggleButton radioButton = parentPanel.FindName("CodecButton_" + codecName) as ToggleButton;
			if(radioButton != null)
			{
				// The XAML buttons are wired here, like the ones CreateNewCodecButton makes.
				radioButton.Click += button_Click;
				return radioButton;
			}
			return null;
		}

		private ToggleButton CreateNewCodecButton(string codecName)
		{
			ToggleButton button = new ToggleButton()
			{
				Content = null
			};

			var templateName = string.Format("MusicStudio.Style.PageButtons.{0}", codecName);
			// The style comes from the application resources; with no style under that key the
			// button is left unstyled.
			button.Style = Application.Current.Resources[templateName] as Style;
			button.Click += button_Click;

			return button;
		}

		private void NavigateToCodecSettingsPage(string codecSettingsPage)
		{
			// Cloned so each call attaches its Completed handler to its own copy; adding handlers
			// to the shared resource would run every earlier navigation again.
			Storyboard fadeOut = ((Storyboard)this.Resources["SettingsFadeOut"]).Clone();
			if(codecSettingsPage == null || codecSettingsPage.Length < 1)
			{
				fadeOut.Completed += (s2, e2) => this.CodecSettings.Navigate(null);
			}
			else
			{
				fadeOut.Completed += (s2, e2) =>
				{
					this.CodecSettings.Navigate(new Uri(codecSettingsPage, UriKind.RelativeOrAbsolute));
					// Fade-in starts only after the new page is requested, so the old page
					// disappears before the new one shows.
					this.BeginStoryboard((Storyboard)this.Resources["SettingsFadeIn"]);
				};
			}

			this.BeginStoryboard(fadeOut);
		}

		void NavigationService_LoadCompleted(object sender, NavigationEventArgs e)
		{
			// Skips loads with no page or URI, such as the empty navigation made when leaving.
			if(e.Content == null || e.Uri == null)
				return;

			ICodec codec = null;
			// The button is preferred; the project's codec is the fallback when no button was ever
			// checked.
			if(selectedButton != null)
			{
				codec = selectedButton.DataContext as ICodec;
			}
			else
				codec = AppInfo.GetProjectAs<ISelectedCodec>().Codec;

			if(codec == null)
				throw new Exception("no codec");

			Console.WriteLine("-> SettingsPageCodec: " + codec.ToString());

			// Settings pages must derive from CodecSettingsBase, otherwise this cast throws; the
			// codec is handed over here because navigation by URI cannot pass it.
			CodecSettingsBase codecSettings = (CodecSettingsBase)e.Content;
			codecSettings.Codec = codec;
		}

	}
}
