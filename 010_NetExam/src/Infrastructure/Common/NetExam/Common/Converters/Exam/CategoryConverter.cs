/*
 * Builds a student's category label: the bound value, converted to an int, looks up a name in the
 * service's category list, and that name is appended to a localized prefix.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Catel.IoC;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.WPF.Localization;

namespace Dorleria.NetExam.Converters
{
    public class CategoryConverter : IValueConverter
    {
        private readonly IStudentCategoryService _studentCategoryService;

        public CategoryConverter()
        {
            // The service is resolved from the Catel default locator at construction, so it must
            // be registered before XAML instantiates this converter.
            _studentCategoryService = ServiceLocator.Default.ResolveType<IStudentCategoryService>();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int category = System.Convert.ToInt32(value);
            var categoryName = _studentCategoryService.GetStudentCategories()[category];
            return LocalizationService.Instance.GetValueOrDefault("PrintStudentForm.CaterogyTextFormat", "Категория (подкатегория) ТС: ") + categoryName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
