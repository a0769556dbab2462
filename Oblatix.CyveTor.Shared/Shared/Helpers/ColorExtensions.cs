using System.Globalization;

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class ColorExtensions
    {
        /// <summary>
        /// An ARGB colour number as "#RRGGBB"; the alpha byte is dropped.
        /// </summary>
        public static string ToRgbString(this int argb)
        {
            return string.Format("#{0:X6}", argb & 0xFFFFFF);
        }

        /// <summary>
        /// The old database keeps colours as the ARGB number in text; null stays null.
        /// </summary>
        public static string ToRgbString(this string argb)
        {
            return argb == null ? null : int.Parse(argb, CultureInfo.InvariantCulture).ToRgbString();
        }
    }
}
