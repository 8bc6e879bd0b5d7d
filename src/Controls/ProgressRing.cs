using DorreTor.Module;

namespace DorreTor.Controls
{
    /// <summary>
    /// 等待动画：程序的 WaitingProgress
    /// </summary>
    public class ProgressRing : WaitingProgress
    {
    }
}
