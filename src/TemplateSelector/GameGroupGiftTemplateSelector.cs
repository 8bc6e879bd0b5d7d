/*
 * Picks the row template for a list of ApiGamePrizeMineItem entries, telling real gift rows from a
 * placeholder row by whether the api field has any visible text.
 */
using System.Windows;
using System.Windows.Controls;
using DorreTor.Api;

namespace DorreTor.TemplateSelector {
    public class GameGroupGiftTemplateSelector : DataTemplateSelector {
        public DataTemplate GiftTemplate {
            get;
            set;
        }

        public DataTemplate MoreTemplate {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(object item,
                                                    DependencyObject container) {
            ApiGamePrizeMineItem data = item as ApiGamePrizeMineItem;
            // A null, empty or all-whitespace api, such as "  ", marks the more row, while any
            // item that is not an ApiGamePrizeMineItem goes to the base selector.
            if( data != null ) {
                if( !string.IsNullOrWhiteSpace(data.api) )
                    return this.GiftTemplate;
                return this.MoreTemplate;
            }

            return base.SelectTemplate(item,container);
        }
    }
}
