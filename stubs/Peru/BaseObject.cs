// Stand-in for the maker's Peru library: BaseObject, a managed owner of one native core object reference.
using System;
using System.Threading;

namespace Peru
{
    public class BaseObject : IDisposable
    {
        protected IntPtr instance;
        private int disposed;

        public BaseObject(IntPtr instance)
        {
            this.instance = instance;
            OwnsInstance = true;
        }

        ~BaseObject()
        {
            DisposeInstance();
        }

        public IntPtr Instance
        {
            get { return instance; }
        }

        public bool OwnsInstance { get; set; }

        public virtual void Dispose()
        {
            DisposeInstance();
            GC.SuppressFinalize(this);
        }

        protected void DisposeInstance()
        {
            if (Interlocked.Exchange(ref disposed, 1) != 0)
                return;
            IntPtr handle = instance;
            instance = IntPtr.Zero;
            if (OwnsInstance && handle != IntPtr.Zero)
                Native.PERU_Release(handle);
        }

        protected bool IsDisposed
        {
            get { return disposed != 0; }
        }

        public static bool IsNullOrNull(BaseObject o)
        {
            if (o == null || o.IsDisposed)
                return true;
            Uri uri = o as Uri;
            if (uri != null)
                return uri.IsEmpty;
            return o.instance == IntPtr.Zero;
        }
    }
}
