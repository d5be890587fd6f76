using Microsoft.Phone.Controls;
using System;
using System.Windows;

namespace Maploader
{
    public class MapLoaderHelper
    {
        /// <summary>
        /// Navigates to the relative path given from the projects root.
        /// </summary>
        /// <param name="relativePath"></param>
        public static void NavigateLocal(string relativePath)
        {
            // Example: "/Views/RegionPage.xaml" becomes
            // "/Maploader;component/Views/RegionPage.xaml", the form used for a resource in the
            // Maploader assembly.
            string fullPath = "/Maploader;component" + relativePath;
            ((PhoneApplicationFrame)Application.Current.RootVisual).Navigate(new Uri(fullPath, UriKind.Relative));
        }

    }
}
