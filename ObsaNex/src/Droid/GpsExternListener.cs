/*
 * Reads NMEA text from a paired Bluetooth device over an RFCOMM socket and raises OnNMEA once for
 * each complete line. Init captures the caller's SynchronizationContext and finds the bonded
 * device by exact name. Start then runs BTConnect on a new thread, which keeps reconnecting until
 * Stop clears the running flag and closes the socket. Each line is marshalled back through the
 * captured context, so the order must be Init, then Start, then Stop or Dispose.
 */
using Android.Bluetooth;
using Android.Runtime;

using Java.Util;

using System;
using System.Linq;
using System.Text;
using System.Threading;

namespace ObsaNex.Droid
{
    public class GpsExternListener : IDisposable
    {

        public delegate void OnNMEAHandler(GpsExternListener sender, string nmea);
        public event OnNMEAHandler OnNMEA;
        readonly string _deviceName;
        BluetoothDevice gpsDevice;
        /// <summary>
        /// Captured by Init and used for every event, so Init should run on the thread that is
        /// meant to receive OnNMEA.
        /// </summary>
        SynchronizationContext m_Context;
        /// <summary>
        /// Written by Start and Stop and polled by both loops in BTConnect on the reader thread.
        /// </summary>
        bool running;
        BluetoothSocket btSocket;

        public GpsExternListener(string deviceName)
        {
            _deviceName = deviceName;
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Returns false when there is no adapter, the adapter is off, or no bonded device's Name
        /// equals the given name exactly.
        /// </summary>
        public bool Init()
        {
            m_Context = SynchronizationContext.Current;
            if (BluetoothAdapter.DefaultAdapter == null)
            {
                return false;
            }
            if (!BluetoothAdapter.DefaultAdapter.IsEnabled)
            {
                return false;
            }
            var bondedDevices = BluetoothAdapter.DefaultAdapter.BondedDevices;
            gpsDevice = bondedDevices.FirstOrDefault(x => x.Name == _deviceName);
            if (gpsDevice == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Decodes only the first len bytes, so stale bytes left from a reused buffer are not read.
        /// </summary>
        public static string AsciiByteArrayToString(byte[] characters, int len)
        {
            var encoding = new ASCIIEncoding();
            return encoding.GetString(characters, 0, len);
        }

        internal void Stop()
        {
            running = false;
            // Closing the socket ends a read that waits on a silent receiver.
            btSocket?.Close();
        }

        internal void Start()
        {
            running = true;
            new Thread(BTConnect).Start();
        }

        private void BTConnect()
        {
            string remainingString = "";
            // The outer loop rebuilds the socket after any failure.
            while (running)
            {
                try
                {
                    if (Global.getSetting_GpsEIC())
                    {
                        // InsecureConnection
                        var method = Android.Runtime.JNIEnv.GetMethodID(gpsDevice.Class.Handle, "createRfcommSocket", "(I)Landroid/bluetooth/BluetoothSocket;");
                        // Calls createRfcommSocket(int) through JNI with the argument 1;
                        // TransferLocalRef hands the returned local reference to the wrapper.
                        var result = Android.Runtime.JNIEnv.CallObjectMethod(gpsDevice.Handle, method, new Android.Runtime.JValue(1));
                        btSocket = Java.Lang.Object.GetObject<BluetoothSocket>(result, Android.Runtime.JniHandleOwnership.TransferLocalRef);
                    }
                    else
                    {
                        btSocket = gpsDevice.CreateRfcommSocketToServiceRecord(UUID.FromString("00001101-0000-1000-8000-00805f9b34fb"));
                    }
                    while (running)
                    {
                        // Reads up to 1024 bytes at a time; a sentence split across reads is kept
                        // in remainingString until its newline arrives.
                        byte[] reception = new byte[1024];
                        // Connects lazily inside the read loop, so a failed connect goes to the
                        // catch and is retried.
                        if (!btSocket.IsConnected)
                        {
                            btSocket.Connect();
                        }
                        int readBytesNumber = btSocket.InputStream.Read(reception, 0, reception.Length);
                        if (readBytesNumber > 0)
                        {
                            remainingString += AsciiByteArrayToString(reception, readBytesNumber);
                            // For example, "$GPGGA,1\r\n$GPR" splits into "$GPGGA,1\r", which is
                            // posted, and "$GPR", which is kept for the next read.
                            var stringArray = remainingString.Split('\n');
                            remainingString = "";
                            foreach (var str in stringArray)
                            {
                                // Only pieces ending in a carriage return count as complete, and
                                // the posted text keeps that trailing "\r".
                                if (str.EndsWith("\r"))
                                {
                                    PostOnNMEA(str);
                                }
                                else
                                {
                                    remainingString = str;
                                }
                            }
                        }
                        else
                        {
                            // Waits briefly when a read returns no data, so the loop does not
                            // spin.
                            Thread.Sleep(100);
                        }

                    }
                }
                catch (Exception e)
                {
                    // Any failure, including the one caused by Stop closing the socket, drops the
                    // socket and waits one second before the outer loop checks running again.
                    Console.WriteLine(e.Message);
                    if (btSocket != null)
                    {
                        btSocket.Close();
                        btSocket.Dispose();
                        btSocket = null;
                    }
                    Thread.Sleep(1000);
                    continue;
                }
            }
            // Releases the socket once running is false.
            if (btSocket != null)
            {
                btSocket.Close();
                btSocket.Dispose();
                btSocket = null;
            }
        }

        private void PostOnNMEA(string frame)
        {
            if (OnNMEA != null)
            {
                // Send is synchronous, so the reader thread blocks until the handler returns on
                // the context's thread.
                m_Context.Send(new SendOrPostCallback(SafeOnNMEA), frame);
            }
        }

        private void SafeOnNMEA(object args)
        {
            OnNMEA(this, (string)args);
        }

    }
}
