/*
 * Opens a single print template for editing in a spreadsheet application and writes each save back
 * to the server. LoadExcelFileBuffer takes the first template row, starts a network-control task
 * for its id, and returns the stored bytes only when that call reports no message.
 * AfterBuildExcelFile then creates an ExcelAppHelper, hooks its save callback, opens the built
 * file and starts a 1.5-second poll. Each save of the working file is read back through ToBuffer
 * and stored with SaveExcelTemplate. When the poll finds the file closed, or finds the helper
 * released, it releases the network control, quits the application and deletes the local file.
 */
using Kingdee.BOS.ExcelPrint.Actions.Helper;
using Kingdee.BOS.ExcelPrint.Actions.Service;
using Kingdee.BOS.ExcelPrint.Core;
using Kingdee.BOS.Core.NotePrint;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.ExcelPrint.Actions
{
    public class EditAction : BaseAction
    {
        /// <summary>
        /// Message id that ReleaseAction posts with the Escape key code to the helper's window
        /// handle.
        /// </summary>
        private const uint WM_KEYDOWN = 0x0100;

        /// <summary>
        /// Created in AfterBuildExcelFile and set to null by ReleaseAction; the close poll treats
        /// null as "already released".
        /// </summary>
        protected ExcelAppHelper _excelApp;

        /// <summary>
        /// Name and id of the edited template, read in LoadExcelFileBuffer and used by the save
        /// callback and its messages.
        /// </summary>
        private string _templateName;
        private string _templateId;
        private System.Threading.Timer _netCtlTimer;
        /// <summary>
        /// Re-entry guard for the save callback. ToBuffer can call wb.Save() inside
        /// ValidateTemplate, and that save raises WorkbookAfterSave again. If the event is raised
        /// during the outer handler, the flag makes the nested call return at once, so the template
        /// is stored and logged once.
        /// </summary>
        private bool _saving = false;
        private object _locker = new object();

        #region 方法

        public EditAction(Context ctx, ExcelPrintAction type) : base(ctx, type)
        {
        }

        #endregion

        protected override void BeforeBuildExcelFile(out bool cancelAction)
        {
            // Cancels the whole action when neither WPS nor Office can be used.
            cancelAction = !Tools.WpsOrOfficeIsAvailable();
        }

        protected override void AfterBuildExcelFile(string excelFilePath)
        {
            _excelApp = new ExcelAppHelper();
            // Handlers are attached before the file is opened, so no save of the working file can
            // be missed.
            RegistExcelAppEvents();

            string pwd;
            bool showUI, createHangup;
            // Subclass hook; by default a hang-up instance is created, the window is shown and no
            // password is set.
            BeforeOpenExcelFile(out createHangup, out showUI, out pwd);
            OpenExcelFile(excelFilePath, createHangup, showUI, pwd);
            AfterOpenExcelFile();

            // The waiting form is closed only after the file is open and the poll is running.
            Tools.CloseWatingForm();
        }

        protected virtual void RegistExcelAppEvents()
        {
            _excelApp.WorkbookAfterSave += new Action<Workbook, bool>((wb, success) =>
            {
                if (_saving) return;
                try
                {
                    _saving = true;
                    // Only successful saves of a file that Tools.IsExcelPrintFile accepts reach
                    // the server.
                    if (success && Tools.IsExcelPrintFile(wb.Name))
                    {
                        var buffer = _excelApp.ToBuffer(FormId, wb);
                        // A null or empty buffer skips both the server write and the log entry.
                        if (buffer != null && buffer.Length > 0)
                        {
                            DataService.SaveExcelTemplate(CTX, _templateId, buffer);
                            string msg = string.Format(ResManager.LoadKDString("【{0}】修改成功", "00222214030032539", SubSystemType.BOS), _templateName);
                            WriteExcelPrintLog(msg, ResManager.LoadKDString("编辑", "00222214030032597", SubSystemType.BOS));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are shown to the user; the finally block still clears the guard so
                    // later saves are handled.
                    Tools.KDMessageBoxShow(ResManager.LoadKDString("保存失败！", "00222214030032541", SubSystemType.BOS), ex);
                }
                finally
                {
                    _saving = false;
                }
            });
        }

        protected virtual void BeforeOpenExcelFile(out bool createHangup, out bool showUI, out string pwd)
        {
            createHangup = true;
            showUI = true;
            pwd = "";
        }

        private void OpenExcelFile(string excelFilePath, bool createHangup, bool showUI, string pwd)
        {
            // With a hang-up, CreateHangUpApp keeps the first application instance aside and moves
            // the event hooks to a fresh instance that opens the file.
            if (createHangup)
            {
                _excelApp.CreateHangUpApp();
            }
            _excelApp.OpenExcelFile(excelFilePath, showUI, pwd);
        }

        protected virtual void AfterOpenExcelFile()
        {
            RunNetCtlTimer();
        }

        private void RunNetCtlTimer()
        {
            // The callback runs on a thread-pool thread, first at once and then every 1500 ms. Any
            // exception is swallowed, so a failed check simply waits for the next tick.
            _netCtlTimer = new System.Threading.Timer(obj =>
            {
                try
                {
                    if (_excelApp == null || _excelApp.ExcelPrintFileIsClosed)
                    {
                        // Disposing first stops further ticks, so the cleanup below is not started
                        // again by later ticks.
                        _netCtlTimer.Dispose();
                        ReleaseNetCtl();
                        // After ReleaseAction the helper is null and has already quit, so only the
                        // network control and the file are left to clean up.
                        if (_excelApp != null)
                        {
                            _excelApp.Quit();
                        }
                        Tools.DeleteExcelFile(ExcelFilePath);
                    }
                }
                catch (Exception)
                {
                }
            }, null, 0, 1500);
        }

        public override void ReleaseAction()
        {
            if (_excelApp != null)
            {
                // A key-down of Escape is posted to the window before quitting.
                ImportFromDLL.PostMessage(_excelApp.Handle, WM_KEYDOWN, (int)Keys.Escape, 0x10001);
                _excelApp.Quit();
                // Clearing the field signals the close poll. On its next tick it releases the
                // network control and deletes the file without quitting a second time.
                _excelApp = null;
            }
            base.ReleaseAction();
        }

        protected override byte[] LoadExcelFileBuffer(DynamicObjectCollection templates, Dictionary<string, object> printPara, Dictionary<string, string> billPks)
        {
            // Only the first template row is used; its FName and FID fields feed the callback
            // messages and the server save.
            _templateName = templates[0]["FName"].ToString();
            _templateId = templates[0]["FID"].ToString();
            string taskId;
            // Network control is requested for this one template id under the edit label, and the
            // returned task id is kept in TaskId.
            var resMsg = DataService.StartNetWorkControl(FormId, new List<string> { _templateId }, ResManager.LoadKDString("修改", "00222214030032542", SubSystemType.BOS), out taskId);
            TaskId = taskId;
            // An empty or whitespace message means control was granted, so the template's stored
            // FData bytes are returned.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(resMsg))
            {
                return templates[0]["FData"] as byte[];
            }
            // Otherwise the message is shown with the template id replaced by its name, and null
            // is returned.
            Tools.KDMessageBoxShow(resMsg.Replace(_templateId, _templateName));
            return null;
        }
    }
}
