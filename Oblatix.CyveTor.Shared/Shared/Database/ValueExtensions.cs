using System;

namespace Oblatix.CyveTor.Shared.Database
{
    /// <summary>
    /// Converts a column value read by EnumerateValues.
    /// </summary>
    public static class ValueExtensions
    {
        public static int AsInt32(this object value)
        {
            return Convert.ToInt32(value);
        }

        /// <summary>
        /// A null column gives null.
        /// </summary>
        public static string AsString(this object value)
        {
            return value is DBNull ? null : Convert.ToString(value);
        }

        public static bool AsBoolean(this object value)
        {
            return Convert.ToBoolean(value);
        }
    }
}
