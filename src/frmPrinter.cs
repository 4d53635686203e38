/*
 * Shows a small modal dialog that lists the installed printers with the system default selected.
 * OK stores the chosen name in PrinterName and closes with DialogResult.OK; Cancel sets it to ""
 * and closes with Cancel. InitializeComponent creates the controls, InitStyle then sets the
 * window's size and behavior, and the list is filled on load.
 */
using Kingdee.BOS.ExcelPrint.Actions.Entity;
using Kingdee.BOS.ExcelPrint.Actions.Helper;
using Kingdee.BOS.Resource;
using Kingdee.BOS.WinForm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace Kingdee.BOS.ExcelPrint.Actions
{
    public class frmPrinter : frmBase
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox grbPrinter;
        private System.Windows.Forms.Label lblName;
        private DevExpress.XtraEditors.SimpleButton btnCancel;
        private DevExpress.XtraEditors.SimpleButton btnOk;
        private DevExpress.XtraEditors.ComboBoxEdit cmbPrinter;

        /// <summary>
        /// Stays null until a button is pressed; callers should check DialogResult before reading
        /// it.
        /// </summary>
        public String PrinterName { get; set; }
        public frmPrinter()
        {
            InitializeComponent();
            // InitStyle must run after InitializeComponent because it resizes controls created
            // there. With a 320×180 window, the group box becomes 280×120.
            InitStyle();
        }

        protected override void OnLoad(EventArgs e)
        {
            // The list is filled before base.OnLoad so that Load event handlers already see the
            // items.
            BindPrinter();
            base.OnLoad(e);
        }

        protected override void OnShown(EventArgs e)
        {
            this.TopMost = true;
            base.OnShown(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }

        private void InitStyle()
        {
            this.Size = new Size(320, 180);
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ControlBox = false;
            this.ShowInTaskbar = false;
            this.AutoSize = false;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;

            this.grbPrinter.Size = new Size(this.Size.Width - 40,this.Size.Height - 60);
            this.grbPrinter.Location = new Point(12, 10);
            // Hiding the text editor means a printer can only be picked from the list, not typed.
            this.cmbPrinter.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            var selected = this.cmbPrinter.SelectedItem as ComboxData;
            if (selected == null)
            {
                return;
            }
            this.PrinterName = selected.Value;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            PrinterName = "";
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void BindPrinter()
        {
            List<PrinterEntity> printers = Tools.GetAllPrinter();
            foreach (PrinterEntity p in printers)
            {
                var comItem = new ComboxData();
                comItem.Text = p.PrintName;
                comItem.Value = p.PrintName;
                this.cmbPrinter.Properties.Items.Add(comItem);
                // If more than one printer reports IsDefault, the last one listed stays selected.
                if (p.IsDefault)
                {
                    this.cmbPrinter.SelectedItem = comItem;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPrinter));
            this.grbPrinter = new System.Windows.Forms.GroupBox();
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            this.btnOk = new DevExpress.XtraEditors.SimpleButton();
            this.cmbPrinter = new DevExpress.XtraEditors.ComboBoxEdit();
            this.lblName = new System.Windows.Forms.Label();
            this.grbPrinter.SuspendLayout();
            this.SuspendLayout();
            // 
            // grbPrinter
            // 
            this.grbPrinter.Controls.Add(this.btnCancel);
            this.grbPrinter.Controls.Add(this.btnOk);
            this.grbPrinter.Controls.Add(this.cmbPrinter);
            this.grbPrinter.Controls.Add(this.lblName);
            this.grbPrinter.Location = new System.Drawing.Point(0, 0);
            this.grbPrinter.Name = "grbPrinter";
            this.grbPrinter.Size = new System.Drawing.Size(265, 120);
            this.grbPrinter.TabIndex = 0;
            this.grbPrinter.TabStop = false;
            this.grbPrinter.Text = ResManager.LoadKDString("打印机", "00222214030032547", SubSystemType.BOS);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(139, 71);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = ResManager.LoadKDString("取消", "00222214030032548", SubSystemType.BOS);
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(46, 71);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = ResManager.LoadKDString("确定", "00222214030032549", SubSystemType.BOS);
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // cmbPrinter
            // 
            this.cmbPrinter.Location = new System.Drawing.Point(53, 33);
            this.cmbPrinter.Name = "cmbPrinter";
            this.cmbPrinter.Size = new System.Drawing.Size(169, 20);
            this.cmbPrinter.TabIndex = 1;
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Location = new System.Drawing.Point(21, 35);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(29, 12);
            this.lblName.TabIndex = 0;
            this.lblName.Text = ResManager.LoadKDString("名称", "00222214030032550", SubSystemType.BOS);
            // 
            // frmPrinter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 142);
            this.Controls.Add(this.grbPrinter);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmPrinter";
            this.Text = ResManager.LoadKDString("打印选项", "00222214030032551", SubSystemType.BOS);
            this.grbPrinter.ResumeLayout(false);
            this.grbPrinter.PerformLayout();
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// Holds one combo box item, where Text is what is displayed and Value is the name returned as
    /// PrinterName.
    /// </summary>
    public class ComboxData
    {
        public string Text { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// The combo box shows items through ToString, so Text is what the user sees.
        /// </summary>
        public override string ToString()
        {
            return this.Text;
        }

    }
}
