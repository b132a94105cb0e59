// Stand-in for the maker's Common library: Util, helpers for Peru URIs.
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Common
{
    public static class Util
    {
        /// <summary>
        /// The file name (with its extension) of the URI, as shown to the user; "" for none.
        /// </summary>
        public static string GetFilenameFromUriWithoutQuotes(Peru.Uri uri)
        {
            return uri == null ? "" : uri.Filename;
        }

        /// <summary>
        /// The icon of the file named by a "winresicon" URI whose path is "file,index", at the given size; null when
        /// it cannot be read. Only the file's first icon can be had, whatever the index.
        /// </summary>
        public static BitmapSource LoadIcon(Peru.Uri iconUri, System.Drawing.Size size)
        {
            try
            {
                string path = iconUri.Path;
                int comma = path.LastIndexOf(',');
                using (System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(comma < 0 ? path : path.Substring(0, comma)))
                {
                    BitmapSource image = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty,
                        BitmapSizeOptions.FromWidthAndHeight(size.Width, size.Height));
                    image.Freeze();
                    return image;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
