/*
 * How a track list estimates the size of its output: not at all, from the chosen codec, or from
 * the source files.
 */
namespace MusicStudio.Interfaces
{
    public enum EstimateType
    {
        NONE,
        CODEC,
        FILE
    }
}
