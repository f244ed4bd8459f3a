/*
 * Each form property returns its cached instance and builds a new one through the parameterless
 * constructor when none exists or the last one was disposed. A closed or disposed form therefore
 * comes back fresh, with its field initializers run again.
 */
using System.Windows.Forms;

namespace ExpSuite.My
{
    /// <summary>
    /// The default instances of the forms; a closed form is made anew when it is asked for.
    /// </summary>
    internal static class MyProject
    {
        internal static class Forms
        {
            private static frmMain mfrmMain;
            private static frmSettings mfrmSettings;
            private static frmExp mfrmExp;

            public static frmMain frmMain
            {
                get { return GetInstance(ref mfrmMain); }
            }

            public static frmSettings frmSettings
            {
                get { return GetInstance(ref mfrmSettings); }
            }

            public static frmExp frmExp
            {
                get { return GetInstance(ref mfrmExp); }
            }

            private static T GetInstance<T>(ref T frmInstance) where T : Form, new()
            {
                // IsDisposed covers forms shut by Close or by a using block, as frmMain does with
                // frmSettings.
                if (frmInstance == null || frmInstance.IsDisposed)
                    frmInstance = new T();
                return frmInstance;
            }
        }
    }
}
