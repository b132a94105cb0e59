// Stand-in for the maker's Peru library: FileSystem, a second owner of a native object handle.
using System;

namespace Peru
{
    public class FileSystem : BaseObject
    {
        public FileSystem(IntPtr instance) : base(instance)
        {
            Native.PERU_AddRef(instance);
        }
    }
}
