// Stand-in for WindowsPhoneRecipes.NonLinearNavigationService, from a published sample that no
// registry serves; written from its callers. A navigation to a page that is already on the back
// stack becomes a recursive back navigation to it, and the pages passed on the way see
// IsRecursiveBackNavigation set.
using System;
using System.Linq;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace WindowsPhoneRecipes
{
    /// <summary>
    /// Turns forward navigation to a page on the back stack into going back to it.
    /// </summary>
    public class NonLinearNavigationService
    {
        static readonly NonLinearNavigationService instance = new NonLinearNavigationService();
        PhoneApplicationFrame frame;
        Uri target;

        public static NonLinearNavigationService Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// True while going back page by page to the target; false again on arriving there.
        /// </summary>
        public bool IsRecursiveBackNavigation { get; private set; }

        public void Initialize(PhoneApplicationFrame rootFrame)
        {
            if (frame != null)
            {
                frame.Navigating -= OnNavigating;
                frame.Navigated -= OnNavigated;
            }
            frame = rootFrame;
            IsRecursiveBackNavigation = false;
            frame.Navigating += OnNavigating;
            frame.Navigated += OnNavigated;
        }

        void OnNavigating(object sender, NavigatingCancelEventArgs e)
        {
            if (e.NavigationMode == NavigationMode.New && frame.BackStack.Any(entry => entry.Source.OriginalString == e.Uri.OriginalString))
            {
                e.Cancel = true;
                target = e.Uri;
                IsRecursiveBackNavigation = true;
                frame.GoBack();
            }
        }

        void OnNavigated(object sender, NavigationEventArgs e)
        {
            if (!IsRecursiveBackNavigation)
            {
                return;
            }
            if (e.Uri.OriginalString == target.OriginalString)
            {
                IsRecursiveBackNavigation = false;
            }
            else
            {
                frame.GoBack();
            }
        }
    }
}
