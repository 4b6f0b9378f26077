namespace Welteria
{
    public static class StringExtensionMethods
    {
        /// <summary>
        /// Makes text usable as one file or folder name: characters that Windows or this platform
        /// refuse in a name (\ / : * ? " &lt; &gt; | and control characters) become '_'.
        /// </summary>
        public static string SanitisePath(this string text)
        {
            if (text == null)
            {
                return null;
            }
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] < ' ' || "\\/:*?\"<>|".IndexOf(chars[i]) >= 0)
                {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }
    }
}
