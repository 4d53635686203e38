// Stand-in for the host platform's client types (namespaces Kingdee.BOS.*) that the component
// calls: the login context, the print request, the JSON and data-entity containers, localized
// strings, the string helpers, the base form and the logger. Only the members the component calls.
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Kingdee.BOS
{
    public enum ClientType
    {
        WinForm,
        BROWSER
    }

    public class Context
    {
        public long UserId { get; set; }

        public string UserName { get; set; }

        public ClientType ClientType { get; set; }
    }
}

namespace Kingdee.BOS.Core.NotePrint
{
    public enum ExcelPrintAction
    {
        PreView,
        Print,
        MergePrint,
        MergePrintView,
        DesignView,
        Export,
        Edit
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    using Kingdee.BOS.Core.NotePrint;
    using Kingdee.BOS.JSON;

    public class LoginExcelPrintParam
    {
        public string FormId { get; set; }

        public string PageId { get; set; }

        public ExcelPrintAction ActionType { get; set; }

        public string ActionNumber { get; set; }

        public JSONObject PrintParam { get; set; }
    }
}

namespace Kingdee.BOS.JSON
{
    /// <summary>A JSON object; nested objects stay JObject, arrays JArray.</summary>
    public class JSONObject : Dictionary<string, object>
    {
        public object Get(string key)
        {
            object value;
            return TryGetValue(key, out value) ? value : null;
        }
    }

    public static class KDObjectConverter
    {
        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}

namespace Kingdee.BOS.Orm.DataEntity
{
    /// <summary>One row: fields by name, case ignored; a field the row lacks reads as null.</summary>
    public class DynamicObject
    {
        private readonly Dictionary<string, object> _fields = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string name]
        {
            get
            {
                object value;
                return _fields.TryGetValue(name, out value) ? value : null;
            }
            set { _fields[name] = value; }
        }
    }

    public class DynamicObjectCollection : List<DynamicObject>
    {
    }
}

namespace Kingdee.BOS.Resource
{
    public enum SubSystemType
    {
        BOS
    }

    public static class ResManager
    {
        /// <summary>Gives the text back; the host would look the id up for the user's language.</summary>
        public static string LoadKDString(string text, string id, SubSystemType subSystem)
        {
            return text;
        }
    }
}

namespace Kingdee.BOS.Util
{
    public static class ObjectUtils
    {
        /// <summary>True for null, a blank string and an empty collection.</summary>
        public static bool IsNullOrEmptyOrWhiteSpace(object value)
        {
            if (value == null) return true;
            var text = value as string;
            if (text != null) return string.IsNullOrWhiteSpace(text);
            var list = value as ICollection;
            return list != null && list.Count == 0;
        }
    }

    public static class StringUtils
    {
        public static bool EqualsIgnoreCase(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}

namespace Kingdee.BOS.WinForm
{
    public class frmBase : Form
    {
    }
}

namespace Kingdee.BOS.Log
{
    /// <summary>The host's log: a time-stamped line on standard error.</summary>
    public static class Logger
    {
        public static void Info(string source, string message)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, source, message);
        }
    }
}
