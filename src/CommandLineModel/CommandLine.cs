/*
 * Parses command-line arguments into a static, process-wide table of named parameters that any
 * code can query after Process has run. Only arguments starting with '/' count, and each becomes a
 * key with an optional value split at its first colon.
 */
using System;
using System.Collections.Specialized;

namespace RenvaVio.CommandLineModel
{
    public class CommandLine
    {
        // Parameters
        public const string PARAM_ENV = "env";
        public const string SCAN = "scan";
        public const string LANGUAGE = "language";
        public const string ENGINEERING_MODE = "engineeringMode";

        // Products
        public const string APEX = "apex";
        public const string CEL_24X = "cel-24x";
        public const string CEL_35X = "cel-35x";
        public const string CEL_63X = "cel-63x";
        public const string TUFF = "tuff";

        // Characters
        public const char PARAM_PREFIX_CHAR = '/';

        /// <summary>
        /// StringDictionary lowercases its keys, so lookups ignore case: "/Scan" is found by
        /// GetParameter("scan").
        /// </summary>
        private static StringDictionary dictionary = new StringDictionary();

        public CommandLine()
        {
        }

        public static void Process(string[] args)
        {
            // Clear previous
            dictionary.Clear();

            if (args == null)
            {
                return;
            }

            string key;
            string value;

            // Split each argument into key/property
            foreach (string s in args)
            {
                // Check for key/property
                if ((s.Length > 0) && (s[0] == PARAM_PREFIX_CHAR))
                {
                    int sepIndex = s.IndexOf(':');

                    // No value?
                    if (sepIndex < 0)
                    {
                        key = s;
                        value = string.Empty;
                    }
                    // Have value
                    else
                    {
                        key = s.Substring(0, sepIndex);
                        if (sepIndex < (s.Length - 1))
                        {
                            value = s.Substring(sepIndex + 1, s.Length - 1 - sepIndex);
                        }
                        else
                        {
                            value = string.Empty;
                        }
                    }

                    // Remove parameter prefix character
                    if (key.Length > 1)
                    {
                        key = key.Substring(1, key.Length - 1);
                    }
                    else
                    {
                        key = string.Empty;
                    }

                    // Insert
                    if (key.Length != 0)
                    {
                        // Check for previous keys
                        if (dictionary.ContainsKey(key))
                        {
                            dictionary.Remove(key);
                        }
                        dictionary.Add(key, value);
                    }
                }
            }
        }

        public static string GetParameter(string key)
        {
            // Returns null when the key is absent and an empty string for a flag given without a
            // value.
            return dictionary[key];
        }

        public static bool ParameterExists(string key)
        {
            // A flag such as "/scan" counts as existing even though its value is empty, because
            // only an absent key yields null.
            return dictionary[key] != null;
        }
    }
}
