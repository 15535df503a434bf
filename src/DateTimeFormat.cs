/*
 * Describes a date and/or time layout (whether each part is present, the order of the date
 * components and the delimiters) and builds a format string from it by filling resource templates.
 * The constructor stores the settings and asserts that at least one part is present.
 * CreateFormatString picks a date template by component order, inserts the date delimiter, then
 * appends the time template with its delimiter. A single space joins the two parts.
 */
namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public class DateTimeFormat
	{
		private bool _hasDatePart;
		private DateComponentOrder _dateOrder;
		private string _dateDelimiter;

		private bool _hasTimePart;
		private string _timeDelimiter;

		public bool HasDatePart
		{
			get { return _hasDatePart; }
		}

		public DateComponentOrder DateOrder
		{
			get { return _dateOrder; }
		}

		public string DateDelimiter
		{
			get { return _dateDelimiter; }
		}

		public bool HasTimePart
		{
			get { return _hasTimePart; }
		}

		public string TimeDelimiter
		{
			get { return _timeDelimiter; }
		}

		public DateTimeFormat(bool hasDatePart, DateComponentOrder dateOrder, string dateDelimiter,
			bool hasTimePart, string timeDelimiter)
		{
			_hasDatePart = hasDatePart;
			_dateOrder = dateOrder;
			_dateDelimiter = dateDelimiter;

			_hasTimePart = hasTimePart;
			_timeDelimiter = timeDelimiter;

			// Checked after all fields are set. A format with neither part would build an empty
			// string.
			Assertions.ArgumentValid(_hasDatePart || _hasTimePart);
		}

		/// <summary>
		/// Each template is read from the resources on every access rather than cached.
		/// </summary>
		private static string DayMonthYearFormat { get { return Torlatix.WelleLia.WebStations.DataVerification.Resources.NonLocalizedStrings.DayMonthYearFormat; } }
		private static string MonthDayYearFormat { get { return Torlatix.WelleLia.WebStations.DataVerification.Resources.NonLocalizedStrings.MonthDayYearFormat; } }
		private static string YearDayMonthFormat { get { return Torlatix.WelleLia.WebStations.DataVerification.Resources.NonLocalizedStrings.YearDayMonthFormat; } }
		private static string YearMonthDayFormat { get { return Torlatix.WelleLia.WebStations.DataVerification.Resources.NonLocalizedStrings.YearMonthDayFormat; } }
		private static string TimePartFormat { get { return Torlatix.WelleLia.WebStations.DataVerification.Resources.NonLocalizedStrings.TimePartFormat; } }

		public string CreateFormatString()
		{
			string formatString = string.Empty;

			if (_hasDatePart)
			{
				string datepartFormat;

				switch (_dateOrder)
				{
					case DateComponentOrder.DayMonthYear:
						datepartFormat = DayMonthYearFormat;
						break;

					case DateComponentOrder.MonthDayYear:
						datepartFormat = MonthDayYearFormat;
						break;

					case DateComponentOrder.YearDayMonth:
						datepartFormat = YearDayMonthFormat;
						break;

					case DateComponentOrder.YearMonthDay:
						datepartFormat = YearMonthDayFormat;
						break;

					// An order outside the four handled values fails the assertion and returns an
					// empty string, even when a time part is also requested.
					default:
						Assertions.ArgumentValid(false);
						return string.Empty;
				}

				// The delimiter is passed as both format arguments, so the template's {0} and {1}
				// placeholders get the same separator.
				formatString = string.Format(datepartFormat, _dateDelimiter, _dateDelimiter);

				if (_hasTimePart)
				{
					// The space is added only when both parts exist, so a date-only format has no
					// trailing space.
					formatString += " ";
				}
			}

			if (_hasTimePart)
			{
				// For a time-only format formatString is still empty here, so the result has no
				// leading space.
				formatString += string.Format(TimePartFormat, _timeDelimiter, _timeDelimiter);
			}

			return formatString;
		}
	}
}
