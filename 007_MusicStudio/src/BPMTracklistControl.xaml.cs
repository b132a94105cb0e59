/*
 * Shows the project's list speed in beats per minute, a warning button and a loading indicator,
 * and keeps them current while the control is visible. The constructor captures the project once
 * as INotifyPropertyChanged. OnVisibilityChanged subscribes to its PropertyChanged only while
 * visible. BPMTracklistControl_PropertyChanged routes the three watched property names to the
 * update methods. Those methods queue their UI changes on the control's dispatcher, so they work
 * whichever thread raised the change. Becoming visible shows the project's current state.
 */
using MusicStudio.Classes.Converters;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MusicStudio
{
    public partial class BPMTracklistControl : Controls.VisibilityDependentUserControl
    {
        /// <summary>
        /// Created and cleared here but not otherwise read in this class.
        /// </summary>
        SecondsToTimeConverter converter;
        PropertyChangedEventHandler m_propertyChangedCallback;
        INotifyPropertyChanged m_notifyProject;

        public BPMTracklistControl()
        {
            InitializeComponent();
            this.converter = new SecondsToTimeConverter();
            // The button names what it shows: the tracks the list tempo cannot reach.
            this.BpmWarningButton.Content = Ash_Lang2.Interop.Lang._("MusicStudio.Controls.BpmTracklistControl.Warning", "Tempo warning");
            // If the project does not implement INotifyPropertyChanged, this is null and the
            // control never subscribes, so the label stays at its initial value.
            this.m_notifyProject = AppInfo.Project as INotifyPropertyChanged;
            // The initial label reads "0.0" and the warning button starts hidden.
            this.updateListSpeed(0);
            this.updateWarningVisibility(false);
            // Nothing is loading before files are added.
            this.updateLoadingVisibility(false);
        }

        ~BPMTracklistControl()
        {
            // Detaches the handler if one is still registered, so the project no longer calls back
            // into this control.
            if(this.m_notifyProject != null && this.m_propertyChangedCallback != null)
            {
                this.m_notifyProject.PropertyChanged -= this.m_propertyChangedCallback;
            }
            this.m_propertyChangedCallback = null;
            this.m_notifyProject = null;
            this.converter = null;
        }

        protected override void OnVisibilityChanged(bool oldValue, bool newValue)
        {
            base.OnVisibilityChanged(oldValue, newValue);
            if(this.m_notifyProject == null)
            {
                return;
            }

            //remove current props change handler
            if(this.m_propertyChangedCallback != null)
            {
                this.m_notifyProject.PropertyChanged -= this.m_propertyChangedCallback;
            }
            this.m_propertyChangedCallback = null;

            if(newValue != false)
            {
                //register new props handler
                this.m_propertyChangedCallback = new System.ComponentModel.PropertyChangedEventHandler(BPMTracklistControl_PropertyChanged);
                this.m_notifyProject.PropertyChanged += this.m_propertyChangedCallback;

                // Changes made while hidden were not handled, so the current state is shown now.
                Interfaces.IBpmTrackList list = this.m_notifyProject as Interfaces.IBpmTrackList;
                if(list != null)
                {
                    this.updateListSpeed(list.ListSpeedBpm);
                    this.updateWarningVisibility(list.DoDisplayTrackListBpmWarning);
                    this.updateLoadingVisibility(list.IsLoadingBeatValues);
                }
            }
        }

        private void updateListSpeed(double bpms)
        {
            string text = "List Speed: %SPEED% bpm";

            // In design mode the built-in English text is used instead of the language lookup.
            if((AppInfo.IsDesignMode == false))
            {
                text = Ash_Lang2.Interop.Lang._("MusicStudio.Controls.BpmTracklistControl.ListSpeed", "List Speed: %SPEED% bpm");
            }

            this.Dispatcher.BeginInvoke(new Action<string, double>((_text, _bpms) =>
            {
                // Any negative value is shown as "---" instead of a number.
                if(_bpms < 0)
                {
                    this.labelBpm.Content = _text.Replace("%SPEED%", "---");
                }
                else
                {
                    // The format keeps one to two decimals: 120 gives "120.0" and 98.456 gives
                    // "98.46".
                    this.labelBpm.Content = _text.Replace("%SPEED%", string.Format("{0:0.0#}", _bpms));
                }
            }), text, bpms);
        }

        private void updateWarningVisibility(bool bVisible)
        {
            this.Dispatcher.BeginInvoke(new System.Action<bool>((_visible) =>
            {
                if(_visible == true)
                {
                    this.BpmWarningButton.Visibility = System.Windows.Visibility.Visible;
                    this.BpmWarningButton.IsEnabled = true;
                }
                else
                {
                    // The button is disabled as well as hidden. Hidden keeps its grid column
                    // width, so the loading indicator does not shift position.
                    this.BpmWarningButton.IsEnabled = false;
                    this.BpmWarningButton.Visibility = System.Windows.Visibility.Hidden;
                }
            }), bVisible);
        }

        private void updateLoadingVisibility(bool bVisible)
        {
            this.Dispatcher.BeginInvoke(new System.Action<bool>((_visible) =>
            {
                this.LoadingBpmIndicator.Visibility = (_visible == true)
            ? System.Windows.Visibility.Visible
            : System.Windows.Visibility.Hidden;
            }), bVisible);
        }

        private void BPMTracklistControl_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "ListSpeedBpm")
            {
                // The sender is the project that raised the event, read through IBpmTrackList.
                this.updateListSpeed((sender as Interfaces.IBpmTrackList).ListSpeedBpm);
            }
            else if(e.PropertyName == "DoDisplayTrackListBpmWarning")
            {
                this.updateWarningVisibility((sender as Interfaces.IBpmTrackList).DoDisplayTrackListBpmWarning);
            }
            else if(e.PropertyName == "IsLoadingBeatValues")
            {
                this.updateLoadingVisibility((sender as Interfaces.IBpmTrackList).IsLoadingBeatValues);
            }
        }

        private void BpmWarningButton_Click(object sender, RoutedEventArgs e)
        {
            // The project is fetched fresh on each click. If it is not an IBpmTrackList, the click
            // does nothing.
            Interfaces.IBpmTrackList list = AppInfo.GetProjectAs<Interfaces.IBpmTrackList>();
            if(list != null)
            {
                list.ShowTrackListBpmWarning();
            }
        }
    }
}
