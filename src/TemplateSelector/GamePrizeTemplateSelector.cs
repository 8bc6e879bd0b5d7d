/*
 * Holds two selectors for the prize screen. The first chooses a section template from the element
 * type of the item's data collection. The second works inside a ranking's record list, telling
 * record rows from a more row.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using DorreTor.Api;

namespace DorreTor.TemplateSelector {
    public class GamePrizeTemplateSelector : DataTemplateSelector {
        public DataTemplate PrizeTemplate {
            get;
            set;
        }

        public DataTemplate RecoderTemplate {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(object item,
                                                    DependencyObject container) {
            if( item != null ) {
                // The item is read late bound, so any item with a data member is accepted. A prize
                // list is checked before a ranking record list, and other collection types fall to
                // the base selector.
                dynamic data = item;
                if( data.data is ObservableCollection<ApiGamePrizeItem> ) {
                    return this.PrizeTemplate;
                }
                if( data.data is ObservableCollection<ApiGamePrizeItem.Ranking.Record> ) {
                    return this.RecoderTemplate;
                }
            }

            return base.SelectTemplate(item,container);
        }
    }


    public class GamePrizeRecordTemplateSelector : DataTemplateSelector {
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
            // Only Record items are judged here; any other item, null included, goes to the base
            // selector.
            ApiGamePrizeItem.Ranking.Record data = item as ApiGamePrizeItem.Ranking.Record;
            if( data != null ) {
                // A record with no user acts as the more row.
                if( data.user == null )
                    return this.MoreTemplate;
                return this.RecoderTemplate;
            }

            return base.SelectTemplate(item,container);
        }
    }
}
