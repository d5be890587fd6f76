/*
 * Wraps the native connection object from COMFactory and turns its callbacks into bindable
 * properties. Outside the designer, the constructor creates the object and registers this instance
 * as its observer. After that, the native side calls ConnectionStatusChange,
 * NetworkActivityStarted, NetworkActivityFinished and DataDownloaded. Each of these goes through a
 * property setter, so PropertyChanged fires for that property. Online is not cached: every read
 * asks the native object again.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using MeldaNia.COM;

namespace MeldaNia
{
    /// <summary>Provides network status functions.</summary>
    public class Connection : IComConnectionObserver, INotifyPropertyChanged
    {
        /// <summary>Event on property change.</summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>Defines connection status.</summary>
        private enum ConnectionStatus : int 
        {
            Connected = 0,                               ///<Connection is established to a defined network.
            Disconnected = 1                             ///<No network connection is established.
        }
        /// <summary>The transferred data counter.</summary>
        private int transferredDataCounter = 0;
        /// <summary>Indicates network activity.</summary>
        private bool downloading = false;
        /// <summary>Reference to COM connection.</summary>
        private IComConnection comConnection;

        /// <summary>Default constructor.</summary>
        public Connection()
        {
            if (!System.ComponentModel.DesignerProperties.IsInDesignTool)
            {
                // The native object is created and the observer registered only outside the design
                // tool, so in the designer comConnection stays null.
                this.comConnection = (IComConnection)COMFactory.CreateInstance(COMFactory.ComClassIds.ComConnection);
                comConnection.RegisterComConnectionObserver(this);
            }
        }

        /// <summary>Checks if network connection is established.</summary>
        public bool Online
        {
            get
            {
                int status = 0;
                // Only the value 0 (Connected) counts as online. Any other status the native side
                // reports reads as offline.
                comConnection.GetConnectionStatus(out status);
                return (status == (int)ConnectionStatus.Connected);
            }
            set
            {
                if (value == true)
                    comConnection.SetOnline(1);
                else
                    comConnection.SetOnline(0);
                // The event is raised on every set, even when the value did not change. Bound
                // readers then get the status fresh from the native object through the getter.
                OnPropertyChanged("Online");
            }
        }

        /// <summary>Gets the transferred data size in kilo bytes.</summary>
        public int TransferredDataCounterKb
        {
            get
            {
                return transferredDataCounter;
            }
            set
            {
                transferredDataCounter = value;
                OnPropertyChanged("TransferredDataCounterKb");
            }
        }

        /// <summary>Transferred download.</summary>
        public bool Downloading
        {
            get
            {
                return downloading;
            }
            set
            {
                downloading = value;
                OnPropertyChanged("Downloading");
            }
        }

        /// <summary>
        /// Observer callback from the native side. When connected, it refreshes the counter from
        /// the native byte total. Otherwise it sets the counter to -1, which marks it as
        /// unavailable rather than zero.
        /// </summary>
        public void ConnectionStatusChange(int status)
        {
            if (status == (int)ConnectionStatus.Connected)
            {
                Debug.Info(Debug.Component.Connection, "Connected");
                int dataTransferVolume = 0;
                comConnection.GetDataTransferVolume(out dataTransferVolume);

                // Integer division turns the native total into whole kilobytes, dropping the
                // remainder; for example, 5000 becomes 4.
                TransferredDataCounterKb = dataTransferVolume / 1024;
            }
            else
            {
                Debug.Info(Debug.Component.Connection, "Disconnected");
                TransferredDataCounterKb = -1;
            }
        }

        public void NetworkActivityStarted()
        {
            Downloading = true;
        }

        public void NetworkActivityFinished()
        {
            Downloading = false;
        }

        /// <summary>
        /// Refreshes the counter after each download notification without checking connection
        /// status, so it can overwrite a -1 left by a disconnect.
        /// </summary>
        public void DataDownloaded()
        {
            int dataTransferVolume = 0;
            comConnection.GetDataTransferVolume(out dataTransferVolume);
            TransferredDataCounterKb = dataTransferVolume / 1024;
        }

        /// <summary>Property changed.</summary>
        /// <param name="name">Name of the property.</param>
        protected void OnPropertyChanged(String name)
        {
            // No subscribers means the notification is simply dropped.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
