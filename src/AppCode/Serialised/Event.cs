/*
 * Holds one day's timetable entry: its type, a start time and an optional jamat time, each placed
 * on the day's date and shown as 24-hour strings. Call SetStart before SetJamat, because where a
 * time lands depends on the current start.
 */
using System;
using SalaahTimes.AppCode.Enums;

namespace SalaahTimes.AppCode.Serialised
{
    public class Event
    {
        public Day Day { get; protected set; }
        public EventTypes Type { get; set; }
        public string Name { get { return Type.ToString(); } }

        public DateTime Start { get; private set; }
        public string StartString { get { return Start.ToString("HH:mm"); } }

        public DateTime? Jamat { get; private set; }
        public string JamatString { get { return Jamat.HasValue ? Jamat.Value.ToString("HH:mm") : ""; } }

        public bool StartSameAsJamat { get { return Jamat.HasValue && Start == Jamat.Value; } }
        public bool IsPrayer { get { return Type != EventTypes.Sehri && Type != EventTypes.Sunrise; } }

        public int Id { get; set; }

        public Event(EventTypes type, Day day)
        {
            Type = type;
            Day = day;
        }

        protected DateTime SetTime(TimeSpan time)
        {
            var date = Day.Date.Date;
            // A time earlier than the start's time of day rolls to the next date, so a start of
            // 23:50 and a jamat of 00:10 puts the jamat on the following day. Before any start is
            // set, Start is midnight, so the first start stays on the day.
            if (time < Start.TimeOfDay) { date = date.AddDays(1); }
            return date.Add(time);
        }
        public void SetStart(TimeSpan time)
        {
            Start = SetTime(time);
        }
        public void SetJamat(TimeSpan time)
        {
            Jamat = SetTime(time);
        }

        public override string ToString()
        {
            return String.Format("{0}: {1}, {2}", Name, StartString, JamatString);
        }
    }
}
