/*
 * Connects as a client to the first paired device whose name starts with "TP" and, on a background
 * thread, reads one CR LF terminated text frame per connection. Each frame is posted raw through
 * OnDebug and cut at '*'. When it starts with "$PLTIT", its distance, azimuth, angle and slope
 * fields are parsed and a height is derived before OnChange is raised. Errors show a toast on the
 * UI thread, and the thread retries after one second until Stop clears the running flag.
 */
using System;
using System.Globalization;
using System.Text;
using System.Threading;
using Android.App;
using Android.Bluetooth;
using Android.Widget;
using Java.Util;

namespace ObsaNex.Droid.BTDevice.Lasers
{
	public class TruPulseListener : BaseBTLaserListener
	{
		private BluetoothSocket mmSocket;
		private bool running;
		private Activity _activity;
		private string lastFrame = "";

		public override bool Init(Activity activity)
		{
			// Stored first; BTConnect uses it to show toasts on the UI thread.
			_activity = activity;
			if (!base.Init(activity))
				return false;

			var pairedDevices = BluetoothAdapter.DefaultAdapter.BondedDevices;
			foreach (var device in pairedDevices)
			{
				System.Console.WriteLine(device.Name);
				if (device.Name.StartsWith("TP"))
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
			running = true;
			while (running)
			{
				try
				{
					mmSocket = TPDevice.CreateRfcommSocketToServiceRecord(
						UUID.FromString("00001101-0000-1000-8000-00805f9b34fb"));
					mmSocket.Connect();
					lastFrame = "";
					var frameComplete = false;
					// Unlike the RD8000 reader there is no time limit: the loop reads until the
					// text ends with CR LF.
					do
					{
						var inBuffer1 = new byte[1024];
						mmSocket.InputStream.Read(inBuffer1, 0, inBuffer1.Length);
						// The whole 1024-byte buffer is decoded, so unused bytes add '\0'
						// characters, which are removed once the frame is complete.
						lastFrame += ASCIIByteArrayToString(inBuffer1);

						frameComplete = lastFrame.EndsWith("\r\n");
					} while (frameComplete == false);

					if (frameComplete)
					{
						//neutralisation du carractère de fin de chaine
						lastFrame = lastFrame.Replace("\0", "");
						Trame = lastFrame;
						PostOnDebug();

						//elimination de la trame de controle (ser nb)
						if (lastFrame.Contains("*"))
							lastFrame = lastFrame.Substring(0, lastFrame.IndexOf('*'));
						//test si la trame est une trame de mesure
						if (lastFrame.StartsWith("$PLTIT"))
						{
							DecodeTrameTruPulse();
							PostOnChange();
						}
						else
							lastFrame = "";
					}

					mmSocket.Close();
				}
				catch (Java.IO.IOException)
				{
					mmSocket?.Close();
					_activity.RunOnUiThread(() =>
					{
						Toast.MakeText(_activity, _activity.GetString(Resource.String.bt_erreur),
							ToastLength.Short).Show();
					});
					Thread.Sleep(1000);
				}
				catch (Exception e)
				{
					mmSocket?.Close();
					_activity.RunOnUiThread(() =>
					{
						Toast.MakeText(_activity, e.Message,
							ToastLength.Short).Show();
					});
					Thread.Sleep(1000);
				}
			}
		}


		private void DecodeTrameTruPulse()
		{
			// Fields used are 1, 2, 4, 6 and 8.
			var Args = lastFrame.Split(',');
			// At least 9 fields are needed. A field that fails to parse leaves its property at the
			// previous value.
			if (Args.Length > 8)
			{
				Trame = lastFrame.Trim();
				MessageID = Args[1];
				if (double.TryParse(Args[2].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture,
					    out var dist))
					DistanceH = dist;

				if (double.TryParse(Args[4].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture,
					    out var azimuth))
					Azimuth = azimuth;

				if (double.TryParse(Args[6].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture,
					    out var angle))
					Angle = angle;

				if (double.TryParse(Args[8].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture,
					    out var pente))
					Pente = pente;

				// Height is the horizontal distance times the tangent of the angle in degrees:
				// DistanceH 10 with Angle 45 gives about 10, and with Angle 30 about 5.774.
				Hauteur = DistanceH * Math.Tan(Angle * (Math.PI / 180));
			}
		}
	}
}
