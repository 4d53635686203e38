using System;
using System.Runtime.InteropServices;

namespace Kingdee.BOS.ExcelPrint
{
    /// <summary>
    /// Show commands (nCmdShow) for ShowWindow, ShowWindowAsync and ShellExecute.
    /// </summary>
    public enum WindowStyle
    {
        SW_HIDE = 0,
        SW_SHOWNORMAL = 1,
        SW_SHOWMINIMIZED = 2,
        SW_SHOWMAXIMIZED = 3,
        SW_SHOWNOACTIVATE = 4,
        SW_SHOW = 5,
        SW_MINIMIZE = 6,
        SW_SHOWMINNOACTIVE = 7,
        SW_SHOWNA = 8,
        SW_RESTORE = 9,
        SW_SHOWDEFAULT = 10
    }

    /// <summary>
    /// Win32 POINT, the screen coordinates GetCursorPos fills.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINTAPI
    {
        public int X;
        public int Y;
    }

    /// <summary>
    /// Win32 COPYDATASTRUCT, the lParam of WM_COPYDATA.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpData;
    }
}
