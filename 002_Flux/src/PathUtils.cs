using System;

public class PathUtils
{
    /// <summary>
    /// Compares full paths with a trailing backslash added, so "C:\a\bc" is not treated as inside
    /// "C:\a". The comparison ignores case.
    /// </summary>
    public static bool IsSubPathOf(string path, string baseDirPath)
    {
        string normalizedPath = WithEnding(System.IO.Path.GetFullPath(path.Replace('/', '\\')), "\\");
        string normalizedBaseDirPath = WithEnding(System.IO.Path.GetFullPath(baseDirPath.Replace('/', '\\')), "\\");

        return normalizedPath.StartsWith(normalizedBaseDirPath, StringComparison.OrdinalIgnoreCase);
    }

    public static string WithEnding(string str, string ending)
    {
        if (str == null)
            return ending;

        string result = str;

        // Right() is 1-indexed, so include these cases
        // * Append no characters
        // * Append up to N characters, where N is ending length
        for (int i = 0; i <= ending.Length; i++)
        {
            // Adds the shortest tail of ending that completes it. For example, "dir" with "\\"
            // tries "dir", then "dir\\".
            string tmp = result + Right(ending, i);
            if (tmp.EndsWith(ending))
                return tmp;
        }

        return result;
    }

    /// <summary>Gets the rightmost <paramref name="length" /> characters from a string.</summary>
    /// <param name="value">The string to retrieve the substring from.</param>
    /// <param name="length">The number of characters to retrieve.</param>
    /// <returns>The substring.</returns>
    public static string Right(string value, int length)
    {
        if (value == null)
        {
            throw new ArgumentNullException("value");
        }
        if (length < 0)
        {
            throw new ArgumentOutOfRangeException("length", length, "Length is less than zero");
        }

        return (length < value.Length) ? value.Substring(value.Length - length) : value;
    }
}
