// The Android host's part: launches ObsaNex in the Android stand-in and plays the user's commands, one a line from
// standard input (menu, up, click, longclick, text, check, item, tap, press, drag, button, back, screen, wait, quit;
// see the README).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;

namespace ObsaNex.Start
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var app = Assembly.Load("ObsaNex");
            Host.Launch(app);
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                if (line.Trim() == "quit") break;
                Host.Execute(line);
            }
            Host.Close();
            Console.Out.Flush();
            // The app's reader threads (Bluetooth, timers) do not end by themselves, as on a device.
            Environment.Exit(0);
            return 0;
        }
    }
}
