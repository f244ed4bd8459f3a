using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.VisualBasic;

namespace ExpSuite
{
    /// <summary>
    /// The head and pointer tracker, asked for a sensor's angles by UDP at the address in
    /// settings.ini. A request is "number sensor"; the answer repeats both and adds azimuth and
    /// elevation, so an answer to an earlier request is told apart.
    /// </summary>
    internal static class Tracker
    {
        public struct TrackerSensor
        {
            public int lStatus;
            public float sngA;
            public float sngE;
        }

        private static UdpClient mUdp;
        private static int mlRequest;

        public static void Connect()
        {
            string szAddress = INISettings.Get("Tracker", "Address");
            if (szAddress.Length == 0)
                return;
            mUdp = new UdpClient();
            mUdp.Connect(szAddress, (int)Conversion.Val(INISettings.Get("Tracker", "Port")));
        }

        // Asks for the angles of sensor lSensor and waits |lTimeOut| ms for them: "" when they
        // came, else the error. 0 sends the request without waiting.
        public static string GetCurrentValues(int lTimeOut, int lSensor, ref TrackerSensor tsSensor)
        {
            if (mUdp == null)
                return "Tracker not connected";
            mlRequest++;
            byte[] b = Encoding.ASCII.GetBytes(mlRequest + " " + lSensor);
            mUdp.Send(b, b.Length);
            DateTime dtEnd = DateTime.Now.AddMilliseconds(Math.Abs(lTimeOut));
            IPEndPoint ep = null;
            while (DateTime.Now < dtEnd)
            {
                mUdp.Client.ReceiveTimeout = Math.Max(1, (int)(dtEnd - DateTime.Now).TotalMilliseconds);
                string[] v;
                try
                {
                    v = Strings.Split(Encoding.ASCII.GetString(mUdp.Receive(ref ep)).Trim(), " ");
                }
                catch (SocketException)
                {
                    break;
                }
                if (v.Length >= 4 && v[0] == mlRequest.ToString() && v[1] == lSensor.ToString())
                {
                    tsSensor.sngA = (float)Conversion.Val(v[2]);
                    tsSensor.sngE = (float)Conversion.Val(v[3]);
                    return "";
                }
            }
            return lTimeOut == 0 ? "" : "No answer from the tracker within " + Math.Abs(lTimeOut) + " ms";
        }
    }
}
