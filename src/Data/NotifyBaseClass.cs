/*
 * Base class for bindable objects that implements INotifyPropertyChanged and exposes Busy, Title
 * and BackgroundImage, whose setters go through a Set helper with a property-selector expression.
 * It also lets subclasses check whether they run inside the WPF designer.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Forms.Integration;

namespace DorreTor.Data
{
    public class NotifyBaseClass : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void Notify(string propertyName)
        {
            // With no handlers attached, Notify does nothing.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private bool busy;

        public bool Busy
        {
            set { this.Set<NotifyBaseClass, Boolean>(ref this.busy, value, p => p.Busy); }
            get
            {
                return this.busy;
            }
        }

        private string title;

        public string Title
        {
            set { this.Set<NotifyBaseClass, String>(ref this.title, value, p => p.Title); }
            get
            {
                return this.title;
            }
        }

        private string backgroundImage;

        public string BackgroundImage
        {
            set { this.Set<NotifyBaseClass, String>(ref this.backgroundImage, value, p => p.BackgroundImage); }
            get
            {
                // A null local value means none was set, so the getter falls back to the image in
                // the app-wide Api response, or returns null while that response is absent.
                if (this.backgroundImage == null)
                {
                    if (App.CurrentApp.Api == null)
                    {
                        return null;
                    }

                    return App.CurrentApp.Api.more.background.image;
                }

                return this.backgroundImage;
            }
        }


        protected bool IsInDesignMode
        {
            get
            {
                // In the designer this property's registered default reads true, and at run time
                // it stays false.
                return (bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue;
            }
        }
    }
}
