/*
 * Maps a student category id to its name through a table filled once, on first use of the type.
 * The table comes from StudentCategories when Database.DbEntity exists, and from a two-entry
 * built-in table otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Catel.MVVM.Converters;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;

namespace Dorleria.NetExam
{
    public class StudentCategoryTypeToStringConverter : ValueConverterBase
    {
        private static Dictionary<int, string> _studentTypeNames;
        
        /// <summary>
        /// The table is never rebuilt afterwards, so later category changes are not picked up;
        /// duplicate Ids would make ToDictionary throw.
        /// </summary>
        static StudentCategoryTypeToStringConverter()
        {
            if (Database.DbEntity != null)
            {
                _studentTypeNames =
                    Database.DbEntity.StudentCategories.ToDictionary(item => item.Id, item => item.Name);
            }
            else
            {
                _studentTypeNames = new Dictionary<int, string>
                {
                    {0, "AI"},
                    {1, "B"}
                };
            }
        }
        
        protected override object Convert(object value, Type targetType, object parameter)
        {
            // Non-int input and unknown ids both yield an empty string, not null.
            if (!(value is int dataInt))
                return string.Empty;
            if (!_studentTypeNames.ContainsKey(dataInt))
                return string.Empty;
            return _studentTypeNames[dataInt];
        }
    }
}
