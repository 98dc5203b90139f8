/*
 * Keeps the whole ini file in memory as a case-insensitive dictionary of sections, each holding a
 * case-insensitive dictionary of keys. The constructor loads the file if it exists. Getters read
 * from memory and fall back to the caller's default, while setters change memory only. Nothing
 * reaches disk until Save rewrites the whole file from the dictionaries, so comments and blank
 * lines in the original file are lost. Typed values are converted with the invariant culture in
 * both directions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace CaldaNor
{
    /// <summary>
    /// Reads and writes an ini file ("[Section]" lines followed by "Key=Value" lines).
    /// The file is read once by the constructor; changes are written by Save.
    /// </summary>
    public class IniFileHandler
    {
        private readonly string fileName;
        private readonly Dictionary<string, Dictionary<string, string>> sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public IniFileHandler(string fileName)
        {
            this.fileName = fileName;

            // A missing file leaves no sections, and Save later creates the file.
            if (!File.Exists(fileName))
                return;

            // Stays null until the first header, so key lines before any "[Section]" are ignored.
            Dictionary<string, string> section = null;
            foreach (string rawLine in File.ReadAllLines(fileName))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                    continue;

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // "[ Main ]" gives section "Main"; a repeated header reopens the same section,
                    // so its keys merge.
                    section = GetOrAddSection(line.Substring(1, line.Length - 2).Trim());
                }
                else if (section != null)
                {
                    int separator = line.IndexOf('=');
                    // separator > 0 skips lines without '=' and lines with an empty key. The value
                    // is everything after the first '=', so "a=b=c" gives key "a" and value "b=c";
                    // a repeated key keeps the last value.
                    if (separator > 0)
                        section[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }
        }

        public bool HasSection(string section)
        {
            return sections.ContainsKey(section);
        }

        public void AddSection(string section)
        {
            GetOrAddSection(section);
        }

        public string GetString(string section, string key, string defaultValue)
        {
            Dictionary<string, string> keys;
            string value;
            if (sections.TryGetValue(section, out keys) && keys.TryGetValue(key, out value))
                return value;

            return defaultValue;
        }

        public int GetInt(string section, string key, int defaultValue)
        {
            return GetValue(section, key, defaultValue);
        }

        public bool GetBool(string section, string key, bool defaultValue)
        {
            return GetValue(section, key, defaultValue);
        }

        /// <summary>
        /// Returns the value converted to the type of the default value, or the default value
        /// if the key is missing or cannot be converted.
        /// </summary>
        public T GetValue<T>(string section, string key, T defaultValue)
        {
            // Null here means the key is absent, since values read from the file are never null.
            string value = GetString(section, key, null);
            if (value == null)
                return defaultValue;

            try
            {
                // For example, "12" becomes 12 for int, and bool text is parsed ignoring case.
                // Exceptions other than the two caught below, such as an invalid cast for an
                // unsupported T, reach the caller.
                return (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        public void SetInt(string section, string key, int value)
        {
            SetValue(section, key, value);
        }

        public void SetBool(string section, string key, bool value)
        {
            SetValue(section, key, value);
        }

        /// <summary>
        /// Sets the value; the section is added if it does not exist.
        /// </summary>
        public void SetValue<T>(string section, string key, T value)
        {
            // A bool is written as "True" or "False"; an existing key is overwritten.
            GetOrAddSection(section)[key] = System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes all sections to the ini file.
        /// </summary>
        public void Save()
        {
            StringBuilder content = new StringBuilder();
            // Sections and keys are written in the dictionaries' enumeration order.
            foreach (KeyValuePair<string, Dictionary<string, string>> section in sections)
            {
                content.AppendLine("[" + section.Key + "]");
                foreach (KeyValuePair<string, string> entry in section.Value)
                    content.AppendLine(entry.Key + "=" + entry.Value);
                // A blank line separates sections.
                content.AppendLine();
            }

            // Replaces any existing file; the directory must already exist.
            File.WriteAllText(fileName, content.ToString());
        }

        private Dictionary<string, string> GetOrAddSection(string section)
        {
            Dictionary<string, string> keys;
            if (!sections.TryGetValue(section, out keys))
            {
                // Keys inside a section also compare ignoring case, matching the section lookup.
                keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                sections.Add(section, keys);
            }
            return keys;
        }
    }
}
