/*
 * Moves a card to a grid cell on a Canvas. Two eased animations on the root element's Canvas.Left
 * and Canvas.Top are added to a caller's storyboard by In, take their end points from Move, and
 * take a duration that grows with the card's index. Move and Index only set values, so the card
 * moves only when that storyboard runs.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace DorreTor.Game.FlipCard
{
    /// <summary>
    /// 经典方式卡片
    /// </summary>
    public class CardClassic : Card
    {
        public CardClassic(FrameworkElement root) : base(root)
        {
            //X轴坐标
            var duration = new Duration(TimeSpan.FromMilliseconds(Math.Max(25 * Index(), 10)));

            _animX = new DoubleAnimation
            {
                Duration = duration,
                EasingFunction = new SineEase()
            };
            //Y轴坐标
            _animY = new DoubleAnimation
            {
                Duration = duration,
                EasingFunction = new SineEase()
            };

            Storyboard.SetTarget(_animX, Root);
            Storyboard.SetTargetProperty(_animX, new PropertyPath("(Canvas.Left)"));
            //动画目标
            Storyboard.SetTarget(_animY, Root);
            Storyboard.SetTargetProperty(_animY, new PropertyPath("(Canvas.Top)"));
        }

        public override Card In(Storyboard story)
        {
            base.In(story);
            story.Children.Add(_animX);
            story.Children.Add(_animY);
            return this;
        }
        public override Card Index(int index)
        {
            base.Index(index);
            var duration = new Duration(TimeSpan.FromMilliseconds(Math.Max(25 * Index(), 10)));
            _animX.Duration=
            _animY.Duration = duration;
            return this;
        }
        public override Card Move(int x,int y)
        {
            // The end point is the cell number times the element's size, so Width 80 and x = 3
            // give Canvas.Left 240.
            _animX.To = Root.Width * x;
            _animY.To = Root.Height * y;
            return this;
        }

        DoubleAnimation _animX, _animY;
    }
}
