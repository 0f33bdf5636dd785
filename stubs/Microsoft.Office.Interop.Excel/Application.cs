// Stand-in for Microsoft.Office.Interop.Excel (Excel, a host program not on these machines): the members the report export calls.
namespace Microsoft.Office.Interop.Excel
{
    using System.Runtime.InteropServices;

    public class Application
    {
        /// <summary>Starts Excel through COM: without Excel installed its class is not registered.</summary>
        public Application()
        {
            throw new COMException("Retrieving the COM class factory for component with CLSID {00024500-0000-0000-C000-000000000046} failed due to the following error: 80040154 Class not registered (Exception from HRESULT: 0x80040154 (REGDB_E_CLASSNOTREG)).", unchecked((int)0x80040154));
        }

        public Workbooks Workbooks { get; }

        public bool Visible { get; set; }
    }
}
