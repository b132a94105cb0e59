/*
 * Collects a single cover image from clipboard changes or drag-and-drop, turns it into a scaled
 * JPEG in a temp file, and shows it with its size. Dropped or copied text and file paths go to
 * tryProcessUrl on a worker task. That method tries, in turn, parsing a search-engine link, a
 * plain download and loading a local file. Clipboard or dropped bitmaps are instead converted on
 * the calling thread. Every successful path ends in storeBitmapToTempFile, which posts the new
 * path to CoverUriString on the dispatcher; that setter loads the preview and deletes the previous
 * temp file, while IsLoading and the size properties drive the status text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Ash_Lang2.Interop;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes;
using Peru;
using Uri = System.Uri;

namespace MusicStudio.Dialogs
{
	/// <summary>
	/// Interaction logic for DragDropCoverSearchDropDialog.xaml
	/// </summary>
	public partial class DragDropCoverSearchDropDialog : NotifyPropertyChangedDialog
	{
		#region Constructor and destructor
		/// <summary>
		/// Takes the pixel limit that is later handed to ensureMaxBitmapSize for every stored
		/// cover.
		/// </summary>
		public DragDropCoverSearchDropDialog(Window owner, int nMaxImageSize) : base(Constants.HelpTopic_DragDropCoverSearchDialog)
		{
			InitializeComponent();
			Owner = owner;
			ShowAbortButton = false;
			// All XAML bindings (image, size text, stay-on-top) resolve against the dialog itself.
			DataContext = this;
			this.CoverUriString = null;
			this.m_nMaxImageSize = nMaxImageSize;
			// Clears the field's initial true, so the status text starts as "No image" rather than
			// as loading.
			IsLoading = false;

			using (ValueStore valStoreSub = AppInfo.openSubValueStore(Constants.Registry_CoverSearcher_SubStore, ValueStore.Access.ReadWrite))
			{
				// A missing value defaults to 1, so the window stays on top unless a 0 was saved;
				// any positive stored number counts as on.
				this.DoStayOnTop = valStoreSub.LoadInt(Constants.Registry_CoverSearcher_StayOnTop, 1) > 0;
			}
		}

		~DragDropCoverSearchDropDialog()
		{
			this.m_currentCoverImage = null;
			this.m_currentCoverImageSize = System.Drawing.Size.Empty;
			this.m_sCoverUriString = null;
			this.m_bIsLoading = false;
		}
		#endregion Constructor and destructor

		#region Private event handlers
		private void CoverDropDlg_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Monitoring starts when the window becomes visible and stops when it is hidden, so
			// clipboard changes are only picked up while the dialog is shown.
			if ((bool)e.NewValue)
			{
				if (null != m_ClipboardDelegate)
					return; // Seems we are already listening to clipboard notifications!?

				// The stored delegate marks the subscription as active and is the same instance
				// detached later, keeping Start and Stop paired one to one.
				m_ClipboardDelegate = new ClipboardMonitor.OnClipboardChangeEventHandler(ClipboardMonitor_OnClipboardChange);
				ClipboardMonitor.Start();
				ClipboardMonitor.OnClipboardChange += m_ClipboardDelegate;

			}
			else
			{
				if (null == m_ClipboardDelegate)
					return; // Seems we were not listening to clipboard notifications!?

				ClipboardMonitor.OnClipboardChange -= m_ClipboardDelegate;
				m_ClipboardDelegate = null;

				ClipboardMonitor.Stop();
			}
		}

		private void ClipboardMonitor_OnClipboardChange(ClipboardFormat format, object data)
		{
			// Image content is read and stored synchronously in the handler; text and file paths
			// go to a worker task because they may need a download.
			if (ClipboardFormat.Image == format)
			{
				IsLoading = true;
				try
				{
					BitmapSource sourceImage = Clipboard.GetImage();
					storeBitmapToTempFile(sourceImage);
				}
				catch (Exception exc)
				{
					log.Warning("DragDropCoverSearchDropDialog - Clipboard image exception:\n" + exc.ToString());
				}
				IsLoading = false;
			}
			else if (ClipboardFormat.Text == format || ClipboardFormat.UnicodeText == format)
			{
				string sText = data as string;
				// Falls back to reading the clipboard directly when the notification carried no
				// string.
				if (string.IsNullOrEmpty(sText))
					sText = Clipboard.GetText(TextDataFormat.Text); // Text as Unicode

				if (!string.IsNullOrEmpty(sText))
				{
					// The task's result is ignored; failures are only logged inside tryProcessUrl.
					Task.Run(() => tryProcessUrl(sText)).ConfigureAwait(false);
				}
			}
			else if (ClipboardFormat.FileDrop == format)
			{
				// Only the first copied file is used.
				string[] aFiles = data as string[];
				if (null != aFiles)
					Task.Run(() => tryProcessUrl(aFiles[0])).ConfigureAwait(false);
			}
			else
			{
				log.Warning("DragDropCoverSearchDropDialog: Unsupported format in clipboard: " + System.Enum.GetNames(typeof(ClipboardFormat))?.ToString() + " (data type: " + data.GetType().ToString() + ")");
			}
		}

		/// <summary>Called when something is dropped onto the drop zone</summary>
		/// <param name="e"></param>
		protected override void OnDrop(DragEventArgs e)
		{
			// Formats are checked in this order, so a drag that carries both text and a file list
			// is processed as text.
			if (e.Data.GetDataPresent(DataFormats.UnicodeText, true))
			{
				e.Handled = true;
				string sText = e.Data.GetData(DataFormats.UnicodeText, true) as string;
				if (!string.IsNullOrEmpty(sText))
				{
					Task.Run(() => tryProcessUrl(sText)).ConfigureAwait(false);
				}
			}
			else if (e.Data.GetDataPresent(DataFormats.Text))
			{
				e.Handled = true;
				string sText = e.Data.GetData(DataFormats.Text) as string;
				if (!string.IsNullOrEmpty(sText))
				{
					Task.Run(() => tryProcessUrl(sText)).ConfigureAwait(false);
				}
			}
			else if (e.Data.GetDataPresent(DataFormats.Bitmap, true))
			{
				e.Handled = true;
				IsLoading = true;
				object oBmp = e.Data.GetData(DataFormats.Bitmap, true);
				try
				{
					// A BitmapSource is stored as it is; a System.Drawing bitmap is converted to one.
					BitmapSource sourceImage = oBmp as BitmapSource;
					System.Drawing.Bitmap bmp = oBmp as System.Drawing.Bitmap;
					if (null != bmp)
					using (MemoryStream mem = new MemoryStream())
					{
						// The System.Drawing bitmap is re-encoded as JPEG in memory so it can be
						// decoded into a WPF BitmapSource; the stream is rewound before decoding.
						bmp.Save(mem, ImageFormat.Jpeg);
						mem.Seek(0, SeekOrigin.Begin);
						if (mem.Length > 0)
							sourceImage = MusicStudio.Classes.ImageHelper.streamToBitmap(mem, 0);
					}
					if (null != sourceImage)
						storeBitmapToTempFile(sourceImage);
				}
				catch (Exception exc)
				{
					log.Warning("DragDropCoverSearchDropDialog - OnDrop bitmap exception:\n" + exc.ToString());
				}
				IsLoading = false;
			}
			else if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Handled = true;
				string[] aFileList = e.Data.GetData(DataFormats.FileDrop) as string[];
				if (null != aFileList && aFileList.Length > 0)
					Task.Run(() => tryProcessUrl(aFileList[0])).ConfigureAwait(false);
			}
			else
			{
				// Builds a comma-separated list of the offered formats, e.g. "A, B", only for the
				// log entry.
				string sFormats = "";
				foreach (string format in e.Data.GetFormats())
				{
					if (e.Data.GetDataPresent(format))
					{
						if (sFormats.Length > 0)
							sFormats += ", ";
						sFormats += format;
					}
				}

				log.Warning("DragDropCoverSearchDropDialog: Unsupported OnDrop formats: " + sFormats);
			}

			IsLoading = false;
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			// The drop border's bounds are transformed into window coordinates so the mouse
			// position can be tested against them.
			System.Windows.Point pt = e.GetPosition(this);
			if (DropBorder.TransformToVisual(this).TransformBounds(new Rect(DropBorder.RenderSize)).Contains(pt))
			{
				e.Handled = true;
				// Inside the border only the four formats that OnDrop handles are allowed; for
				// those, Effects is left unchanged.
				if (!e.Data.GetDataPresent(DataFormats.Bitmap, true)
					&& !e.Data.GetDataPresent(DataFormats.UnicodeText, true)
					&& !e.Data.GetDataPresent(DataFormats.Text)
					&& !e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					e.Effects = DragDropEffects.None;
				}
			}
			else
			{
				// Anywhere outside the border the drop is refused.
				e.Handled = true;
				e.Effects = DragDropEffects.None;
			}
		}
		private bool tryProcessUrl(string sUrl)
		{
			try
			{
				bool bIsSearchEngineUrl = false;
				// Candidates are tried in order: a search-engine link with an embedded image
				// address, a direct HTTP download, then a local drive or UNC path. A search-engine
				// link that cannot be parsed is downloaded itself next.
				if (sUrl.IndexOf("www.google.", StringComparison.OrdinalIgnoreCase) >= 0
					|| sUrl.IndexOf("www.bing.", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					IsLoading = true;
					bIsSearchEngineUrl = true;
					// Try image search
					if (loadImageFromSearchEngine(sUrl))
						return true;
				}

				// Any string containing "http" anywhere takes this branch; bIsSearchEngineUrl
				// keeps the search-engine parse from running a second time after a failed
				// download.
				if (sUrl.IndexOf("http", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					IsLoading = true;
					if (loadImageFromInternet(new Uri(sUrl)))
						return true;

					// Try image search
					if (!bIsSearchEngineUrl && loadImageFromSearchEngine(sUrl))
						return true;
				}

				// Matches a drive path such as C:\covers\a.jpg, where ":\" starts at index 1, or a
				// UNC path that begins with two backslashes.
				if (sUrl.IndexOf(":\\", StringComparison.OrdinalIgnoreCase) == 1
						|| sUrl.IndexOf(@"\\", StringComparison.OrdinalIgnoreCase) == 0)
				{
					IsLoading = true;
					return loadImageFromFile(new Uri(sUrl));
				}
			}
			catch (Exception ex)
			{
				log.Warning("DragDropCoverSearchDropDialog - Error while loading from text: " + ex.ToString());
			}
			finally
			{
				// Clears the loading flag on every exit, including the early returns after a
				// successful load.
				IsLoading = false;
			}

			return false;
		}

		private bool loadImageFromFile(Uri uri)
		{
			// Only absolute file URIs are accepted; new Uri on a drive or UNC path produces one.
			if (null == uri || !uri.IsAbsoluteUri || !uri.IsFile)
				return false;

			try
			{
				BitmapImage bmp = new BitmapImage(uri);
				storeBitmapToTempFile(bmp);
				return true;
			}
			catch (Exception ex)
			{
				log.Warning("DragDropCoverSearchDropDialog - Error while loading Image from file: " + uri.ToString() + "\nSystem error: " + ex.ToString());
			}
			return false;
		}

		private bool loadImageFromInternet(Uri uri)
		{
			try
			{
				ServicePointManager.Expect100Continue = true;
				// These ServicePointManager settings are process-wide and stay in effect for later
				// connections.
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
				using (MemoryStream mem = new MemoryStream())
				{
					using (WebClient client = new WebClient())
					{
						using (Stream stream = client.OpenRead(uri))
						{
							stream.CopyTo(mem, 102400); // copy using a 100kB buffer
							stream.Flush();
						}
					}

					mem.Seek(0, SeekOrigin.Begin); // Rewind
					// An empty response counts as failure.
					if (mem.Length <= 0)
						return false;

					BitmapSource sourceImage = MusicStudio.Classes.ImageHelper.streamToBitmap(mem, 0);
					if (null == sourceImage)
						return false;

					if (!storeBitmapToTempFile(sourceImage))
						return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				log.Warning("DragDropCoverSearchDropDialog - Error while loading Image from internet: " + uri.ToString() + "\nSystem error: " + ex.ToString());
			}
			return false;
		}

		private bool loadImageFromSearchEngine(string sUrl)
		{
			try
			{
				// Parse image url from search engine request
				string sLowerUrl = sUrl.ToLower();
				// Finds the first "url=", which also matches inside a longer name such as imgurl=,
				// and takes everything up to the next "&". For example, "q?imgurl=a%2Fb+c&n=1"
				// gives "a%2Fb+c", then "a%2Fb c" after the plus replacement and "a/b c" after
				// unescaping.
				int iStartPos = sLowerUrl.IndexOf("url=", 0);
				// A match at position 0, or no "&" after the value, makes the method return false.
				if (iStartPos > 0)
				{
					iStartPos += "url=".Length;
					int iEndPos = sLowerUrl.IndexOf("&", iStartPos);
					if (iEndPos > 0)
					{
						// The substring is cut from the original string so the address keeps its
						// letter case; lowercasing keeps the length, so the positions line up.
						string sImageUrl = sUrl.Substring(iStartPos, iEndPos - iStartPos);
						sImageUrl = sImageUrl.Replace('+', ' ');
						sImageUrl = Uri.UnescapeDataString(sImageUrl);
						log.Info("DragDropCoverSearchDropDialog - Extracted image url \"" + sImageUrl + "\" from search engine url: " + sUrl);
						if (Uri.IsWellFormedUriString(sImageUrl, UriKind.Absolute)
							&& Uri.TryCreate(sImageUrl, UriKind.Absolute, out Uri newImageUri))
						{
							// Only http and https addresses are downloaded; other schemes fall
							// through to false.
							if (newImageUri.Scheme == Uri.UriSchemeHttp
								|| newImageUri.Scheme == Uri.UriSchemeHttps)
							{
								log.Info("DragDropCoverSearchDropDialog - download from image url \"" + sImageUrl);
								return loadImageFromInternet(newImageUri);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				log.Warning("DragDropCoverSearchDropDialog - Error while loading Image from search engine: " + sUrl + "\nSystem error: " + ex.ToString());
			}
			return false;
		}

		private bool storeBitmapToTempFile(BitmapSource image)
		{
			if (null == image)
				return false;

			// When ensureMaxBitmapSize returns null, the original image is stored unscaled.
			BitmapSource imgResized = MusicStudio.Classes.ImageHelper.ensureMaxBitmapSize(image, m_nMaxImageSize, false);
			if (null == imgResized)
			{
				imgResized = image;
				log.Info("DragDropCoverSearchDropDialog - Cannot resize image to max. " + m_nMaxImageSize.ToString() + " pixels. Using original size: " + imgResized.PixelWidth.ToString() + "x" + imgResized.PixelHeight.ToString());
			}
			image = null;

			// Each stored image gets a new temp file ending in .jpg; the previous one is removed
			// by the CoverUriString setter.
			string sTempFile = Pathes.UriToNativePath(Peru.System.CreateTempFile("coversearch", ".jpg"));
			using (var fileStream = new System.IO.FileStream(sTempFile, System.IO.FileMode.OpenOrCreate))
			{
				// Always encoded as JPEG, whatever the source format.
				JpegBitmapEncoder encoder = new JpegBitmapEncoder();
				encoder.Frames.Add(BitmapFrame.Create(imgResized));
				encoder.Save(fileStream);
			}

			imgResized = null;

			// BeginInvoke returns at once, so true is returned before the preview has been
			// updated.
			this.Dispatcher.BeginInvoke(new Action<string>((_url) => // need to do this in GUI Thread. But only after some time so the GUI can update its visible components
				{
					this.CoverUriString = _url;
				}), sTempFile);

			return true;
		}

		#endregion Private event handlers

		#region Public properties for binding
		/// <summary>URL to image to use as cover</summary>
		public string CoverUriString
		{
			get { return m_sCoverUriString; }
			set
			{
				// Assigning the same path again does nothing, so the current file is never deleted
				// by its own reassignment.
				if (m_sCoverUriString == value)
					return;

				string sOld = m_sCoverUriString;
				m_sCoverUriString = value;
				firePropertyChanged("CoverUriString");

				if (!string.IsNullOrEmpty(m_sCoverUriString))
				{
					// The preview is only replaced when the file exists; a null or missing path
					// leaves the previous image shown.
					if (System.IO.File.Exists(m_sCoverUriString))
						CurrentCoverImage = new BitmapImage(new Uri(m_sCoverUriString));
				}

				if (!string.IsNullOrEmpty(sOld))
				{
					// The old file is deleted on a separate thread so the wait in
					// deleteOldTempCoverFile does not block the UI thread.
					Thread thread = new Thread(new ParameterizedThreadStart(deleteOldTempCoverFile));
					thread.Start(sOld);
				}
			}
		}
		/// <summary>
		/// Receives the previous path as an object from ParameterizedThreadStart.
		/// </summary>
		private void deleteOldTempCoverFile(object uriObj)
		{
			// Delay deletion for a moment until any views have released the file
			// so we wait a moment and force GC first
			Task.Delay(500).Wait();
			GC.Collect();
			GC.WaitForPendingFinalizers();
			try
			{
				// Deletion errors, such as a file still held open, are swallowed and the file
				// stays on disk.
				File.Delete((string)uriObj);
			}
			catch (Exception) {}
		}

		/// <summary>Currently set cover image</summary>
		public ImageSource CurrentCoverImage
		{
			get
			{
				// With no cover set, the placeholder image from the application resources is
				// shown.
				if (null == m_currentCoverImage)
					return (ImageSource)Application.Current.Resources["MusicStudio.Style.DragDropCoverSearchDropDialog.DropImage"];
				return m_currentCoverImage;
			}
			set
			{
				if (value == m_currentCoverImage)
					return;
				m_currentCoverImage = value;
				firePropertyChanged("CurrentCoverImage");
				// The size in pixels (ImageHelper.getPixelSize); a null image resets the size to
				// Empty, which the status text shows as no image.
				CurrentCoverImageSize = (null == m_currentCoverImage) ? System.Drawing.Size.Empty : ImageHelper.getPixelSize(m_currentCoverImage);
			}
		}
		/// <summary>Currently set cover image size</summary>
		public System.Drawing.Size CurrentCoverImageSize
		{

			get { return m_currentCoverImageSize; }
			set
			{
				if (m_currentCoverImageSize == value)
					return;
				m_currentCoverImageSize = value;
				firePropertyChanged("CurrentCoverImageSize");
				// The size text depends on this value, so its change is announced as well.
				firePropertyChanged("CurrentCoverImageSizeText");
			}
		}
		public string CurrentCoverImageSizeText
		{
			get
			{
				// Loading takes priority: while IsLoading is true the text reads loading, even if
				// an older image is shown. Otherwise an empty size gives the no-image text, and
				// any other size fills both placeholders, e.g. 300 and 300 give "Size: 300 x 300".
				if (m_bIsLoading)
					return Lang._("MusicStudio.Dialogs.CoverSearchDialog.Label.LoadingImage", "Loading image...");
				else if (m_currentCoverImageSize.IsEmpty)
					return Lang._("MusicStudio.Dialogs.CoverSearchDialog.Label.NoImage", "No image");
				return Lang._("MusicStudio.Dialogs.CoverSearchDialog.Label.Size", "Size: %WIDTH% x %HEIGHT%").Replace("%WIDTH%", string.Format("{0:F0}", m_currentCoverImageSize.Width)).Replace("%HEIGHT%", string.Format("{0:F0}", m_currentCoverImageSize.Height));
			}
		}

		/// <summary>Stay on top checkbox state</summary>
		public bool DoStayOnTop
		{
			get { return m_bStyOnTop; }
			set
			{
				if (m_bStyOnTop == value)
					return;
				m_bStyOnTop = value;
				// Topmost is bound to this property in XAML, so the window follows the change
				// immediately.
				firePropertyChanged("DoStayOnTop");
			}
		}
		/// <summary>Shows already loading a new cover image, so other actions like drag & drop should be disabled</summary>
		public bool IsLoading
		{
			get { return m_bIsLoading; }
			set
			{
				if (m_bIsLoading == value)
					return;
				m_bIsLoading = value;
				firePropertyChanged("IsLoading");
				// The status text reads m_bIsLoading, so it is refreshed on every change.
				firePropertyChanged("CurrentCoverImageSizeText");
			}
		}
		#endregion Public properties for binding

		#region Toolbar actions
		/// <summary>Called when dialog content is shown first time</summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CoverDropDlg_ContentRendered(object sender, EventArgs e)
		{
			// Places the dialog at the top-left of the virtual bounds of the monitor that
			// findScreenForCoordinates returns for the owner's top-left corner; without an owner
			// the default position is kept.
			if (null != this.Owner)
			{
				Peru.SystemInformation.MonitorInformation monitor = findScreenForCoordinates(
					(int)this.Owner.Left,
					(int)this.Owner.Top,
					true);
				this.Left = monitor.VirtualBounds.X;
				this.Top = monitor.VirtualBounds.Y;
			}
		}

		/// <summary>
		/// Wired to both Checked and Unchecked in XAML. Because the checkbox binding is one-way,
		/// this handler writes the new state back and saves it as 1 or 0 for the next dialog.
		/// </summary>
		private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			CheckBox checkbox = sender as CheckBox;
			if (null != checkbox)
			{
				this.DoStayOnTop = checkbox.IsChecked.Value;
				using (ValueStore valStoreSub = AppInfo.openSubValueStore(Constants.Registry_CoverSearcher_SubStore, ValueStore.Access.ReadWrite))
				{
					valStoreSub.StoreInt(Constants.Registry_CoverSearcher_StayOnTop, DoStayOnTop ? 1 : 0);
				}
			}
		}

		/// <summary>Logger for current class</summary>
		private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

		#endregion Toolbar actions

		#region Private members
		/// <summary>
		/// Pixel limit passed to ensureMaxBitmapSize for every stored image.
		/// </summary>
		private int m_nMaxImageSize;
		/// <summary>
		/// Path of the current temp cover file; a replaced file is deleted by the setter.
		/// </summary>
		private string m_sCoverUriString;
		private ImageSource m_currentCoverImage;
		/// <summary>
		/// Non-null exactly while subscribed to ClipboardMonitor.
		/// </summary>
		private ClipboardMonitor.OnClipboardChangeEventHandler m_ClipboardDelegate;
		/// <summary>
		/// Starts true, but the constructor sets it to false.
		/// </summary>
		private bool m_bIsLoading = true;
		private System.Drawing.Size m_currentCoverImageSize = System.Drawing.Size.Empty;
		private bool m_bStyOnTop = true;
		#endregion Private members
	}
}
