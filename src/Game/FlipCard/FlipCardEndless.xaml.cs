/*
 * Runs the endless mode of the flip-card game, where pairs of pictures keep arriving on the board
 * and matched pairs leave it. Reset loads Count random pictures from the flip-card folder, creates
 * two hidden cards per picture, restarts the timer and starts the Add loop. Every 8 seconds, that
 * loop places a few random pairs on free cells. _positions holds the free cell indices and _pools
 * holds the picture numbers not on the board; Add takes from both and Hide gives back to both.
 * Click uncovers and compares two cards, and Close covers them again 2 seconds after the latest
 * click. The game ends through Succeeded once Add can no longer fit a batch.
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
    using System.Windows.Media.Imaging;
    using DorreTor.Module;

    public sealed partial class FlipCardEndless
    {
        /// <summary>
        /// Milliseconds between the batches placed by Add.
        /// </summary>
        private const int TimeTick = 8000;
        /// <summary>
        /// Base number of pairs per batch; Add raises it as play time grows.
        /// </summary>
        private const int Push = 3;

        /// <summary>
        /// Free cell indices in the range 0 to Sum-1, kept in no fixed order.
        /// </summary>
        private List<int> _positions = new List<int>();
        /// <summary>
        /// Picture numbers in the range 0 to Count-1 whose cards are not on the board.
        /// </summary>
        private List<int> _pools = new List<int>();
        /// <summary>
        /// First card of the current pick, or null when nothing is picked.
        /// </summary>
        private Card _last;        
        /// <summary>
        /// Reset cancels this to stop the Add loop and any pending Hide callbacks left from the
        /// previous board.
        /// </summary>
        private CancellationTokenSource _token = new CancellationTokenSource();
        /// <summary>
        /// Holds only the latest click's 2-second cover timer; Close cancels the previous one
        /// before starting a new one.
        /// </summary>
        private CancellationTokenSource _closeToken;             

        public FlipCardEndless()
        {            
            InitializeComponent();
        }

        public override int Type()
        {
            return 2;
        }

        public override Canvas GameCanvas => Root;

        public override void Reset()
        {
            Cards.Clear();
            Story.Stop();
            Story.Children.Clear();
            GameCanvas.Children.Clear();


            var template = GetTemplate();
            var files = GetFlipCardFiles();
            // Shuffles by a random sort key and keeps Count files. The folder needs at least Count
            // files, because list[i] is read for each picture below.
            var list = files.OrderBy(o => Random.Next(files.Length)).Take(Count).ToList();

            _positions.Clear();
            var pool = new List<int>();
            for (var i = 0; i < Sum; i++)
            {
                // i/2 yields 0,0,1,1,...,19,19, so card i gets picture i/2 and each picture has
                // exactly two cards.
                pool.Add(i/2);
                _positions.Add(i);
            }

            _pools.Clear();
            var bitmaps = new List<BitmapImage>(Count);

            for (var i = 0; i < Count; i++)
            {
                var image = new BitmapImage();
                using (var stream = Common.ConvertFileToMemory(list[i]))
                {
                    image.BeginInit();
                    // OnLoad reads the whole image before the stream is disposed, and Freeze makes
                    // the bitmap read-only so both cards of a pair can share it.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                    image.Freeze();
                }
                bitmaps.Add(image);
                _pools.Add(i);
            }
            _last = null;
            Cards.Clear();
            // Stops the previous board's Add loop and Hide callbacks; the Add call below makes a
            // new token.
            _token.Cancel();
            for (var i = 0; i < Sum; i++)
            {
                var no = pool[i];
                // Every card starts hidden with no cell; Add later assigns it a cell and shows it.
                Cards.Add(Card.Create<CardEndless>(template, ItemWidth, ItemHeight).In(GameCanvas).In(Story).No(no).Hide().Bitmap(bitmaps[no]));
            }
            Create();
            Start();
            Add();
        }

        private void Add()
        {
            // The batch grows by one pair every 3 minutes and is capped at Count/2. At 7 minutes
            // (420000 ms), it is 3 + 2 = 5 pairs.
            var push = Math.Min(Push + (int) (Time()/180000L), Count/2);
            // When a full batch no longer fits in the free cells or pictures, the board counts as
            // full and the game ends.
            if (_positions.Count < push*2 || _pools.Count < push)
            {
                Succeeded();
                return;
            }
            // Normally push pairs are placed, with one more when almost every picture is free. At
            // the start, with 20 free and push 3, max = 20-20+3+1 = 4; with 15 free it stays at 3.
            var max = Math.Max(_pools.Count - Count + push + 1, push);

            _positions = _positions.OrderBy(o => Random.Next(_positions.Count)).ToList();
            _pools = _pools.OrderBy(o => Random.Next(_pools.Count)).ToList();

            var pair = new List<Card>();
            // The pre-decrement makes the body run exactly max times.
            while (--max >= 0)
            {
                if (_positions.Count < 2 || _pools.Count < 1)
                {
                    break;
                }
                var index = _positions[0];
                _positions.RemoveAt(0);
                var other = _positions[0];
                _positions.RemoveAt(0);
                var no = _pools[0];
                _pools.RemoveAt(0);
                pair.Clear();
                // Reset gives every picture number two cards; any other count stops the batch.
                pair.AddRange(Cards.Where(card => card.No() == no));
                if (pair.Count != 2)
                {
                    break;
                }
                // A cell index maps to column index%Column and row index/Column; index 21 goes to
                // column 5, row 2.
                pair[0].Index(index).Show().Move(index%Column, index/Column);
                pair[1].Index(other).Show().Move(other%Column, other/Column);
            }
            Story.Begin();
            try
            {
                if (_token.IsCancellationRequested)
                {
                    // Reset leaves the token cancelled, so the first Add after it makes a fresh
                    // token before scheduling.
                    _token = new CancellationTokenSource();
                }
                // Rescheduling itself through Common.Delay every TimeTick under _token is what
                // keeps batches coming.
                Common.Delay(TimeTick, _token.Token, Add);
            }
            catch (OperationCanceledException)
            {
            }                      
        }

        /// <summary>
        /// Waits a second so the matched pair stays visible before its cells and picture go back to
        /// the pools; a Reset within that second cancels it with the Add loop.
        /// </summary>
        private void Hide(params Card[] cards)
        {
            Common.Delay(1000, _token.Token, () =>
            {                
                foreach (var card in cards)
                {
                    // The freed cell returns to _positions, and the picture returns to _pools. The
                    // Contains check stops the pair's second card from adding the same number
                    // twice.
                    _positions.Add(card.Index());
                    if (!_pools.Contains(card.No()))
                    {
                        _pools.Add(card.No());
                    }                    
                    // Index -1 takes the card off the board, so clicks and the covering passes
                    // skip it.
                    card.Succeeded(false).Index(-1).Hide();
                }
                Story.Begin();                
            });
        }

        public override void Click(double x, double y)
        {
            var target = GetCardFromPosition(x, y);
            // A free cell has no card with that index.
            if (target == null)
            {
                return;
            }
            // Clicking an already matched card covers every card on the board and drops the pick.
            if (target.Succeeded())
            {
                Cards.Where(item => item.Index() >= 0).Each(o => o.Cover(true));
                _last = null;
                return;
            }
            // Every other on-board card is covered, so at most the previous pick and the target
            // stay face up.
            Cards.Where(o => o != _last && o.Index() >= 0).Each(o => o.Cover(true));
            if (_last != null && _last != target)
            {
                target.Cover(false);
                // Matching numbers mark both cards; Hide removes them a second later.
                if (_last.No() == target.No())
                {
                    _last.Succeeded(true);
                    target.Succeeded(true);
                    // This condition holds only when all Sum cards are on the board and matched at
                    // once.
                    if (Cards.All(o => o.Succeeded()))
                    {
                        Succeeded();
                    }
                    Hide(_last, target);
                }
                _last = null;
            }
            else if (_last != null)
            {
                // Clicking the picked card again covers it and clears the pick.
                target.Cover(true);
                _last = null;
            }
            else
            {
                target.Cover(false);
                _last = target;
            }
            Story.Begin();
            Step();
            // Each click restarts the 2-second timer that covers the board again.
            Close();
        }

        private void Close()
        {
            if (_closeToken != null)
            {
                _closeToken.Cancel();
            }
            try
            {               
                if (_closeToken == null || _closeToken.IsCancellationRequested)
                {
                    _closeToken = new CancellationTokenSource();
                }
                Common.Delay(2000, _closeToken.Token, () =>
                {
                    Cards.Where(o => o.Index() >= 0).Each(o => o.Cover(true));
                    _last = null;
                    Story.Begin();                    
                });                
            }
            catch (OperationCanceledException)
            {
            }
        }     
    }
}
