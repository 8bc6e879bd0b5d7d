/*
 * Lists subjects from a new SubjectsViewModel set as the DataContext. Generated members load the
 * XAML once and hand the named listbox to the field. No event handlers are wired in this class.
 */
namespace DorreTor {
    using DorreTor.Data;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    public class SubjectsPage : Module.CustomPage, IComponentConnector 
    {
        internal ListBox listbox;

        private bool _contentLoaded;

        public SubjectsPage() 
        {
            this.InitializeComponent();
            base.DataContext = new Data.SubjectsViewModel();
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (!this._contentLoaded)
            {
                this._contentLoaded = true;
                Uri resourceLocater = new Uri("/DorreTor(Setup);component/subjectspage.xaml", UriKind.Relative);
                Application.LoadComponent(this, resourceLocater);
            }
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate _CreateDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            // Id 1 fills listbox, and any other id from the loader marks the content as loaded.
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
