/*
 * Base for WPF-bound objects: raises PropertyChanged with one cached event-args object per
 * property name, and sets Dirty on creation and after each delivered notification.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace MusicStudio.Classes
{
    /// <summary>
    /// Provides a base class for objects that are bound to WPF objects and need to implement the INotifyPropertyChanged interface.
    /// </summary>
    public class BaseBindingItem : System.ComponentModel.INotifyPropertyChanged
    {
        public BaseBindingItem()
        {
            Dirty = true;
        }

        /// <summary>
        /// Evaluated once per process from a fresh DependencyObject; subclasses return sample
        /// values when it is true.
        /// </summary>
        public static readonly bool IsInDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());

        public event PropertyChangedEventHandler PropertyChanged;
        public bool Dirty { get; set; }

        private readonly Dictionary<string, PropertyChangedEventArgs> _propertyChangedArgsCache =
                                new Dictionary<string, PropertyChangedEventArgs>();

        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            // With no subscribers nothing is raised and Dirty stays unchanged.
            if (handler != null && _propertyChangedArgsCache != null)
            {
                if (!_propertyChangedArgsCache.ContainsKey(name))
                {
                    _propertyChangedArgsCache[name] = new PropertyChangedEventArgs(name);
                }
                handler(this, _propertyChangedArgsCache[name]);

                Dirty = true;
            }
        }
    }
}
