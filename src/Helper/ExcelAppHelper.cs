/*
 * Wraps one spreadsheet application instance opened on a single working file and turns its
 * workbook events into optional callback properties. The constructor creates the application and
 * registers save, before-close and before-print handlers. OpenExcelFile records the working path,
 * which IsWorkingFile uses so that events from other workbooks are ignored. Closed state lives in
 * _hasClosed and is written by a one-second poll started when the working workbook is about to
 * close, by Close, and by ExcelPrintFileIsClosed when the owning process is gone. Print, Preview
 * and ToBuffer act on the open workbook, while Quit closes it, kills the process found from the
 * window handle and deletes the working file.
 */
using Kingdee.BOS.ExcelPrint.Core;
using Kingdee.BOS.Util;
using Microsoft.Office.Interop.Excel;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace Kingdee.BOS.ExcelPrint.Actions.Helper
{
    public class ExcelAppHelper
    {
        /// <summary>
        /// Current application; CreateHangUpApp replaces it with a new instance.
        /// </summary>
        private Application _app = null;
        /// <summary>
        /// Full path of the working file, set by OpenExcelFile and matched case-insensitively
        /// against workbook FullName values.
        /// </summary>
        private string _filePath;
        /// <summary>
        /// Written by the close poll, Close and ExcelPrintFileIsClosed; the close poll can set it
        /// back to false while the workbook is still listed.
        /// </summary>
        private bool _hasClosed = false;
        /// <summary>
        /// True when the application's process name is "et" ignoring case; decides how closing and
        /// printing behave.
        /// </summary>
        private bool _isWps;
        /// <summary>
        /// Keeps the instance that was current before CreateHangUpApp swapped in a new one.
        /// </summary>
        private Application _appHangUp;
        /// <summary>
        /// Close poll; only one exists at a time, and it is set to null once closing is confirmed.
        /// </summary>
        private Timer _closedTimer;

        public Action<Workbook, bool> WorkbookAfterSave { get; set; }

        public Action<string> WorkbookAfterPrint { get; set; }

        /// <summary>
        /// Receives _isWps and returns a printer name; a null or blank result makes Print skip
        /// printing.
        /// </summary>
        public Func<bool, string> SelectPrinterBeforePrint { get; set; }

        /// <summary>
        /// Its return value becomes the Cancel flag of the application's before-print event.
        /// </summary>
        public Func<bool> WorkbookBeforePrint { get; set; }

        /// <summary>
        /// Window handle of _app, used to find the owning process for close checks and for Kill in
        /// Quit.
        /// </summary>
        private IntPtr _handle = IntPtr.Zero;

        public IntPtr Handle
        {
            get { return _handle; }
        }

        /// <summary>
        /// Reads Hwnd lazily if the handle is still zero. A missing or exited process counts as
        /// closed. Outside WPS, a process without a main window also counts as closed. Once true,
        /// the property returns true without touching the application again.
        /// </summary>
        public bool ExcelPrintFileIsClosed
        {
            get
            {
                if (!_hasClosed && _app != null)
                {
                    if (_handle == IntPtr.Zero) 
                    {
                        _handle = new IntPtr(_app.Hwnd);
                    }
                    var p = Tools.GetProcess(_handle);
                    if (p == null || p.HasExited)
                    {
                        _hasClosed = true;
                    }
                    else if (!_isWps)  // WPS应用程序第二次打开时MainWindowTitle属性值为空，所以无法处理
                    {
                        _hasClosed = p.MainWindowHandle == IntPtr.Zero;
                    }
                }
                return _hasClosed;
            }
        }

        public ExcelAppHelper()
        {
            // DisplayAlerts is turned off so the application shows no prompts of its own.
            _app = (Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
            _app.DisplayAlerts = false;
            _handle = new IntPtr(_app.Hwnd);
            var p = Tools.GetProcess(_handle);
            _isWps = StringUtils.EqualsIgnoreCase(p.ProcessName, "et");
            RegistAppEvent();
        }

        #region Excel应用程序事件处理

        private void RegistAppEvent()
        {
            _app.WorkbookAfterSave += new AppEvents_WorkbookAfterSaveEventHandler(_app_WorkbookAfterSave);
            _app.WorkbookBeforeClose += new AppEvents_WorkbookBeforeCloseEventHandler(_app_WorkbookBeforeClose);
            _app.WorkbookBeforePrint += new AppEvents_WorkbookBeforePrintEventHandler(_app_WorkbookBeforePrint);
        }

        /// <summary>
        /// Removing a freshly created delegate works because delegate equality compares target and
        /// method.
        /// </summary>
        private void UnRegistAppEvent()
        {
            if (_app == null) return;
            _app.WorkbookAfterSave -= new AppEvents_WorkbookAfterSaveEventHandler(_app_WorkbookAfterSave);
            _app.WorkbookBeforeClose -= new AppEvents_WorkbookBeforeCloseEventHandler(_app_WorkbookBeforeClose);
            _app.WorkbookBeforePrint -= new AppEvents_WorkbookBeforePrintEventHandler(_app_WorkbookBeforePrint);
        }

        /// <summary>
        /// 保存文档后
        /// </summary>
        /// <param name="Wb"></param>
        /// <param name="Success"></param>
        private void _app_WorkbookAfterSave(Workbook Wb, bool Success)
        {
            // Callback exceptions are swallowed so they do not propagate back into the
            // application's event.
            if (WorkbookAfterSave != null && IsWorkingFile(Wb.FullName))
            {
                try
                {
                    WorkbookAfterSave(Wb, Success);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// 关闭工作簿前
        /// </summary>
        /// <param name="Wb"></param>
        /// <param name="Cancel"></param>
        private void _app_WorkbookBeforeClose(Workbook Wb, ref bool Cancel)
        {
            // Only the working workbook starts the poll. Cancel is left untouched, so the close
            // goes ahead.
            if (!IsWorkingFile(Wb.FullName)) return;

            RunClosedTimer(Wb.Application);
        }

        /// <summary>
        /// Every second the poll counts the open workbooks whose name matches the working file. For
        /// example, one match keeps _hasClosed false and polling continues. Zero matches set it
        /// true and dispose the timer.
        /// </summary>
        private void RunClosedTimer(Application app)
        {
            Action<object> closeAction = obj =>
            {
                try
                {
                    var wbs = app.Workbooks;
                    int size = wbs.Count;
                    int showCount = 0;
                    // Workbooks is indexed from 1.
                    for (int i = 1; i <= size; i++)
                    {
                        string name = null;
                        var workbook = wbs[i];
                        // A workbook that fails to report its name stays null, which IsWorkingFile
                        // rejects.
                        try
                        {
                            if (workbook != null)
                            {
                                name = workbook.FullName;
                            }
                        }
                        catch (Exception)
                        {
                        }
                        if (IsWorkingFile(name))
                        {
                            showCount++;
                        }
                    }
                    _hasClosed = (showCount == 0);
                    if (_hasClosed)
                    {
                        _closedTimer.Dispose();
                        _closedTimer = null;
                    }
                }
                catch (Exception)
                {
                    // An application that was quit or has exited no longer answers; closed is
                    // flagged by then, so polling stops.
                    if (_hasClosed && _closedTimer != null)
                    {
                        _closedTimer.Dispose();
                        _closedTimer = null;
                    }
                }
            };

            // Repeated before-close events reuse the running poll instead of starting another.
            if (_closedTimer == null)
            {
                _closedTimer = new Timer(closeAction.Invoke, null, 0, 1000);
            }
        }

        /// <summary>
        /// 打印工作表前
        /// </summary>
        /// <param name="Wb"></param>
        /// <param name="Cancel"></param>
        private void _app_WorkbookBeforePrint(Workbook Wb, ref bool Cancel)
        {
            if (IsWorkingFile(Wb.FullName) && WorkbookBeforePrint != null)
            {
                try
                {
                    // If the callback throws, Cancel keeps its incoming value.
                    Cancel = WorkbookBeforePrint();
                }
                catch (Exception)
                {
                }
                // Print always ends by calling Quit, so under WPS a cancelled print also shuts the
                // application down.
                if (Cancel && _isWps)
                {
                    // WPS右击列表文件，选择打印时，如果点击打印按钮不出现打印窗体，再次手动打印
                    Print();
                }
            }
        }

        #endregion

        /// <summary>
        /// A blank printer argument is filled from SelectPrinterBeforePrint. If it is still blank,
        /// nothing is printed. Every worksheet of the first workbook goes to that printer, and
        /// WorkbookAfterPrint is told the name. The finally block calls Quit on every path, so the
        /// helper is finished after any Print call.
        /// </summary>
        public void Print(string printer = "")
        {
            try
            {
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(printer))
                {
                    if (SelectPrinterBeforePrint != null)
                    {
                        printer = SelectPrinterBeforePrint(_isWps);
                    }
                }

                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(printer))
                {
                    Tools.CloseWatingForm();
                    _app.Workbooks[1].Worksheets.PrintOutEx(Missing.Value, Missing.Value, Missing.Value, Missing.Value, printer, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                    if (this.WorkbookAfterPrint != null)
                    {
                        this.WorkbookAfterPrint(printer);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                Quit();
            }
        }

        /// <summary>
        /// Event hooks move from the old instance to the new one, and the handle is refreshed;
        /// _isWps is not recomputed.
        /// </summary>
        public void CreateHangUpApp()
        {
            UnRegistAppEvent();
            Application newApp = (Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
            newApp.DisplayAlerts = false;
            _appHangUp = _app;
            _app = newApp;

            _handle = new IntPtr(_app.Hwnd);
            RegistAppEvent();
        }

        private void Close()
        {
            try
            {
                // The flag is set before closing, so it stays set even if closing throws.
                _hasClosed = true;
                if (!_isWps)  // 出于稳定，不关闭wps，否则下次打开wps会出问题，也有可能只是我电脑的原因
                {
                    _app.Workbooks.Close();
                    _app.Quit();
                }
            }
            catch (Exception)
            {
            }
        }

        public void Preview()
        {
            try
            {
                // Minimising and then maximising a newly shown window brings it to the front.
                if (!_app.Visible)
                {
                    _app.Visible = true;
                    _app.WindowState = XlWindowState.xlMinimized;
                    _app.WindowState = XlWindowState.xlMaximized;
                }

                Tools.CloseWatingForm();
                _app.Workbooks[1].Worksheets.PrintPreview();
                // After the preview call returns, the application is minimised, removed from the
                // taskbar and hidden again.
                _app.WindowState = XlWindowState.xlMinimized;
                _app.ShowWindowsInTaskbar = false;
                _app.Visible = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The workbook is validated first, which may save it. The bytes are then read from the
        /// working path rather than from wb. FileShare.ReadWrite lets the file be read while the
        /// application still holds it open.
        /// </summary>
        public byte[] ToBuffer(string formId, Workbook wb)
        {
            ValidateTemplate(formId, wb);
            using (FileStream fs = new FileStream(_filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                byte[] buffer = new byte[fs.Length];
                fs.Read(buffer, 0, buffer.Length);
                return buffer;
            }
        }

        /// <summary>
        /// Makes sure the workbook has a sheet named Template, renaming the first sheet if none
        /// exists. It also makes sure there is a DataSource sheet, adding one if missing, and that
        /// its cell B3 holds formId. For example, a workbook with only Sheet1 is renamed, gains
        /// DataSource, gets B3 set and is saved once. The save raises WorkbookAfterSave again.
        /// </summary>
        private void ValidateTemplate(string formId, Workbook wb)
        {
            bool Exists_Template = false;
            bool hasModify = false;
            foreach (Worksheet ws in wb.Sheets)
            {
                if (ws.Name.Equals("Template", StringComparison.OrdinalIgnoreCase))
                {
                    Exists_Template = true;
                    break;
                }
            }

            // A workbook with no sheets is left without a Template sheet.
            if (!Exists_Template && wb.Sheets.Count > 0)
            {
                wb.Sheets[1].Name = "Template";
                hasModify = true;
            }

            var sheets = wb.Worksheets.GetEnumerator();
            Worksheet wsDs = null;
            while (sheets.MoveNext())
            {
                var item = sheets.Current as Worksheet;
                if (StringUtils.EqualsIgnoreCase(item.Name, "DataSource"))
                {
                    wsDs = item;
                    break;
                }
            }

            if (wsDs == null)
            {
                wsDs = wb.Worksheets.Add() as Worksheet;
                wsDs.Name = "DataSource";
            }

            var cell = wsDs.Cells[3, 2] as Range;
            // Cells[3, 2] is row 3, column 2, so cell B3 is compared case-insensitively with
            // formId.
            string oldFormId = cell.Value;
            if (!StringUtils.EqualsIgnoreCase(oldFormId, formId))
            {
                cell.Value = formId;
                hasModify = true;
            }

            // The workbook is saved only when the sheet was renamed or the form id changed.
            if (hasModify)
            {
                wb.Save();
            }
        }

        /// <summary>
        /// The process is killed even for WPS, where Close leaves the application open; all errors
        /// are swallowed.
        /// </summary>
        public void Quit()
        {
            try
            {
                Close();
                // 移除Excel进程
                var p = Tools.GetProcess(_handle);
                if (p != null)
                {
                    p.Kill();
                }
                Tools.DeleteExcelFile(_filePath);
            }
            catch (Exception)
            {
            }
        }

        #region Command

        public void OpenExcelFile(string filePath, bool showUI = true, string pwd = "")
        {
            try
            {
                // The path is recorded before opening, so IsWorkingFile matches even if Open
                // throws; all errors are swallowed and the caller gets no failure signal.
                _filePath = filePath;
                var wb = _app.Workbooks.Open(_filePath);
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(pwd))
                {
                    // A non-blank password is applied and saved at once.
                    wb.Password = pwd;
                    wb.Save();
                }
                _app.Visible = showUI;
                if (_app.Visible)
                {
                    _app.WindowState = XlWindowState.xlMinimized;
                    _app.WindowState = XlWindowState.xlMaximized;
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        private bool IsWorkingFile(string wbName)
        {
            // Null or blank names never match. Otherwise the name must pass Tools.IsExcelPrintFile
            // and equal the working path ignoring case.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(wbName)) return false;
            return Tools.IsExcelPrintFile(wbName) && StringUtils.EqualsIgnoreCase(wbName, _filePath);
        }
    }
}
