/*
 * Tests ProcessTimeTable: how it finds a masjid's month timetable and day, how it marks a missing
 * month with a NotFound placeholder, and how it checks the XML it builds for display against
 * Prayers.dtd. The second test uses PreProcessTimeTableTests' file helpers, so loading and lookup
 * are checked together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using SalaahTimes.AppCode;
using SalaahTimes.AppCode.Serialised;
using Xunit;

namespace SalaahTimes.Tests
{
    public class ProcessTimeTableTests
    {
        [Fact]
        public void MarksAMonthWithoutTimetableAsNotFound()
        {
            var process = new ProcessTimeTable();
            // The empty TimeTables dictionary means no month has an entry yet.
            var masjid = new Masjid("ID") { TimeTables = new Dictionary<string, TimeTable>() };
            var date = new DateTime(2027, 1, 15, 13, 0, 0);

            // Adds a NotFound placeholder for January 2027.
            TimeTable notFound = process.TryAddTimeTableNotFound(masjid, date);

            Assert.True(notFound.NotFound);
            // Adding 10 days gives January 25, still the same month, so the same placeholder is
            // returned.
            Assert.Same(notFound, process.GetTimetable(masjid, date.AddDays(10)));
            Assert.Null(process.GetDay(notFound, date));
            // January 5 falls in a month that already has an entry, so no second placeholder is
            // added and the result is null.
            Assert.Null(process.TryAddTimeTableNotFound(masjid, date.AddDays(-10)));
            // February has no entry at all, so the lookup gives null.
            Assert.Null(process.GetTimetable(masjid, date.AddMonths(1)));
        }

        [Fact]
        public void LoadingAMonthMarkedNotFoundFindsItsDays()
        {
            var preProcess = new PreProcessTimeTable();
            var process = new ProcessTimeTable();
            var masjids = new Dictionary<string, Masjid>();
            string day = PreProcessTimeTableTests.Day(10, @"<start hour=""17"" minute=""30"" />");
            preProcess.PreProcessPrayers(preProcess.LoadAndValidateTimeTableXml(
                PreProcessTimeTableTests.WriteTimeTable(@"masjidId=""M1""", "November", day)), ref masjids);
            var time = new DateTime(2026, 12, 10, 18, 0, 0);
            // November is loaded for M1 first, then a placeholder is made for December, the month
            // of the time.
            TimeTable timeTable = process.TryAddTimeTableNotFound(masjids["M1"], time);

            // Loading December with the same masjidId fills that placeholder.
            preProcess.PreProcessPrayers(preProcess.LoadAndValidateTimeTableXml(
                PreProcessTimeTableTests.WriteTimeTable(@"masjidId=""M1""", "December", day)), ref masjids);

            // The explicit masjidId keys both loads to one masjid, named M1.
            Masjid masjid = Assert.Single(masjids.Values);
            Assert.Equal("M1", masjid.MasjidId);
            Assert.True(masjid.TimeTables[new MonthYear(2026, 11).ToString()].Days.ContainsKey(new DateTime(2026, 11, 10)));
            // The same instance proves the December load reused the placeholder, with NotFound
            // cleared, instead of replacing it.
            Assert.Same(timeTable, process.GetTimetable(masjid, time));
            Assert.False(timeTable.NotFound);
            Assert.Equal(new DateTime(2026, 12, 10), process.GetDay(timeTable, time).Date);
            // December 11 is not in the file, so there is no day for it.
            Assert.Null(process.GetDay(timeTable, time.AddDays(1)));
        }

        /// <summary>
        /// Builds a Times root whose DOCTYPE names Prayers.dtd, with every required attribute set
        /// to an empty string, wrapping the given Day or Error elements.
        /// </summary>
        private static XDocument Times(params object[] days)
        {
            var attributes = new List<XAttribute>();
            foreach (string name in new[] { "Day", "Date", "Month", "Year", "MonthH", "YearH", "Masjid", "Street",
                "Locality", "Town", "PostCode", "Country", "Telephone", "Frequency", "Website" })
            {
                attributes.Add(new XAttribute(name, ""));
            }
            return new XDocument(new XDocumentType("Times", null, "Prayers.dtd", null), new XElement("Times", attributes, days));
        }

        [Fact]
        public void ValidatesTheDisplayedDaysAgainstPrayersDtd()
        {
            var process = new ProcessTimeTable();
            // ValidateXml is a private instance method, so it is reached by reflection.
            MethodInfo validateXml = typeof(ProcessTimeTable).GetMethod("ValidateXml", BindingFlags.NonPublic | BindingFlags.Instance);
            // with no base address the program finds Prayers.dtd in its working folder, beside the exe
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // A valid document: one Day with two Prayer elements, where Sunrise has a Start and no
            // Jamat, plus an Error element for the next day.
            XDocument prayers = Times(
                new XElement("Day", new XAttribute("Date", "Today"), new XAttribute("Hijri", "-"), new XAttribute("Tooltip", "Thu 10 Dec 2026 (-)"),
                    new XElement("Prayer", new XAttribute("Name", "Fajr"), new XAttribute("Id", 0), new XAttribute("StartSameAsJamat", "Yes"),
                        new XElement("Start", "06:10"), new XElement("Jamat", "06:10")),
                    new XElement("Prayer", new XAttribute("Name", "Sunrise"), new XAttribute("Id", 1), new XElement("Start", "07:55"))),
                new XElement("Error", new XAttribute("Date", "Tomorrow"), new XAttribute("Tooltip", "Fri 11 Dec 2026"), new XAttribute("Text", "Timetable not found.")));

            // The document is valid only if this call returns without an exception.
            validateXml.Invoke(process, new object[] { prayers });
            XmlDocument bound = process.BindXml(prayers);
            // After BindXml, the Id of the second prayer is selected as an XmlAttribute node.
            Assert.IsType<XmlAttribute>(bound.SelectSingleNode("/Times/Day/Prayer[2]/@Id"));

            // Holds a Prayer with no Start child, which Prayers.dtd is expected to reject.
            XDocument noStart = Times(new XElement("Day", new XAttribute("Date", "Today"), new XAttribute("Hijri", "-"), new XAttribute("Tooltip", "-"),
                new XElement("Prayer", new XAttribute("Name", "Fajr"), new XAttribute("Id", 0))));
            // Reflection wraps the validation exception in TargetInvocationException, so the test
            // checks that the inner exception's message names Prayer.
            var error = Assert.Throws<TargetInvocationException>(() => validateXml.Invoke(process, new object[] { noStart }));
            Assert.Contains("Prayer", error.InnerException.Message);
        }
    }
}
