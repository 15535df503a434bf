// Stand-in for Silverlight 5 (System.Windows element base types); not Silverlight.
// Properties keep what is set and events can be subscribed; there is no layout, rendering or input routing.
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace System.Windows
{
	public class DependencyObject
	{
		private readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();
		/// <summary>
		/// A property that was never set gives null here, while Silverlight gives the property's
		/// default value.
		/// </summary>
		public object GetValue(DependencyProperty dp) => _values.TryGetValue(dp, out var value) ? value : null;
		public void SetValue(DependencyProperty dp, object value) => _values[dp] = value;
	}

	public sealed class DependencyProperty
	{
		internal DependencyProperty() { }
	}

	public sealed class RoutedEvent
	{
		internal RoutedEvent() { }
	}

	public class RoutedEventArgs : EventArgs
	{
	}

	public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

	public class SizeChangedEventArgs : RoutedEventArgs
	{
		internal SizeChangedEventArgs(Size newSize) { NewSize = newSize; }
		public Size NewSize { get; }
	}

	public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

	public enum Visibility { Visible = 0, Collapsed = 1 }

	public enum FlowDirection { LeftToRight = 0, RightToLeft = 1 }

	public enum HorizontalAlignment { Center = 1, Stretch = 3 }

	public enum VerticalAlignment { Center = 1, Stretch = 3 }

	public class UIElement : DependencyObject
	{
		public static readonly RoutedEvent KeyDownEvent = new RoutedEvent();
		public static readonly RoutedEvent KeyUpEvent = new RoutedEvent();
		public static readonly RoutedEvent MouseLeftButtonDownEvent = new RoutedEvent();
		public static readonly RoutedEvent MouseLeftButtonUpEvent = new RoutedEvent();
		public static readonly RoutedEvent MouseWheelEvent = new RoutedEvent();

		public Visibility Visibility { get; set; }
		public double Opacity { get; set; } = 1.0;

		public event KeyEventHandler KeyDown;
		public event KeyEventHandler KeyUp;
		public event RoutedEventHandler GotFocus;
		public event MouseEventHandler MouseEnter;
		public event MouseEventHandler MouseLeave;
		public event MouseEventHandler MouseMove;
		public event MouseButtonEventHandler MouseLeftButtonDown;
		public event MouseWheelEventHandler MouseWheel;

		/// <summary>
		/// Handlers passed here are dropped and never run. Silverlight calls them for the routed
		/// event, and for already-handled events too when asked.
		/// </summary>
		public void AddHandler(RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)
		{
		}
	}

	public class FrameworkElement : UIElement
	{
		private readonly Dictionary<string, object> _names = new Dictionary<string, object>();

		public object Tag { get; set; }
		public Style Style { get; set; }
		public Cursor Cursor { get; set; }
		public double Width { get; set; } = double.NaN;
		public double Height { get; set; } = double.NaN;
		public double MaxHeight { get; set; } = double.PositiveInfinity;
		/// <summary>
		/// Always zero here, since nothing is laid out. Silverlight reports the rendered size.
		/// </summary>
		public double ActualWidth => 0;
		public double ActualHeight => 0;
		public Thickness Margin { get; set; }
		public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
		public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
		public DependencyObject Parent { get; internal set; }

		public event RoutedEventHandler Loaded;
		public event SizeChangedEventHandler SizeChanged;

		public object FindName(string name) => name != null && _names.TryGetValue(name, out var element) ? element : null;
		internal void RegisterName(string name, object element) => _names[name] = element;
		internal void RaiseLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());
	}

	public struct FontWeight
	{
		internal FontWeight(ushort weight) { Weight = weight; }
		internal ushort Weight { get; }
	}

	public static class FontWeights
	{
		public static FontWeight Normal => new FontWeight(400);
		public static FontWeight Bold => new FontWeight(700);
	}

	public sealed class Style : DependencyObject
	{
	}

	public class ResourceDictionary : DependencyObject
	{
		private readonly Dictionary<object, object> _items = new Dictionary<object, object>();
		public object this[object key]
		{
			get => _items.TryGetValue(key, out var value) ? value : null;
			set => _items[key] = value;
		}
	}

	public class LayoutCycleException : Exception
	{
	}

	public static class Clipboard
	{
		/// <summary>
		/// Always empty here. Silverlight returns the text on the system clipboard.
		/// </summary>
		public static string GetText() => string.Empty;
	}
}
