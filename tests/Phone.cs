using System.Windows;
using PhoneStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The phone under test: one app object, a clean screen and message log for each test.
    /// </summary>
    public abstract class PhoneTest
    {
        protected PhoneTest()
        {
            Screen.Run(() =>
            {
                if (Application.Current == null)
                {
                    new Application();
                }
                System.Windows.Controls.Primitives.Popup.Open.Clear();
                Application.Current.Resources.Clear();
                Application.Current.RootVisual = null;
                MessageBox.Shown.Clear();
                MessageBox.Answer = MessageBoxResult.OK;
            });
        }
    }
}
