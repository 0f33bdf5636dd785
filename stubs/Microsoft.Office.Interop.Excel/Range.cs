// Stand-in for Microsoft.Office.Interop.Excel (Excel, a host program not on these machines): the members the report export calls.
namespace Microsoft.Office.Interop.Excel
{
    public interface Range
    {
        object this[object RowIndex, object ColumnIndex] { get; }

        object Value2 { get; set; }

        Font Font { get; }

        Interior Interior { get; }

        Borders Borders { get; }

        object Merge();

        object BorderAround(object LineStyle, XlBorderWeight Weight);
    }
}
