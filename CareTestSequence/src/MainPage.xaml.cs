using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace CareTestSequence
{
    /// <summary>
    /// The sequence's start page: opens each test page in the sequence's context and shows the
    /// results recorded so far.
    /// </summary>
    public partial class MainPage : PhoneApplicationPage
    {
        public MainPage()
        {
            InitializeComponent();
        }

        void Test_Click(object sender, RoutedEventArgs e)
        {
            statusText.Text = string.Empty;
            NavigationService.Navigate(new Uri((string)((Button)sender).Tag + "?context=CareTestSequence", UriKind.Relative));
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // A test page left with the Back key marks the test as not run to its end.
            if (Application.Current.Resources.Contains("TestSequenceBack"))
            {
                Application.Current.Resources.Remove("TestSequenceBack");
                statusText.Text = "Test cancelled";
            }
            resultsText.Text = string.Join("\n", ProdTestData.Results.Select(r => r.Key + ": " + r.Value));
            base.OnNavigatedTo(e);
        }
    }
}
