using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;

namespace ReportGenerator
{
    /// <summary>
    /// Строит отчёт в книге Excel: листы из диапазонов, идущих строка за строкой, и именованные стили.
    /// </summary>
    public class ReportBuilder
    {
        private readonly List<SheetBuilder> m_sheets = new List<SheetBuilder>();
        private readonly Dictionary<string, StyleBuilder> m_styles = new Dictionary<string, StyleBuilder>();

        /// <summary>Сохранять книгу после построения.</summary>
        public bool IsAutoSaveReport { get; set; }

        public SheetBuilder AddSheet(string name, int index)
        {
            var sheet = new SheetBuilder(name, index);
            m_sheets.Add(sheet);
            return sheet;
        }

        public StyleBuilder AddStyle(string name)
        {
            var style = new StyleBuilder();
            m_styles[name] = style;
            return style;
        }

        /// <summary>Заполняет листы книги (недостающие добавляет); заполненные листы попадают в sheets.</summary>
        public void Build(Workbook workbook, ref IList<Worksheet> sheets)
        {
            foreach (var sheet in m_sheets.OrderBy(s => s.Index))
            {
                var worksheet = sheet.Index < workbook.Worksheets.Count
                    ? (Worksheet)workbook.Worksheets[sheet.Index + 1]
                    : (Worksheet)workbook.Worksheets.Add();
                sheet.Write(worksheet, m_styles);
                sheets.Add(worksheet);
            }

            if (IsAutoSaveReport)
            {
                workbook.Save();
            }
        }
    }
}
