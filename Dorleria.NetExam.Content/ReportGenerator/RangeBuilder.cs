/*
 * Describes a rectangle of worksheet cells, with a value, a named style, merge and borders, plus
 * nested sub-ranges, and writes them to an Excel worksheet. Coordinates are zero-based here and
 * shifted by one for Excel's one-based cells. Sub-ranges store absolute positions computed from
 * their parent's corner. Setters return the same builder for chaining. Write applies this range
 * before its children, so the children's styles and borders overlay the parent's.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace ReportGenerator
{
    public class RangeBuilder
    {
        private readonly List<RangeBuilder> m_subRanges = new List<RangeBuilder>();
        private readonly int m_row;
        private readonly int m_column;
        private readonly int m_height;
        private readonly int m_width;
        private string m_value;
        private string m_styleName;
        private bool m_isMerged;
        private bool m_hasBorderLeft;
        private bool m_hasBorderAround;

        internal RangeBuilder(int row, int column, int height, int width)
        {
            m_row = row;
            m_column = column;
            m_height = height;
            m_width = width;
        }

        /// <summary>Поддиапазон со смещением от левой верхней ячейки этого диапазона.</summary>
        public RangeBuilder AddSubRange(int row, int column, int height = 1, int width = 1)
        {
            // Offsets are relative: a sub-range at (1, 2) inside a range at row 3, column 0 lands
            // at row 4, column 2, which is Excel cell C5.
            var range = new RangeBuilder(m_row + row, m_column + column, height, width);
            m_subRanges.Add(range);
            return range;
        }

        public RangeBuilder SetValue(string value)
        {
            m_value = value;
            return this;
        }

        public RangeBuilder SetStyleName(string styleName)
        {
            m_styleName = styleName;
            return this;
        }

        public RangeBuilder AddMerge()
        {
            m_isMerged = true;
            return this;
        }

        public RangeBuilder AddBorderLeft()
        {
            m_hasBorderLeft = true;
            return this;
        }

        public RangeBuilder BorderAround()
        {
            m_hasBorderAround = true;
            return this;
        }

        internal void Write(Worksheet worksheet, IDictionary<string, StyleBuilder> styles)
        {
            // Spans height by width cells: a range at row 0, column 0 with height 2 and width 3
            // covers A1:C2.
            var range = worksheet.get_Range(worksheet.Cells[m_row + 1, m_column + 1], worksheet.Cells[m_row + m_height, m_column + m_width]);
            if (m_isMerged)
            {
                range.Merge();
            }

            // The value goes only into the top-left cell, which is the cell that shows after a
            // merge.
            if (m_value != null)
            {
                ((Range)worksheet.Cells[m_row + 1, m_column + 1]).Value2 = m_value;
            }

            // A style name with no registered style is skipped without error.
            if (m_styleName != null && styles.TryGetValue(m_styleName, out var style))
            {
                style.Apply(range);
            }

            if (m_hasBorderLeft)
            {
                range.Borders[XlBordersIndex.xlEdgeLeft].LineStyle = XlLineStyle.xlContinuous;
            }

            if (m_hasBorderAround)
            {
                range.BorderAround(XlLineStyle.xlContinuous, XlBorderWeight.xlThin);
            }

            foreach (var subRange in m_subRanges)
            {
                subRange.Write(worksheet, styles);
            }
        }
    }
}
