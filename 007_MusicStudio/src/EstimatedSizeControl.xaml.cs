/*
 * Shows the project's estimated output size in a label, starting from zero and refreshing only
 * while the control is visible. The constructor captures the project once as a change notifier.
 * OnVisibilityChanged attaches a handler on becoming visible and removes it otherwise, and the
 * handler reformats the label through updateSize.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MusicStudio.Classes;
using MusicStudio.Classes.Converters;
using MusicStudio.Interfaces;
using Ash_Lang2.Interop;

namespace MusicStudio
{
	/// <summary>
	/// Interaction logic for EstimatedSizeControl.xaml
	/// </summary>
	public partial class EstimatedSizeControl : Controls.VisibilityDependentUserControl
	{
		#region Member

		/// <summary>
		/// Holds the exact delegate that was attached, so that the same instance can be removed
		/// later; null means no handler is attached.
		/// </summary>
		private System.ComponentModel.PropertyChangedEventHandler m_propertyChangedCallback;
		private System.ComponentModel.INotifyPropertyChanged m_notifyProject;

		#endregion Member

		public EstimatedSizeControl()
		{
			this.InitializeComponent();
			
			// Insert code required on object creation below this point.
			m_notifyProject = AppInfo.Project as System.ComponentModel.INotifyPropertyChanged; // must be in VisibilityChanged too!
			updateSize(0);
		}

		~EstimatedSizeControl()
		{
			if (m_notifyProject != null && m_propertyChangedCallback != null)
				m_notifyProject.PropertyChanged -= m_propertyChangedCallback;
			m_propertyChangedCallback = null;
			m_notifyProject = null;
		}

		/// <summary>
		/// The handler is always removed first, so repeated visible notifications never stack two
		/// handlers and a hidden control gets no updates. If the project does not raise change
		/// notifications, nothing is attached and the label keeps its zero value.
		/// </summary>
		protected override void OnVisibilityChanged(bool oldValue, bool newValue)
		{
			base.OnVisibilityChanged(oldValue, newValue);
			if (m_notifyProject == null)
				return;

			if (m_propertyChangedCallback != null)
				m_notifyProject.PropertyChanged -= m_propertyChangedCallback;
			m_propertyChangedCallback = null;
			if (newValue == true) // visible?
			{
				m_propertyChangedCallback = new System.ComponentModel.PropertyChangedEventHandler(EstimatedSizeControl_PropertyChanged);
				m_notifyProject.PropertyChanged += m_propertyChangedCallback;
			}
		}

		private void EstimatedSizeControl_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "EstimatedFileSize")
				updateSize((sender as IMusicTracks).EstimatedSize);
		}

		private void updateSize(long size)
		{
			// The fixed text is used in design mode, and the Lang._ result is used otherwise; in
			// both cases %SIZE% is then replaced with the formatted byte count.
			string text = "Estimated size: %SIZE%";
			if (AppInfo.IsDesignMode == false)
				text = Lang._("MusicStudio.Controls.SizeControl.EstimatedSize", "Estimated size: %SIZE%");
			string buffer = BytesToSizeStringConverter.bytesToString(size);
			labelSize.Content = text.Replace("%SIZE%", buffer);
		}
	}
}
