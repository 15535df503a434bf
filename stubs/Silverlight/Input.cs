// Stand-in for Silverlight 5 (System.Windows.Input); not Silverlight. No input is routed.
using System;
using System.Windows;

namespace System.Windows.Input
{
	/// <summary>
	/// Only some of Silverlight's keys are here, with the same values as Silverlight's, while keys
	/// such as Shift, Escape, the digits and most letters are absent.
	/// </summary>
	public enum Key
	{
		Back = 1, Tab = 2, Enter = 3, Space = 9, PageUp = 10, PageDown = 11, End = 12, Home = 13,
		Left = 14, Up = 15, Right = 16, Down = 17, Insert = 18, Delete = 19,
		A = 30, C = 32, F = 35, G = 36, H = 37, I = 38, T = 49, V = 51, Z = 55, F2 = 57
	}

	[Flags]
	public enum ModifierKeys { None = 0, Alt = 1, Control = 2, Shift = 4 }

	public static class Keyboard
	{
		public static ModifierKeys Modifiers { get; internal set; }
	}

	public sealed class KeyEventArgs : RoutedEventArgs
	{
		public Key Key { get; internal set; }
		public bool Handled { get; set; }
	}

	public delegate void KeyEventHandler(object sender, KeyEventArgs e);

	public class MouseEventArgs : RoutedEventArgs
	{
	}

	public delegate void MouseEventHandler(object sender, MouseEventArgs e);

	public class MouseButtonEventArgs : MouseEventArgs
	{
		public bool Handled { get; set; }
	}

	public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

	public sealed class MouseWheelEventArgs : MouseEventArgs
	{
		public int Delta { get; internal set; }
		public bool Handled { get; set; }
	}

	public delegate void MouseWheelEventHandler(object sender, MouseWheelEventArgs e);

	public sealed class TextCompositionEventArgs : RoutedEventArgs
	{
		public string Text { get; internal set; }
	}

	public sealed class Cursor
	{
		internal Cursor() { }
	}

	public static class Cursors
	{
		public static Cursor Arrow { get; } = new Cursor();
		public static Cursor Hand { get; } = new Cursor();
		public static Cursor Wait { get; } = new Cursor();
	}
}
