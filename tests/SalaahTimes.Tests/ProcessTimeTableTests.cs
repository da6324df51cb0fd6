using System;
using System.Collections.Generic;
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
            var masjid = new Masjid("ID") { TimeTables = new Dictionary<string, TimeTable>() };
            var date = new DateTime(2027, 1, 15, 13, 0, 0);

            TimeTable notFound = process.TryAddTimeTableNotFound(masjid, date);

            Assert.True(notFound.NotFound);
            Assert.Same(notFound, process.GetTimetable(masjid, date.AddDays(10)));
            Assert.Null(process.GetDay(notFound, date));
            Assert.Null(process.TryAddTimeTableNotFound(masjid, date.AddDays(-10)));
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
            TimeTable timeTable = process.TryAddTimeTableNotFound(masjids["M1"], time);

            preProcess.PreProcessPrayers(preProcess.LoadAndValidateTimeTableXml(
                PreProcessTimeTableTests.WriteTimeTable(@"masjidId=""M1""", "December", day)), ref masjids);

            Assert.Same(timeTable, process.GetTimetable(masjids["M1"], time));
            Assert.False(timeTable.NotFound);
            Assert.Equal(new DateTime(2026, 12, 10), process.GetDay(timeTable, time).Date);
            Assert.Null(process.GetDay(timeTable, time.AddDays(1)));
        }
    }
}
