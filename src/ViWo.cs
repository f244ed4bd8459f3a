using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.VisualBasic;

namespace ExpSuite
{
    /// <summary>
    /// The link to ViWo, the virtual-world program that shows the pointer and the crosshair:
    /// UDP text messages to the address in settings.ini.
    /// </summary>
    internal static class ViWo
    {
        public struct ViWoParameter
        {
            public string szName;
            public string szAddress;
            public string Value;
            public int lMIDIController;
        }

        public static bool gblnViWoLoaded;
        // The last message received from ViWo.
        public static string gszViWoResponse = "";
        public static ViWoParameter[] gviwoparParameters = new ViWoParameter[0];
        private static UdpClient mUdp;

        // Opens the link and reads the parameters; without an address in settings.ini ViWo stays
        // unloaded.
        public static void Connect()
        {
            string szAddress = INISettings.Get("ViWo", "Address");
            if (szAddress.Length == 0)
                return;
            mUdp = new UdpClient();
            mUdp.Connect(szAddress, (int)Conversion.Val(INISettings.Get("ViWo", "Port")));
            var parameters = new List<ViWoParameter>();
            // Parameter0, Parameter1, ...: name;address;value;MIDI controller
            for (int i = 0; INISettings.Get("ViWo", "Parameter" + i).Length > 0; i++)
            {
                string[] v = Strings.Split(INISettings.Get("ViWo", "Parameter" + i), ";");
                parameters.Add(new ViWoParameter { szName = v[0], szAddress = v[1], Value = v[2], lMIDIController = (int)Conversion.Val(v[3]) });
            }
            gviwoparParameters = parameters.ToArray();
            new Thread(Receive) { IsBackground = true }.Start();
            gblnViWoLoaded = true;
        }

        private static void Receive()
        {
            IPEndPoint ep = null;
            while (true)
            {
                try
                {
                    gszViWoResponse = Encoding.ASCII.GetString(mUdp.Receive(ref ep)).Trim();
                }
                catch (SocketException)
                {
                    // ViWo not listening yet: the port-unreachable answer to a message.
                }
            }
        }

        // The index of the parameter with that name, -1 when missing.
        public static int GetParameterIndex(string szName)
        {
            return System.Array.FindIndex(gviwoparParameters, p => p.szName == szName);
        }

        public static void SendParameter(ViWoParameter p)
        {
            Send(p.szAddress + " " + p.Value);
        }

        public static void Send(string szText)
        {
            if (mUdp == null)
                return;
            byte[] b = Encoding.ASCII.GetBytes(szText);
            mUdp.Send(b, b.Length);
        }

        // A MIDI control change of the parameter's controller with its value, written to the raw
        // MIDI device named in settings.ini; nothing when none is named.
        public static void SendParameterToMIDI(ViWoParameter p)
        {
            string szDevice = INISettings.Get("MIDI", "Device");
            if (szDevice.Length == 0)
                return;
            using (var fs = new FileStream(szDevice, FileMode.Append, FileAccess.Write))
                fs.Write(new byte[] { 0xB0, (byte)(p.lMIDIController & 0x7F), (byte)((int)Conversion.Val(p.Value) & 0x7F) }, 0, 3);
        }
    }
}
