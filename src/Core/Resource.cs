using System.Drawing;

namespace Kingdee.BOS.ExcelPrint.Core
{
    /// <summary>
    /// The component's images. The waiting image is a blank placeholder.
    /// </summary>
    internal static class Resource
    {
        internal static Bitmap Waiting
        {
            get { return new Bitmap(64, 64); }
        }
    }
}
