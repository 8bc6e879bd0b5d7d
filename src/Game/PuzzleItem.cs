/*
 * One tile: a clipped Canvas holding the whole picture, shifted so that only the cell numbered _no
 * shows through. Two animations aim at the Canvas's Left and Top. Reset sizes everything from the
 * puzzle area, while MoveWithAnim only sets Index and the animation targets. Positions change on
 * screen only when the host plays the animations in StartAnim.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DorreTor.Game
{
    /// <summary>
    /// 一个图块：Canvas 只露出整张图片中编号 no 的那一格，Index 是它现在所在的格子。
    /// AnimX/AnimY 由宿主放进同一个 Storyboard，StartAnim 时移动到 Index 的位置。
    /// </summary>
    public class PuzzleItem
    {
        /// <summary>
        /// Fixed for the tile's lifetime; it decides which part of the picture shows. Index, by
        /// contrast, changes with every move.
        /// </summary>
        private readonly int _no;
        /// <summary>
        /// Zero until Reset runs, so MoveWithAnim called earlier targets (0,0).
        /// </summary>
        private double _width;
        private double _height;
        private bool _isSelected;

        public PuzzleItem(int no)
        {
            this._no = no;
            // A new tile starts in its own cell, so fresh tiles form the solved layout until
            // shuffled.
            this.Index = no;

            this.BackBorder = new Border();
            this.Image = new Image { Stretch = Stretch.Fill };
            this.Canvas = new Canvas { ClipToBounds = true };
            // Canvas.Left/Top default to NaN, an origin DoubleAnimation refuses (it throws).
            Canvas.SetLeft(this.Canvas, 0);
            Canvas.SetTop(this.Canvas, 0);
            // Later children draw on top, so the image covers the border wherever both are
            // visible.
            this.Canvas.Children.Add(this.BackBorder);
            this.Canvas.Children.Add(this.Image);

            var duration = new Duration(TimeSpan.FromMilliseconds(300));
            // Both axes share the 300 ms duration and easing, so diagonal retargets finish
            // together.
            this.AnimX = new DoubleAnimation { Duration = duration, EasingFunction = new SineEase() };
            this.AnimY = new DoubleAnimation { Duration = duration, EasingFunction = new SineEase() };
            Storyboard.SetTarget(this.AnimX, this.Canvas);
            Storyboard.SetTargetProperty(this.AnimX, new PropertyPath("(Canvas.Left)"));
            Storyboard.SetTarget(this.AnimY, this.Canvas);
            Storyboard.SetTargetProperty(this.AnimY, new PropertyPath("(Canvas.Top)"));
        }

        /// <summary>
        /// 所在格子的序号
        /// </summary>
        public int Index { get; set; }

        public DoubleAnimation AnimX { get; private set; }

        public DoubleAnimation AnimY { get; private set; }

        public Canvas Canvas { get; private set; }

        /// <summary>
        /// 图块底色（华容道的黑块）
        /// </summary>
        public Border BackBorder { get; private set; }

        /// <summary>
        /// 整张图片，偏移到只露出本块
        /// </summary>
        public Image Image { get; private set; }

        /// <summary>
        /// 按拼图区域的宽高重新排版，位置的变化由下一次 StartAnim 动画完成
        /// </summary>
        public void Reset(double w, double h)
        {
            this._width = w / PuzzleBase.Mode;
            this._height = h / PuzzleBase.Mode;

            this.Canvas.Width = this._width;
            this.Canvas.Height = this._height;
            this.BackBorder.Width = this._width;
            this.BackBorder.Height = this._height;
            this.Image.Width = w;
            this.Image.Height = h;
            // For example, with Mode 3, w=300, h=300 and _no=5, the tile is 100 by 100. The image
            // is shifted to (-200,-100), so row 1, column 2 of the picture shows in the clip.
            Canvas.SetLeft(this.Image, -(this._no % PuzzleBase.Mode) * this._width);
            Canvas.SetTop(this.Image, -(this._no / PuzzleBase.Mode) * this._height);

            // The tile is retargeted to its current cell at the new size; it moves there only at
            // the next StartAnim.
            this.MoveWithAnim(this.Index);
        }

        /// <summary>
        /// 移到序号 index 的格子（StartAnim 时动画）
        /// </summary>
        public void MoveWithAnim(int index)
        {
            this.Index = index;
            // For example, Index 7 with Mode 3 and a tile 100 by 100 gives targets Left 100 and
            // Top 200.
            this.AnimX.To = (index % PuzzleBase.Mode) * this._width;
            this.AnimY.To = (index / PuzzleBase.Mode) * this._height;
        }

        public void CanvasZIndex(int index)
        {
            Panel.SetZIndex(this.Canvas, index);
        }

        /// <summary>
        /// 选中的图块半透明显示
        /// </summary>
        public bool IsSelected
        {
            get { return this._isSelected; }
            set
            {
                this._isSelected = value;
                // Only the opacity reflects the selection; nothing else depends on it here.
                this.Canvas.Opacity = value ? 0.5 : 1;
            }
        }
    }
}
