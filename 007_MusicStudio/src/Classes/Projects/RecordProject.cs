/*
 * Describes a recording job that captures either from normal inputs or from loopback devices. The
 * constructor enumerates Peru's audio input devices once, drops those unwanted for the mode, and
 * sorts wrappers for the rest into three lists by media API for the device page. Load restores the
 * filename, the folder and the last used device by name, falling back to the system or loopback
 * default. The AudioInDevice setter stops any running recording before switching. The wizard hooks
 * refuse to move on when no device exists, and CleanUp disposes all wrappers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

using Ash_Lang2.Interop;
using Common;
using Common.Executables;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Common.Settings;
using Common.Shell;
using Common.Types.Video;
using FreeDB.Interop;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using System.Windows;
using Peru.Media;

namespace MusicStudio.Classes.Projects
{
    public class RecordProject : MusicTracksProject, ISelectedCodec, IAudioInDevice, ISelectedFilename
    {
        #region constructor
        /// <summary>
        /// bIsLoopBackProject fixes the mode for the object's lifetime; it decides which devices
        /// are kept and which ID is reported.
        /// </summary>
        public RecordProject(bool bIsLoopBackProject)
        {
            log.Info("Collecting recording devices");

            m_bIsLoopBackProject = bIsLoopBackProject;
            
            // A loopback project always lists loopback devices; a normal project lists them only
            // when the stored option is set.
            bool bShowLoopBackDevices = m_bIsLoopBackProject || AppInfo.ValueStore.LoadBool(Constants.Registry_Recording_ShowLoopBackInRecording, false);

            // Three lists in the fixed order MMSystem, DirectShow, WASAPI. The device properties
            // read them by position 0, 1 and 2, and Load and doSelectDevice index them by the
            // numeric MediaAPI value.
            aMediaApiDeviceLists.Add(new ObservableCollection<AudioRecordingDevice>());
            aMediaApiDeviceLists.Add(new ObservableCollection<AudioRecordingDevice>());
            aMediaApiDeviceLists.Add(new ObservableCollection<AudioRecordingDevice>());

            m_nLoopBackDeviceCount = 0;


            AudioInDevice device = null;
            // Each device skipped below is disposed at once; each kept device is passed to a new
            // AudioRecordingDevice.
            for (int i = 0; i < Peru.Media.System.AudioInDevices.Count; i++)
            {
                device = Peru.Media.System.AudioInDevices[i];
                if (device == null)
                    continue;
                // Filters by mode. A normal project with loopback hidden keeps only non-loopback
                // inputs, and a loopback project keeps only loopback devices.
                if(device.IsLoopBack)
                {
                    if(!bShowLoopBackDevices)
                    {
                        device.Dispose();
                        continue;
                    }
                    else
                    {
                        // Counted before the API check below, so a loopback device with an unknown
                        // API is counted even though it is not listed.
                        m_nLoopBackDeviceCount++;
                    }
                }
                else
                {
                    // this is loop back project but its no loop back device, ignore.
                    if(m_bIsLoopBackProject)
                    {
                        device.Dispose();
                        continue;
                    }
                }


                AudioRecordingDevice d = new AudioRecordingDevice(device);

                if(device.MediaAPI == Peru.Types.MediaAPI.MMSystem)
                {
                    
                    logDevice(device, "MMSystem");
                    aMediaApiDeviceLists[0].Add(d);
                }
                else if(device.MediaAPI == Peru.Types.MediaAPI.DirectShow)
                {
                    logDevice(device, "DirectShow");
                    aMediaApiDeviceLists[1].Add(d);
                }
                else if(device.MediaAPI == Peru.Types.MediaAPI.WASAPI)
                {
                    logDevice(device, "WASAPI");
                    aMediaApiDeviceLists[2].Add(d);
                }
                else
                {
                    // An unknown API leaves the device out of every list, and its wrapper is
                    // disposed.
                    device = null;

                    d.Dispose();
                    d = null;
                }
            }

            // A loopback project preselects the default loopback device at once; a normal project
            // leaves selection to Load.
            if(m_bIsLoopBackProject)
            {
                doSelectDevice(Peru.Media.System.AudioInDevices.DefaultLoopBackDevice);
            }
        }

        /// <summary>
        /// Tries to select the given device. The device will be disposed afterwards if requested.
        /// </summary>
        /// <param name="device">Device to select.</param>
        private bool doSelectDevice(Peru.Media.AudioInDevice device, bool bDisposeDevice = true)
        {
            bool bResult = false;

            if (device != null)
            {
                // Looks up by name in the list whose index is the numeric MediaAPI value, so this
                // relies on that value matching the 0/1/2 order above. The match is a wrapper
                // taken from the lists, not the passed device, which is why the passed device can
                // be disposed afterwards.
                var aDevice = aMediaApiDeviceLists[(int)device.MediaAPI].FirstOrDefault(d => d.Name == device.Name);
                if (aDevice != null)
                {
                    AudioInDevice = aDevice;
                    bResult = true;
                }

                if(bDisposeDevice)
                    device.Dispose();
            }

            return bResult;
        }

        private void logDevice(AudioInDevice device, string apiLayer)
        {
            // Logs the device name with its API layer, as in [WASAPI] name.
            log.Info("[" + apiLayer + "] " + device.Name);
        }

        #endregion

        #region public properties
        public override string ID 
        { 
            get 
            {
                if (m_bIsLoopBackProject)
                    return "record_loopback";
                else
                    return "record"; 
            } 
        }
        #endregion

        #region public methods

        public override void CleanUp()
        {
            base.CleanUp();

            if (m_selectedFolder != null)
                m_selectedFolder.Dispose();
            m_selectedFolder = null;

            // Clears the selection through the field rather than the setter, so no recording is
            // stopped and no change is raised. It then disposes every wrapper and empties the
            // lists, but keeps the three collections.
            selectedDevice = null;
            foreach(var aDevices in aMediaApiDeviceLists)
            {
                foreach (var device in aDevices)
                    device.Dispose();
                aDevices.Clear();
            }
        }

        private void showNoDevicesFoundMessage()
        {
            // Tells the user that no device was found, then moves the wizard one page back.
            MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, 
                Lang._("MusicStudio.Messages.Information.Caption", "Information"), 
                Lang._("MusicStudio.Projects.RecordProject.Message.NoDevicesFound.Text", "No recording devices found."),
                false);

            // no need to show message again from wizard
            var page = AppInfo.Wizard.CurrentPage as WizardPage;
            if (page != null)
                page.GoBackToMainPageWithoutWarning = true;

            AppInfo.Wizard.PreviousPage();
        }

        public override bool CanLeavePage(bool nextPage, Common.IWizardPage page)
        {
            if (!base.CanLeavePage(nextPage, page)) return false;

            // Forward navigation from the device page, or from the codec page in loopback mode, is
            // refused when no device was found and none is selected. Moving back is never blocked
            // here.
            if(page is Pages.SelectAudioInputDevicePage ||
                (m_bIsLoopBackProject && (page is Pages.CodecPage))
                )
            {
                if(nextPage)
                {
                    // ask for at least one device
                    if(aMediaApiDeviceLists.Sum(l=>l.Count) < 1 && selectedDevice == null)
                    {
                        showNoDevicesFoundMessage();
                        return false;
                    }
                }
            }
            return true;
        }

        public override void OnEnteredPage(bool nextPage, Common.IWizardPage page)
        {
            base.OnEnteredPage(nextPage, page);

            if (nextPage)
            {
                // Runs the same check as CanLeavePage, on arriving at the page.
                if (page is Pages.SelectAudioInputDevicePage ||
                    (m_bIsLoopBackProject && (page is Pages.CodecPage))
                    )
                {
                    // ask for at least one device
                    if (aMediaApiDeviceLists.Sum(l => l.Count) < 1 && selectedDevice == null)
                    {
                        // Posted to the dispatcher so that the message, and the PreviousPage call
                        // inside it, run after the current page change has finished rather than
                        // during it.
                        Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            showNoDevicesFoundMessage();
                        }));
                        
                        return;
                    }
                }
            }
            
        }

        /// <summary>
        /// The job ends on the record page and no progress page stores the settings, so leaving
        /// that page stores them: file name, folder and device.
        /// </summary>
        public override void OnLeavePage(bool nextPage, Common.IWizardPage page)
        {
            base.OnLeavePage(nextPage, page);

            if (page is Pages.RecordPage)
                Store(Constants.Registry_Output_Settings.Replace("%PROJECTID%", ID));
        }

        public override IWorker CreateWorker()
        {
            // Returns null: this project type supplies no worker.
            return null;
        }


        #endregion

        #region IAudioInDevice

        public ICodec Codec{get; set;}

        public ObservableCollection<AudioRecordingDevice> MMSystemDevices 
        { 
            get
            {
                return aMediaApiDeviceLists[0];
            }
        }

        public ObservableCollection<AudioRecordingDevice> DirectShowDevices
        {
            get
            {
                return aMediaApiDeviceLists[1];
            }
        }

        public ObservableCollection<AudioRecordingDevice> WASAPIDevices
        {
            get
            {
                return aMediaApiDeviceLists[2];
            }
        }

        /// <summary>
        /// A capacity of 3 only reserves room; the constructor adds the three lists that the
        /// properties above read by index.
        /// </summary>
        private List<ObservableCollection<AudioRecordingDevice>> aMediaApiDeviceLists = new List<ObservableCollection<AudioRecordingDevice>>(3);

        public AudioRecordingDevice AudioInDevice 
        { 
            get
            {
                return selectedDevice;
            }
            set
            {
                // change device while recording?
                if(selectedDevice != null && selectedDevice.IsRecording)
                {
                    selectedDevice.DontAddFile = true;
                    selectedDevice.StopRecording(true);
                }

                selectedDevice = value;

                // Raised on every set, including when the device is the same one or null.
                OnPropertyChanged("AudioInDevice");
            }
        }
        private AudioRecordingDevice selectedDevice;

        #endregion

        #region ISelectedFilename

        public string Filename { get; set; }

        #endregion

        #region ISelectedOutputFolder 

        private bool m_bIsLoopBackProject;

        /// <summary>
        /// Number of loopback devices the constructor kept; it is exposed as LoopBackDeviceCount.
        /// </summary>
        private int m_nLoopBackDeviceCount;

        private Peru.Uri m_selectedFolder;
        public Peru.Uri SelectedFolder
        {
            get
            {
                return m_selectedFolder;
            }
        }
        public bool SetSelectedFolder(string newFolderPathOrUri)
        {
            if (m_selectedFolder != null) m_selectedFolder.Dispose();

            m_selectedFolder = Utils.PeruUriFromString(newFolderPathOrUri);

            return true;
        }

        #endregion

        #region ITracklistDescription

        public override object TracklistDescription
        {
            get
            {
                return Lang._("MusicStudio.classes.RecordProject.TracklistDescription", "Please record some tracks.");
            }
        }

        #endregion

        #region ISetting

        public override void Load(string baseID)
        {
            string sFilename = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Filename), "");
            // Falls back to a localized default name when nothing is stored; the name then has
            // invalid filename characters replaced with an underscore.
            if (sFilename.Length <= 0)
                sFilename = Lang._("MusicStudio.Classes.RecordProject.DefaultFilename", "My New Record");
            this.Filename = Peru.System.FixInvalidCharsInFilename(sFilename, "_");
            
            var sFolder = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            SetSelectedFolder(sFolder);

            // The device and its API are read from fixed keys, not from baseID, so both recording
            // modes share the last chosen device.
            var mediaApi = (Peru.Types.MediaAPI)AppInfo.ValueStore.LoadInt(Constants.Registry_Recording_Selected_MediaApi, -1);
            var sDevice = AppInfo.ValueStore.LoadString(Constants.Registry_Recording_Selected_Device, "");
            if (sDevice.Length > 0)
            {
                // Undefined means no API was stored. All three lists are then searched in order
                // and the first name match wins, so a name present under both MMSystem and WASAPI
                // selects the MMSystem entry.
                if (mediaApi == Peru.Types.MediaAPI.Undefined)
                {
                    // no mode selected, search all lists
                    bool bDeviceSelected = false;
                    foreach (var list in aMediaApiDeviceLists)
                    {
                        foreach (var device in list)
                        {
                            if (device.Name == sDevice)
                            {
                                log.Info("AudioInDevice: custom preselection to \"" + sDevice + "\"");
                                AudioInDevice = device;
                                bDeviceSelected = true;
                                break;
                            }
                        }
                        if (bDeviceSelected)
                            break;
                    }
                }
                else
                {
                    // Otherwise only the list whose index equals the stored API value is searched.
                    foreach (var device in aMediaApiDeviceLists[(int)mediaApi])
                    {
                        if (device.Name == sDevice)
                        {
                            log.Info("AudioInDevice: custom preselection to \"" + sDevice + "\"");
                            AudioInDevice = device;
                            break;
                        }
                    }
                }
            }
            // No stored device, or no match such as an unplugged device, falls back to the default
            // for the mode. doSelectDevice disposes that default device object after looking it
            // up.
            if (AudioInDevice == null)
            {
                log.Info("AudioInDevice == null");
                if(m_bIsLoopBackProject)
                    doSelectDevice(Peru.Media.System.AudioInDevices.DefaultLoopBackDevice);
                else
                    doSelectDevice(Peru.Media.System.AudioInDevices.SystemDefault);
            }
        }

        public override void Store(string baseID)
        {
            AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Filename), Filename);
            if (SelectedFolder != null && !SelectedFolder.IsEmpty)
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), SelectedFolder.ToString());
            else
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");

            // The device name and API are written only when a device is selected, so a session
            // without one keeps the previous choice for next time.
            if (AudioInDevice != null && AudioInDevice.Device != null)
            {
                AppInfo.ValueStore.StoreString(Constants.Registry_Recording_Selected_Device, AudioInDevice.Device.Name);
                AppInfo.ValueStore.StoreInt(Constants.Registry_Recording_Selected_MediaApi, (int)AudioInDevice.Device.MediaAPI);
            }
        }
        
        #endregion

        /// <summary>
        /// Output page or result page, depending on current settings ("create subfolder folders?") shows the result output folder.
        /// </summary>
        public bool DisplayOuputFolderOnResultPage
        {
            get
            {
                // Returns true whatever the project settings hold.
                return true;
            }
        }

        public bool IsLoopBackProject { get { return m_bIsLoopBackProject; } }
        public int LoopBackDeviceCount { get { return m_nLoopBackDeviceCount; } }

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

    }
}
