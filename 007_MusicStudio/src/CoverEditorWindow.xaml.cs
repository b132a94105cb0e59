/*
 * Hosts a native cover editor: the constructor puts a CoverEditorHwndHost into the window's grid,
 * Idle passes idle time to it, and Dispose tears it down.
 */
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using MusicStudio.Classes;
using MusicStudio.Controls;

namespace MusicStudio
{
	/// <summary>
	/// Interaction logic for CoverEditorWindow.xaml
	/// </summary>
	public partial class CoverEditorWindow : Window
	{
		#region Member

		public CoverEditorHwndHost ContentHost;

		#endregion Member

		public CoverEditorWindow()
		{
			this.InitializeComponent();
			
			// Insert code required on object creation below this point.
			this.ContentHost = new CoverEditorHwndHost();
			this.grid.Children.Add(this.ContentHost);
		}

		~CoverEditorWindow()
		{
		}

		/// <summary>
		/// The host is taken out of the grid before it is disposed, and ContentHost is null
		/// afterwards, so Idle must not be called after Dispose.
		/// </summary>
		public void Dispose()
		{
			this.grid.Children.Clear();
			this.ContentHost.Dispose();
			this.ContentHost = null;
		}

		internal void Idle()
		{
			this.ContentHost.Idle();
		}
	}
}
