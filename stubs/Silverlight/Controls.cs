// Stand-in for Silverlight 5 (System.Windows.Controls and .Primitives); not Silverlight.
// Properties keep what is set and collections hold their items; there is no layout, rendering or input routing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Controls
{
	/// <summary>
	/// Only Auto is defined here. Silverlight's ScrollBarVisibility also has Disabled, Hidden and
	/// Visible.
	/// </summary>
	public enum ScrollBarVisibility { Auto = 1 }

	public class Control : FrameworkElement
	{
		internal static Control FocusedControl;

		public bool IsEnabled { get; set; } = true;
		public Brush Background { get; set; }
		public Brush BorderBrush { get; set; }
		public Thickness BorderThickness { get; set; }
		public Thickness Padding { get; set; }

		/// <summary>
		/// Focus checks only IsEnabled and Visibility, then just records the control, and GotFocus
		/// is never raised. Silverlight also needs the control to be in the visual tree and a tab
		/// stop, and it raises focus events.
		/// </summary>
		public bool Focus()
		{
			if (!IsEnabled || Visibility != Visibility.Visible)
				return false;
			FocusedControl = this;
			return true;
		}

		protected virtual void OnKeyDown(KeyEventArgs e) { }
		protected virtual void OnKeyUp(KeyEventArgs e) { }
		protected virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e) { }
		protected virtual void OnTextInput(TextCompositionEventArgs e) { }
	}

	public class ContentControl : Control
	{
		private object _content;
		public object Content
		{
			get => _content;
			set { UIElementCollection.Replace(_content as UIElement, value as UIElement, this); _content = value; }
		}
	}

	public class UserControl : Control
	{
	}

	public sealed class UIElementCollection : Collection<UIElement>
	{
		private readonly DependencyObject _owner;
		internal UIElementCollection(DependencyObject owner) { _owner = owner; }

		internal static void Attach(UIElement element, DependencyObject parent)
		{
			if (element is FrameworkElement fe) {
				if (fe.Parent != null)
					throw new InvalidOperationException("Element is already the child of another element.");
				fe.Parent = parent;
				for (DependencyObject p = parent; p != null; p = (p as FrameworkElement)?.Parent)
					if (Application.Current != null && p == Application.Current.RootVisual) {
						Deployment.Current.Dispatcher.BeginInvoke(fe.RaiseLoaded);
						break;
					}
			}
		}

		internal static void Detach(UIElement element)
		{
			if (element is FrameworkElement fe)
				fe.Parent = null;
		}

		internal static void Replace(UIElement oldElement, UIElement newElement, DependencyObject parent)
		{
			if (newElement == oldElement)
				return;
			Attach(newElement, parent);
			Detach(oldElement);
		}

		protected override void InsertItem(int index, UIElement item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));
			Attach(item, _owner);
			base.InsertItem(index, item);
		}

		protected override void RemoveItem(int index)
		{
			Detach(this[index]);
			base.RemoveItem(index);
		}

		protected override void ClearItems()
		{
			foreach (var item in this)
				Detach(item);
			base.ClearItems();
		}
	}

	public abstract class Panel : FrameworkElement
	{
		protected Panel() { Children = new UIElementCollection(this); }
		public UIElementCollection Children { get; }
	}

	public class Grid : Panel
	{
	}

	public class StackPanel : Panel
	{
	}

	public class Canvas : Panel
	{
		public static readonly DependencyProperty LeftProperty = new DependencyProperty();
		public static readonly DependencyProperty TopProperty = new DependencyProperty();
	}

	public sealed class Border : FrameworkElement
	{
		private UIElement _child;
		public UIElement Child
		{
			get => _child;
			set { UIElementCollection.Replace(_child, value, this); _child = value; }
		}
		public Brush Background { get; set; }
		public Brush BorderBrush { get; set; }
		public Thickness BorderThickness { get; set; }
	}

	public sealed class TextBlock : FrameworkElement
	{
		public InlineCollection Inlines { get; } = new InlineCollection();
		public string Text
		{
			get => string.Concat(Inlines.Select(inline => inline.Content));
			set { Inlines.Clear(); if (!string.IsNullOrEmpty(value)) Inlines.Add(new Run { Text = value }); }
		}
		public double FontSize { get; set; } = 11;
		public Brush Foreground { get; set; }
		public FontWeight FontWeight { get; set; } = FontWeights.Normal;
	}

	public sealed class Image : FrameworkElement
	{
		public ImageSource Source { get; set; }
		public Stretch Stretch { get; set; } = Stretch.Uniform;
	}

	public class Button : ButtonBase
	{
	}

	public class HyperlinkButton : ButtonBase
	{
		public Uri NavigateUri { get; set; }
	}

	public class CheckBox : ToggleButton
	{
	}

	public class RadioButton : ToggleButton
	{
		private static readonly List<WeakReference<RadioButton>> s_instances = new List<WeakReference<RadioButton>>();

		public RadioButton()
		{
			lock (s_instances) {
				s_instances.RemoveAll(r => !r.TryGetTarget(out _));
				s_instances.Add(new WeakReference<RadioButton>(this));
			}
		}

		public string GroupName { get; set; }

		internal override void OnCheckedChanged()
		{
			if (IsChecked != true)
				return;
			var others = new List<RadioButton>();
			lock (s_instances) {
				foreach (var reference in s_instances)
					if (reference.TryGetTarget(out var other) && other != this && isSameGroup(other))
						others.Add(other);
			}
			foreach (var other in others)
				if (other.IsChecked == true)
					other.IsChecked = false;
		}

		private bool isSameGroup(RadioButton other) =>
			string.IsNullOrEmpty(GroupName)
				? string.IsNullOrEmpty(other.GroupName) && Parent != null && other.Parent == Parent
				: other.GroupName == GroupName;
	}

	public class ItemCollection : Collection<object>
	{
	}

	public class ItemsControl : Control
	{
		public ItemCollection Items { get; } = new ItemCollection();
	}

	public class SelectionChangedEventArgs : RoutedEventArgs
	{
	}

	public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

	public class ComboBox : Selector
	{
	}

	public class ComboBoxItem : ContentControl
	{
	}

	public sealed class ScrollViewer : ContentControl
	{
		public double HorizontalOffset { get; private set; }
		public double VerticalOffset { get; private set; }
		/// <summary>
		/// Offsets are clamped only at zero and take effect at once, because with no layout there
		/// is no scrollable extent. Silverlight also caps them at the scrollable width or height.
		/// </summary>
		public void ScrollToHorizontalOffset(double offset) { HorizontalOffset = Math.Max(offset, 0); }
		public void ScrollToVerticalOffset(double offset) { VerticalOffset = Math.Max(offset, 0); }
	}

	public class TextChangedEventArgs : RoutedEventArgs
	{
	}

	public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

	public class TextBox : Control
	{
		private string _text = string.Empty;

		public string Text
		{
			get => _text;
			set
			{
				if (value == null)
					throw new ArgumentNullException(nameof(value));
				if (value == _text)
					return;
				_text = value;
				TextChanged?.Invoke(this, new TextChangedEventArgs());
			}
		}

		public event TextChangedEventHandler TextChanged;
	}

	public class ToolTip : ContentControl
	{
		public bool IsOpen { get; set; }
		public PlacementMode Placement { get; set; }
		public UIElement PlacementTarget { get; set; }
	}

	public static class ToolTipService
	{
		public static readonly DependencyProperty ToolTipProperty = new DependencyProperty();
	}
}

namespace System.Windows.Controls.Primitives
{
	public enum PlacementMode { Bottom = 2 }

	public abstract class ButtonBase : ContentControl
	{
		public bool IsFocused => FocusedControl == this;

		public event RoutedEventHandler Click;

		internal void RaiseClick() => Click?.Invoke(this, new RoutedEventArgs());
	}

	public class ToggleButton : ButtonBase
	{
		private bool? _isChecked = false;

		public bool? IsChecked
		{
			get => _isChecked;
			set
			{
				if (_isChecked == value)
					return;
				_isChecked = value;
				// Only this hook runs when the value changes. Silverlight's ToggleButton also
				// raises Checked, Unchecked or Indeterminate, and this stub does not define those
				// events.
				OnCheckedChanged();
			}
		}

		internal virtual void OnCheckedChanged() { }
	}

	public abstract class Selector : ItemsControl
	{
		private int _selectedIndex = -1;

		public int SelectedIndex
		{
			get => _selectedIndex;
			set
			{
				if (value < -1 || value >= Items.Count)
					throw new ArgumentOutOfRangeException(nameof(value));
				if (value == _selectedIndex)
					return;
				_selectedIndex = value;
				SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
			}
		}

		public object SelectedItem => _selectedIndex >= 0 ? Items[_selectedIndex] : null;

		public event SelectionChangedEventHandler SelectionChanged;
	}
}
