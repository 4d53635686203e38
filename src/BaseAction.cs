/*
 * Runs one Excel print job in a fixed order, with each subclass filling in the job-specific steps.
 * DoAction keeps the print parameter and lets the subclass cancel in BeforeBuildExcelFile. It then
 * parses the "Data" payload into a map from template id to bill keys and loads the user's print
 * settings and the templates. It gets the workbook bytes from LoadExcelFileBuffer, writes them to
 * a local file, and passes that path to AfterBuildExcelFile. Any failure releases the
 * network-control ids in TaskId and shows a message that fits the action type.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.NotePrint;
using Kingdee.BOS.ExcelPrint.Actions.Helper;
using Kingdee.BOS.ExcelPrint.Actions.Service;
using Kingdee.BOS.ExcelPrint.Core;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Kingdee.BOS.ExcelPrint.Actions
{
    /// <summary>
    /// DoAction calls the hooks in the order Before, Load, After. AfterBuildExcelFile runs only
    /// when verification passed and building the file did not throw.
    /// </summary>
    public abstract class BaseAction
    {
        private Context _ctx;
        private ExcelPrintAction _actionType;
        private LoginExcelPrintParam _printParam;
        /// <summary>
        /// Holds template id → bill primary keys. It is assigned only after VerifyArgs succeeds, so
        /// it stays null when the action was cancelled or the arguments were rejected.
        /// </summary>
        protected Dictionary<string, List<string>> _dctBillPks;
        /// <summary>
        /// Holds the path of the generated local file, or "" when LoadExcelFileBuffer returned null
        /// or no bytes.
        /// </summary>
        private String _excelFilePath;
        /// <summary>
        /// Makes sure ReleaseAction does its cleanup only once, even when it is called directly and
        /// again from the finalizer.
        /// </summary>
        protected bool _hadReleased;

        public Context CTX { get { return this._ctx; } }

        /// <summary>
        /// Returns "" until DoAction has stored the print parameter.
        /// </summary>
        public string FormId { get { return this.ExcelPrintParam == null ? "" : this.ExcelPrintParam.FormId; } }

        public string PageId { get { return this.ExcelPrintParam == null ? "" : this.ExcelPrintParam.PageId; } }

        public string ExcelFilePath { get { return this._excelFilePath; } }

        public ExcelPrintAction ActionType { get { return this._actionType; } }

        public LoginExcelPrintParam ExcelPrintParam { get { return this._printParam; } }

        /// <summary>
        /// Holds comma-separated ids that ReleaseNetCtl hands to BatchCommitNetCtrlByFID; empty
        /// segments are dropped, so "5,,7" commits ids 5 and 7.
        /// </summary>
        public String TaskId { get; set; }

        /// <summary>
        /// True only for the two merge action types. ExportAction passes this flag on to the fill
        /// routine.
        /// </summary>
        public Boolean IsMergePrint { get { return ActionType == ExcelPrintAction.MergePrintView || ActionType == ExcelPrintAction.MergePrint; } }

        public BaseAction(Context ctx, ExcelPrintAction type)
        {
            this._ctx = ctx;
            this._actionType = type;
        }

        public void DoAction(LoginExcelPrintParam args)
        {
            try
            {
                this._printParam = args;

                bool cancelAction = false;
                // When a subclass sets cancelAction, the && below skips VerifyArgs, so no parsing,
                // template lookup or file build happens.
                BeforeBuildExcelFile(out cancelAction);

                DynamicObjectCollection dyExcelTemplate;
                Dictionary<string, object> dctSetting;
                Dictionary<string, List<string>> dictPrint;
                if (!cancelAction && VerifyArgs(out dictPrint, out dyExcelTemplate, out dctSetting))
                {
                    try
                    {
                        this._dctBillPks = dictPrint;
                        // The key lists are joined for the fill routine. For example,
                        // {T1:["100","101"], T2:null} becomes {T1:"100,101", T2:""}.
                        this._excelFilePath = BuildExcelFile(dyExcelTemplate, dctSetting, dictPrint.ToDictionary(e => e.Key, e => ObjectUtils.IsNullOrEmptyOrWhiteSpace(e.Value) ? "" : String.Join(",", e.Value)));
                    }
                    catch (Exception e)
                    {
                        // A build failure releases network control and shows the build error, then
                        // returns before AfterBuildExcelFile runs.
                        ReleaseNetCtl();
                        ShowBuildExcelError(e);
                        return;
                    }
                    // The hook is still called when the buffer was empty, and in that case it gets
                    // "".
                    AfterBuildExcelFile(_excelFilePath);
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers exceptions from the hooks and from argument parsing, and
                // it also closes the waiting form.
                Tools.CloseWatingForm();
                ReleaseNetCtl();
                ShowBaseErrorMessage(ex);
            }
        }

        protected void ReleaseNetCtl()
        {
            // Does nothing when no task ids were recorded.
            if (!String.IsNullOrWhiteSpace(TaskId))
            {
                DataService.BatchCommitNetCtrlByFID(CTX, TaskId.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList());
            }
        }

        public virtual void ReleaseAction()
        {
            if (!_hadReleased)
            {
                ///关闭可能未关闭的窗体
                Tools.CloseKDMessageBox();
                _hadReleased = true;
            }
        }

        /// <summary>
        /// Preview, merge preview and design preview share PreviewAction, and print and merge print
        /// share PrintAction. Any other type returns null.
        /// </summary>
        public static BaseAction CreateInstance(ExcelPrintAction type, Context ctx)
        {
            switch (type)
            {
                case ExcelPrintAction.PreView:
                case ExcelPrintAction.MergePrintView:
                case ExcelPrintAction.DesignView:
                    return new PreviewAction(ctx, type);
                case ExcelPrintAction.Print:
                case ExcelPrintAction.MergePrint:
                    return new PrintAction(ctx, type);
                case ExcelPrintAction.Export:
                    return new ExportAction(ctx, type);
                case ExcelPrintAction.Edit:
                    return new EditAction(ctx, type);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns false when the payload cannot be parsed or no template is found. In both cases
        /// the user has already been shown a message, and the out values are null unless they were
        /// reached.
        /// </summary>
        private bool VerifyArgs(out Dictionary<string, List<string>> dictPrint, out DynamicObjectCollection dyExcelTemplate, out Dictionary<string, object> dctSetting)
        {
            dyExcelTemplate = null;
            dctSetting = null;
            dictPrint = GetPrintParam();
            if (dictPrint == null)
            {
                return false;
            }

            //获取打印设置
            dctSetting = DataService.GetExcelPrintSetting(CTX, FormId, CTX.UserId);

            List<string> lstTempIds = new List<string>();
            foreach (var info in dictPrint)
            {
                // The keys of the Data object are the template ids.
                lstTempIds.Add(info.Key);
            }
            //获取模板
            dyExcelTemplate = DataService.GetExcelTemplate(CTX, lstTempIds);
            if (dyExcelTemplate == null || dyExcelTemplate.Count == 0)
            {
                Tools.KDMessageBoxShow(ResManager.LoadKDString("未获取到Excel打印模板或模板已删除", "00222214030032529", SubSystemType.BOS));
                return false;
            }
            return true;
        }

        /// <summary>
        /// 解析参数/键值对{List[]}
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, List<string>> GetPrintParam()
        {
            // Each property of "Data" maps a template id to either a scalar or an array. For
            // example, {"T1":["100","101"],"T2":""} gives T1 → ["100","101"] and T2 → null.
            JSONObject args = this.ExcelPrintParam.PrintParam;
            if (args.Get("Data") != null)
            {
                IDictionary<string, JToken> data = (JObject)args["Data"];
                var dictData = data.ToDictionary(pair => pair.Key, pair => pair.Value);
                if (dictData != null)
                {
                    Dictionary<string, List<string>> dictResult = new Dictionary<string, List<string>>();
                    foreach (var kv in dictData)
                    {
                        // The check compares exact types, so only plain JValue and JArray values
                        // are kept. Object values are skipped and do not appear in the result.
                        if (kv.Value.GetType() == typeof(JValue))
                        {
                            dictResult[kv.Key] = null;
                        }
                        else if (kv.Value.GetType() == typeof(JArray))
                        {
                            List<string> value = new List<string>();
                            var arrValue = (JArray)kv.Value;
                            foreach (var tmp in arrValue)
                            {
                                // A nested array or object inside the array would make this cast
                                // throw, and DoAction's outer catch would report it.
                                value.Add(((JValue)tmp).ToString());
                            }
                            dictResult[kv.Key] = value;
                        }
                    }
                    return dictResult;
                }
                else
                {
                    Tools.KDMessageBoxShow(ResManager.LoadKDString("参数错误", "00222214030032530", SubSystemType.BOS));
                    return null;
                }
            }
            else
            {
                Tools.KDMessageBoxShow(ResManager.LoadKDString("参数错误", "00222214030032530", SubSystemType.BOS));
                return null;
            }
        } 

        /// <summary>
        /// When the buffer is null or empty, no file is created and "" is returned.
        /// </summary>
        private string BuildExcelFile(DynamicObjectCollection templates, Dictionary<string, object> printPara, Dictionary<string, string> billPks)
        {
            //生成Excel文件
            Byte[] buffer = LoadExcelFileBuffer(templates, printPara, billPks);
            if (buffer != null && buffer.Length > 0)
            {
                // The file name is built from the current date and time.
                string filePath = Tools.GetFileFullPathFromDateTime();

                SaveBufferToLocalFile(buffer, filePath);
                return filePath;
            }
            return "";
        }

        private static void SaveBufferToLocalFile(Byte[] buffer, string strFilePath)
        {
            // FileMode.Create replaces any existing file at that path.
            using (FileStream fs = new FileStream(strFilePath, FileMode.Create))
            {
                fs.Write(buffer, 0, buffer.Length);
            }
        }

        private void ShowBaseErrorMessage(Exception ex)
        {
            // A thread abort, such as the one CommonActions.Release uses to stop the worker, is
            // not shown to the user.
            if (ex is System.Threading.ThreadAbortException)
            {
                return;
            }
            ex = Tools.KDBaseException(ex);
            // Export and any unlisted type fall through to default and show no message.
            switch (ActionType)
            {
                case ExcelPrintAction.PreView:
                    Tools.KDMessageBoxShow(ResManager.LoadKDString("打印预览出错", "00222214030032531", SubSystemType.BOS), ex);
                    break;
                case ExcelPrintAction.Print:
                    Tools.KDMessageBoxShow(ResManager.LoadKDString("打印出错", "00222214030032532", SubSystemType.BOS), ex);
                    break;
                case ExcelPrintAction.MergePrint:
                    Tools.KDMessageBoxShow(ResManager.LoadKDString("合并打印出错", "00222214030032533", SubSystemType.BOS), ex);
                    break;
                case ExcelPrintAction.MergePrintView:
                    Tools.KDMessageBoxShow(ResManager.LoadKDString("合并打印预览出错", "00222214030032534", SubSystemType.BOS), ex);
                    break;
                case ExcelPrintAction.Edit:
                    Tools.KDMessageBoxShow(ResManager.LoadKDString("编辑模板出错", "00222214030032535", SubSystemType.BOS), ex);
                    break;
                case ExcelPrintAction.DesignView:
                    Tools.KDMessageBoxShow(ResManager.LoadKDString("设计预览出错", "00222214030032536", SubSystemType.BOS), ex);
                    break;
                default:
                    break;
            }
        }

        private void ShowBuildExcelError(Exception ex = null)
        {
            string errorInfo = ResManager.LoadKDString("生成Excel错误", "00222214030032537", SubSystemType.BOS);
            Tools.KDMessageBoxShow(errorInfo, ex);
            // The extra log line is written only when no exception was passed in.
            if (ex == null)
            {
                Tools.WriteLog("BuildExcelError filePath is empty");
            }
        }

        /// <summary>
        /// Set cancelAction to true to stop the job before any data is read.
        /// </summary>
        protected abstract void BeforeBuildExcelFile(out bool cancelAction);

        /// <summary>
        /// Return null or an empty array to skip writing the file; AfterBuildExcelFile then
        /// receives "".
        /// </summary>
        protected abstract byte[] LoadExcelFileBuffer(DynamicObjectCollection templates, Dictionary<string, object> printPara, Dictionary<string, string> billPks);

        protected abstract void AfterBuildExcelFile(String excelFilePath);

        /// <summary>
        /// Needs ExcelPrintParam, so it is only usable after DoAction has stored it. A blank
        /// ActionNumber logs under defaultActionName instead.
        /// </summary>
        protected void WriteExcelPrintLog(string log, string defaultActionName = "")
        {
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(ExcelPrintParam.ActionNumber))
            {
                DataService.WriteExcelPrintLogWithoutAction(FormId, log, defaultActionName);
            }
            else
            {
                DataService.WriteExcelPrintLog(FormId, log, ExcelPrintParam.ActionNumber);
            }
        }

        ~BaseAction()
        {
            // Each cleanup step has its own try, so a failure in one still lets the other run, and
            // no exception leaves the finalizer.
            try
            {
                ReleaseAction();
            }
            catch (Exception)
            {
            }
            try
            {
                ReleaseNetCtl();
            }
            catch (Exception)
            {
            }
        }
    }
}
