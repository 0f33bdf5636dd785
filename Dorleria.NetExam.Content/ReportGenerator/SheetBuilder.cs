/*
 * Collects the ranges for one worksheet, stacking them downward. Write names the worksheet and
 * writes each range in the order it was added.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace ReportGenerator
{
    public class SheetBuilder
    {
        private readonly List<RangeBuilder> m_ranges = new List<RangeBuilder>();
        private int m_nextRow;

        public SheetBuilder(string name, int index)
        {
            Name = name;
            Index = index;
        }

        public string Name { get; }

        public int Index { get; }

        /// <summary>Диапазон в одну строку под добавленными ранее, через rowGap пустых строк, с колонки column.</summary>
        public RangeBuilder AddRangeDown(int rowGap, int column)
        {
            // rowGap blank rows are left above the range. Starting at row 0, AddRangeDown(2, 0)
            // places the range at row 2, and the next one starts from row 3. Only one row is
            // reserved, however tall the range's sub-ranges are.
            var range = new RangeBuilder(m_nextRow + rowGap, column, 1, 1);
            m_nextRow += rowGap + 1;
            m_ranges.Add(range);
            return range;
        }

        internal void Write(Worksheet worksheet, IDictionary<string, StyleBuilder> styles)
        {
            worksheet.Name = Name;
            foreach (var range in m_ranges)
            {
                range.Write(worksheet, styles);
            }
        }
    }
}
