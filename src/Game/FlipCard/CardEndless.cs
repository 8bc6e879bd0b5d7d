/*
 * Makes a card appear and disappear by scaling it. The root starts at zero scale, and In adds two
 * 250 ms eased animations on the ScaleX and ScaleY of the first transform in its render
 * TransformGroup to a caller's storyboard. Show sets their end to full size, and Hide sets it to
 * zero and also calls Cover(true). The change plays when that storyboard runs.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace DorreTor.Game.FlipCard
{
    /// <summary>
    /// 无限卡片
    /// </summary>
    public class CardEndless : Card
    {
        public CardEndless(FrameworkElement root) : base(root)
        {
            // Members are bound at runtime, so RenderTransform must be a TransformGroup whose
            // first child has ScaleX and ScaleY, or these lines throw. Zero scale keeps the card
            // hidden until Show is played.
            dynamic dynamicRoot = Root;
            dynamicRoot.RenderTransform.Children[0].ScaleX = 0;
            //缩放X
            _animSx = new DoubleAnimation
            {
                Duration = new Duration(System.TimeSpan.FromMilliseconds(250)),
                EasingFunction = new SineEase()
            };

            dynamicRoot.RenderTransform.Children[0].ScaleY = 0;
            //缩放Y
            _animSy = new DoubleAnimation
            {
                Duration = new Duration(System.TimeSpan.FromMilliseconds(250)),
                EasingFunction = new SineEase()
            };

            Storyboard.SetTarget(_animSx, Root);
            Storyboard.SetTargetProperty(_animSx, new PropertyPath("(Grid.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleX)"));

            Storyboard.SetTarget(_animSy, Root);
            Storyboard.SetTargetProperty(_animSy, new PropertyPath("(Grid.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleY)"));
        }

        public override Card In(Storyboard story)
        {
            base.In(story);
            story.Children.Add(_animSx);
            story.Children.Add(_animSy);
            return this;
        }
        public override Card Show()
        {
            _animSx.To = 1;
            _animSy.To = 1;
            return this;
        }
        public override Card Hide()
        {
            _animSx.To = 0;
            _animSy.To = 0;
            Cover(true);
            return this;
        }
        DoubleAnimation _animSx, _animSy;
    }
}
