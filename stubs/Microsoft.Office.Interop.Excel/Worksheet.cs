// Stand-in for Microsoft.Office.Interop.Excel (Excel, a host program not on these machines): the members the report export calls.
namespace Microsoft.Office.Interop.Excel
{
    public interface Worksheet
    {
        string Name { get; set; }

        Range Cells { get; }

        Range get_Range(object Cell1, object Cell2);
    }
}
