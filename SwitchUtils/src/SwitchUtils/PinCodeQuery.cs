/*
 * Builds a themed popup that asks for a PIN of at most 12 characters and offers continue and
 * cancel buttons. The constructor first reads brushes, border thickness and font size from
 * application resources, using fixed values for any that are missing, and then assembles the
 * border, prompt, text box and buttons. Show places and opens the popup. Either button raises its
 * own event and then a shared handler hides the popup, so callers read Passcode inside their
 * PasscodeUpdate handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace SwitchUtils
{
    public class PinCodeQuery
    {
        #region Attributes
        const string PhoneTextBoxBrush = "PhoneTextBoxBrush";
        const string PhoneBorderThickness = "PhoneBorderThickness";
        const string PhoneBorderBrush = "PhoneBorderBrush";
        const string PhoneBackgroundBrush = "PhoneBackgroundBrush";
        const string PhoneFontSize = "PhoneFontSizeMediumLarge";

        /// <summary>
        /// Kept only when the resources lack PhoneFontSizeMediumLarge.
        /// </summary>
        private double fontSize = 15;
        SolidColorBrush textColorBrush;
        SolidColorBrush borderColorBrush;
        SolidColorBrush backgroundColorBrush;
        Thickness borderThickness;

        Popup popup;
        TextBox textBox;
        #endregion

        //Tell us when ok/cancel are clicked
        public event RoutedEventHandler PasscodeUpdate;
        public event RoutedEventHandler PasscodeCancel;

        //Create the UI
        public PinCodeQuery()
        {
            popup = new Popup();

            //Get the UI details (uses runs from the application, assuming they are loaded)
            //If they aren't, then it tries it's best to fall back to something approaching what you want.
            LoadDefaultUiData();

            //Make all the UI
            popup.Opacity = 1;
            // LoadDefaultUiData must already have run, because the border copies these field
            // values when it is built.
            Border border = new Border();
            border.BorderThickness = borderThickness;
            border.BorderBrush = borderColorBrush;
            border.Background = backgroundColorBrush;
            popup.Child = border;

            StackPanel panel = new StackPanel();

            //Add the Text
            StackPanel textPanel = new StackPanel();
            textPanel.Orientation = Orientation.Horizontal;

            // The prompt goes into the vertical panel above the text box, so the horizontal
            // textPanel ends up holding only the two buttons.
            TextBlock text = new TextBlock();
            text.Text = Resources.UtilsL10n.ResourceManager.GetString("text_switch_obex_pin");
            text.FontWeight = FontWeights.Normal;
            text.FontSize = fontSize;
            text.Foreground = textColorBrush;
            text.TextAlignment = System.Windows.TextAlignment.Left;
            panel.Children.Add(text);


            textBox = new TextBox();
            // Only the length is limited; no input filter is set here, so Passcode can hold
            // characters other than digits.
            textBox.MaxLength = 12;
            panel.Children.Add(textBox);

            //Add the buttons
            Button ok = new Button();
            ok.Content = Resources.UtilsL10n.ResourceManager.GetString("text_switch_continue");
            ok.Click += new RoutedEventHandler(OkButton_Click);

            Button cancel = new Button();
            cancel.Click += new RoutedEventHandler(CancelButton_Click);
            cancel.Content = Resources.UtilsL10n.ResourceManager.GetString("text_switch_cancel");

            //Add common click
            RoutedEventHandler common = new RoutedEventHandler(CommonButton_Click);
            // Added after the specific handlers, so PasscodeUpdate or PasscodeCancel runs while
            // the popup is still open, and the popup hides afterwards.
            ok.Click += common;
            cancel.Click += common;

            textPanel.Children.Add(ok);
            textPanel.Children.Add(cancel);
            panel.Children.Add(textPanel);

            border.Child = panel;

        }
        #region Get/Set of Variables
        /// <summary>
        /// The constructor always sets textBox, so in practice the getter returns the text and the
        /// setter never skips.
        /// </summary>
        public string Passcode
        {
            get
            {
                string passcode = null;
                if (textBox != null)
                {
                    passcode = textBox.Text;
                }
                return passcode;
            }
            set
            {
                if (textBox != null)
                {
                    textBox.Text = value;
                }
            }
        }
        #endregion

        #region Show and hide
        public void Show()
        {
            double w = Application.Current.Host.Content.ActualWidth;
            double h = Application.Current.Host.Content.ActualHeight;
            popup.Visibility = Visibility.Visible;
            // Places the left edge 150 left of the centre and the top a quarter of the way down;
            // for example, an 800x480 host gives x 90 and y 200.
            popup.VerticalOffset = h / 4;
            popup.IsOpen = true;
            popup.HorizontalOffset = w / 2 - 150;
        }

        /// <summary>
        /// Closing the popup keeps the typed text, so a later Show displays the previous entry
        /// unless Passcode is reset first.
        /// </summary>
        public void Hide()
        {
            popup.IsOpen = false;
        }
        #endregion

        #region PrivateMethods
        /// <summary>
        /// Each value is cast only after a Contains check, so a missing key falls back to white
        /// text and border, a 3-pixel border and a dark gray background. A key stored with a
        /// different type throws InvalidCastException.
        /// </summary>
        void LoadDefaultUiData()
        {
            ResourceDictionary dict = Application.Current.Resources;

            textColorBrush = dict.Contains(PhoneTextBoxBrush) ?
                (SolidColorBrush)dict[PhoneTextBoxBrush] :
                new SolidColorBrush(Colors.White);

            borderThickness = dict.Contains(PhoneBorderThickness) ?
                (Thickness)dict[PhoneBorderThickness] :
                new Thickness(3);

            borderColorBrush = dict.Contains(PhoneBorderBrush) ?
                (SolidColorBrush)dict[PhoneBorderBrush] :
                new SolidColorBrush(Colors.White);

            backgroundColorBrush = dict.Contains(PhoneBackgroundBrush) ?
                (SolidColorBrush)dict[PhoneBackgroundBrush] :
                new SolidColorBrush(Colors.DarkGray);

            if (dict.Contains(PhoneFontSize))
            {
                fontSize = (double)dict[PhoneFontSize];
            }
        }

        //Handlers
        void OkButton_Click(object sender, RoutedEventArgs args)
        {
            // With no subscribers nothing is raised, but the popup still hides through the common
            // handler.
            if (PasscodeUpdate != null)
            {
                PasscodeUpdate(this, args);
            }
        }

        void CancelButton_Click(object sender, RoutedEventArgs args)
        {
            if (PasscodeCancel != null)
            {
                PasscodeCancel(this, args);
            }
        }

        void CommonButton_Click(object sender, RoutedEventArgs args)
        {
            Hide();
        }
        #endregion
    }
}
