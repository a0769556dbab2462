using System;

namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// A calendar day; its int form is yyyyMMdd, e.g. 2017-01-05 gives 20170105.
    /// </summary>
    public struct Date
    {
        private readonly DateTime _date;

        public Date(DateTime dateTime)
        {
            _date = dateTime.Date;
        }

        public static explicit operator int(Date date)
        {
            return date._date.Year * 10000 + date._date.Month * 100 + date._date.Day;
        }
    }
}
