/*
 * Turns a System.Drawing image into a frozen WPF BitmapImage by saving it as PNG to a memory
 * stream and decoding that stream. Any other value, including null, gives null.
 */
using System;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Dranetia.AccessControlVxPlugin.Utilities
{
    /// <summary>
    /// Shows a System.Drawing.Image (a user photo or an access control icon) in a WPF Image.
    /// </summary>
    public class ImageToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is System.Drawing.Image image))
            {
                return null;
            }

            using (MemoryStream png = new MemoryStream())
            {
                image.Save(png, ImageFormat.Png);
                png.Position = 0;
                BitmapImage source = new BitmapImage();
                source.BeginInit();
                // OnLoad reads the whole stream during EndInit, so the using block can dispose it
                // right after. Freeze then lets the image be used from other threads.
                source.CacheOption = BitmapCacheOption.OnLoad;
                source.StreamSource = png;
                source.EndInit();
                source.Freeze();
                return source;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
