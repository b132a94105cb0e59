/*
 * Internal exception carrying a message; the Facebook wrappers throw it when a native call returns
 * a zero pointer.
 */
using System;

namespace Portal.Classes
{
    class PortalException : Exception
    {
        public PortalException(string sMessage)
            : base(sMessage)
        {
        }
    }
}
