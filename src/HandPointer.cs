/*
 * Drives a hand-held pointer shown by ViWo. Prepare hides the head crosshair, shows on-screen
 * text, colours the pointer OK, shows it and registers OnResponse as the form's response callback.
 * Each response code other than 256 clears ViWo.gszViWoResponse and asks ViWo for the pointer
 * orientation. GetResponse or CheckOrientation then keep UI events running until a reply arrives
 * or the run is cancelled, and parse azimuth and elevation from it. CheckOrientation compares the
 * pointer with a reference and with limit entry 1. On a miss it colours the pointer ERROR and
 * starts a 300 ms one-shot timer that restores OK, using a timer field and lock shared with the
 * timer callback.
 */
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace ExpSuite
{

    internal static class HandPointer
    {
        /// <summary>
        /// Holds the pending OK-reset timer, or null when none is pending. It is replaced and
        /// cleared only while mTimerLock is held.
        /// </summary>
        private static System.Threading.Timer mTimer;
        /// <summary>
        /// Makes setting ERROR and restarting the timer one step relative to TimerElapsed, so a
        /// pending reset cannot send OK between them.
        /// </summary>
        private static readonly object mTimerLock = new object();

        // GetResponse fills sAzi and sEle with the result of the last response message.
        // This function is called immediately after the interrogation. It waits for the
        // response. Since all the commands before share the same callback it can be assumed
        // that gszViWoResponse contains the last response message.
        public static string GetResponse(ref double sAzi, ref double sEle)
        {
            string[] vntTokens;

            // Keeps window messages processed while waiting. The loop has no timeout, so it
            // continues until reply text exists or the cancel flag is set.
            do
            {
                Application.DoEvents();
            }
            while (!(Strings.Len(ViWo.gszViWoResponse) > 0 | FWintern.gblnCancel));
            // Cancellation returns an empty string, the same as success, and leaves sAzi and sEle
            // unchanged.
            if (FWintern.gblnCancel)
            {
                return "";
            }
            else
            {
                // Token 0 is skipped and tokens 1 and 2 become azimuth and elevation, so "X 12.5
                // -3" gives 12.5 and -3. Consecutive spaces produce empty tokens and shift these
                // indexes.
                vntTokens = Strings.Split(ViWo.gszViWoResponse, " ");
                // Fewer than three tokens put the raw reply into the returned error text and leave
                // the outputs untouched.
                if (Proc.GetUbound(vntTokens) >= 2)
                {
                    sAzi = Conversion.Val(vntTokens[1]);
                    sEle = Conversion.Val(vntTokens[2]);
                }
                else
                {
                    return "Wrong response:" + ViWo.gszViWoResponse;
                }
                return "";
            }
        }

        /// <summary>
        /// Order matters: HeadPointer.Hide clears the form's response callback, so OnResponse is
        /// registered last. Always returns an empty string, ignoring the results of SetState and
        /// Show.
        /// </summary>
        public static string Prepare(ref string szText)
        {
            string szState;

            HeadPointer.Hide();
            Auxi.OSDText(ref szText);
            szState = "OK";
            SetState(ref szState);
            Show();
            ExpSuite.My.MyProject.Forms.frmExp.SetOnResponseCallback(new FWintern.OnResponseDelegate(OnResponse));
            return "";
        }

        /// <summary>
        /// Looks up "POINTER: PROJECTION: COLOR " plus szState (OK or ERROR here) and sends that
        /// parameter with its stored value. Without ViWo loaded it does nothing and reports
        /// success.
        /// </summary>
        public static string SetState(ref string szState)
        {
            int lIndex;

            if (!ViWo.gblnViWoLoaded)
            {
                return "";
            }
            else
            {
                lIndex = ViWo.GetParameterIndex("POINTER: PROJECTION: COLOR " + szState);
                if (lIndex < 0)
                {
                    return "Parameter not found";
                }
                else
                {
                    ViWo.SendParameter(ViWo.gviwoparParameters[lIndex]);
                    return "";
                }
            }
        }

        /// <summary>
        /// Writes 1 into the stored POINTER: SHOW parameter before sending it to ViWo and to MIDI,
        /// so later sends of that parameter carry the new value.
        /// </summary>
        public static string Show()
        {
            int lIndex;

            if (!ViWo.gblnViWoLoaded)
            {
                // this avoids error messages when running in test mode
                return "";
            }
            else
            {
                lIndex = ViWo.GetParameterIndex("POINTER: SHOW");
                if (lIndex < 0)
                {
                    return "Parameter not found";
                }
                else
                {
                    ViWo.gviwoparParameters[lIndex].Value = "1";
                    ViWo.SendParameter(ViWo.gviwoparParameters[lIndex]);
                    ViWo.SendParameterToMIDI(ViWo.gviwoparParameters[lIndex]);
                    return "";
                }
            }
        }

        /// <summary>
        /// Clears the response callback first, even when ViWo is not loaded. It then writes 0 into
        /// POINTER: SHOW and sends it to ViWo and MIDI.
        /// </summary>
        public static string Hide()
        {
            int lIndex;

            ExpSuite.My.MyProject.Forms.frmExp.SetOnResponseCallback(null);
            if (!ViWo.gblnViWoLoaded)
            {
                return "";
            }
            else
            {
                lIndex = ViWo.GetParameterIndex("POINTER: SHOW");
                if (lIndex < 0)
                {
                    return "Parameter not found";
                }
                else
                {
                    ViWo.gviwoparParameters[lIndex].Value = "0";
                    ViWo.SendParameter(ViWo.gviwoparParameters[lIndex]);
                    ViWo.SendParameterToMIDI(ViWo.gviwoparParameters[lIndex]);
                    return "";
                }
            }
        }

        /// <summary>
        /// The reply text is emptied before the request is sent, so the waits in GetResponse and
        /// CheckOrientation only end on a newer reply. Code 256 triggers no request.
        /// </summary>
        public static void OnResponse(int lResponse)
        {
            if (lResponse != 256)
            {
                ViWo.gszViWoResponse = "";
                ViWo.Send("/Pointer/GetOrientation");
            }
        }

        /// <summary>
        /// Returns 0 only when the pointer lies outside the limits relative to sAzi and sEle. It
        /// returns 1 when the pointer is inside, after cancellation, or on a malformed reply, and
        /// only the malformed case fills szErr. sAzi and sEle are read, not written.
        /// </summary>
        public static int CheckOrientation(ref string szErr, ref double sAzi, ref double sEle)
        {
            string szState;
            string[] vntTokens;
            double sngA;
            double sngE;
            double sngMinA;
            double sngMinE;
            double sngMaxA;
            double sngMaxE;

            do
            {
                Application.DoEvents();
            }
            while (!(Strings.Len(ViWo.gszViWoResponse) > 0 | FWintern.gblnCancel));
            if (FWintern.gblnCancel)
            {
                szErr = "";
            }
            else
            {
                vntTokens = Strings.Split(ViWo.gszViWoResponse, " ");
                if (Proc.GetUbound(vntTokens) >= 2)
                {
                    // C# % keeps the dividend's sign, so both differences lie strictly between
                    // -360 and 360 before folding.
                    sngA = (Conversion.Val(vntTokens[1]) - sAzi) % 360.0d;
                    sngE = (Conversion.Val(vntTokens[2]) - sEle) % 360.0d;
                }
                else
                {
                    szErr = "Wrong response from ViWo: " + ViWo.gszViWoResponse;
                    return 1;
                }
                // Folds each difference into -180..180: reference 350 and reply 10 give
                // (10-350)%360 = -340, then -340+360 = 20.
                if (sngA > 180.0d)
                    sngA = sngA - 360.0d;
                else if (sngA < -180.0d)
                    sngA = sngA + 360.0d;
                if (sngE > 180.0d)
                    sngE = sngE - 360.0d;
                else if (sngE < -180.0d)
                    sngE = sngE + 360.0d;
                // Entry 1 of the limit arrays applies to the hand pointer. Status bit 8 enables
                // the azimuth limits and bit 16 the elevation limits. A disabled limit equals the
                // difference itself, so that bound cannot fail.
                if ((INISettings.gtsTrackerMin[1].lStatus & 8) != 0)
                    sngMinA = INISettings.gtsTrackerMin[1].sngA;
                else
                    sngMinA = sngA;
                if ((INISettings.gtsTrackerMin[1].lStatus & 16) != 0)
                    sngMinE = INISettings.gtsTrackerMin[1].sngE;
                else
                    sngMinE = sngE;
                if ((INISettings.gtsTrackerMax[1].lStatus & 8) != 0)
                    sngMaxA = INISettings.gtsTrackerMax[1].sngA;
                else
                    sngMaxA = sngA;
                if ((INISettings.gtsTrackerMax[1].lStatus & 16) != 0)
                    sngMaxE = INISettings.gtsTrackerMax[1].sngE;
                else
                    sngMaxE = sngE;
                // Bounds are inclusive: a difference equal to a limit passes.
                if (sngA > sngMaxA | sngA < sngMinA | sngE > sngMaxE | sngE < sngMinE)
                {
                    szState = "ERROR";
                    // A repeated miss within 300 ms restarts the timer, so OK returns only 300 ms
                    // after the latest miss.
                    lock (mTimerLock)
                    {
                        SetState(ref szState);
                        TimerStop();
                        TimerStart(300);
                    }
                    szErr = "";
                    return 0;
                }
                else
                {
                    szErr = "";
                    return 1;
                }
            }
            // Reached only after cancellation, with szErr empty.
            return 1;
        }

        /// <summary>
        /// Runs on a thread-pool thread. It disposes its own timer and then sends the OK colour.
        /// </summary>
        private static void TimerElapsed(object stateInfo)
        {
            string szState;

            lock (mTimerLock)
            {
                // A timer that was restarted while this callback waited is left running.
                if (stateInfo != mTimer)
                    return;
                TimerStop();
                szState = "OK";
                SetState(ref szState);
            }
        }

        private static void TimerStart(int lTimeOut)
        {
            // The previous timer is disposed first, so at most one reset is pending.
            TimerStop();
            // This is a one-shot timer that fires once after lTimeOut ms. It runs on a thread-pool
            // thread with the timer as its state, so TimerElapsed sets the state off the UI thread.
            mTimer = new System.Threading.Timer(new TimerCallback(TimerElapsed));
            mTimer.Change(lTimeOut, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Nulling the field makes a late callback of a disposed timer fail the stateInfo check in
        /// TimerElapsed.
        /// </summary>
        private static void TimerStop()
        {
            if (mTimer != null)
            {
                mTimer.Dispose();
                mTimer = null;
            }
        }
    }
}
