// Stands in for Java.Util.Zip (Mono.Android): ZipOutputStream and ZipEntry hand on to System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;

namespace Java.Util.Zip
{
    public partial class ZipEntry : Java.Lang.Object
    {
        public ZipEntry(string name) { Name = name; }
        public string Name { get; }
    }

    public partial class ZipOutputStream : Java.Lang.Object
    {
        readonly ZipArchive _archive;
        Stream _entry;

        public ZipOutputStream(Stream output) { _archive = new ZipArchive(output, ZipArchiveMode.Create, false); }

        public void PutNextEntry(ZipEntry e)
        {
            CloseEntry();
            // Java rejects a repeated entry name; this stub does not.
            _entry = _archive.CreateEntry(e.Name, CompressionLevel.Optimal).Open();
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            // Java throws ZipException, a subclass of IOException, here.
            if (_entry == null) throw new Java.IO.IOException("no current ZIP entry");
            _entry.Write(buffer, offset, count);
        }

        public void Flush() => _entry?.Flush();

        public void CloseEntry()
        {
            _entry?.Dispose();
            _entry = null;
        }

        public void Close()
        {
            CloseEntry();
            _archive.Dispose();
        }

        public override void Dispose() => Close();
    }
}
