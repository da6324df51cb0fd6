/*
 * Holds the loaded timetable data: a TimeTable covers one month and maps midnight dates to Day
 * objects, each holding at most one Event per EventTypes value. MonthYear wraps a DateTime and
 * renders as abbreviated month name plus year, the string the processing classes use as the
 * timetable key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SalaahTimes.AppCode.Serialised
{
    public class Day
    {
        public DateTime Date { get; set; }
        public Dictionary<Enums.EventTypes, Event> Events { get; set; }
        public Day(DateTime date)
        {
            Date = date;
        }

        public override string ToString()
        {
            // Throws NullReferenceException when Events was never assigned.
            return string.Format("{0}: {1} prayers & {2} events", Date.ToString("ddd dd MMM yyyy"), Events.Count, Events.Count);
        }
    }

    public class TimeTable
    {
        public MonthYear MonthYear { get; set; }
        public bool NotFound { get; set; }
        public Dictionary<DateTime, Day> Days { get; set; }
        public TimeTable(DateTime date)
        {
            MonthYear = new MonthYear(date.Year, date.Month);
        }
        public TimeTable(int year, int month)
        {
            MonthYear = new MonthYear(year, month);
        }

        public TimeTable(MonthYear monthYear)
        {
            MonthYear = monthYear;
        }

        public override string ToString()
        {
            return MonthYear.ToString() + ": " + Days.Count + " days";
        }
    }

    public class MonthYear
    {
        private DateTime Date { get; set; }
        public int Year { get { return Date.Year; } }
        public int Month { get { return Date.Month; } }
        private string MonthNameShort { get { return Date.ToString("MMM"); } }
        private string MonthName { get { return Date.ToString("MMMM"); } }

        /// <summary>
        /// Keeps the full DateTime, but only Year and Month are read, so any day in a month gives
        /// the same key.
        /// </summary>
        public MonthYear(DateTime dateTime)
        {
            Date = dateTime;
        }
        public MonthYear(int year, int month)
        {
            Date = new DateTime(year, month, 1);
        }
        public MonthYear(int year, string month)
        {
            // DateTime.Parse uses the current culture, so the month name must be in that culture's
            // language, e.g. "March".
            Date = DateTime.Parse("1 " + month + " " + year);
        }
        public override string ToString()
        {
            // "MMM" is culture dependent, so keys depend on the current culture as well.
            return MonthNameShort + " " + Year;
        }
    }
}
