/*
 * Bit flags for a symbol; None is zero and Uncertain is a combinable bit.
 */
using System;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
	[Flags]
	public enum SymbolProperties
	{
		None      = 0x00,
		Uncertain = 0x01,
	}
}
