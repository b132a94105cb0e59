/*
 * Contract for a project that exposes its native handle and accepts a destination disc.
 */
using System;

namespace Adav2.Interop.Interfaces
{
    public interface IProject
    {
        void SetDestDisc(Disc disc);

        IntPtr ADAVProjectObject
        {
            get;
        }
    }
}
