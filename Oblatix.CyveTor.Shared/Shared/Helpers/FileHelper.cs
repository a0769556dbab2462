using System.IO;

namespace Oblatix.CyveTor.Shared.Helpers
{
    /// <summary>
    /// A downloaded file is blocked by the Zone.Identifier stream that marks where it came from.
    /// </summary>
    public static class FileHelper
    {
        private const string ZoneIdentifierStream = ":Zone.Identifier";

        public static bool IsBlocked(string path)
        {
            return File.Exists(path + ZoneIdentifierStream);
        }

        public static void Unblock(string path)
        {
            File.Delete(path + ZoneIdentifierStream);
        }
    }
}
