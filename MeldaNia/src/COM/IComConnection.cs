namespace MeldaNia.COM
{
    using System.Runtime.InteropServices;

    ////
    //// Provides connection handling.
    //// Connections are handled asynchronously.
    ////
    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("429F6A17-0288-4765-B22E-1865A8DEE1F4")]
    interface IComConnection
    {
        ////
        //// Register an observer to receive asynchronous notifications.
        ////
        //// Parameters:
        ////   observer       - The observer to be registered.
        ////
        //// Returns:
        ////   COM_SUCCESS    - The registration was accepted.
        ////
        int RegisterComConnectionObserver(IComConnectionObserver observer);

        ////
        //// Open or close connection globally.
        //// This method corresponds to the IComConfiguration::ONLINE setting.
        ////
        //// Parameters:
        ////   enabled        - Positive value for opening, 0 (or negative value) for closing.
        ////
        //// Return:
        ////   COM_SUCCESS     - method succeeded.
        ////
        int SetOnline(int enabled);

        ////
        //// Query connection status.
        ////
        //// Parameters:
        ////   status         - If successful, the current status. (see FENVOTRO_CONNECTION_...enums).
        ////
        //// Return:
        ////   COM_SUCCESS     - method succeeded.
        ////
        int GetConnectionStatus(out int status);

        ////
        //// Query transfered data volume since the connection was opened using Connection::setOnline.
        ////
        //// Parameters:
        ////   bytes          - If successful, contains the number of transfered bytes.
        ////
        //// Returns:
        ////   COM_SUCCESS    - method succeeded.
        ////
        int GetDataTransferVolume(out int bytes);
    }
}
