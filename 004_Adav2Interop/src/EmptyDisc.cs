/*
 * Disc type DiscFactory picks for a disc reported empty; it adds no members.
 */
using System;

using Peru;

namespace Adav2.Interop
{
    public class EmptyDisc: Disc
    {
        public EmptyDisc(IntPtr adavDisc, Peru.Uri uri)
            : base(adavDisc, uri)
        {
        }
    }
}
