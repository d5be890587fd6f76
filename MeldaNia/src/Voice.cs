/*
 * Plain data types for the voice catalogue. Voice holds one entry's properties as VoiceList fills
 * them, with enums that the engine's integers are cast to. The two EventArgs classes each carry an
 * engine state or installation event plus an error code that defaults to 0.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using MeldaNia.COM;

namespace MeldaNia
{
    public class Voice
    {
        public int ID { get; set; }
        public string Description { get; set; }
        public TravelMode Mode { get; set; }
        public VoiceState InstallationState { get; set; }
        public string MarcCode { get; set; }
        public string LanguageName { get; set; }
        public GenderType Gender { get; set; }
        public bool TTS { get; set; }
        public float DownloadSizeMB { get; set; }
        public float InstallSizeMB { get; set; }
        /// <summary>
        /// Feature values are powers of two, so they combine as bits: 5 means ImperialUS together
        /// with Metric.
        /// </summary>
        public int Features { get; set; }
        public enum TravelMode
        {
            Undefined = 0,
            WalkAndDrive = 1,       //Also known as promiscuous voice.
            Drive = 2,
            Walk = 3
        }
        public enum VoiceState
        {
            NotInstalled = 0,
            Installed = 1,
            InstalledOutdated = 2
        }
        public enum GenderType
        {
            Female = 0,
            Male = 1,
            Unknown = 2
        }
        public enum Feature
        {
            None = 0,
            ImperialUS = 1,
            ImperialUK = 2,
            Metric = 4
        }
    }
    public class VoiceEngineStateChangedEventArgs : EventArgs
    {
        public VoiceEngineStateChangedEventArgs(VoiceList.EngineState status, int errorCode = 0)
        {
            State = status;
            Error = errorCode;
        }
        public VoiceList.EngineState State { get; set; }
        public int Error { get; set; }
    }
    public class InstallationEventArgs : EventArgs
    {
        public InstallationEventArgs(VoiceList.InstallationEvent instevent, int errorCode = 0)
        {
            Event = instevent;
            Error = errorCode;
        }
        public VoiceList.InstallationEvent Event { get; set; }
        public int Error { get; set; }
    }
}
