/*
 * Listens as a server for connections from the first paired device with a supported name prefix,
 * reading one text frame per accepted connection on a background thread. A frame is collected
 * until it ends with CR LF or five seconds pass, then posted raw through OnDebug and cut at '*'.
 * When it carries a supported '$' tag it is decoded into ID, frequency, depth, current and
 * gradient, and OnChange is raised. Stop ends the loop after the current pass.
 */
using System;
using System.Threading;
using Android.Bluetooth;
using Android.Content;
using Java.Util;

namespace ObsaNex.Droid.BTDevice.Detectors
{
	public class RD8000Listener : BaseBTDetectorListener
	{
		private string _lastFrame = "";

		private BluetoothServerSocket _mmServerSocket;
		private bool _running; //test le la boucle threaded

		public override bool Init(Context c)
		{
			if (!base.Init(c))
				return false;

			var pairedDevices = BluetoothAdapter.DefaultAdapter.BondedDevices;
			foreach (var device in pairedDevices)
			{
				if (device.Name.StartsWith("RD8K") || device.Name.StartsWith("RDMRX") || device.Name.StartsWith("RD8100") ||
					device.Name.StartsWith("81MX") || device.Name.StartsWith("71MX") || device.Name.StartsWith("PCMx"))
				{
					TPDevice = device;
					Start();
					return true;
				}
			}

			return false;
		}

		public void Stop()
		{
			_running = false;
		}

		private void Start()
		{
			// The server socket is opened before the thread starts, so BTConnect can call Accept
			// at once.
			_mmServerSocket = BluetoothAdapter.DefaultAdapter.ListenUsingRfcommWithServiceRecord("ObsaNex Android",
				UUID.FromString("00001101-0000-1000-8000-00805F9B34FB"));
			new Thread(BTConnect).Start();
		}

		private void BTConnect()
		{
			_running = true;
			while (_running)
				try
				{
					var socket = _mmServerSocket.Accept();
					_lastFrame = "";
					var frameComplete = false;
					// A device that never sends CR LF leaves the loop after five seconds, and the
					// partial text is dropped.
					var expire = DateTime.Now.AddSeconds(5);
					do
					{
						var inBuffer1 = new byte[1024];
						socket.InputStream.Read(inBuffer1, 0, inBuffer1.Length);
						_lastFrame += ASCIIByteArrayToString(inBuffer1);

						frameComplete = _lastFrame.EndsWith("\r\n");
					} while (frameComplete == false && DateTime.Now <= expire);

					if (frameComplete)
					{
						//neutralisation du carractère de fin de chaine
						_lastFrame = _lastFrame.Replace("\0", "");
						Trame = _lastFrame;
						PostOnDebug();

						//elimination de la trame de controle (ser nb)
						if (_lastFrame.Contains("*"))
							_lastFrame = _lastFrame.Substring(0, _lastFrame.IndexOf('*'));
						//test si la trame est une trame de mesure
						if (_lastFrame.Contains("$RD8K") || _lastFrame.Contains("$RDMRX") || _lastFrame.Contains("$RD8100") ||
							_lastFrame.Contains("$PCMx"))
						{
							DecodeTrameRD8000();
							PostOnChange();
						}
						else
						{
							_lastFrame = "";
						}
					}
					else
					{
						_lastFrame = "";
					}

					socket.Close();
				}
				catch (Exception e)
				{
					Console.WriteLine(e.Message);
				}
		}

		private void DecodeTrameRD8000()
		{
			// Text before the first '$' is dropped; a '$' at index 0, or no '$' at all, leaves the
			// frame as it is.
			var indSup = _lastFrame.IndexOf('$');
			if (indSup > 0)
				_lastFrame = _lastFrame.Substring(indSup);

			var Args = _lastFrame.Split(',');
			// At least 17 fields are needed; fields 4, 6, 12, 14 and 16 give ID, frequency, depth,
			// current and gradient. A non-integer field throws, the catch in BTConnect prints the
			// message, and OnChange is not raised for that frame.
			if (Args.Length > 16)
			{
				ID = Convert.ToInt32(Args[4].Trim());
				Frequence = Args[6].Trim();

				Profondeur = Convert.ToInt32(Args[12].Trim());
				Courant = Convert.ToInt32(Args[14].Trim());
				Gradient = Convert.ToInt32(Args[16].Trim());

				// For MARKER frames that are not PCMx and have at least 22 fields, depth is taken
				// from field 21 instead of field 12.
				Trame = _lastFrame;
				//marqueur RD8100
				if (_lastFrame.Contains("MARKER") && !_lastFrame.Contains("PCMx") && Args.Length > 21)
					Profondeur = Convert.ToInt32(Args[21].Trim());
			}
		}
	}
}
