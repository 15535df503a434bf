/*
 * A Picture-type template field that passes its settings to the base, with false as the fifth
 * argument and an empty text conversion list.
 */
namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class TemplatePictureField : TemplateFieldBase
    {
        public TemplatePictureField(int id, string name, bool isRepetetive, bool treatErrorsAsWarnings, bool takesPartInServerRules)
            : base(id, TemplateFieldType.Picture, name, isRepetetive, false, treatErrorsAsWarnings, new TextConversionType[] { }, takesPartInServerRules)
        {
        }
    }
}
