/*
 * A job that decides which parts of the output settings the user may change.
 */
namespace MusicStudio.Interfaces
{
    public interface IOutputPageSelection
    {
        OutputPagesChangeOptions OutputPageSelection { get; set; }

        /// <summary>
        /// Whether the user may choose to keep folders and names as they are.
        /// </summary>
        bool AllowKeepAllOutputSettings { get; }
    }
}
