// Stand-in for the maker's Peru library: the media enums of Peru.Types.
namespace Peru.Types
{
    public enum MediaAPI
    {
        Undefined = -1,
        Invalid = -1,
        MMSystem = 0,
        DirectShow = 1,
        WASAPI = 2,
        Wasapi = 2
    }

    public enum AudioDeviceState
    {
        Active,
        Disabled,
        NotPresent,
        Unplugged,
        RECORDING,
        PAUSED
    }
}
