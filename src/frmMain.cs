/*
 * Builds the main window around the shared item grid and runs two jobs over its rows.
 * CreateStimuli asks Create for each row's stimulus. StartExperiment passes each row to RunItem,
 * which waits for key presses in frmExp and queries the hand or head pointer. Both jobs stop at
 * the first error and show it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ExpSuite
{
    /// <summary>
    /// The main window: the item list, the menu of the jobs and the status bar.
    /// </summary>
    internal class frmMain : Form
    {
        /// <summary>
        /// Public so the tests can read the text that stimulus creation leaves here.
        /// </summary>
        public readonly ToolStripStatusLabel lblStatus = new ToolStripStatusLabel();

        public frmMain()
        {
            Text = "ExpSuite";
            Icon = ExpSuite.My.Resources.Resources.Icon;
            Size = new Size(900, 500);
            var mnuMain = new MenuStrip();
            mnuMain.Items.Add("Settings...", null, (sender, e) => ShowSettings());
            mnuMain.Items.Add("Create stimuli", null, (sender, e) => CreateStimuli());
            mnuMain.Items.Add("Start experiment", null, (sender, e) => StartExperiment());
            var stsMain = new StatusStrip();
            stsMain.Items.Add(lblStatus);
            Controls.Add(FWintern.ItemList.Grid);
            Controls.Add(mnuMain);
            Controls.Add(stsMain);
            MainMenuStrip = mnuMain;
        }

        public void SetStatus(string szText)
        {
            lblStatus.Text = szText;
        }

        private void ShowSettings()
        {
            // Disposing the dialog makes the next request build a fresh frmSettings with a new
            // snapshot for Cancel.
            using (frmSettings frm = ExpSuite.My.MyProject.Forms.frmSettings)
                frm.ShowDialog(this);
        }

        private void CreateStimuli()
        {
            string szOutputfn0 = "", szOutputfn1 = "", szErr = "";
            double sAmp = 0;
            // Commits a cell still being edited, so the rows read below hold the typed value.
            FWintern.ItemList.Grid.EndEdit();
            for (int lRow = 0; lRow < FWintern.ItemList.ItemCount; lRow++)
            {
                // The ref outputs are not used here; a non-empty result stops the loop, so later
                // rows are not created.
                string szResult = Create.CreateStimulus(lRow, ref szOutputfn0, ref szOutputfn1, ref sAmp, ref szErr);
                if (szResult.Length > 0)
                {
                    MessageBox.Show(this, szResult, Text);
                    return;
                }
            }
        }

        // Goes through the rows with the hand pointer or the head pointer and records the pointed
        // directions.
        private void StartExperiment()
        {
            string szErr = "";
            FWintern.ItemList.Grid.EndEdit();
            FWintern.gblnCancel = false;
            ExpSuite.My.MyProject.Forms.frmExp.Show();
            for (int lRow = 0; lRow < FWintern.ItemList.ItemCount && szErr.Length == 0 && !FWintern.gblnCancel; lRow++)
                szErr = RunItem(lRow, Config.gblnHandMethod);
            if (Config.gblnHandMethod)
                HandPointer.Hide();
            else
                HeadPointer.Hide();
            // Closing the modeless form disposes it, so the next run gets a new frmExp.
            ExpSuite.My.MyProject.Forms.frmExp.Close();
            if (szErr.Length > 0)
                MessageBox.Show(this, szErr, Text);
        }

        private static string RunItem(int lRow, bool blnHand)
        {
            frmExp frm = ExpSuite.My.MyProject.Forms.frmExp;
            string szErr = "";
            double sTarget = 0, sAzi = 0, sEle = 0;
            FWintern.ItemList.ItemIndex = lRow;
            string szText = "Look straight ahead and press a key.";
            if (blnHand)
                szErr = HandPointer.Prepare(ref szText);
            else
                HeadPointer.Prepare(ref szText);
            int lInside = 0;
            // CheckOrientation returns 1 once the pointer is inside its limits, and any other
            // value repeats the request for a key press. Its two angle outputs both go to sTarget
            // and are not used.
            while (lInside != 1 && szErr.Length == 0)
            {
                // A false return ends the item with an empty string, which the caller treats as no
                // error.
                if (!frm.WaitForResponse())
                    return "";
                lInside = blnHand ? HandPointer.CheckOrientation(ref szErr, ref sTarget, ref sTarget) : HeadPointer.CheckOrientation(ref szErr, ref sTarget, ref sTarget);
            }
            if (szErr.Length > 0)
                return szErr;
            szText = "Point at the sound and press a key.";
            Auxi.OSDText(ref szText);
            if (!frm.WaitForResponse())
                return "";
            szErr = blnHand ? HandPointer.GetResponse(ref sAzi, ref sEle) : HeadPointer.GetResponse(ref sAzi, ref sEle);
            // Written only when no error occurred and the run was not cancelled.
            if (szErr.Length == 0 && !FWintern.gblnCancel)
            {
                FWintern.ItemList.Item(lRow, "Response A", Proc.TStr(sAzi));
                FWintern.ItemList.Item(lRow, "Response E", Proc.TStr(sEle));
            }
            return szErr;
        }
    }
}
