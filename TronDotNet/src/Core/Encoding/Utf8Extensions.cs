namespace TronDotNet.Core.Encoding
{
    internal static class Utf8Extensions
    {
        internal static byte[] ToUtf8Bytes(this string s) => System.Text.Encoding.UTF8.GetBytes(s);

        internal static string FromUtf8Bytes(this byte[] s) => System.Text.Encoding.UTF8.GetString(s);
    }
}
