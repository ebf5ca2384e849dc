/*
 * Keeps key/value pairs from a text file of "key=value" lines in memory. Open loads them, Read and
 * Write work on memory only, and Save writes every pair back, so changes reach the file only
 * through Save.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace pelnovel
{
    /// <summary>
    /// A settings file (the licence file): one "key=value" a line.
    /// </summary>
    public class Settings
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public Settings(string fileName)
        {
            this.FileName = fileName;
        }

        public string FileName { get; set; }

        public void Open()
        {
            this.values.Clear();
            if (!File.Exists(this.FileName))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(this.FileName))
            {
                int separator = line.IndexOf('=');
                // Lines without '=', or starting with it, are skipped. The value is everything
                // after the first '=', and a repeated key keeps its last value.
                if (separator > 0)
                {
                    this.values[line.Substring(0, separator)] = line.Substring(separator + 1);
                }
            }
        }

        public string Read(string key, string defaultValue)
        {
            return this.values.TryGetValue(key, out string value) ? value : defaultValue;
        }

        public void Write(string key, string value)
        {
            this.values[key] = value;
        }

        public void Save()
        {
            File.WriteAllLines(this.FileName, this.values.Select(pair => pair.Key + "=" + pair.Value));
        }
    }
}
