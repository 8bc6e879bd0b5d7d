/*
 * Tells a picture's format from its signature bytes, not from its file name. handle reads at most
 * the first 12 bytes and tests them against the JPEG, PNG, GIF, BMP and WebP signatures in that
 * order. It returns an ImageInfo whose format is one of the ImageType values.
 */
using System;
using System.IO;

namespace DorreTor.Module
{
    public enum ImageType
    {
        Unknown,
        Jepg,
        Png,
        Gif,
        Bmp,
        Webp
    }

    /// <summary>
    /// Tells a picture file's format from its first bytes, whatever its name says.
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// Null when the file can't be read; format Unknown when it is no picture known here.
        /// </summary>
        public static ImageInfo handle(string path)
        {
            try
            {
                // Twelve bytes is the longest signature tested here: WebP's RIFF header, with WEBP
                // at offsets 8 to 11.
                var head = new byte[12];
                int count;
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // A short file gives fewer than 12 bytes, and one Read may return fewer than
                    // asked. Each test below checks count first, so the zeros left in unread slots
                    // are never compared.
                    count = fs.Read(head, 0, head.Length);
                }
                var info = new ImageInfo { format = ImageType.Unknown };
                if (count >= 3 && head[0] == 0xFF && head[1] == 0xD8 && head[2] == 0xFF)
                {
                    info.format = ImageType.Jepg;
                }
                else if (count >= 8 && head[0] == 0x89 && head[1] == 'P' && head[2] == 'N' && head[3] == 'G')
                {
                    // Only the first four of PNG's eight signature bytes are compared, although
                    // eight must have been read.
                    info.format = ImageType.Png;
                }
                else if (count >= 6 && head[0] == 'G' && head[1] == 'I' && head[2] == 'F')
                {
                    info.format = ImageType.Gif;
                }
                else if (count >= 2 && head[0] == 'B' && head[1] == 'M')
                {
                    info.format = ImageType.Bmp;
                }
                else if (count >= 12 && head[0] == 'R' && head[1] == 'I' && head[2] == 'F' && head[3] == 'F'
                    && head[8] == 'W' && head[9] == 'E' && head[10] == 'B' && head[11] == 'P')
                {
                    info.format = ImageType.Webp;
                }
                // A file that exists but is empty gives Unknown rather than null, because count is
                // then 0.
                return info;
            }
            catch { }
            return null;
        }
    }
}
