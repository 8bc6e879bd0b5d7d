/*
 * Holds an image's format, width, height, bits and channels as public fields.
 */
using System.Windows;
namespace DorreTor.Module
{
    public class ImageInfo
    {
        public ImageType format;
        public int width; //图片宽
        public int height; //图片高
        public int bits;
        public int channels;
    }

}
