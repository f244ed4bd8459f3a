namespace ExpSuite
{
    /// <summary>
    /// Auxiliary functions of the experiment.
    /// </summary>
    internal static class Auxi
    {
        // Shows the text to the subject.
        public static void OSDText(ref string szText)
        {
            ExpSuite.My.MyProject.Forms.frmExp.lblOSD.Text = szText;
        }
    }
}
