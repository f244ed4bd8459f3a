/*
 * Checks what TestSettings.Start and EventsSettings do to the grid, the dialog and the settings
 * for a given experiment type.
 */
using Xunit;

namespace ExpSuite.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void StartOpensTheMainWindowWithTheColumnsOfTheType()
        {
            TestSettings.Start(3);
            var frm = ExpSuite.My.MyProject.Forms.frmMain;
            frm.Show();
            // The main window's constructor puts the shared item grid among its controls.
            Assert.Same(frm, FWintern.ItemList.Grid.FindForm());
            // Type 3 has ten columns, with Map Index as column 3; type 0 has Amp there, as the
            // last test shows.
            Assert.Equal(10, FWintern.ItemList.Grid.ColumnCount);
            Assert.Equal("Map Index", FWintern.ItemList.get_ColCaption(3));
            frm.Hide();
        }

        [Fact]
        public void DialogOpensWithTheFittingHidden()
        {
            TestSettings.Start(0);
            // Disposing the dialog lets later tests get a fresh instance from MyProject.Forms.
            using (var frm = ExpSuite.My.MyProject.Forms.frmSettings)
            {
                frm.Show();
                Assert.False(frm.tabFittingLeft.Visible);
                Assert.False(frm.tabFittingRight.Visible);
                Assert.False(frm.txtOffsetL.Enabled);
                Assert.False(frm.txtOffsetR.Enabled);
            }
        }

        [Fact]
        public void TypeChangeEnablesTheVocoderEntriesWithTheirDefaults()
        {
            TestSettings.Start(1);
            // Switching to type 3 enables constants 6 to 9 and variable 5 and changes two
            // defaults; switching back disables them and restores the old defaults.
            EventsSettings.OnExpTypeChange(1, 3);
            for (int i = 6; i <= 9; i++)
                Assert.Equal(FWintern.VariableFlags.vfNumeric, INISettings.gconstExp[i].Flags);
            Assert.Equal(FWintern.VariableFlags.vfString, INISettings.gvarExp[5].Flags);
            Assert.Equal("0.33", INISettings.gconstExp[8].varDefault);
            Assert.Equal("1000", INISettings.gconstExp[9].varDefault);
            EventsSettings.OnExpTypeChange(3, 1);
            for (int i = 6; i <= 9; i++)
                Assert.Equal(FWintern.VariableFlags.vfNumeric | FWintern.VariableFlags.vfDisabled, INISettings.gconstExp[i].Flags);
            Assert.Equal(FWintern.VariableFlags.vfDisabled, INISettings.gvarExp[5].Flags);
            Assert.Equal("0.28", INISettings.gconstExp[8].varDefault);
            Assert.Equal("100", INISettings.gconstExp[9].varDefault);
        }

        [Fact]
        public void OnSetFillsConfigAndKeepsTheRowsOfTheTypesLayout()
        {
            TestSettings.Start(3);
            // Constant 1 gives gsScaling and constant 2 gives gblnHandMethod; both values of
            // variable 5 reach gMap unchanged.
            INISettings.gconstExp[1].varValue = "0.5";
            INISettings.gconstExp[2].varValue = "False";
            INISettings.gvarExp[5].varValue = new[] { "Log3", "300 1000 4000" };
            FWintern.ItemList.Grid.Rows.Add();
            EventsSettings.OnSet();
            Assert.Equal(0.5, Config.gsScaling);
            Assert.False(Config.gblnHandMethod);
            Assert.Equal(new[] { "Log3", "300 1000 4000" }, Config.gMap);
            Assert.Equal(8500, Config.glUpperFreq);
            // OnSet keeps the added row while the type's layout stays the same.
            Assert.Equal(1, FWintern.ItemList.ItemCount);
            // Set directly, without OnExpTypeChange, so only OnSet sees the new type; it changes
            // the columns and clears the rows.
            INISettings.glExpType = 0;
            EventsSettings.OnSet();
            Assert.Equal("Amp", FWintern.ItemList.get_ColCaption(3));
            Assert.Equal(0, FWintern.ItemList.ItemCount);
        }
    }
}
