/*
 * Holds an installed printer's name and whether it is the default, for filling the printer
 * selection list.
 */
namespace Kingdee.BOS.ExcelPrint.Actions.Entity
{
    public class PrinterEntity
    {
        private string printName;

        public string PrintName
        {
            get { return printName; }
            set { printName = value; }
        }
        private bool isDefault;

        public bool IsDefault
        {
            get { return isDefault; }
            set { isDefault = value; }
        }
    }
}
