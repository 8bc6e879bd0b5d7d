/*
 * Provides the shared base for a flip-card memory page on an 8 by 5 grid of 40 cells holding 20
 * pairs. Once the page loads, left-button releases on the subclass's GameCanvas are sent to the
 * abstract Click, and Reset is called to build the board. Subclasses map clicks to cards through
 * GetCardFromPosition and drive a Timing through Create, Start and Step, which keeps the window
 * title showing elapsed time and step count. Create must run before Start; otherwise Start does
 * nothing and Time returns 0. Succeeded stops the title refresh, posts time, clicks and mode to
 * the score service, and offers a restart or a return to the previous page.
 */
namespace DorreTor.Game.FlipCard
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using DorreTor.Module;

    public abstract class FlipCard : Module.CustomPageEx
    {
        /// <summary>
        /// Seeded from the clock ticks cast to int; subclasses use it as a shuffle key for pictures
        /// and cells.
        /// </summary>
        protected readonly Random Random = new Random((int) DateTime.Now.Ticks);
        protected readonly List<Card> Cards;
        protected readonly Storyboard Story;
        private Timing _timing;
        /// <summary>
        /// Succeeded cancels this to stop the once-a-second title refresh, and UpTask replaces it
        /// when it finds it cancelled.
        /// </summary>
        private CancellationTokenSource _timingToken;

        protected FlipCard()
        {
            _timingToken = new CancellationTokenSource();
            Cards = new List<Card>();
            Story = new Storyboard();
            Loaded += FlipCard_Loaded;
        }

        public abstract void Click(double x, double y);
        public abstract void Reset();
        public abstract int Type();
        public abstract Canvas GameCanvas { get; }

        public static int Column => 8;

        public static int Row => 5;

        public static int Sum => Column*Row;

        public static int Count => Sum/2;

        /// <summary>
        /// Cell size follows the canvas's current rendered size, so it only has meaning after
        /// layout; an 800 px wide canvas gives 100 px columns.
        /// </summary>
        protected double ItemWidth => GameCanvas.ActualWidth/Column;
        protected double ItemHeight => GameCanvas.ActualHeight/Row;

        private void GameCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var point = e.GetPosition((UIElement) sender);
            if (e.ChangedButton == MouseButton.Left)
            {
                Click(point.X, point.Y);
            }
        }

        private void FlipCard_Loaded(object sender, RoutedEventArgs e)
        {
            // GameCanvas is reached through the subclass, so the click handler is attached and the
            // first board built from the page's Loaded event.
            GameCanvas.MouseUp += GameCanvas_MouseUp;
            Reset();
        }

        protected void GoReset(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        protected void Succeeded()
        {
            _timingToken.Cancel();
            // Timing reports milliseconds, truncated here to whole seconds; 95400 ms gives 95.
            var second = (int) (_timing.Time()/1000L);
            var step = _timing.Step();
            var queries = new List<string>
                       {
                           $"time={second}",
                           $"click={step}",
                           $"type={Type()}"
                       };
            // The body is form-encoded, for example time=95&click=60&type=2, and the reply is
            // handled by the callback below.
            Http.Post(App.CurrentApp.Api.game.flipcard.set_score, string.Join("&", queries),
            json =>
            {
                var item = JsonParser.Parse<Api.ApiGame>(json);
                var text = $"你的成绩：{TimeSpan.FromSeconds(second).FormatTime()}({step}步)";
                // Rank and notice lines are appended only when the reply parses and those fields
                // are non-blank; otherwise only the score line is shown.
                if (item != null)
                {
                    if (!string.IsNullOrWhiteSpace(item.rank))
                    {
                        text += $"\n你的排名：{item.rank}";
                    }
                    if (!string.IsNullOrWhiteSpace(item.notice))
                    {
                        text += $"\n{item.notice}";
                    }
                }
                text += "\n重来选择是，退出选择否。";                
                // Yes rebuilds the board through Reset, and No leaves the page by navigating back.
                if (MessageBox.Show(text, "翻牌游戏", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Reset();
                    return;
                }
                App.NavigationWindow.GoBack();
            });
        }

        protected string GetTemplate()
        {
            // The template is read from the resources once, then cached in a static field shared
            // by every page instance.
            if (string.IsNullOrWhiteSpace(_template))
            {
                var manager = new System.Resources.ResourceManager(typeof(Properties.Resources));
                _template = manager.GetString("templete");
            }
            return _template;
        }

        public static string GetFlipCardFolder()
        {
            var folder = Path.Combine(Module.Folder.TempFolder, "flipcard");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }

        public static string[] GetFlipCardFiles()
        {
            // Returns every file in the folder with no extension filter; subclasses load each one
            // as a picture.
            return Directory.GetFiles(GetFlipCardFolder());
        }

        protected Card GetCardFromPosition(double x, double y)
        {
            // Truncating division maps a point to its cell. On an 800 by 500 canvas, (250, 130)
            // gives column 2, row 1 and index 1*8+2 = 10. Null is returned when no card currently
            // holds that index.
            var column = (int) (x/ItemWidth);
            var row = (int) (y/ItemHeight);
            var index = row*Column + column;
            return Cards.FirstOrDefault(o => o.Index() == index);
        }

        private void Update()
        {
            if (_timing != null)
            {
                // The mode label is picked by Type() == 2 and is followed by the elapsed time and
                // the step count.
                Title = $"{(Type() == 2 ? "无尽" : "经典")}模式({TimeSpan.FromMilliseconds(_timing.Time()).FormatTime()}, {_timing.Step()}步)";
            }
        }

        protected void Create()
        {
            _timing = new Timing().Create();
        }

        protected void Start()
        {
            // Without a prior Create there is nothing to time, so the refresh loop is not started.
            if (_timing == null)
            {
                return;
            }
            _timing.Start();
            UpTask();
        }

        protected long Time()
        {
            return _timing?.Time() ?? 0L;
        }

        protected void Step()
        {
            // Refreshes the title at once, so the new step count does not wait for the next
            // one-second tick.
            _timing?.Step(1);
            Update();
        }

        private void UpTask()
        {
            try
            {
                // A token already cancelled by Succeeded would stop this loop at once, so a fresh
                // one is made before rescheduling.
                if (_timingToken.IsCancellationRequested)
                {
                    _timingToken = new CancellationTokenSource();
                }
                Update();
                // Passing itself to Common.Delay with 1000 ms under the current token is what
                // makes the title refresh repeat.
                Common.Delay(1000, _timingToken.Token, UpTask);
            }
            catch (OperationCanceledException)
            {
            }
        }

        private static string _template;
    }
}
