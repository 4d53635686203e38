/*
 * Collects Win32 message, window-style and show-command constants, P/Invoke declarations from
 * user32 and shell32, and a few wrappers that combine them. Several exports are declared more than
 * once with different parameter types, so the same function can be called with strings, integers,
 * pointers or a struct. EditAction uses PostMessage here to post a key-down to the spreadsheet
 * window before quitting it.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Kingdee.BOS.ExcelPrint
{
    public class ImportFromDLL
    {
        public const int WM_COPYDATA = 0x004A;

        public const int SW_SHOWMAXIMIZED = 0x03;

        public const int SW_SHOW = 5;

        public const int SW_MINIMIZE = 6;

        public const int SW_RESTORE = 9;

        public const int GWL_EXSTYLE = -20;

        public const int WS_EX_NOACTIVATE = 0x08000000;

        public const int WS_EX_TOOLWINDOW = 0x00000080;

        public const int WS_EX_APPWINDOW = 0x00040000;

        public const int WS_EX_TOPMOST = 0x00000008;

        public const int WM_USER = 0x8000;

        /// <summary>
        /// Derived from WM_USER above: 0x8000 + 1 = 0x8001.
        /// </summary>
        public const int WM_THREADMSG = (WM_USER + 1);

        #region API

        [DllImport("User32.dll", EntryPoint = "ShowWindowAsync")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);

        [DllImport("User32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "IsIconic")]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
        public static extern IntPtr GetWindowThreadProcessId(IntPtr hWnd, out IntPtr ProcessId);

        [DllImport("user32.dll", EntryPoint = "AttachThreadInput")]
        public static extern IntPtr AttachThreadInput(IntPtr idAttach, IntPtr idAttachTo, int fAttach);

        [DllImport("user32.dll", EntryPoint = "GetCursorPos")]
        public static extern int GetCursorPos(ref POINTAPI lpPoint);

        /// <summary>
        /// This overload and the next two bind to the same SendMessage export and differ only in
        /// how lParam is marshalled: as a string, an int or a COPYDATASTRUCT reference.
        /// </summary>
        [DllImport("User32.DLL", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr hWnd, UInt32 Msg, int wParam, string lParam);

        [DllImport("User32.DLL", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr hWnd, UInt32 Msg, int wParam, int lParam);

        [DllImport("User32.DLL", EntryPoint = "PostMessage")]
        public static extern int PostMessage(IntPtr hWnd, UInt32 Msg, int wParam, int lParam);

        [DllImport("User32.DLL", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        [DllImport("User32.DLL", EntryPoint = "FindWindowEx")]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("User32.DLL", EntryPoint = "GetWindow")]
        public static extern IntPtr GetWindow(IntPtr hWnd, UInt32 nCmd);

        [DllImport("User32.DLL", EntryPoint = "GetWindowLong")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("User32.DLL", EntryPoint = "SetWindowLong")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// This overload and the next bind to the same export; one passes raw pointers and the
        /// other an int and a string.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "PostThreadMessage", CharSet = CharSet.Auto)]
        public static extern bool PostThreadMessage(Int32 threadId, UInt32 msg, IntPtr wParam, IntPtr lParam);

        [DllImport("User32.dll", EntryPoint = "PostThreadMessage", CharSet = CharSet.Auto)]
        public static extern bool PostThreadMessage(Int32 threadId, UInt32 msg, Int32 wParam, string lParam);

        /// <summary>
        /// Second declaration of the same export, with an int process-id out parameter; the wrapper
        /// below uses it.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "GetWindowThreadProcessId", CharSet = CharSet.Auto)]
        public static extern int GetWindowThreadProcessId(IntPtr hWnd, out Int32 pid);

        [DllImport("shell32.dll", EntryPoint = "ShellExecute")]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, WindowStyle nShowCmd);

        [DllImport("user32.dll", EntryPoint = "ShowWindow", SetLastError = true)]
        public static extern bool ShowWindow(IntPtr hWnd, UInt32 nCmdShow);

        /// <summary>
        /// The caller supplies the StringBuilder, and its capacity should be at least nMaxCount.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowText")]
        public static extern void GetWindowText(IntPtr h, StringBuilder s, int nMaxCount);

        #endregion

        /// <summary>
        /// Lets callers pass the WindowStyle enum by casting it to the int show command.
        /// </summary>
        public static void ShowWindowAsync(IntPtr hWnd, WindowStyle nCmdShow)
        {
            ShowWindowAsync(hWnd, (int)nCmdShow);
        }

        /// <summary>
        /// Reads the extended style, ORs in WS_EX_NOACTIVATE and writes it back, so all other style
        /// bits are kept.
        /// </summary>
        public static void NotShowInTaskbar(IntPtr hWnd)
        {
            int windlong = GetWindowLong(hWnd, GWL_EXSTYLE);
            windlong |= WS_EX_NOACTIVATE;
            SetWindowLong(hWnd, GWL_EXSTYLE, windlong);
        }

        public static void PostThreadMessage(int threadId, uint msg, string data)
        {
            // 消息是异步处理的，字符串复制到非托管内存，由接收方处理后用 Marshal.FreeHGlobal 释放
            IntPtr buffer = Marshal.StringToHGlobalAuto(data);
            // The buffer is freed here only when posting fails, because then no receiver will ever
            // free it.
            if (!PostThreadMessage(threadId, msg, IntPtr.Zero, buffer))
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// The API's return value, the thread id, is discarded; only the process id from the out
        /// parameter is returned.
        /// </summary>
        public static int GetWindowThreadProcessId(IntPtr hWnd)
        {
            int id = 0;
            GetWindowThreadProcessId(hWnd, out id);
            return id;
        }

        public static bool IsTopmost(IntPtr hWnd)
        {
            int style = GetWindowLong(hWnd, GWL_EXSTYLE);
            // Masks the extended style so that only the WS_EX_TOPMOST bit decides the result.
            return (style & WS_EX_TOPMOST) == WS_EX_TOPMOST;
        }
    }
}
