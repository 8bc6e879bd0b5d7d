using System.Collections.Generic;

namespace DorreTor.Game
{
    /// <summary>
    /// 拼图宿主：拼图模式（PuzzleBase）通过它取得尺寸、图块，记录步骤、播放动画和声音
    /// </summary>
    public interface IPuzzleRoot
    {
        double PuzzleWidth { get; }
        double PuzzleHeight { get; }
        double WindowWidth { get; }
        double WindowHeight { get; }

        /// <summary>
        /// 图块，按编号（在图片中的位置）排列
        /// </summary>
        IList<PuzzleItem> Puzzles { get; }

        /// <summary>
        /// 记录一步，参数与 PuzzleBase.Move 相同
        /// </summary>
        void Step(int x, int y);

        /// <summary>
        /// 把图块动画到各自 Index 的位置
        /// </summary>
        void StartAnim();

        void PlaySound(Sound.SoundType type);
    }
}
