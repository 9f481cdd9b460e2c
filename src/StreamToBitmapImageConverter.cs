/*
 * Binding converter that turns a picture name into that media library picture's thumbnail by
 * scanning all pictures for an exact name match.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using Microsoft.Xna.Framework.Media;
using System.Windows.Media.Imaging;
using System.Linq;

namespace PictureMap
{
    public class StreamToBitmapImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            BitmapImage bm = new BitmapImage();
            try
            {
                MediaLibrary ml = new MediaLibrary();
                //転送データをもとに、保存先からカバー写真を取得
                (from x in ml.Pictures where x.Name.Equals(value.ToString()) select x).ToList().ForEach(y =>
                {
                    using (var thumbnail = y.GetThumbnail())
                        bm.SetSource(thumbnail);
                });
                ml.Dispose();
            }
            catch (Exception)
            {
            }
            return bm;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: the value is returned unchanged.
            return value;
        }
    }
}
