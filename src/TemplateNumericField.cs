/*
 * Adds an integer flag and a value range to the common field data, which is passed to
 * TemplateFieldBase with type Numeric. A missing bound widens to double.MinValue or
 * double.MaxValue, so a field given neither bound gets the full double range.
 */
using System.Collections.Generic;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class TemplateNumericField : TemplateFieldBase
    {
        private bool _isInteger;
        private double _minValue;
        private double _maxValue;

        public bool IsInteger
        {
            get { return _isInteger; }
        }

        public double MinValue
        {
            get { return _minValue; }
        }

        public double MaxValue
        {
            get { return _maxValue; }
        }

        public TemplateNumericField(int id, string name, bool isRepetetive, bool isInteger, double? minValue, double? maxValue, bool canBeEmpty, bool treatErrorsAsWarnings,
            IEnumerable<TextConversionType> textConversions, bool takesPartInServerRules)
            : base(id, TemplateFieldType.Numeric, name, isRepetetive, canBeEmpty, treatErrorsAsWarnings, textConversions, takesPartInServerRules)
        {
            _isInteger = isInteger;
            _minValue = minValue ?? double.MinValue;
            _maxValue = maxValue ?? double.MaxValue;

            // Checked after defaulting: min 5 with no max passes, while min 10 with max 3 throws
            // ArgumentException. Equal bounds pass. The base constructor has already run by this
            // point.
            Assertions.ArgumentValid(_minValue <= _maxValue);
        }
    }
}
