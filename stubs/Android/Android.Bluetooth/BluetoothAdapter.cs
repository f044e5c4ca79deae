// Stands in for Android.Bluetooth (Mono.Android). The bonded devices are the files of ANDROID_BT_DIR (device name =
// file name without extension); without the variable there is no adapter (DefaultAdapter is null). A socket to a
// device reads the device file's lines in order, one line (ended by CR LF) per read, 100 ms apart (a last line that the
// file does not end is sent without CR LF: a frame the device has only begun to send); a file that is not
// text (a byte outside printable ASCII and line ends) is read as its bytes, unchanged, at most the bytes asked per read;
// the place is kept per device across sockets; past the end a read blocks, as a device with nothing to send does, until
// the socket is closed (then it is the end of the stream, 0 bytes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Android.Bluetooth
{
    public sealed partial class BluetoothAdapter : Java.Lang.Object
    {
        static BluetoothAdapter _adapter;
        static readonly Dictionary<string, BluetoothDevice> _devices = new Dictionary<string, BluetoothDevice>();

        static string Dir
        {
            get
            {
                var d = Environment.GetEnvironmentVariable("ANDROID_BT_DIR");
                return string.IsNullOrEmpty(d) || !Directory.Exists(d) ? null : d;
            }
        }

        public static BluetoothAdapter DefaultAdapter => Dir == null ? null : _adapter ??= new BluetoothAdapter();

        public bool IsEnabled => true;

        /// <summary>Forgets the devices and how far their sockets have read (the app's process ends).</summary>
        internal static void Reset()
        {
            lock (_devices) _devices.Clear();
            _adapter = null;
        }

        public ICollection<BluetoothDevice> BondedDevices
        {
            get
            {
                var dir = Dir;
                if (dir == null) return new List<BluetoothDevice>();
                lock (_devices)
                    return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).Select(f =>
                    {
                        if (!_devices.TryGetValue(f, out var d)) _devices[f] = d = new BluetoothDevice(f);
                        return d;
                    }).ToList();
            }
        }

        /// <summary>A server socket: Accept takes a connection from the first bonded device that has lines left.</summary>
        public BluetoothServerSocket ListenUsingRfcommWithServiceRecord(string name, Java.Util.UUID uuid) => new BluetoothServerSocket(this);

    }

    public sealed partial class BluetoothDevice : Java.Lang.Object
    {
        readonly string _file;
        string[] _lines;
        byte[] _bytes;
        internal int Next;

        internal BluetoothDevice(string file)
        {
            _file = file;
            Name = Path.GetFileNameWithoutExtension(file);
        }

        public string Name { get; }

        internal string[] Lines => _lines ??= File.ReadAllLines(_file);

        byte[] Bytes => _bytes ??= File.ReadAllBytes(_file);

        bool? _binary;

        internal bool Binary => _binary ??= Bytes.Any(b => (b < 0x20 || b > 0x7E) && b != '\r' && b != '\n');

        internal bool HasMore { get { lock (this) return Next < (Binary ? Bytes.Length : Lines.Length); } }

        /// <summary>What the device sends next from the place reached: at most count bytes of a binary device file, else its
        /// next line ended by CR LF (the last line without it when the file ends without a line end); null at the end.</summary>
        internal byte[] NextPiece(int count)
        {
            lock (this)
            {
                if (!Binary) return Next < Lines.Length ? Encoding.ASCII.GetBytes(Lines[Next].TrimEnd('\r', '\n')
                    + (++Next < Lines.Length || Bytes[Bytes.Length - 1] == '\n' ? "\r\n" : "")) : null;
                if (Next >= Bytes.Length) return null;
                var piece = Bytes.Skip(Next).Take(count).ToArray();
                Next += piece.Length;
                return piece;
            }
        }

        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this);

        /// <summary>The hidden method the app reaches by JNI reflection (channel ignored).</summary>
        internal BluetoothSocket CreateRfcommSocket(int channel) => new BluetoothSocket(this);

    }

    public sealed partial class BluetoothSocket : Java.Lang.Object
    {
        readonly LineStream _input;

        internal BluetoothSocket(BluetoothDevice device) { RemoteDevice = device; _input = new LineStream(this); }

        public BluetoothDevice RemoteDevice { get; }
        public bool IsConnected { get; private set; }
        internal bool Closed { get; private set; }

        public void Connect()
        {
            if (Closed) throw new Java.IO.IOException("socket closed");
            IsConnected = true;
        }

        public Stream InputStream => _input;

        public void Close() { Closed = true; IsConnected = false; }

        public override void Dispose() => Close();

        sealed class LineStream : Stream
        {
            readonly BluetoothSocket _socket;
            byte[] _pending = new byte[0];
            int _pos;

            public LineStream(BluetoothSocket socket) { _socket = socket; }

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (!_socket.IsConnected) throw new Java.IO.IOException("socket not connected");
                if (_pos >= _pending.Length)
                {
                    Thread.Sleep(100);
                    byte[] piece;
                    while ((piece = _socket.RemoteDevice.NextPiece(count)) == null)
                    {
                        if (_socket.Closed) return 0;
                        Thread.Sleep(100);
                    }
                    _pending = piece;
                    _pos = 0;
                }
                var n = Math.Min(count, _pending.Length - _pos);
                Array.Copy(_pending, _pos, buffer, offset, n);
                _pos += n;
                return n;
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }
    }

    public sealed partial class BluetoothServerSocket : Java.Lang.Object
    {
        readonly BluetoothAdapter _adapter;
        bool _closed;

        internal BluetoothServerSocket(BluetoothAdapter adapter) { _adapter = adapter; }

        /// <summary>Waits for a device with lines left and returns a connected socket to it.</summary>
        public BluetoothSocket Accept()
        {
            while (!_closed)
            {
                var device = _adapter.BondedDevices.FirstOrDefault(d => d.HasMore);
                if (device != null)
                {
                    var s = new BluetoothSocket(device);
                    s.Connect();
                    return s;
                }
                Thread.Sleep(200);
            }
            throw new Java.IO.IOException("server socket closed");
        }

        public void Close() => _closed = true;

        public override void Dispose() => Close();
    }
}
