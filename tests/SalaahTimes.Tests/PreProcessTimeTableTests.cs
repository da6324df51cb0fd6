/*
 * Tests that PreProcessTimeTable loads a timetable file, validates it against its DTD and fills
 * the Masjid, TimeTable, Day and Event dictionaries. Each test writes a small XML file and its DTD
 * into a fresh temp folder, loads it, then passes the result to PreProcessPrayers with a shared
 * masjid dictionary. WriteTimeTable and Day are internal static so that ProcessTimeTableTests can
 * build its files the same way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.Schema;
using SalaahTimes.AppCode;
using SalaahTimes.AppCode.Enums;
using SalaahTimes.AppCode.Serialised;
using Xunit;

namespace SalaahTimes.Tests
{
    public class PreProcessTimeTableTests
    {
        /// <summary>
        /// Declares what a timetable file must hold: fajr, zohar, asar, magrib and esha are
        /// required in that order inside each day, while sehri, sunrise and eid are optional.
        /// </summary>
        private const string Dtd = @"<!ELEMENT timetable (day+)>
<!ATTLIST timetable masjidId CDATA #IMPLIED masjid CDATA #REQUIRED postcode CDATA #REQUIRED street CDATA #IMPLIED
  locality CDATA #IMPLIED town CDATA #IMPLIED country CDATA #IMPLIED tel CDATA #IMPLIED freq CDATA #IMPLIED
  website CDATA #IMPLIED month CDATA #REQUIRED monthH CDATA #REQUIRED year CDATA #REQUIRED yearH CDATA #REQUIRED>
<!ELEMENT day (sehri?, fajr, sunrise?, eid?, zohar, asar, magrib, esha)>
<!ATTLIST day date CDATA #REQUIRED hijri CDATA #REQUIRED>
<!ELEMENT sehri (start)> <!ELEMENT fajr (start, jamat?)> <!ELEMENT sunrise (start)> <!ELEMENT eid (start, jamat?)>
<!ELEMENT zohar (start, jamat?)> <!ELEMENT asar (start, jamat?)> <!ELEMENT magrib (start, jamat?)> <!ELEMENT esha (start, jamat?)>
<!ELEMENT start EMPTY> <!ATTLIST start hour CDATA #REQUIRED minute CDATA #REQUIRED>
<!ELEMENT jamat EMPTY> <!ATTLIST jamat hour CDATA #REQUIRED minute CDATA #REQUIRED>";

        /// <summary>
        /// Holds four of the five required prayers and leaves out esha, so that each Day call
        /// supplies its own esha. Asar and magrib have no jamat.
        /// </summary>
        private const string Prayers = @"<fajr><start hour=""6"" minute=""10"" /><jamat hour=""6"" minute=""45"" /></fajr>
<zohar><start hour=""12"" minute=""5"" /><jamat hour=""12"" minute=""30"" /></zohar>
<asar><start hour=""13"" minute=""50"" /></asar><magrib><start hour=""15"" minute=""55"" /></magrib>";

        internal static string WriteTimeTable(string masjidId, string month, string days)
        {
            // A new GUID folder on every call keeps tests from reading each other's files.
            string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(directory);
            // The DTD is written beside the XML because the DOCTYPE names it only by the relative
            // name "Timetable.dtd".
            File.WriteAllText(Path.Combine(directory, "Timetable.dtd"), Dtd);
            string path = Path.Combine(directory, month + ".xml");
            // masjidId is raw attribute text placed inside the tag, such as masjidId="M1", or an
            // empty string to leave the attribute out. The month name is used both as the file
            // name and as the month attribute.
            File.WriteAllText(path, @"<?xml version=""1.0""?><!DOCTYPE timetable SYSTEM ""Timetable.dtd"">
<timetable " + masjidId + @" masjid=""Central Masjid"" postcode=""AB1 2CD"" town=""Town"" month=""" + month
                + @""" monthH=""Jumada"" year=""2026"" yearH=""1448"">" + days + "</timetable>");
            return path;
        }

        internal static string Day(int date, string esha)
        {
            // date is the day of the month. Every day gets the same hijri value and the same
            // shared prayers.
            return "<day date=\"" + date + "\" hijri=\"1\">" + Prayers + "<esha>" + esha + "</esha></day>";
        }

        [Fact]
        public void LoadsAMonthIntoItsMasjid()
        {
            var preProcess = new PreProcessTimeTable();
            var masjids = new Dictionary<string, Masjid>();
            // On day 1 esha starts at 23:50 and its jamat reads 00:10, which is earlier than the
            // start. Day 2 has an esha start only.
            string days = Day(1, @"<start hour=""23"" minute=""50"" /><jamat hour=""0"" minute=""10"" />")
                + Day(2, @"<start hour=""17"" minute=""30"" />");

            preProcess.PreProcessPrayers(preProcess.LoadAndValidateTimeTableXml(WriteTimeTable("", "December", days)), ref masjids);

            // With no masjidId attribute in the file, the dictionary key comes from
            // Masjid.GetMasjidId, built from the masjid name and postcode.
            Masjid masjid = masjids[Masjid.GetMasjidId("Central Masjid", "AB1 2CD")];
            Assert.Equal("Town", masjid.Town);
            // The month attribute "December" and year 2026 become the key MonthYear(2026, 12).
            TimeTable timeTable = masjid.TimeTables[new MonthYear(2026, 12).ToString()];
            Assert.Equal(2, timeTable.Days.Count);
            Dictionary<EventTypes, Event> events = timeTable.Days[new DateTime(2026, 12, 1)].Events;
            // There are 5 events: fajr, zohar, asar, magrib and esha. The file has no sehri,
            // sunrise or eid elements, so none are added.
            Assert.Equal(5, events.Count);
            Assert.Equal(new DateTime(2026, 12, 1, 6, 10, 0), events[EventTypes.Fajr].Start);
            Assert.Equal(new DateTime(2026, 12, 1, 6, 45, 0), events[EventTypes.Fajr].Jamat);
            Assert.Null(events[EventTypes.Asar].Jamat);
            // a jamat that reads earlier than its start falls on the next day
            Assert.Equal(new DateTime(2026, 12, 2, 0, 10, 0), events[EventTypes.Esha].Jamat);
        }

        [Fact]
        public void RejectsAMissingOrInvalidFile()
        {
            var preProcess = new PreProcessTimeTable();
            // The day lacks the esha element the DTD requires, so the file exists but fails
            // validation.
            string path = WriteTimeTable("", "December", "<day date=\"1\" hijri=\"1\">" + Prayers + "</day>");

            // Jan27.xml is never written, and loading a missing file returns null rather than
            // throwing.
            Assert.Null(preProcess.LoadAndValidateTimeTableXml(Path.Combine(Path.GetDirectoryName(path), "Jan27.xml")));
            // ThrowsAny also accepts types derived from XmlSchemaException.
            Assert.ThrowsAny<XmlSchemaException>(() => preProcess.LoadAndValidateTimeTableXml(path));
        }
    }
}
