/*
 * Code-behind of the puzzle rules view; it only loads its markup.
 */
namespace DorreTor.Game
{
    /// <summary>
    /// 拼图玩法说明
    /// </summary>
    public partial class PuzzleHelper
    {
        public PuzzleHelper()
        {
            InitializeComponent();
        }
    }
}
