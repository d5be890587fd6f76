/*
 * Prints the Title and Version attributes through SwitchUtil, then shows a PinCodeQuery and
 * answers it from the console. A typed passkey goes into TextBox#1 and is confirmed with Button#1,
 * and an empty line taps Button#2. The handlers are attached before Show so that they are in place
 * for whichever event the tap raises.
 */
using System;
using System.Windows;
using PhoneStandIn;
using Switch;
using SwitchUtils;

namespace SwitchUtilsExample
{
    /// <summary>
    /// Plays an app that uses SwitchUtils: reads its manifest, asks for a passkey and prints
    /// what the pop-up's events gave.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            new Application();
            Console.WriteLine("Title: " + SwitchUtil.GetAppAttribute("Title"));
            Console.WriteLine("Version: " + SwitchUtil.GetAppAttribute("Version"));

            PinCodeQuery query = Screen.Run(() => new PinCodeQuery());
            // The passcode is read from the sender, the query that raised the event.
            query.PasscodeUpdate += (sender, e) => Console.WriteLine("PasscodeUpdate: " + ((PinCodeQuery)sender).Passcode);
            query.PasscodeCancel += (sender, e) => Console.WriteLine("PasscodeCancel");
            Screen.Run(query.Show);
            Console.Write(Screen.Describe());

            Console.WriteLine("Passkey (empty line to cancel):");
            string passkey = Console.ReadLine();
            if (string.IsNullOrEmpty(passkey))
            {
                Screen.Tap("Button#2");
            }
            else
            {
                Screen.Type("TextBox#1", passkey);
                Screen.Tap("Button#1");
            }
        }
    }
}
