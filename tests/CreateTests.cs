/*
 * Adds rows to the shared item grid after TestSettings.Start loads a type, runs
 * Create.CreateStimulus on them, and checks file names, status text and error messages.
 */
using System.IO;
using Xunit;

namespace ExpSuite.Tests
{
    public class CreateTests
    {
        /// <summary>
        /// Fills a row by column caption; Map Index is set only when given, for the vocoder type.
        /// </summary>
        private static void AddRow(string szHRTF, string szAzimuth, string szMap)
        {
            int lRow = FWintern.ItemList.Grid.Rows.Add();
            FWintern.ItemList.Item(lRow, "Sound", "noise.wav");
            FWintern.ItemList.Item(lRow, "HRTF Set", szHRTF);
            FWintern.ItemList.Item(lRow, "Amp", "60");
            FWintern.ItemList.Item(lRow, "Target A", szAzimuth);
            FWintern.ItemList.Item(lRow, "Target E", "0");
            if (szMap != null)
                FWintern.ItemList.Item(lRow, "Map Index", szMap);
        }

        private static string CreateStimulus(int lRow)
        {
            string szOutputfn0 = "", szOutputfn1 = "", szErr = "";
            double sAmp = 0;
            return Create.CreateStimulus(lRow, ref szOutputfn0, ref szOutputfn1, ref sAmp, ref szErr);
        }

        [Fact]
        public void RowsCreateBothEarFilesOnce()
        {
            TestSettings.Start(0);
            AddRow("hrtf.mat", "10 20 30", null);
            AddRow("hrtf.mat", "10 20 35", null);
            Assert.Equal("", CreateStimulus(0));
            Assert.Equal("", CreateStimulus(1));
            // The status counts items from 1, so row 1 reports item 2.
            Assert.Equal("Stimulus item 2 created.", ExpSuite.My.MyProject.Forms.frmMain.lblStatus.Text);
            foreach (string szAzimuth in new[] { "10 20 30", "10 20 35" })
                foreach (string szEar in new[] { "L", "R" })
                    Assert.Equal("RIFF", File.ReadAllText("work/EXP_noisea" + szAzimuth + "e0_hrtf_" + szEar + ".wav"));
            // Asking again for a row whose files exist gives no error and only reports them.
            Assert.Equal("", CreateStimulus(0));
            Assert.Equal("Stimulus item 1 already exists.", ExpSuite.My.MyProject.Forms.frmMain.lblStatus.Text);
        }

        [Fact]
        public void VocoderRowsNameTheirFilesWithTheCornersOfTheirMap()
        {
            TestSettings.Start(3);
            // Map indices count from 1, so row 2's index 1 picks this entry.
            Config.gMap = new[] { "300 1000 4000" };
            AddRow("hrtf.mat", "10", "Log3");
            AddRow("hrtf.mat", "20", "Log3");
            AddRow("hrtf.mat", "10", "1");
            FWintern.ItemList.ItemIndex = 0;
            for (int lRow = 0; lRow < 3; lRow++)
                Assert.Equal("", CreateStimulus(lRow));
            string szName = "work/EXP_noisea{0}e0_hrtf_FLow_300_FUp_8500_Cnrs_{1}_{2}.wav";
            // Log3 rows expect four corners from 300 to 16000 growing by a constant factor of
            // about 3.76 (300 × 3.76 ≈ 1129).
            Assert.True(File.Exists(string.Format(szName, "20", "300_1129_4251_16000", "R")));
            Assert.True(File.Exists(string.Format(szName, "10", "300_1000_4000", "L")));
            // GR1000 and A33 match the type-3 defaults of constants 9 and 8 checked in
            // SettingsTests.
            Assert.True(File.Exists("work/N3_GR1000_A33_FLow300_FUp8500.mat"));
        }

        [Fact]
        public void RowsWithMistakesAreRefusedWithTheirMessage()
        {
            TestSettings.Start(3);
            // Equal corners count as not increasing, which row 3 relies on.
            Config.gMap = new[] { "300 1000 1000" };
            AddRow("", "10", "Log3");
            AddRow("hrtf.mat", "10 x", "Log3");
            AddRow("hrtf.mat", "10", "2");
            AddRow("hrtf.mat", "10", "1");
            AddRow("hrtf.mat", "10", "Log6");
            // An empty vocoder file for Log6 makes loading it fail for row 4.
            File.WriteAllText("work/N6_GR1000_A33_FLow300_FUp8500.mat", "");
            Assert.StartsWith("Experiment Error: File name of the HRTF set required.", CreateStimulus(0));
            Assert.Contains("value 2 must be a valid numeric.", CreateStimulus(1));
            Assert.Equal("Experiment Error: Map index out of bounds.", CreateStimulus(2));
            Assert.Equal("Experiment Error: Please enter corner frequencies in increasing order.", CreateStimulus(3));
            Assert.StartsWith("Experiment Error: GETVocoder/load cannot proceed:", CreateStimulus(4));
        }
    }
}
