/*
 * Presents a native list as albums: GetAlbum wraps the list item at an index in a new Album, and
 * the private enumerator walks indexes from 0 up to Count, building a fresh Album every time
 * Current is read.
 */
using System;
using System.Collections.Generic;

namespace Portal
{
    /// <summary>
    ///  The interop album list class
    /// </summary>
    public class AlbumList : List
    {
        public AlbumList(IntPtr _instance) : base(_instance)
        {

        }

        public new System.Collections.IEnumerator GetEnumerator()
        {
            return new AlbumEnumerator(this);
        }

        public Album GetAlbum(int i)
        {
            ListItem item = GetItemAt(i);
            if (item == null)
                return null;

            // The Album is built from the raw handle, then OwnsInstance on the temporary item is
            // cleared so only the album is marked as owning it.
            Album album = new Album(item.Instance);
            item.OwnsInstance = false;

            return album;
        }

        private class AlbumEnumerator : System.Collections.Generic.IEnumerator<Album>
        {
            AlbumList list;
            int position = -1;

            public AlbumEnumerator(AlbumList list)
            {
                this.list = list;
            }

            public Album Current
            {
                get { return list.GetAlbum(position);  }
            }

            public void Dispose() { }

            public Boolean MoveNext()
            {
                position++;
                // Count is queried from native code on each step; with Count 2, positions 0 and 1
                // return true and position 2 returns false.
                return position < list.Count;
            }

            public void Reset() { position = -1; }

            object System.Collections.IEnumerator.Current
            {
                get { return list.GetAlbum(position);  }
            }
        }
    }
}
