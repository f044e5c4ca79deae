/*
 * Finds the first bonded device whose name starts with "vLoc", then connects to it on a new thread
 * and keeps reading until Stop clears running. Each read is published raw as Trame through
 * OnDebug, and measurement frames are also decoded into ID, frequency, depth and current and
 * announced through OnChange. Any exception closes the socket and retries the connection after one
 * second.
 */
using System;
using System.Globalization;
using System.Threading;
using Android.Bluetooth;
using Android.Content;
using Java.Util;

namespace ObsaNex.Droid.BTDevice.Detectors
{
	/// <summary>
	/// Client connection to a bonded "vLoc" device; each read is treated as one whole frame
	/// starting with "LOG, LOC,".
	/// </summary>
	public class VLOCListener : BaseBTDetectorListener
	{
		private BluetoothSocket mmSocket;
		private bool running;
		private string lastFrame = "";

		public override bool Init(Context c)
		{
			if (!base.Init(c))
				return false;

			var pairedDevices = BluetoothAdapter.DefaultAdapter.BondedDevices;
			foreach (var device in pairedDevices)
			{
				Console.WriteLine(device.Name);
				if (device.Name.StartsWith("vLoc"))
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
			running = false;
		}

		private void Start()
		{
			new Thread(BTConnect).Start();
		}

		private void BTConnect()
		{
			var inBuffer1 = new byte[1024];
			running = true;
			while (running)
			{
				try
				{
					mmSocket = TPDevice.CreateRfcommSocketToServiceRecord(
						UUID.FromString("00001101-0000-1000-8000-00805f9b34fb"));
					mmSocket.Connect();

					while (running)
					{
						var count = mmSocket.InputStream.Read(inBuffer1, 0, inBuffer1.Length);
						// Only this read is parsed, so a frame split across reads is skipped
						// rather than joined.
						lastFrame = ASCIIByteArrayToString(inBuffer1[..count]);

						var fin = lastFrame.IndexOf("\r\n");

						Trame = lastFrame;
						PostOnDebug();

						// A frame is decoded only when CR LF follows at least one character;
						// anything after the first CR LF in this read is dropped.
						if (lastFrame.StartsWith("LOG, LOC,") && fin > 0)
						{
							lastFrame = lastFrame.Substring(0, fin);
							DecodeTrameVLoc();
							PostOnChange();
						}
					}

					mmSocket.Close();
				}
				catch (Exception)
				{
					mmSocket?.Close();
					Thread.Sleep(1000);
				}
			}
		}

		private void DecodeTrameVLoc()
		{
			var Args = lastFrame.Split(',');
			// Fields 2 to 5 are used, but at least seven fields are required.
			if (Args.Length > 6)
			{
				Trame = lastFrame.Trim();
				// A field that fails to parse keeps its previous value.
				if (int.TryParse(Args[2].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out var ID))
					this.ID = ID;
				Frequence = Args[3].Trim();
				// Integer division: 157 gives a depth of 15.
				if (int.TryParse(Args[4].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out var prof))
					Profondeur = prof / 10;
				if (int.TryParse(Args[5].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out var c))
					Courant = c;
			}
		}
	}
}
