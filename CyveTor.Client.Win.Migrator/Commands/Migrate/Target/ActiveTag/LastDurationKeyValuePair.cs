/*
 * Pairs a string key with a TimeSpan duration; both are set by the constructor and stay publicly
 * writable afterward.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastDurationKeyValuePair
    {
        public LastDurationKeyValuePair(string key, TimeSpan value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }

        public TimeSpan Value { get; set; }
    }
}
