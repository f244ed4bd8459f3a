using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExpSuite.Tests
{
    internal static class TestSettings
    {
        // Starts as the program does, with the shipped settings of the experiment type lExpType,
        // in a new current folder holding a sound, an HRTF set, the work folder and a MIDI file.
        public static void Start(int lExpType)
        {
            string szDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            foreach (string szSub in new[] { "sounds", "hrtf", "work" })
                Directory.CreateDirectory(Path.Combine(szDir, szSub));
            File.WriteAllText(Path.Combine(szDir, "sounds", "noise.wav"), "RIFF");
            File.WriteAllText(Path.Combine(szDir, "hrtf", "hrtf.mat"), "MATLAB");
            string szShipped = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "settings.ini");
            File.WriteAllText(Path.Combine(szDir, "settings.ini"), File.ReadAllText(szShipped)
                .Replace("Type=0", "Type=" + lExpType).Replace("Device=", "Device=midi"));
            Directory.SetCurrentDirectory(szDir);
            INISettings.Read("settings.ini");
            FWintern.ItemList.Reset();
            EventsSettings.OnSet();
        }
    }
}
