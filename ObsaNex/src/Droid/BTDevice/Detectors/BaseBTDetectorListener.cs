/*
 * Base for Bluetooth detector listeners: it holds the latest raw frame and the decoded readings,
 * and raises OnChange and OnDebug on the synchronization context that Init captures. Subclasses
 * call base.Init first. They then read frames on their own thread, update the properties, and call
 * PostOnChange or PostOnDebug.
 */
using System.Text;
using System.Threading;
using Android.Bluetooth;
using Android.Content;

namespace ObsaNex.Droid.BTDevice.Detectors
{
	public class BaseBTDetectorListener
	{
		public string Trame { get; protected set; }
		public BluetoothDevice TPDevice;
		protected Context _context;

		private SynchronizationContext synchronizationContext;

		public int Courant { get; protected set; }

		public int Gradient { get; protected set; }

		public int Profondeur { get; protected set; }

		public string Frequence { get; protected set; }

		public int ID { get; protected set; }

		public delegate void RD8000ChangedHandler(BaseBTDetectorListener sender);

		public event RD8000ChangedHandler OnChange;
		public event RD8000ChangedHandler OnDebug;

		public virtual bool Init(Context context)
		{
			// Init must run on a thread that has a SynchronizationContext, such as the UI thread,
			// because the Post methods send events through it.
			synchronizationContext = SynchronizationContext.Current;
			_context = context;

			var mBluetoothAdapter = BluetoothAdapter.DefaultAdapter;

			if (mBluetoothAdapter == null)
				return false; // Device doesn't support Bluetooth

			return mBluetoothAdapter.IsEnabled;
		}

		protected void PostOnChange()
		{
			if (OnChange != null)
				synchronizationContext.Send(SafeOnChange, null);
		}

		protected void PostOnDebug()
		{
			if (OnDebug != null)
				synchronizationContext.Send(SafeOnDebug, null);
		}

		protected static string ASCIIByteArrayToString(byte[] characters)
		{
			var encoding = new ASCIIEncoding();
			// Decodes the whole array, so unused trailing zero bytes become '\0' characters, which
			// callers strip.
			return encoding.GetString(characters, 0, characters.Length);
		}

		private void SafeOnChange(object args)
		{
			OnChange?.Invoke(this);
		}

		private void SafeOnDebug(object args)
		{
			OnDebug?.Invoke(this);
		}
	}
}
