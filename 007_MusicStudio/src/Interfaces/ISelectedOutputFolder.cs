/*
 * A job that writes into a folder the user chooses.
 */
namespace MusicStudio.Interfaces
{
    public interface ISelectedOutputFolder
    {
        Peru.Uri SelectedFolder { get; }

        /// <summary>
        /// Takes a native path or a URI; false when it is not taken.
        /// </summary>
        bool SetSelectedFolder(string pathOrUri);

        /// <summary>
        /// Whether the result page names the folder the files went to.
        /// </summary>
        bool DisplayOuputFolderOnResultPage { get; }
    }
}
