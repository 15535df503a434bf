/*
 * Orders in which the day, month and year parts of a date appear.
 */
namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public enum DateComponentOrder
	{
		DayMonthYear,
		MonthDayYear,
		YearMonthDay,
		YearDayMonth,
	}
}
