/*
 * Describes one puzzle game: the picture to download, the mode, the replay data and which score
 * endpoints to use. The chainable Match and PType set the event flag and the mode before Go is
 * called. Go downloads the picture to a fixed file and then opens either the mode picker or the
 * puzzle page. The URL properties read App.CurrentApp.Api on every access and pick the event
 * endpoints once Match has been called.
 */
using System;
using System.IO;
using DorreTor.Module;

namespace DorreTor.Game
{
    /// <summary>
    /// 一局拼图：图片、类型、复盘数据和成绩地址
    /// </summary>
    public class PuzzleInfo
    {
        /// <summary>
        /// Read only by Go, as the source of the download.
        /// </summary>
        private readonly string _imageUrl;

        /// <summary>
        /// 活动（有奖拼图）的成绩记在活动里
        /// </summary>
        private bool _match;

        public PuzzleInfo(string key, string imageUrl)
        {
            this.Key = key;
            this._imageUrl = imageUrl;
        }

        /// <summary>
        /// 拼图类型（PuzzleType 的值），0 表示由玩家在 PuzzleReady 里选择
        /// </summary>
        public int Type { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// 复盘数据（base64），见 PuzzleReplay
        /// </summary>
        public string Replay { get; set; }

        /// <summary>
        /// 复盘记录的用时（秒）
        /// </summary>
        public int Time { get; set; }

        /// <summary>
        /// 图片的 key，空时不查询也不提交成绩
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        /// 查询最好成绩，POST client_id、image_id、play_type
        /// </summary>
        public string GetScoreUrl
        {
            get
            {
                var puzzle = App.CurrentApp.Api.game.puzzle;
                // Before Match is called this returns the ordinary endpoint; after it, the event's
                // endpoint.
                return this._match ? puzzle.@event.get_score : puzzle.get_score;
            }
        }

        /// <summary>
        /// 提交成绩，POST play=引擎的 score()
        /// </summary>
        public string SetScoreUrl
        {
            get
            {
                var puzzle = App.CurrentApp.Api.game.puzzle;
                return this._match ? puzzle.@event.set_score : puzzle.set_score;
            }
        }

        /// <summary>
        /// 作为活动的比赛
        /// </summary>
        public PuzzleInfo Match()
        {
            // Only the flag changes. Returning this allows chains such as new PuzzleInfo(key,
            // url).Match().PType(PuzzleType.Cube).
            this._match = true;
            return this;
        }

        public PuzzleInfo PType(PuzzleType type)
        {
            this.Type = (int)type;
            return this;
        }

        /// <summary>
        /// 没有复盘数据时为 null
        /// </summary>
        public PuzzleReplay ReplayData()
        {
            return PuzzleReplay.From(this.Replay);
        }

        /// <summary>
        /// 下载图片到 puzzle.jpg，然后打开选择页（未指定类型）或拼图页；done 在下载结束后调用
        /// </summary>
        public void Go(Action done)
        {
            // Every game writes the same file, so each download replaces the previous picture.
            var file = Path.Combine(Folder.SettingsFolder, "puzzle.jpg");
            Common.SaveImageFromUrl(this._imageUrl, file, succeeded =>
            {
                // done runs before the success check, so the caller's own cleanup also happens
                // when the download fails.
                if (done != null) done();
                if (!succeeded)
                {
                    Toast.Show("图片下载失败，请稍后重试。");
                    return;
                }

                // Type 0 is the default when PType was never called, and it lets the player
                // choose. Any other value, such as 3 from PType(PuzzleType.Block), opens the
                // puzzle page directly.
                if (this.Type == 0)
                    App.NavigationWindow.Navigate(new PuzzleReady(this));
                else
                    App.NavigationWindow.Navigate(new PuzzlePage(this));
            });
        }
    }
}
