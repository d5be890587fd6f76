/*
 * Exposes a native keyboard component through COM interop, passing it a managed callback object
 * that it can call with raw key events. Each event's scan code and down/up flag is queued onto the
 * UI dispatcher and raised there as a .NET event.
 */
using System;
using System.Runtime.InteropServices;

using System.Windows;

namespace HardwareButtons
{
    public class KeyboardCallbackEventArgs : EventArgs
    {
        public KeyboardCallbackEventArgs(ushort scanCode, bool keyDown)
        {
            this.ScanCode = scanCode;
            this.KeyDown = keyDown;
        }

        public UInt16 ScanCode { get; private set; }
        public bool KeyDown { get; private set; }
    }

    internal class KeyboardCallback : IKeyboardAppCallback
    {
        public EventHandler<KeyboardCallbackEventArgs> CallBackEvent { get; set; }

        #region IKeyboardAppCallback Members

        public void SendKeyEventData(ushort scanCode, bool keyDown)
        {
            // BeginInvoke returns at once, so the native caller is not held up, and handlers run
            // on the UI thread, where they can touch UI objects.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // The handler is read when the queued work runs, so events arriving with no
                // subscriber are dropped.
                if (CallBackEvent != null)
                {
                    CallBackEvent(this, new KeyboardCallbackEventArgs(scanCode, keyDown));
                }
            });
        }
        #endregion
    }


    #region IKeyboardAppCallback
    /// <summary>
    /// The method order must match the native vtable; reordering members breaks the calls.
    /// </summary>
    [ComImport]
    [Guid("96A27DE3-127C-4210-99C9-CE9D8165EB70")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IKeyboardAppCallback
    {
        void SendKeyEventData(ushort scanCode, bool keyDown);
    }
    #endregion

    #region IKeyboardInterface
    [ComImport]
    [Guid("0245C142-0099-428e-A136-725FC6B6A710")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IKeyboardInterface
    {
        void KeyboardTestStart();
        void KeyboardTestStop();
        void RegisterForCallback(IKeyboardAppCallback callback);
        void UnRegisterCallback();
    }
    #endregion

    /// <summary>
    /// The ushort base type matches ScanCode, so a received ScanCode casts straight to this enum.
    /// </summary>
    public enum KeyCodes : ushort
    {
        POWER = 0x0081,
        BACK = 0x0464,
        START = 0x04A4,
        SEARCH = 0x04C4,
        VOL_UP = 0x0404,
        VOL_DOWN = 0x0424,
        CAMERA_FOCUS = 0x0444,
        CAMERA_SHUTTER = 0x0484,

        CAPACITIVE_BACK = 0x001B,
        CAPACITIVE_SEARCH = 0x007C,
        CAPACITIVE_START = 0x005B
    };
}
