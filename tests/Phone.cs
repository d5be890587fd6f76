using System.Windows;
using PhoneStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The phone under test: a plain app object, a clean screen and message log for each test.
    /// </summary>
    public abstract class PhoneTest
    {
        protected PhoneTest()
        {
            Screen.Run(() =>
            {
                new Application();
                System.Windows.Controls.Primitives.Popup.Open.Clear();
                MessageBox.Shown.Clear();
                MessageBox.Answer = MessageBoxResult.OK;
            });
        }
    }
}
