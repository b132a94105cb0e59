/*
 * Untyped wrapper for one native list entry, adding nothing to BaseObject.
 */
using System;

namespace Portal
{
    public class ListItem : Peru.BaseObject
    {
        public ListItem(IntPtr _instance) : base (_instance) {}
    }
}
