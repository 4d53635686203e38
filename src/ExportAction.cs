/*
 * Exports a bill to an .xlsx file that the user picks. Before the build, a save dialog asks for
 * the destination. The workbook comes from the export-specific fill routine. Afterwards the
 * generated file is copied over the destination, the export is logged, the local file is deleted
 * and the user may open the result.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.NotePrint;
using Kingdee.BOS.ExcelPrint.Actions.Helper;
using Kingdee.BOS.ExcelPrint.Actions.Service;
using Kingdee.BOS.ExcelPrint.Core;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Kingdee.BOS.ExcelPrint.Actions
{
    public class ExportAction : BaseAction
    {
        // 保存路径
        private string _dest = null;
        public ExportAction(Context ctx, ExcelPrintAction type)
            : base(ctx, type)
        {
            
        }

        protected override void BeforeBuildExcelFile(out bool cancelAction)
        {
            // The default file name comes from the form id.
            string fileName = DataService.GetExportDefaultName(CTX, FormId);  
            var dlg = new SaveFileDialog();
            dlg.Filter = "Excel Files | *.xlsx";
            dlg.FilterIndex = 0;
            dlg.Title = ResManager.LoadKDString("导出到", "00222214030032543", SubSystemType.BOS);
            dlg.FileName = fileName;
            dlg.RestoreDirectory = true;
            dlg.OverwritePrompt = true;
            //PC下弹出对话框后对话框后面出现灰色蒙板，关闭对话框蒙板不会消失 BOS-181最后得解决方案
            frmSplashScreen frm = null;
            // Outside the browser client, a splash form is made the dialog's owner and closed on
            // its own thread through Invoke afterwards.
            if (CTX.ClientType != ClientType.BROWSER)
            {
                frm = new frmSplashScreen(true);
            }
            // The waiting form is hidden while the dialog is open and shown again after it closes,
            // so it never covers the dialog.
            Tools.CloseWatingForm();
            if (frm == null)
            {
                cancelAction = dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK;
            }
            else
            {
                cancelAction = dlg.ShowDialog(frm) != System.Windows.Forms.DialogResult.OK;
                frm.Invoke(new Action(() =>
                {
                    frm.Close();
                }));
            }
            Tools.ShowWatingForm();

            if (!cancelAction)
            {
                // The destination is stored only after OK; otherwise it stays null and
                // AfterBuildExcelFile does nothing.
                this._dest = dlg.FileName;
            }
        }

        protected override void AfterBuildExcelFile(String excelFilePath)
        {
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(_dest))
            {
                // Overwriting is allowed because OverwritePrompt has already asked the user.
                System.IO.File.Copy(excelFilePath, _dest, true);
                // 插入导出记录
                WriteExcelPrintLog(string.Format(ResManager.LoadKDString("导出到{0}", "00222214030032545", SubSystemType.BOS), _dest));
                Tools.DeleteExcelFile(excelFilePath);
                if (Tools.KDMessageBoxShow(ResManager.LoadKDString("导出成功，是否打开文件？", "00222214030032546", SubSystemType.BOS), MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    if (File.Exists(_dest))
                    {
                        // Process.Start on a document path opens it with the program registered
                        // for .xlsx.
                        Process.Start(_dest);
                    }
                }
            }
        }

        protected override byte[] LoadExcelFileBuffer(DynamicObjectCollection templates, Dictionary<string, object> printPara, Dictionary<string, string> billPks)
        {
            return ExcelPrintUtils.FillBillDataToTemplateForExportAction(CTX, FormId, templates, printPara, billPks, IsMergePrint);
        }
    }
}
