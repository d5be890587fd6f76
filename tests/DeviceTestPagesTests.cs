/*
 * Tests for the DTMF, hardware-key and APN pages of the care test sequence. Each test drives a
 * page with Screen taps and typing, then checks what the program left in Hardware, MessageBox and
 * AccessPoints, and where it navigated. xUnit builds a new instance for every test, so the
 * constructor resets volume and audio output first; the restore checks then always compare against
 * the same starting values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PhoneStandIn;
using TaldavelCom;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The DTMF, hardware-button and APN pages, run from the test sequence.
    /// </summary>
    public class DeviceTestPagesTests : SequenceTest
    {
        /// <summary>
        /// The volume every test starts from. The DTMF tests expect it back when the page finishes,
        /// even after the page's status reports a failure.
        /// </summary>
        const uint OriginalVolume = 0x40000000;

        /// <summary>
        /// Runs before every test because xUnit creates one instance per test. Without it, a test
        /// that left the loudspeaker on would break the next test's output checks.
        /// </summary>
        public DeviceTestPagesTests()
        {
            Hardware.Volume = OriginalVolume;
            Hardware.AudioOutput = "default";
        }

        /// <summary>
        /// The newest played entry, in the form "file on output". Last() throws if nothing has been
        /// played yet.
        /// </summary>
        static string LastPlayed
        {
            get
            {
                // Reads under a lock on the list itself, so the read is serialised with any other
                // code that locks the same list.
                lock (Hardware.Played)
                {
                    return Hardware.Played.Last();
                }
            }
        }

        /// <summary>
        /// The cast expects a solid brush as the key's background; any other brush throws
        /// InvalidCastException inside Screen.Run.
        /// </summary>
        static Color KeyColour(string key)
        {
            return Screen.Run(() => ((SolidColorBrush)Element<Button>(key).Background).Color);
        }

        [Fact]
        public void DtmfKeyPlaysItsToneAndDims()
        {
            // Opens the DTMF page from the sequence menu. A key press must play its own tone file
            // on the earpiece and turn the key from grey to the darker 64,64,64.
            Screen.Tap("dtmfButton");
            Screen.Tap("button5");
            Assert.Equal("tones/5.wav on earpiece", LastPlayed);
            Assert.Equal(Color.FromArgb(255, 64, 64, 64), KeyColour("button5"));
            Screen.Tap("buttonPound");
            Assert.Equal("tones/pound.wav on earpiece", LastPlayed);
        }

        [Fact]
        public void DtmfContinueMovesToLoudspeakerWithFreshKeys()
        {
            // Continue stays disabled until one key has been pressed in the current stage.
            Screen.Tap("dtmfButton");
            Assert.False(Screen.Run(() => Element<Button>("buttonContinue").IsEnabled));
            Screen.Tap("button1");
            // The second stage switches output to the loudspeaker. It resets every key to
            // 128,128,128, renames Continue to Done and disables it again until a key is pressed.
            Screen.Tap("buttonContinue");
            Assert.Equal("loudspeaker", Hardware.AudioOutput);
            Assert.Equal(Color.FromArgb(255, 128, 128, 128), KeyColour("button1"));
            Assert.Equal("Done", Text("buttonContinue"));
            Assert.False(Screen.Run(() => Element<Button>("buttonContinue").IsEnabled));
            Screen.Tap("buttonStar");
            Assert.Equal("tones/star.wav on loudspeaker", LastPlayed);
        }

        [Fact]
        public void DtmfDoneRestoresAudioAndGoesToPassFail()
        {
            Screen.Tap("dtmfButton");
            Screen.Tap("button1");
            Screen.Tap("buttonContinue");
            Screen.Tap("button2");
            Screen.Tap("buttonContinue");
            Assert.Equal("/CareTestSequence;component/PassFailPage.xaml?id=DTMF Test", Page);
            // Both the saved volume and the "default" output have to be restored when leaving for
            // the pass/fail page.
            Assert.Equal(OriginalVolume, Hardware.Volume);
            Assert.Equal("default", Hardware.AudioOutput);
        }

        [Fact]
        public void DtmfRestoresVolumeWhenTheAppIsLeftAndResumed()
        {
            Screen.Tap("dtmfButton");
            // A deactivate and activate round trip in the middle of the page must not lose the
            // saved volume that is restored at the end.
            Phone.Deactivate();
            Phone.Activate();
            Screen.Tap("button1");
            Screen.Tap("buttonContinue");
            Screen.Tap("button2");
            Screen.Tap("buttonContinue");
            Assert.Equal(OriginalVolume, Hardware.Volume);
        }

        [Fact]
        public void DtmfCountsDistinctKeys()
        {
            Screen.Tap("dtmfButton");
            Screen.Tap("button1");
            Screen.Tap("button1");
            Screen.Tap("button2");
            // The trace holds one line per event. Splitting on newline lets each exact line be
            // counted.
            string trace = Text("trace");
            // A repeated key leaves the count at one, so the one-key stage is reached again.
            Assert.Equal(2, trace.Split('\n').Count(l => l == "1 button has been pressed"));
            // Every tap beeps, the repeated one included, even though it does not raise the
            // distinct-key count.
            Assert.Equal(2, trace.Split('\n').Count(l => l == "BEEP '1'"));
        }

        [Fact]
        public void DtmfLeavesVolumeAloneWhenDriverFails()
        {
            // Sets the OddtComStatus application resource before the page opens. The page then
            // says it kept the original volume, and the rest of the flow must still end on the
            // pass/fail page with volume and output unchanged.
            Screen.Run(() => Application.Current.Resources["OddtComStatus"] = 0x8007007Eu);
            Screen.Tap("dtmfButton");
            Assert.StartsWith("ERROR: Volume is still at original setting", Text("textBlockStatus"));
            Screen.Tap("button1");
            Screen.Tap("buttonContinue");
            Screen.Tap("button2");
            Screen.Tap("buttonContinue");
            Assert.Equal(OriginalVolume, Hardware.Volume);
            Assert.Equal("default", Hardware.AudioOutput);
            Assert.Equal("/CareTestSequence;component/PassFailPage.xaml?id=DTMF Test", Page);
        }

        [Fact]
        public void HardwareKeysAreListedByName()
        {
            Screen.Tap("keysButton");
            // Three presses: a named key, a code that has a name, and a code that has none.
            Hardware.PressKey("VOL_UP");
            Hardware.PressKey("0x001B");
            Hardware.PressKey("0x1234");
            // Idle lets the queued key handlers run on the UI thread before the text is read.
            Screen.Idle();
            // Known names are shown as they are, 0x001B is shown as CAPACITIVE_BACK, and an
            // unknown code keeps its hex form. Each entry ends with a newline.
            Assert.Equal("VOL_UP\nCAPACITIVE_BACK\n0x1234\n", Text("keysText"));
            Screen.Tap("doneButton");
            Assert.Equal("/CareTestSequence;component/PassFailPage.xaml?id=Hardware Buttons", Page);
        }

        [Fact]
        public void HardwareKeysAreNotHeardAfterLeaving()
        {
            Screen.Tap("keysButton");
            // Holds the TextBlock before leaving, so its text can still be read after the page is
            // gone.
            TextBlock keys = Screen.Run(() => Element<TextBlock>("keysText"));
            Phone.Back();
            Hardware.PressKey("CAMERA_SHUTTER");
            Screen.Idle();
            // The null text shows that the key pressed after Back was never added to the left
            // page's list.
            Assert.Null(Screen.Run(() => keys.Text));
            Assert.Equal("Test cancelled", Text("statusText"));
        }

        /// <summary>
        /// Fills the APN page's boxes, by name, and taps a Done button.
        /// </summary>
        static void Fill(string done, params string[] nameValues)
        {
            // Reads the array as name, value pairs. An odd count throws IndexOutOfRangeException
            // on the last name.
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                Screen.Type(nameValues[i], nameValues[i + 1]);
            }
            Screen.Tap(done);
        }

        static string LastMessage
        {
            // The text of the most recent message box. Last() throws if none has been shown.
            get { return MessageBox.Shown.Last(); }
        }

        [Fact]
        public void BrowserAccessPointIsSet()
        {
            Screen.Tap("apnButton");
            // Fills every browser field. The entry is stored under its IAP name, with APN as
            // NAP-ADDRESS, proxy as PXADDR, port as PORTNBR and password as AUTHSECRET.
            Fill("browserDoneButton", "browserIAPName", "Browser AP", "browserAPNName", "internet.example", "browserProxyAddress", "10.0.0.8", "browserPort", "8080", "browserUserName", "user", "browserPassword", "secret");
            Assert.Equal("Access point successfully set!", LastMessage);
            Dictionary<string, string> ap = AccessPoints.Provisioned["Browser AP"];
            Assert.Equal("internet.example", ap["NAP-ADDRESS"]);
            Assert.Equal("10.0.0.8", ap["PXADDR"]);
            Assert.Equal("8080", ap["PORTNBR"]);
            Assert.Equal("secret", ap["AUTHSECRET"]);

            // Tapping Done again with the same IAP name is refused, because that name is already
            // provisioned.
            Screen.Tap("browserDoneButton");
            Assert.Equal("Access point NOT set: IAP exists", LastMessage);
        }

        [Fact]
        public void MmsAccessPointNeedsMmsc()
        {
            Screen.Tap("apnButton");
            // Without an MMSC address the MMS entry is refused. Its label turns red and nothing is
            // stored.
            Fill("mmsDoneButton", "mmsIAPName", "MMS AP", "mmsAPNName", "mms.example");
            Assert.Equal("Please fill the mandatory fields (in red)", LastMessage);
            Assert.Equal(Colors.Red, Screen.Run(() => ((SolidColorBrush)Element<TextBlock>("mmscAddressLabel").Foreground).Color));
            Assert.False(AccessPoints.Provisioned.ContainsKey("MMS AP"));

            // Only the missing box is filled here; the boxes filled before keep their text. The
            // stored entry gets ADDR from the MMSC box and APPID w4, and the label goes back to
            // white.
            Fill("mmsDoneButton", "mmscAddress", "http://mmsc.example/");
            Assert.Equal("Access point successfully set!", LastMessage);
            Assert.Equal("http://mmsc.example/", AccessPoints.Provisioned["MMS AP"]["ADDR"]);
            Assert.Equal("w4", AccessPoints.Provisioned["MMS AP"]["APPID"]);
            Assert.Equal(Colors.White, Screen.Run(() => ((SolidColorBrush)Element<TextBlock>("mmscAddressLabel").Foreground).Color));
        }

        [Fact]
        public void BrowserNeedsIapAndApnNames()
        {
            Screen.Tap("apnButton");
            // With only the APN name filled, just the IAP label turns red. No entry may be stored
            // under an empty name.
            Fill("browserDoneButton", "browserAPNName", "internet");
            Assert.Equal("Please fill the mandatory fields (in red)", LastMessage);
            Assert.Equal(Colors.Red, Screen.Run(() => ((SolidColorBrush)Element<TextBlock>("browserIAPNameLabel").Foreground).Color));
            Assert.Equal(Colors.White, Screen.Run(() => ((SolidColorBrush)Element<TextBlock>("browserAPNNameLabel").Foreground).Color));
            Assert.DoesNotContain(AccessPoints.Provisioned.Keys, k => k == "");
        }

        [Fact]
        public void ProvisioningXmlEscapesTheFields()
        {
            Screen.Tap("apnButton");
            // XML-special characters in the name and APN must reach the stored entry unchanged, so
            // the page escapes them when it builds the provisioning XML.
            Fill("browserDoneButton", "browserIAPName", "A&B \"x\" <y> 'z'", "browserAPNName", "apn&<>");
            Assert.Equal("Access point successfully set!", LastMessage);
            Assert.Equal("apn&<>", AccessPoints.Provisioned["A&B \"x\" <y> 'z'"]["NAP-ADDRESS"]);
            // The proxy box was left empty, so PXADDR is stored as an empty string.
            Assert.Equal("", AccessPoints.Provisioned["A&B \"x\" <y> 'z'"]["PXADDR"]);
        }
    }
}
