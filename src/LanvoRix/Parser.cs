using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LanvoRix
{
    /// <summary>
    /// Splits on '\n' only and skips lines without '='. For a repeated key the last value wins
    /// after a warning. Empty text gives an empty dictionary; null text throws.
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// Parses the text designating from Unity as property list format
        /// </summary>
        /// <returns>A dictionary of the values</returns>
        /// <param name="text">The text to be parsed</param>
        public static Dictionary<string, string> ParsePropertyFileFormat(string text)
        {
            // Create dictionary to contain the parsed results
            Dictionary<string, string> result = new Dictionary<string, string>();

            // Split the text into lines
            string[] lines = text.Split('\n');

            // Proccess each line
            foreach (string current_line in lines)
            {
                // First find the assignment
                int equals_index = current_line.IndexOf('=');

                // If it exists
                if (equals_index >= 0)
                {
                    // Get the key and value portions of the line
                    string key = current_line.Substring(0, equals_index).Trim();
                    // Only the first '=' splits the line, so "a=b=c" gives key "a" and value
                    // "b=c". Trim also strips the '\r' left by "\r\n" line endings.
                    string value = current_line.Substring(equals_index + 1).Trim();

                    // Warn if the key already exists
                    if (result.ContainsKey(key))
                    {
                        // Tell the user of the duplicate
                        Debug.LogWarning(String.Format("Result dictionary already contains key '{0}'", key));
                    }

                    // Add key and value to results dictionary
                    result[key] = value;
                }
            }// end for

            // Return the results
            return result;
        }
    }

    /// <summary>
    /// The exception that is thrown when there's a formatting issue during Plist serialization.
    /// </summary>
    public class PropertyListSerializationException : System.Exception
    {
        public PropertyListSerializationException() { }

        public PropertyListSerializationException(string message) : base(message) { }

        public PropertyListSerializationException(string message, System.Exception inner) : base(message, inner) { }

        /// <summary>
        /// Lets runtime serialization rebuild the exception from stored data.
        /// </summary>
        protected PropertyListSerializationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
