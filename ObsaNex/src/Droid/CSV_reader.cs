using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ObsaNex.Droid
{
    /// <summary>
    /// Reads a comma-separated file one record at a time; fields may be quoted ("a, b" and "" for a quote).
    /// </summary>
    public class CSV_reader : IDisposable
    {
        private readonly StreamReader _reader;

        public CSV_reader(string fileName)
        {
            _reader = new StreamReader(fileName);
        }

        /// <summary>
        /// The fields of the next record, or null at the end of the file.
        /// </summary>
        public string[] GetCSVLine()
        {
            string line = _reader.ReadLine();
            if (line == null) return null;
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; ; i++)
            {
                if (i == line.Length)
                {
                    if (!quoted) break;
                    // a quoted field goes on over the line break
                    line = _reader.ReadLine();
                    if (line == null) throw new CSVReaderException("Unterminated quoted field");
                    field.Append('\n');
                    i = -1;
                    continue;
                }
                char c = line[i];
                if (quoted)
                {
                    if (c != '"') field.Append(c);
                    else if (i + 1 < line.Length && line[i + 1] == '"') field.Append(line[++i]);
                    else quoted = false;
                }
                else if (c == '"') quoted = true;
                else if (c == ',') { fields.Add(field.ToString()); field.Clear(); }
                else field.Append(c);
            }
            fields.Add(field.ToString());
            return fields.ToArray();
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}
