using ClosedXML.Excel;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Kingdee.BOS.ExcelPrint.Core
{
    /// <summary>
    /// Fills the bills into the "Template" sheets of the Excel templates.
    /// </summary>
    public static class ExcelPrintUtils
    {
        private static readonly Regex FieldKey = new Regex(@"\{(\w+)\}");

        /// <summary>
        /// Builds a workbook of the filled templates, in the order of the templates and their
        /// bill keys (billPks: template id -> keys joined by commas). Not merged, each bill gives
        /// a sheet of its own; merged, each template gives one sheet with the bills' blocks one
        /// under another. A template with no keys gives its sheet as it stands.
        /// </summary>
        public static byte[] FillBillDataToTemplateForExportAction(Context ctx, string formId, DynamicObjectCollection templates, Dictionary<string, object> printPara, Dictionary<string, string> billPks, bool isMerge)
        {
            using (var result = new XLWorkbook())
            {
                foreach (DynamicObject template in templates)
                {
                    string keys;
                    billPks.TryGetValue(template["FID"].ToString(), out keys);
                    string[] pks = (keys ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    DynamicObjectCollection bills = pks.Length == 0 ? new DynamicObjectCollection() : BusinessDataServiceHelper.Load(ctx, formId, pks);
                    string name = template["FNAME"].ToString();
                    using (var source = new XLWorkbook(new MemoryStream((byte[])template["FDATA"])))
                    {
                        var sheet = source.Worksheet("Template");
                        if (isMerge || bills.Count == 0)
                        {
                            FillMerged(sheet.CopyTo(result, UniqueSheetName(result, name)), bills);
                        }
                        else
                        {
                            foreach (DynamicObject bill in bills)
                            {
                                var copy = sheet.CopyTo(result, UniqueSheetName(result, name));
                                FillRange(copy.RangeUsed(), bill);
                            }
                        }
                    }
                }
                using (var stream = new MemoryStream())
                {
                    result.SaveAs(stream);
                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// Copies the template block under itself once a bill after the first, then fills each;
        /// with no bills the sheet stays as it is.
        /// </summary>
        private static void FillMerged(IXLWorksheet sheet, DynamicObjectCollection bills)
        {
            var used = sheet.RangeUsed();
            if (used == null) return;
            int height = used.LastRow().RowNumber();
            int width = used.LastColumn().ColumnNumber();
            var block = sheet.Range(1, 1, height, width);
            for (int i = 1; i < bills.Count; i++)
            {
                block.CopyTo(sheet.Cell(i * height + 1, 1));
            }
            for (int i = 0; i < bills.Count; i++)
            {
                FillRange(sheet.Range(i * height + 1, 1, (i + 1) * height, width), bills[i]);
            }
        }

        /// <summary>
        /// Replaces each {FieldKey} in the cells' texts by that field of the bill; a field the
        /// bill lacks gives an empty text.
        /// </summary>
        private static void FillRange(IXLRange range, DynamicObject bill)
        {
            if (range == null) return;
            foreach (var cell in range.CellsUsed(c => !c.HasFormula && c.DataType == XLDataType.Text))
            {
                string text = cell.GetString();
                if (FieldKey.IsMatch(text))
                {
                    cell.Value = FieldKey.Replace(text, m => Convert.ToString(bill[m.Groups[1].Value]));
                }
            }
        }

        private static string UniqueSheetName(XLWorkbook workbook, string name)
        {
            name = name.Length > 28 ? name.Substring(0, 28) : name;
            string unique = name;
            for (int i = 2; workbook.Worksheets.Contains(unique); i++)
            {
                unique = name + "_" + i;
            }
            return unique;
        }
    }
}
