/*
 * Picks a random brush from a fixed ARGB palette on every conversion and ignores the bound value.
 * It caches one SolidColorBrush per palette entry, so repeated picks reuse the same instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Data;
using System.Windows.Media;

namespace DorreTor.Converter
{
  /// <summary>
  /// 随机颜色笔刷
  /// </summary>
  public class RandomBrushConverter : IValueConverter
  {
    private Random rand = new Random((int)DateTime.Now.Ticks);

    /// <summary>
    /// Each entry packs alpha, red, green and blue into one uint, highest byte first.
    /// </summary>
    private uint[] colors =
    {
      0xFFE6002E,
      0xFF108000,
      0xFFFD009B,
      0xFF60DB15,
      0xFF0065FD,
      0xFF7C7A00,
      0xFF00CCCB,
      0xFF3C3C3C,
      0xFF009CFF,  //天蓝
      0xFF000000,  //黑
      0xFFFFA800,  //橙
      0xFF136FB0,
      0xFF9D0DE8,
      0xFF9D0542,
      0xFF225B54,
      0xFF010858,
      0xFFFF5C31,
    };

    private Dictionary<uint, SolidColorBrush> caches = new Dictionary<uint, SolidColorBrush>();

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      var color = colors[rand.Next(colors.Length)];
      if (caches.ContainsKey(color))
      {
        return caches[color];
      }
      // BitConverter yields the machine's byte order; on little-endian, 0x11223344 gives bytes
      // 44,33,22,11, so index 3 is alpha 0x11 and index 0 is blue 0x44.
      var bytes = BitConverter.GetBytes(color);
      var c = System.Windows.Media.Color.FromArgb(bytes[3], bytes[2], bytes[1], bytes[0]);
      var brush = new SolidColorBrush(c);
      caches[color] = brush;
      return brush;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }

}
