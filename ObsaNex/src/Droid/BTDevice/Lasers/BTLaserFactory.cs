using System;
using Android.App;
using Android.Content;

namespace ObsaNex.Droid.BTDevice.Lasers
{
    public static class BTLaserFactory
    {
        private static BaseBTLaserListener _theDetector;

        /// <summary>
        /// One shared listener. Only a successful Init is cached, so after a failure the next call
        /// tries a new TruPulseListener.
        /// </summary>
        public static BaseBTLaserListener GetDetector(Activity context)
        {
            Console.WriteLine("> getLaser");

            if (_theDetector != null)
            {
                return _theDetector;
            }

            var myLaserListener = new TruPulseListener();
            if (myLaserListener.Init(context))
            {
                _theDetector = myLaserListener;
                return myLaserListener;
            }

            return null;
        }
    }
}
