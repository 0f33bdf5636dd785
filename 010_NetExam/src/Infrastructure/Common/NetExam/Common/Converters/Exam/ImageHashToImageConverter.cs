/*
 * Resolves a bound image Guid to a bitmap through the image service; a null converter parameter
 * selects the large image and any parameter selects the small one. When the value is not a Guid or
 * no image comes back, a packaged default picture is returned instead.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Media.Imaging;
using Catel.IoC;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.WPF.Converters;

namespace Dorleria.NetExam.Converters
{
    class ImageHashToImageConverter : ConverterBase
    {
        private readonly IImageService _imageService;

        public ImageHashToImageConverter()
        {
            _imageService = ServiceLocator.Default.ResolveType<IImageService>();
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Guid guid)
            {
                var imageContract = _imageService.GetImagesByIds(new[] { guid }, parameter == null).FirstOrDefault();
                if (imageContract != null)
                {
                    if (parameter != null)
                        return imageContract.SmallImage;
                    return imageContract.LargeImage;
                }
            }
            // With a parameter, the default comes from the folder named by the current theme
            // style; without one, it comes from a shared path.
            if (parameter != null)
                return new BitmapImage(new Uri("pack://application:,,,/Pics/" + CommonConfiguration.ThemeStyleName + "/default_pic_big.png"));
            return new BitmapImage(new Uri("pack://application:,,,/Pics/default_pic_preview.png"));
        }
    }
}
