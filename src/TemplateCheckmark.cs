/*
 * Template field of type Checkmark that is never allowed to be empty and always has an empty list
 * of text conversions.
 */
namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class TemplateCheckmark : TemplateFieldBase {
    	public TemplateCheckmark( int id, string name,
    	                         bool isRepetetive,
    	                         bool treatErrorsAsWarnings,
                                 bool takesPartInServerRules ) :
            base( id, TemplateFieldType.Checkmark, name, isRepetetive, false, treatErrorsAsWarnings, new TextConversionType[] {}, takesPartInServerRules )
        {
        }
    }
}
