/*
 * Holds one mosque's address and contact details plus its timetables keyed by month-year text, and
 * offers a static helper that builds an id from a name and a postcode.
 */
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

		public Masjid(String id)
		{
			MasjidId = id;
		}

		/// <summary>
		/// Joins the name and postcode with an underscore, removes spaces and upper-cases the
		/// result: "Al Noor" and "AB1 2CD" give "ALNOOR_AB12CD".
		/// </summary>
		public static String GetMasjidId(String name, String postCode)
		{
			return (name + "_" + postCode).Replace(" ", "").ToUpper();
		}

		/// <summary>
		/// The constructor does not set TimeTables, so it must be assigned before this call;
		/// Dictionary.Add throws if that month-year key already exists.
		/// </summary>
		public void AddTimetable(TimeTable timeTable)
		{
			TimeTables.Add(timeTable.MonthYear.ToString(), timeTable);
		}
	}




}
