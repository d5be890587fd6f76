using System.Windows;
using System.Windows.Media;
using APN;
using PhoneStandIn;
using Xunit;

namespace Tests
{
    public class APNTests : PhoneTest
    {
        [Fact]
        public void MissingRequiredFieldIsMarkedAndNothingSet()
        {
            APNPage page = Screen.Run(() => new APNPage());
            Screen.Run(() => Application.Current.RootVisual = page);
            Screen.Type("browserAPNName", "internet");
            Screen.Tap("browserDoneButton");

            Assert.Equal(Colors.Red, ((SolidColorBrush)((System.Windows.Controls.TextBlock)Screen.Find("browserIAPNameLabel")).Foreground).Color);
            Assert.Null(((System.Windows.Controls.TextBlock)Screen.Find("browserAPNNameLabel")).Foreground);
            Assert.Equal("Please fill the mandatory fields (in red)", MessageBox.Shown[MessageBox.Shown.Count - 1]);
        }
    }
}
