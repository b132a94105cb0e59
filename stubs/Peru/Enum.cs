// Stand-in for the maker's Peru library: Enum, a native core enumerator with one shared cursor.
using System;

namespace Peru
{
    public class Enum : BaseObject
    {
        public Enum(IntPtr instance) : base(instance)
        {
        }

        public bool HasMore()
        {
            return Native.PERU_Enum_HasMore(instance) == 1;
        }
    }
}
