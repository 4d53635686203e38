using Kingdee.BOS.Core.NotePrint;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.ExcelPrint.Actions
{
    /// <summary>
    /// Print and merge print: prints the filled workbook to the user's printer setting, or to the
    /// printer chosen in frmPrinter when there is none, and logs the print.
    /// </summary>
    public class PrintAction : PreviewAction
    {
        private string _printer = "";

        public PrintAction(Context ctx, ExcelPrintAction type) : base(ctx, type)
        {
        }

        protected override byte[] LoadExcelFileBuffer(DynamicObjectCollection templates, Dictionary<string, object> printPara, Dictionary<string, string> billPks)
        {
            object printer;
            if (printPara != null && printPara.TryGetValue("PrinterName", out printer))
            {
                _printer = Convert.ToString(printer);
            }
            return base.LoadExcelFileBuffer(templates, printPara, billPks);
        }

        /// <summary>
        /// Print quits Excel and deletes the file when it is done.
        /// </summary>
        protected override void AfterOpenExcelFile()
        {
            _excelApp.SelectPrinterBeforePrint = isWps =>
            {
                using (var frm = new frmPrinter())
                {
                    frm.ShowDialog();
                    return frm.PrinterName ?? "";
                }
            };
            _excelApp.WorkbookAfterPrint = printer =>
            {
                string log = string.Format(ResManager.LoadKDString("打印到{0}", "00222214030032601", SubSystemType.BOS), printer);
                WriteExcelPrintLog(log, ResManager.LoadKDString("打印", "00222214030032602", SubSystemType.BOS));
            };
            _excelApp.Print(_printer);
        }
    }
}
