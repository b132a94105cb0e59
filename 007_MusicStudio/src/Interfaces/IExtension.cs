/*
 * A playlist format, with the program the system opens its files with.
 */
using System.Windows.Media.Imaging;

namespace MusicStudio.Interfaces
{
    public interface IExtension
    {
        string Name { get; }
        string ID { get; }
        string FileExtension { get; }
        string ApplicationName { get; }
        string DisplayName { get; }
        BitmapSource ApplicationIcon { get; }
        bool IsRelativePath { get; }
    }
}
