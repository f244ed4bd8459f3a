/*
 * Drives a head-controlled crosshair circle in ViWo, taking orientation from tracker values rather
 * than ViWo replies. Prepare hides the hand pointer, shows on-screen text, colours the crosshair
 * OK, shows it and registers OnResponse as the response callback. GetResponse and CheckOrientation
 * read the tracker directly and negate its azimuth and elevation. CheckOrientation tests the
 * difference from a reference against limit entry 0. On a miss it colours the crosshair ERROR and
 * starts a 300 ms timer back to OK, with the timer field and lock shared between CheckOrientation
 * and the timer callback.
 */
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualBasic;
namespace ExpSuite
{
    internal static class HeadPointer
    {
        /// <summary>
        /// Holds the pending OK-reset timer, or null. It is changed only while mTimerLock is held.
        /// </summary>
        private static System.Threading.Timer mTimer;
        /// <summary>
        /// Keeps the ERROR colour and timer restart from interleaving with a firing TimerElapsed.
        /// </summary>
        private static readonly object mTimerLock = new object();

        // GetResponse fills sAzi and sEle with the current orientation of the tracker's
        // sensor 0. It is called immediately after the interrogation and waits for the tracker's
        // answer, unlike the hand pointer, which reads the reply stored in gszViWoResponse.
        public static string GetResponse(ref double sAzi, ref double sEle)
        {
            Tracker.TrackerSensor sResult  = default;

            // Any non-empty text from GetCurrentValues counts as failure and is reported as a
            // timeout, leaving sAzi and sEle unchanged.
            if (Strings.Len(Tracker.GetCurrentValues(-200, 0, ref sResult)) > 0)
            {
                return "Tracker time out";
            }
            else
            {
                // Unary minus applies before %, so a sensor azimuth of 30 gives -30 and -400 gives
                // 400 % 360 = 40.
                sAzi = -sResult.sngA % 360.0d;
                sEle = -sResult.sngE % 360.0d;
                return "";
            }
        }


        /// <summary>
        /// Looks up "CROSSHAIR: COLOR " plus szState and sends it with its stored value. It reports
        /// success when ViWo is not loaded and "Parameter not found" for an unknown name.
        /// </summary>
        public static string SetState(ref string szState)
        {
            int lIndex;

            if (!ViWo.gblnViWoLoaded)
                return "";
            lIndex = ViWo.GetParameterIndex("CROSSHAIR: COLOR " + szState);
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


        /// <summary>
        /// Returns nothing, unlike HandPointer.Prepare. HandPointer.Hide clears the response
        /// callback, so registering OnResponse has to follow it.
        /// </summary>
        public static void Prepare(ref string szText)
        {
            string szState;

            HandPointer.Hide();
            Auxi.OSDText(ref szText);
            szState = "OK";
            SetState(ref szState);
            Show();
            ExpSuite.My.MyProject.Forms.frmExp.SetOnResponseCallback(new FWintern.OnResponseDelegate(OnResponse));
        }


        /// <summary>
        /// Writes 1 into the stored CROSSHAIR: SHOW CIRCLE parameter and sends it to ViWo and MIDI.
        /// </summary>
        public static string Show()
        {
            int lIndex;

            if (!ViWo.gblnViWoLoaded)
                return "";
            lIndex = ViWo.GetParameterIndex("CROSSHAIR: SHOW CIRCLE");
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


        /// <summary>
        /// Unregisters the response callback before the ViWo check. It then writes 0 into
        /// CROSSHAIR: SHOW CIRCLE and sends it to ViWo and MIDI.
        /// </summary>
        public static string Hide()
        {
            int lIndex;
            ExpSuite.My.MyProject.Forms.frmExp.SetOnResponseCallback(null);

            if (!ViWo.gblnViWoLoaded)
                return "";
            lIndex = ViWo.GetParameterIndex("CROSSHAIR: SHOW CIRCLE");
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


        /// <summary>
        /// Reads the tracker on every response code, passing 0 where the measuring calls pass -200.
        /// Neither the returned text nor sResult is kept.
        /// </summary>
        public static void OnResponse(int lResponse)
        {
            Tracker.TrackerSensor sResult = default;
            Tracker.GetCurrentValues(0, 0, ref sResult);
        }


        /// <summary>
        /// Returns 0 when the crosshair is outside the limits and 1 when it is inside or the
        /// tracker read fails. On a miss, szErr keeps whatever value the caller passed in.
        /// </summary>
        public static int CheckOrientation(ref string szErr, ref double sAzi, ref double sEle)
        {
            Tracker.TrackerSensor sResult =  default;
            double sngA;
            double sngE;

            if (Strings.Len(Tracker.GetCurrentValues(-200, 0, ref sResult)) > 0)
            {
                szErr = "Tracker time out";
            }
            else
            {
                // The negated sensor angle minus the reference is folded into -180..180: sensor
                // 170 and reference 200 give (-170-200)%360 = -10.
                sngA = (Conversion.Val(-sResult.sngA) - sAzi) % 360.0d;
                sngE = (Conversion.Val(-sResult.sngE) - sEle) % 360.0d;
                if (sngA > 180.0d)
                    sngA = sngA - 360.0d;
                else if (sngA < -180.0d)
                    sngA = sngA + 360.0d;
                if (sngE > 180.0d)
                    sngE = sngE - 360.0d;
                else if (sngE < -180.0d)
                    sngE = sngE + 360.0d;
                // gtsTrackerMin and gtsTrackerMax are often invalid, since they are not loaded. If
                // the corresponding flag is not set, the values are set to the actual coordinates.

                double sngMinA;
                // Limit entry 0 applies here, whereas HandPointer uses entry 1. Bit 8 enables the
                // azimuth bounds and bit 16 the elevation bounds.
                if ((INISettings.gtsTrackerMin[0].lStatus & 8) != 0)
                {
                    sngMinA = INISettings.gtsTrackerMin[0].sngA;
                }
                else
                {
                    sngMinA = sngA;
                }
                double sngMinE;
                if ((INISettings.gtsTrackerMin[0].lStatus & 16) != 0)
                {
                    sngMinE = INISettings.gtsTrackerMin[0].sngE;
                }
                else
                {
                    sngMinE = sngE;
                }
                double sngMaxA;
                if ((INISettings.gtsTrackerMax[0].lStatus & 8) != 0)
                {
                    sngMaxA = INISettings.gtsTrackerMax[0].sngA;
                }
                else
                {
                    sngMaxA = sngA;
                }
                double sngMaxE;
                if ((INISettings.gtsTrackerMax[0].lStatus & 16) != 0)
                {
                    sngMaxE = INISettings.gtsTrackerMax[0].sngE;
                }
                else
                {
                    sngMaxE = sngE;
                }

                // Equal values pass, so a difference exactly at a limit is inside.
                if (sngA > sngMaxA | sngA < sngMinA | sngE > sngMaxE | sngE < sngMinE)
                {
                    string szState = "ERROR";
                    // Restarting under the lock means repeated misses postpone the OK reset to 300
                    // ms after the latest one.
                    lock (mTimerLock)
                    {
                        SetState(ref szState);
                        TimerStop();
                        TimerStart(300);
                    }
                    return 0;
                }
                else
                {
                    szErr = "";
                    return 1;
                }
            }

            // Reached only after a tracker failure, with the timeout text in szErr.
            return 1;
        }


        /// <summary>
        /// Runs on a thread-pool thread, disposing its own timer before sending OK.
        /// </summary>
        private static void TimerElapsed(object stateInfo)
        {
            lock (mTimerLock)
            {
                // A timer that was restarted while this callback waited is left running.
                if (stateInfo != mTimer)
                    return;
                TimerStop();
                string szState = "OK";
                SetState(ref szState);
            }
        }

        private static void TimerStart(int lTimeOut)
        {
            // At most one reset timer exists at a time.
            TimerStop();
            // This is a one-shot reset to OK after lTimeOut ms, running on a thread-pool
            // thread with the timer as its state. Restarting it disposes the previous timer first.
            mTimer = new System.Threading.Timer(new TimerCallback(TimerElapsed));
            mTimer.Change(lTimeOut, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Clearing the field lets TimerElapsed recognise a callback from a disposed timer.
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
