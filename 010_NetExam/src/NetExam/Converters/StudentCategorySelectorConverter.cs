/*
 * Serves as a binding source for category pickers: each conversion returns the full category list
 * from IStudentCategoryService.
 */
using Catel.IoC;
using Dorleria.NetExam.Service;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dorleria.NetExam.Converters
{
    class StudentCategorySelectorConverter : IValueConverter
    {
        private readonly IStudentCategoryService _studentCategoryService;

        public StudentCategorySelectorConverter()
        {
            _studentCategoryService = ServiceLocator.Default.ResolveType<IStudentCategoryService>();
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value and the parameter are ignored, so every binding gets the same list.
            return _studentCategoryService.GetStudentCategories();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotImplementedException();
    }
}
