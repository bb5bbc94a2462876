using System;

namespace Microsoft.MetadirectoryServices.ERP
{
    sealed class ConfigGeneratorUtils
    {
        private ConfigGeneratorUtils ()
        {
        }

        /// <summary>
        /// Returns true if a string is set the empty string is passed in result in a 'false'.
        /// </summary>
        /// <param name="searchString">The string to search.</param>
        /// <returns>true for not empty and false for empty or null.</returns>
        public static bool IsStringSet (string searchString)
        {
            // Null is tested first, so Compare never sees a null. A string of only whitespace
            // still counts as set.
            if (null == searchString || 0 == String.Compare (searchString, String.Empty))
            {
                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Returns true if char is valid within a file name
        /// </summary>
        /// <param name="nameChar">The character to test.</param>
        /// <returns>true if char is valid within a file name.</returns>
        public static bool IsCharValidFileName (char nameChar)
        {
            // Only upper-case letters are allowed, so lower-case letters, spaces and other
            // punctuation all return false. A name must be upper-cased before it is checked
            // character by character.
            if ((nameChar >= 'A' && nameChar <= 'Z') || // upper case
                (nameChar >= '0' && nameChar <= '9') || // numbers
                (nameChar == '.') || // period
                (nameChar == '_') || // underscore
                (nameChar == '-'))
            {
                return (true);
            }

            return (false);
        }
    }
}
