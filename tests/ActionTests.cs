/*
 * Exercises the print actions end to end against a database that each test rebuilds. A job that
 * shows dialogs runs on its own thread through Start, while the test thread waits for the expected
 * form or message box, answers it and checks that the job ends. Results are then read back with
 * ClosedXML from the chosen path, the returned bytes or the action's ExcelFilePath, and checked
 * against the log and lock tables. Tests using the NoExcel actions skip the Office check and
 * delete the temp files those actions leave.
 */
using ClosedXML.Excel;
using Kingdee.BOS.Core.NotePrint;
using Kingdee.BOS.ExcelPrint.Actions;
using Kingdee.BOS.ExcelPrint.Actions.Helper;
using Kingdee.BOS.ExcelPrint.Core;
using Kingdee.BOS.ServiceHelper;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static Kingdee.BOS.ExcelPrint.Tests.TestSupport;

namespace Kingdee.BOS.ExcelPrint.Tests
{
    public class ActionTests
    {
        /// <summary>
        /// Each test starts from the same two bills and two templates, so it sees the same rows
        /// whatever test ran before it.
        /// </summary>
        public ActionTests()
        {
            ResetDatabase();
        }

        [Fact]
        public void ExportWritesOneFilledSheetPerBillToTheChosenPath()
        {
            string dest = Path.Combine(Path.GetTempPath(), "export-test.xlsx");
            File.Delete(dest);
            // Counted before the job so that the check at the end shows the export left no new
            // file in the temp folder.
            int tempFiles = TempFileCount();

            // Bills are asked for as 1002 then 1001, and Load keeps that order, so the first sheet
            // holds B-1002.
            var job = Start(() => new CommonActions().DoAction(Request("Export", "TPL_A", "1002", "1001")));
            WaitForForm(f => f.Text == "导出到");
            foreach (var args in new[] { "key ctrl+a", "type " + dest, "key Return" })
            {
                // xdotool types into whatever window has focus: ctrl+a selects the name already in
                // the dialog so the typed path replaces it, and Return confirms.
                Process.Start("xdotool", args).WaitForExit();
            }
            // Answering No lets the job finish without opening the written file.
            Assert.Equal("导出成功，是否打开文件？", AnswerMessageBox(DialogResult.No));
            AssertEnds(job);

            using (var wb = new XLWorkbook(dest))
            {
                // Both sheets are named after the template name Bill, and the second copy gets the
                // suffix _2.
                Assert.Equal(new[] { "Bill", "Bill_2" }, wb.Worksheets.Select(s => s.Name));
                Assert.Equal("No B-1002", wb.Worksheet(1).Cell(1, 1).GetString());
                // FAmount is numeric(10, 2), so 40 is written as 40.00, and the unknown {FMissing}
                // becomes empty rather than staying as text.
                Assert.Equal("Amount 40.00", wb.Worksheet(1).Cell(2, 1).GetString());
                Assert.Equal("No B-1001", wb.Worksheet(2).Cell(1, 1).GetString());
            }
            Assert.Equal(tempFiles, TempFileCount());
            var log = DBServiceHelper.ExecuteDynamicObject(null, "SELECT FUSERID, FOPERATION, FLOG FROM T_BOS_EXCELPRINTLOG WHERE FFORMID = @f", new SqlParam("@f", FormId));
            Assert.Single(log);
            // The request's UserId is the string 7, and the log stores it as a number that reads
            // back as a long.
            Assert.Equal(7L, log[0]["FUSERID"]);
            Assert.Equal("Export", log[0]["FOPERATION"]);
            Assert.Equal("导出到" + dest, log[0]["FLOG"]);
        }

        [Fact]
        public void FillMergesBlocksEmptiesUnknownFieldsAndKeepsTemplatesWithoutBills()
        {
            var ctx = Login();
            var templates = DBServiceHelper.ExecuteDynamicObject(null, "SELECT * FROM T_BOS_EXCELTEMPLATE WHERE FFORMID = @f ORDER BY FID", new SqlParam("@f", FormId));
            // TPL_A gets its keys as one comma-separated string, and TPL_B gets an empty one,
            // which still yields its sheet.
            var billPks = new Dictionary<string, string> { { "TPL_A", "1001,1002" }, { "TPL_B", "" } };

            byte[] buffer = ExcelPrintUtils.FillBillDataToTemplateForExportAction(ctx, FormId, templates, null, billPks, true);

            using (var wb = new XLWorkbook(new MemoryStream(buffer)))
            {
                Assert.Equal(new[] { "Bill", "Plain" }, wb.Worksheets.Select(s => s.Name));
                var merged = wb.Worksheet("Bill");
                // Both bills' two-row blocks are stacked on one sheet, with 1001 in rows 1 and 2
                // and 1002 in rows 3 and 4.
                Assert.Equal(new[] { "No B-1001", "Amount 12.50", "No B-1002", "Amount 40.00" },
                    Enumerable.Range(1, 4).Select(r => merged.Cell(r, 1).GetString()));
                // With no bill to fill it, the placeholder is left as written.
                Assert.Equal("Title {FBillNo}", wb.Worksheet("Plain").Cell(1, 1).GetString());
            }
        }

        [Fact]
        public void EditRequestStopsAtTheOfficeMessageAndReleaseEndsIt()
        {
            int tempFiles = TempFileCount();
            var job = Start(() => new CommonActions().DoAction(Request("Edit", "TPL_A")));
            // The test does not answer this box, so the job stays blocked on it until Release
            // below.
            Assert.Equal("未检测到Office Excel或WPS表格，请先安装", MessageText(WaitForMessageBox()));

            new CommonActions().Release();
            AssertEnds(job);
            Assert.Equal(tempFiles, TempFileCount());
            // The query checks the whole lock table, not just this form's rows, so no lock at all
            // may remain after Release.
            Assert.Empty(DBServiceHelper.ExecuteDynamicObject(null, "SELECT FID FROM T_BOS_NETCTRL"));
        }

        [Fact]
        public void MissingTemplateBuildsNothing()
        {
            int tempFiles = TempFileCount();
            var preview = new NoExcelPreviewAction(Login(), ExcelPrintAction.PreView);
            var job = Start(() => preview.DoAction(PrintArgs("PreView", "NO_SUCH_TPL", "1001")));
            Assert.Equal("未获取到Excel打印模板或模板已删除", AnswerMessageBox());
            AssertEnds(job);
            // Null here, while a refused edit leaves an empty string, so the two cases give
            // different values.
            Assert.Null(preview.ExcelFilePath);
            Assert.Equal(tempFiles, TempFileCount());
        }

        [Fact]
        public void TempFileNamesAreRecognisedBareAndWithTheirPath()
        {
            // Creating the name also creates its folder, as the next assert shows.
            string path = Tools.GetFileFullPathFromDateTime();
            Assert.True(Directory.Exists(Path.GetDirectoryName(path)));
            Assert.True(Tools.IsExcelPrintFile(path));
            Assert.True(Tools.IsExcelPrintFile(Path.GetFileName(path)));
            Assert.False(Tools.IsExcelPrintFile("report.xlsx"));
            // Only the .xlsx form of such a name is recognised, and the same name with .xls is
            // rejected.
            Assert.False(Tools.IsExcelPrintFile(Path.ChangeExtension(path, ".xls")));
        }

        [Fact]
        public void PrinterPickerStaysOpenOnOkWithoutAPrinterAndCancelGivesEmpty()
        {
            using (var frm = new frmPrinter())
            {
                frm.Show();
                // Clearing the selection leaves no printer chosen, so OK has nothing to accept and
                // the form stays shown.
                frm.Controls[0].Controls.OfType<ComboBox>().Single().SelectedIndex = -1;
                var buttons = frm.Controls[0].Controls.OfType<Button>().ToDictionary(b => b.Name);
                buttons["btnOk"].PerformClick();
                Assert.True(frm.Visible);
                buttons["btnCancel"].PerformClick();
                Assert.False(frm.Visible);
                Assert.Equal("", frm.PrinterName);
                Assert.Equal(DialogResult.Cancel, frm.DialogResult);
            }
        }

        [Fact]
        public void EditLockIsRefusedToASecondEditUntilReleased()
        {
            var ctx = Login();
            var first = new NoExcelEditAction(ctx);
            first.DoAction(PrintArgs("Edit", "TPL_A"));
            Assert.False(string.IsNullOrEmpty(first.TaskId));
            // The edit file is the stored template byte for byte, with no bill data filled in.
            Assert.Equal(TemplateBytes("TPL_A"), File.ReadAllBytes(first.ExcelFilePath));

            var second = new NoExcelEditAction(ctx);
            var job = Start(() => second.DoAction(PrintArgs("Edit", "TPL_A")));
            string message = AnswerMessageBox();
            AssertEnds(job);
            // The refusal mentions Bill and tester, the user holding the lock, but not the
            // template id.
            Assert.Contains("Bill", message);
            Assert.Contains("tester", message);
            Assert.DoesNotContain("TPL_A", message);
            // The refused edit builds no file, and its path is empty rather than null.
            Assert.Equal("", second.ExcelFilePath);

            // Releasing the first lock is what lets the third edit take it.
            first.Unlock();
            var third = new NoExcelEditAction(ctx);
            third.DoAction(PrintArgs("Edit", "TPL_A"));
            Assert.False(string.IsNullOrEmpty(third.TaskId));
            third.Unlock();
            // These actions skip opening Excel and leave their files in place, so the test deletes
            // them itself.
            Tools.DeleteExcelFile(first.ExcelFilePath);
            Tools.DeleteExcelFile(third.ExcelFilePath);
        }

        [Fact]
        public void DesignViewShowsTheTemplateAndMergePrintViewOneMergedSheet()
        {
            var ctx = Login();
            var design = new NoExcelPreviewAction(ctx, ExcelPrintAction.DesignView);
            design.DoAction(PrintArgs("DesignView", "TPL_A", "1001"));
            // Design view gives the template unfilled, byte for byte as stored.
            Assert.Equal(TemplateBytes("TPL_A"), File.ReadAllBytes(design.ExcelFilePath));

            var merged = new NoExcelPreviewAction(ctx, ExcelPrintAction.MergePrintView);
            merged.DoAction(PrintArgs("MergePrintView", "TPL_A", "1001", "1002"));
            using (var wb = new XLWorkbook(merged.ExcelFilePath))
            {
                Assert.Equal("Bill", wb.Worksheets.Single().Name);
                // Two rows per bill put the second bill, B-1002, at row 3 of the single merged
                // sheet.
                Assert.Equal("No B-1002", wb.Worksheet(1).Cell(3, 1).GetString());
            }
            Tools.DeleteExcelFile(design.ExcelFilePath);
            Tools.DeleteExcelFile(merged.ExcelFilePath);
        }
    }
}
