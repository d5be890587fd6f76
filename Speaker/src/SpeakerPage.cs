using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace Speaker
{
    public partial class SpeakerPage : PhoneApplicationPage
    {
        // Tracks whether the tune is currently playing
        private bool playing;

        // Track whether it is first start for reset purpose
        private bool firstStart = true;

        // Constructor
        public SpeakerPage()
        {
            InitializeComponent();
			// Disable Done button
			doneButton.IsEnabled = false;
        }

        // Start/Stop events for player control
        private void StartStopButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
				// Enable Done button when start speaker playing
				doneButton.IsEnabled = true;
				// The first press after arriving always plays, whatever playing holds;
				// OnNavigatingFrom sets firstStart back to true each time the page is left.
				if (true == firstStart)
                {
 					firstStart = false;
                    playing = true;
                    this.startStopButton.Content = "Stop";
                    Player.Play();
                }
                else if (true == playing)
                {
                    playing = false;
                    this.startStopButton.Content = "Play";
                    Player.Stop();
                }
                else
                {
                    playing = true;
                    this.startStopButton.Content = "Stop";
                    Player.Play();
                }
            }
            catch (Exception)
            {

            }
        }

		/// <summary>
		/// user clicked 'Done'
		/// </summary>
        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
			this.Player.Stop();

			// Test sequence need to navigate to pass fail page
			string ExitNavString = this.GetExitNavString();
			if (ExitNavString != string.Empty)
			{
				this.NavigationService.Navigate(new Uri(ExitNavString, UriKind.Relative));
			}
			else if(this.NavigationService.CanGoBack)
			{
				this.NavigationService.GoBack();
			}
		}

		protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
		{
			if (true == playing)
			{
				this.Player.Stop();
				playing = false;
				this.startStopButton.Content = "Play";
			}

			// Need to reset firstStart for Test sequence not clicked Done button
			firstStart = true;
			// empty test data for clean start
			if (e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
			{
				// Only a forward navigation to a new page clears the stored result count; going
				// back keeps it.
				CareTestSequence.ProdTestData.nTestResults = 0;
			}
			base.OnNavigatingFrom(e);
		}

		protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
		{
			// AutoPlay is off in the XAML, so setting Source here plays nothing until Play is
			// pressed.
			this.Player.Source = new Uri("./Nokia_tune.mp3", UriKind.Relative);
			base.OnNavigatedTo(e);
		}

		protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
		{
			base.OnBackKeyPress(e);
			// This needs to be last line of OnBackKeyPress!!!
			Application.Current.Resources.Remove("TestSequenceBack");
			// Remove comes first because ResourceDictionary.Add throws when the key already
			// exists.
			Application.Current.Resources.Add("TestSequenceBack", true);
		}
        #region Additional code for Test sequence

        private string GetExitNavString()
        {
            string sResult = string.Empty;

            // Any other context, including none, gives an empty string, and Done then only goes
            // back if it can.
            if (GetRunContext() == "CareTestSequence")
            {
				sResult = "/CareTestSequence;component/PassFailPage.xaml?id=Speaker Test";
            }

            return sResult;
        }

        
        private string GetRunContext()
        {
            string sResult = string.Empty;

            // A missing context parameter yields an empty string rather than a lookup exception.
            if (this.NavigationContext.QueryString.ContainsKey("context"))
            {
                sResult = this.NavigationContext.QueryString["context"];
            }

            return sResult;
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Show / Hide done button
            if (GetRunContext() == "CareTestSequence")
            {
                // Done is collapsed in the XAML and is shown only inside the test sequence.
                doneButton.Visibility = Visibility.Visible;
            }
        }
		#endregion
		#region MediaElement events
		/// <summary>
		/// go to Stop state after end playing
		/// </summary>
		private void Player_MediaEnded(object sender, RoutedEventArgs e)
		{
			// Without this reset the next press would call Stop on a finished tune instead of
			// playing it again.
			this.playing = false;
			this.startStopButton.Content = "Play";
		}

		private void Player_MediaFailed(object sender, ExceptionRoutedEventArgs e)
		{
		}
		#endregion
    }

}
