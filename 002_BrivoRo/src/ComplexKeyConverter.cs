using System;

internal class ComplexKeyConverter {
    const string Sentinel = "&SENTINEL&";

    /// <summary>
    /// A text that already holds the sentinel will turn into delimiters when desanitised.
    /// </summary>
    public static string Sanitize(string str, Char delimiter) {
        // If no delimiter, sanitation is worthless
        if (!str.Contains(delimiter)) {
            return str;
        }
        // Switching out the delimiter and the sentinel symbol
        return str.Replace(delimiter.ToString(), Sentinel);
    }

    public static string Desanitize(string str, Char delimiter) {
        if (!str.Contains(Sentinel)) {
            return str;
        }
        return str.Replace(Sentinel, delimiter.ToString());
    }
}
