namespace MelveVo.Plugin.Misc.BrotliCompression.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Compare current string to the ignored urls
        /// </summary>
        /// <param name="url">URL to check</param>
        /// <param name="ignoredUrls">Ignored URLs, one per line</param>
        /// <returns></returns>
        public static bool IsIgnoredUrl(this string url, string ignoredUrls)
        {
            if (string.IsNullOrEmpty(ignoredUrls))
                return false;

            url = url.TrimStart('~');
            // reading ignored urls line by line
            using StringReader reader = new StringReader(ignoredUrls);
            while (reader.ReadLine() is { } readLine)
            {
                readLine = readLine.TrimStart('~').Trim();

                if (string.IsNullOrWhiteSpace(readLine) || readLine.StartsWith("#"))
                    continue;

                if (readLine.EndsWith("*"))
                {
                    // do wildcard matching instead
                    readLine = readLine.TrimEnd('*').Trim();
                    if (url.StartsWith(readLine, StringComparison.InvariantCultureIgnoreCase))
                        return true;
                }
                else if (String.Equals(readLine, url, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Get the language from string value
        /// </summary>
        /// <param name="locale"></param>
        /// <returns></returns>
        public static string GetLanguage(this string locale)
        {
            if (string.IsNullOrEmpty(locale))
                return string.Empty;

            int index = locale.IndexOf('-');

            if (index > 0)
                return locale.Substring(0, index);

            return locale;
        }
    }
}
