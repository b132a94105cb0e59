/*
 * Defines an attached Background property that takes effect only in the designer. When the value
 * changes in design mode, it is copied by reflection onto the element's own Background property;
 * at runtime it is stored but changes nothing visible.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;

namespace MusicStudio.Classes.DesignTimeClasses
{
    public static class DesignTimeProperties
    {
        public static DependencyProperty BackgroundProperty = DependencyProperty.RegisterAttached("Background", typeof(Brush), typeof(DesignTimeProperties), new PropertyMetadata(new PropertyChangedCallback(OnDesignTimeBackgroundChanged)));

        private static Boolean? inDesignMode = null;
        private static Boolean InDesignMode
        {
            get
            {
                if (!inDesignMode.HasValue)
                {
                    DependencyProperty prop = DesignerProperties.IsInDesignModeProperty;
                    // Design mode is read once, from the default value of IsInDesignModeProperty's
                    // metadata for FrameworkElement, and then cached in inDesignMode.
                    inDesignMode = (Boolean)DependencyPropertyDescriptor.FromProperty(prop, typeof(FrameworkElement)).Metadata.DefaultValue;
                }
                return inDesignMode.GetValueOrDefault(false);
            }
        }

        public static Brush GetBackground(DependencyObject dependencyObject)
        {
            return (Brush)dependencyObject.GetValue(BackgroundProperty);
        }

        public static void SetBackground(DependencyObject dependencyObject, Brush value)
        {
            dependencyObject.SetValue(BackgroundProperty, value);
        }

        private static void OnDesignTimeBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (InDesignMode)
                d.GetType().GetProperty("Background").SetValue(d, e.NewValue, null);
        }
    }
}
