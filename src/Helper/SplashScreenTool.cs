/*
 * Static helpers around the DevExpress SplashScreenManager that show a waiting form of a given
 * type, close it and update its caption or description.
 */
using DevExpress.XtraSplashScreen;
using System;
using System.Drawing;
using System.Windows.Forms;
using Kingdee.BOS.ExcelPrint.Core;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.ExcelPrint.Actions.Helper
{
    public class SplashScreenTool
    {
        /// <summary>
        /// Both fade flags are false, so the form appears and disappears without fading.
        /// </summary>
        private const bool FadeIn = false;
        private const bool FadeOut = false;

        /// <summary>
        /// 如果窗体已经存在
        /// 是否抛出异常
        /// </summary>
        const bool ThrowExceptionIfIsAlreadyShown = false;

        /// <summary>
        /// 如果窗体已经被关闭
        /// 是否抛出异常 
        /// </summary>
        const bool ThrowExceptionIfIsAlreadyClosed = false;

        /// <summary>
        /// Any existing splash form is closed first, so at most one is shown. The position is
        /// ((width - 75) / 2, (height - 75) / 2) of the primary working area, which centres a
        /// 75-pixel form; for 1920×1040 that gives (922, 482).
        /// </summary>
        public static void Show(Type type)
        {
            Close();

            int x, y;
            Point p;
            Rectangle rect = Screen.PrimaryScreen.WorkingArea;
            x = rect.Width - 75;
            y = Screen.PrimaryScreen.WorkingArea.Height - 75;
            p = new Point(x / 2, y / 2);

            SplashScreenManager.ShowForm(null, type, FadeIn, FadeOut, ThrowExceptionIfIsAlreadyShown, SplashFormStartPosition.Manual, p);
        }

        /// <summary>
        /// Same placement as the other overload, but the form is shown with parentForm as its
        /// owner.
        /// </summary>
        public static void Show(Type type, Form parentForm)
        {
            Close();

            int x, y;
            Point p;
            Rectangle rect = Screen.PrimaryScreen.WorkingArea;
            x = rect.Width - 75;
            y = Screen.PrimaryScreen.WorkingArea.Height - 75;
            p = new Point(x / 2, y / 2);

            SplashScreenManager.ShowForm(parentForm, type, FadeIn, FadeOut, ThrowExceptionIfIsAlreadyShown, SplashFormStartPosition.Manual, p);
        }

        /// <summary>
        /// Does nothing when no default manager exists.
        /// </summary>
        public static void Close()
        {
            if (SplashScreenManager.Default != null)
            {
                SplashScreenManager.CloseForm(true, 0, null);
            }
        }

        public static void SetCaption(string caption)
        {
            // Null or empty text is ignored, and so is a call made when no form is shown.
            if (SplashScreenManager.Default != null && !string.IsNullOrEmpty(caption))
            {
                SplashScreenManager.Default.SetWaitFormCaption(caption);
            }
        }

        public static void SetDescription(string description)
        {
            if (SplashScreenManager.Default != null && !string.IsNullOrEmpty(description))
            {
                SplashScreenManager.Default.SetWaitFormDescription(description);
            }
        }
    }
}
