using Kingdee.BOS.Core.NotePrint;
using Kingdee.BOS.ExcelPrint.Core;
using Kingdee.BOS.Orm.DataEntity;
using System.Collections.Generic;

namespace Kingdee.BOS.ExcelPrint.Actions
{
    /// <summary>
    /// Preview, merge preview and design preview: the workbook opens hidden and Excel's print
    /// preview shows it. Nothing is uploaded on save, and EditAction's closing poll quits Excel
    /// and deletes the file.
    /// </summary>
    public class PreviewAction : EditAction
    {
        public PreviewAction(Context ctx, ExcelPrintAction type) : base(ctx, type)
        {
        }

        protected override void RegistExcelAppEvents()
        {
            // A preview must never overwrite the template.
        }

        protected override void BeforeOpenExcelFile(out bool createHangup, out bool showUI, out string pwd)
        {
            createHangup = true;
            showUI = false;
            pwd = "";
        }

        protected override void AfterOpenExcelFile()
        {
            _excelApp.Preview();
            base.AfterOpenExcelFile();
        }

        /// <summary>
        /// DesignView shows the first template's own bytes; the others the filled workbook.
        /// </summary>
        protected override byte[] LoadExcelFileBuffer(DynamicObjectCollection templates, Dictionary<string, object> printPara, Dictionary<string, string> billPks)
        {
            if (ActionType == ExcelPrintAction.DesignView)
            {
                return templates[0]["FData"] as byte[];
            }
            return ExcelPrintUtils.FillBillDataToTemplateForExportAction(CTX, FormId, templates, printPara, billPks, IsMergePrint);
        }
    }
}
