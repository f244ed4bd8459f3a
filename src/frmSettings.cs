/*
 * Shows the settings in one grid, variables first, and stores the grid values back only on OK,
 * where EventsSettings.OnSet takes them into Config. A type change acts on INISettings at once.
 * The form therefore snapshots the type and both arrays when it is built and restores them when it
 * closes without OK.
 */
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace ExpSuite
{
    /// <summary>
    /// The settings dialog: the experiment type and the values of the experiment's variables and
    /// constants, one grid row each (the variables first).
    /// </summary>
    internal class frmSettings : Form
    {
        /// <summary>
        /// Public so other code can show or hide them; the tests expect both tabs hidden and both
        /// boxes disabled for type 0.
        /// </summary>
        public readonly HidableTabPage tabFittingLeft = new HidableTabPage("Fitting Left");
        public readonly HidableTabPage tabFittingRight = new HidableTabPage("Fitting Right");
        public readonly TextBox txtOffsetL = new TextBox();
        public readonly TextBox txtOffsetR = new TextBox();
        private readonly ComboBox cmbExpType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };
        private readonly DataGridView grdSettings = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, RowHeadersVisible = false };
        // What Cancel restores.
        private readonly int mlExpType = INISettings.glExpType;
        /// <summary>
        /// Clone copies the structs but shares each varValue array; OnOK gives every entry a new
        /// array rather than writing into the old one, so the snapshot keeps its values.
        /// </summary>
        private readonly INISettings.ExpVariable[] mvarExp = (INISettings.ExpVariable[])INISettings.gvarExp.Clone();
        private readonly INISettings.ExpConstant[] mconstExp = (INISettings.ExpConstant[])INISettings.gconstExp.Clone();

        public frmSettings()
        {
            Text = "Settings";
            Size = new Size(700, 550);
            var tabExperiment = new TabPage("Experiment");
            tabExperiment.Controls.Add(grdSettings);
            tabExperiment.Controls.Add(cmbExpType);
            tabFittingLeft.Controls.Add(txtOffsetL);
            tabFittingRight.Controls.Add(txtOffsetR);
            var tabSettings = new TabControl { Dock = DockStyle.Fill };
            tabSettings.TabPages.AddRange(new TabPage[] { tabExperiment, tabFittingLeft, tabFittingRight });
            var cmdOK = new Button { Text = "OK", Dock = DockStyle.Right };
            var cmdCancel = new Button { Text = "Cancel", Dock = DockStyle.Right, DialogResult = DialogResult.Cancel };
            cmdOK.Click += (sender, e) => OnOK();
            var pnlButtons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            pnlButtons.Controls.Add(cmdOK);
            pnlButtons.Controls.Add(cmdCancel);
            Controls.Add(tabSettings);
            Controls.Add(pnlButtons);
            AcceptButton = cmdOK;
            CancelButton = cmdCancel;
            grdSettings.Columns.Add("Name", "Name");
            grdSettings.Columns.Add("Value", "Value");
            grdSettings.Columns.Add("Unit", "Unit");
            // Row i shows variable i while i is below gvarExp.Length, and constant i -
            // gvarExp.Length after that; with 6 variables, row 6 holds constant 0.
            grdSettings.Rows.Add(INISettings.gvarExp.Length + INISettings.gconstExp.Length);
            // Item i is type i, so SelectedIndex can take glExpType directly, which has to lie
            // between 0 and 4.
            for (int i = 0; i <= 4; i++)
                cmbExpType.Items.Add("Experiment type " + i);
        }

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            ShowEntries();
            for (int i = 0; i < INISettings.gvarExp.Length; i++)
                grdSettings[1, i].Value = Strings.Join(INISettings.gvarExp[i].varValue, ";");
            for (int i = 0; i < INISettings.gconstExp.Length; i++)
                grdSettings[1, INISettings.gvarExp.Length + i].Value = INISettings.gconstExp[i].varValue;
            cmbExpType.SelectedIndex = INISettings.glExpType;
            // The handlers are attached only after the values and the type are in place, so
            // loading them fires neither OnExpTypeChange nor EventsSettings.OnChange.
            cmbExpType.SelectedIndexChanged += (sender, ev) => OnExpTypeChange(cmbExpType.SelectedIndex);
            grdSettings.CellValueChanged += (sender, ev) => EventsSettings.OnChange(INISettings.glExpType);
            EventsSettings.OnLoad();
        }

        // The names, units and flags of the entries; an entry flagged vfDisabled is read-only.
        private void ShowEntries()
        {
            for (int i = 0; i < grdSettings.RowCount; i++)
            {
                bool blnVariable = i < INISettings.gvarExp.Length;
                int j = blnVariable ? i : i - INISettings.gvarExp.Length;
                grdSettings[0, i].Value = blnVariable ? INISettings.gvarExp[j].szName : INISettings.gconstExp[j].szName;
                grdSettings[2, i].Value = blnVariable ? INISettings.gvarExp[j].szUnit : INISettings.gconstExp[j].szUnit;
                FWintern.VariableFlags Flags = blnVariable ? INISettings.gvarExp[j].Flags : INISettings.gconstExp[j].Flags;
                // Flags are read anew on each call, so a type change can lock or unlock rows.
                grdSettings.Rows[i].ReadOnly = (Flags & FWintern.VariableFlags.vfDisabled) != 0;
                grdSettings.Rows[i].DefaultCellStyle.ForeColor = grdSettings.Rows[i].ReadOnly ? SystemColors.GrayText : SystemColors.WindowText;
            }
            grdSettings.Columns[0].ReadOnly = true;
            grdSettings.Columns[2].ReadOnly = true;
        }

        // An entry whose default the new type changes takes the new default as its value.
        private void OnExpTypeChange(int lNew)
        {
            // The copies let the loops below find the defaults the new type changed, and
            // EventsSettings gets the old type because glExpType is updated after it. From type 1
            // to 3 the tests show constant 8 going from 0.28 to 0.33, so grid row 14 shows 0.33;
            // values of entries whose default stayed the same keep any edits.
            var varOld = (INISettings.ExpVariable[])INISettings.gvarExp.Clone();
            var constOld = (INISettings.ExpConstant[])INISettings.gconstExp.Clone();
            EventsSettings.OnExpTypeChange(INISettings.glExpType, lNew);
            INISettings.glExpType = lNew;
            for (int i = 0; i < INISettings.gvarExp.Length; i++)
                if (INISettings.gvarExp[i].szDefault != varOld[i].szDefault)
                    grdSettings[1, i].Value = INISettings.gvarExp[i].szDefault;
            for (int i = 0; i < INISettings.gconstExp.Length; i++)
                if (INISettings.gconstExp[i].varDefault != constOld[i].varDefault)
                    grdSettings[1, INISettings.gvarExp.Length + i].Value = INISettings.gconstExp[i].varDefault;
            ShowEntries();
        }

        private void OnOK()
        {
            grdSettings.EndEdit();
            for (int i = 0; i < INISettings.gvarExp.Length; i++)
                INISettings.gvarExp[i].varValue = Strings.Split(System.Convert.ToString(grdSettings[1, i].Value), ";");
            for (int i = 0; i < INISettings.gconstExp.Length; i++)
                INISettings.gconstExp[i].varValue = System.Convert.ToString(grdSettings[1, INISettings.gvarExp.Length + i].Value);
            // Runs after all values are stored, so Config sees the edits; setting DialogResult
            // then closes the dialog.
            EventsSettings.OnSet();
            DialogResult = DialogResult.OK;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Any close other than OK, including the Cancel button and the window's close box,
            // restores the type and the arrays held since construction.
            if (DialogResult == DialogResult.OK)
                return;
            INISettings.glExpType = mlExpType;
            INISettings.gvarExp = mvarExp;
            INISettings.gconstExp = mconstExp;
        }
    }

    /// <summary>
    /// A tab page whose tab goes with its Visible: hidden, it leaves its tab control.
    /// </summary>
    internal class HidableTabPage : TabPage
    {
        /// <summary>
        /// The tab control the page was removed from; a page hidden once can rejoin it, but it is
        /// appended as the last tab.
        /// </summary>
        private TabControl mtabOwner;

        public HidableTabPage(string szText) : base(szText)
        {
        }

        /// <summary>
        /// Hides Control.Visible, so only calls through a HidableTabPage reference add or remove
        /// the tab; Visible reads true while the page sits in a tab control.
        /// </summary>
        public new bool Visible
        {
            get { return Parent != null; }
            set
            {
                if (!value && Parent != null)
                {
                    mtabOwner = (TabControl)Parent;
                    mtabOwner.TabPages.Remove(this);
                }
                else if (value && Parent == null && mtabOwner != null)
                    mtabOwner.TabPages.Add(this);
            }
        }
    }
}
