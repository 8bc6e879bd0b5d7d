/*
 * Start screen for a puzzle: it shows the settings folder's puzzle.jpg as its background when that
 * file exists. Its buttons open a new PuzzlePage with the same info set to Swap, Cube or Block
 * type, or open the help page.
 */
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace DorreTor.Game
{
    /// <summary>
    /// PuzzleReady.xaml 的交互逻辑
    /// </summary>
    public partial class PuzzleReady
    {
        private readonly PuzzleInfo _info;

        public PuzzleReady(PuzzleInfo info)
        {
            InitializeComponent();
            _info = info;

            //应该有图片吧？@_@ good！

            var fn = Path.Combine(Module.Folder.SettingsFolder, "puzzle.jpg");
            // With no picture the background stays empty, but the buttons still work.
            if (!File.Exists(fn))
                return;
            var stream = Module.Common.ConvertFileToMemory(fn);

            var backend = new BitmapImage();
            backend.BeginInit();
            backend.StreamSource = stream;
            backend.EndInit();
            ImageBackground.Source = backend;
        }

        void PlaySwap(object sender, RoutedEventArgs e)
        {
            // Each handler does nothing when the page is not hosted in a navigation container.
            if (NavigationService == null) return;
            NavigationService.Navigate(new PuzzlePage(_info.PType(PuzzleType.Swap)));
        }

        void PlayCube(object sender, RoutedEventArgs e)
        {
            if (NavigationService == null) return;
            NavigationService.Navigate(new PuzzlePage(_info.PType(PuzzleType.Cube)));
        }

        void PlayBlock(object sender, RoutedEventArgs e)
        {
            if (NavigationService == null) return;
            NavigationService.Navigate(new PuzzlePage(_info.PType(PuzzleType.Block)));
        }

        void Help(object sender, RoutedEventArgs e)
        {
            if (NavigationService == null) return;
            NavigationService.Navigate(new PuzzleHelper());
        }
    }
}
