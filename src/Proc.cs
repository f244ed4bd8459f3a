using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace ExpSuite
{
    /// <summary>
    /// Small helpers used throughout the program.
    /// </summary>
    internal static class Proc
    {
        public static void TextBoxState(TextBox txtBox, bool blnEnabled)
        {
            txtBox.Enabled = blnEnabled;
            txtBox.BackColor = blnEnabled ? SystemColors.Window : SystemColors.Control;
        }

        public static string[] CopyArray(string[] szArray)
        {
            return (string[])szArray.Clone();
        }

        public static int GetUbound(string[] szArray)
        {
            return szArray.GetUpperBound(0);
        }

        // The number as trimmed text with "." as decimal separator, rounded to 15 digits so that
        // 100 * 0.28 gives "28".
        public static string TStr(double dValue)
        {
            return dValue.ToString("G15", CultureInfo.InvariantCulture);
        }
    }
}
