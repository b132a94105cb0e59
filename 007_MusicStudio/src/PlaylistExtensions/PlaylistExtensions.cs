/*
 * Describes each supported playlist format together with the program Windows has linked to its
 * extension. Every format class passes its extension to the BaseExtensions constructor, which
 * looks up the type through Peru.FileTypesManager. It then fills ApplicationName, DisplayName and
 * a 64 by 64 icon, or leaves the names empty and the icon null when no usable program is linked.
 * The derived constructors set Name, ID, FileExtension and IsRelativePath only after that base
 * step, so each class states its extension twice and both copies must match.
 */
using MusicStudio.Interfaces;
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace MusicStudio.PlaylistExtensions
{
    #region BaseExtensions
    public class BaseExtensions : IExtension
    {

        public BaseExtensions(string fileExtention)
        {
            // A null result means the extension is unknown. All three linked-program properties
            // are then blanked, and the constructor returns before the dispose step.
            Peru.FileType fileType = Peru.FileTypesManager.GetFileTypeFromExtension(fileExtention);

            if (fileType == null)
            {
                ApplicationName = string.Empty;
                DisplayName = string.Empty;
                ApplicationIcon = null;
                return;
            }

            Peru.Uri url = fileType.AssociatedApplicationUri;

            if (url !=null)
            {
                // An association that points at openwith.exe or shell32.dll counts as no linked
                // program, so the format is shown without one. ToLower makes the name test ignore
                // case.
                if (url.Filename.ToLower() == "openwith.exe" || url.Filename.ToLower() == "shell32.dll")
                {
                    url = null;
                }
            }

            // do we have a valid application, we can use
            if (url != null && !url.IsEmpty)
            {
                ApplicationName = fileType.AssociatedApplicationName;
                DisplayName = fileType.DisplayName;

                // The "path,index" form with index 0 asks for the first icon stored in the linked
                // program's file.
                Peru.Uri urlIcon = new Peru.Uri("winresicon", url.Path + ",0", null, null, null, null, null);

                ApplicationIcon = Common.Util.LoadIcon(urlIcon, new System.Drawing.Size(64, 64));
            }
            else 
            {
                ApplicationName = string.Empty;
                DisplayName = string.Empty;
                ApplicationIcon = null;
            }

            if (fileType != null)
            {
                // Releases the file type once its values are copied into the properties; nothing
                // read from it is used afterwards.
                fileType.Dispose();
            }
            fileType = null;
        }

        public string Name { get; set; }
        public string ID { get; set; }
        public string FileExtension { get; set; }
        public string ApplicationName { get; set; }
        public string DisplayName { get; set; }
        public BitmapSource ApplicationIcon { get; set; }
        public bool IsRelativePath { get; set; }
    }
    #endregion

    #region CueExtension
    public class CueExtension : BaseExtensions  
    {
        public CueExtension()
            : base(".cue")
        {
            IsRelativePath = false;
            Name = "CUE sheet";
            ID = "cue";
            FileExtension = ".cue";
        }
    }
    #endregion

    #region M3U8Extension
    public class M3U8Extension : BaseExtensions
    {
        public M3U8Extension()
            : base(".m3u8")
        {
            IsRelativePath = false;
            Name = "M3U (International UTF-8)";
            ID = "m3u8";
            FileExtension = ".m3u8";
        }
    }
    #endregion

    #region M3UExtension
    public class M3UExtension : BaseExtensions
    {
        public M3UExtension()
            : base(".m3u")
        {
            IsRelativePath = false;
            Name = "M3U";
            ID = "m3u";
            FileExtension = ".m3u";
        }
    }
    #endregion

    #region PLSExtension
    public class PLSExtension : BaseExtensions
    {
        public PLSExtension()
            : base(".pls")
        {
            IsRelativePath = false;
            Name = "PLS";
            ID = "pls";
            FileExtension = ".pls";
        }
    }
    #endregion

    #region WPLExtension
    public class WPLExtension : BaseExtensions
    {
        public WPLExtension()
            : base(".wpl")
        {
            IsRelativePath = false;
            Name = "WPL";
            ID = "wpl";
            FileExtension = ".wpl";
        }
    }
    #endregion

    #region XSPFExtension
    public class XSPFExtension : BaseExtensions
    {
        public XSPFExtension()
            : base(".xspf")
        {
            IsRelativePath = false;
            Name = "XSPF";
            ID = "xspf";
            FileExtension = ".xspf";
        }
    }
    #endregion
}
