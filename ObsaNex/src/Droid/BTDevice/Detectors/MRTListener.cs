/*
 * Connects as a client to the first paired device whose name starts with "MRT700" and reads fixed
 * 19-byte frames on a background thread. Each frame is kept as hex text in Trame and reported
 * through OnDebug. Frames beginning with bytes 5C 80 are also decoded into frequency, depth and
 * current and reported through OnChange. Any error closes the socket, and the thread retries after
 * one second until Stop clears the running flag.
 */
using System;
using System.Threading;
using Android.Bluetooth;
using Android.Content;
using Java.Util;

namespace ObsaNex.Droid.BTDevice.Detectors
{
	public class MRTListener : BaseBTDetectorListener
	{
		private byte[] lastFrame;
		private BluetoothSocket mmSocket;
		private bool running; //test la boucle thread

		public override bool Init(Context c)
		{
			if (!base.Init(c))
				return false;

			var pairedDevices = BluetoothAdapter.DefaultAdapter.BondedDevices;

			foreach (var device in pairedDevices)
			{
				Console.WriteLine(device.Name);
				if (device.Name.StartsWith("MRT700"))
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
			var inBuffer1 = new byte[19];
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
						// ReadExactly blocks until all 19 bytes have arrived.
						mmSocket.InputStream.ReadExactly(inBuffer1, 0, inBuffer1.Length);
						lastFrame = inBuffer1;
						// BitConverter.ToString gives dash-separated hex pairs, so "5C-80" matches
						// the first two bytes.
						Trame = BitConverter.ToString(lastFrame);
						PostOnDebug();
						if (Trame.StartsWith("5C-80"))
						{
							DecodeTrameMRT();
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

		private void DecodeTrameMRT()
		{
			try
			{
				// Two-byte integers at offsets 10, 12 and 14 use the platform's byte order. If one
				// read throws, the properties not yet reached keep their earlier values.
				Frequence = BitConverter.ToInt16(lastFrame, 10) + " Hz";
				Profondeur = BitConverter.ToInt16(lastFrame, 12);
				Courant = BitConverter.ToInt16(lastFrame, 14);
			}
			catch (Exception)
			{
			}
		}
	}
}
