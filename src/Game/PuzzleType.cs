namespace DorreTor.Game
{
    /// <summary>
    /// 拼图类型，数值即服务器的 type / play_type
    /// </summary>
    public enum PuzzleType
    {
        /// <summary>
        /// 交换式
        /// </summary>
        Swap = 1,

        /// <summary>
        /// 魔方式
        /// </summary>
        Cube = 2,

        /// <summary>
        /// 华容道式
        /// </summary>
        Block = 3
    }
}
