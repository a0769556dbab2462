namespace ConsoleApplication1
{
    /// <summary>
    /// Exists only so StringCipher compiles: it decodes nothing and holds no text.
    /// </summary>
    internal static class StringTable
    {
        internal static string GetString(int id)
        {
            return string.Empty;
        }
    }
}
