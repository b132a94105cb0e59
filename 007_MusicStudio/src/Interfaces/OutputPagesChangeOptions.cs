/*
 * Bit flags for what output pages may change; ChangeFolders | ChangeFilenames gives 3.
 */
using System;

namespace MusicStudio.Interfaces
{
    [Flags]
    public enum OutputPagesChangeOptions
    {
        KeepAll = 0,
        ChangeFolders = 1,
        ChangeFilenames = 2
    }
}
