/*
 * Adds an ordinal, case-ignoring string comparison as an extension method.
 */
using System;

namespace Torlatix.WelleLia.WebStations.DataVerification {
	// http://stackoverflow.com/questions/444798/case-insensitive-c-sharp-equals
	public static class StringExtensions {
		public static Boolean NoCaseEquals( this String string1, String string2 ) {
			// A null string1 throws here; a null string2 gives false.
			return string1.Equals( string2, StringComparison.OrdinalIgnoreCase );
		}
	}
}
