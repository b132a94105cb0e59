/*
 * Backs the input-device page: the user picks a driver interface (MMSystem, WASAPI or DirectShow)
 * and then a device from that interface's list. The chosen interface is kept here, while the
 * device list and the selection live on the project when it implements IAudioInDevice. Switching
 * the interface clears the project's selected device and re-announces the list, so a device from
 * one interface never stays selected under another. SetProject takes over the interface from the
 * project's current device, if it has one. In the designer, sample devices and flags stand in.
 */
using System.Collections.ObjectModel;
using Peru.Interop.FileSystem;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;

namespace MusicStudio.Classes
{
    public class SelectAudioInputDevicePageContext : BaseBindingItem
    {
        #region Fields
        /// <summary>
        /// Holds the driver interface whose devices are listed. At run time it starts as Invalid,
        /// so Devices stays empty until an interface is chosen or taken from the project's device.
        /// </summary>
        private Peru.Types.MediaAPI m_selectedApi;
        private IProject m_project = null;
        /// <summary>
        /// The same object as m_project when the project also implements IAudioInDevice, otherwise
        /// null. All device lists and the device selection go through this reference.
        /// </summary>
        private IAudioInDevice m_audioProject = null;
        #endregion Fields
        #region Lifecycle
        public SelectAudioInputDevicePageContext()
            : base()
        {
            m_selectedApi = Peru.Types.MediaAPI.Invalid;
            if (BaseBindingItem.IsInDesignMode)
                m_selectedApi = Peru.Types.MediaAPI.DirectShow;
        }
        #endregion Lifecycle
        #region Public Methods
        /// <summary>
        /// The interface is taken over only from the project's current device. When no device is
        /// selected, m_selectedApi keeps its previous value and Devices is not re-announced. The
        /// three radio-button notifications come last so that they reflect the interface after that
        /// possible update.
        /// </summary>
        public void SetProject(IProject project)
        {
            if (project == m_project)
                return;
            m_project = project;
            m_audioProject = project as IAudioInDevice;
            OnPropertyChanged("SelectedOutputFolder");
            OnPropertyChanged("ProjectHasMusicTracks");
            OnPropertyChanged("Folders");
            OnPropertyChanged("SelectedDevice");
            OnPropertyChanged("IsDeviceSelected");
            if (SelectedDevice != null)
            {
                m_selectedApi = SelectedDevice.MediaAPI;
                OnPropertyChanged("MediaApi");
                OnPropertyChanged("Devices");
            }

            OnPropertyChanged("IsMMSystemApiSelected");
            OnPropertyChanged("IsWasapiApiSelected");
            OnPropertyChanged("IsDirectShowApiSelected");
        }//SetProject
        #endregion Public Methods
        #region Properties
        public Peru.Types.MediaAPI MediaApi
        {
            get
            {
                return m_selectedApi;
            }
            // A change first clears the project's device, since each device belongs to one
            // interface's list. That setter does nothing when there is no audio project. The radio
            // flags and the device list are then refreshed.
            set
            {
                if (m_selectedApi == value)
                    return;

                m_selectedApi = value;

                //remove current selected device
                SelectedDevice = null;

                OnPropertyChanged("MediaApi");
                OnPropertyChanged("IsMMSystemApiSelected");
                OnPropertyChanged("IsWasapiApiSelected");
                OnPropertyChanged("IsDirectShowApiSelected");
                OnPropertyChanged("Devices");
            }
        }//MediaApi

        public bool IsMMSystemApiSelected
        {
            get { return m_selectedApi == Peru.Types.MediaAPI.MMSystem; }
            // Radio-button binding: setting true switches the interface, and setting false is
            // ignored, so unchecking a button can never leave no interface selected. The other two
            // flags follow the same rule.
            set
            {
                if (value)
                    MediaApi = Peru.Types.MediaAPI.MMSystem;
            }
        }//IsMMSystemApiSelected

        public bool HasMMSystemDevices
        {
            get
            {
                if (BaseBindingItem.IsInDesignMode)
                    return true;

                // True only when an audio project exists and has at least one device for this
                // interface. In the designer it is always true, as it is for WASAPI.
                return (m_audioProject != null) && (m_audioProject.MMSystemDevices.Count > 0);
            }
        }//HasMMSystemDevices

        public bool IsWasapiApiSelected
        {
            get { return m_selectedApi == Peru.Types.MediaAPI.Wasapi; }
            set
            {
                if (value)
                    MediaApi = Peru.Types.MediaAPI.Wasapi;
            }
        }//IsWasapiApiSelected

        public bool HasWasapiDevices
        {
            get
            {
                if (BaseBindingItem.IsInDesignMode)
                    return true;

                return (m_audioProject != null) && (m_audioProject.WASAPIDevices.Count > 0);
            }
        }//HasWasapiDevices

        public bool IsDirectShowApiSelected
        {
            get { return m_selectedApi == Peru.Types.MediaAPI.DirectShow; }
            set
            {
                if (value)
                    MediaApi = Peru.Types.MediaAPI.DirectShow;
            }
        }//IsDirectShowApiSelected

        public bool HasDirectShowDevices
        {
            get
            {
                // Unlike the two other Has...Devices properties, this one reports false in the
                // designer.
                if (BaseBindingItem.IsInDesignMode)
                    return false;

                return (m_audioProject != null) && (m_audioProject.DirectShowDevices.Count > 0);
            }
        }//HasDirectShowDevices

        /// <summary>
        /// Returns the project's own collection for the chosen interface, so the list is shared
        /// with the project rather than copied. Invalid or any other value, or a missing audio
        /// project, yields a new empty collection on each read.
        /// </summary>
        public ObservableCollection<AudioRecordingDevice> Devices
        {
            get
            {
                {
                    if (BaseBindingItem.IsInDesignMode)
                    {
                        return new ObservableCollection<AudioRecordingDevice>()
                        {
                            new AudioRecordingDevice("Audio Device 1", Peru.Types.MediaAPI.MMSystem, Peru.Types.AudioDeviceState.Unplugged),
                            new AudioRecordingDevice("Audio Device 2", Peru.Types.MediaAPI.MMSystem, Peru.Types.AudioDeviceState.Active),

                            new AudioRecordingDevice("Audio Device with very very long name", Peru.Types.MediaAPI.Wasapi, Peru.Types.AudioDeviceState.Disabled) {IsSelected = true },
                            new AudioRecordingDevice("Audio Device 4", Peru.Types.MediaAPI.DirectShow, Peru.Types.AudioDeviceState.NotPresent),
                        };
                    }

                    if (m_audioProject == null)
                        return new ObservableCollection<AudioRecordingDevice>();
                    if (m_selectedApi == Peru.Types.MediaAPI.MMSystem)
                        return m_audioProject.MMSystemDevices;
                    if (m_selectedApi == Peru.Types.MediaAPI.Wasapi)
                        return m_audioProject.WASAPIDevices;
                    if (m_selectedApi == Peru.Types.MediaAPI.DirectShow)
                        return m_audioProject.DirectShowDevices;

                    return new ObservableCollection<AudioRecordingDevice>();
                }
            }
        }//Devices

        public AudioRecordingDevice SelectedDevice
        {
            get
            {
                if (BaseBindingItem.IsInDesignMode)
                    return new AudioRecordingDevice("Selected Recording Device", Peru.Types.MediaAPI.DirectShow, Peru.Types.AudioDeviceState.Active);
                if (m_audioProject == null)
                    return null;
                return m_audioProject.AudioInDevice;
            }
            set
            {
                if (m_audioProject == null)
                    return;
                if (m_audioProject.AudioInDevice == value)
                    return;
                // Notifies IsDeviceSelected as well, because that flag is derived from the same
                // project field. Setting null, as MediaApi does, turns it false.
                m_audioProject.AudioInDevice = value;
                OnPropertyChanged("SelectedDevice");
                OnPropertyChanged("IsDeviceSelected");
            }
        }//SelectedDevice

        public bool IsDeviceSelected
        {
            get 
            {
                // Reads the project field directly rather than SelectedDevice. It is therefore
                // false in the designer, even though SelectedDevice returns a sample device there.
                return (m_audioProject != null) && (m_audioProject.AudioInDevice != null);
            }
        }//IsDeviceSelected

        public string DefaultTestButtonText
        {
            get
            {
                // Localized button label, looked up by its key with the given default text.
                return Ash_Lang2.Interop.Lang._("MusicStudio.AudioRecordingDevice.TestButtonText.Start", "Start Test");
            }
        }//DefaultTestButtonText
        #endregion Properties
    }//SelectAudioInputDevicePageContext
}
