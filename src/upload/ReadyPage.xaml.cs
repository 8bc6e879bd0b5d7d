/*
 * Collects one wallpaper per preview slot before an upload. Files picked in a dialog or dropped on
 * the grid are decoded on a background worker. Each file whose pixel size matches a key of
 * ImageSlots is shown in that slot and recorded with its path in Images; the sizes 2560x1600 and
 * 2880x1800 share one slot. Slots can be cleared one at a time or all at once. Next hands this
 * same Images dictionary to UploadPage, which clears it after a successful upload so that the
 * Loaded handler here restores the placeholders.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DorreTor.Module;
using System.ComponentModel;
using System.Linq;
using DorreTor.OAuth;

namespace DorreTor.upload
{
	public partial class ReadyPage
	{
		/// <summary>
		/// The chosen file path for each accepted pixel size, passed to UploadPage by reference
		/// rather than copied.
		/// </summary>
		Dictionary<Size, string> Images;
		Dictionary<Size, Image> ImageSlots;

		public ReadyPage()
		{
			InitializeComponent();
			ImageSlots = new Dictionary<Size, Image>();
			ImageSlots[s2048x2048] = img1;
			ImageSlots[s2048x1536] = img2;
			ImageSlots[s2560x1440] = img3;
			ImageSlots[s2560x1600] = img4;
			// 2880x1800 shares img4 with 2560x1600, so eight sizes fill seven slots.
			ImageSlots[s2880x1800] = img4;
			ImageSlots[s1920x1600] = img5;
			ImageSlots[s1280x1920] = img6;
			ImageSlots[s1152x1920] = img7;
			Images = new Dictionary<Size, string>();
			Loaded += new RoutedEventHandler(ReadyPage_Loaded);
		}

		void ReadyPage_Loaded(object sender, RoutedEventArgs e)
		{
			// Loaded fires again when navigating back. An empty Images means a first visit or a
			// finished upload, so the placeholders are restored; a non-empty one keeps the
			// previews.
			if (Images.Count == 0) ClearAll(null, null);
		}

		void WallpaperSelect(object sender, RoutedEventArgs e)
		{
			var open = new Microsoft.Win32.OpenFileDialog();
			open.Multiselect = true;
			var result = open.ShowDialog();
			if (result == true)
			{
				Parse(open.FileNames);
			}
		}

		void Parse(string[] files)
		{
			BackgroundWorker b = new BackgroundWorker();
			// The worker fills only its own dictionaries. Images, which clear and next use on the UI
			// thread, is changed in RunWorkerCompleted.
			var names = new Dictionary<Size, string>();
			b.DoWork += (s, a) => {
				var result = new Dictionary<Size, BitmapImage>();
				foreach (var filename in files)
				{
					var image = new BitmapImage();
					try
					{
						image.BeginInit();
						image.StreamSource = Common.ConvertFileToMemory(filename);
						image.EndInit();
					}
					// A file that is not an image is skipped like one of the wrong size.
					catch { continue; }
					image.Freeze();
					// The pixel size must equal a key exactly. A later file of the same size
					// replaces an earlier one, so two 2048x2048 files leave only the second.
					Size size = new Size(image.PixelWidth, image.PixelHeight);
					if (ImageSlots.ContainsKey(size))
					{
						result[size] = image;
						names[size] = filename;
					}
				}
				a.Result = result;
			};
			b.RunWorkerCompleted += (s, a) =>
			{
				var result = a.Result as Dictionary<Size, BitmapImage>;
				foreach (var size in result.Keys)
				{
					ImageSlots[size].Source = result[size];
					Images[size] = names[size];
				}
			};
			b.RunWorkerAsync();
		}

		void ClearAll(object sender, RoutedEventArgs e)
		{
			foreach (var item in ImageSlots.Values)
			{
				item.Source = new BitmapImage(new Uri("/image/upload.png", UriKind.Relative));
			}
			Images.Clear();
		}


		void Clear(object sender, RoutedEventArgs e)
		{
			// Each clear button's parent Grid must hold the slot's Image as its first child, or
			// the cast fails.
			var image = ((Grid)((Button)sender).Parent).Children[0] as Image;
			image.Source = new BitmapImage(new Uri("/image/upload.png", UriKind.Relative));
			// Removes every size that maps to this Image, so clearing img4 drops both 2560x1600
			// and 2880x1800.
			foreach (var size in ImageSlots.Keys)
			{
				if (ImageSlots[size] == image) Images.Remove(size);
			}
		}

		void Next(object sender, RoutedEventArgs e)
		{
			if (!Auth.Current.Available)
			{
				MessageBox.Show("您需要登录才能上传壁纸.");
				return;
			}
			if (Images.Count < 7)
			{
				MessageBox.Show("您必须选择7张符合要求的壁纸.");
				return;
			}
			// Images has eight possible keys for seven slots. If both img4 sizes are present,
			// seven entries (those two plus five others) fill only six slots, so this case is
			// refused as well.
			if (Images.ContainsKey(s2560x1600) && Images.ContainsKey(s2880x1800))
			{
				MessageBox.Show("您必须选择7张符合要求的壁纸.");
				return;
			}
			NavigationService.Navigate(new UploadPage(Images));
		}

		void Grid_Drop(object sender, DragEventArgs e)
		{
			string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
			// A drop of text or other data has no files: there is nothing to parse.
			if (files == null) return;
			Parse(files);
		}

		void Grid_DragEnter(object sender, DragEventArgs e)
		{
			// Only file drops get a non-None effect, which Grid_Drop relies on.
			if (e.Data.GetDataPresent(DataFormats.FileDrop)) e.Effects = DragDropEffects.Link;
			else e.Effects = DragDropEffects.None;
		}

		void Help(object sender, RoutedEventArgs e)
		{
			var help = new Help();
			// The help popup is sized to half of the root window.
			help.Width = App.Root.ActualWidth / 2;
			help.Height = App.Root.ActualHeight / 2;
			App.Root.Popup(help);
		}

		/// <summary>
		/// Size compares by width and height values, so sizes built from decoded pixel counts match
		/// these fields as dictionary keys.
		/// </summary>
		Size s1152x1920 = new Size(1152, 1920);
		Size s1280x1920 = new Size(1280, 1920);
		Size s1920x1600 = new Size(1920, 1600);
		Size s2048x1536 = new Size(2048, 1536);
		Size s2048x2048 = new Size(2048, 2048);
		Size s2560x1440 = new Size(2560, 1440);
		Size s2560x1600 = new Size(2560, 1600);
		Size s2880x1800 = new Size(2880, 1800);
	}
}
