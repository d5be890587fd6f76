using System;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace HardwareButtons
{
    /// <summary>
    /// The hardware key test: lists each key pressed by its name while the page is shown.
    /// </summary>
    public partial class HardwareButtonsPage : PhoneApplicationPage
    {
        private IKeyboardInterface keyboardInterface;

        public HardwareButtonsPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (GetRunContext() == "CareTestSequence")
            {
                doneButton.Visibility = Visibility.Visible;
            }
            try
            {
                // The driver is handed over by the test sequence only when it registered.
                if ((uint)Application.Current.Resources["OddtComStatus"] == 0)
                {
                    keyboardInterface = (IKeyboardInterface)Application.Current.Resources["OddtCom"];
                    keyboardInterface.RegisterForCallback(new KeyboardCallback { CallBackEvent = KeyEvent });
                    keyboardInterface.KeyboardTestStart();
                }
            }
            catch (Exception ex)
            {
                // If the failure comes after the cast, keyboardInterface is already set, so
                // leaving the page still stops the test and unregisters.
                keysText.Text = ex.Message;
            }
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            if (keyboardInterface != null)
            {
                keyboardInterface.KeyboardTestStop();
                keyboardInterface.UnRegisterCallback();
                // Clearing the reference keeps a second navigation away from calling stop and
                // unregister again.
                keyboardInterface = null;
            }
            if (e.NavigationMode == NavigationMode.Back)
            {
                // Only a back navigation clears the results. Going on to another page keeps them.
                CareTestSequence.ProdTestData.nTestResults = 0;
            }
            base.OnNavigatingFrom(e);
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
            // Add throws on a key that already exists, so the old marker is removed first.
            Application.Current.Resources.Remove("TestSequenceBack");
            Application.Current.Resources.Add("TestSequenceBack", true);
        }

        /// <summary>
        /// Lists a key when it goes down, by its KeyCodes name or, for an unknown key, its code.
        /// </summary>
        private void KeyEvent(object sender, KeyboardCallbackEventArgs e)
        {
            if (e.KeyDown)
            {
                KeyCodes key = (KeyCodes)e.ScanCode;
                // Only key-down events are listed, one per line. A code with no KeyCodes member
                // shows as four hex digits, so 171 appears as 0x00AB.
                keysText.Text += (Enum.IsDefined(typeof(KeyCodes), key) ? key.ToString() : "0x" + e.ScanCode.ToString("X4")) + "\n";
            }
        }

        private void Done_Click(object sender, RoutedEventArgs e)
        {
            if (GetRunContext() == "CareTestSequence")
            {
                NavigationService.Navigate(new Uri("/CareTestSequence;component/PassFailPage.xaml?id=Hardware Buttons", UriKind.Relative));
            }
            else if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }

        private string GetRunContext()
        {
            string context = string.Empty;
            if (NavigationContext.QueryString.ContainsKey("context"))
            {
                context = NavigationContext.QueryString["context"];
            }
            return context;
        }
    }
}
