/*
 * One cover picture of a track. It keeps the image bytes, so they can be written to a file's tags
 * again, and decodes them into a full image and a thumbnail when first asked for. A picture read
 * from tags in a format other than JPEG or PNG is stored again as PNG (WasCorrected).
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using Ash_Lang2.Interop;
using MusicStudio.Interop.Classes;

namespace MusicStudio.Classes
{
    public class TrackCoverArtWork
    {
        private readonly byte[] m_imageData;
        private BitmapSource m_coverImage;
        private BitmapSource m_coverImageThumbnail;

        /// <summary>
        /// A copy of another cover; null gives a cover without an image.
        /// </summary>
        public TrackCoverArtWork(TrackCoverArtWork other)
        {
            if (other != null)
            {
                m_imageData = other.m_imageData;
                WasCorrected = other.WasCorrected;
            }
        }

        /// <summary>
        /// The picture in an image file; not IsOk when it is missing or no image.
        /// </summary>
        public TrackCoverArtWork(Peru.Uri imageFile)
        {
            m_imageData = CoverArtWork.loadImageData(imageFile);
        }

        /// <summary>
        /// A picture read from a file's tags.
        /// </summary>
        public TrackCoverArtWork(CoverArtWork picture)
        {
            m_imageData = picture.ImageData;
            if (picture.MimeType != "image/jpeg" && picture.MimeType != "image/png" && CoverImage != null)
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(CoverImage));
                using (MemoryStream stream = new MemoryStream())
                {
                    encoder.Save(stream);
                    m_imageData = stream.ToArray();
                }
                WasCorrected = true;
            }
        }

        /// <summary>
        /// Whether the picture read from the tags had to be stored in another format.
        /// </summary>
        public bool WasCorrected { get; }

        /// <summary>
        /// The picture to write into a file's tags as the given type.
        /// </summary>
        public CoverArtWork ToCoverArtWork(CoverArtWork.Types type)
        {
            return new CoverArtWork(type, m_imageData);
        }

        public bool IsOk
        {
            get { return CoverImage != null; }
        }

        public BitmapSource CoverImage
        {
            get
            {
                if (m_coverImage == null)
                    m_coverImage = decode(0);
                return m_coverImage;
            }
        }

        /// <summary>
        /// At most Constants.MAX_TAG_LOADED_COVER_SIZE pixels wide.
        /// </summary>
        public BitmapSource CoverImageThumbnail
        {
            get
            {
                if (m_coverImageThumbnail == null)
                    m_coverImageThumbnail = decode(Constants.MAX_TAG_LOADED_COVER_SIZE);
                return m_coverImageThumbnail;
            }
        }

        public static string GetCoverTypeDisplayName(CoverArtWork.Types type)
        {
            return Lang._("MusicStudio.CoverType." + type, type.ToString());
        }

        /// <summary>
        /// null when there are no bytes or they are no image; a width of 0 keeps the image's size.
        /// </summary>
        private BitmapSource decode(int width)
        {
            if (m_imageData == null)
                return null;
            try
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(m_imageData);
                image.DecodePixelWidth = width;
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
