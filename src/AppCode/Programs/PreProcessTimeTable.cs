/*
 * Reads a monthly timetable XML file, checks it against its DTD, and merges its contents into a
 * dictionary of Masjid objects keyed by id. LoadAndValidateTimeTableXml runs first to produce the
 * XDocument that PreProcessPrayers consumes. PreProcessPrayers finds or creates the Masjid from
 * the root attributes, then that month's TimeTable, then each day element and its child event
 * elements. Existing masjids, months and days are reused, so reloading a file updates entries
 * instead of adding duplicates. Attribute reads go through Common.GetAttributeValue, which yields
 * an empty string for anything missing, and the int and decimal helpers turn text that won't parse
 * into null.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using SalaahTimes.AppCode.Enums;
using SalaahTimes.AppCode.Serialised;
using SalaahTimes.Helper;
using System.IO;
using System.Security;
using System.Security.Permissions;

namespace SalaahTimes.AppCode
{
    public class PreProcessTimeTable
    {
        private const bool DEBUG_MODE = false;

        public PreProcessTimeTable()
        {
        }

        #region Initial load/refresh


        /// <summary>
        /// Returns null when the file is missing. Otherwise it parses with DTD processing and DTD
        /// validation, so a document that breaks its DTD throws instead of loading.
        /// </summary>
        internal XDocument LoadAndValidateTimeTableXml(string path)
        {
            XDocument timetable = null;
            if (!File.Exists(path))
            {
                return null;
            }

            XmlReader xmlValidatingReader = null;
            try
            {
                XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
                xmlReaderSettings.DtdProcessing = DtdProcessing.Parse;
                xmlReaderSettings.ValidationType = ValidationType.DTD;
                // The resolver is given read and path-discovery permission only for the timetable
                // file's own directory, which is where the DTD is looked up.
                xmlReaderSettings.XmlResolver = CreateTimeTableResolver(path);

                xmlValidatingReader = XmlReader.Create(path, xmlReaderSettings);

                timetable = XDocument.Load(xmlValidatingReader);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The reader is closed whether loading succeeded or threw.
                if (xmlValidatingReader != null)
                {
                    xmlValidatingReader.Close();
                }
            }

            return timetable;
        }

        private XmlResolver CreateTimeTableResolver(string path)
        {
            // GetFullPath runs first so that a relative path still yields an absolute directory
            // for the permission.
            string directory = Path.GetDirectoryName(Path.GetFullPath(path));
            PermissionSet permissions = new PermissionSet(PermissionState.None);
            permissions.AddPermission(new FileIOPermission(FileIOPermissionAccess.Read | FileIOPermissionAccess.PathDiscovery, directory));
            return new XmlSecureResolver(new XmlUrlResolver(), permissions);
        }

        /// <summary>
        /// Fills the passed dictionary in place; one document contributes one masjid, one month and
        /// that month's days.
        /// </summary>
        internal void PreProcessPrayers(XDocument _timetable, ref Dictionary<string, Masjid> masjids)
        {
            XElement root = _timetable.Root;
            Masjid masjid = GetMasjid(masjids, root);
            TimeTable timetable = GetTimeTable(root, masjid);

            // add all days
            IEnumerable<XElement> xDays = root.Elements("day");
            foreach (XElement xDay in xDays)
            {
                // GetDay clears the day's events, so a reload replaces that day's events rather
                // than merging them with the old ones.
                Day day = GetDay(timetable, xDay);
                // add all prayers
                IEnumerable<XElement> xEvents = xDay.Elements();
                foreach (XElement xEvent in xEvents)
                {
                    AddEvent(xEvent, day);
                }
            }
            PrintDebugInfo(masjids);
        }

        private Masjid GetMasjid(Dictionary<string, Masjid> masjids, XElement root)
        {
            string masjidId = GetAttributeValue(root, "", "masjidId");
            string masjidName = GetAttributeValue(root, "", "masjid");
            string postcode = GetAttributeValue(root, "", "postcode");
            // When the document carries no masjidId, the key comes from Masjid.GetMasjidId using
            // the name and postcode.
            if (string.IsNullOrEmpty(masjidId))
            {
                masjidId = Masjid.GetMasjidId(masjidName, postcode);
            }

            Masjid masjid;
            if (!masjids.ContainsKey(masjidId))
            {
                masjid = new Masjid(masjidId);
                masjids.Add(masjidId, masjid);
            }
            else
            {
                masjid = masjids[masjidId];
            }
            // Descriptive fields are overwritten on every load, so for an existing masjid the
            // values from the last processed file win.
            masjid.Name = masjidName;
            masjid.PostCode = postcode;
            masjid.Street = GetAttributeValue(root, "", "street");
            masjid.Locality = GetAttributeValue(root, "", "locality");
            masjid.Town = GetAttributeValue(root, "", "town");
            masjid.Country = GetAttributeValue(root, "", "country");
            masjid.Telephone = GetAttributeValue(root, "", "tel");
            masjid.Frequency = GetAttributeValue(root, "", "freq");
            masjid.Website = GetAttributeValue(root, "", "website");

            return masjid;
        }

        private TimeTable GetTimeTable(XElement root, Masjid masjid)
        {
            string monthName = GetAttributeValue(root, "", "month");
            string monthNameH = GetAttributeValue(root, "", "monthH");
            // .Value throws InvalidOperationException when year or yearH is missing or not an
            // integer, so the root must carry both as numbers.
            int year = GetAttributeValueInt(root, "", "year").Value;
            int yearH = GetAttributeValueInt(root, "", "yearH").Value;
            // MonthYear parses "1 {month} {year}" and its ToString gives the key, e.g. month
            // "March" yields "Mar" followed by the year.
            MonthYear monthYear = new MonthYear(year, monthName);

            string timetableId = monthYear.ToString();
            // A newly created Masjid may have no dictionary yet, so it is created on first use.
            if (masjid.TimeTables == null)
            {
                masjid.TimeTables = new Dictionary<string, TimeTable>();
            }

            TimeTable timetable;
            if (!masjid.TimeTables.ContainsKey(timetableId))
            {
                timetable = new TimeTable(monthYear);
                masjid.AddTimetable(timetable);
            }
            else
            {
                timetable = masjid.TimeTables[timetableId];
                // Reloading a month that was earlier marked as missing clears NotFound, so the
                // display code treats it as present again.
                timetable.NotFound = false;
            }
            return timetable;
        }

        private Day GetDay(TimeTable timetable, XElement elDay)
        {
            int day = GetAttributeValueInt(elDay, "", "date").Value;
            int dayH = GetAttributeValueInt(elDay, "", "hijri").Value;
            // The date attribute is the day of the month; a value outside the month, such as 31 in
            // a 30-day month, makes the DateTime constructor throw.
            DateTime date = new DateTime(timetable.MonthYear.Year, timetable.MonthYear.Month, day);

            if (timetable.Days == null)
            {
                timetable.Days = new Dictionary<DateTime, Day>();
            }

            Day _day;
            if (!timetable.Days.ContainsKey(date))
            {
                _day = new Day(date);
                timetable.Days.Add(date, _day);
            }
            else
            {
                _day = timetable.Days[date];
            }
            // Events are reset for every processed day, whether the day is new or already existed.
            _day.Events = new Dictionary<EventTypes, Event>();

            return _day;
        }

        private Event AddEvent(XElement elTimeEvent, Day day)
        {
            EventTypes type;
            // The name is capitalised to match the enum names, e.g. "fajr" or "FAJR" becomes
            // "Fajr". The TryParse result is not checked, so an unknown name leaves type at the
            // enum's default value.
            Enum.TryParse(Capitalise(elTimeEvent.Name.ToString()), out type);
            Event timedEvent = new Event(type, day);
            // Every event element must have start hour and minute; otherwise GetTime returns null
            // and .Value throws.
            timedEvent.SetStart(GetTime(elTimeEvent, "start").Value);
            TimeSpan? _jamat = GetTime(elTimeEvent, "jamat");
            if (_jamat.HasValue)
            {
                timedEvent.SetJamat(_jamat.Value);
            }

            // A second element of the same type on one day is built but not stored, so the first
            // one wins.
            if (!day.Events.ContainsKey(type))
            {
                day.Events.Add(type, timedEvent);
            }

            return timedEvent;
        }

        /// <summary>
        /// Reads the hour and minute attributes of the named child element, e.g. &lt;start hour="5"
        /// minute="7"/&gt; gives 05:07:00.
        /// </summary>
        private TimeSpan? GetTime(XElement prayer, string timeItem)
        {
            int? hour = GetAttributeValueInt(prayer, timeItem, "hour");
            int? minute = GetAttributeValueInt(prayer, timeItem, "minute");
            if (hour != null && minute != null)
            {
                return new TimeSpan(hour.Value, minute.Value, 0);
            }
            //not all events have a start and jamat
            return null;
        }

        private string Capitalise(string name)
        {
            // Upper-cases the first character and lower-cases the rest; XML element names are
            // never empty, so both substrings exist.
            return name.Substring(0, 1).ToUpper() + name.Substring(1).ToLower();
        }


        #endregion Initial load/refresh

        #region Xml Parsing Helpers

        /// <summary>
        /// An empty element argument reads from xElement itself; otherwise element is an XPath
        /// relative to it.
        /// </summary>
        public string GetAttributeValue(XElement xElement, string element, string attribute)
        {
            return Common.GetAttributeValue(xElement, element, attribute);
        }

        public decimal? GetAttributeValueDecimal(XElement xElement, string element, string attribute)
        {
            string value = GetAttributeValue(xElement, element, attribute);
            decimal outValue;
            outValue = 0;
            // TryParse uses the current culture, so the decimal separator follows the machine's
            // settings.
            if (Decimal.TryParse(value, out outValue))
            {
                return outValue;
            }

            return null;
        }

        public int? GetAttributeValueInt(XElement xElement, string element, string attribute)
        {
            string value = GetAttributeValue(xElement, element, attribute);
            int outValue = 0;
            // Missing attributes arrive as empty strings, which fail to parse and give null; e.g.
            // an event without a jamat child yields a null hour.
            if (int.TryParse(value, out outValue))
            {
                return outValue;
            }

            return null;
        }
        #endregion

        private void PrintDebugInfo(Dictionary<string, Masjid> masjids)
        {
        }
    }
}
