using System;
using System.Collections.Generic;
using System.IO;

namespace Mimera.Common.Installation.ConfigFile
{
    /// <summary>
    /// Reads an ini file of key=value lines. Keys and values are trimmed; blank lines, lines that
    /// start with ';' or '#' and [section] lines are skipped. The properties keep the file order.
    /// </summary>
    public class ConfigurationFileHandler
    {
        private readonly bool mThrowOnError;
        private readonly List<Property> mProperties = new List<Property>();

        public ConfigurationFileHandler(bool throwOnError)
        {
            mThrowOnError = throwOnError;
        }

        public class Property
        {
            public string KeyName { get; set; }
            public string Value { get; set; }
        }

        /// <summary>
        /// Returns false for an unreadable file or a line without '=', or throws when the handler
        /// was made with throwOnError.
        /// </summary>
        public bool Parse(string file)
        {
            mProperties.Clear();
            try
            {
                foreach (string rawLine in File.ReadAllLines(file))
                {
                    string line = rawLine.Trim();
                    if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#") || (line.StartsWith("[") && line.EndsWith("]")))
                    {
                        continue;
                    }

                    int index = line.IndexOf('=');
                    if (index < 0)
                    {
                        throw new FormatException("Line without '=' in " + file + ": " + line);
                    }

                    mProperties.Add(new Property { KeyName = line.Substring(0, index).Trim(), Value = line.Substring(index + 1).Trim() });
                }
            }
            catch (Exception ex)
            {
                LogFile.Out("ERROR: Could not parse " + file + ": " + ex.Message);
                if (mThrowOnError)
                {
                    throw;
                }

                return false;
            }

            return true;
        }

        public List<Property> GetProperties()
        {
            return new List<Property>(mProperties);
        }
    }
}
