using System;
using System.Collections.Generic;
using SalaahTimes.AppCode.Enums;
using SalaahTimes.Helper;

namespace SalaahTimes.AppCode.Serialised
{
	/// <summary>
	/// Masjid
	/// </summary>
	public class Masjid
	{
		public String MasjidId { get; set; }
		public String Name { get; set; }
		public String Street { get; set; }
		public String Locality { get; set; }
		public String Town { get; set; }
		public String PostCode { get; set; }
		public String Country { get; set; }
		public String Telephone { get; set; }
		public String Website { get; set; }
		public String Frequency { get; set; }
		public Dictionary<String, TimeTable> TimeTables { get; set; }

		public Masjid(String Id)
		{
			MasjidId = Id;
		}
	}

	/// <summary>
	/// Time Table (year, month)
	/// </summary>
	public class TimeTable
	{
		public String TimeTableId { get; set; }
		public int Year { get; set; }
		public String Month { get; set; }
		public Dictionary<DateTime, Day> Days { get; set; }

		public TimeTable(String timeTableId, String month, int year)
		{
			this.TimeTableId = timeTableId;
			this.Month = month;
			this.Year = year;
		}
	}

	/// <summary>
	/// Day (day, times)
	/// </summary>
	public class Day
	{
		public String DayId { get; set; }
		public DateTime Date { get; set; }
		public Dictionary<EventTypes, Event> Events { get; set; }

		public Day(String dayId, DateTime date)
		{
			this.DayId = dayId;
			this.Date = date;
		}
		public override string ToString()
		{
			return Common.GetDate(this.Date);
		}
	}

	/// <summary>
	/// Event (start, jamat)
	/// </summary>
	public class Event
	{
		public int Id { get; set; }
		public String Name { get; set; }
		public EventTypes Type { get; set; }
		public DateTime Start { get; set; }
		public DateTime? Jamat { get; set; }
		public bool StartSameAsJamat { get; set; }
		public bool HideStart { get; set; }

		public String StartString
		{
			get { return Common.GetDateTime(this.Start); }
		}
		public String JamatString
		{
			get { return this.Jamat != null ? Common.GetDateTime(this.Jamat.Value) : ""; }
		}
		public bool IsPrayer { get { return this.Type != EventTypes.OpensEvents && this.Type != EventTypes.Hadith && this.Type != EventTypes.Message; } }
		public bool IsTimed { get { return this.Type != EventTypes.Hadith && this.Type != EventTypes.Message; } }
		public event EventHandler EventChanged;
	}



}
