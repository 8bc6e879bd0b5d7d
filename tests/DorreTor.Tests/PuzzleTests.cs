using System;
using System.Linq;
using DorreTor.Game;
using Xunit;

namespace DorreTor.Tests
{
    /// <summary>
    /// Replays in the form the engine's score() writes them, and the game rules that run without WPF.
    /// </summary>
    public class PuzzleTests
    {
        /// <summary>
        /// The 16 starting tiles, then per move x, y and the time in ms, little-endian.
        /// </summary>
        static string Replay(int[] start, params int[][] moves)
        {
            var bytes = start.Select(o => (byte)o).ToList();
            foreach (var m in moves)
            {
                bytes.AddRange(new[] { (byte)m[0], (byte)m[1], (byte)m[2], (byte)(m[2] >> 8), (byte)(m[2] >> 16), (byte)(m[2] >> 24) });
            }
            return Convert.ToBase64String(bytes.ToArray());
        }

        /// <summary>
        /// Moves the black tile (15) into each given slot in turn, as sliding does.
        /// </summary>
        static int[] Slide(params int[] slots)
        {
            var values = Enumerable.Range(0, 16).ToArray();
            foreach (var slot in slots)
            {
                var black = Array.IndexOf(values, 15);
                values[black] = values[slot];
                values[slot] = 15;
            }
            return values;
        }

        [Fact]
        public void ReplayGivesTheStartLayoutAndEachMoveAsTimeXY()
        {
            var start = new[] { 1, 0, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 15, 14 };
            var replay = PuzzleReplay.From(Replay(start, new[] { 0, 1, 70000 }, new[] { 14, 15, 16777473 }));
            Assert.Equal(start, replay.I);
            Assert.Equal(2, replay.P.Length);
            Assert.Equal(new[] { 70000, 0, 1 }, replay.P[0]);
            Assert.Equal(new[] { 16777473, 14, 15 }, replay.P[1]);

            Assert.Empty(PuzzleReplay.From(Replay(start)).P);
            // No replay: PuzzlePage plays a normal game.
            Assert.Null(PuzzleReplay.From(null));
            Assert.Null(PuzzleReplay.From(" "));
        }

        [Fact]
        public void MakeSolvableKeepsASlidableLayoutAndMendsAnUnslidableOne()
        {
            foreach (var reached in new[] { Slide(14, 10, 9), Slide(14, 13, 12, 8, 4, 0) })
            {
                var kept = (int[])reached.Clone();
                PuzzleBlock.MakeSolvable(kept);
                Assert.Equal(reached, kept);

                // Two picture tiles swapped cannot be reached by sliding: they are swapped back.
                var first = reached[0] == 15 ? 1 : 0;
                var unreachable = (int[])reached.Clone();
                unreachable[first] = reached[first + 1];
                unreachable[first + 1] = reached[first];
                PuzzleBlock.MakeSolvable(unreachable);
                Assert.Equal(reached, unreachable);
            }
        }

        [Fact]
        public void TheServersTypeNumberPicksTheGame()
        {
            Assert.IsType<PuzzleSwap>(PuzzleBase.Create(null, (PuzzleType)1));
            Assert.IsType<PuzzleCube>(PuzzleBase.Create(null, (PuzzleType)2));
            Assert.IsType<PuzzleBlock>(PuzzleBase.Create(null, (PuzzleType)3));
            // 0 leaves the choice to PuzzleReady.
            Assert.Null(PuzzleBase.Create(null, (PuzzleType)0));
        }
    }
}
