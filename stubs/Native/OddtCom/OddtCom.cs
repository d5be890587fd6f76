// Stand-in for the native OddtCom.dll, the device test driver that the test pages take from
// Application.Current.Resources["OddtCom"]: audio control (the phone's volume and audio output,
// PhoneStandIn.Hardware) and the keyboard test (the keys the phone host presses are sent, down
// and up, to the registered callback from a driver thread).
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Dtmf;
using HardwareButtons;
using PhoneStandIn;

[assembly: NativeStandIn("OddtCom.dll")]

namespace OddtCom
{
    /// <summary>
    /// The driver's coclass.
    /// </summary>
    [Guid("9D4A2F10-3B7C-4E85-B6D2-71C0E5A8F934")]
    internal class OddtComClass : IAudioControlInterface, IKeyboardInterface
    {
        const uint E_INVALIDARG = 0x80070057;
        static readonly string[] Outputs = { "default", "earpiece", "loudspeaker" };
        IKeyboardAppCallback keyboardCallback;
        bool keyboardTest;

        public OddtComClass()
        {
            Hardware.KeyPressed += OnKeyPressed;
        }

        public void StartAudioLoopback(out int handle, out int result)
        {
            handle = 1;
            result = 0;
        }

        public void StopAudioLoopback()
        {
        }

        /// <summary>
        /// Device 0 is the default output, 1 the earpiece, 2 the loudspeaker.
        /// </summary>
        public void SetCurrentDevice(uint deviceId, out uint result)
        {
            result = deviceId < Outputs.Length ? 0 : E_INVALIDARG;
            if (result == 0)
            {
                Hardware.AudioOutput = Outputs[deviceId];
            }
        }

        public void GetVolume(out uint volume, out uint result)
        {
            volume = Hardware.Volume;
            result = 0;
        }

        public void SetVolume(uint volume, out uint result)
        {
            Hardware.Volume = volume;
            result = 0;
        }

        public void KeyboardTestStart()
        {
            keyboardTest = true;
        }

        public void KeyboardTestStop()
        {
            keyboardTest = false;
        }

        public void RegisterForCallback(IKeyboardAppCallback callback)
        {
            keyboardCallback = callback;
        }

        public void UnRegisterCallback()
        {
            keyboardCallback = null;
        }

        /// <summary>
        /// A key by its KeyCodes name or its scan code (decimal or 0x hex); others are ignored.
        /// </summary>
        void OnKeyPressed(string key)
        {
            IKeyboardAppCallback callback = keyboardCallback;
            KeyCodes code;
            ushort scanCode;
            if (Enum.TryParse(key, true, out code))
            {
                scanCode = (ushort)code;
            }
            else if (!(key.StartsWith("0x") ? ushort.TryParse(key.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out scanCode) : ushort.TryParse(key, out scanCode)))
            {
                return;
            }
            if (keyboardTest && callback != null)
            {
                Task.Run(() =>
                {
                    callback.SendKeyEventData(scanCode, true);
                    callback.SendKeyEventData(scanCode, false);
                }).Wait();
            }
        }
    }
}
