/*
 * Adds a Geometry dependency property to Button so a template can bind a path shape to it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DorreTor.Module
{
    public class PathButton : Button
    {
        public Geometry PathData
        {
            get { return (Geometry)GetValue(PathDataProperty); }
            set { SetValue(PathDataProperty, value); }
        }

        /// <summary>
        /// Defaults to null with no change callback, so setting it only stores the value.
        /// </summary>
        public static readonly DependencyProperty PathDataProperty =
        DependencyProperty.Register("PathData", typeof(Geometry), typeof(PathButton), new PropertyMetadata(null, null));
    }

}
