namespace BusinessLogic;

public static class DbSecurity
{
    private static readonly byte[] SqliteHeader = "SQLite format 3\0"u8.ToArray();

    /// <summary>
    /// True for a non-empty file that does not start with the plain SQLite header, which is how
    /// an encrypted database file looks.
    /// </summary>
    public static bool IsEncryptedPath(string path)
    {
        var header = new byte[SqliteHeader.Length];
        using var file = File.OpenRead(path);
        var read = file.ReadAtLeast(header, header.Length, throwOnEndOfStream: false);
        return read > 0 && !header.AsSpan(0, read).SequenceEqual(SqliteHeader);
    }
}
