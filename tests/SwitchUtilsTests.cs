using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Xml;
using PhoneStandIn;
using Switch;
using SwitchUtils;
using SwitchUtils.Resources;
using Xunit;

namespace Tests
{
    public class SwitchUtilsTests : PhoneTest
    {
        List<string> ShowQuery()
        {
            List<string> events = new List<string>();
            PinCodeQuery query = Screen.Run(() => new PinCodeQuery());
            // Passcode is read from the sender when the event fires.
            query.PasscodeUpdate += (s, e) => events.Add("update " + ((PinCodeQuery)s).Passcode);
            query.PasscodeCancel += (s, e) => events.Add("cancel");
            Screen.Run(query.Show);
            return events;
        }

        [Fact]
        public void PinCodeQueryGivesTypedPasskeyOnContinue()
        {
            List<string> events = ShowQuery();
            string screen = Screen.Describe();
            Assert.Contains("The phone has sent a passkey authentication request.", screen);
            Assert.Contains("\"Continue\"", screen);
            Assert.Contains("\"Cancel\"", screen);

            Screen.Type("TextBox#1", "1234");
            Screen.Tap("Continue");

            // One update, no cancel, and the popup has left the screen.
            Assert.Equal(new[] { "update 1234" }, events);
            Assert.DoesNotContain("Continue", Screen.Describe());
        }

        [Fact]
        public void PinCodeQueryRaisesCancelAndCloses()
        {
            List<string> events = ShowQuery();
            Screen.Type("TextBox#1", "99");
            Screen.Tap("Cancel");
            // The typed 99 yields no update; only the cancel is recorded and nothing stays on
            // screen.
            Assert.Equal(new[] { "cancel" }, events);
            Assert.Equal("", Screen.Describe());
        }

        [Fact]
        public void PinCodeQueryIsJapaneseOnAJapanesePhone()
        {
            CultureInfo culture = Screen.Run(() => CultureInfo.CurrentUICulture);
            // The popup is built on the screen thread, so its culture is changed there; the
            // finally block restores it for later tests.
            Screen.Run(() => CultureInfo.CurrentUICulture = new CultureInfo("ja-JP"));
            try
            {
                ShowQuery();
                Assert.Contains("\"続行\"", Screen.Describe());
            }
            finally
            {
                Screen.Run(() => CultureInfo.CurrentUICulture = culture);
            }
        }

        [Fact]
        public void PasskeyIsCappedAtTwelveCharacters()
        {
            List<string> events = ShowQuery();
            // Fourteen digits are typed and only the first twelve, 123456789012, are reported.
            Screen.Type("TextBox#1", "12345678901234");
            Screen.Tap("Continue");
            Assert.Equal(new[] { "update 123456789012" }, events);
        }

        [Fact]
        public void ThemeResourcesStyleThePopup()
        {
            // This is set before the popup is built, so its first text block picks the size up
            // from the application resources.
            Screen.Run(() => Application.Current.Resources["PhoneFontSizeMediumLarge"] = 25.0);
            ShowQuery();
            System.Windows.Controls.TextBlock text = (System.Windows.Controls.TextBlock)Screen.Find("TextBlock#1");
            Assert.Equal(25.0, text.FontSize);
        }

        [Fact]
        public void GetAppAttributeReadsTheManifest()
        {
            Assert.Equal("Test app", SwitchUtil.GetAppAttribute("Title"));
            Assert.Equal("2.1.0.0", SwitchUtil.GetAppAttribute("Version"));
            // An attribute the manifest lacks gives null, not an exception.
            Assert.Null(SwitchUtil.GetAppAttribute("Missing"));
        }

        [Fact]
        public void ManifestWithoutAppIsRefused()
        {
            string manifest = Path.Combine(AppContext.BaseDirectory, "WMAppManifest.xml");
            // The text is saved now and written back in the finally block, because replacing and
            // then deleting the manifest would otherwise break the other manifest test.
            string saved = File.ReadAllText(manifest);
            try
            {
                File.Copy(Path.Combine(AppContext.BaseDirectory, "data", "NoApp.xml"), manifest, true);
                Assert.Throws<FormatException>(() => SwitchUtil.GetAppAttribute("Title"));
                File.Delete(manifest);
                Assert.Throws<FileNotFoundException>(() => SwitchUtil.GetAppAttribute("Title"));
            }
            finally
            {
                File.WriteAllText(manifest, saved);
            }
        }
    }
}
