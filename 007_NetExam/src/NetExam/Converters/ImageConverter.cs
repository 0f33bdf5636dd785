/*
 * Converts between image bytes and WPF BitmapImage objects for data binding. Convert decodes a
 * byte array and substitutes the application's default image when the value is null. ConvertBack
 * encodes a BitmapImage back into JPEG bytes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace NetExam.Converters {
    [ValueConversion(typeof(byte[]), typeof(BitmapImage))]
    public class ImageConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value != null) {
                // A non-null value that is not a byte array makes this cast throw
                // InvalidCastException.
                return ConvertBytesToImage((byte[])value);
            }

            return App.Current.DefaultImage;
        }

        public static BitmapImage ConvertBytesToImage(byte[] bvalue) {
            if (bvalue == null) {
                return null;
            }

            var stream = new MemoryStream(bvalue);
            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // Setting StreamSource between BeginInit and EndInit makes the image decode from the
            // in-memory bytes.
            bitmapImage.StreamSource = stream;
            bitmapImage.EndInit();
            return bitmapImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // Any other value, including null, falls through and yields null.
            if (value is BitmapImage) {
                var jpegEncoder = new JpegBitmapEncoder();
                jpegEncoder.Frames.Add(BitmapFrame.Create(value as BitmapImage));

                var stream = new MemoryStream();
                jpegEncoder.Save(stream);

                return stream.GetBuffer();
            }
            return null;
        }
    }
}
