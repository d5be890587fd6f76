using System;

namespace MaploaderLibrary
{
    /// <summary>
    /// The steps of an installation and of a deletion, as reported by RegionManager.
    /// </summary>
    public enum ProgressState
    {
        Idle,
        InstallationStarted,
        RegionSet,
        DownloadPending,
        Downloading,
        DownloadProgress,
        DownloadResuming,
        Installing,
        InstallationCompleted,
        DownloadStatus,
        deleteInitialized,
        contentDeleted,
        deletionCompleted
    }

    /// <summary>
    /// The error codes of the library's operations.
    /// </summary>
    public static class ErrorCodes
    {
        public const int None = 0;

        /// <summary>
        /// The region's archive is not on the server, or the region is not installed.
        /// </summary>
        public const int NotFound = 2;

        /// <summary>
        /// Not enough storage for the region.
        /// </summary>
        public const int NotEnoughStorage = 14;

        /// <summary>
        /// The user cancelled the operation.
        /// </summary>
        public const int Cancelled = 40;

        /// <summary>
        /// The map data server can't be reached.
        /// </summary>
        public const int Network = 53;
    }

    public class VersionListRetrievedEventArgs : EventArgs
    {
        public int errorCode;
    }

    public class RegionCatalogLoadedEventArgs : EventArgs
    {
        public int errorCode;
    }

    public class InstallationProgressEventArgs : EventArgs
    {
        public ProgressState currentState;
        public int errorCode;
        public ulong MissingFreeSpace;
        public long currentValue;
        public long maximumValue;
    }

    public class DeletionProgressEventArgs : EventArgs
    {
        public ProgressState currentState;
        public int errorCode;
        public long currentValue;
        public long maximumValue;
    }

    public delegate void DeletionProgressEventHandler(object sender, DeletionProgressEventArgs e);
}
