/*
 * Cube mode: dragging from one tile to another in the same row or column rotates that whole line
 * cyclically by the drag offset. ManipulationStarted remembers the pressed tile.
 * ManipulationCompleted calls Move when the drop tile shares a row or column with it. Move records
 * the step, retargets every tile in the line and starts the animation.
 */
using System;
using System.Linq;
using System.Windows;

namespace DorreTor.Game
{
    /// <summary>
    /// 魔方拼图模式：按住一块拖到同一行（列）的另一格，整行（列）循环移动
    /// </summary>
    public class PuzzleCube : PuzzleBase
    {
        private PuzzleItem _start;

        public PuzzleCube(IPuzzleRoot parent)
            : base(parent)
        {
            this.PuzzleMode = PuzzleType.Cube;
        }

        /// <summary>
        /// x 为拖动起点，y 为终点；不在同一行或同一列时不动
        /// </summary>
        public override void Move(int x, int y)
        {
            // For example, with Mode 4, x=5 (row 1, column 1) and y=7 (row 1, column 3) give dx=2
            // and dy=0. Every tile of row 1 moves two columns right.
            var dx = y % Mode - x % Mode;
            var dy = y / Mode - x / Mode;
            if (x == y || (dx != 0 && dy != 0))
                return;

            this.Root.Step(x, y);

            // The line is collected before any tile moves, since moving changes the indexes.
            var line = this.Root.Puzzles.Where(o => dy == 0 ? o.Index / Mode == x / Mode : o.Index % Mode == x % Mode).ToList();
            foreach (var puzzle in line)
            {
                var column = puzzle.Index % Mode;
                var row = puzzle.Index / Mode;
                if (dy == 0)
                    puzzle.MoveWithAnim(row * Mode + (column + dx + Mode) % Mode);
                else
                    puzzle.MoveWithAnim((row + dy + Mode) % Mode * Mode + column);
            }

            this.Root.StartAnim();
        }

        public override void ManipulationStarted(Point e)
        {
            this.Root.PlaySound(Sound.SoundType.Press);
            this._start = Get(this.CalculateIndex(e));
        }

        public override void ManipulationCompleted(Point e)
        {
            var destination = Get(this.CalculateIndex(e));
            var source = this._start;
            // The start tile is cleared, so a completion without a new start does nothing.
            this._start = null;
            if (source == null || destination == null || source == destination)
                return;

            if (source.Index / Mode == destination.Index / Mode || source.Index % Mode == destination.Index % Mode)
            {
                this.Root.PlaySound(Sound.SoundType.Move);
                this.Move(source.Index, destination.Index);
            }
        }
    }
}
