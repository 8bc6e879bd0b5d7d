/*
 * Maps a four-by-four grid of puzzle cells between linear indices and pixel positions, and builds
 * a puzzle object for a given type. Hit testing assumes the puzzle area is centred in the window.
 * The manipulation hooks do nothing here and are virtual so derived types can override them.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DorreTor.Game
{
    public class IPuzzle
    {
        public const int Mode = 4;
        protected IPuzzleRoot Root;

        public bool BlockMode = false;
        public PuzzleType PuzzleMode { get; protected set; }

        public static PuzzleBase Create(IPuzzleRoot root, PuzzleType type)
        {
            switch(type)
            {
                case PuzzleType.Swap:
                    return new PuzzleSwap(root);
                case PuzzleType.Block:
                    return new PuzzleBlock(root);
                case PuzzleType.Cube:
                    return new PuzzleCube(root);
            }
            // Any type value without a case gives null.
            return null;
        }

        public IPuzzle(IPuzzleRoot root)
        {
            Root = root;
        }

        public double CalculatePosX(int index)
        {
            // Column is index modulo four; for index 6 and width 400, x is 2 * 100 = 200.
            return (index % 4) * (Root.PuzzleWidth / 4.0);
        }

        public double CalculatePosY(int index)
        {
            // Integer division gives the row, so index 6 is row 1.
            return (index / 4) * (Root.PuzzleHeight / 4.0);
        }

        public int CalculateIndex(Point pos)
        {
            var left = (Root.WindowWidth - Root.PuzzleWidth) / 2.0;
            var top = (Root.WindowHeight - Root.PuzzleHeight) / 2.0;

            int newX = -1;
            int newY = -1;

            // Strict comparisons make a point exactly on the border count as outside.
            if (pos.X > left && pos.X < Root.PuzzleWidth + left)
            {
                newX = (int)((pos.X - left) / (Root.PuzzleWidth / 4.0));
            }
            if (pos.Y > top && pos.Y < Root.PuzzleHeight + top)
            {
                newY = (int)((pos.Y - top) / (Root.PuzzleHeight / 4.0));
            }

            if (newX >= 0 && newY >= 0)
            {
                // Column 2, row 1 gives index 6.
                return newX + newY * 4;
            }

            return -1;
        }

        public PuzzleItem Get(int index)
        {
            // Gives null when no item has that index, including -1.
            return Root.Puzzles.FirstOrDefault(o => o.Index == index);
        }

        public virtual void ManipulationStarted(Point e)
        {

        }

        public virtual void ManipulationCompleted(Point e)
        {

        }

        public virtual void ManipulationUpdated(Point e)
        {

        }
    }
}
