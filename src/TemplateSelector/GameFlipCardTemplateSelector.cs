/*
 * Chooses ItemTemplate for flip-card Record items and MoreTemplate for anything else, null
 * included, so non-record entries render as the "more" cell.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorreTor.TemplateSelector
{
    public class GameFlipCardTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ItemTemplate { get; set; }
        public DataTemplate MoreTemplate { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var card = item as Api.ApiRoot.ApiGame.ApiFlipCard.Record;
            if (card == null)
                return MoreTemplate;
            return ItemTemplate;
        }
    }
}
