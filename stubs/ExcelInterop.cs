// Stand-in for the Excel (and WPS) COM interop assembly, Microsoft.Office.Interop.Excel, which no
// registry serves: declarations only of what ExcelAppHelper calls. Nothing implements them; the
// component reaches them through COM, which is not on these machines.
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    public delegate void AppEvents_WorkbookAfterSaveEventHandler(Workbook Wb, bool Success);

    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);

    public delegate void AppEvents_WorkbookBeforePrintEventHandler(Workbook Wb, ref bool Cancel);

    /// <summary>
    /// The members here take the default values 0, 1 and 2, unlike the Excel interop enumeration,
    /// whose values are negative Excel constants.
    /// </summary>
    public enum XlWindowState
    {
        xlMaximized,
        xlMinimized,
        xlNormal
    }

    public interface Application
    {
        event AppEvents_WorkbookAfterSaveEventHandler WorkbookAfterSave;

        event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;

        event AppEvents_WorkbookBeforePrintEventHandler WorkbookBeforePrint;

        bool DisplayAlerts { get; set; }

        int Hwnd { get; }

        bool Visible { get; set; }

        XlWindowState WindowState { get; set; }

        bool ShowWindowsInTaskbar { get; set; }

        Workbooks Workbooks { get; }

        void Quit();
    }

    public interface Workbooks
    {
        int Count { get; }

        Workbook this[object Index] { get; }

        Workbook Open(string Filename);

        void Close();
    }

    public interface Workbook
    {
        string Name { get; }

        string FullName { get; }

        string Password { get; set; }

        Application Application { get; }

        Sheets Sheets { get; }

        Sheets Worksheets { get; }

        void Save();
    }

    public interface Sheets : IEnumerable
    {
        int Count { get; }

        dynamic this[object Index] { get; }

        object Add();

        void PrintOutEx(object From, object To, object Copies, object Preview, object ActivePrinter, object PrintToFile, object Collate, object PrToFileName, object IgnorePrintAreas);

        void PrintPreview();
    }

    public interface Worksheet
    {
        string Name { get; set; }

        Range Cells { get; }
    }

    public interface Range
    {
        object this[object RowIndex, object ColumnIndex] { get; }

        dynamic Value { get; set; }
    }
}
