namespace MeldaNia.COM
{
    using System.Runtime.InteropServices;

    ////
    //// This module is synchronous
    ////
    [ComImportAttribute()]
    [GuidAttribute("3733FF2B-3B3E-4108-9CED-AEF92B7B1F8E")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAudioPlayer
    {
        ////
        //// Play the given file
        ////
        //// Parameters:
        ////   fileName       - The name of the file to be played.
        ////
        void PlayFile(string fileName);

        ////
        //// Returns true, if the player is playing at the moment.
        ////
        bool IsPlaying();

        ////
        //// Clears all queued files from the player.
        ////
        //// A corresponding notification is triggered for each cleared voice file, see
        //// IGuidanceObserver::AudioPlayStarted(), IGuidanceObserver::AudioPlayDone().
        ////
        void Clear();
    }
}
