// Stand-in for the phone that runs an app: starts the app an assembly holds, then takes the
// user's actions from standard input, one a line, and prints the screen after each.
using System;
using PhoneStandIn;

namespace PhoneHost
{
    public static class Program
    {
        const string Help = "actions: tap NAME | type NAME TEXT | select NAME INDEX | back | deactivate | activate | plug | unplug | press KEY | wait MS | quit";

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: PhoneHost <app assembly>");
                return 2;
            }
            Phone.Start(args[0]);
            Print();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                Console.WriteLine("> " + line);
                string[] words = line.Split(new[] { ' ' }, 3);
                try
                {
                    if (!Act(words))
                    {
                        return 0;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
                Print();
            }
            return 0;
        }

        /// <summary>
        /// Does one action; false when the app is closed.
        /// </summary>
        static bool Act(string[] words)
        {
            switch (words[0])
            {
                case "tap":
                    Screen.Tap(string.Join(" ", words, 1, words.Length - 1));
                    break;
                case "type":
                    Screen.Type(words[1], words.Length > 2 ? words[2] : "");
                    break;
                case "select":
                    Screen.Select(words[1], int.Parse(words[2]));
                    break;
                case "back":
                    return Phone.Back();
                case "deactivate":
                    Phone.Deactivate();
                    break;
                case "activate":
                    Phone.Activate();
                    break;
                case "plug":
                case "unplug":
                    Hardware.PlugHeadset(words[0] == "plug");
                    break;
                case "press":
                    Hardware.PressKey(words[1]);
                    break;
                case "wait":
                    System.Threading.Thread.Sleep(int.Parse(words[1]));
                    break;
                case "quit":
                    return false;
                default:
                    Console.WriteLine(Help);
                    break;
            }
            return true;
        }

        static int played;
        static uint volume = Hardware.Volume;
        static string audioOutput = Hardware.AudioOutput;

        /// <summary>
        /// The page and what it shows, then the sounds played since the last action and the
        /// volume and audio output where they changed; message boxes print themselves as they are
        /// shown.
        /// </summary>
        static void Print()
        {
            // Work started off the UI thread (a download, say) reports back soon after.
            Screen.Idle();
            System.Threading.Thread.Sleep(300);
            Screen.Idle();
            Console.WriteLine("page: " + (Phone.Frame == null || Phone.Frame.Source == null ? "(none)" : Phone.Frame.Source.OriginalString));
            Console.Write(Screen.Describe());
            lock (Hardware.Played)
            {
                for (; played < Hardware.Played.Count; played++)
                {
                    Console.WriteLine("  played: " + Hardware.Played[played]);
                }
            }
            if (Hardware.Volume != volume)
            {
                volume = Hardware.Volume;
                Console.WriteLine("  volume: 0x" + volume.ToString("X8"));
            }
            if (Hardware.AudioOutput != audioOutput)
            {
                audioOutput = Hardware.AudioOutput;
                Console.WriteLine("  audio output: " + audioOutput);
            }
        }
    }
}
