using System;

namespace ExpSuite
{
    /// <summary>
    /// Internals of the experiment framework shared by the modules: flags of the experiment's
    /// variables, the response callback, the cancel flag, the item list and the data folders.
    /// </summary>
    internal static class FWintern
    {
        [Flags]
        public enum VariableFlags
        {
            vfNumeric = 1,
            vfString = 2,
            vfDisabled = 4
        }

        public delegate void OnResponseDelegate(int lResponse);

        // Set by the subject's Escape; the pointers' waits end on it.
        public static bool gblnCancel;

        public static clsItemList ItemList = new clsItemList();

        public static class DataDirectory
        {
            // 0: sounds, 1: HRTF sets
            public static string[] gszPaths = new string[2];

            public static string Path(int lIndex)
            {
                return gszPaths[lIndex];
            }
        }
    }
}
