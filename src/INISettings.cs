/*
 * Read parses the file into a flat dictionary, copies the experiment entries, data directories and
 * tracker limits into public statics, describes the variables and constants, and makes each
 * default its current value. Get answers from the same dictionary, so before the first Read every
 * key gives "". The order inside Read matters: the type change runs before the defaults are
 * copied, so the defaults it sets become values too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualBasic;

namespace ExpSuite
{
    /// <summary>
    /// The settings read from settings.ini and the definitions and values of the experiment's
    /// variables and constants.
    /// </summary>
    internal static class INISettings
    {
        /// <summary>
        /// One variable of the experiment; varValue holds its values, one string per entry, made by
        /// splitting a ';'-separated text.
        /// </summary>
        public struct ExpVariable
        {
            public string szName;
            public string szDescription;
            public string szUnit;
            public FWintern.VariableFlags Flags;
            public double dMin;
            public string szDefault;
            public string[] varValue;
        }

        public struct ExpConstant
        {
            public string szName;
            public string szDescription;
            public string szUnit;
            public FWintern.VariableFlags Flags;
            public string varDefault;
            public string varValue;
        }

        public static string gszExpID;
        public static int glExpType;
        public static int glExpHUIID;
        public static int glSamplingRate;
        public static double gsFadeIn;
        public static double gsFadeOut;
        // Entry 0: head, entry 1: hand pointer.
        public static Tracker.TrackerSensor[] gtsTrackerMin = new Tracker.TrackerSensor[2];
        public static Tracker.TrackerSensor[] gtsTrackerMax = new Tracker.TrackerSensor[2];
        /// <summary>
        /// Read describes variables 0 to 4 and constants 0 to 5; the tests show
        /// EventsSettings.OnExpTypeChange giving variable 5 and constants 6 to 9 their flags and
        /// defaults.
        /// </summary>
        public static ExpVariable[] gvarExp = new ExpVariable[6];
        public static ExpConstant[] gconstExp = new ExpConstant[10];

        /// <summary>
        /// Keys are "Section.Key" and ignore case, so "experiment.id" finds the ID of [Experiment];
        /// a key repeated in a section keeps its last value.
        /// </summary>
        private static Dictionary<string, string> mIni = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // The value of a key in a section of the settings file, "" when missing.
        public static string Get(string szSection, string szKey)
        {
            string szValue;
            return mIni.TryGetValue(szSection + "." + szKey, out szValue) ? szValue : "";
        }

        public static void Read(string szFile)
        {
            string szSection = "";
            mIni.Clear();
            foreach (string szLine in File.ReadAllLines(szFile))
            {
                string s = szLine.Trim();
                // A line needs '=' after at least one character to count as a key, lines starting
                // with ';' are skipped, and key lines before any section header are stored under
                // ".Key". The value is everything after the first '=', so "a=b=c" stores "b=c"
                // under a.
                int i = s.IndexOf('=');
                if (s.StartsWith("["))
                    szSection = s.Trim('[', ']');
                else if (i > 0 && !s.StartsWith(";"))
                    mIni[szSection + "." + s.Substring(0, i).Trim()] = s.Substring(i + 1).Trim();
            }
            gszExpID = Get("Experiment", "ID");
            // Conversion.Val reads the leading number and ignores the rest, so "44100 Hz" gives
            // 44100 and a missing key gives 0; the cast to int drops any fraction.
            glExpType = (int)Conversion.Val(Get("Experiment", "Type"));
            glSamplingRate = (int)Conversion.Val(Get("Experiment", "SamplingRate"));
            gsFadeIn = Conversion.Val(Get("Experiment", "FadeIn"));
            gsFadeOut = Conversion.Val(Get("Experiment", "FadeOut"));
            FWintern.DataDirectory.gszPaths[0] = Get("Directories", "Sounds");
            FWintern.DataDirectory.gszPaths[1] = Get("Directories", "HRTF");
            for (int i = 0; i < 2; i++)
            {
                gtsTrackerMin[i] = ReadSensor("Min" + i);
                gtsTrackerMax[i] = ReadSensor("Max" + i);
            }

            SetVariable(0, "Elevation", "Elevations of the targets, separated by spaces.", "deg", FWintern.VariableFlags.vfNumeric, -90, "0");
            SetVariable(1, "Azimuth", "Azimuths of the targets, separated by spaces.", "deg", FWintern.VariableFlags.vfNumeric, -180, "0");
            SetVariable(2, "Sound", "Sound files.", "", FWintern.VariableFlags.vfString, 0, "noise.wav");
            SetVariable(3, "Amp", "Levels of the stimuli.", "dB", FWintern.VariableFlags.vfNumeric, -100, "60");
            SetVariable(4, "HRTF", "HRTF sets.", "", FWintern.VariableFlags.vfString, 0, "hrtf.mat");
            SetConstant(0, "Window Size", "Window size of the HRTF filtering.", "samples", FWintern.VariableFlags.vfNumeric, "256");
            SetConstant(1, "Scaling", "Scaling of the stimuli.", "", FWintern.VariableFlags.vfNumeric, "1");
            SetConstant(2, "Hand Pointer", "True: the subject answers with the hand pointer; False: with the head.", "", FWintern.VariableFlags.vfString, "True");
            SetConstant(3, "Lateral Range", "Lateral range of the targets.", "deg", FWintern.VariableFlags.vfNumeric, "90");
            SetConstant(4, "Show Target", "True: the target is shown to the subject.", "", FWintern.VariableFlags.vfString, "False");
            SetConstant(5, "Roving Level", "Range of the random level roving.", "dB", FWintern.VariableFlags.vfNumeric, "0");
            // The old type -1 marks the first load.
            EventsSettings.OnExpTypeChange(-1, glExpType);
            for (int i = 0; i < gvarExp.Length; i++)
                gvarExp[i].varValue = Strings.Split(gvarExp[i].szDefault, ";");
            for (int i = 0; i < gconstExp.Length; i++)
                gconstExp[i].varValue = gconstExp[i].varDefault;
        }

        // A tracker limit as "status azimuth elevation"; status bit 8 marks the azimuth limit,
        // bit 16 the elevation limit.
        private static Tracker.TrackerSensor ReadSensor(string szKey)
        {
            // The two added spaces make Split return at least three parts, so v[1] and v[2] exist
            // even for a missing key: "" becomes three empty parts and a zero limit, and "8 30"
            // gives elevation 0. Parts are split at every single space, so two spaces in a row
            // shift the fields.
            string[] v = Strings.Split(Get("Tracker", szKey) + "  ", " ");
            Tracker.TrackerSensor ts = default;
            ts.lStatus = (int)Conversion.Val(v[0]);
            ts.sngA = (float)Conversion.Val(v[1]);
            ts.sngE = (float)Conversion.Val(v[2]);
            return ts;
        }

        /// <summary>
        /// Sets only the description and default; Read fills varValue from the default afterwards.
        /// </summary>
        private static void SetVariable(int i, string szName, string szDescription, string szUnit, FWintern.VariableFlags Flags, double dMin, string szDefault)
        {
            gvarExp[i].szName = szName;
            gvarExp[i].szDescription = szDescription;
            gvarExp[i].szUnit = szUnit;
            gvarExp[i].Flags = Flags;
            gvarExp[i].dMin = dMin;
            gvarExp[i].szDefault = szDefault;
        }

        private static void SetConstant(int i, string szName, string szDescription, string szUnit, FWintern.VariableFlags Flags, string szDefault)
        {
            gconstExp[i].szName = szName;
            gconstExp[i].szDescription = szDescription;
            gconstExp[i].szUnit = szUnit;
            gconstExp[i].Flags = Flags;
            gconstExp[i].varDefault = szDefault;
        }
    }
}
