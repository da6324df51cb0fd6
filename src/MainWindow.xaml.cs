/*
 * Drives a prayer-timetable window: a dispatcher timer fires almost at once to load the month's
 * XML file, then re-arms itself to tick at each minute boundary. Loading fills the Masjids
 * dictionary and picks a mosque id; refreshing asks ProcessTimeTable for the shown day's events
 * and binds the XML it returns to the panel's data context. ApplyPrayer works out which event is
 * in progress from Time, which is either the clock or a shifted running time. Mouse handlers
 * change the shown Date, toggle the calendar and day strip, copy times and compute durations
 * between prayers, while property-change events keep bindings current.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using SalaahTimes.AppCode;
using SalaahTimes.AppCode.Serialised;
using SalaahTimes.Helper;

namespace SalaahTimes
{
	public partial class MainWindow : Window, INotifyPropertyChanged
	{
		#region Constantes
		public const string VERSION = "0.997b";
		/// <summary>
		/// Placeholder in the TimeTableDirectory setting that JustReload replaces with the user's
		/// Personal (My Documents) folder path.
		/// </summary>
		public const string MY_DOCUMENT_SPECIFIER = "{doc}";
		#endregion
		/// <summary>
		/// Static list shared by every window; LogIt appends to it and a right-click on the reload
		/// label shows it.
		/// </summary>
		private static List<string> Log = new List<string>();

		/// <summary>
		/// One-shot tag: LogIt pads it to MaxPrefixLength columns and then clears it, so it must be
		/// set just before the call it is meant to tag.
		/// </summary>
		public static string LogPrefix { get; set; }
		public static int MaxPrefixLength = 12;

		#region Properties
		private DateTime _Date;
		/// <summary>
		/// Setting Date also recomputes the date and day strings and raises change events for them,
		/// but raises none for Date itself.
		/// </summary>
		public DateTime Date
		{
			get { return _Date; }
			set
			{
				this._Date = value;
				this.DateString = Common.GetDate(Date);
				this.DayString = Common.GetDay(Date);
				this.OnPropertyChanged("DateString");
				this.OnPropertyChanged("DayString");
			}
		}
		public String DateString { get; set; }
		public String DayString { get; set; }

		private DateTime? _RunningTime;
		public DateTime? RunningTime
		{
			get { return _RunningTime; }
			set
			{
				_RunningTime = value;
				this.OnPropertyChanged("RunningTime");
				this.OnPropertyChanged("RunningTimeString");
			}
		}

		/// <summary>
		/// Empty while no running time is set; otherwise the time of day as hh:mm:ss, e.g.
		/// 09:05:07.
		/// </summary>
		public string RunningTimeString
		{
			get
			{
				if (!this.RunningTime.HasValue) return "";
				return this.RunningTime.Value.TimeOfDay.ToString(@"hh\:mm\:ss");
			}
		}
		/// <summary>
		/// Clock used by all prayer logic: the real time unless RunningTime holds a shifted value.
		/// </summary>
		public DateTime Time
		{
			get { return !this.RunningTime.HasValue ? DateTime.Now : this.RunningTime.Value; }
		}
		/// <summary>
		/// Keyed by mosque id; after a failed load it holds a placeholder under the key "ID".
		/// </summary>
		Dictionary<String, Masjid> Masjids { get; set; }
		public String MasjidId { get; set; }
		public Day CurrentDay { get; set; }
		public Day Today { get; set; }
		public List<Event> DisplayedEvents { get; set; }
		public Event CurrentEvent { get; set; }

		private bool _IsYesterdayEsha;
		public bool IsYesterdayEsha
		{
			get { return _IsYesterdayEsha; }
			set
			{
				_IsYesterdayEsha = value;
				this.OnPropertyChanged("IsYesterdayEsha");
			}
		}
		private string _PrayerName;
		public string PrayerName
		{
			get { return _PrayerName; }
			set
			{
				_PrayerName = value;
				this.OnPropertyChanged("PrayerName");
			}
		}

		private string[] _Duration;
		/// <summary>
		/// Indexed by the event id taken from a clicked text block's Tag; CalculateDuration fills
		/// slots with "start|jamat" durations, and day changes replace the array.
		/// </summary>
		public string[] Duration
		{
			get { return _Duration; }
			set
			{
				_Duration = value;
				this.OnPropertyChanged("Duration");
			}
		}
		private string[] _DurationInfo;
		public string[] DurationInfo
		{
			get { return _DurationInfo; }
			set
			{
				_DurationInfo = value;
				this.OnPropertyChanged("DurationInfo");
			}
		}

		#endregion

		/// <summary>
		/// Defaults to false, so the day strip starts hidden.
		/// </summary>
		private bool IsDaySelectorVisible { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}

		private PreProcessTimeTable preProcessTimeTable = new PreProcessTimeTable();
		private ProcessTimeTable processTimeTable = new ProcessTimeTable();

		public bool HasLoaded { get; set; }
		
		internal static MainWindow Instance { get; private set; }

		/// <summary>
		/// Amount subtracted from the clock when a running time is computed; here 16 h 40 min.
		/// </summary>
		public TimeSpan? TimeOffset = new TimeSpan(0, 16, 40, 0);
		/// <summary>
		/// Static timers are shared by all windows; IncrementTimedEvent drives both the first load
		/// and the per-minute updates.
		/// </summary>
		static DispatcherTimer IncrementTimedEvent = new DispatcherTimer();
		static DispatcherTimer TimeTimer = new DispatcherTimer();
		static DispatcherTimer timer = new DispatcherTimer();

		/// <summary>
		/// Order matters: the duration arrays exist before bindings read them, InitializeComponent
		/// creates the named controls used below, and Masjids exists before the first tick calls
		/// Reload.
		/// </summary>
		public MainWindow()
		{
			Duration = new string[20];
			DurationInfo = new string[15];
			InitializeComponent();

			MainWindow.Instance = this;

			this.gdHeader.ToolTip = this.Title + ": Version " + MainWindow.VERSION;

			MainWindow.LogPrefix = "";
			LogIt("Init");
			this.Masjids = new Dictionary<String, Masjid>();

			this.SetPosition();
			this.HideControls();
			this.SetDaySelectorVisibility(this.IsDaySelectorVisible);

			// Sets Date to today's date from Time, which also fills DateString and DayString.
			this.Date = this.Time.Date;

			// 1000 ticks is 0.1 ms, so the first tick comes almost at once and performs the
			// initial Reload.
			IncrementTimedEvent.Interval = new TimeSpan(1000);
			IncrementTimedEvent.Tick += this.IncrementTimedEvent_Tick;
			IncrementTimedEvent.Start();
		}

		void TimeTimer_Tick(object sender, EventArgs e)
		{
			// Moves the current clock back by TimeOffset, e.g. 20:00 minus 16:40 gives 03:20; with
			// no offset it is the clock itself.
			this.RunningTime = this.TimeOffset.HasValue ? DateTime.Now.Add(-this.TimeOffset.Value) : DateTime.Now;
		}

		/// <summary>
		/// Any exception from loading, adding a missing timetable or refreshing is caught and shown
		/// rather than passed up to the timer.
		/// </summary>
		private void Reload(DateTime date)
		{
			LogIt("Reloading");
			try
			{
				this.JustReload(date);
				// Asks ProcessTimeTable to add a timetable for the date to the selected mosque
				// when none is found; GetMasjid relies on the MasjidId that JustReload chose.
				processTimeTable.TryAddTimeTableNotFound(this.GetMasjid(), date);

				this.Refresh();
			}
			catch (Exception e)
			{
				Common.DisplayException(e);
			}
		}

		internal void JustReload(DateTime date)
		{
			String timeTableDirectory = Properties.Settings.Default.TimeTableDirectory;
			// Builds <dir><year>\<MMMyy>.xml: with "{doc}\Times\" and 5 March 2024 under an
			// English culture it gives <Personal folder>\Times\2024\Mar24.xml.
			var path = String.Format(@"{0}{1}\{2}.xml",
				timeTableDirectory.Replace(MainWindow.MY_DOCUMENT_SPECIFIER, Environment.GetFolderPath(Environment.SpecialFolder.Personal)),
				date.Year,
				date.ToString("MMMyy"));
			var file = preProcessTimeTable.LoadAndValidateTimeTableXml(path);
			// With no valid file a placeholder mosque is added so GetMasjid has an entry to
			// return, then the settings prompt opens.
			if (file == null)
			{
				AddEmptyMasjid();

				OpenSettings();

			}
			else
			{
				var masjids = this.Masjids;
				// PreProcessPrayers takes the dictionary by ref and may replace it, so the result
				// is written back to the property.
				this.preProcessTimeTable.PreProcessPrayers(file, ref masjids);
				this.Masjids = masjids;
			}
			// A single entry is selected directly; with two, the one that is not the "ID"
			// placeholder is chosen; with more, MasjidId keeps its previous value.
			if (this.Masjids.Count == 1)
			{
				this.MasjidId = this.Masjids.First().Key;
			}
			else if (this.Masjids.Count == 2)
			{
				this.MasjidId = this.Masjids.First(m => m.Key != "ID").Key;
			}
			// Prayer state is worked out only when a file loaded, since the placeholder has no
			// timetables.
			if (file != null)
				this.ApplyPrayer();
		}

		private void AddEmptyMasjid()
		{
			// Adds only when the dictionary is empty, so repeated failed loads never hit a
			// duplicate "ID" key.
			if (this.Masjids.Count == 0)
			{
				String id = "ID";
				Masjid masjid = new Masjid(id)
				{
					Name = "Name",
					Street = "Street",
					Locality = "Locality",
					Town = "Town",
					PostCode = "PostCode",
					Country = "Country",
					Telephone = "Telephone",
					Frequency = "Frequency",
					Website = "Website"
				};
				masjid.TimeTables = new Dictionary<String, TimeTable>();
				this.Masjids.Add(id, masjid);
			}
		}

		/// <summary>
		/// Passing false skips all work; the timer tick uses this to rebuild only when the day
		/// changed or IsYesterdayEsha flipped.
		/// </summary>
		private void Refresh(bool alwaysRefresh = true)
		{
			LogIt("Refreshing");
			if (alwaysRefresh)
			{
				CloseCalendarPopup();
				try
				{
					Day day = null;
					var events = new List<Event>();
					// ProcessTimeTable fills the day and its events through ref parameters and
					// returns the XML that BindXml then binds to spApp.
					var masjids = processTimeTable.Refresh(Masjids, MasjidId, Date, ref day, ref events);
					CurrentDay = day;
					DisplayedEvents = events;
					// ApplyPrayer runs after DisplayedEvents is replaced, so the current event is
					// picked from the new list.
					this.ApplyPrayer();
					this.BindXml(masjids);

					RenderDaySelectorDays();
				}
				catch (Exception e)
				{
					Common.DisplayException(e);
				}
			}
		}

		private void BindXml(XDocument masjids)
		{
			this.spApp.DataContext = processTimeTable.BindXml(masjids);
		}

		public Masjid GetMasjid()
		{
			// Throws if MasjidId is null or not a key in Masjids.
			return this.Masjids[this.MasjidId];
		}
		
		internal void ApplyPrayer()
		{
			LogIt("Applying");
			var time = this.Time;
			// Each prefix tags only the next LogIt; if Today is already set, "Today A" is replaced
			// by "Prayer A" before any log line uses it.
			MainWindow.LogPrefix = "Today A";
			if (this.Today == null) this.Today = GetDay(this.Date.Date);
			MainWindow.LogPrefix = "Prayer A";
			// The current prayer is found against the stored Today, and only afterwards is Today
			// moved to the day of the current time.
			GetCurrentPrayer(time, this.Today);
			this.Today = GetDay(time);
			this.PrayerName = this.CurrentEvent == null ? "" : this.CurrentEvent.Name;
			LogIt("Prayer Name: " + this.PrayerName);
		}
		private Day GetDay(DateTime date)
		{
			var timetable = processTimeTable.GetTimetable(this.GetMasjid(), date);
			var day = processTimeTable.GetDay(timetable, date);
			LogIt("Get Day: " + day);
			return day;
		}
		private void GetCurrentPrayer(DateTime time, Day day)
		{
			if (day != null)
			{
				// Uses the events from the last refresh when there are any, otherwise the day's
				// own events.
				var events = this.DisplayedEvents == null ? day.Events.Values.ToList() : this.DisplayedEvents;
				// Picks the latest event that has already started: with starts 05:00, 13:00 and
				// 18:00 and a time of 14:10 it is the 13:00 event; before the first start it is
				// null.
				this.CurrentEvent = events
					.OrderByDescending(te => te.Start)
					.FirstOrDefault(te => time >= te.Start);
				this.CheckIfYesterdayEsha(events, time);
				LogIt("Get Prayer: " + Common.GetDate(day.Date) + " " + this.CurrentEvent);
			}
			else
			{
				this.CurrentEvent = null;
			}
		}
		private void CheckIfYesterdayEsha(List<Event> events, DateTime time)
		{
			// The flag is true only when the list's first event is of type Esha and is also the
			// current event.
			var eshaYesterday = events.FirstOrDefault();
			this.IsYesterdayEsha = eshaYesterday != null && eshaYesterday.Type == AppCode.Enums.EventTypes.Esha && this.CurrentEvent != null && eshaYesterday == this.CurrentEvent;
			LogIt("Esha Yesterday: " + eshaYesterday + " " + this.IsYesterdayEsha);
		}

		private void ScheduleNextPrayer()
		{
			// Works in UTC and rounds up to the next whole minute: at 10:15:42 the interval is 18
			// s, so later ticks land on minute boundaries.
			var now = this.Time.ToUniversalTime();
			var nowRounded = now.Date.AddHours(now.Hour).AddMinutes(now.Minute + 1);

			IncrementTimedEvent.Interval = new TimeSpan(nowRounded.Ticks - now.Ticks);
			IncrementTimedEvent.Start();
			LogIt("Next: " + Common.GetDateTime(nowRounded.AddHours(1)));
		}
		void IncrementTimedEvent_Tick(object sender, EventArgs e)
		{
			LogIt("Tick");
			// The timer is stopped and re-armed with a new interval on every tick, because the
			// time left to the next minute changes.
			IncrementTimedEvent.Stop();
			this.ScheduleNextPrayer();

			if (this.HasLoaded)
			{
				bool changeDay = false;
				// When the shown date is the day before Time, the view follows midnight by
				// stepping forward one day.
				if (this.Date.Date == this.Time.Date.AddDays(-1))
				{
					this.ChangeDay(1);
					changeDay = true;
				}
				// The flag is compared before and after ApplyPrayer so Refresh rebuilds only when
				// it flips or the day changed.
				bool last = this.IsYesterdayEsha;
				this.ApplyPrayer();
				this.Refresh(last != this.IsYesterdayEsha || changeDay);
			}
			else
			{
				// First tick only: loads the file for Date and marks loading done even if Reload
				// caught an error.
				this.Reload(this.Date);
				this.HasLoaded = true;
			}
		}

		private void OpenSettings()
		{
			Common.DisplayModalInput("Settings", "Time Tables Directory:", Properties.Settings.Default.TimeTableDirectory);
		}

		public void ChangeDay(int changeBy)
		{
			// Replaces the per-event durations before moving, since those slots refer to the old
			// day's events.
			this.Duration = new String[15];
			this.DurationInfo = new String[15];
			this.Date = this.Date.AddDays(changeBy);
		}

		private void HideControls()
		{
			this.lblClose.Visibility = Visibility.Collapsed;
			this.spControls.Visibility = Visibility.Collapsed;
			this.svPrayers.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
		}
		private void CloseCalendarPopup()
		{
			this.popCalendar.IsOpen = false;
		}

		private void RenderDaySelectorDays()
		{
			this.spDaySelector.Children.Clear();
			// Builds seven labels from today through six days ahead, counted from Time rather than
			// Date; Tag holds the offset that lblDaySelector_MouseDown adds back, and the label
			// equal to Date gets the selected style.
			for (int i = 0; i < 7; i++)
			{
				var date = this.Time.Date.AddDays(i);
				var day = Common.GetDay(date);
				var style = this.MyRoot.FindResource(date == this.Date ? "styleLblDaySelected" : "styleLblDaySelector") as Style;

				var lblDaySelector = new Label
				{
					Name = String.Format("lblDaySelector_{0}", day),
					Content = day,
					ToolTip = Common.GetDate(date),
					Tag = i,
					Style = style,
				};
				lblDaySelector.MouseDown += this.lblDaySelector_MouseDown;
				this.spDaySelector.Children.Add(lblDaySelector);
			}
		}

		private void SetDaySelectorVisibility(bool isDaySelectorVisible)
		{
			this.spDaySelector.Visibility = isDaySelectorVisible ? Visibility.Visible : Visibility.Collapsed;
		}
		private void SetPosition()
		{
			// 200,200 is the fallback if reading the saved position throws; a value past the
			// primary screen's height or width is not applied, leaving that coordinate as it was.
			var top = 200.0;
			var left = 200.0;
			try
			{
				top = Properties.Settings.Default.Top;
				left = Properties.Settings.Default.Left;
			}
			catch (Exception)
			{
			}
			if (top <= SystemParameters.PrimaryScreenHeight)
			{
				this.Top = top;
			}
			if (left <= SystemParameters.PrimaryScreenWidth)
			{
				this.Left = left;
			}
		}

		private void MyRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				// The calendar popup is closed before DragMove so it does not stay behind while
				// the window moves.
				this.CloseCalendarPopup();
				this.DragMove();
			}
		}

		private void MyRoot_MouseEnter(object sender, MouseEventArgs e)
		{
			this.lblClose.Visibility = Visibility.Visible;
			this.spControls.Visibility = Visibility.Visible;
			this.svPrayers.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
		}

		private void MyRoot_MouseLeave(object sender, MouseEventArgs e)
		{
			this.HideControls();
		}

		private void MyRoot_Closing(object sender, CancelEventArgs e)
		{
			// Saves the position that SetPosition reads on the next start.
			Properties.Settings.Default.Top = this.Top;
			Properties.Settings.Default.Left = this.Left;
			Properties.Settings.Default.Save();

		}

		private void lblDay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.IsDaySelectorVisible = !IsDaySelectorVisible;
			this.SetDaySelectorVisibility(this.IsDaySelectorVisible);
		}

		private void lblDate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (!this.popCalendar.IsOpen)
			{
				// Before opening, the calendar is set to Date; changing SelectedDate can raise
				// SelectedDatesChanged, which sets Date and refreshes.
				this.calCalendar.SelectedDate = this.calCalendar.DisplayDate = this.Date;
			}
			this.popCalendar.IsOpen = !this.popCalendar.IsOpen;
			e.Handled = true;
		}

		private void calCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.calCalendar.SelectedDate.HasValue)
			{
				// Durations are cleared only when the change comes from the open popup.
				if (this.popCalendar.IsOpen)
				{
					this.Duration = new String[15];
					this.DurationInfo = new String[15];
				}
				this.Date = this.calCalendar.SelectedDate.Value;
				this.Refresh();
			}
		}

		private void lblToday_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.Date = this.Time.Date;
			this.Refresh();
		}
		private void lblToday_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Right-click shows the day before today as given by Time.
			this.Date = this.Time.Date.AddDays(-1);
			this.Refresh();
		}

		private void lblPrev_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.ChangeDay(-1);
			this.Refresh();
		}
		private void lblPrev_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.ChangeDay(-7);
			this.Refresh();
		}

		private void lblSettings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.OpenSettings();
		}
		private void lblReload_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.Reload(this.Date);
		}
		private void lblReload_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			Common.DisplayLog(MainWindow.Log);
		}

		private void lblNext_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.ChangeDay(1);
			this.Refresh();
		}
		private void lblNext_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.ChangeDay(7);
			this.Refresh();
		}

		private void lblClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var result = MessageBox.Show("Are you sure that you want to close this application?", "Close Application?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
			if (result == MessageBoxResult.Yes)
			{
				this.Close();
			}
		}

		private void lblDaySelector_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Tag holds the offset from today set in RenderDaySelectorDays; clicking the label of
			// the date already shown goes back to today.
			var dayChange = Convert.ToInt32(((Label)sender).Tag.ToString());
			var date = this.Time.Date.AddDays(dayChange);
			if (this.Date == date)
			{
				this.Date = this.Time.Date;
			}
			else
			{
				this.Date = date;
			}

			this.Duration = new String[15];
			this.DurationInfo = new String[15];
			this.Refresh();
		}

		#region LogIt
		internal void LogIt(string message)
		{
			// Entry format is "[timestamp] ", then the prefix padded to 12 columns, then the
			// message; a prefix longer than 12 is not cut.
			Log.Add("[" + Common.GetDateTime(this.Time) + "] " + MainWindow.LogPrefix.PadRight(MainWindow.MaxPrefixLength, ' ') + message);
			MainWindow.LogPrefix = "";
		}
		#endregion

		private void CopyTimes(object sender, MouseButtonEventArgs e)
		{
			if (this.CurrentDay == null) return;
			var events = this.CurrentDay.Events.Select(x => x.Value);
			// Copies the start or jamat strings depending on which text block was clicked,
			// skipping empty ones, one per line.
			var times = ((sender as TextBlock).Name == "tbStart"
				? events.Select(x => x.StartString)
				: events.Select(x => x.JamatString))
				.Where(x => !String.IsNullOrEmpty(x));
			Clipboard.SetDataObject(String.Join("\r\n", times));
		}
		private void CalculateDuration(object sender, MouseButtonEventArgs e)
		{

			TextBlock txt = sender as TextBlock;
			// The Tag attribute holds an event id: the last prayer before that id is the start,
			// the first prayer at or after it is the clicked one, and the next event after that
			// marks the end.
			bool isJamat = txt.Name == "tbJamat";
			int id = -1;
			if (txt.Tag is XmlAttribute)
			{
				int.TryParse((txt.Tag as XmlAttribute).Value, out id);
			}
			string duration = "error";

			var eventStart = this.DisplayedEvents.LastOrDefault(x => x.Id < id && x.IsPrayer);
			var eventClicked = this.DisplayedEvents.FirstOrDefault(x => x.Id >= id && x.IsPrayer);
			var eventEnd = this.DisplayedEvents.FirstOrDefault(x => x.Id > eventClicked.Id);

			bool arriveNow = false;
			bool stillHereStart = false;
			if (eventStart != null)
			{
				arriveNow = this.CurrentEvent == eventStart;
				// While the start prayer is in progress the first figure counts from now,
				// otherwise from its start.
				var start = arriveNow ? this.Time : eventStart.Start;

				// Once the start prayer's jamat has passed the second figure also counts from now;
				// otherwise it counts from its jamat, or from its start when it has none.
				stillHereStart = this.CurrentEvent == eventStart && this.Time > this.CurrentEvent.Jamat;
				var startNow = stillHereStart ? this.Time : eventStart.Jamat ?? eventStart.Start;

				if (eventClicked != null && eventEnd != null)
				{
					// A jamat click counts to that jamat; otherwise it counts to just before the
					// next event, 5 minutes early when its start equals its jamat and 1 minute
					// otherwise, e.g. 16:30 becomes 16:29.
					var end = (isJamat && eventClicked.Jamat.HasValue)
						? eventClicked.Jamat.Value
						: eventEnd.Start.AddMinutes(eventEnd.StartSameAsJamat ? -5 : -1);

					// Two figures joined by "|": from a 13:00 start and a 13:30 jamat to 16:29
					// gives "3:29|2:59".
					duration = end.Subtract(start).ToString(@"h\:mm") + "|" + end.Subtract(startNow).ToString(@"h\:mm");
				}
			}

			// A second click that gives the same result clears the slot, so each click toggles the
			// display.
			if (this.Duration[id] == duration)
			{
				this.Duration[id] = null;
				this.DurationInfo[id] = null;
			}
			else
			{
				this.Duration[id] = duration;
				var fromStart = arriveNow ? "Now" : eventStart?.Name + " Start";
				var fromJamat = stillHereStart ? "Now" : eventStart?.Name + " Jamat";
				var to = eventClicked.Name + (isJamat && eventClicked.Jamat.HasValue ? " Jamat" : " End");

				// With no earlier prayer the info text stays null while Duration holds "error".
				this.DurationInfo[id] = eventStart == null ? null : (
					"From " + fromStart + " to " + to +
					" | " +
					"From " + fromJamat + " to " + to);
			}
			// Raised by hand because only array elements changed, not the array references.
			this.OnPropertyChanged("Duration");
			this.OnPropertyChanged("DurationInfo");
		}
	}
}
