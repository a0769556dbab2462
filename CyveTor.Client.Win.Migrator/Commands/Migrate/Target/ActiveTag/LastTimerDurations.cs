/*
 * Wraps a list of key and duration pairs, keeping the caller's list itself, so changes on either
 * side are shared.
 */
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastTimerDurations
    {
        public LastTimerDurations(List<LastDurationKeyValuePair> durationList)
        {
            DurationList = durationList;
        }
        public List<LastDurationKeyValuePair> DurationList { get; set; }
    }
}
