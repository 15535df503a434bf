/*
 * Adds a maximum length to the common field data, which is passed to TemplateFieldBase with type
 * Text.
 */
using System.Collections.Generic;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class TemplateTextField : TemplateFieldBase
    {
        private int _maxLength;

        public int MaxLength
        {
            get { return _maxLength; }
        }

        public TemplateTextField(int id, string name, bool isRepetetive, int maxLength, bool canBeEmpty, bool treatErrorsAsWarnings,
            IEnumerable<TextConversionType> textConversions, bool takesPartInServerRules)
            : base(id, TemplateFieldType.Text, name, isRepetetive, canBeEmpty, treatErrorsAsWarnings, textConversions, takesPartInServerRules)
        {
            // Zero is accepted. A negative length throws ArgumentException, after the base
            // constructor has already run.
            Assertions.ArgumentValid(maxLength >= 0);

            _maxLength = maxLength;
        }
    }
}
