using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using MicrosoftPhoneControls = Microsoft.Phone.Controls;
using System.Windows.Media.Imaging;
using CareTestSequence;
using WindowsPhoneRecipes;

namespace Headset
{
    /// <summary>
    /// A phone page demonstrating communication with the headset hardware.
    /// Several different mechanisms are illustrated.
    /// </summary>
    public partial class MainPage : MicrosoftPhoneControls.PhoneApplicationPage
    {
        #region Construction and Initialization

        /// <summary>
        /// Constructor that initializes the component.
        /// </summary>
        public MainPage()
        {            
            InitializeComponent();

            // On a Dev Unit we need to instantiate a COM object to handle headset on and off events.
            if (Microsoft.Devices.Environment.DeviceType == Microsoft.Devices.DeviceType.Device)
            {
                // Only a real device gets the COM object. On the emulator headsetInterface stays
                // null, so listening does nothing and the page keeps its XAML default of
                // "Disconnected".
                InitializeCOMObject();
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Called when the headset is plugged or unplugged and updates the visual UI.
        /// </summary>
        /// <param name="headsetStatus">Integer value indicating if the headset is plugged in (1) 
        /// or unplugged (0).</param>
        public void HandleHeadsetStatusChanged(int headsetStatus)
        {
            // Headset is attached if the status value passed in is 1
            this.isHeadsetAttached = (headsetStatus == 1);

            // We need to dispatch the message to the UI
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // The callback has already dispatched to the UI thread, so this BeginInvoke only
                // queues UpdateUI for a later dispatcher pass. Any status other than 1 counts as
                // unplugged.
                this.UpdateUI();
            });
        }

        /// <summary>
        /// Called when navigating away from the page.  This method removes callback handlers, and 
        /// unregisters for headset notifications.
        /// </summary>
        /// <param name="e">A NavigatingCancelEventArgs instance.</param>
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // Unregister before leaving so the COM object stops calling into this page. Clearing
            // the flag lets OnNavigatedTo register again when the page is shown next.
            if (this.listening)
            {
                this.StopListening();
                this.listening = false;
            }

            if (e.NavigationMode == NavigationMode.Back)
            {
                // Only leaving by back clears the test results. Going forward to the pass/fail
                // page keeps them.
                ProdTestData.nTestResults = 0;
            }

            // Call the base class.
            base.OnNavigatingFrom(e);
        }

        /// <summary>
        /// User clicked the back button.
        /// </summary>
        /// <param name="e">A CancelEventArgs instance.</param>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Adding a key that already exists throws, so any earlier marker is removed before the
            // fresh one is added.
            base.OnBackKeyPress(e);

            // Remove the previous value
            Application.Current.Resources.Remove("TestSequenceBack");

            // Add the back marker
            Application.Current.Resources.Add("TestSequenceBack", true);
        }


        /// <summary>
        /// Registers for headset detection and starts the process to detect the state of the headset.
        /// </summary>
        /// <param name="e">A NavigationEventArgs instance.</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // A recursive back navigation passes through without starting to listen. It also skips
            // the base call below.
            if (NonLinearNavigationService.Instance.IsRecursiveBackNavigation)
            {
                return;
            }

            // The Done button only appears when the run context is exactly "CareTestSequence". Any
            // other or missing context leaves it collapsed.
            if (this.GetRunContext() == "CareTestSequence")
            {
                this.doneButton.Visibility = System.Windows.Visibility.Visible;
            }

            // Only start listening if not already listening.
            if (!this.listening)
            {
                this.StartListening();
                this.listening = true;
            }

            // Call the base class.
            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// Initializes the COM object.  This is done at the very beginning.  The COM object that's
        /// instantiated is an application level singleton, stored in the application resources
        /// together with its status.
        /// </summary>
        private void InitializeCOMObject()
        {
            // A missing or non-UInt32 status throws on the unboxing cast. The catch then leaves
            // headsetInterface null, so no notifications are registered.
            try
            {
                // Check to make sure that the com object is running
                UInt32 status = (UInt32)Application.Current.Resources["TaldavelComStatus"];
                // Only a status of zero hands out the shared COM object. Any other value leaves
                // the page without one.
                if (status == 0)
                {
                    this.headsetInterface = (IHeadsetInterface)Application.Current.Resources["TaldavelCom"];
                }
            }
            catch (Exception ex)
            {
                // Status must not exist.
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Adds the headset notification event handler callback object to the headset interface.
        /// </summary>
        private void StartListening()
        {
            if (Microsoft.Devices.Environment.DeviceType == Microsoft.Devices.DeviceType.Device && this.headsetInterface != null)
            {
                // A fresh callback object is made on every start. Its delegate holds this page.
                HeadsetDetectionCallback headsetCallback = new HeadsetDetectionCallback();
                headsetCallback.Callback = new HeadsetCallback(this.HandleHeadsetStatusChanged);
                // The returned value is ignored; a failed registration simply yields no updates.
                this.headsetInterface.RegisterForHeadsetNotifications(headsetCallback);
            }
        }

        /// <summary>
        /// Removes the headset notification event handler callback object from the headset interface.
        /// </summary>
        private void StopListening()
        {
            // Unregister from the headset detection interface.
            if (this.headsetInterface != null)
            {
                // No callback is passed, so this drops the registration made in StartListening.
                this.headsetInterface.UnregisterForHeadsetNotifications();
            }
        }

        /// <summary>
        /// Updates the UI for the status of the headset.
        /// </summary>
        private void UpdateUI()
        {
            // These paths match the image and text set in the XAML, so the UI looks the same
            // before the first event.
            Uri imageSource = null;
            if (this.isHeadsetAttached)
            {
                // Headset is attached
                imageSource = new Uri("/Headset;component/headsetConnected.png", UriKind.Relative);
                this.textBlock1.Text = "Connected";
            }
            else
            {
                // Headset is not attached
                imageSource = new Uri("/Headset;component/headsetDisconnected.png", UriKind.Relative);
                this.textBlock1.Text = "Disconnected";
            }

            // Load the proper image for the headset connection state.
            BitmapImage bitmap = new BitmapImage(imageSource);
            this.image1.Source = bitmap;
        }

        private void Done_Click(object sender, RoutedEventArgs e)
        {
            String navString = this.GetExitNavString();
            // Outside the test sequence the string is empty, so only the back navigation below
            // runs; a back navigation would replace the one to the pass/fail page.
            if (navString.Length != 0)
            {
                this.NavigationService.Navigate(new Uri(navString, UriKind.Relative));
            }
            else if (this.NavigationService.CanGoBack)
            {
                this.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Returns the next navigation URI string based on the run context.
        /// </summary>
        /// <returns>Navigation URI string.</returns>
        private String GetExitNavString()
        {
            String uriString = String.Empty;
            if (GetRunContext() == "CareTestSequence")
            {
                uriString = "/CareTestSequence;component/PassFailPage.xaml?id=Headset Detection";
            }
            return uriString;
        }

        /// <summary>
        /// Returns the run context from the navigation query string.
        /// </summary>
        /// <returns>Run context text.   Specifically CareTestSequence or Manual.</returns>
        private String GetRunContext()
        {
            // With no "context" key this stays empty, which matches no run context.
            String context = String.Empty;
            if (this.NavigationContext.QueryString.ContainsKey("context"))
            {
                context = this.NavigationContext.QueryString["context"];
            }
            return context;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Gets a value indicating if the headset is attached
        /// </summary>
        private bool isHeadsetAttached;

        /// <summary>
        /// Headset interface member variable.
        /// </summary>
        private IHeadsetInterface headsetInterface;

        /// <summary>
        /// Member variable indicates if listening for headset events.
        /// </summary>
        private bool listening;

        #endregion
    }
}
