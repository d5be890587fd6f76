namespace MeldaNia.COM
{
    using System.Runtime.InteropServices;

    /*
     * @brief Maintains list of available voices
     *
     * During start up the component tries to open and read cached voice-catalog from the ROI.
     * If successful then voice-catalog is displayed else an online update of voice-catalog is performed.
     * When voice-catalog is updated from network the updated
     * voice-catalog is cached to ROI.
     *
     * Voice file download is triggered from this component.
     * Voice file is downloaded into the internal storage.
     */
    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("BD7D1BEC-CFC5-4e13-9C1E-68BBB835C89A")]
    interface IComVoiceList
    {
        /*
         * @brief Registers event observer
         */
        void RegisterObserver(IComVoiceListObserver observer);

        /*
         * @brief Returns count of available voices
         */
        void GetVoicesCount(out int count);

        /*
         * @brief Allows to get real voice identifier
         *
         * Each voice record has identifier which should be unique in
         * the range of all available voice records.
         *
         * This API allows to get identifier of any record.
         */
        void GetVoiceId(int index, out int id);

        /*
         * @brief Allows to get index of voice record by its identifier
         *
         * Returns index of the voice which has passed identifier, or -1 if
         * no such voice found.
         */
        void GetVoiceIndex(int id, out int index);

        /*
         * @brief Allows to get voice description
         */
        void GetVoiceDescription(int index, out string description);

        /*
         * @brief Allows to get voice travel mode
         *
         * Returns voice travel-mode bit-mask.
         */
        void GetTravelMode(int index, out int mode);

        /*
         * @brief Allows to get voice state
         *
         * Returns voice state value which is one of VoiceState values or 0 on error.
         */
        void GetVoiceState(int index, out int state);

        /*
         * @brief Allows to get voice MARC code
         *
         * MARC code is identifier of voice language.
         * Returned value is ISO 3166-1 code that is optionally extended with text
         * for region like variant.
         */
        void GetVoiceMarcCode(int index, out string marcCode);

        /*
         * @brief Allows to get voice natural language name
         */
        void GetLanguageName(int index, out string language);

        /*
         * @brief Allows to get the gender of a voice's speaker
         *
         * Returns one of VoiceGender value or 0 on error.
         */
        void GetGender(int index, out int gender);

        /*
         * @brief Allows to get voice TTS flag
         *
         * If the method succeeds the type argument has the following semantics:
         * 0 - the voice is the "real" one (e.g., has been recorded by a human being)
         * 1 - the voice has been synthesized (or TTS)
         */
        void IsTTS(int index, out int tts);

        /*
         * @brief Allows to get voice download size
         */
        void GetDownloadSizeMB(int index, out float size);

        /*
         * @brief Allows to get voice install size
         */
        void GetInstallSizeMB(int index, out float size);

        /*
         * @brief Allows to find installed voice by its properties
         */
        void FindInstalledVoice(string marcCode, int travelMode, out int id, out int found);

        /*
         * @brief Start downloading the voice catalog file from the network
         *
         * Status value can be 0 for successful operation call or some FENVOTRO error code.
         */
        void UpdateVoiceList(out int status);

        /*
         * @brief Start downloading the specified voice-file from the network
         *
         * Argument index supposed to contain id of voice that MUST be obtained calling
         * GetVoiceId() method. Successful method call returns zero as a error code either start
         * downloading or any error occured.
         *
         * @return error code
         */
        void InstallVoice(int id, out int status);

        /*
         * @brief Query what sets of audio files are supplied by the given voice.
         *
         * Parameters:
         *    id         - ID of a voice file retrieved in a VoiceList.
         *    features   - Returns voice package features as bit pattern described in VoiceFeatures.
         *
         * Return: 0 for plain old success (the package was available), or FENVOTRO error code otherwise.
         */
        void GetFeatures(int id, out int features);

        /*
         * @brief Delete voice package
         *
         * Argument id supposed to contain id of voice that MUST be obtained calling
         * GetVoiceId() method. Successful method call returns zero as a error code either start
         * downloading or any error occured.
         *
         * @return error code
         */
        void DeleteVoice(int id, out int status);

        /*
         * @brief Cancels all asynchronous voice activity
         */
        void CancelAllAsyncVoiceRequests();

        /*
         * @brief Returns Voice Management Engine state
         */
        void GetEngineState(out int state);
    }
}
