/*
 * Multi-value converter that returns one element of a collection after skipping a given number of
 * items. A null array gives null, and fewer than two values, or a first value that is not
 * enumerable, gives back the input array itself. If a third value is an
 * ObservableCollection<QuestionContract> with fewer than two entries, the skip count is forced to
 * five. Otherwise the second value is converted to an int skip count; it stays zero, with an error
 * logged, when that value is unset or the cast fails.
 */
using Dorleria.Toolkit.WPF.Converters;
using NetExam;
using SharedNetExam.WCF;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using NLog;

namespace Dorleria.NetExam.Converters
{
    /// <summary>
    /// Конвертер для биндинга с Converter binding
    /// value[0] - коллекция
    /// value[1] - количество элементов, которые нужно отбросить
    /// </summary>
    public class ItemFromCollectionConverter : MultiConverterBase
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null)
            {
                return null;
            }

            if (values.Length < 2 || !(values[0] is IEnumerable))
            {
                return values;
            }

            if (values.Length > 2
                && values[2] is ObservableCollection<QuestionContract> 
                    && (values[2] as ObservableCollection<QuestionContract>).Count < 2)
            {
                // For example, with one question in the third value and items a to g, this returns
                // f, the sixth item; a collection with fewer than six items gives null.
                return (values[0] as IEnumerable).OfType<object>()
                                                    .Skip(5)
                                                    .FirstOrDefault();
            }

            var skipCnt = 0; // value[1] number of elements to skip
            if (values[1] != DependencyProperty.UnsetValue)
            {
                try
                {
                    skipCnt = System.Convert.ToInt32(values[1]);
                }
                catch (InvalidCastException ex)
                {
                    Logger.Error("Invalid Cast Exception: values count {0}: {1}: ",
                        values.Length, string.Join(", ", values.Select(item => item.ToString())));
                }
            }
            else
            {
                Logger.Error("Invalid Value value[1] is UnsetValue, total values are: {0} ", values.Length);
            }

            // For example, items a, b, c with a skip count of 1 give b; with a skip count of 3 the
            // sequence is empty and the result is null.
            return (values[0] as IEnumerable).OfType<object>().Skip(skipCnt).DefaultIfEmpty().FirstOrDefault();
        }
    }
}
