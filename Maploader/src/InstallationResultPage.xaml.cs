using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Windows.Controls;
using System.Windows.Data;

namespace Maploader
{
    public partial class InstallationResultPage : PhoneApplicationPage
    {
        public InstallationResultPage()
        {
            InitializeComponent();
            LayoutRoot.DataContext = AddRegionViewModel.Instance;
        }

        /// <summary>
        /// Dropping the previous page from the back stack on the first arrival makes OK or Back
        /// return past it. The "Result" indexer throws if the query lacks that key.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Remove the previous page from the back stack, once: a later arrival (the app
            // reactivated) finds it removed already
            if (e.NavigationMode == NavigationMode.New)
            {
                this.NavigationService.RemoveBackEntry();
            }

            string result = this.NavigationContext.QueryString["Result"];

            // OneTime binding: the text is read once and not refreshed.
            Binding binding = new Binding()
                                  {
                                      Source = LayoutRoot.DataContext,
                                      Mode = BindingMode.OneTime
                                  };
            // Only the exact string "0" counts as success; any other value, including empty, shows
            // the failure text.
            if (result == "0")
            {
                binding.Path = new PropertyPath("InstallationSuccessfullyCompleted");
            }
            else
            {
                binding.Path = new PropertyPath("InstallationFailed");
            }
            txtResult.SetBinding(TextBlock.TextProperty, binding);
        }

        /// <summary>
        /// GoBack runs only when the back stack is non-empty; otherwise the button does nothing.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // If we can go back then go back
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }
    }
}
