/*
 * Plays ViWo on UDP port 9100 and the tracker on 9101 so the pointer classes run without hardware.
 * Each test binds its peers before Start connects, answers what it receives, and checks the sent
 * messages, errors and angles.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace ExpSuite.Tests
{
    // ViWo and the tracker are loopback peers on the ports of settings.ini.
    public class PointerTests
    {
        /// <summary>
        /// Receive stores where the request came from and Answer replies there, so every Answer
        /// must follow a Receive on the same peer.
        /// </summary>
        private IPEndPoint mSender;

        private static UdpClient Peer(int lPort)
        {
            var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, lPort));
            // A missing message makes Receive throw after two seconds instead of blocking the
            // test.
            peer.Client.ReceiveTimeout = 2000;
            return peer;
        }

        private string Receive(UdpClient peer)
        {
            return Encoding.ASCII.GetString(peer.Receive(ref mSender));
        }

        private void Answer(UdpClient peer, string szText)
        {
            byte[] b = Encoding.ASCII.GetBytes(szText);
            peer.Send(b, b.Length, mSender);
        }

        // The subject presses a key in the experiment window.
        private static void Respond()
        {
            // OnKeyDown is protected, so reflection calls it on the default frmExp, acting like a
            // key press without a message loop.
            typeof(Form).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(ExpSuite.My.MyProject.Forms.frmExp, new object[] { new KeyEventArgs(Keys.Space) });
        }

        private static void Start()
        {
            TestSettings.Start(0);
            ViWo.Connect();
            Tracker.Connect();
        }

        [Fact]
        public void HandPointerShowsItselfAndReadsThePointedDirection()
        {
            using (var viwo = Peer(9100))
            {
                Start();
                string szText = "Point";
                Assert.Equal("", HandPointer.Prepare(ref szText));
                Assert.Equal("/Crosshair/ShowCircle 0", Receive(viwo));
                Assert.Equal("/Pointer/Projection/Color 0 255 0", Receive(viwo));
                Assert.Equal("/Pointer/Show 1", Receive(viwo));
                // Prepare is also expected to write this exact byte sequence to the file named
                // midi.
                Assert.Equal(new byte[] { 0xB0, 22, 0, 0xB0, 20, 1 }, File.ReadAllBytes("midi"));
                Respond();
                Assert.Equal("/Pointer/GetOrientation", Receive(viwo));
                // The reply carries azimuth then elevation, which GetResponse returns unchanged.
                Answer(viwo, "/Pointer/Orientation 12.5 -3");
                double sAzi = 0, sEle = 0;
                Assert.Equal("", HandPointer.GetResponse(ref sAzi, ref sEle));
                Assert.Equal(12.5, sAzi);
                Assert.Equal(-3, sEle);
            }
        }

        [Fact]
        public void HandPointerOutsideTheLimitsTurnsToErrorAndBack()
        {
            using (var viwo = Peer(9100))
            {
                Start();
                string szText = "Look ahead", szErr = "";
                double sTarget = 0;
                HandPointer.Prepare(ref szText);
                Receive(viwo);
                Receive(viwo);
                Receive(viwo);
                Respond();
                Receive(viwo);
                // Azimuth 30 lies outside the hand limits of the test settings: the result is 0,
                // and the projection flashes red, then green.
                Answer(viwo, "/Pointer/Orientation 30 0");
                Assert.Equal(0, HandPointer.CheckOrientation(ref szErr, ref sTarget, ref sTarget));
                Assert.Equal("/Pointer/Projection/Color 255 0 0", Receive(viwo));
                Assert.Equal("/Pointer/Projection/Color 0 255 0", Receive(viwo));
                Respond();
                Receive(viwo);
                Answer(viwo, "/Pointer/Orientation 5 -5");
                // Inside the limits the result is 1 and no error is set.
                Assert.Equal(1, HandPointer.CheckOrientation(ref szErr, ref sTarget, ref sTarget));
                Assert.Equal("", szErr);
            }
        }

        [Fact]
        public void MalformedReplyAndSilentTrackerGiveTheirErrors()
        {
            using (var viwo = Peer(9100))
            using (var tracker = Peer(9101))
            {
                Start();
                double sAzi = 0, sEle = 0;
                HandPointer.OnResponse(1);
                Receive(viwo);
                // A reply without angles is refused, with its own text appended.
                Answer(viwo, "/Pointer/Orientation");
                Assert.Equal("Wrong response:/Pointer/Orientation", HandPointer.GetResponse(ref sAzi, ref sEle));
                // The tracker peer is bound but never answers, so the head pointer reports a
                // time-out.
                Assert.Equal("Tracker time out", HeadPointer.GetResponse(ref sAzi, ref sEle));
            }
        }

        [Fact]
        public void HeadPointerReadsTheNegatedTrackerAnglesOfItsOwnRequest()
        {
            using (var tracker = Peer(9101))
            {
                Start();
                HeadPointer.OnResponse(1);
                // The reply echoes the request and appends the angles; the reply to the earlier
                // OnResponse request carries 99 99 and must be passed over.
                string szEarlier = Receive(tracker);
                Answer(tracker, szEarlier + " 99 99");
                // Answered from a task because GetResponse blocks until its own reply arrives; the
                // angles come back negated.
                Task answer = Task.Run(() => Answer(tracker, Receive(tracker) + " 20 -5"));
                double sAzi = 0, sEle = 0;
                Assert.Equal("", HeadPointer.GetResponse(ref sAzi, ref sEle));
                answer.Wait();
                Assert.Equal(-20, sAzi);
                Assert.Equal(5, sEle);
            }
        }
    }
}
