/*
 * Swap mode: one tap selects a piece and a tap on another piece exchanges the two.
 * ManipulationCompleted finds the tapped and selected pieces, then deselects, selects or calls
 * Move, which records the step, animates both pieces and starts the root animation.
 */
using System;
using System.Linq;
using System.Windows;

namespace DorreTor.Game
{
    /// <summary>
    /// 交换拼图模式
    /// </summary>
    public class PuzzleSwap : PuzzleBase
    {
        public PuzzleSwap(IPuzzleRoot parent)
            : base(parent)
        {
            this.PuzzleMode = PuzzleType.Swap;
        }

        public override void Move(int x, int y)
        {
            var puzzle1 = Get(x);
            var puzzle2 = Get(y);

            // The step is recorded before either piece moves, so it gets the original pair of
            // indices.
            this.Root.Step(puzzle1.Index, puzzle2.Index);
            // Both moving pieces draw above the rest; the next tap resets every piece to zero.
            puzzle1.CanvasZIndex(1);
            puzzle2.CanvasZIndex(1);

            // Keeps puzzle1's starting index for puzzle2's move.
            var index = puzzle1.Index;
            puzzle1.MoveWithAnim(puzzle2.Index);
            puzzle2.MoveWithAnim(index);

            puzzle1.IsSelected = false;
            this.Root.StartAnim();
        }

        public override void ManipulationCompleted(Point e)
        {
            this.Root.PlaySound(Sound.SoundType.Press);

            var destination = Get(this.CalculateIndex(e));
            if (destination == null)
                return;

            PuzzleItem source = null;
            foreach (var puzzle in this.Root.Puzzles)
            {
                // If several pieces are selected, the last one in the list becomes the source.
                puzzle.CanvasZIndex(0);
                if (puzzle.IsSelected)
                    source = puzzle;
            }
            // Tapping the selected piece again only clears the selection.
            if (destination == source)
            {
                destination.IsSelected = false;
                return;
            }

            // With a selection, the two pieces swap; otherwise the tapped piece becomes selected.
            if (source != null)
                this.Move(source.Index, destination.Index);
            else
                destination.IsSelected = true;
        }
    }
}
