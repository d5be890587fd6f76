namespace MeldaNia.COM
{
    using System;
    using System.Runtime.InteropServices;

    /*
     * @brief Comprises callbacks to maintain voice-catalog synchronization
     * 
     * All callback methods are invoked from different threads (non main).
     */
    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("CE4CEF05-CE01-4c60-9BDB-67C9E2B24EEE")]
    interface IComVoiceListObserver
    {
        /*
         * @brief Represents feedback of progress for voice catalog download
         *
         * Percentage parameter must produce values from 0 to 100.
         * Once this method reaches 100 the ComVoiceListHandlerObserver::CatalogHasBeenDownloaded callback
         * needs to be invoked.
         */
        void CatalogDownloadProgress(int percentage);
        
        /*
         * @brief Indicates voice list update status
         *
         * Callback invoked once voice catalog is downloaded or error occured
         * during download (in this case error code returned in errorCode argument).
         */
        void VoiceListUpdated(int errorCode);

        /*
         * @brief Triggered once downloaded voice list changed voice installation state for
         * one or more voice records
         *
         * This callback possibly triggered when cashed voice list read from ROI or
         * when voice list synchronized with updated list from network. In any
         * case observer might query GetVoiceState method to check voice states.
         */
        void VoiceStatesUpdated();
        
        /*
         * @brief Indicates progress of voice file download
         *
         * Notifies on downloading process. Progress values must be between
         * 0 and 100 inclusive.
         * Once callback reaches 100 voice package went to internal storage
         * and voice management engine should start voice package unpacking.
         */
        void VoiceDownloadProgress(int percentage);
        
        /*
         * @brief Indicates progress of voice file unpacking
         *
         * Notifies on unpacking process. Progress values must be between
         * 0 and 100 inclusive.
         * Once callback reaches 100 voice files are completely unpacked
         * into the storage and voice become available.
         */
        void VoiceUnpackingProgress(int percentage);

        /*
         * @ Triggers after voice installation
         *
         * Called on voice package installation finished or any error has occured during
         * installation.
         * Error code may have one of the following values:
         *   0                                             - installation successfull
         *   FENVOTRO_VOICE_CATALOG_ERROR_UNPACKING_FAILED      - the operation was cancelled by the user
         *   FENVOTRO_VOICE_CATALOG_ERROR_NOT_ENOUGH_SPACE      - voice is too large and cant be unpacked
         *   FENVOTRO_VOICE_CATALOG_ERROR_UNPACKING_FAILED      - some other error occured
         */
        void VoiceInstallationFinished(int errorCode);
    }
}
