using System.IO;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace ExpSuite
{
    /// <summary>
    /// Stimulus files: their work folder and the MATLAB engine that renders them.
    /// </summary>
    internal static class STIM
    {
        private static object mobjMatlab;

        // The work folder of the stimulus files, from settings.ini.
        public static string WorkDir
        {
            get { return INISettings.Get("Directories", "Work"); }
        }

        public static string AppendExtension(string szName)
        {
            return szName + ".wav";
        }

        public static bool CheckStimulationFile(ref string szName)
        {
            return File.Exists(Path.Combine(WorkDir, szName));
        }

        // Runs the command in the MATLAB engine and returns what the engine printed: "" when all
        // went well, an error starts with "???". The engine is created once and then gets the
        // parameters that every command passes as stimPar.
        public static string Matlab(string szCommand)
        {
            if (mobjMatlab == null)
            {
                mobjMatlab = Interaction.CreateObject("Matlab.Application");
                Execute("stimPar=struct('SamplingRate'," + Proc.TStr(INISettings.glSamplingRate) +
                    ",'FadeIn'," + Proc.TStr(INISettings.gsFadeIn) + ",'FadeOut'," + Proc.TStr(INISettings.gsFadeOut) + ");");
            }
            return Execute(szCommand);
        }

        private static string Execute(string szCommand)
        {
            return Conversions.ToString(NewLateBinding.LateGet(mobjMatlab, null, "Execute", new object[] { szCommand }, null, null, null));
        }
    }
}
