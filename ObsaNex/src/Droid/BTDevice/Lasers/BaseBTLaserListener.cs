/*
 * Base class for Bluetooth laser listeners. It exposes the latest reading, which subclasses set
 * through the protected setters: frame, message id, Pente, horizontal distance, Hauteur, azimuth
 * and angle. It raises change and debug events on the synchronization context captured in Init.
 * Init must run before PostOnChange or PostOnDebug, because both send through that context. Init
 * returns false when the device has no Bluetooth adapter or the adapter is switched off.
 */
using System.Text;
using System.Threading;
using Android.App;
using Android.Bluetooth;

namespace ObsaNex.Droid.BTDevice.Lasers
{
    public class BaseBTLaserListener
    {
        public delegate void LaserChangedHandler(BaseBTLaserListener sender);
        public BluetoothDevice TPDevice;
        /// <summary>
        /// Set only by Init, from the thread that calls it, so event handlers later run on that
        /// thread instead of the reading thread.
        /// </summary>
        private SynchronizationContext m_Context;

        public string Trame
        {
            get;
            protected set;

        }

        public string MessageID
        {
            get;
            protected set;

        }

        public double Pente
        {
            get;
            protected set;

        }

        public double DistanceH
        {
            get;
            protected set;

        }

        public double Hauteur
        {
            get;
            protected set;

        }

        public double Azimuth
        {
            get;
            protected set;

        }

        public double Angle
        {
            get;
            protected set;

        }

        public event LaserChangedHandler OnChange;

        public event LaserChangedHandler OnDebug;

        public virtual bool Init(Activity activity)
        {
            // Captured before the adapter checks, so it is stored even when Init returns false.
            m_Context = SynchronizationContext.Current;

            // Se assurer que le Bluetooth est activé
            if (BluetoothAdapter.DefaultAdapter == null)
            {
                // Error, pas de carte Bluetooth
                return false;
            }

            if (!BluetoothAdapter.DefaultAdapter.IsEnabled)
            {

                return false;
            }

            return true;
        }

        protected void PostOnChange()
        {
            if (OnChange != null)
            {
                // Send blocks the calling reader thread until the handler has finished on the
                // captured context. SafeOnChange checks OnChange again, because a handler may be
                // removed between this test and the dispatch.
                m_Context.Send(SafeOnChange, null);
            }
        }

        protected void PostOnDebug()
        {
            if (OnDebug != null)
            {
                m_Context.Send(SafeOnDebug, null);
            }
        }

        /// <summary>
        /// ASCIIEncoding turns bytes above 127 into '?', so only plain ASCII frames come through
        /// unchanged.
        /// </summary>
        protected static string ASCIIByteArrayToString(byte[] characters)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            return encoding.GetString(characters, 0, characters.Length);
        }

        // Executé via Post
        private void SafeOnChange(object args)
        {
            OnChange?.Invoke(this);
        }

        // Executé via Post
        private void SafeOnDebug(object args)
        {
            OnDebug?.Invoke(this);
        }
    }
}
