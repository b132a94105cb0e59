/*
 * A job that records from an input device: the devices of this machine in one list per media
 * API, and the one chosen on the device page.
 */
using System.Collections.ObjectModel;
using MusicStudio.Classes;

namespace MusicStudio.Interfaces
{
    public interface IAudioInDevice
    {
        ObservableCollection<AudioRecordingDevice> MMSystemDevices { get; }
        ObservableCollection<AudioRecordingDevice> DirectShowDevices { get; }
        ObservableCollection<AudioRecordingDevice> WASAPIDevices { get; }

        AudioRecordingDevice AudioInDevice { get; set; }
    }
}
