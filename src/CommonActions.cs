/*
 * Provides the entry point that a host calls to start an Excel print job. It derives from
 * MarshalByRefObject so callers in another application domain reach it by reference. The current
 * action and worker thread are static, so all instances share one job at a time. DoActionSync
 * stops any previous job and runs DoAction on a background STA thread. DoAction deserializes
 * PrintArgs, logs in once if no context exists yet, and creates and runs the matching action.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.NotePrint;
using Kingdee.BOS.ExcelPrint.Actions.Helper;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading;

namespace Kingdee.BOS.ExcelPrint.Actions
{
    public class CommonActions : MarshalByRefObject
    {
        /// <summary>
        /// Both fields are static, so a new job from any instance replaces the job started by any
        /// other.
        /// </summary>
        private static BaseAction _action = null;
        private static Thread _thread = null;
        private Context _ctx;

        public Context CTX
        {
            get
            {
                return this._ctx;
            }
            // Setting the context also sets the client type and context that Tools and DataService
            // read through their static state.
            set
            {
                this._ctx = value;
                if (this._ctx != null)
                {
                    Tools.CurrentClientType = this._ctx.ClientType;
                    Service.DataService.CurrentContext = this._ctx;
                }
            }
        }

        /// <summary>
        /// Despite its name, this method returns at once; the job runs on the worker thread.
        /// </summary>
        public void DoActionSync(JObject args)
        {
            Release();
            ThreadStart myThreadStart = new ThreadStart(
                () =>
                {
                    DoAction(args);
                }
            );

            _thread = new Thread(myThreadStart);
            _thread.IsBackground = true;
            // WinForms dialogs such as the save and printer pickers need a single-threaded
            // apartment.
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
        }

        public void DoAction(JObject args)
        {
            Tools.ShowWatingForm();
            // Keys are matched case-insensitively, so "printargs" finds PrintArgs. Nested objects
            // become their JSON text.
            var reqArgs = args.Properties().ToDictionary(p => p.Name, p => p.Value.ToString(), StringComparer.OrdinalIgnoreCase);

            LoginExcelPrintParam printArg;
            try
            {
                // A missing key throws KeyNotFoundException, which is reported as a system
                // parameter error.
                String printArgString = reqArgs["PrintArgs"];
                printArg = KDObjectConverter.DeserializeObject<LoginExcelPrintParam>(printArgString);
            }
            catch (Exception ex)
            {
                string error = ResManager.LoadKDString("系统参数错误!", "00222214030032538", SubSystemType.BOS);
                Tools.KDMessageBoxShow(error, ex);
                return;
            }
             
            // Login happens only the first time; later calls reuse the stored context.
            if (CTX == null)
            {
                CTX = Tools.Login(reqArgs);
            }
            if (CTX != null)
            {
               
                try
                {
                    if (_action != null)
                    {
                        Release();
                    }

                    _action = BaseAction.CreateInstance(printArg.ActionType, CTX);
                    _action.DoAction(printArg);
                    // Clearing the field means a later Release does not call Abort on a thread
                    // that has already finished.
                    _thread = null;
                }
                catch (Exception e)
                {
                    Tools.WriteLog(e.ToString());
                }
                finally
                {
                    Tools.CloseWatingForm();
                }
            }
        }

        /// <summary>
        /// Releases the current action, then aborts the worker. All exceptions are swallowed so
        /// that starting a new job never fails here.
        /// </summary>
        public void Release()
        {
            try
            {
                if (_action != null)
                {
                    _action.ReleaseAction();
                    _action = null;
                }
                if (_thread != null)
                {
                    _thread.Abort();
                }
            }
            catch (Exception)
            { }
        }
    }
}
