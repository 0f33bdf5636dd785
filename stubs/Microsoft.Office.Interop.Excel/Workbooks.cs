// Stand-in for Microsoft.Office.Interop.Excel (Excel, a host program not on these machines): the members the report export calls.
namespace Microsoft.Office.Interop.Excel
{
    public interface Workbooks
    {
        Workbook Add(object Template);
    }
}
