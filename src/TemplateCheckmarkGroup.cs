/*
 * Template description of a checkmark group field that adds to the base field the range of how
 * many checkmarks may be selected, and passes no text conversions to the base.
 */
namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public class TemplateCheckmarkGroup: TemplateFieldBase
	{
		private int _minSelectedCount;
		private int _maxSelectedCount;

		public int MinSelectedCount { get { return _minSelectedCount; } }
		public int MaxSelectedCount { get { return _maxSelectedCount; } }

		public TemplateCheckmarkGroup( int id, string name, bool isRepetetive, int minSelectedCount, int maxSelectedCount,
			bool canBeEmpty, bool treatErrorsAsWarnings, bool takesPartInServerRules ) :
			base( id, TemplateFieldType.CheckmarkGroup, name, isRepetetive, canBeEmpty, treatErrorsAsWarnings,
			new TextConversionType[] {}, takesPartInServerRules )
		{
			this._minSelectedCount = minSelectedCount;
			this._maxSelectedCount = maxSelectedCount;

			// The range must satisfy 0 <= min <= max, e.g. min 0 and max 1 for an optional single
			// choice.
			Assertions.ArgumentValid( _minSelectedCount >= 0 );
			Assertions.ArgumentValid( _maxSelectedCount >= 0 );
			Assertions.ArgumentValid( _minSelectedCount <= _maxSelectedCount );
		}
	}
}
