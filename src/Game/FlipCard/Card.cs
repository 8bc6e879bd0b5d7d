/*
 * Drives one card of a flip-card game whose visuals come from a XAML template string. Create
 * parses and sizes the template, can set the cover picture, and builds the card type through its
 * FrameworkElement constructor. The constructor finds the Image and Cover elements and makes two
 * 500 ms sine-eased animations: one turns the root's rotation, the other fades the cover.
 * In(Storyboard) adds them to a storyboard and Cover sets where they end, taking effect when that
 * storyboard runs. Setters return the card for chaining, and Move places it by grid cell.
 */
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace DorreTor.Game.FlipCard
{
    public class Card
    {
        private int _no;
        private bool _succeeded;
        protected readonly Image Image;
        protected readonly FrameworkElement Root;
        /// <summary>
        /// Stays -1 until Index(int) is called.
        /// </summary>
        private int _index = -1;
        private readonly DoubleAnimation _animAngle, _animCover;

        public Card(FrameworkElement root)
        {
            Root = root;

            Image = Root.FindName("Image") as Image;

            var cover = Root.FindName("Cover") as Rectangle;

            var ease = new SineEase();
            var duration = new Duration(System.TimeSpan.FromMilliseconds(500));
            _animAngle = new DoubleAnimation { Duration = duration, EasingFunction = ease };
            _animCover = new DoubleAnimation { Duration = duration, EasingFunction = ease };

            Storyboard.SetTarget(_animAngle, Root);
            // Needs the root's RenderTransform to be a TransformGroup whose second child is a
            // RotateTransform.
            Storyboard.SetTargetProperty(_animAngle,
                new PropertyPath("(Grid.RenderTransform).(TransformGroup.Children)[1].(RotateTransform.Angle)"));

            Storyboard.SetTarget(_animCover, cover);
            Storyboard.SetTargetProperty(_animCover, new PropertyPath("Opacity"));
        }

        /// <summary>
        /// T needs a public constructor taking one FrameworkElement, or CreateInstance throws.
        /// </summary>
        public static T Create<T>(string template, double w, double h, BitmapImage cover = null) where T : Card
        {
            FrameworkElement root;
            using (var xaml = new MemoryStream(Encoding.UTF8.GetBytes(template)))
            {
                root = (FrameworkElement)XamlReader.Load(xaml);
                root.Width = w;
                root.Height = h;

                // The cover picture is set only when Cover is a Rectangle filled by an ImageBrush;
                // otherwise the template's fill stays.
                if (cover != null)
                {
                    var rect = root.FindName("Cover") as Rectangle;
                    if (rect != null)
                    {
                        var brush = rect.Fill as ImageBrush;
                        if (brush != null)
                        {
                            brush.ImageSource = cover;
                        }
                    }
                }

                return (T)System.Activator.CreateInstance(typeof(T), root);
            }
        }

        public Card In(Canvas canvas)
        {
            canvas.Children.Add(Root);
            return this;
        }

        /// <summary>
        /// True once the root has a parent, such as after In(canvas).
        /// </summary>
        public bool In()
        {
            return Root.Parent != null;
        }

        public virtual Card In(Storyboard story)
        {
            story.Children.Add(_animAngle);
            story.Children.Add(_animCover);
            return this;
        }

        public virtual Card Index(int index)
        {
            _index = index;
            return this;
        }

        public int Index()
        {
            return _index;
        }

        public int No()
        {
            return _no;
        }

        public Card No(int no)
        {
            _no = no;
            return this;
        }

        public bool Succeeded()
        {
            return _succeeded;
        }

        public Card Succeeded(bool succeeded)
        {
            _succeeded = succeeded;
            return this;
        }

        public Card Cover(bool cover)
        {
            // A card marked succeeded always ends face up (angle 360, cover opacity 0), whatever
            // is asked; any other card asked to cover ends at angle 0 with opacity 1.
            _animAngle.To = !_succeeded && cover ? 0 : 360;
            _animCover.To = !_succeeded && cover ? 1 : 0;
            return this;
        }

        public virtual Card Hide()
        {
            Root.Visibility = Visibility.Collapsed;
            return this;
        }

        public virtual Card Show()
        {
            Root.Visibility = Visibility.Visible;
            return this;
        }

        public Card Bitmap(BitmapImage bitmap)
        {
            Image.Source = bitmap;
            return this;
        }

        public virtual Card Move(int x, int y)
        {
            // Cells are card-sized: x 2 with width 100 puts the left edge at 200.
            Root.SetValue(Canvas.LeftProperty, Root.Width * x);
            Root.SetValue(Canvas.TopProperty, Root.Height * y);
            return this;
        }
    }
}
