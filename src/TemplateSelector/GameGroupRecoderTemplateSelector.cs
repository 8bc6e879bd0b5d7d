/*
 * Chooses between a record row and a trailing more row for ApiItem entries in a game group list.
 */
using System.Windows;
using System.Windows.Controls;
using DorreTor.Api;

namespace DorreTor.TemplateSelector {
    public class GameGroupRecoderTemplateSelector : DataTemplateSelector {
        public DataTemplate RecoderTemplate {
            get;
            set;
        }

        public DataTemplate MoreTemplate {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(object item,
                                                    DependencyObject container) {
            ApiItem data = item as ApiItem;
            // An ApiItem with no puzzle stands for the more row, and any non-ApiItem, null
            // included, falls to the base selector.
            if( data != null ) {
                if( data.puzzle == null )
                    return this.MoreTemplate;
                return this.RecoderTemplate;
            }

            return base.SelectTemplate(item,container);
        }
    }
}
