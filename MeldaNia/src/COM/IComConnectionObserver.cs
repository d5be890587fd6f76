namespace MeldaNia.COM 
{
    using System.Runtime.InteropServices;

    ////
    //// Observer for connection events.
    ////
    [ComImportAttribute]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("C53562A8-B92D-481e-9F01-EC6D2A95816F")]
    interface IComConnectionObserver
    {
        ////
        //// Called when the connection goes into the given status.
        //// Possible values: FENVOTRO_CONNECTION_...
        ////
        void ConnectionStatusChange(int status);

        ////
        //// Called when a network activity is started.
        ////
        void NetworkActivityStarted();

        ////
        //// Called when a network activity is finished.
        ////
        void NetworkActivityFinished();

        ////
        //// Called when data are being downloaded from the network.
        ////
        void DataDownloaded();
    }
}
