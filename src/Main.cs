using System;
using System.IO;
using System.Windows.Forms;

namespace ExpSuite
{
    internal static class MainModule
    {
        // Reads the settings (the file named by the first argument, else settings.ini beside the
        // program), connects ViWo and the tracker and opens the main window.
        [STAThread]
        public static void Main(string[] args)
        {
            INISettings.Read(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.ini"));
            EventsSettings.OnSet();
            ViWo.Connect();
            Tracker.Connect();
            Application.EnableVisualStyles();
            Application.Run(ExpSuite.My.MyProject.Forms.frmMain);
        }
    }
}
