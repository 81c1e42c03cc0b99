using System;
using System.IO;

namespace ObtaTro.Utils;

public static class PathHelper
{
    private const string ExtendedPathPrefix = @"\\?\";
    private const string UncPathPrefix = @"\\";
    private const string UncExtendedPrefixToInsert = @"?\UNC\";

    public static string AddExtendedPathPrefix(string path)
    {
        // Extended paths come back untouched, and so do relative ones, since the prefix turns off
        // normalization.
        if (IsExtended(path) || IsPathRelative(path))
            return path;

        // "\\server\share" becomes "\\?\UNC\server\share"; the insert goes after the two leading
        // slashes.
        if (path.StartsWith(UncPathPrefix, StringComparison.OrdinalIgnoreCase))
            return path.Insert(2, UncExtendedPrefixToInsert);

        // "C:\temp" becomes "\\?\C:\temp".
        return ExtendedPathPrefix + path;
    }

    private static bool IsExtended(string path)
    {
        return path != null && path.StartsWith(ExtendedPathPrefix, StringComparison.Ordinal);
    }

    /// <summary>
    /// Fixed means "X:\" or a double leading slash; "C:foo" and "\foo" count as relative.
    /// </summary>
    private static bool IsPathRelative(string path)
    {
        if (path.Length < 2)
        {
            // It isn't fixed, it must be relative.  There is no way to specify a fixed
            // path with one character (or less).
            return true;
        }

        if (IsDirectorySeperator(path[0]))
        {
            // There is no valid way to specify a relative path with two initial slashes
            return !IsDirectorySeperator(path[1]);
        }

        // The only way to specify a fixed path that doesn't begin with two slashes
        // is the drive, colon, slash format- i.e. C:\
        return !((path.Length >= 3)
            && (path[1] == Path.VolumeSeparatorChar)
            && IsDirectorySeperator(path[2]));
    }

    private static bool IsDirectorySeperator(char c)
    {
        return c == Path.DirectorySeparatorChar || c == Path.AltDirectorySeparatorChar;
    }
}
