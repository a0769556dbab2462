using System;
using System.Globalization;

namespace CyveTor.Storage
{
    /// <summary>
    /// A 64-bit counter written as 16 hex digits, so its text sorts in its order; a new sequence
    /// starts at a random point.
    /// </summary>
    public class RandomSequence
    {
        private static readonly Random Random = new Random();

        private readonly ulong _value;

        private RandomSequence(ulong value)
        {
            _value = value;
        }

        /// <summary>
        /// Null or empty text starts a new sequence.
        /// </summary>
        public static RandomSequence Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                lock (Random)
                {
                    return new RandomSequence((ulong)Random.Next() << 16);
                }
            }
            return new RandomSequence(ulong.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }

        public RandomSequence Next()
        {
            return new RandomSequence(_value + 1);
        }

        public string Format()
        {
            return _value.ToString("x16", CultureInfo.InvariantCulture);
        }
    }
}
