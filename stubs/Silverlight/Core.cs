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
		public object GetValue(DependencyProperty dp) => _values.TryGetValue(dp, out var value) ? value : dp.DefaultValue;
		public void SetValue(DependencyProperty dp, object value) => _values[dp] = value;
	}

	public sealed class DependencyProperty
	{
		internal DependencyProperty(string name, object defaultValue = null) { Name = name; DefaultValue = defaultValue; }
		internal string Name { get; }
		internal object DefaultValue { get; }
	}

	public sealed class RoutedEvent
	{
		internal RoutedEvent(string name) { Name = name; }
		internal string Name { get; }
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
		public static readonly RoutedEvent KeyDownEvent = new RoutedEvent("KeyDown");
		public static readonly RoutedEvent KeyUpEvent = new RoutedEvent("KeyUp");
		public static readonly RoutedEvent MouseLeftButtonDownEvent = new RoutedEvent("MouseLeftButtonDown");
		public static readonly RoutedEvent MouseLeftButtonUpEvent = new RoutedEvent("MouseLeftButtonUp");
		public static readonly RoutedEvent MouseWheelEvent = new RoutedEvent("MouseWheel");

		internal readonly List<KeyValuePair<RoutedEvent, Delegate>> Handlers = new List<KeyValuePair<RoutedEvent, Delegate>>();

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

		public void AddHandler(RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)
		{
			if (routedEvent == null || handler == null)
				throw new ArgumentNullException(routedEvent == null ? "routedEvent" : "handler");
			Handlers.Add(new KeyValuePair<RoutedEvent, Delegate>(routedEvent, handler));
		}
	}

	public class FrameworkElement : UIElement
	{
		private readonly Dictionary<string, object> _names = new Dictionary<string, object>();
		private ResourceDictionary _resources;

		public string Name { get; set; }
		public object Tag { get; set; }
		public Style Style { get; set; }
		public Cursor Cursor { get; set; }
		public double Width { get; set; } = double.NaN;
		public double Height { get; set; } = double.NaN;
		public double MaxHeight { get; set; } = double.PositiveInfinity;
		public double ActualWidth => 0;
		public double ActualHeight => 0;
		public Thickness Margin { get; set; }
		public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
		public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
		public DependencyObject Parent { get; internal set; }
		public ResourceDictionary Resources
		{
			get => _resources ?? (_resources = new ResourceDictionary());
			set => _resources = value;
		}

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
		public static bool operator ==(FontWeight a, FontWeight b) => a.Weight == b.Weight;
		public static bool operator !=(FontWeight a, FontWeight b) => a.Weight != b.Weight;
		public override bool Equals(object o) => o is FontWeight w && w.Weight == Weight;
		public override int GetHashCode() => Weight;
	}

	public static class FontWeights
	{
		public static FontWeight Normal => new FontWeight(400);
		public static FontWeight Bold => new FontWeight(700);
	}

	public sealed class Style : DependencyObject
	{
		public Style() { }
		public Style(Type targetType) { TargetType = targetType; }
		public Type TargetType { get; set; }
	}

	public class ResourceDictionary : DependencyObject
	{
		private readonly Dictionary<object, object> _items = new Dictionary<object, object>();
		public object this[object key]
		{
			get => _items.TryGetValue(key, out var value) ? value : null;
			set => _items[key] = value;
		}
		public void Add(object key, object value) => _items.Add(key, value);
		public bool Contains(object key) => _items.ContainsKey(key);
	}

	public class LayoutCycleException : Exception
	{
		public LayoutCycleException() : base("Layout cycle detected.  Layout could not complete.") { }
	}

	public static class Clipboard
	{
		public static string GetText() => string.Empty;
	}
}
