using System;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace CareTestSequence
{
    /// <summary>
    /// Asks whether the test named by the "id" query passed, records the answer and goes back
    /// to the start page.
    /// </summary>
    public partial class PassFailPage : PhoneApplicationPage
    {
        public PassFailPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            testName.Text = NavigationContext.QueryString["id"];
            base.OnNavigatedTo(e);
        }

        void Pass_Click(object sender, RoutedEventArgs e)
        {
            Record("Pass");
        }

        void Fail_Click(object sender, RoutedEventArgs e)
        {
            Record("Fail");
        }

        /// <summary>
        /// The start page is on the back stack, so going to it goes back past the test page.
        /// </summary>
        void Record(string result)
        {
            ProdTestData.Results[testName.Text] = result;
            NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
        }
    }
}
