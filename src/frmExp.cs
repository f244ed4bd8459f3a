using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace ExpSuite
{
    /// <summary>
    /// The subject's window: shows the instructions; a key press is a response, Escape cancels.
    /// </summary>
    internal class frmExp : Form
    {
        public readonly Label lblOSD = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(FontFamily.GenericSansSerif, 20) };
        private FWintern.OnResponseDelegate mOnResponse;
        private bool mblnResponse;

        public frmExp()
        {
            Text = "Experiment";
            Size = new Size(800, 400);
            BackColor = Color.Black;
            ForeColor = Color.White;
            KeyPreview = true;
            Controls.Add(lblOSD);
        }

        // null removes the callback.
        public void SetOnResponseCallback(FWintern.OnResponseDelegate dOnResponse)
        {
            mOnResponse = dOnResponse;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                FWintern.gblnCancel = true;
                return;
            }
            if (mOnResponse != null)
                mOnResponse(1);
            mblnResponse = true;
        }

        // Waits for the subject's next response; false when the run was cancelled.
        public bool WaitForResponse()
        {
            mblnResponse = false;
            while (!(mblnResponse | FWintern.gblnCancel))
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return !FWintern.gblnCancel;
        }
    }
}
