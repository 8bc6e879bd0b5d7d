using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SkiaSharp;

namespace DorreTor.Module
{
    /// <summary>
    /// WebP pictures, which WPF can't read: decoded with Skia into a frozen BitmapSource, so the
    /// result can be used from any thread.
    /// </summary>
    public static class WebP
    {
        private static bool? succeeded;

        /// <summary>
        /// Whether the decoder's native library could be loaded.
        /// </summary>
        public static bool Succeeded
        {
            get
            {
                if (succeeded == null)
                {
                    try
                    {
                        using (new SKBitmap(1, 1))
                        {
                        }
                        succeeded = true;
                    }
                    catch
                    {
                        succeeded = false;
                    }
                }
                return succeeded.Value;
            }
        }

        /// <summary>
        /// Decided by the address alone: a path ending in .webp.
        /// </summary>
        public static bool IsWebP(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            Uri uri;
            var path = Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.AbsolutePath : url;
            return path.EndsWith(".webp", StringComparison.OrdinalIgnoreCase);
        }

        public static BitmapSource Get(Stream stream)
        {
            using (var codec = SKCodec.Create(stream))
            {
                return Decode(codec);
            }
        }

        public static BitmapSource Get(byte[] data)
        {
            using (var sk = SKData.CreateCopy(data))
            using (var codec = SKCodec.Create(sk))
            {
                return Decode(codec);
            }
        }

        /// <summary>
        /// Decodes the file at this path.
        /// </summary>
        public static BitmapSource Get(string file)
        {
            using (var codec = SKCodec.Create(file))
            {
                return Decode(codec);
            }
        }

        /// <summary>
        /// Null when the data is no picture Skia knows.
        /// </summary>
        private static BitmapSource Decode(SKCodec codec)
        {
            if (codec == null)
            {
                return null;
            }
            var info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
            using (var bitmap = SKBitmap.Decode(codec, info))
            {
                if (bitmap == null)
                {
                    return null;
                }
                var source = BitmapSource.Create(bitmap.Width, bitmap.Height, 96, 96, PixelFormats.Pbgra32, null,
                    bitmap.GetPixels(), bitmap.ByteCount, bitmap.RowBytes);
                source.Freeze();
                return source;
            }
        }
    }
}
