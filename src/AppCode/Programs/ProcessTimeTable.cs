/*
 * Builds the XML shown for a chosen date from the in-memory timetables: yesterday's Esha, then
 * every event of the given day, then every event of the next day, all inside a Times root that
 * declares Prayers.dtd. Refresh builds this document and then re-parses it with DTD validation, so
 * a tree that breaks the DTD throws before it is returned. While building, each shown Event is
 * appended to the caller's displayedEvents list and numbered in document order through a shared
 * counter. A month missing from the masjid is recorded as not found, MainWindow.Instance is asked
 * to reload, and the day is then rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SalaahTimes.AppCode.Serialised;
using SalaahTimes.Helper;
using SalaahTimes.AppCode.Enums;

namespace SalaahTimes.AppCode
{
    public class ProcessTimeTable
    {
        public ProcessTimeTable()
        {
        }

        /// <summary>
        /// currentDay receives the Day for date, or null when that date is not in a loaded
        /// timetable.
        /// </summary>
        internal XDocument Refresh(Dictionary<string, Masjid> masjids, string masjidId, DateTime date,
            ref Day currentDay, ref List<Event> displayedEvents)
        {
            XDocument prayerTimes = CreateEvents(date, ref currentDay, ref displayedEvents);

            ValidateXml(prayerTimes);

            return prayerTimes;
        }

        private void ValidateXml(XDocument prayers)
        {
            XmlTextReader xmlTextReader = null;
            XmlReader xmlValidatingReader = null;
            try
            {
                XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
                xmlReaderSettings.DtdProcessing = DtdProcessing.Parse;
                xmlReaderSettings.ValidationType = ValidationType.DTD;
                // The tree is turned into text and read back so that its DOCTYPE is processed; the
                // XmlUrlResolver on the text reader is what loads Prayers.dtd.
                xmlTextReader = new XmlTextReader(new System.IO.StringReader(prayers.ToString()));
                xmlTextReader.XmlResolver = new XmlUrlResolver();
                xmlValidatingReader = XmlReader.Create(xmlTextReader, xmlReaderSettings);
                // The loaded document is discarded; this load exists only to run validation.
                XDocument.Load(xmlValidatingReader);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                xmlTextReader.Close();
                xmlValidatingReader.Close();
            }
        }

        /// <summary>
        /// Converts the LINQ tree into an XmlDocument by streaming it through an XmlReader.
        /// </summary>
        internal XmlDocument BindXml(XDocument prayers)
        {
            XmlDocument xmlDocument = new XmlDocument();
            using (XmlReader xmlReader = prayers.CreateReader())
            {
                xmlDocument.Load(xmlReader);
                return xmlDocument;
            }
        }

        #region Create Tree

        private XDocument CreateEvents(DateTime date, ref Day currentDay, ref List<Event> displayedEvents)
        {
            Masjid masjid = MainWindow.Instance.GetMasjid();
            List<XElement> xDays = new List<XElement>();
            // The counter is shared across all three days, so Ids continue across them; e.g. when
            // yesterday's Esha is present it gets Id 0 and today's first event gets Id 1.
            int eventNum = 0;
            // The calls run in date order, so the Day elements appear as yesterday, today,
            // tomorrow.
            CreateDay(masjid, ref xDays, date.AddDays(-1), ref displayedEvents, ref eventNum, true);
            currentDay = CreateDay(masjid, ref xDays, date, ref displayedEvents, ref eventNum);
            CreateDay(masjid, ref xDays, date.AddDays(1), ref displayedEvents, ref eventNum);

            XDocument prayerTimes = new XDocument(
                new XDocumentType("Times", null, "Prayers.dtd", null),
                new XElement("Times",
                    new XAttribute("Day", Common.GetDay(date)),
                    new XAttribute("Date", Common.GetDate(date)),
                    new XAttribute("Month", date.Month),
                    new XAttribute("Year", date.Year),
                    new XAttribute("MonthH", 1),
                    new XAttribute("YearH", ""),
                    new XAttribute("Masjid", masjid.Name),
                    new XAttribute("Street", masjid.Street),
                    new XAttribute("Locality", masjid.Locality),
                    new XAttribute("Town", masjid.Town),
                    new XAttribute("PostCode", masjid.PostCode),
                    new XAttribute("Country", masjid.Country),
                    new XAttribute("Telephone", masjid.Telephone),
                    new XAttribute("Frequency", masjid.Frequency),
                    new XAttribute("Website", masjid.Website),
                    xDays
                )
            );

            return prayerTimes;
        }

        /// <summary>
        /// Appends one element to days for each top-level call: a Day element when the date is in a
        /// found timetable, otherwise an Error element with a message. It returns the Day, or null
        /// when none was found.
        /// </summary>
        private Day CreateDay(Masjid masjid, ref List<XElement> days, DateTime date,
            ref List<Event> displayedEvents, ref int eventNum, bool isYesterdayEsha = false)
        {
            Day _day = null;
            XElement xDay = null;
            string errorMsg = "";
            TimeTable timetable = GetTimetable(masjid, date);
            if (timetable != null && !timetable.NotFound)
            {
                _day = GetDay(timetable, date);
                if (_day != null)
                {
                    // there are no hijri values available to be getting with time yet!
                    xDay = new XElement("Day",
                                    new XAttribute("Date", GetDateText(date)),
                                    new XAttribute("Hijri", "-"),
                                    new XAttribute("Tooltip", string.Format("{0} ({1})", GetDateText(date, true), "-")),
                                    CreateEvents(_day.Events.Values.ToArray(), ref displayedEvents, ref eventNum, isYesterdayEsha)
                                );
                }
                else
                {
                    errorMsg = "Date not found in Timetable.";
                }
            }
            else
            {
                // The unknown month is first recorded as not found, then the window reloads data
                // for the date and the method retries with the masjid fetched again. When that
                // masjid holds the NotFound entry, the retry takes the error branch instead of
                // recursing again.
                if (timetable == null)
                {
                    timetable = TryAddTimeTableNotFound(masjid, date);
                    MainWindow.Instance.JustReload(date);
                    return CreateDay(MainWindow.Instance.GetMasjid(), ref days, date, ref displayedEvents, ref eventNum, isYesterdayEsha);
                }
                else if (timetable.NotFound)
                {
                    errorMsg = "Timetable not found.";
                }
            }

            if (xDay == null)
            {
                xDay = CreateDayNotFound(date, errorMsg);
            }

            // Every path reaching here adds exactly one Day or Error element.
            days.Add(xDay);

            return _day;
        }

        /// <summary>
        /// Events come out in the order the Events dictionary enumerates them. For yesterday only
        /// Esha passes; for the other days every event is kept.
        /// </summary>
        private List<XElement> CreateEvents(Event[] items, ref List<Event> displayedEvents, ref int eventNum, bool isYesterdayEsha)
        {
            List<XElement> xEvents = new List<XElement>();
            foreach (Event item in items)
            {
                // for the previous day only Esha is shown
                if (isYesterdayEsha && item.Type != EventTypes.Esha)
                {
                    continue;
                }

                displayedEvents.Add(item);
                xEvents.Add(CreateEvent(item, ref eventNum));
            }
            return xEvents;
        }

        private XElement CreateEvent(Event item, ref int eventNum)
        {
            XElement xStart = CreateTime(item, "Start", item.Start);
            // With no jamat time this is null, and XElement skips null content, so the Jamat
            // element is left out.
            XElement xJamat = item.Jamat == null ? null : CreateTime(item, "Jamat", item.Jamat.Value);

            // The Id is written back onto the Event so that the displayed item and its Prayer
            // element carry the same number.
            item.Id = eventNum;
            eventNum = eventNum + 1;
            return new XElement("Prayer",
                                    new XAttribute("Name", item.Name),
                                    new XAttribute("Id", item.Id),
                                    item.StartSameAsJamat ? new XAttribute("StartSameAsJamat", "Yes") : null,
                                    xStart,
                                    xJamat
                                );
        }

        private XElement CreateTime(Event timedEvent, string timeItem, DateTime time)
        {
            // Uses the 24-hour clock, e.g. 5:07 pm becomes "17:07".
            return new XElement(timeItem, time.ToString("HH:mm"));
        }
        #endregion

        #region Retrieve Element

        /// <summary>
        /// The key must match the MonthYear text used when the timetable was added;
        /// masjid.TimeTables must already be set.
        /// </summary>
        internal TimeTable GetTimetable(Masjid masjid, DateTime date)
        {
            string key = new MonthYear(date).ToString();
            TimeTable timeTable = null;
            if (masjid.TimeTables.ContainsKey(key))
            {
                timeTable = masjid.TimeTables[key];
            }
            return timeTable;
        }

        internal Day GetDay(TimeTable timeTable, DateTime date)
        {
            // The time of day is removed because Days keys are midnight dates built from year,
            // month and day.
            date = date.Date;
            if (timeTable != null && !timeTable.NotFound && timeTable.Days.ContainsKey(date))
            {
                return timeTable.Days[date.Date];
            }
            return null;
        }
        #endregion

        #region Display

        /// <summary>
        /// The relative labels compare against MainWindow.Instance.Time, not the requested date.
        /// Any other date, or any call with dateOnly set, gives the day abbreviation followed by
        /// "dd MMM yyyy".
        /// </summary>
        private string GetDateText(DateTime date, bool dateOnly = false)
        {
            if (!dateOnly)
            {
                if (date.Date == MainWindow.Instance.Time.Date.AddDays(-1))
                {
                    return "Yesterday";
                }
                if (date.Date == MainWindow.Instance.Time.Date)
                {
                    return "Today";
                }
                if (date.Date == MainWindow.Instance.Time.Date.AddDays(1))
                {
                    return "Tomorrow";
                }
            }
            return Common.GetDay(date) + " " + Common.GetDate(date);
        }
        #endregion

        #region Not Found Timetables

        /// <summary>
        /// Adds an entry only when the month key is absent and returns null when one already
        /// exists. The NotFound entry later makes CreateDay report "Timetable not found." instead
        /// of reloading.
        /// </summary>
        internal TimeTable TryAddTimeTableNotFound(Masjid masjid, DateTime date)
        {
            TimeTable timetable = null;
            string timetableId = new MonthYear(date).ToString();
            if (!masjid.TimeTables.ContainsKey(timetableId))
            {
                timetable = new TimeTable(date);
                timetable.NotFound = true;
                masjid.AddTimetable(timetable);
            }
            return timetable;
        }

        /// <summary>
        /// Builds the placeholder that stands in the Day's slot, carrying the same date text and
        /// tooltip plus the reason.
        /// </summary>
        private XElement CreateDayNotFound(DateTime date, string errorMsg)
        {
            return new XElement("Error",
                                    new XAttribute("Date", GetDateText(date)),
                                    new XAttribute("Tooltip", GetDateText(date, true)),
                                    new XAttribute("Text", errorMsg)
                                );
        }
        #endregion
    }

}
