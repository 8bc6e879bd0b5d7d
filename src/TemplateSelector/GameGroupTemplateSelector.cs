/*
 * Picks a section template for a game group by the runtime type of the collection held in the
 * item's data member, so prize, record and gift sections can share one list with one selector.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using DorreTor.Api;

namespace DorreTor.TemplateSelector {
    public class GameGroupTemplateSelector : DataTemplateSelector {
        public DataTemplate PrizeTemplate {
            get;
            set;
        }

        public DataTemplate RecoderTemplate {
            get;
            set;
        }

        public DataTemplate GiftTemplate {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(object item,
                                                    DependencyObject container) {
            if( item != null ) {
                // Late binding lets any item type that has a data member be checked without a
                // shared base type.
                dynamic data = item;
                // Each test matches the exact element type, because generic collections are
                // invariant, so a collection of a derived element type matches none of these, and
                // such items and null go to the base selector.
                if( data.data is ObservableCollection<ApiGamePrizeItem> ) {
                    return this.PrizeTemplate;
                }
                if( data.data is ObservableCollection<ApiItem> ) {
                    return this.RecoderTemplate;
                }
                if( data.data is ObservableCollection<ApiGamePrizeMineItem> ) {
                    return this.GiftTemplate;
                }
            }

            return base.SelectTemplate(item,container);
        }
    }
}
