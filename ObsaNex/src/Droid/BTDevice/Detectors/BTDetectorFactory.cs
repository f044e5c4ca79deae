/*
 * Chooses and caches the detector listener. It tries RD8000, then VLOC, then MRT, and keeps the
 * first whose Init succeeds. When none succeeds it returns null and caches nothing, so the next
 * call tries all three again.
 */
using System;
using Android.Content;

namespace ObsaNex.Droid.BTDevice.Detectors
{
	public static class BTDetectorFactory
	{
		private static BaseBTDetectorListener theDetector;

		public static BaseBTDetectorListener GetDetector(Context c)
		{
			Console.WriteLine("> getDetector");
			if (theDetector != null)
				return theDetector;

			var RD8KListener = new RD8000Listener();
			if (RD8KListener.Init(c))
			{
				theDetector = RD8KListener;
				return RD8KListener;
			}

			var VLOClistener = new VLOCListener();
			if (VLOClistener.Init(c))
			{
				theDetector = VLOClistener;
				return VLOClistener;
			}

			var MRTListener = new MRTListener();
			if (MRTListener.Init(c))
			{
				theDetector = MRTListener;
				return MRTListener;
			}

			return null;
		}
	}
}
