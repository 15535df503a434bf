/*
 * Kinds of template field, from checkmarks and text to groups, tables and sections.
 */
namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public enum TemplateFieldType
	{
		Checkmark,
		CheckmarkGroup,
		Text,
		Numeric,
		Currency,
		DateTime,
		Picture,
		Group,
		Table,
		Section,
	}
}
