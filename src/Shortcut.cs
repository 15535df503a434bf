namespace Torlatix.WelleLia.WebStations.DataVerification
{
	/// <summary>
	/// Keyboard shortcuts, each a key alone or with Ctrl, Shift or Ctrl+Alt. Members take implicit
	/// values in declaration order, so inserting one renumbers all later members.
	/// </summary>
	public enum Shortcut
	{
		CtrlA,
		Backspace,
		CtrlAltC,
		Delete,
		Down,
		CtrlDown,
		ShiftDown,
		Home,
		ShiftHome,
		End,
		ShiftEnd,
		Enter,
		CtrlEnter,
		ShiftEnter,
		CtrlAltF,
		F2,
		CtrlAltI,
		Insert,
		Left,
		CtrlLeft,
		ShiftLeft,
		PageDown,
		PageUp,
		Right,
		ShiftRight,
		CtrlRight,
		Space,
		CtrlAltT,
		Up,
		CtrlUp,
		ShiftUp,
	}
}
