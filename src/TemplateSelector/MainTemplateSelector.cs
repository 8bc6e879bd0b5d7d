/*
 * Chooses the main view's panel template from the item's type member, comparing it against the
 * MainViewModel.ModelType values for the browser, recommend and community panels.
 */
using System.Windows;
using System.Windows.Controls;
using DorreTor.Data;

namespace DorreTor.TemplateSelector {
    public class MainTemplateSelector : DataTemplateSelector {
        public DataTemplate BrowserTemplate {
            get;
            set;
        }

        public DataTemplate RecommendTemplate {
            get;
            set;
        }

        public DataTemplate MoreTemplate {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(object item,
                                                    DependencyObject container) {
            // The type member is read late bound on each check. Equals on a ModelType value
            // matches only that same value, so any other value falls through to the base selector.
            if( MainViewModel.ModelType.Browser.Equals(((dynamic)item).type) ) {
                return this.BrowserTemplate;
            }

            if( MainViewModel.ModelType.Recommend.Equals(((dynamic)item).type) ) {
                return this.RecommendTemplate;
            }

            // Community panels use the template named MoreTemplate.
            if( MainViewModel.ModelType.Community.Equals(((dynamic)item).type) ) {
                return this.MoreTemplate;
            }

            return base.SelectTemplate(item,container);
        }
    }
}
