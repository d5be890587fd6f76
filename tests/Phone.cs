using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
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

    /// <summary>
    /// The device test sequence as the phone runs it: the app, its frame, the test pages and the
    /// driver stand-ins.
    /// </summary>
    public abstract class SequenceTest : ProgramTest
    {
        protected SequenceTest()
        {
            CareTestSequence.ProdTestData.Results.Clear();
            Hardware.PlugHeadset(false);
            Phone.Start("CareTestSequence");
        }
    }

    /// <summary>
    /// A program run by the phone stand-in, seen as the user sees it.
    /// </summary>
    public abstract class ProgramTest
    {

        protected static string Page
        {
            get { return Screen.Run(() => Phone.Frame.Source.OriginalString); }
        }

        /// <summary>
        /// The text an element shows.
        /// </summary>
        protected static string Text(string name)
        {
            return Screen.Run(() =>
            {
                FrameworkElement element = Screen.Find(name);
                return element is Button ? (string)((Button)element).Content : element is Image ? ((Image)element).Source.ToString() : ((TextBlock)element).Text;
            });
        }

        protected static T Element<T>(string name) where T : FrameworkElement
        {
            return (T)Screen.Find(name);
        }

        protected static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !Screen.Run(condition); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(Screen.Run(condition));
        }
    }
}
