/*
 * A job with further settings in a dialog of its own.
 */
namespace MusicStudio.Interfaces
{
    public interface IExtendedProjectSettings
    {
        bool HasExtendedSettings { get; }
        void ShowExtendedSettingsDialog();
    }
}
