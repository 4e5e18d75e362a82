using System.Text;

namespace MelveVo.Plugin.Misc.BrotliCompression.Extensions
{
    /// <summary>
    /// https://stackoverflow.com/questions/1456937/stringbuilder-and-string-indexof
    /// </summary>
    public static class StringBuilderExtension
    {
        /// <summary>
        /// returns boolean if string builder matches 
        /// 
        /// Use:
        /// if(theStringBuilder.Contains("this"))
        ///    DoSomething();
        /// </summary>
        public static bool Contains(this StringBuilder haystack, string needle)
        {
            return (haystack.IndexOf(needle) != -1);
        }

        private const int NOT_FOUND = -1;

        /// <summary>
        /// The IndexOf extension method is utilized to find the first
        /// index of the value passed in within the larger string being evaluated.
        /// </summary>
        /// <param name="theStringBuilder">the passed stringbuilder, SB</param>
        /// <param name="value">The string to find</param>
        /// <returns>the first index of the value if found, -1 if not</returns>
        public static int IndexOf(this StringBuilder theStringBuilder, string value)
        {
            // Return a NOT_FOUND (-1) if the StringBuilder is null or the Search string is null or empty
            if (theStringBuilder == null || string.IsNullOrEmpty(value)) return NOT_FOUND;

            int _sbLength = theStringBuilder.Length;
            int _valueLength = value.Length;

            // SearchSpace is less than value
            if (_sbLength < _valueLength) return NOT_FOUND;

            int _maxSearch = _sbLength - _valueLength + 1;

            for (int i = 0; i < _maxSearch; i++)
            {
                bool _found = true;

                for (int j = 0; j < _valueLength; j++)
                {
                    if (theStringBuilder[i + j] != value[j])
                    {
                        _found = false;
                        break;
                    }
                }

                if (_found) return i;
            }

            return NOT_FOUND;
        }

        /// <summary>
        /// The IndexOf extension method is utilized to find the first
        /// index of the value passed in within the larger string being evaluated.
        /// Using the startPosition as the point to start searching.
        /// </summary>
        /// <param name="theStringBuilder">the passed stringbuilder, SB</param>
        /// <param name="value">The string to find</param>
        /// <param name="startPosition">The location to start the search</param>
        /// <returns>the first index of the value if found, -1 if not</returns>
        public static int IndexOf(this StringBuilder theStringBuilder, string value, int startPosition)
        {
            // Return a NOT_FOUND (-1) if the StringBuilder is null or the Search string is null or empty
            if (theStringBuilder == null || string.IsNullOrEmpty(value)) return NOT_FOUND;

            int _sbLength = theStringBuilder.Length;
            int _valueLength = value.Length;

            // SearchSpace is less than value
            if (_sbLength < _valueLength) return NOT_FOUND;

            int _maxSearch = _sbLength - _valueLength + 1;

            // Start position is greater than maxSearch
            if (startPosition >= _maxSearch) return NOT_FOUND;

            for (int i = startPosition; i < _maxSearch; i++)
            {
                bool _found = true;

                for (int j = 0; j < _valueLength; j++)
                {
                    if (theStringBuilder[i + j] != value[j])
                    {
                        _found = false;
                        break;
                    }
                }

                if (_found) return i;
            }

            return NOT_FOUND;
        }

        /// <summary>
        /// A quick extension method to allow for substring to
        /// run similar to that of a java/javascript type
        /// substring.
        /// </summary>
        /// <param name="theStringBuilder">the passed stringbuilder, SB</param>
        /// <param name="startIndex">the start of the substring</param>
        /// <param name="length">the length of the substring</param>
        /// <returns>the substring specified</returns>
        public static string Substring(this StringBuilder theStringBuilder, int startIndex, int length)
        {
            return theStringBuilder?.ToString(startIndex, length);
        }

        /// <summary>
        /// AreEqual checks to see if the values of the parameters passed in are the same.
        /// </summary>
        /// <param name="theStringBuilder">the passed stringbuilder, SB</param>
        /// <param name="compareString">a string to test with</param>
        /// <returns>a boolean value indicating if the two params passed are equal</returns>
        public static bool AreEqual(this StringBuilder theStringBuilder, string compareString)
        {
            // Compare each SB's length to see if they are the same
            // if not, return false immediately.
            if (theStringBuilder == null)
            {
                return compareString == null;
            }

            if (compareString == null)
            {
                return false;
            }

            int _sbLength = theStringBuilder.Length;
            if (_sbLength != compareString.Length) return false;

            // Loop through each index within both sb's and text compare
            // them with each other.  Continue to do so until false or
            // then equal the full length of the first string.
            // If all match then return true.
            for (int i = 0; i < _sbLength; i++)
            {
                if (theStringBuilder[i] != compareString[i])
                {
                    return false;
                }
            }

            return true;
        }

        public static bool IsStringAt(this StringBuilder haystack, string needle, int position)
        {
            if (haystack == null)
            {
                return needle == null;
            }
            else if (needle == null)
            {
                return false;
            }

            int _sbLength = haystack.Length;
            int _valueLength = needle.Length;

            if (_sbLength < _valueLength + position)
            {
                return false;
            }

            for (int i = 0; i < _valueLength; i++)
            {
                if (haystack[i + position] != needle[i])
                {
                    return false;
                }
            }

            return true;




        }

        /// <summary>
        /// https://stackoverflow.com/questions/1456937/stringbuilder-and-string-indexof
        /// KMP algorithm
        /// </summary>
        public static bool ContainsKmp(this StringBuilder haystack, string needle)
        {
            return (haystack.IndexOfKmp(needle) != -1);
        }

        public static int IndexOfKmp(this StringBuilder haystack, string needle)
        {
            if (haystack == null || needle == null)
                throw new ArgumentNullException();
            if (needle.Length == 0)
                return 0;//empty strings are everywhere!
            if (needle.Length == 1)//can't beat just spinning through for it
            {
                char c = needle[0];
                for (int idx = 0; idx != haystack.Length; ++idx)
                    if (haystack[idx] == c)
                        return idx;
                return -1;
            }
            int m = 0;
            int i = 0;
            int[] T = KmpTable(needle);
            while (m + i < haystack.Length)
            {
                if (needle[i] == haystack[m + i])
                {
                    if (i == needle.Length - 1)
                        return m;
                    ++i;
                }
                else
                {
                    m = m + i - T[i];
                    i = T[i] > -1 ? T[i] : 0;
                }
            }
            return -1;
        }

        private static int[] KmpTable(string sought)
        {
            int[] table = new int[sought.Length];
            int pos = 2;
            int cnd = 0;
            table[0] = -1;
            table[1] = 0;
            while (pos < table.Length)
                if (sought[pos - 1] == sought[cnd])
                    table[pos++] = ++cnd;
                else if (cnd > 0)
                    cnd = table[cnd];
                else
                    table[pos++] = 0;
            return table;
        }
    }
}
