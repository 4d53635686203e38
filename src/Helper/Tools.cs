using Kingdee.BOS.ExcelPrint.Actions.Entity;
using Kingdee.BOS.Log;
using Kingdee.BOS.Resource;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Kingdee.BOS.ExcelPrint.Actions.Helper
{
    /// <summary>
    /// Helpers shared by the actions: login, the waiting form, message boxes, the log, the
    /// temporary workbook files and the local Office, WPS and printers.
    /// </summary>
    public static class Tools
    {
        // Temporary workbooks are named from the time they are made, e.g. 20261213182312045.xlsx.
        private const string FileNameFormat = "yyyyMMddHHmmssfff";

        public static ClientType CurrentClientType { get; set; }

        /// <summary>
        /// The context of the request's UserId, UserName and optional ClientType; null, after a
        /// message, when UserId is not a positive number.
        /// </summary>
        public static Context Login(Dictionary<string, string> reqArgs)
        {
            string value;
            long userId;
            if (!reqArgs.TryGetValue("UserId", out value) || !long.TryParse(value, out userId) || userId <= 0)
            {
                KDMessageBoxShow(ResManager.LoadKDString("未获取到登录用户", "00222214030032598", SubSystemType.BOS));
                return null;
            }
            var ctx = new Context { UserId = userId };
            if (reqArgs.TryGetValue("UserName", out value))
            {
                ctx.UserName = value;
            }
            ClientType clientType;
            if (reqArgs.TryGetValue("ClientType", out value) && Enum.TryParse(value, true, out clientType))
            {
                ctx.ClientType = clientType;
            }
            return ctx;
        }

        public static void ShowWatingForm()
        {
            SplashScreenTool.Show(typeof(frmSplashScreen));
        }

        public static void CloseWatingForm()
        {
            SplashScreenTool.Close();
        }

        public static void KDMessageBoxShow(string msg, Exception ex = null)
        {
            if (ex != null)
            {
                WriteLog(ex.ToString());
                msg = msg + Environment.NewLine + ex.Message;
            }
            KDMessageBoxShow(msg, MessageBoxButtons.OK);
        }

        public static DialogResult KDMessageBoxShow(string msg, MessageBoxButtons buttons)
        {
            // The waiting form stays on top, so it is closed before the message shows.
            CloseWatingForm();
            return MessageBox.Show(msg, "", buttons);
        }

        /// <summary>
        /// Answers, from any thread, the message boxes still open; under Mono each is a form of
        /// the application.
        /// </summary>
        public static void CloseKDMessageBox()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (form.GetType().DeclaringType == typeof(MessageBox))
                {
                    form.Invoke(new Action(form.Close));
                }
            }
        }

        public static Exception KDBaseException(Exception ex)
        {
            return ex.GetBaseException();
        }

        public static void WriteLog(string log)
        {
            Logger.Info("ExcelPrint", log);
        }

        public static string GetFileFullPathFromDateTime()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ExcelPrint");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, DateTime.Now.ToString(FileNameFormat) + ".xlsx");
        }

        /// <summary>
        /// True for a name, bare or with its path, that GetFileFullPathFromDateTime gives.
        /// </summary>
        public static bool IsExcelPrintFile(string fileName)
        {
            DateTime time;
            return StringComparer.OrdinalIgnoreCase.Equals(Path.GetExtension(fileName), ".xlsx")
                && DateTime.TryParseExact(Path.GetFileNameWithoutExtension(fileName), FileNameFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out time);
        }

        public static void DeleteExcelFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (IOException)
            {
                // Still held by Excel or WPS: left for a later run.
            }
        }

        /// <summary>
        /// True when Excel or WPS spreadsheets is registered for COM. A look-up that fails (as
        /// under Mono) counts as not found; nothing is created here.
        /// </summary>
        public static bool WpsOrOfficeIsAvailable()
        {
            foreach (string progId in new[] { "Excel.Application", "KET.Application", "ET.Application" })
            {
                try
                {
                    if (Type.GetTypeFromProgID(progId) != null)
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                }
            }
            KDMessageBoxShow(ResManager.LoadKDString("未检测到Office Excel或WPS表格，请先安装", "00222214030032599", SubSystemType.BOS));
            return false;
        }

        public static Process GetProcess(IntPtr hWnd)
        {
            try
            {
                int pid = ImportFromDLL.GetWindowThreadProcessId(hWnd);
                return pid == 0 ? null : Process.GetProcessById(pid);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static List<PrinterEntity> GetAllPrinter()
        {
            string defaultPrinter = new PrinterSettings().PrinterName;
            return PrinterSettings.InstalledPrinters.Cast<string>()
                .Select(name => new PrinterEntity { PrintName = name, IsDefault = name == defaultPrinter })
                .ToList();
        }
    }
}
