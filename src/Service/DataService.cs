using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.ExcelPrint.Actions.Service
{
    /// <summary>
    /// The server side of the actions: templates, print settings, edit locks and the print log.
    /// </summary>
    public static class DataService
    {
        /// <summary>
        /// The context of the calls that take none; CommonActions hands it on when it is set.
        /// </summary>
        public static Context CurrentContext { get; set; }

        /// <summary>
        /// The rows FID, FNAME, FDATA of the templates, in the order of ids.
        /// </summary>
        public static DynamicObjectCollection GetExcelTemplate(Context ctx, List<string> ids)
        {
            string sql = "SELECT FID, FNAME, FDATA FROM T_BOS_EXCELTEMPLATE WHERE FID = ANY(@ids) ORDER BY array_position(@ids, FID::text)";
            return DBServiceHelper.ExecuteDynamicObject(ctx, sql, new SqlParam("@ids", ids.ToArray()));
        }

        public static Dictionary<string, object> GetExcelPrintSetting(Context ctx, string formId, long userId)
        {
            string sql = "SELECT FKEY, FVALUE FROM T_BOS_EXCELPRINTSETTING WHERE FFORMID = @formId AND FUSERID = @userId";
            return DBServiceHelper.ExecuteDynamicObject(ctx, sql, new SqlParam("@formId", formId), new SqlParam("@userId", userId))
                .ToDictionary(row => (string)row["FKEY"], row => row["FVALUE"]);
        }

        public static void SaveExcelTemplate(Context ctx, string templateId, byte[] buffer)
        {
            DBServiceHelper.Execute(ctx, "UPDATE T_BOS_EXCELTEMPLATE SET FDATA = @data WHERE FID = @id", new SqlParam("@data", buffer), new SqlParam("@id", templateId));
        }

        /// <summary>
        /// Locks the objects for the operation. When one is locked already, returns a message that
        /// names it by its id, the user holding it and the operation, and taskId stays empty;
        /// otherwise returns "" and gives the new locks' FIDs, joined by commas, in taskId.
        /// </summary>
        public static string StartNetWorkControl(string formId, List<string> objectIds, string operationName, out string taskId)
        {
            taskId = "";
            var locked = DBServiceHelper.ExecuteDynamicObject(CurrentContext,
                "SELECT FOBJECTID, FUSERNAME, FOPERATION FROM T_BOS_NETCTRL WHERE FFORMID = @formId AND FOBJECTID = ANY(@ids)",
                new SqlParam("@formId", formId), new SqlParam("@ids", objectIds.ToArray()));
            if (locked.Count > 0)
            {
                return string.Format(ResManager.LoadKDString("{0}正在被用户{1}{2}，请稍后再试", "00222214030032600", SubSystemType.BOS),
                    locked[0]["FOBJECTID"], locked[0]["FUSERNAME"], locked[0]["FOPERATION"]);
            }
            var fids = new List<string>();
            foreach (string objectId in objectIds)
            {
                string fid = Guid.NewGuid().ToString();
                DBServiceHelper.Execute(CurrentContext,
                    "INSERT INTO T_BOS_NETCTRL (FID, FFORMID, FOBJECTID, FOPERATION, FUSERID, FUSERNAME, FSTARTTIME) VALUES (@fid, @formId, @objectId, @operation, @userId, @userName, now())",
                    new SqlParam("@fid", fid), new SqlParam("@formId", formId), new SqlParam("@objectId", objectId), new SqlParam("@operation", operationName),
                    new SqlParam("@userId", CurrentContext.UserId), new SqlParam("@userName", CurrentContext.UserName));
                fids.Add(fid);
            }
            taskId = string.Join(",", fids);
            return "";
        }

        public static void BatchCommitNetCtrlByFID(Context ctx, List<string> fids)
        {
            DBServiceHelper.Execute(ctx, "DELETE FROM T_BOS_NETCTRL WHERE FID = ANY(@fids)", new SqlParam("@fids", fids.ToArray()));
        }

        public static void WriteExcelPrintLog(string formId, string log, string actionNumber)
        {
            DBServiceHelper.Execute(CurrentContext,
                "INSERT INTO T_BOS_EXCELPRINTLOG (FFORMID, FUSERID, FOPERATION, FLOG, FDATETIME) VALUES (@formId, @userId, @operation, @log, now())",
                new SqlParam("@formId", formId), new SqlParam("@userId", CurrentContext.UserId), new SqlParam("@operation", actionNumber), new SqlParam("@log", log));
        }

        public static void WriteExcelPrintLogWithoutAction(string formId, string log, string defaultActionName)
        {
            WriteExcelPrintLog(formId, log, defaultActionName);
        }

        public static string GetExportDefaultName(Context ctx, string formId)
        {
            return formId + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xlsx";
        }
    }
}
