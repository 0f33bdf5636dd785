/*
 * Maps a numeric student category to its entry in the list returned by IStudentCategoryService,
 * either through a WPF binding or through the internal overload called from code. The service is
 * resolved once in the constructor, and the list is fetched again on every call.
 */
using Dorleria.NetExam.Service;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Catel.IoC;

namespace Dorleria.NetExam.Converters
{
    [ValueConversion(typeof(object), typeof(Visibility))]
    class StudentCategoriesConverter : IValueConverter
    {
        private readonly IStudentCategoryService _studentCategories;

        public StudentCategoriesConverter()
        {
            _studentCategories = ServiceLocator.Default.ResolveType<IStudentCategoryService>();
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert.ToInt32 turns null into 0 and throws on text that is not a number; the
            // result is used as an index, so a value outside the list throws.
            int studentCategory = System.Convert.ToInt32(value);
            return _studentCategories.GetStudentCategories()[studentCategory];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The same indexed lookup as the binding path, for callers that already hold an int.
        /// </summary>
        internal string Convert(int cetegorytype)
        {
            return _studentCategories.GetStudentCategories()[cetegorytype];
        }
    }
}
