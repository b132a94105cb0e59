/*
 * A job that names its files by a pattern of track tokens (see FilenameGenerator), optionally in
 * subfolders named by a second pattern.
 */
namespace MusicStudio.Interfaces
{
    public interface IOutputFormat : ISelectedOutputFolder
    {
        /// <summary>
        /// Subfolder and file-name pattern joined into one relative path pattern.
        /// </summary>
        string OutputFormat { get; }
        string OutputFileFormat { get; set; }
        string CustomSubfolder { get; set; }
        bool HasOnlyOneCustomSubFolder { get; set; }
        bool CreateSubfolder { get; set; }
        void updateHasOnlyOneCustomSubFolder();
    }
}
