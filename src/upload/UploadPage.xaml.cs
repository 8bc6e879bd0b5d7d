/*
 * Shows again the files chosen on ReadyPage, collects at least two tags, and posts the tags and
 * files as one multipart/form-data request. The constructor decodes the paths in Images on a
 * background worker to fill the previews. Upload hides the buttons and calls
 * UploadFilesToRemoteUrl, which builds the whole body in memory and sends it asynchronously. Its
 * progress and completion handlers update the page; on success the shared Images dictionary is
 * cleared and navigation returns to ReadyPage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DorreTor.Module;
using System.Windows.Input;
using System.ComponentModel;
using System.Linq;

namespace DorreTor.upload
{
	public partial class UploadPage
	{
		/// <summary>
		/// The same dictionary object that ReadyPage holds, so clearing it here is seen there.
		/// </summary>
		Dictionary<Size, string> Images;
		Dictionary<Size, Image> ImageSlots;
		public IList<string> Tags { get; set; }

		public UploadPage(Dictionary<Size, string> imgs)
		{
			InitializeComponent();
			Images = imgs;
			ImageSlots = new Dictionary<Size, Image>();
			ImageSlots[s2048x2048] = img1;
			ImageSlots[s2048x1536] = img2;
			ImageSlots[s2560x1440] = img3;
			ImageSlots[s2560x1600] = img4;
			ImageSlots[s2880x1800] = img4;
			ImageSlots[s1920x1600] = img5;
			ImageSlots[s1280x1920] = img6;
			ImageSlots[s1152x1920] = img7;
			BackgroundWorker b = new BackgroundWorker();
			b.DoWork += (s, a) =>
			{
				var result = new Dictionary<Size, BitmapImage>();
				foreach (var filename in Images.Values)
				{
					var image = new BitmapImage();
					image.BeginInit();
					image.StreamSource = Common.ConvertFileToMemory(filename);
					image.EndInit();
					// Freezing lets a bitmap built on the worker thread be assigned on the UI
					// thread in RunWorkerCompleted.
					image.Freeze();
					Size size = new Size(image.PixelWidth, image.PixelHeight);
					// The shared img4 slot shows whichever of its two sizes is present; ReadyPage
					// refuses to pass both.
					if (ImageSlots.ContainsKey(size))
					{
						result[size] = image;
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
				}
			};
			b.RunWorkerAsync();
			// The observable collection keeps lsTag in step as tags are added or removed.
			Tags = new ObservableCollection<string>();
			lsTag.ItemsSource = Tags;
			progressPanel.Visibility = Visibility.Collapsed;
			Loaded += new RoutedEventHandler(UploadPage_Loaded);
		}

		void UploadPage_Loaded(object sender, RoutedEventArgs e)
		{
			tbTag.Focus();
		}
		Size s1152x1920 = new Size(1152, 1920);
		Size s1280x1920 = new Size(1280, 1920);
		Size s1920x1600 = new Size(1920, 1600);
		Size s2048x1536 = new Size(2048, 1536);
		Size s2048x2048 = new Size(2048, 2048);
		Size s2560x1440 = new Size(2560, 1440);
		Size s2560x1600 = new Size(2560, 1600);
		Size s2880x1800 = new Size(2880, 1800);

		void Upload(object sender, RoutedEventArgs e)
		{
			if (Tags.Count >= 2)
			{
				var list = new List<string[]>();
				foreach (var item in Tags)
				{
					// Each tag becomes a repeated tags[] field, so two tags produce two form
					// parts.
					list.Add(new[] { "tags[]", item });
				}
				progress.Value = 0;
				progressPanel.Visibility = Visibility.Visible;
				btnUpload.Visibility = Visibility.Collapsed;
				btnPrev.Visibility = Visibility.Collapsed;
				// File paths are sent in the dictionary's enumeration order.
				UploadFilesToRemoteUrl(App.CurrentApp.Api.more.artist_upload, Images.Select(o=>o.Value).ToArray(), list);
			}
			else
			{
				MessageBox.Show("您至少要添加两个标签.");
			}
		}

		public void UploadFilesToRemoteUrl(string url, string[] files, List<string[]> fields)
		{
			// The boundary is the tick count in hex, making a clash with file bytes unlikely.
			string boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");

			var webClient = Http.Create(true);
			webClient.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;

			webClient.UploadProgressChanged += (s, e) =>
				{
					int value = e.ProgressPercentage;
					// The first half of the reported percent spans 0 to 95 and the second half
					// spans 95 to 100. For example, 25 gives 47, 50 gives 95, and 75 gives
					// (25*5/50)+95 = 97.
					if (value <= 50)
					{
						value = value * 95 / 50;
					}
					else
					{
						value = (value - 50) * 5 / 50 + 95;
					}
					progress.Value = value;
					progressLog.Text = string.Format("已上传{0}%，请稍候。", value);
				};
			webClient.UploadDataCompleted += (s, e) =>
				{
					// Prev comes back in every case; Upload returns only on failure, because
					// success navigates away.
					btnPrev.Visibility = Visibility.Visible;
					progressPanel.Visibility = Visibility.Collapsed;
					if (e.Error != null)
					{
						MessageBox.Show(e.Error.Message);
						btnUpload.Visibility = Visibility.Visible;
						return;
					}
					// The response is read as UTF-8 JSON text.
					string result = System.Text.Encoding.UTF8.GetString(e.Result);
					var postResult = JsonParser.Parse<DorreTor.Api.ApiResult>(result);
					// A state of 0 means success; an answer that is no result is shown as failed.
					// Clearing the shared dictionary lets ReadyPage reset its previews when it loads
					// again.
					if (postResult != null && postResult.state == 0)
					{
						HistoryPage.IsRequestRefresh = true;
						MessageBox.Show("上传成功");
						Images.Clear();
						NavigationService.GoBack();
					}
					else
					{
						// On failure the raw response text is shown.
						MessageBox.Show(result);
						btnUpload.Visibility = Visibility.Visible;
					}
				};
			Stream requestStream = new MemoryStream();
			// CRLF, "--boundary", CRLF. These same bytes close the last tag part and follow every
			// file but the last, which is followed by the closing "--boundary--".
			byte[] boundarybytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
			byte[] trailerbytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");

			// Each tag part opens with its own delimiter, so the body starts with CRLF before the
			// first boundary.
			string formdataTemplate = "\r\n--" + boundary + "\r\nContent-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}";
			foreach (string[] field in fields)
			{
				string formitem = string.Format(formdataTemplate, field[0], field[1]);
				byte[] formitembytes = Encoding.UTF8.GetBytes(formitem);
				requestStream.Write(formitembytes, 0, formitembytes.Length);
			}
			// This delimiter opens the first file part. The one written after each file opens the
			// next part, or closes the body after the last file.
			requestStream.Write(boundarybytes, 0, boundarybytes.Length);

			string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n";
			for (int i = 0; i < files.Length; i++)
			{
				// Each file is an image[] part whose filename is the full path stored in Images.
				string header = string.Format(headerTemplate, "image[]", files[i]);
				byte[] headerbytes = Encoding.UTF8.GetBytes(header);
				requestStream.Write(headerbytes, 0, headerbytes.Length);

				FileStream fileStream = new FileStream(files[i], FileMode.Open, FileAccess.Read);
				byte[] buffer = new byte[1024];
				int bytesRead = 0;
				// Copies the file into the body in 1 KB chunks until Read returns 0.
				while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
				{
					requestStream.Write(buffer, 0, bytesRead);
				}
				byte[] endbytes = i < files.Length - 1 ? boundarybytes : trailerbytes;
				requestStream.Write(endbytes, 0, endbytes.Length);
				fileStream.Close();
			}

			// Rewinds the stream and reads the whole body into one array, because UploadDataAsync
			// takes the request as bytes.
			requestStream.Position = 0L;
			byte[] buf = new byte[requestStream.Length];
			requestStream.Read(buf, 0, buf.Length);
			requestStream.Close();

			webClient.UploadDataAsync(new Uri(url), "POST", buf);
		}

		void AddTag(object sender, RoutedEventArgs e)
		{
			// Blank input is ignored. A duplicate is also ignored and stays in the text box, since
			// the box is cleared only after both checks.
			string tag = tbTag.Text.Trim();
			if (string.IsNullOrEmpty(tag)) return;
			if (Tags.Contains(tag)) return;
			tbTag.Text = string.Empty;
			Tags.Add(tag);
		}

		void RemoveTag(object sender, RoutedEventArgs e)
		{
			// The clicked button's Tag property carries the tag string to remove.
			string tag = (string)((Button)sender).Tag;
			Tags.Remove(tag);
		}

		void Prev(object sender, RoutedEventArgs e)
		{
			NavigationService.GoBack();
		}

		private void tbKey_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				// Pressing Return adds the typed tag, just like the add button.
				AddTag(null, null);
			}
		}

		private void lsTag_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ListBox listbox = sender as ListBox;
			// Setting SelectedIndex to -1 below raises this event again, and this check ends that
			// second call. The selected tag is copied into the text box.
			if (listbox.SelectedIndex == -1) return;
			string item = listbox.SelectedItem as string;
			tbTag.Text = item;
			listbox.SelectedIndex = -1;
		}
	}
}
