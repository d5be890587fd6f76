/*
 * Page whose layout binds to the shared VersionManager instance, which is set as the data context
 * once the XAML components are loaded.
 */
using Microsoft.Phone.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using MaploaderLibrary;

namespace Maploader
{
    public partial class NoUpdatePage : PhoneApplicationPage
    {
        public NoUpdatePage()
        {
            InitializeComponent();
            LayoutRoot.DataContext = VersionManager.Instance;
        }
    }
}
