/*
 * Runs the care test sequence as a user would. From the main page that SequenceTest opens, each
 * test taps through a speaker or headset test page and the pass/fail page, then checks page
 * addresses, shown texts and recorded results. Dispose unplugs the headset after each test so a
 * plugged state never carries into the next one. Screen.Idle lets the screen thread handle
 * hardware changes and direct navigation before anything is read.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using CareTestSequence;
using PhoneStandIn;
using WindowsPhoneRecipes;
using Xunit;

namespace Tests
{
    public class TestSequenceTests : SequenceTest, IDisposable
    {
        public void Dispose()
        {
            Hardware.PlugHeadset(false);
        }

        [Fact]
        public void SpeakerPlaysStopsAndEnds()
        {
            Screen.Tap("speakerButton");
            Assert.Equal("/Speaker;component/SpeakerPage.xaml?context=CareTestSequence", Page);
            // Done is disabled on arrival; SpeakerDoneGoesToPassFail starts playback before
            // tapping it.
            Assert.False(Screen.Run(() => ((Button)Screen.Find("doneButton")).IsEnabled));
            Screen.Tap("startStopButton");
            Assert.Equal("Stop", Text("startStopButton"));
            Assert.Equal(System.Windows.Media.MediaElementState.Playing, Screen.Run(() => ((MediaElement)Screen.Find("Player")).CurrentState));
            Screen.Tap("startStopButton");
            Assert.Equal("Play", Text("startStopButton"));
            // The third tap plays again; the label must return to Play within WaitFor's 100 polls
            // of 50 ms, about five seconds.
            Screen.Tap("startStopButton");
            WaitFor(() => Text("startStopButton") == "Play");
        }

        [Fact]
        public void SpeakerDoneGoesToPassFail()
        {
            Screen.Tap("speakerButton");
            Screen.Tap("startStopButton");
            Screen.Tap("doneButton");
            // The pass/fail page gets the test name in its id and shows it in testName.
            Assert.Equal("/CareTestSequence;component/PassFailPage.xaml?id=Speaker Test", Page);
            Assert.Equal("Speaker Test", Text("testName"));
        }

        [Fact]
        public void BackFromATestCancelsIt()
        {
            Screen.Tap("speakerButton");
            Phone.Back();
            Assert.Equal("/MainPage.xaml", Page);
            Assert.Equal("Test cancelled", Text("statusText"));
            Assert.False(Screen.Run(() => Application.Current.Resources.Contains("TestSequenceBack")));
        }

        [Fact]
        public void HeadsetPlugShownAsTextAndImage()
        {
            Screen.Tap("headsetButton");
            Assert.Equal("Disconnected", Text("textBlock1"));
            Hardware.PlugHeadset(true);
            Screen.Idle();
            Assert.Equal("Connected", Text("textBlock1"));
            Assert.Equal("/Headset;component/headsetConnected.png", Text("image1"));
            Hardware.PlugHeadset(false);
            Screen.Idle();
            Assert.Equal("Disconnected", Text("textBlock1"));
            Assert.Equal("/Headset;component/headsetDisconnected.png", Text("image1"));
            // The image address must resolve to a packaged resource, not just be set as text.
            Assert.NotNull(Application.GetResourceStream(new Uri("/Headset;component/headsetConnected.png", UriKind.Relative)));
        }

        [Fact]
        public void HeadsetDoneGoesToPassFailAndBackEndsIt()
        {
            Screen.Tap("headsetButton");
            Screen.Tap("doneButton");
            Assert.Equal("Headset Detection", Text("testName"));
            // The first Back returns from pass/fail to the headset page with its sequence context;
            // only the second cancels the test.
            Phone.Back();
            Assert.Equal("/Headset;component/Headset.xaml?context=CareTestSequence", Page);
            Phone.Back();
            Assert.Equal("Test cancelled", Text("statusText"));
        }

        [Fact]
        public void SequenceRecordsPassAndFail()
        {
            Screen.Tap("speakerButton");
            Screen.Tap("startStopButton");
            Screen.Tap("doneButton");
            Screen.Tap("passButton");
            Screen.Tap("headsetButton");
            Screen.Tap("doneButton");
            Screen.Tap("failButton");
            Assert.Equal("/MainPage.xaml", Page);
            // Results are listed in the order run, one per line, and the back stack is emptied so
            // Back cannot return into the sequence.
            Assert.Equal("Speaker Test: Pass\nHeadset Detection: Fail", Text("resultsText"));
            Assert.False(Screen.Run(() => Phone.Frame.CanGoBack));
        }

        [Fact]
        public void WithoutSequenceContextDoneOnlyGoesBack()
        {
            Screen.Run(() => Phone.Frame.Navigate(new Uri("/Headset;component/Headset.xaml", UriKind.Relative)));
            Screen.Idle();
            Assert.True(Screen.Run(() => Screen.Find("doneButton").Visibility == Visibility.Collapsed));
            // The button is collapsed, so its click is invoked directly; with no context it only
            // goes back and records nothing.
            Screen.Run(() => ((Button)Screen.Find("doneButton")).OnClick());
            Screen.Idle();
            Assert.Equal("/MainPage.xaml", Page);
            Assert.Empty(ProdTestData.Results);
        }

        [Fact]
        public void TestResultsClearedOnNewForSpeakerAndOnBackForHeadset()
        {
            Screen.Tap("speakerButton");
            ProdTestData.nTestResults = 5;
            Screen.Tap("startStopButton");
            Screen.Tap("doneButton");
            // The speaker page has reset the count by the time Done leads to pass/fail, while the
            // headset page leaves it at 5 until Pass is tapped.
            Assert.Equal(0, ProdTestData.nTestResults);
            Screen.Tap("passButton");

            Screen.Tap("headsetButton");
            ProdTestData.nTestResults = 5;
            Screen.Tap("doneButton");
            Assert.Equal(5, ProdTestData.nTestResults);
            Screen.Tap("passButton");
            Assert.Equal(0, ProdTestData.nTestResults);
        }

        [Fact]
        public void RecursiveBackPassesTheTestPageWithoutListening()
        {
            Screen.Tap("headsetButton");
            Screen.Tap("doneButton");
            bool passedRecursively = false;
            // Records whether any navigation during Pass happened while the service reported a
            // recursive back navigation.
            Screen.Run(() => Phone.Frame.Navigated += (s, e) => passedRecursively |= NonLinearNavigationService.Instance.IsRecursiveBackNavigation);
            Screen.Tap("passButton");
            Assert.True(passedRecursively);
            Assert.False(NonLinearNavigationService.Instance.IsRecursiveBackNavigation);
            Assert.Equal("/MainPage.xaml", Page);
            Hardware.PlugHeadset(true);
            Screen.Idle();
            // After the sequence returns home, plugging the headset no longer moves the app off
            // the main page.
            Assert.Equal("/MainPage.xaml", Page);
        }
    }
}
