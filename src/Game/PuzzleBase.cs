using System;
using System.Linq;
using System.Windows;

namespace DorreTor.Game
{
    /// <summary>
    /// Shared base for the puzzle variants: maps between tile index and board coordinates on a Mode
    /// by Mode grid and gives empty touch and move hooks to override.
    /// </summary>
    public class PuzzleBase
    {
        public const int Mode = 4;

        protected IPuzzleRoot Root;

        /// <summary>
        /// 封锁模式
        /// </summary>
        public bool BlockMode;

        /// <summary>
        /// 拼图类型
        /// </summary>
        public PuzzleType PuzzleMode { get; protected set; }

        /// <summary>
        /// Returns null for any type other than Swap, Block or Cube, so callers must check the
        /// result.
        /// </summary>
        public static PuzzleBase Create(IPuzzleRoot root, PuzzleType type)
        {
            switch (type)
            {
                case PuzzleType.Swap:
                    return new PuzzleSwap(root);
                case PuzzleType.Block:
                    return new PuzzleBlock(root);
                case PuzzleType.Cube:
                    return new PuzzleCube(root);
                default:
                    return null;
            }
        }

        public PuzzleBase(IPuzzleRoot root)
        {
            this.Root = root;
        }

        /// <summary>
        /// 根据序号计算X坐标，拼图内容序号方式
        /// </summary>
        public double CalculatePosX(int index)
        {
            // Index runs row by row: with Mode 4 and width 400, index 6 is column 2, giving X 200.
            return (index % Mode) * (Root.PuzzleWidth / Mode);
        }

        /// <summary>
        /// 根据序号计算Y坐标，拼图内容序号方式
        /// </summary>
        public double CalculatePosY(int index)
        {
            // Integer division picks the row: index 6 is row 1, so with height 400 Y is 100.
            return (index / Mode) * (Root.PuzzleHeight / Mode);
        }

        /// <summary>
        /// 根据坐标计算序号
        /// </summary>
        public int CalculateIndex(Point pos)
        {
            var x = (int)(pos.X / (Root.PuzzleWidth / Mode));
            var y = (int)(pos.Y / (Root.PuzzleHeight / Mode));

            // A point outside the board gives -1; the point itself is checked for negatives, since
            // casting to int truncates toward zero and -0.5 would become 0.
            if (pos.X >= 0 && pos.Y >= 0 && x < Mode && y < Mode)
            {
                return x + y * Mode;
            }

            return -1;
        }

        /// <summary>
        /// 根据序号获取内容
        /// </summary>
        public PuzzleItem Get(int index)
        {
            // Null when no item carries this index.
            return Root.Puzzles.FirstOrDefault(o => o.Index == index);
        }

        /// <summary>
        /// 移动
        /// </summary>
        public virtual void Move(int x, int y)
        {
        }

        /// <summary>
        /// 触控开始
        /// </summary>
        /// <param name="e"></param>
        public virtual void ManipulationStarted(Point e)
        {
        }

        /// <summary>
        /// 触控结束
        /// </summary>
        public virtual void ManipulationCompleted(Point e)
        {
        }

        /// <summary>
        /// 触控移动
        /// </summary>
        public virtual void ManipulationUpdated(Point e)
        {
        }
    }
}
