/*
 * Formats a question category for display: null, empty or non-string input gives an empty string,
 * and digit-led text gets a localized prefix; other text passes unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Dorleria.Toolkit.WPF.Localization;

namespace Dorleria.NetExam.Converters
{
    class QuestionCategoryToThemeNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string strValue = value as string;
            if (string.IsNullOrEmpty(strValue))
                return "";
            int iVal;
            // Only the first character is checked, so "12" and "1a" both get the prefix while "a1"
            // does not.
            if (int.TryParse(strValue.Substring(0, 1), out iVal))
                return LocalizationService.Instance.GetValueOrDefault("ThemeSubItemControl.ThemeCut", "Т") + strValue;
            return strValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
