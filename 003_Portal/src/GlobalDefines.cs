using System;

namespace Portal
{
    /// <summary>
    /// Summary description for Defines.
    /// </summary>
    internal class GlobalDefines
    {
        public const String DllName = "portal.dll";
    }
}
