/*
 * Shows ApiItem entries with the image template and gives every other item, null included, the
 * more template, so it never defers to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using DorreTor.Api;

namespace DorreTor.TemplateSelector {
    public class ListTemplateSelector : DataTemplateSelector {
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
            if( item is ApiItem )
                return this.ImageTemplate;
            else
                return this.MoreTemplate;
        }
    }
}
