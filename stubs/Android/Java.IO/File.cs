// Stands in for Java.IO (Mono.Android): File and FileInputStream hand on to System.IO; the I/O exceptions.
using System;
using System.IO;

namespace Java.IO
{
    public partial class File : Java.Lang.Object
    {
        readonly string _path;

        /// <summary>
        /// A null path is kept here. Java's File throws NullPointerException for it.
        /// </summary>
        public File(string pathname) { _path = pathname; }

        public string Path => _path;
        public string AbsolutePath => System.IO.Path.GetFullPath(_path);

        public bool Exists() => System.IO.File.Exists(_path) || Directory.Exists(_path);

        public override string ToString() => _path;
    }

    public partial class FileInputStream : Java.Lang.Object
    {
        readonly FileStream _stream;

        public FileInputStream(string name)
        {
            if (!System.IO.File.Exists(name)) throw new FileNotFoundException(name + " (No such file or directory)");
            _stream = System.IO.File.OpenRead(name);
        }

        /// <summary>Bytes read, or -1 at the end of the file (Java's convention).</summary>
        public int Read(byte[] b) => Read(b, 0, b.Length);

        public int Read(byte[] b, int off, int len)
        {
            var n = _stream.Read(b, off, len);
            return n == 0 && len > 0 ? -1 : n;
        }

        public void Close() => _stream.Dispose();

        public override void Dispose() => _stream.Dispose();
    }

    public partial class IOException : Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }

    public partial class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }
}
