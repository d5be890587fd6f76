/*
 * Exposes the voice engine's catalogue and install operations to the UI. The constructor registers
 * this object as the COM voice list's observer and loads the list; the engine then calls the
 * progress, update and finished methods. On the first progress report of a phase, those callbacks
 * raise one EngineStateChanged and one InstallationEventChanged event, tracked by downloadStarted
 * and unpackingStarted. They also update the progress properties, which raise PropertyChanged, and
 * reload Voices after catalogue or state changes. The flags clear when a phase finishes, or when a
 * request starts while the engine is Idle.
 */
namespace MeldaNia
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    using MeldaNia.COM;

    public class VoiceList : IComVoiceListObserver, INotifyPropertyChanged
    {
        /// <summary>
        /// One collection serves the object's whole lifetime. LoadVoiceList clears and refills it
        /// in place, so bindings to Voices stay attached.
        /// </summary>
        private ObservableCollection<Voice> voices = new ObservableCollection<Voice>();

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<VoiceEngineStateChangedEventArgs> EngineStateChanged;

        public event EventHandler<InstallationEventArgs> InstallationEventChanged;

        private IComVoiceList comVoiceList;

        private int downloadProgress;

        private int unpackingProgress;

        /// <summary>
        /// downloadStarted covers both catalogue and voice package downloads; unpackingStarted
        /// covers only unpacking.
        /// </summary>
        private bool downloadStarted;
        private bool unpackingStarted;

        /// <summary>
        /// Asks the engine on every read; nothing is cached.
        /// </summary>
        public EngineState State
        {
            get
            {
                int state;
                this.comVoiceList.GetEngineState(out state);
                return (EngineState)state;
            }
        }

        public ObservableCollection<Voice> Voices
        {
            get { return this.voices; }
        }

        public int DownloadProgress
        {
            get
            {
                return this.downloadProgress;
            }

            private set
            {
                this.downloadProgress = value;
                this.OnPropertyChanged("DownloadProgress");
            }
        }

        public int UnpackingProgress
        {
            get
            {
                return this.unpackingProgress;
            }

            private set
            {
                this.unpackingProgress = value;
                this.OnPropertyChanged("UnpackingProgress");
            }
        }

        public VoiceList()
        {
            // In the design tool no COM list is made, and Voices stays empty.
            if (!System.ComponentModel.DesignerProperties.IsInDesignTool)
            {
                this.comVoiceList = (IComVoiceList)COMFactory.CreateInstance(COMFactory.ComClassIds.ComVoiceList);
                this.comVoiceList.RegisterObserver(this);

                LoadVoiceList();
            }
        }

        public void UpdateVoiceList()
        {
            // Reset only while the engine is idle, so a request made during a running download
            // does not raise a second started event.
            if (this.State == EngineState.Idle)
            {
                this.downloadStarted = false;
            }

            int status;
            this.comVoiceList.UpdateVoiceList(out status);
            // A nonzero status is only logged; the caller is not told.
            if (status != 0)
            {
                Debug.Error(Debug.Component.VoiceList, "error starting voice list update:" + status);
            }
        }

        public void InstallVoice(int voiceId)
        {
            // Flags and progress values are reset only when idle, which also raises
            // PropertyChanged with 0 for both progress properties.
            if (this.State == EngineState.Idle)
            {
                this.downloadStarted = false;
                this.unpackingStarted = false;
                this.DownloadProgress = 0;
                this.UnpackingProgress = 0;
            }

            int status;
            this.comVoiceList.InstallVoice(voiceId, out status);
            if (status != 0)
            {
                Debug.Error(Debug.Component.VoiceList, "error starting voice file download:" + status);
            }
        }

        public bool DeleteVoice(int voiceId)
        {
            int status;
            this.comVoiceList.DeleteVoice(voiceId, out status);
            // The list is reloaded whatever the status; true is returned only for status 0.
            LoadVoiceList();
            return status == 0;
        }

        public void CancelAllAsyncVoiceRequests()
        {
            this.comVoiceList.CancelAllAsyncVoiceRequests();
        }

        /// <summary>
        /// Rebuilds Voices from scratch, so every call replaces all Voice objects. A count of 0
        /// leaves the collection empty. One rebuild runs at a time, whichever thread calls it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void LoadVoiceList()
        {
            this.Voices.Clear();

            int count;
            this.comVoiceList.GetVoicesCount(out count);
            for (int i = 0; i < count; ++i)
            {
                Voice voice = new Voice();
                int id;
                this.comVoiceList.GetVoiceId(i, out id);
                voice.ID = id;

                string description;
                this.comVoiceList.GetVoiceDescription(i, out description);
                voice.Description = description;

                int mode;
                this.comVoiceList.GetTravelMode(i, out mode);
                voice.Mode = (Voice.TravelMode)mode;

                int state;
                this.comVoiceList.GetVoiceState(i, out state);
                voice.InstallationState = (Voice.VoiceState)state;

                string marcCode;
                this.comVoiceList.GetVoiceMarcCode(i, out marcCode);
                voice.MarcCode = marcCode;

                int gender;
                string languageName;
                this.comVoiceList.GetGender(i, out gender);
                voice.Gender = (Voice.GenderType)gender;

                this.comVoiceList.GetLanguageName(i, out languageName);
                voice.LanguageName = languageName;

                int tts;
                this.comVoiceList.IsTTS(i, out tts);
                // Any nonzero value from IsTTS counts as true.
                voice.TTS = tts != 0;

                float downloadSizeMB;
                this.comVoiceList.GetDownloadSizeMB(i, out downloadSizeMB);
                voice.DownloadSizeMB = downloadSizeMB;

                float installSizeMB;
                this.comVoiceList.GetInstallSizeMB(i, out installSizeMB);
                voice.InstallSizeMB = installSizeMB;

                int features;
                this.comVoiceList.GetFeatures(id, out features);
                voice.Features = features;

                this.Voices.Add(voice);
            }
        }

        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        private void OnEngineStateChanged(int errorCode = 0)
        {
            if (this.EngineStateChanged != null)
            {
                // The state in the event is read from the engine when it is raised, not handed in
                // by the callback.
                this.EngineStateChanged(this, new VoiceEngineStateChangedEventArgs(this.State, errorCode));
            }
        }

        private void OnInstallationEventChanged(InstallationEvent installationEvent, int errorCode = 0)
        {
            if (this.InstallationEventChanged != null)
            {
                this.InstallationEventChanged(this, new InstallationEventArgs(installationEvent, errorCode));
            }
        }

        /// <summary>
        /// The percentage is not stored. The call only raises the started events once per catalogue
        /// download, until VoiceListUpdated clears downloadStarted.
        /// </summary>
        public void CatalogDownloadProgress(int percentage)
        {
            if (!this.downloadStarted)
            {
                OnEngineStateChanged();
                OnInstallationEventChanged(InstallationEvent.CatalogDownloadStarted);
                // Assuming that the events are triggered in ascending order in respect to percentage.
                // Each event start with a percentage of 0
                this.downloadStarted = true;
            }
        }

        public void VoiceListUpdated(int errorCode)
        {
            // Cleared first so the next catalogue download raises its started events again. Voices
            // is reloaded before the events fire, so handlers see the new list.
            this.downloadStarted = false;
            LoadVoiceList();
            OnEngineStateChanged(errorCode);
            OnInstallationEventChanged(InstallationEvent.CatalogDownloadFinished, errorCode);
        }

        public void VoiceStatesUpdated()
        {
            // Rebuilds Voices so the installation states shown match the engine.
            LoadVoiceList();
        }

        /// <summary>
        /// Shares downloadStarted with the catalogue download. Trace: reports of 0, 40 and 100
        /// raise the two started events once, at 0, and set DownloadProgress three times, each
        /// raising PropertyChanged.
        /// </summary>
        public void VoiceDownloadProgress(int percentage)
        {
            if (!this.downloadStarted)
            {
                OnEngineStateChanged();
                OnInstallationEventChanged(InstallationEvent.VoicePackageDownloadStarted);
                downloadStarted = true;
            }

            this.DownloadProgress = percentage;
        }

        public void VoiceUnpackingProgress(int percentage)
        {
            // Uses its own flag, so the unpacking phase gets its started events even while
            // downloadStarted is still set.
            if (!this.unpackingStarted)
            {
                OnEngineStateChanged();
                OnInstallationEventChanged(InstallationEvent.VoicePackageUnpackingStarted);
                this.unpackingStarted = true;
            }

            this.UnpackingProgress = percentage;
        }

        /// <summary>
        /// Resets both flags and progress values, reloads Voices, and only then raises events. Here
        /// the installation event comes before the state change, the reverse of the order in
        /// VoiceListUpdated.
        /// </summary>
        public void VoiceInstallationFinished(int errorCode)
        {
            this.downloadStarted = false;
            this.unpackingStarted = false;
            this.DownloadProgress = 0;
            this.UnpackingProgress = 0;
            LoadVoiceList();
            OnInstallationEventChanged(InstallationEvent.VoicePackageInstallationFinished, errorCode);
            OnEngineStateChanged(errorCode);
        }

        /// <summary>
        /// Members count up from 0, and State casts the engine's integer to this enum.
        /// </summary>
        public enum EngineState
        {
            Idle = 0,
            VoiceCatalogDownload,
            VoicePackageDownload,
            VoicePackageUnpacking
        }

        public enum InstallationEvent
        {
            CatalogDownloadStarted = 0,
            CatalogDownloadFinished,
            VoicePackageDownloadStarted,
            VoicePackageUnpackingStarted,
            VoicePackageInstallationFinished
        }
    }
}
