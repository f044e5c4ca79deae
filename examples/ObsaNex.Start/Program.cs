// The Android host's part: launches ObsaNex in the Android stand-in and plays the user's commands.
using System;

namespace ObsaNex.Start
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("ObsaNex.Start");
            return 0;
        }
    }
}
