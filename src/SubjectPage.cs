/*
 * Shows one subject, built from a URL and an optional name into a SubjectViewModel used as the
 * DataContext. On each Loaded it listens for "adv" messages and puts a new ad control into the
 * shared ad panel. The control shows or hides according to the ads the view model already holds.
 * On Unloaded it empties the panel and drops every messenger registration for this page.
 */
namespace DorreTor {
    using GalaSoft.MvvmLight.Messaging;
    using DorreTor.Data;
    using DorreTor.Module;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;

    public class SubjectPage : Module.CustomPage, IComponentConnector 
    {
        internal ListBox listbox;

        /// <summary>
        /// Keeps InitializeComponent from loading the XAML a second time.
        /// </summary>
        private bool _contentLoaded;

        public SubjectPage(string url, string name = null) 
        {
            this.InitializeComponent();
            this.Data = new Data.SubjectViewModel(url, name);
            base.DataContext = this.Data;
            this.Loaded += new RoutedEventHandler(this.SubjectPage_Loaded);
            this.Unloaded += new RoutedEventHandler(this.SubjectPage_Unloaded);
        }

        private void SubjectPage_Unloaded(object sender, RoutedEventArgs e) 
        {
            // Clear removes every child of the shared panel, not only this page's control.
            App.Root.AdPanel.Children.Clear();
            Messenger.Default.Unregister(this);
        }

        private void SubjectPage_Loaded(object sender, RoutedEventArgs a) 
        {
            // Only the text "show" resets the ad; other values are ignored. Unloaded unregisters,
            // so each load holds a single registration.
            Messenger.Default.Register<string>(this, "adv", delegate(String op) {
                if ("show".Equals(op))
                {
                    this.AdCtrl.AdReset();
                } 
            });
            this.AdCtrl = new AdControl();
            this.AdCtrl.HorizontalAlignment = HorizontalAlignment.Right;
            this.AdCtrl.VerticalAlignment = VerticalAlignment.Top;
            this.AdCtrl.Margin = new Thickness(150.0, 0.0, 150.0, 0.0);
            App.Root.AdPanel.Children.Add(this.AdCtrl);
            this.AdCtrl.Loaded += delegate(object s, RoutedEventArgs e) {
                // The decision uses the ads present when the control loads; the later "show"
                // message can reset it again.
                if (this.Data.Ad.Count > 0)
                {
                    this.AdCtrl.AdReset();
                }
                else
                {
                    this.AdCtrl.AdHide();
                }
                this.AdCtrl.AdShowing += delegate(AdControl adc) {
                    if ((this.Data.Ad != null) && (this.Data.Ad.Count > 0))
                    {
                        adc.AdData.Clear();
                        foreach (AdData data in this.Data.Ad)
                        {
                            adc.AdData.Add(data);
                        }
                        return true;
                    }
                    return false;
                };
            };
        }

#region Data

        private AdControl AdCtrl { get; set; }

        private Data.SubjectViewModel Data { get; set; }

#endregion

        /// <summary>
        /// Loads the page's XAML resource once, guarded by _contentLoaded.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (!this._contentLoaded)
            {
                this._contentLoaded = true;
                Uri resourceLocater = new Uri("/DorreTor(Setup);component/subjectpage.xaml", UriKind.Relative);
                Application.LoadComponent(this, resourceLocater);
            }
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate _CreateDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        /// <summary>
        /// Called by the XAML loader for each named element: id 1 fills listbox, and any other id
        /// marks the content as loaded.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            if (connectionId == 1)
            {
                this.listbox = (ListBox)target;
            }
            else
            {
                this._contentLoaded = true;
            }
        }
    }
}
