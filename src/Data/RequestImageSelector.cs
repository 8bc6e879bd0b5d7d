/*
 * Gives items that are ApiRequestImage with a non-null tops the TopTemplate, and every other item,
 * null included, the DataTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using DorreTor.Api;

namespace DorreTor.Data
{
    public class RequestImageSelector : DataTemplateSelector 
    {
        public DataTemplate DataTemplate { get; set; }
        public DataTemplate TopTemplate { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is ApiRequestImage && (item as ApiRequestImage).tops !=null)
            {
                return TopTemplate;
            }
            return DataTemplate;
        }
    }
}
