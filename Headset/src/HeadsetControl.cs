using System;
// Note the System.Runtime.InteropServices namespace that's added.
using System.Runtime.InteropServices;
using System.Windows;

namespace Headset
{    
   /// <summary>
    /// Callback interface notified by the COM object when the headset status changes.
   /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid(ComGuids.IIDIHeadsetCallback)]
    interface IHeadsetCallback
    {
        /// <summary>
        /// The page treats only 1 as plugged in.
        /// </summary>
        void StatusChanged(int status);
    }

    /// <summary>
    /// The IDL for Headset detection.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid(ComGuids.IIDIHeadsetDetectionInterface)]
    interface IHeadsetInterface
    {
        /// <summary>
        /// The result is passed back as an unsigned 32-bit value.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U4)]
        int RegisterForHeadsetNotifications([In, MarshalAs(UnmanagedType.Interface)]IHeadsetCallback callback);

        void UnregisterForHeadsetNotifications();
    }

    /// <summary>
    /// Delegate called when headset is detected.
    /// </summary>
    /// <param name="connectionStatus">1 plugged in, 0 unplugged</param>
    public delegate void HeadsetCallback(int connectionStatus);

    /// <summary>
    /// Class implements ComImport interface.
    /// </summary>
    internal class HeadsetDetectionCallback : IHeadsetCallback
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the callback.
        /// </summary>
        public HeadsetCallback Callback { get; set; }

        #endregion

        /// <summary>
        /// Method gets called back by the COM object when the headset event is triggered.
        /// </summary>
        public void StatusChanged(int status)
        {
            // Need to dispatch to the UI thread
            if (Deployment.Current.Dispatcher.CheckAccess() == true)
            {
                // We are on the main thread
                this.Callback(status);
            }
            else
            {
                // The COM object may call from a non-UI thread, so the call is marshalled onto the
                // dispatcher. When already on the UI thread it runs directly.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    this.Callback(status);
                });
            }
        }
    }

    /// <summary>
    /// Holder class for the COM interface GUIDs.
    /// </summary>
    internal static class ComGuids
    {
        /// <summary>
        /// This must equal the interface ID exposed by the COM object, or the cast in MainPage
        /// fails.
        /// </summary>
        internal const string IIDIHeadsetDetectionInterface = "1EF1D94C-C79C-47f4-B639-97E606A11B06";
        /// <summary>
        /// The interface ID of IHeadsetCallback.
        /// </summary>
        internal const string IIDIHeadsetCallback = "1771165F-33A5-406c-AC53-3F6C01B74050";
    }
}
