// Stand-in for the Windows registry, written for this repository and compiled into the library
// only when it is not built on Windows, where .NET's registry throws. It reads keys and string
// values from a registry export file (REGEDIT5 text: [HKEY_LOCAL_MACHINE\...] key lines and
// "Name"="value" lines) whose path the REGISTRY_STUB_FILE environment variable names. With no
// variable or no file, LocalMachine has no keys. Only the members that the library calls are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Microsoft.Win32
{
    internal static class Registry
    {
        /// <summary>
        /// The HKEY_LOCAL_MACHINE hive, read anew from the export file on each use.
        /// </summary>
        public static RegistryKey LocalMachine
        {
            get { return new RegistryKey(Load(), "HKEY_LOCAL_MACHINE"); }
        }

        private static readonly Regex StringValue = new Regex("^\"((?:[^\"\\\\]|\\\\.)*)\"=\"((?:[^\"\\\\]|\\\\.)*)\"$");

        // Every key the file names, and each key above it, by its full path without regard to
        // case, with its string values.
        private static Dictionary<string, Dictionary<string, object>> Load()
        {
            Dictionary<string, Dictionary<string, object>> keys = new Dictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase);
            string path = Environment.GetEnvironmentVariable("REGISTRY_STUB_FILE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return keys;
            Dictionary<string, object> values = null;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string keyPath = line.Substring(1, line.Length - 2);
                    for (int i = keyPath.IndexOf('\\'); i > 0; i = keyPath.IndexOf('\\', i + 1))
                        AddKey(keys, keyPath.Substring(0, i));
                    values = AddKey(keys, keyPath);
                    continue;
                }
                Match match = StringValue.Match(line);
                if (values != null && match.Success)
                    values[Unescape(match.Groups[1].Value)] = Unescape(match.Groups[2].Value);
            }
            return keys;
        }

        // In the export, a backslash and a quote are each written after a backslash.
        private static string Unescape(string text)
        {
            return Regex.Replace(text, @"\\(.)", "$1");
        }

        private static Dictionary<string, object> AddKey(Dictionary<string, Dictionary<string, object>> keys, string keyPath)
        {
            Dictionary<string, object> values;
            if (!keys.TryGetValue(keyPath, out values))
            {
                values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                keys.Add(keyPath, values);
            }
            return values;
        }
    }

    internal sealed class RegistryKey
    {
        private readonly Dictionary<string, Dictionary<string, object>> keys;
        private readonly string path;

        internal RegistryKey(Dictionary<string, Dictionary<string, object>> keys, string path)
        {
            this.keys = keys;
            this.path = path;
        }

        /// <summary>
        /// The subkey at the relative path, or null when it is absent.
        /// </summary>
        public RegistryKey OpenSubKey(string name)
        {
            string subPath = path + "\\" + name.Trim('\\');
            return keys.ContainsKey(subPath) ? new RegistryKey(keys, subPath) : null;
        }

        public string[] GetSubKeyNames()
        {
            List<string> names = new List<string>();
            foreach (string keyPath in keys.Keys)
            {
                if (keyPath.StartsWith(path + "\\", StringComparison.OrdinalIgnoreCase) && keyPath.IndexOf('\\', path.Length + 1) < 0)
                    names.Add(keyPath.Substring(path.Length + 1));
            }
            return names.ToArray();
        }

        public object GetValue(string name, object defaultValue)
        {
            Dictionary<string, object> values;
            object value;
            if (keys.TryGetValue(path, out values) && values.TryGetValue(name, out value))
                return value;
            return defaultValue;
        }

        public void Close()
        {
        }
    }
}
