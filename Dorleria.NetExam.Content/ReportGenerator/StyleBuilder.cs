/*
 * Holds optional bold and fill settings and applies only those that were set, leaving the range's
 * other formatting as it is.
 */
using System.Drawing;
using Microsoft.Office.Interop.Excel;

namespace ReportGenerator
{
    public class StyleBuilder
    {
        private bool? m_bold;
        private Color? m_interiorColor;

        public StyleBuilder SetBold(bool bold)
        {
            m_bold = bold;
            return this;
        }

        public StyleBuilder SetInteriorColor(Color color)
        {
            m_interiorColor = color;
            return this;
        }

        internal void Apply(Range range)
        {
            if (m_bold.HasValue)
            {
                range.Font.Bold = m_bold.Value;
            }

            if (m_interiorColor.HasValue)
            {
                // Excel takes an OLE colour value, so the System.Drawing colour is converted
                // first.
                range.Interior.Color = ColorTranslator.ToOle(m_interiorColor.Value);
            }
        }
    }
}
