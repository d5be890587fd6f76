/*
 * Runs a two-stage keypad tone check on a phone page. Each press of one of sixteen keypad buttons
 * plays a matching WAV tone and marks the button, and the Continue button advances the stage. On
 * arrival the page records the device volume, raises it to maximum and selects the earpiece route
 * through a COM audio interface taken from application resources. The first Continue switches to
 * the loudspeaker and clears the keys; the second restores routing and volume and navigates away.
 * Volume, routing and instruction setters share the fields that UpdateStatus joins into the status
 * text, and Trace keeps a short rolling log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System.Windows.Media;

namespace Dtmf
{
    /// <summary>
    /// Declares a native COM interface by IID. With InterfaceIsIUnknown the members are called
    /// through vtable slots in declaration order, so the order of the five methods must match the
    /// native object. Each reports a status through an out parameter, and the callers below treat 0
    /// as success.
    /// </summary>
    [System.Runtime.InteropServices.ComImport,
    System.Runtime.InteropServices.Guid(ComGuids.IID_IAudioControlInterface),
    System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]

    interface IAudioControlInterface
    {
        void StartAudioLoopback(out int handle, out int result);
        void StopAudioLoopback();
        void SetCurrentDevice(uint deviceId, out uint result);
        void GetVolume(out uint volume, out uint result);
        void SetVolume(uint volume, out uint result);
    }

    internal static class ComGuids
    {
        /// <summary>
        /// The IID that the ComImport declaration above binds to; it must match the interface the
        /// native object exposes.
        /// </summary>
        internal const string IID_IAudioControlInterface = "656CA230-468B-48f8-B10C-7C99DF160B17";

    }

    /// <summary>
    /// Wraps one keypad button and shows its pressed state in the button's background color. The
    /// two colors are static and shared by every key, so they must be set before any Key is built,
    /// because the constructor already paints the button.
    /// </summary>
    class Key
    {
        public Button button;
        private static Color activeButtonColor;
        private static Color inactiveButtonColor;
        private bool pressed;

        public static Color ActiveButtonColor { set { activeButtonColor = value; } }
        public static Color InactiveButtonColor { set { inactiveButtonColor = value; } }
        public bool Pressed
        {
            get { return pressed; }
            set
            {
                // The cast assumes the button's Background is a SolidColorBrush; a pressed key
                // gets the blended inactive color, an unpressed one the active color.
                pressed = value;
                ((SolidColorBrush)button.Background).Color =
                    pressed ? inactiveButtonColor : activeButtonColor;
            }
        }
        /// <summary>
        /// The button's content text, e.g. "5", "*" or "A", used both to pick the tone file and in
        /// trace messages.
        /// </summary>
        public string Label { get { return button.Content.ToString(); } }
        public Key(Button button)
        {
            this.button = button;
            Pressed = false;
        }
    }

    public partial class MainPage : PhoneApplicationPage
    {
        private enum AudioRouting { original, earpiece, loudspeaker };
        private enum VolumeSetting { original, maximum };

        private const int HowManyRequired = 1;      //	how many keys must be pressed
        /// <summary>
        /// All bits set, the largest value a uint can hold, passed as the volume when maximizing.
        /// </summary>
        private const uint MaxVolume = 0xFFFFFFFF;
        /// <summary>
        /// Stays null unless InitializeCOMObject succeeds; Routing checks for null, while the
        /// volume methods rely on their catch blocks instead.
        /// </summary>
        private IAudioControlInterface audioInterface;

        private Key[] keys;
        /// <summary>
        /// Number of distinct keys pressed in the current stage; repeat presses of the same key do
        /// not count.
        /// </summary>
        private int howManyPressed;

        private string displayedVolume;
        private string displayedRouting;
        private string instruction;
        private string instructionAddendum;

        private uint originalVolume;
        private uint currentVolume;
        /// <summary>
        /// True only while this page has successfully raised the volume and not yet restored it;
        /// the Volume getter reports its state from this flag.
        /// </summary>
        private bool volumeModified;
        private AudioRouting routing;
        private string[] traceMessages;

        /// <summary>
        /// Each of these four setters stores its text and refreshes the status block at once, so
        /// setting several in a row redraws it once per assignment.
        /// </summary>
        private string DisplayedVolume
        {
            set
            {
                displayedVolume = value;
                UpdateStatus();
            }
        }
        private string DisplayedRouting
        {
            set
            {
                displayedRouting = value;
                UpdateStatus();
            }
        }
        private string Instruction
        {
            set
            {
                instruction = value;
                UpdateStatus();
            }
        }
        private string InstructionAddendum
        {
            set
            {
                instructionAddendum = value;
                UpdateStatus();
            }
        }

        /// <summary>
        /// Records the volume to restore later. With no interface the call throws a
        /// NullReferenceException that is caught and traced, result stays 0 and originalVolume
        /// stays 0; currentVolume is updated only when the call reports 0.
        /// </summary>
        private void TryGetOriginalVolume()
        {
            uint result = 0;
            originalVolume = 0;
            try
            {
                audioInterface.GetVolume(out originalVolume, out result);
                if (result == 0)
                    currentVolume = originalVolume;
            }
            catch (Exception ex)
            {
                Trace("TryGetOriginalVolume: " + ex.Message);
            }
            if (result != 0)
                Trace("TryGetOriginalVolume: result = " + result);
        }

        private void TrySetVolumeToMaximum()
        {
            uint result = 0;
            // State is reset to not modified first, so a failed or throwing call leaves
            // volumeModified false and the Volume setter reports the volume as still original.
            currentVolume = originalVolume;
            volumeModified = false;
            try
            {
                audioInterface.SetVolume(MaxVolume, out result);
                if (result == 0)
                {
                    currentVolume = MaxVolume;
                    volumeModified = true;
                }
            }
            catch (Exception ex)
            {
                Trace("TrySetVolumeToMaximum: " + ex.Message);
            }
            if (result != 0)
                Trace("TrySetVolumeToMaximum: result = " + result);
        }

        private void TryRestoreVolume()
        {
            // Nothing to undo unless TrySetVolumeToMaximum succeeded; if the restore fails,
            // volumeModified stays true, which the Volume setter reports as an error.
            if (!volumeModified)
                return;

            uint result = 0;
            try
            {
                audioInterface.SetVolume(originalVolume, out result);
                if (result == 0)
                {
                    currentVolume = originalVolume;
                    volumeModified = false;
                }
            }
            catch (Exception ex)
            {
                Trace("TryRestoreVolume: " + ex.Message);
            }
            if (result != 0)
                Trace("TryRestoreVolume: result = " + result);
        }

        private VolumeSetting Volume
        {
            get { return volumeModified ? VolumeSetting.maximum : VolumeSetting.original; }
            set
            {
                switch (value)
                {
                    case VolumeSetting.original:
                        TryRestoreVolume();
                        break;
                    case VolumeSetting.maximum:
                        TrySetVolumeToMaximum();
                        break;
                }
                // The message compares the requested setting with the outcome: requesting maximum
                // and ending with volumeModified true is success, while requesting original after
                // a failed restore leaves volumeModified true and shows an ERROR line.
                if (volumeModified)
                {
                    if (value == VolumeSetting.maximum)
                        DisplayedVolume = "Volume is set to maximum";
                    else
                        DisplayedVolume = "ERROR: Volume is set to maximum";
                }
                else
                {
                    if (value == VolumeSetting.maximum)
                        DisplayedVolume = "ERROR: Volume is still at original setting";
                    else
                        DisplayedVolume = "Volume is restored to original setting";
                }
            }
        }

        private AudioRouting Routing
        {
            get { return routing; }
            set
            {
                uint result = 0;
                // The field and the displayed text follow the requested value whether or not an
                // interface exists; the status written to result is not examined.
                routing = value;

                switch (routing)
                {
                    case AudioRouting.earpiece:
                        if (audioInterface != null)
                            audioInterface.SetCurrentDevice(1, out result);
                        DisplayedRouting = "Audio is routed to earpiece";
                        break;
                    case AudioRouting.loudspeaker:
                        // Reaching the loudspeaker stage relabels the button, so its next click
                        // ends the test; KeyClick quotes this label in the instruction addendum.
                        buttonContinue.Content = "Done";
                        if (audioInterface != null)
                            audioInterface.SetCurrentDevice(2, out result);
                        DisplayedRouting = "Audio is routed to loudspeaker";
                        break;
                    case AudioRouting.original:
                        if (audioInterface != null)
                            audioInterface.SetCurrentDevice(0, out result);
                        DisplayedRouting = "Audio routing is restored to default setting";
                        break;
                    default:
                        break;
                }
            }
        }

        private void UpdateStatus()
        {
            // Three lines: volume, routing, then the instruction with the addendum appended on the
            // same line.
            textBlockStatus.Text = displayedVolume + "\n" + displayedRouting + 
                "\n" + instruction + instructionAddendum;
        }

        private void Trace(string message)
        {
            // The buffer is sized once, on first use: a trace block under 100 units tall keeps 2
            // messages, otherwise 6.
            if (trace != null && traceMessages == null)
            {
                int howMany = trace.Height < 100 ? 2 : 6;
                traceMessages = new string[howMany];
            }
            // Every message shifts up one slot and the new one goes last, so with 2 slots, after
            // messages a, b, c the buffer holds b, c; unfilled slots stay null and join as blank
            // lines.
            for (int i = 1; i < traceMessages.Length; i++)
                traceMessages[i - 1] = traceMessages[i];
            traceMessages[traceMessages.Length - 1] = message;
            if (trace != null)
                trace.Text = string.Join("\n", traceMessages);
        }


        private static Color AverageColor(Color color1, Color color2)
        {
            // The sums are done in int before the byte cast, so they cannot overflow; e.g. gray
            // 128 with a black background 0 gives channel 64, and alphas 255 and 255 stay 255.
            return Color.FromArgb(
                (byte)((color1.A + color2.A) / 2),
                (byte)((color1.R + color2.R) / 2),
                (byte)((color1.G + color2.G) / 2),
                (byte)((color1.B + color2.B) / 2)
            );
        }

        private void InitializeCOMObject()
        {
            // Create the object.
            // Use the interface pointer handed to us by the ODDT framework to
            // create an instance of IAudioControlInterface
            try
            {
                // The unboxing cast throws if the status entry is missing or not a uint; that
                // lands in the catch below and leaves audioInterface null.
                uint errorCode = (uint)Application.Current.Resources["OddtComStatus"];
                if (errorCode == 0)
                {
                    audioInterface =
                        (IAudioControlInterface)Application.Current.Resources["OddtCom"];
                }
                else
                {
                    Console.WriteLine("ComBridge.RegisterComDll returned err = " + errorCode);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public MainPage()
        {
            InitializeComponent();
            // The trace block starts collapsed, so messages are still written to it but not shown.
            trace.Visibility = Visibility.Collapsed;

            // only initialize audioInterface on retail device
            if (Microsoft.Devices.Environment.DeviceType == Microsoft.Devices.DeviceType.Device)
            {
                // On other device types audioInterface stays null, so raising the volume reports
                // an error and routing changes affect only the displayed text.
                InitializeCOMObject();
            }

            Trace("SoundEffect.MasterVolume = " + SoundEffect.MasterVolume);
        }

        private string SoundFileName(string keyName)
        {
            // Maps a key label to its WAV path: "*" to star.wav, "#" to pound.wav, any other label
            // used verbatim, e.g. "7" to tones\7.wav.
            switch (keyName)
            {
                case "*":
                    return "tones\\star.wav";
                case "#":
                    return "tones\\pound.wav";
                default:
                    return "tones\\" + keyName + ".wav";
            }
        }
        private void PlayTone(string keyName)
        {
            string sound = SoundFileName(keyName);
            try
            {
                SoundEffect effect;
                // The stream is disposed right after FromStream, which has already read the sound
                // data into the effect.
                using (System.IO.Stream stream = TitleContainer.OpenStream(sound))
                {
                    effect = SoundEffect.FromStream(stream);
                }
                // XNA audio needs FrameworkDispatcher.Update to be pumped when no Game loop is
                // running, so it is called before each Play.
                FrameworkDispatcher.Update();
                // Full volume, no pitch shift, centered pan. A missing file or bad data throws and
                // is swallowed by the empty catch, so the key still changes color but no sound
                // plays.
                effect.Play(1, 0, 0);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Filled in OnNavigatedTo through the indexer, so repeated navigation to the page
        /// overwrites entries instead of throwing on duplicate buttons.
        /// </summary>
        private Dictionary<Button, Key> buttonToKey = new Dictionary<Button, Key>();
        private void KeyClick(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            Key key = buttonToKey[button];
            // Only the first press of a key counts toward howManyPressed; the key is re-marked and
            // its tone replayed on every press.
            if (!key.Pressed)
                howManyPressed++;
            key.Pressed = true;
            PlayTone(key.Label);
            Trace("BEEP '" + key.Label + "'");
            // Continue is enabled once, when the stage has its required number of distinct keys.
            if (howManyPressed == HowManyRequired)
            {
                InstructionAddendum = " or press " + buttonContinue.Content;
                buttonContinue.IsEnabled = true;
                Trace(HowManyRequired + " button has been pressed");
            }
        }

        private void ButtonContinue_Click(object sender, RoutedEventArgs e)
        {
            Trace(buttonContinue.Content + " button has been pressed");
            // strContext is read here only to trace it; GetRunContext repeats the same lookup for
            // the exit decision.
            string strContext = "";
            if (this.NavigationContext.QueryString.ContainsKey("context"))
            {
                strContext = this.NavigationContext.QueryString["context"];
            }
            Trace("strContext = \"" + strContext + "\"");
            // The routing field doubles as the stage: earpiece is stage one, loudspeaker is stage
            // two, and original, reached after the test, ignores the click.
            switch (Routing)
            {
                case AudioRouting.earpiece:
                    Routing = AudioRouting.loudspeaker;
                    Instruction = "Press keys to test DTMF tones";
                    InstructionAddendum = "";
                    // Stage two starts fresh: keys revert to the unpressed color, the count resets
                    // and Continue waits for a new key press.
                    foreach (Key key in keys)
                        key.Pressed = false;
                    howManyPressed = 0;
                    buttonContinue.IsEnabled = false;
                    break;
                case AudioRouting.loudspeaker:
                    Routing = AudioRouting.original;
                    // Routing and volume are restored before navigating; OnNavigatingFrom then
                    // repeats both, and the second TryRestoreVolume returns at once because
                    // volumeModified was already cleared on success.
                    Volume = VolumeSetting.original;
                    string strExitNav = GetExitNavString();
                    // An empty exit string, from any context other than CareTestSequence, falls
                    // back to the app's own main page.
                    if (strExitNav.Length > 0)
                        this.NavigationService.Navigate(new Uri(strExitNav, UriKind.Relative));
                    else
                        this.NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                    break;
                default:
                    break;
            }
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // Any departure, including hardware Back, restores the default routing and the
            // original volume so the device is not left altered.
            Routing = AudioRouting.original;
            Volume = VolumeSetting.original;

            buttonContinue.IsEnabled = false;
            howManyPressed = 0;

            if (e.NavigationMode == NavigationMode.Back)
            {
                // Only a Back navigation zeroes this shared test result field.
                CareTestSequence.ProdTestData.nTestResults = 0;
            }

            base.OnNavigatingFrom(e);
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Opaque mid-gray for unpressed keys; pressed keys use its average with the theme
            // background.
            Color color = Color.FromArgb(255, 128, 128, 128);
            Key.ActiveButtonColor = color;
            Color backgroundColor = (Color)this.Resources["PhoneBackgroundColor"];
            Key.InactiveButtonColor = AverageColor(color, backgroundColor);

            // The volume must be read before it is raised, since TryRestoreVolume later writes
            // originalVolume back.
            TryGetOriginalVolume();
            Volume = VolumeSetting.maximum;
            Routing = AudioRouting.earpiece;

            // Reset because a previous visit may have left it reading Done.
            buttonContinue.Content = "Continue";

            // Keys are built only after the static colors are set above, since each constructor
            // paints its button unpressed.
            keys = new Key[] {
                new Key(button1), new Key(button2), new Key(button3), new Key(buttonA),
                new Key(button4), new Key(button5), new Key(button6), new Key(buttonB),
                new Key(button7), new Key(button8), new Key(button9), new Key(buttonC),
                new Key(buttonStar), new Key(button0), new Key(buttonPound), new Key(buttonD)
            };
            foreach (Key key in keys)
                buttonToKey[key.button] = key;

            // Fields are assigned directly and refreshed once with UpdateStatus, instead of
            // through the setters that would each redraw.
            instruction = "Press keys to test DTMF tones";
            instructionAddendum = "";
            UpdateStatus();

            base.OnNavigatedTo(e);
        }
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
            //	Let CareTestSequence know that we were aborted. (It may already know.)
            Application.Current.Resources.Remove("TestSequenceBack");
            // Removing first lets Add succeed when the key is already present from an earlier
            // abort, since Add rejects duplicate keys.
            Application.Current.Resources.Add("TestSequenceBack", true);
        }

        private string GetExitNavString()
        {
            string strExit = "";
            // Only the CareTestSequence context gets a return URI, pointing to that assembly's
            // pass/fail page with the test id; every other context yields an empty string.
            if (GetRunContext() == "CareTestSequence")
                strExit = "/CareTestSequence;component/PassFailPage.xaml?id=DTMF Test";
            return strExit;
        }
        private string GetRunContext()
        {
            string strContext = "";
            // Returns the empty string when the page was opened without a context query parameter.
            if (this.NavigationContext.QueryString.ContainsKey("context"))
            {
                strContext = this.NavigationContext.QueryString["context"];
            }
            return strContext;
        }
    }
}
