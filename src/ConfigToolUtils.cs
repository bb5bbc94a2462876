using System;

namespace Microsoft.MetadirectoryServices.ERP
{
    sealed class ConfigToolUtils
    {
        private ConfigToolUtils ()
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
        /// <summary>
        /// Reads a string of hexadecimal digits, for example a release "46C" gives 0x46C.
        /// </summary>
        /// <param name="hexString">The hexadecimal digits.</param>
        /// <returns>The value of the digits.</returns>
        public static int HextToInt (string hexString)
        {
            return (Convert.ToInt32 (hexString.Trim (), 16));
        }

        /// <summary>
        /// Returns true for "true" or a non-zero number; an empty or unset value is false.
        /// </summary>
        /// <param name="boolString">The text of the setting.</param>
        /// <returns>The boolean the text stands for.</returns>
        public static bool ConvertStringToBoolean (string boolString)
        {
            if (!IsStringSet (boolString))
            {
                return (false);
            }

            boolString = boolString.Trim ();
            if (0 == String.Compare (boolString, "true", true))
            {
                return (true);
            }

            int number;
            return (Int32.TryParse (boolString, out number) && number != 0);
        }
    }
}
