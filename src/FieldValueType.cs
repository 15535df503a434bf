/*
 * Kinds of value a field can hold; Text is pinned to zero, so it is the default.
 */
namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public enum FieldValueType
	{
		Text = 0,
		Number,
		Currency,
		DateTime,
		Date,
		Time,
		CheckmarkGroup
	}
}
