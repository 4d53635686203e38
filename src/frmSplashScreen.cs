/*
 * A borderless 75-by-75 splash form that shows the Waiting image centred on a background made
 * transparent, and keeps itself on top with a timer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraSplashScreen;
using Kingdee.BOS.ExcelPrint.Core;

namespace Kingdee.BOS.ExcelPrint.Actions
{
    public partial class frmSplashScreen : SplashScreen
    {
        public frmSplashScreen()
        {
            InitializeComponent();
            InitStyle();
        }

        /// <summary>
        /// With onlyOnce set, the top-most timer stops after three ticks.
        /// </summary>
        public frmSplashScreen(bool onlyOnce) : this()
        {
            _onlyOnce = onlyOnce;
        }

        public override void ProcessCommand(Enum cmd, object arg)
        {
            base.ProcessCommand(cmd, arg);
        }

        /// <summary>
        /// Runs after InitializeComponent and overrides the designer's values, including the timer
        /// interval, which drops from 1000 to 100 ms.
        /// </summary>
        private void InitStyle()
        {
            this.Width = 75;
            this.Height = 75;
            ShowMode = ShowMode.Image;
            picLoading.Size = new Size(64, 64);
            picLoading.SizeMode = PictureBoxSizeMode.AutoSize;
            picLoading.Location = new Point((this.Width - picLoading.Width) / 2, (this.Height - picLoading.Height) / 2);
            picLoading.Image = Core.Resource.Waiting;
            picLoading.BackColor = Color.Transparent;
            this.FormBorderStyle = FormBorderStyle.None;
            this.BackColor = ColorTranslator.FromHtml("#666666");  //置背景色
            this.TransparencyKey = ColorTranslator.FromHtml("#666666");//待背景色与透明色匹配就会显示为透明了
            this.TopMost = true;
            this.timerTop.Enabled = true;
            this.timerTop.Interval = 100;
        }

        /// <summary>
        /// TopMost is set again on each tick in case another window has covered the form. With
        /// onlyOnce, ticks raise _count to 1, 2 and then 3, at which point the timer stops, about
        /// 300 ms after it starts. Without onlyOnce the timer keeps ticking while the form exists.
        /// </summary>
        private void timerTop_Tick(object sender, EventArgs e)
        {
            this.TopMost = true;

            // 只执行3次
            if (_onlyOnce)
            {
                _count++;
                if (_count == 3)
                {
                    this.timerTop.Enabled = false;
                }
            }
        }
    }
}
