/*
 * Describes a date-time template field with its accepted formats and an allowed date range.
 * Missing bounds widen to DateTime.MinValue and DateTime.MaxValue, and the constructor asserts
 * that formats are given and that the minimum does not exceed the maximum.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public class TemplateDateTimeField : TemplateFieldBase
	{
		private DateTimeFormat[] _dateTimeFormats;
		private DateTime _minValue;
		private DateTime _maxValue;

		public IEnumerable<DateTimeFormat> DateTimeFormats
		{
			get { return _dateTimeFormats; }
		}

		public DateTime MinValue
		{
			get { return _minValue; }
		}
		public DateTime MaxValue
		{
			get { return _maxValue; }
		}

		public TemplateDateTimeField(int id, string name, bool isRepetetive,
			IEnumerable<DateTimeFormat> dateTimeFormats, DateTime? minValue, DateTime? maxValue,
			bool canBeEmpty, bool treatErrorsAsWarnings, IEnumerable<TextConversionType> textConversions,
			bool takesPartInServerRules) :
			base(id, TemplateFieldType.DateTime, name, isRepetetive, canBeEmpty, treatErrorsAsWarnings, textConversions, takesPartInServerRules)
		{
			Assertions.ArgumentNotNull(dateTimeFormats != null);
			// ToArray copies the formats, so later changes to the caller's sequence do not affect
			// the field.
			_dateTimeFormats = dateTimeFormats.ToArray();
			_minValue = minValue ?? DateTime.MinValue;
			_maxValue = maxValue ?? DateTime.MaxValue;
			Assertions.ArgumentValid(_minValue <= _maxValue);
		}
	}
}
