/*
 * Builds the shared test data and drives the dialogs that the actions show. ResetDatabase
 * recreates the bill table and the two templates. Request and PrintArgs build the JSON and the
 * typed arguments of a print request, and Login gives the matching context. Start runs a job on an
 * STA thread, while WaitForForm, AnswerMessageBox and AssertEnds let the test thread find its
 * dialogs, answer them and wait for the job to end. The two NoExcel action classes override the
 * hooks before and after the file is built, so tests can check the file without Office.
 */
using ClosedXML.Excel;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.NotePrint;
using Kingdee.BOS.ExcelPrint.Actions;
using Kingdee.BOS.ServiceHelper;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Kingdee.BOS.ExcelPrint.Tests
{
    /// <summary>
    /// The test data (two templates of the form TEST_Bill and its two bills), requests, and a
    /// user's answers to the forms that Mono shows.
    /// </summary>
    public static class TestSupport
    {
        public const string FormId = "TEST_Bill";
        /// <summary>
        /// The folder whose file count the tests compare before and after a job; it may not exist
        /// yet.
        /// </summary>
        public static readonly string TempFolder = Path.Combine(Path.GetTempPath(), "ExcelPrint");

        public static void ResetDatabase()
        {
            // The name is lower case because Load folds the form id TEST_Bill to test_bill before
            // quoting it.
            Exec("DROP TABLE IF EXISTS test_bill");
            Exec("CREATE TABLE test_bill (FID integer PRIMARY KEY, FBillNo varchar(20), FAmount numeric(10, 2))");
            // 12.5 is stored in numeric(10, 2), so it reads back as 12.50 in filled sheets.
            Exec("INSERT INTO test_bill VALUES (1001, 'B-1001', 12.5), (1002, 'B-1002', 40)");
            Exec("DELETE FROM T_BOS_EXCELTEMPLATE WHERE FFORMID = @f", new SqlParam("@f", FormId));
            Exec("DELETE FROM T_BOS_NETCTRL WHERE FFORMID = @f", new SqlParam("@f", FormId));
            Exec("DELETE FROM T_BOS_EXCELPRINTLOG WHERE FFORMID = @f", new SqlParam("@f", FormId));
            // TPL_A also holds the unknown field {FMissing}, which lets tests check how unknown
            // fields are filled.
            AddTemplate("TPL_A", "Bill", "No {FBillNo}", "Amount {FAmount}{FMissing}");
            AddTemplate("TPL_B", "Plain", "Title {FBillNo}", "Static");
        }

        public static void Exec(string sql, params SqlParam[] paramList)
        {
            DBServiceHelper.Execute(null, sql, paramList);
        }

        public static byte[] TemplateBytes(string id)
        {
            return (byte[])DBServiceHelper.ExecuteDynamicObject(null, "SELECT FDATA FROM T_BOS_EXCELTEMPLATE WHERE FID = @id", new SqlParam("@id", id))[0]["FDATA"];
        }

        private static void AddTemplate(string id, string name, string a1, string a2)
        {
            using (var wb = new XLWorkbook())
            using (var stream = new MemoryStream())
            {
                // Placeholders in braces name columns of test_bill, and cell B3 of the DataSource
                // sheet carries the form id.
                var sheet = wb.AddWorksheet("Template");
                sheet.Cell(1, 1).Value = a1;
                sheet.Cell(2, 1).Value = a2;
                wb.AddWorksheet("DataSource").Cell(3, 2).Value = FormId;
                wb.SaveAs(stream);
                // Values go in by table column order: id, form id, name and workbook bytes.
                Exec("INSERT INTO T_BOS_EXCELTEMPLATE VALUES (@id, @f, @name, @data)",
                    new SqlParam("@id", id), new SqlParam("@f", FormId), new SqlParam("@name", name), new SqlParam("@data", stream.ToArray()));
            }
        }

        public static JObject Request(string actionType, string templateId, params string[] billKeys)
        {
            // Bill keys are keyed by template id, and UserId and UserName sit beside PrintArgs, as
            // in a login request.
            return JObject.FromObject(new
            {
                PrintArgs = new
                {
                    FormId = FormId,
                    PageId = "p1",
                    ActionType = actionType,
                    ActionNumber = actionType,
                    PrintParam = new { Data = new Dictionary<string, string[]> { { templateId, billKeys } } }
                },
                UserId = "7",
                UserName = "tester"
            });
        }

        public static LoginExcelPrintParam PrintArgs(string actionType, string templateId, params string[] billKeys)
        {
            // Only the PrintArgs part is converted, so the user fields are not in the result.
            return Request(actionType, templateId, billKeys)["PrintArgs"].ToObject<LoginExcelPrintParam>();
        }

        /// <summary>The context a request's login gives, handed to the services as CommonActions does.</summary>
        public static Context Login()
        {
            var ctx = new Context { UserId = 7, UserName = "tester", ClientType = ClientType.WinForm };
            // The instance is not kept; the line runs only for the effect of setting CTX.
            new CommonActions { CTX = ctx };
            return ctx;
        }

        /// <summary>Runs the job on an STA thread of its own, as the host's UI thread would.</summary>
        public static Thread Start(Action job)
        {
            var thread = new Thread(() => job());
            // WinForms dialogs need an STA thread, and a background thread cannot keep the test
            // process alive if a job is stuck on a dialog.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        public static Form WaitForForm(Func<Form, bool> match)
        {
            // Polls 300 times at 100 ms, about 30 seconds, before giving up.
            for (int i = 0; i < 300; i++)
            {
                // ToList copies the open forms first, since the job's thread may open or close
                // forms during the search.
                var form = Application.OpenForms.Cast<Form>().ToList().FirstOrDefault(match);
                if (form != null) return form;
                Thread.Sleep(100);
            }
            throw new TimeoutException("No such form was shown.");
        }

        public static Form WaitForMessageBox()
        {
            // Mono shows a message box as a form whose type is nested in MessageBox, so its
            // declaring type identifies it.
            return WaitForForm(f => f.GetType().DeclaringType == typeof(MessageBox));
        }

        public static string MessageText(Form box)
        {
            // The text is held only in a private field of that form, so it is read by reflection.
            return (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
        }

        /// <summary>Waits for a message box, answers it and gives its text.</summary>
        public static string AnswerMessageBox(DialogResult answer = DialogResult.OK)
        {
            var box = WaitForMessageBox();
            string text = MessageText(box);
            // Set on the form's own thread through Invoke; setting DialogResult closes the modal
            // box and hands the answer back to the job.
            box.Invoke(new Action(() => box.DialogResult = answer));
            return text;
        }

        public static void AssertEnds(Thread thread)
        {
            // After thirty seconds the test fails instead of hanging.
            Assert.True(thread.Join(TimeSpan.FromSeconds(30)), "the job did not end");
        }

        public static int TempFileCount()
        {
            // A missing folder counts as zero files.
            return Directory.Exists(TempFolder) ? Directory.GetFiles(TempFolder).Length : 0;
        }
    }

    /// <summary>EditAction without the Office check and without opening Excel.</summary>
    public class NoExcelEditAction : EditAction
    {
        public NoExcelEditAction(Context ctx) : base(ctx, ExcelPrintAction.Edit) { }

        /// <summary>
        /// Never cancels, so the build goes ahead without Office present.
        /// </summary>
        protected override void BeforeBuildExcelFile(out bool cancelAction) { cancelAction = false; }

        /// <summary>
        /// Does nothing, so no spreadsheet program is started and the file stays for the test to
        /// read.
        /// </summary>
        protected override void AfterBuildExcelFile(string excelFilePath) { }

        /// <summary>
        /// Exposes the protected lock release so that a test can end an edit.
        /// </summary>
        public void Unlock() { ReleaseNetCtl(); }
    }

    /// <summary>PreviewAction without the Office check and without opening Excel.</summary>
    public class NoExcelPreviewAction : PreviewAction
    {
        public NoExcelPreviewAction(Context ctx, ExcelPrintAction type) : base(ctx, type) { }

        protected override void BeforeBuildExcelFile(out bool cancelAction) { cancelAction = false; }

        protected override void AfterBuildExcelFile(string excelFilePath) { }
    }
}
