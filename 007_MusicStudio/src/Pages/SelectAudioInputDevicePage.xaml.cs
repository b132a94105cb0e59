/*
 * Lets the user pick the audio input device for the current project, and blocks moving forward
 * until a device is set. On the first Loaded event it binds the page context to the project and,
 * if no media API is set yet, picks one from the Windows version and which APIs report devices.
 * The wizard's CanLeavePage, OnEntered and OnLeave all read the device through
 * AppInfo.GetProjectAs, so the project, not the page, holds the selection. A test recording can be
 * started or discarded, and the chosen device is logged on forward navigation.
 */
using Common.Logging;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes;
using MusicStudio.Dialogs;
using System;
using System.Windows;
using System.Windows.Controls;
using Peru;
using Peru.Types;
using Ash_Lang2.Interop;
using MusicStudio.Interfaces;
using MusicStudio.Classes.Projects;
using Peru.Interface;

namespace MusicStudio.Pages
{
	public partial class SelectAudioInputDevicePage: WizardPage
	{
		#region ---------- Attributes ----------

		/// <summary>
		/// Static, so one logger serves every instance of the page.
		/// </summary>
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
		/// <summary>
		/// WPF can raise Loaded more than once for the same element, so this flag keeps the default
		/// API choice from running again and overriding the current selection.
		/// </summary>
		private bool loaded = false;

		#endregion

		#region ---------- Constructors ----------

		public SelectAudioInputDevicePage()
		{
			InitializeComponent();

			this.PageTitle = Lang._("MusicStudio.Pages.SelectAudioInputDevicePage.Title", "Select the recording device");
			this.HelpTopic = Constants.HelpTopic_SelectAudioInputDevicePage;
		}

		#endregion

		#region ---------- Events ----------

		private void SelectAudioInputDevicePage_Loaded(object sender, RoutedEventArgs e)
		{
			if(!loaded)
			{
				// The project is bound first so the Has…Devices properties and MediaApi below
				// reflect that project's devices.
				this.PageProperties.SetProject(AppInfo.Project);

				// if no media api is already selected, select one that is available

				if(AppInfo.GetProjectAs<IAudioInDevice>( ) != null && this.PageProperties.MediaApi == MediaAPI.Undefined)
				{
					// No API is selected, choose an available one

					MediaAPI mediaAPI = MediaAPI.Undefined;

					// For example, with only DirectShow and WASAPI devices present, XP gets
					// DirectShow and later versions get WASAPI. If no API reports devices,
					// MediaApi stays Undefined.
					if(Peru.System.IsWinXP())
					{
						// Windows XP

						// prefer MMSystem or DirectShow

						if(this.PageProperties.HasMMSystemDevices)
						{
							mediaAPI = MediaAPI.MMSystem;
						}
						else if(this.PageProperties.HasDirectShowDevices)
						{
							mediaAPI = MediaAPI.DirectShow;
						}
						else if(this.PageProperties.HasWasapiDevices)
						{
							mediaAPI = MediaAPI.Wasapi;
						}
					}
					else
					{
						// Windows Vista or higher

						// prefer Wasapi

						if(this.PageProperties.HasWasapiDevices)
						{
							mediaAPI = MediaAPI.Wasapi;
						}
						else if(this.PageProperties.HasMMSystemDevices)
						{
							mediaAPI = MediaAPI.MMSystem;
						}
						else if(this.PageProperties.HasDirectShowDevices)
						{
							mediaAPI = MediaAPI.DirectShow;
						}
					}

					if(mediaAPI != MediaAPI.Undefined)
					{
						this.PageProperties.MediaApi = mediaAPI;
					}
				}

				loaded = true;
			}
		}

		public override bool CanLeavePage(bool nextPage)
		{
			// The base check runs first, so its veto wins over the device check below.
			if(!base.CanLeavePage(nextPage))
			{
				return false;
			}

			if(!nextPage)
			{
				// return to previous page is always allowed
				return true;
			}

			// A missing project is treated like a missing device and also blocks forward
			// navigation.
			IAudioInDevice project = AppInfo.GetProjectAs<IAudioInDevice>();
			if(project == null || project.AudioInDevice == null)
			{
				MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"),
					Lang._("MusicStudio.Projects.RecordProject.Message.NoDeviceSelected.Text", "Please select a recording device."), false);

				return false;
			}

			return true;
		}

		public override void OnEntered(bool nextPage)
		{
			base.OnEntered(nextPage);

			IAudioInDevice project = AppInfo.GetProjectAs<IAudioInDevice>();
			if(project != null && project.AudioInDevice != null)
			{
				// select and focus currently selected audio device
				this.AudioDeviceListView.UpdateLayout();
                // UpdateLayout makes the list build its item containers first, so this lookup can
                // succeed. The item can still be null, for example when the device is not in the
                // list, and then nothing is focused.
                ListViewItem item = this.AudioDeviceListView.ItemContainerGenerator.ContainerFromItem(project.AudioInDevice) as ListViewItem;
                if (item != null)
				{
					item.IsSelected = true;
					item.Focus();
				}

				if(project is RecordProject)
				{
					RecordProject recordProject = (RecordProject)project;
					// The jump keeps the user's direction, so arriving by Back continues backwards
					// instead of bouncing forward again.
					if(recordProject.IsLoopBackProject && recordProject.LoopBackDeviceCount == 1)
					{
						// a loopback recording device is selected and only one loopback device is available
						// auto jump to the next page

						// this allows to start and stop recording with the media control buttons without
						// pointing on the button

                        Application.Current.Dispatcher.BeginInvoke(new Action<bool>((bool nextPageParam) =>
                        {
							// This runs through the dispatcher after OnEntered has returned, so
							// the navigation call is not nested inside entering this page.
							if(nextPageParam)
							{
								// go to next page
								AppInfo.Wizard.NextPage();
							}
							else
							{
								// go to previous page
								AppInfo.Wizard.PreviousPage();
							}
						}), nextPage);
					}
				}
			}
		}

		public override void OnLeave(bool nextPage)
		{
			base.OnLeave(nextPage);

			if(nextPage)
			{
				// Next page, ignore recording (if active)

				IAudioInDevice iAudioInDevice = AppInfo.GetProjectAs<IAudioInDevice>();
				// DontAddFile is set before StopRecording so the stop discards the test take.
				if(iAudioInDevice.AudioInDevice.IsRecording)
				{
					// stop an active recording
					iAudioInDevice.AudioInDevice.DontAddFile = true;
					iAudioInDevice.AudioInDevice.StopRecording(true);
				}

				// log device
				string api = "UNKNOWN";
				// Any other MediaAPI value, including Undefined, is logged as UNKNOWN.
				if(iAudioInDevice.AudioInDevice.MediaAPI == MediaAPI.MMSystem)
				{
					api = "MMSystem";
				}
				else if(iAudioInDevice.AudioInDevice.MediaAPI == MediaAPI.DirectShow)
				{
					api = "DirectShow";
				}
				else if(iAudioInDevice.AudioInDevice.MediaAPI == MediaAPI.Wasapi)
				{
					api = "WASAPI";
				}
				log.Info("Selected recording device: [" + api + "] " + iAudioInDevice.AudioInDevice.Name);
            }
		}

		private void ApiButton_Click(object sender, RoutedEventArgs e)
		{
			if(!(sender is System.Windows.Controls.Primitives.ToggleButton))
			{
				return;
			}

			string tag = ((System.Windows.Controls.Primitives.ToggleButton)sender).Tag as string;
			// Tags must match the XAML Tag strings exactly; an unknown tag leaves the API
			// unchanged.
			if(tag == "MMSystem")
			{
				PageProperties.MediaApi = MediaAPI.MMSystem;
			}
			else if(tag == "DirectShow")
			{
				PageProperties.MediaApi = MediaAPI.DirectShow;
			}
			else if(tag == "Wasapi")
			{
				PageProperties.MediaApi = MediaAPI.Wasapi;
			}
		}

		private void TestAudioDeviceButton_Click(object sender, EventArgs e)
		{
			IAudioInDevice iAudioInDevice = AppInfo.GetProjectAs<IAudioInDevice>();
			if(iAudioInDevice == null || iAudioInDevice.AudioInDevice == null)
			{
				return;
			}

			// The button stays disabled while the start or stop call runs.
			this.TestAudioDeviceButton.IsEnabled = false;

			if(iAudioInDevice.AudioInDevice.IsRecording)
			{
				// device is currently test recording

				// stop and discard direct
				iAudioInDevice.AudioInDevice.DontAddFile = true;
				iAudioInDevice.AudioInDevice.StopRecording(true);
			}
			else
			{
				// start test recording

				if(!iAudioInDevice.AudioInDevice.CanRecord)
				{
					// Reports the device's last error through the same handler used for
					// asynchronous recording errors, and starts no recording.
					AudioInDevice_OnRecordingError(this, iAudioInDevice.AudioInDevice.LastRecordingErrorType, iAudioInDevice.AudioInDevice.LastLocalizedRecordingErrorMessage);
					this.TestAudioDeviceButton.IsEnabled = true;
					return;
				}

				// start test recording asynchronously
				iAudioInDevice.AudioInDevice.StartTestRecordingAsync(AudioInDevice_OnRecordingError);
			}

			this.TestAudioDeviceButton.IsEnabled = true;
		}

		private void AudioInDevice_OnRecordingError(object sender, string sErrorType, string sLocalizedErrorMessage)
		{
			// Only the localized message is shown; the sender and the error type are ignored.
			MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), sLocalizedErrorMessage, false);
		}

		#endregion
	}
}
