/*
 * A section is a template group whose field type is fixed to Section, while the id, name,
 * repetition flag and children pass through unchanged.
 */
using System.Collections.Generic;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public class TemplateSection : TemplateGroup
	{
		public TemplateSection( int id, string name, bool isRepetetive, IEnumerable<TemplateFieldBase> children ) :
			base( id, TemplateFieldType.Section, name, isRepetetive, children )
		{
		}
	}
}
