/*
 * Returns one shared laser listener. The first call builds a TruPulseListener and caches it only
 * if its Init succeeds. Every later call returns the cached instance and ignores the activity it
 * is given.
 */
using System;
using Android.App;
using Android.Content;

namespace ObsaNex.Droid.BTDevice.Lasers
{
    public static class BTLaserFactory
    {
        private static BaseBTLaserListener _theLaser;

        public static BaseBTLaserListener GetLaser(Activity context)
        {
            Console.WriteLine("> getLaser");

            if (_theLaser != null)
            {
                return _theLaser;
            }

            var myLaserListener = new TruPulseListener();
            if (myLaserListener.Init(context))
            {
                _theLaser = myLaserListener;
                return myLaserListener;
            }

            // A failed Init leaves the cache empty, so the next call builds and initialises a
            // fresh listener.
            return null;
        }
    }
}
