/*
 * Decodes cover pictures from streams and byte arrays and scales them down to a largest side. The
 * images it returns are frozen, so any thread may hand them to the user interface.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace MusicStudio.Classes
{
    public static class ImageHelper
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// The picture in the stream, its longer side at most nMaxSize pixels (0: as it is); null
        /// when the stream holds no picture.
        /// </summary>
        public static BitmapSource streamToBitmap(Stream stream, int nMaxSize)
        {
            try
            {
                BitmapSource image = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                if (nMaxSize > 0)
                    image = ensureMaxBitmapSize(image, nMaxSize, false);
                if (image != null && !image.IsFrozen)
                    image.Freeze();
                return image;
            }
            catch (Exception exc)
            {
                log.Info("ImageHelper.streamToBitmap: no picture: " + exc.Message);
                return null;
            }
        }

        public static BitmapSource byteArrayToBitmap(byte[] data, int nMaxSize)
        {
            if (data == null)
                return null;
            using (MemoryStream stream = new MemoryStream(data))
            {
                return streamToBitmap(stream, nMaxSize);
            }
        }

        /// <summary>
        /// A bitmap's size in pixels, whatever its dpi; any other image's Width and Height truncated
        /// to int, e.g. 299.9 becomes 299.
        /// </summary>
        public static System.Drawing.Size getPixelSize(ImageSource image)
        {
            BitmapSource bitmap = image as BitmapSource;
            return (bitmap != null) ? new System.Drawing.Size(bitmap.PixelWidth, bitmap.PixelHeight) : new System.Drawing.Size((int)image.Width, (int)image.Height);
        }

        /// <summary>
        /// The image scaled so that its longer side is nMaxPixels; a smaller image stays as it is
        /// unless bEnlarge. null when the image cannot be scaled.
        /// </summary>
        public static BitmapSource ensureMaxBitmapSize(BitmapSource image, int nMaxPixels, bool bEnlarge)
        {
            if (image == null || nMaxPixels <= 0)
                return null;
            double scale = (double)nMaxPixels / Math.Max(image.PixelWidth, image.PixelHeight);
            if (scale >= 1 && !bEnlarge)
                return image;
            try
            {
                TransformedBitmap scaled = new TransformedBitmap(image, new ScaleTransform(scale, scale));
                scaled.Freeze();
                return scaled;
            }
            catch (Exception exc)
            {
                log.Info("ImageHelper.ensureMaxBitmapSize: cannot scale: " + exc.Message);
                return null;
            }
        }
    }
}
