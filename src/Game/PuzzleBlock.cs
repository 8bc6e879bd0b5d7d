/*
 * Sliding-tile mode in which the last tile is the blank. A click on a tile that is orthogonally
 * next to the blank swaps the two. Each move is recorded through Root.Step before the tiles get
 * new targets, and Root.StartAnim then plays the slide. MakeSolvable repairs a shuffled layout so
 * that slides can solve it.
 */
using System;
using System.Linq;
using System.Windows;

namespace DorreTor.Game
{
    /// <summary>
    /// 华容道拼图模式：最后一块是黑块，点击与黑块相邻的图块，它滑进黑块的位置
    /// </summary>
    public class PuzzleBlock : PuzzleBase
    {
        public PuzzleBlock(IPuzzleRoot parent)
            : base(parent)
        {
            this.PuzzleMode = PuzzleType.Block;
            this.BlockMode = true;
        }

        /// <summary>
        /// 黑块
        /// </summary>
        PuzzleItem Black
        {
            // Puzzles is ordered by tile number, so the last entry is the highest-numbered tile,
            // whichever cell it sits in now.
            get { return this.Root.Puzzles[this.Root.Puzzles.Count - 1]; }
        }

        /// <summary>
        /// 随机排列只有一半能靠滑动解开：不可解时交换两块图片（黑块不动）。
        /// values[i] 是放在格子 i 的图块，黑块是最大的编号。
        /// </summary>
        public static void MakeSolvable(int[] values)
        {
            var black = Array.IndexOf(values, values.Length - 1);
            var inversions = 0;
            for (var i = 0; i < values.Length; i++)
            {
                for (var j = i + 1; j < values.Length; j++)
                {
                    if (values[i] > values[j]) inversions++;
                }
            }

            // Every slide swaps the black tile with a neighbour: the permutation parity and the
            // parity of the black tile's distance from the last slot change together.
            var distance = (Mode - 1 - black % Mode) + (Mode - 1 - black / Mode);
            if ((inversions + distance) % 2 == 0)
                return;

            // Swapping two tiles that are not the blank changes the inversion count by an odd
            // number and leaves the blank's distance unchanged, which makes the sum even. For
            // example, with Mode 2, [1,0,2,3] has 1 inversion and distance 0, and the swap gives
            // [0,1,2,3].
            var slots = Enumerable.Range(0, values.Length).Where(o => o != black).Take(2).ToArray();
            var last = values[slots[0]];
            values[slots[0]] = values[slots[1]];
            values[slots[1]] = last;
        }

        /// <summary>
        /// x 为滑动的图块所在格子，y 为黑块所在格子
        /// </summary>
        public override void Move(int x, int y)
        {
            var puzzle1 = Get(x);
            var puzzle2 = Get(y);

            // The step is recorded with the same arguments Move received, before any tile changes
            // cell. Both tiles are retargeted so that no two tiles share a cell.
            this.Root.Step(x, y);
            puzzle1.MoveWithAnim(y);
            puzzle2.MoveWithAnim(x);

            this.Root.StartAnim();
        }

        public override void ManipulationCompleted(Point e)
        {
            var destination = Get(this.CalculateIndex(e));
            if (destination == null)
                return;

            var black = this.Black;
            // This is the Manhattan distance between the clicked tile and the blank. Only a
            // distance of 1 is a legal slide; a click farther away or on the blank itself plays
            // the press sound and changes nothing.
            var distance = Math.Abs(destination.Index % Mode - black.Index % Mode)
                           + Math.Abs(destination.Index / Mode - black.Index / Mode);
            if (distance != 1)
            {
                this.Root.PlaySound(Sound.SoundType.Press);
                return;
            }

            this.Root.PlaySound(Sound.SoundType.Move);
            this.Move(destination.Index, black.Index);
        }
    }
}
