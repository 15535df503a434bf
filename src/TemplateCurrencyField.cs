/*
 * Describes a currency template field whose value range falls back to the full double range when a
 * bound is not given, and asserts that the lower bound does not exceed the upper.
 */
using System.Collections.Generic;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public class TemplateCurrencyField : TemplateFieldBase
	{
		private double _minValue;
		private double _maxValue;

		public double MinValue
		{
			get { return _minValue; }
		}

		public double MaxValue
		{
			get { return _maxValue; }
		}

		public TemplateCurrencyField(int id, string name, bool isRepetetive,
			double? minValue, double? maxValue, 
			bool canBeEmpty, bool treatErrorsAsWarnings, IEnumerable<TextConversionType> textConversions,
			bool takesPartInServerRules)
			: base(id, TemplateFieldType.Currency, name, isRepetetive, canBeEmpty, treatErrorsAsWarnings, textConversions, takesPartInServerRules)
		{
			// A null bound means unbounded: minValue 10 with no maxValue gives the range 10 to
			// double.MaxValue.
			_minValue = minValue ?? double.MinValue;
			_maxValue = maxValue ?? double.MaxValue;
			Assertions.ArgumentValid(_minValue <= _maxValue);
		}
	}
}
