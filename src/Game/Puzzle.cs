/*
 * Declares bindings to native puzzle-game functions and decodes base64 replay data. Puzzle exposes
 * calls to create, start, pause and destroy a game, send moves, and read its state, progress,
 * steps, time and score. PuzzleReplay turns a base64 string into a 16-value header and a list of
 * three-int records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace DorreTor.Game
{
    /// <summary>
    /// No function takes a handle or returns one, so the current game's state is kept inside the
    /// native library between calls.
    /// </summary>
    public class Puzzle
    {
        //创建游戏
        //拼图密钥，拼图模式，拼图棋盘
        [DllImport("WebPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void create(String key, int type, int[] board);

        //销毁游戏
        [DllImport("WebPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void destroy();

        //开始游戏
        [DllImport("WebPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void start();

        //暂停游戏
        [DllImport("WebPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void pause();

        //移动指令
        [DllImport("WebPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void record(int x, int y);

        //游戏状态
        [DllImport("WebPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool playing();

        //游戏是否成功解开
        [DllImport("WebPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool succeed();

        //拼图进度(百分比)
        [DllImport("WebPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int progress();

        //拼图进度(步数)
        [DllImport("WebPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int step();

        //使用时间
        [DllImport("WebPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int time();

        //游戏评分
        [DllImport("WebPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern String score();
    }

    public class PuzzleReplay
    {
        /// <summary>
        /// Holds the 16 header bytes, each widened to an int from 0 to 255.
        /// </summary>
        public int[] I { get; private set; }
        /// <summary>
        /// Each entry is a three-int array decoded from one 6-byte record, in the order built
        /// inside From.
        /// </summary>
        public int[][] P { get; private set; }
        public static PuzzleReplay From(string base64)
        {
            // Null, empty or whitespace input returns null, while other text that is not valid
            // base64 makes Convert.FromBase64String throw a FormatException.
            if (string.IsNullOrWhiteSpace(base64)) return null;
            byte[] r;
            int[] i;
            List<int[]> p;
            using(var ms = new System.IO.MemoryStream(Convert.FromBase64String(base64)))
            {
                r = new byte[16];
                // If the data is shorter than 16 bytes, the unread slots of r stay zero.
                ms.Read(r, 0, 16);
                i = r.Select(o => o & 255).ToArray();
                p = new List<int[]>();
                var b = new byte[6];
                // The loop ends when Read returns 0 at the end of the stream.
                while(ms.Read(b, 0, 6) > 0)
                {
                    // Bytes 2 to 5 form a little-endian int that comes first, followed by bytes 0
                    // and 1. For example, bytes 3,1,0x10,0x27,0,0 give 0x10 + (0x27<<8) = 10000,
                    // so the record is [10000, 3, 1].
                    var n = new[] {
                        (b[2] & 255) 
                        + ((b[3] & 255) << 8)
                        + ((b[4] & 255) << 16)
                        + ((b[5] & 255) << 24),
                        (b[0] & 255),
                        (b[1] & 255)
                    };
                    p.Add(n);
                }
            }
            return new PuzzleReplay
            {
                I = i,
                P = p.ToArray()
            };
        }
    }
}
