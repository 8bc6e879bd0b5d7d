/*
 * Runs one sixteen-tile picture puzzle on a page. The constructor builds the tiles and one shared
 * storyboard, loads a single image for every tile face, picks a puzzle strategy by type and calls
 * Reset. Reset lays out a start order, asks the score service for the best result and starts a
 * countdown. When the countdown ends, the game and a half-second progress timer start, and in
 * replay mode recorded moves are played back one at a time. Mouse input goes to the strategy, and
 * each finished tile animation checks for a win.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DorreTor.Api;
using DorreTor.Module;

namespace DorreTor.Game
{
    /// <summary>
    /// 拼图Page
    /// </summary>
    public sealed partial class PuzzlePage : IPuzzleRoot, INotifyPropertyChanged
    {
        /// <summary>
        /// _replay is readonly and set once from the info, so a page stays in either replay or
        /// normal mode for its whole life.
        /// </summary>
        bool IsReplay { get { return _replay != null; } }

        #region 结构

        public PuzzlePage(PuzzleInfo info)
        {
            // Order matters here: Puzzles must be filled before PuzzleBase.Create and Reset use
            // them, and _puzzle must exist before the image loop reads BlockMode.
            InitializeComponent();

            _sound = new Sound(Media);
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            _timer.Tick += _timer_Tick;

            // Sixteen tiles, indexed 0..15, to match Shuffle(0, 16) and the "/16" shown in the
            // progress text.
            Puzzles = new List<PuzzleItem>(16);
            _story = new Storyboard();
            _story.Completed += StoryCompleted;
            // Every tile's X and Y animation lives in one storyboard, so StartAnim moves all tiles
            // together and Completed fires once for the whole set.
            for (var i = 0; i < 16; i++)
            {
                // The constructor index is the tile's identity; Reset later uses a shuffled value
                // as an index into Puzzles to pick which tile goes to which slot.
                var puzzle = new PuzzleItem(i);
                _story.Children.Add(puzzle.AnimX);
                _story.Children.Add(puzzle.AnimY);
                CanvasRoot.Children.Add(puzzle.Canvas);
                Puzzles.Add(puzzle);
            }
            
            PuzzleRoot.MouseDown += PuzzleRoot_MouseDown;
            PuzzleRoot.MouseMove += PuzzleRoot_MouseMove;
            PuzzleRoot.MouseUp += PuzzleRoot_MouseUp;
            PuzzleRoot.SizeChanged += PuzzleRoot_SizeChanged;

            DataContext = this;

            /* 长按 */
            _longPressTimer = new DispatcherTimer{Interval = TimeSpan.FromSeconds(1)};
            // One second after a press that has not moved more than 10 units, LongPressTimerTick
            // hides the tiles and shows the whole picture until the mouse is released.
            _longPressTimer.Tick += LongPressTimerTick;

            _info = info;
            // A null result means normal play, which IsReplay reports as false.
            _replay = _info.ReplayData();

            _puzzle = PuzzleBase.Create(this, (PuzzleType)info.Type);
            var fi = new FileInfo(Path.Combine(Folder.SettingsFolder, "puzzle.jpg"));
            var backend = new BitmapImage();

            using (Stream stream = Common.ConvertFileToMemory(fi.FullName))
            {
                backend.BeginInit();
                // OnLoad makes EndInit decode the whole picture, so the stream can be disposed
                // when the using block ends; Freeze lets the one bitmap be shared by all tile
                // images and the background.
                backend.CacheOption = BitmapCacheOption.OnLoad;
                backend.StreamSource = stream;
                backend.EndInit();
                backend.Freeze();
            }

            for (int i = 0; i < Puzzles.Count; i++)
            {
                PuzzleItem puzzle = Puzzles[i];

                // In block mode the last tile, index 15, gets a black background and no picture.
                if (i == Puzzles.Count - 1 && _puzzle.BlockMode)
                {
                    puzzle.BackBorder.Background = new SolidColorBrush(Colors.Black);
                }
                else puzzle.Image.Source = backend;

                // Sizes come from the canvas's actual size, which may be 0 before the first layout
                // pass; PuzzleRoot_SizeChanged re-sizes every tile once PuzzleRoot has a real
                // size.
                Puzzles[i].Reset(PuzzleWidth, PuzzleHeight);
            }
            
            ImageBackground.Source = backend;
            

            Reset();

            Unloaded += PuzzlePage_Unloaded;
            Loaded += PuzzlePage_Loaded;
        }

        void PuzzlePage_Loaded(object sender, RoutedEventArgs e)
        {
            // While this page is shown, App.Root.IsMove is off and User is hidden; the Unloaded
            // handler restores both.
            App.Root.IsMove = false;
            App.Root.User.Visibility = Visibility.Collapsed;
        }

        void PuzzlePage_Unloaded(object sender, RoutedEventArgs e)
        {
            // With _replaying cleared, the next Replay call returns at once, so the chain of
            // delayed moves ends after this page leaves.
            _replaying = false;
            _timer.Stop();
            DorreTor.Game.Puzzle.destroy();

            App.Root.IsMove = true;
            App.Root.User.Visibility = Visibility.Visible;
        }

        void LongPressTimerTick(object sender, EventArgs e)
        {
            // Stopping makes the preview fire once per press; PuzzleRoot_MouseUp hides the picture
            // and shows the tiles again.
            _longPressTimer.Stop();
            
            CanvasRoot.Visibility = Visibility.Hidden;
            ImageBackground.Opacity = 1;
        }

        #endregion

        #region 倒计时

        /// <summary>
        /// The storyboard is looked up in CountDownGrid's resources on every access.
        /// </summary>
        Storyboard CountDownStoryboard { get { return CountDownGrid.FindResource<Storyboard>("CountDownStoryboard"); } }

        void CountDownStoryboardOnCompleted(object sender, EventArgs eventArgs)
        {
            // Countdown trace for normal play: Reset sets 4 (title "3"); the completions then give
            // 3 ("2"), 2 ("1") and 1 ("Go"), and the one after that reaches 0 and starts the game.
            // Replay starts at 1, so only "Go" is shown.
            CountDown--;
            if (CountDown > 0)
            {
                CountDownSound();
                CountDownStoryboard.Begin();
            }
            else
            {
                IsCountDown = false;
                DorreTor.Game.Puzzle.start();
                _timer.Start();

                if (IsReplay)
                {
                    // Playback restarts at the first recorded step each time the countdown ends.
                    _replayIndex = 0;
                    _replaying = true;
                    Replay();
                }
            }
        }

        #endregion

        #region 算法

        /// <summary>
        /// Index into _replay.P of the next recorded step to play.
        /// </summary>
        int _replayIndex;
        /// <summary>
        /// Gate checked by Replay; it is set when playback starts and cleared when the page
        /// unloads.
        /// </summary>
        bool _replaying;
        /// <summary>
        /// Set when a win has been handled; Reset clears it.
        /// </summary>
        bool _finished;

        /// <summary>
        /// 乱数交换
        /// </summary>
        public int[] Shuffle(int min, int max)
        {
            // Slots below min keep their own index. Slots from min up get a random order: each
            // pick takes a random entry from the values not yet used.
            var result = new int[max];

            var temp = new int[max - min];
            for (int i = min; i < max; i++)
            {
                temp[i - min] = i;
            }

            var rand = new Random((int)DateTime.Now.Ticks);
            var len = max - min;

            for (int i = min; i < max; i++)
            {
                int index = rand.Next(len);
                result[i] = temp[index];

                // The chosen entry is removed by shifting the tail left; the stale copy left at
                // the end is never read because len shrinks.
                for (int j = index; j < temp.Length - 1; j++)
                {
                    temp[j] = temp[j + 1];
                }
                len--;
            }
            // Worked example with Shuffle(0, 4) drawing [0, 2, 1, 3]: at i = 0 the value is
            // swapped with slot 1, giving [2, 0, 1, 3]; at i = 3, the last slot, it is swapped
            // with slot 2, giving [2, 0, 3, 1].
            for (int i = 0; i < max; i++)
            {
                if (i < min)
                {
                    result[i] = i;
                    continue;
                }
                // A value left in its own slot is swapped with a neighbour, which leaves neither
                // slot holding its own index; for Shuffle(0, 16) no tile starts where it belongs.
                if (i == result[i])
                {
                    if (i == result.Length - 1)
                    {
                        int last = result[i];
                        result[i] = result[i - 1];
                        result[i - 1] = last;
                    }
                    else
                    {
                        int last = result[i];
                        result[i] = result[i + 1];
                        result[i + 1] = last;
                    }
                }
            }
            return result;
        }

        void Reset()
        {
            var values = Shuffle(0, 16);
            // In block mode the array goes to PuzzleBlock.MakeSolvable before it is used.
            if (_puzzle.BlockMode) PuzzleBlock.MakeSolvable(values);
            
            _finished = false;
            CountDown = 4;
            if (IsReplay)
            {
                CountDown = 1;
                // A replay takes its start order from the recording in place of the shuffle.
                values = _replay.I;
            }

            for (var i = 0; i < values.Length; i++)
            {
                // values[i] names the tile for slot i; for example, values[0] = 5 sends tile 5 to
                // slot 0.
                Puzzles[values[i]].MoveWithAnim(i);
            }
            DorreTor.Game.Puzzle.create(_info.Key, _info.Type, values);

            // Running the storyboard moves the tiles into place, and its Completed event leads to
            // CheckSucceeded.
            StartAnim();
            HttpPuzzleScore();

            IsCountDown = true;
            CountDownSound();
            CountDownStoryboard.Begin();
        }

        void Replay()
        {
            try
            {
                // Checked first on every step so that unloading the page, which clears _replaying,
                // stops the chain.
                if (!_replaying) return;

                if (_replayIndex >= _replay.P.Length)
                {
                    return;
                }

                // Each step holds the due time and two move arguments. For a step of [1500, 2, 3]
                // at a game time of 1200, the delay is 300, and then _puzzle.Move(2, 3) runs.
                int[] step = _replay.P[_replayIndex];
                Common.Delay(step[0] - DorreTor.Game.Puzzle.time(), () =>
                                {
                                    _puzzle.Move(step[1], step[2]);

                                    _replayIndex++;
                                    // Each step schedules the next only after its own move has
                                    // run, so moves replay in recorded order.
                                    Replay();
                                });
            }
            catch
            { }
        }
        
        #endregion

        #region 事件

        void PuzzleRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            foreach (var puzzle in Puzzles)
            {
                // Tiles are sized from PuzzleRoot's new size, and the storyboard is rerun so they
                // animate to the new layout.
                puzzle.Reset(e.NewSize.Width, e.NewSize.Height);
            }
            StartAnim();
        }

        void Update(string second = null)
        {
            // When second is given it is shown as the time; otherwise the game time in
            // milliseconds goes through Expansion.FormatTime.
            TextProgress.Text = string.Format("进度： {0}/{1}\n步数： {2}步\n时间： {3}", 
                DorreTor.Game.Puzzle.progress(), 16, DorreTor.Game.Puzzle.step(), second ?? Expansion.FormatTime(TimeSpan.FromMilliseconds(DorreTor.Game.Puzzle.time())));
        }

        void _timer_Tick(object sender, object e)
        {
            // The half-second timer refreshes the text only while the game reports it is playing.
            if (DorreTor.Game.Puzzle.playing()) Update();
        }

        public double PuzzleWidth { get { return CanvasRoot.ActualWidth; } }
        public double PuzzleHeight { get { return CanvasRoot.ActualHeight; } }
        private readonly PuzzleBase _puzzle;

        private readonly DispatcherTimer _timer;
        private readonly Storyboard _story;
        private readonly Sound _sound;
        private readonly PuzzleInfo _info;
        private readonly PuzzleReplay _replay;
        private readonly DispatcherTimer _longPressTimer;
        void PuzzleRoot_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _longPressTimer.Stop();
            // A release that ends a long-press preview (canvas hidden) is not passed to the
            // strategy as a completed move.
            if (CanvasRoot.Visibility == Visibility.Visible)
            {
                _puzzle.ManipulationCompleted(e.GetPosition(PuzzleRoot));
            }
            ImageBackground.Opacity = 0;
            CanvasRoot.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Position of the last press; a drag of more than 10 units from it cancels the long press.
        /// </summary>
        private Point _point;
        void PuzzleRoot_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point point = e.GetPosition(PuzzleRoot);
                if ((_point - point).Length > 10)
                {
                    _longPressTimer.Stop();
                }

                // Updates go to the strategy on every move with the left button down, even when
                // the preview is showing.
                _puzzle.ManipulationUpdated(point);
            }
        }

        void PuzzleRoot_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Point point = e.GetPosition(PuzzleRoot);
            _point.X = point.X;
            _point.Y = point.Y;

            // Stop then Start restarts the full one-second interval for each press.
            _longPressTimer.Stop();
            _longPressTimer.Start();

            _puzzle.ManipulationStarted(point);
        }

        private void StoryCompleted(object sender, object e)
        {
            // Runs after every storyboard run, including reruns caused by resizing.
            if (CheckSucceeded()) Update();
        }
        #endregion

        #region IPuzzleRoot 成员

        public IList<PuzzleItem> Puzzles { get; set; }

        public void Step(int x, int y)
        {
            DorreTor.Game.Puzzle.record(x, y);
        }

        public void StartAnim()
        {
            _story.Begin();
        }

        bool CheckSucceeded()
        {
            // A won game stays succeeded until Reset, so a later animation (e.g. after a resize) does
            // not finish it again.
            if (_finished || !DorreTor.Game.Puzzle.succeed()) return false;
            // Once a win is reached, this flag blocks a second win report until Reset clears it.
            _finished = true;

            DorreTor.Game.Puzzle.pause();

            _sound.PlayWinner();

            // A replay shows the recorded time from the info in seconds; live play shows the game
            // time in milliseconds.
            var second = IsReplay ? Expansion.FormatTime(TimeSpan.FromSeconds(_info.Time))
                            : Expansion.FormatTime(TimeSpan.FromMilliseconds(DorreTor.Game.Puzzle.time()));
            Update(second);

            // Live play with a key posts the score and returns at once; the result dialog appears
            // from the response callback.
            if (!IsReplay && !string.IsNullOrWhiteSpace(_info.Key))
            {
                Busy = true;


                string data = "play=" + Uri.EscapeDataString(DorreTor.Game.Puzzle.score());

                Http.Post(_info.SetScoreUrl, data, html =>
                {
                    // If the response does not parse, Busy is cleared but no dialog is shown and
                    // the page stays.
                    ApiGame game = JsonParser.Parse<ApiGame>(html);

                    Common.Echo(game);
                    Busy = false;
                    if (game != null)
                    {
                        string str = string.Format("已有{0}人次玩过\n时间： {1}\n步数： {2}步", 
                            game.headcount, second, DorreTor.Game.Puzzle.step());
                        if (!string.IsNullOrWhiteSpace(game.rank))
                        {
                            str += string.Format("\n排名： {0}", game.rank);
                        }
                        if (!string.IsNullOrWhiteSpace(game.notice))
                        {
                            str += "\n" + game.notice;
                        }
                        str += "\n要重新开始吗?";

                        if (MessageBox.Show(str, "恭喜你完成了", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            Reset();
                        }
                        else if (NavigationService != null) NavigationService.GoBack();
                    }
                });

                return true;
            }

            // The finished game ends before the question, so a restart keeps the game Reset creates.
            _timer.Stop();
            // The step count is read before destroy so the message shows this game's count.
            var step = DorreTor.Game.Puzzle.step();
            DorreTor.Game.Puzzle.destroy();
            if (MessageBox.Show(
                string.Format("时间： {0}\n步数： {1}步", second, step),
                IsReplay ? "复盘完成" : "恭喜你完成了", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Reset();
            }
            else if (NavigationService != null) NavigationService.GoBack();

            return true;
        }

        private bool _busy;

        /// <summary>
        /// Raises a change notice on every set, even when the value is unchanged.
        /// </summary>
        public bool Busy
        {
            get { return _busy; }
            set
            {
                _busy = value;
                OnPropertyChanged("Busy");
            }
        }

        private bool _isCountDown;

        /// <summary>
        /// Each unit is added once the total reaches it, using that unit's component. For 1 hour
        /// and 5 seconds this gives "1小时0分5秒"; anything under one second gives "0秒".
        /// </summary>
        public static string FormatTime(TimeSpan span)
        {
            string fmt = string.Empty;

            if (span.TotalDays >= 1)
                fmt += span.Days + "天";
            if (span.TotalHours >= 1)
                fmt += span.Hours + "小时";
            if (span.TotalMinutes >= 1)
                fmt += span.Minutes + "分";
            if (span.TotalSeconds >= 1)
                fmt += span.Seconds + "秒";
            if (string.IsNullOrEmpty(fmt)) fmt = @"0秒";
            return fmt;
        }

        #endregion

        #region 属性变更

        public bool IsCountDown
        {
            get { return _isCountDown; }
            set { SetProperty(ref _isCountDown, value, "IsCountDown"); }
        }

        int _countDown;

        public int CountDown
        {
            get { return _countDown; }
            set
            {
                // CountDownTitle depends on CountDown, so its notice is raised only when the count
                // actually changes.
                if (SetProperty(ref _countDown, value, "CountDown"))
                    OnPropertyChanged("CountDownTitle");
            }
        }

        public void CountDownSound()
        {
            // Zero or below is silent, above 1 plays the tick sound, and exactly 1 plays the go
            // sound, matching CountDownTitle.
            if (CountDown <= 0) return;

            if (CountDown > 1)
            {
                _sound.PlayCd();
            }
            else
            {
                _sound.PlayGo();
            }
        }

        public string CountDownTitle
        {
            get
            {
                // 4 shows "3" and 2 shows "1"; 1 shows "Go" and 0 shows an empty string.
                if (CountDown > 1)
                    return (CountDown - 1).ToString();
                return CountDown > 0 ? "Go" : string.Empty;
            }
        }

        #endregion

        #region Props...

        public event PropertyChangedEventHandler PropertyChanged;
        private bool SetProperty<T>(ref T storage, T value, string propertyName)
        {
            // Returns whether the value changed, so callers can raise dependent notices only on a
            // real change.
            if (Equals(storage, value))
            {
                return false;
            }

            storage = value;
            if (propertyName != null) OnPropertyChanged(propertyName);
            return true;
        }

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void HttpPuzzleScore()
        {
            // Without an image key there is no score lookup, and TextRank keeps whatever it had.
            if (string.IsNullOrWhiteSpace(_info.Key)) return;

            string data = "client_id=1004";
            data += "&image_id=" + Uri.EscapeDataString(_info.Key);
            data += "&play_type=" + _info.Type;

            Http.Post(_info.GetScoreUrl, data, html =>
            {
                ApiGame game = JsonParser.Parse<ApiGame>(html);

                if (game == null) return;

                var lines = new List<string> { "最好成绩" };

                if (!string.IsNullOrWhiteSpace(game.nickname))
                {
                    lines.Add(string.Format("最棒玩家：{0}", game.nickname));
                }
                if (!string.IsNullOrWhiteSpace(game.best_step))
                {
                    lines.Add(string.Format("使用步数：{0}步", game.best_step));
                }
                if (!string.IsNullOrWhiteSpace(game.best_time))
                {
                    lines.Add(string.Format("最短时间：{0}秒", game.best_time));
                }
                if (!string.IsNullOrWhiteSpace(game.error))
                {
                    lines.Add(game.error);
                }

                // If the response had none of the fields, only the header remains, so an
                // invitation line is added.
                if (lines.Count == 1) lines.Add("请你来完成！");

                TextRank.Text = string.Join("\n", lines);
            });
        }

        public void PlaySound(Sound.SoundType type)
        {
            // Lets code that holds the IPuzzleRoot play sounds through this page's Sound.
            _sound.Play(type);
        }

        #endregion

        #region IPuzzleRoot

        /// <summary>
        /// Passes the page's window size through the interface.
        /// </summary>
        double IPuzzleRoot.WindowWidth { get { return WindowWidth; } }

        double IPuzzleRoot.WindowHeight { get { return WindowHeight; } }
        #endregion
    }
}
