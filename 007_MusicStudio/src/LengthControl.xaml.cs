/*
 * Shows the project's total playing time in a label, starting from zero and refreshing only while
 * the control is visible. The constructor captures the project once as a change notifier.
 * OnVisibilityChanged subscribes to it on becoming visible and unsubscribes otherwise. The handler
 * passes CompleteDuration to updateDuration, which formats the value and queues the label change
 * on the dispatcher.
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
	/// Interaction logic for LengthControl.xaml
	/// </summary>
	public partial class LengthControl : Controls.VisibilityDependentUserControl
	{
		#region Member

		/// <summary>
		/// One converter instance is reused for every update and formats the duration with the
		/// pattern given in updateDuration.
		/// </summary>
		SecondsToTimeConverter converter = new SecondsToTimeConverter();
		private System.ComponentModel.PropertyChangedEventHandler m_propertyChangedCallback;
		private System.ComponentModel.INotifyPropertyChanged m_notifyProject;

		#endregion Member

		public LengthControl()
		{
			this.InitializeComponent();
			
			// Insert code required on object creation below this point.
			m_notifyProject = AppInfo.Project as System.ComponentModel.INotifyPropertyChanged; // must be in VisibilityChanged too!
			updateDuration(0);
		}

		~LengthControl()
		{
			if(m_notifyProject != null && m_propertyChangedCallback != null)
				m_notifyProject.PropertyChanged -= m_propertyChangedCallback;
			m_propertyChangedCallback = null;
			m_notifyProject = null;
			converter = null;
		}

		/// <summary>
		/// The handler is always removed before any new one is added, so repeated visible
		/// notifications never leave two handlers on the project. Without change notifications,
		/// nothing is attached and the label stays at zero.
		/// </summary>
		protected override void OnVisibilityChanged(bool oldValue, bool newValue)
		{
			base.OnVisibilityChanged(oldValue, newValue);
			if(m_notifyProject == null)
				return;
			
			if(m_propertyChangedCallback != null)
				m_notifyProject.PropertyChanged -= m_propertyChangedCallback;
			m_propertyChangedCallback = null;
			if(newValue == true) // visible?
			{
				m_propertyChangedCallback = new System.ComponentModel.PropertyChangedEventHandler(SizeControl_PropertyChanged);
				m_notifyProject.PropertyChanged += m_propertyChangedCallback;
			}
		}

		private void updateDuration(double duration)
		{
			string text = "Duration: %DURATION%";
			if(AppInfo.IsDesignMode == false)
				text = Lang._("MusicStudio.Controls.SizeControl.CompleteDuration", "Duration: %DURATION%");
			// convert to string
			Dispatcher.BeginInvoke((Action<string>)( (string _text) => {
				// This runs later on the control's dispatcher thread because BeginInvoke queues
				// it, so the label changes only after updateDuration has returned. The text is
				// passed as the argument and the duration is captured by the lambda.
				labelDuration.Content = _text.Replace("%DURATION%", (string)converter.Convert(duration, typeof(string), @"[d\.][h\:]mm\:ss", null));
			}), text);
			return;
		}

		private void SizeControl_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Other property names are ignored, and the new value is read from the sender as
			// IMusicTracks.
			if(e.PropertyName == "CompleteDuration")
				updateDuration((sender as IMusicTracks).CompleteDuration);
		}
	}
}
