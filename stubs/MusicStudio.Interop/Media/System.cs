// Stand-in for the maker's Peru.Media library: System.AudioInDevices, the audio input devices of this machine.
using Peru.Types;

namespace Peru.Media
{
    public static class System
    {
        public static AudioInDeviceList AudioInDevices { get; } = new AudioInDeviceList();
    }

    /// <summary>
    /// Four generated-signal devices: one input for each API and a WASAPI loopback. Every access makes a new device
    /// object that the caller disposes.
    /// </summary>
    public class AudioInDeviceList
    {
        public int Count
        {
            get { return 4; }
        }

        public AudioInDevice this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return new AudioInDevice("Generated input", MediaAPI.MMSystem, false, 440);
                    case 1:
                        return new AudioInDevice("Generated input", MediaAPI.DirectShow, false, 440);
                    case 2:
                        return new AudioInDevice("Generated input", MediaAPI.WASAPI, false, 440);
                    case 3:
                        return new AudioInDevice("Generated loopback", MediaAPI.WASAPI, true, 1000);
                    default:
                        return null;
                }
            }
        }

        public AudioInDevice DefaultLoopBackDevice
        {
            get { return this[3]; }
        }

        public AudioInDevice SystemDefault
        {
            get { return this[2]; }
        }
    }
}
