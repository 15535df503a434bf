// Stand-in for Silverlight 5 (RichTextBox and System.Windows.Documents); not Silverlight.
// Content is held as given. A TextPointer is a plain offset into the text of the paragraphs (one position per
// character, one between paragraphs); there is no layout and no text editing.
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace System.Windows.Documents
{
	public enum LogicalDirection { Backward = 0, Forward = 1 }

	public abstract class TextElement : DependencyObject
	{
		public static readonly DependencyProperty ForegroundProperty = new DependencyProperty();
		public Brush Foreground { get => (Brush)GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }
	}

	public abstract class Block : TextElement
	{
		internal Block() { }
		internal RichTextBox Owner;
		public TextPointer ElementStart => pointer(0);
		public TextPointer ElementEnd => pointer(Owner == null ? 0 : Owner.LengthOf(this));
		private TextPointer pointer(int delta) =>
			Owner == null ? null : new TextPointer(Owner, Owner.StartOf(this) + delta);
	}

	public sealed class Paragraph : Block
	{
		public InlineCollection Inlines { get; } = new InlineCollection();
	}

	public abstract class Inline : TextElement
	{
		internal Inline() { }
		internal virtual string Content => string.Empty;
	}

	public sealed class Run : Inline
	{
		public string Text { get; set; } = string.Empty;
		public FlowDirection FlowDirection { get; set; }
		internal override string Content => Text ?? string.Empty;
	}

	public sealed class InlineUIContainer : Inline
	{
		public UIElement Child { get; set; }
		internal override string Content => "\uFFFC";
	}

	public sealed class InlineCollection : Collection<Inline>
	{
	}

	public sealed class BlockCollection : Collection<Block>
	{
		private readonly RichTextBox _owner;
		internal BlockCollection(RichTextBox owner) { _owner = owner; }

		protected override void InsertItem(int index, Block item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));
			item.Owner = _owner;
			base.InsertItem(index, item);
		}
	}

	public class TextPointer
	{
		internal readonly RichTextBox Box;
		internal readonly int Offset;
		internal TextPointer(RichTextBox box, int offset) { Box = box; Offset = offset; }

		public DependencyObject Parent => Box.ElementAt(Offset);
		public int CompareTo(TextPointer position) => Offset.CompareTo(position.Offset);
		public TextPointer GetNextInsertionPosition(LogicalDirection direction) =>
			GetPositionAtOffset(direction == LogicalDirection.Forward ? 1 : -1, direction);
		public TextPointer GetPositionAtOffset(int offset, LogicalDirection direction) =>
			Offset + offset < 0 || Offset + offset > Box.Length ? null : new TextPointer(Box, Offset + offset);
		/// <summary>
		/// Always an empty-sized rectangle at the origin, since there is no layout. Silverlight
		/// returns the character's rendered bounds.
		/// </summary>
		public Rect GetCharacterRect(LogicalDirection direction) => new Rect();
	}

	public sealed class TextSelection
	{
		private readonly RichTextBox _box;
		internal TextSelection(RichTextBox box) { _box = box; Start = End = box.ContentStart; }

		public TextPointer Start { get; private set; }
		public TextPointer End { get; private set; }
		public string Text => _box.TextBetween(Start.Offset, End.Offset);

		/// <summary>
		/// This sets the range without raising SelectionChanged. The box's SelectionChanged and
		/// ContentChanged are never raised in this stub, while Silverlight raises them when the
		/// selection or content changes.
		/// </summary>
		public void Select(TextPointer anchorPosition, TextPointer movingPosition)
		{
			if (anchorPosition == null || movingPosition == null)
				throw new ArgumentNullException(anchorPosition == null ? nameof(anchorPosition) : nameof(movingPosition));
			bool ordered = anchorPosition.CompareTo(movingPosition) <= 0;
			Start = ordered ? anchorPosition : movingPosition;
			End = ordered ? movingPosition : anchorPosition;
		}

		public object GetPropertyValue(DependencyProperty formattingProperty) =>
			(_box.ElementAt(End.Offset > Start.Offset ? Start.Offset + 1 : Start.Offset) as TextElement)?.GetValue(formattingProperty);

		public void Insert(TextElement element)
		{
			// Always throws, where Silverlight replaces the selection with the element.
			throw new NotSupportedException("Text editing is not part of the Silverlight stand-in.");
		}
	}
}

namespace System.Windows.Controls
{
	public sealed class ContentChangedEventArgs : EventArgs
	{
	}

	public delegate void ContentChangedEventHandler(object sender, ContentChangedEventArgs e);

	public class RichTextBox : Control
	{
		private TextSelection _selection;

		public RichTextBox() { Blocks = new BlockCollection(this); }

		public BlockCollection Blocks { get; }
		public TextSelection Selection => _selection ?? (_selection = new TextSelection(this));
		public TextPointer ContentStart => new TextPointer(this, 0);
		public TextPointer ContentEnd => new TextPointer(this, Length);
		public Brush CaretBrush { get; set; }
		public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
		public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }

		public event RoutedEventHandler SelectionChanged;
		public event ContentChangedEventHandler ContentChanged;

		internal int LengthOf(Block block)
		{
			int length = 0;
			if (block is Paragraph paragraph)
				foreach (var inline in paragraph.Inlines)
					length += inline.Content.Length;
			return length;
		}

		internal int StartOf(Block block)
		{
			int offset = 0;
			foreach (var b in Blocks) {
				if (b == block)
					return offset;
				offset += LengthOf(b) + 1;
			}
			throw new InvalidOperationException("The block is not in this RichTextBox.");
		}

		internal int Length => Blocks.Count == 0 ? 0 : StartOf(Blocks[Blocks.Count - 1]) + LengthOf(Blocks[Blocks.Count - 1]);

		// The inline that holds the character before the offset, else the paragraph, else the box.
		internal DependencyObject ElementAt(int offset)
		{
			int start = 0;
			foreach (var block in Blocks) {
				int end = start + LengthOf(block);
				if (offset >= start && offset <= end) {
					int inlineStart = start;
					foreach (var inline in ((Paragraph)block).Inlines) {
						int inlineEnd = inlineStart + inline.Content.Length;
						if (offset > inlineStart && offset <= inlineEnd)
							return inline;
						inlineStart = inlineEnd;
					}
					return block;
				}
				start = end + 1;
			}
			return this;
		}

		internal string TextBetween(int from, int to)
		{
			var text = new StringBuilder();
			for (int i = 0; i < Blocks.Count; i++) {
				var block = Blocks[i];
				if (i > 0)
					text.Append('\n');
				foreach (var inline in ((Paragraph)block).Inlines)
					text.Append(inline.Content);
			}
			return text.ToString(from, to - from);
		}
	}
}
