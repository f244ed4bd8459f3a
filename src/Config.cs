/*
 * Plain static fields with no logic of their own. They keep their default values until
 * EventsSettings.OnSet runs, and any code may overwrite them, as the vocoder tests do with gMap.
 */
namespace ExpSuite
{
    /// <summary>
    /// The experiment's variables and constants as EventsSettings.OnSet takes them from the
    /// settings.
    /// </summary>
    internal static class Config
    {
        public static string[] gElevation;
        public static string[] gAzimuth;
        public static string[] gSound;
        public static string[] gAmp;
        public static string[] gHRTF;
        public static string[] gMap;
        public static int glWinS;
        public static double gsScaling;
        /// <summary>
        /// Read once per row by frmMain.StartExperiment to choose between HandPointer and
        /// HeadPointer.
        /// </summary>
        public static bool gblnHandMethod;
        public static double gsLateralRange;
        public static bool gblnShowTarget;
        public static double gsRovingLevel;
        public static int glLowerFreq;
        public static int glUpperFreq;
        public static double gsAlpha;
        public static int glGaussRate;
    }
}
