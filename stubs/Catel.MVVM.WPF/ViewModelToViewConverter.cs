// Stand-in for Catel.MVVM 4 (not served): Catel.MVVM.Converters.ViewModelToViewConverter.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Catel.IoC;

namespace Catel.MVVM.Converters
{
    /// <summary>The view the view locator registers for the bound view model, made with the view model as its DataContext.</summary>
    public class ViewModelToViewConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;
            var viewType = ServiceLocator.Default.ResolveType<IViewLocator>().ResolveView(value.GetType());
            if (viewType == null) return null;
            var view = (FrameworkElement)TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion(viewType);
            view.DataContext = value;
            return view;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
