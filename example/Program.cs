// The host's part: reads a request file and hands it to the component, as the platform's client
// does, on an STA main thread.
using Kingdee.BOS.ExcelPrint.Actions;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace Example
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example.exe REQUEST.json");
                return 2;
            }
            new CommonActions().DoAction(JObject.Parse(File.ReadAllText(args[0])));
            return 0;
        }
    }
}
