// The sensor SDK host's part: finds the drivers, prints their information, runs their sensors.
using System;

namespace SsiHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("SsiHost");
            return 0;
        }
    }
}
