/*
 * Treats string items in search results as the more entry and shows everything else, null
 * included, with the image template, so the base selector is never consulted.
 */
using System.Windows;
using System.Windows.Controls;
using DorreTor.Api;

namespace DorreTor.TemplateSelector {
    public class SearchImageTemplateSelector : DataTemplateSelector {
        public DataTemplate ImageTemplate {
            get;
            set;
        }

        public DataTemplate MoreTemplate {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(object item,
                                                    DependencyObject container) {
            if( item is string)
                return this.MoreTemplate;
            return this.ImageTemplate ;
        }
    }
}
