using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
	/// <summary>
	/// Read-only view of a field's text in a panel: a TextBlock for each text line, uncertain
	/// characters coloured as in FieldBlockTextEditor.
	/// </summary>
	public class RichTextViewer
	{
		// Silverlight's default TextBlock font size, scaled by SizeMultiplier.
		private const double BaseFontSize = 11;

		private StackPanel _parentPanel;
		private double _sizeMultiplier = 1;

		public RichTextViewer( StackPanel parentPanel )
		{
			Assertions.ArgumentNotNull( parentPanel != null );
			_parentPanel = parentPanel;
		}

		public double SizeMultiplier
		{
			get { return _sizeMultiplier; }
			set { _sizeMultiplier = value; }
		}

		/// <summary>
		/// Replaces the panel's content with the text. Flags run parallel to the text; with
		/// showUncertainSymbols false every character is drawn as certain, as FieldBlockTextEditor
		/// reads back a confirmed field.
		/// </summary>
		public void SetText( string text, List<SymbolProperties> flags, bool showUncertainSymbols )
		{
			Assertions.ArgumentNotNull( text != null );
			Assertions.ArgumentNotNull( flags != null );

			_parentPanel.Children.Clear();
			int startIndex = 0;
			for( int i = 0; i <= text.Length; i++ ) {
				// Block breaks are shown as line breaks too.
				if( i == text.Length || text[ i ] == FieldBlockPanel.NewLineCharacter || text[ i ] == FieldBlockPanel.NewBlockCharacter ) {
					addLine( text.Substring( startIndex, i - startIndex ), flags.GetRange( startIndex, i - startIndex ), showUncertainSymbols );
					startIndex = i + 1;
				}
			}
		}

		private void addLine( string line, List<SymbolProperties> flags, bool showUncertainSymbols )
		{
			TextBlock lineTextBlock = new TextBlock();
			lineTextBlock.FontSize = BaseFontSize * _sizeMultiplier;
			// One run for each stretch of equally certain characters.
			int startIndex = 0;
			for( int i = 1; i <= line.Length; i++ ) {
				bool isUncertain = showUncertainSymbols && ( flags[ startIndex ] & SymbolProperties.Uncertain ) != 0;
				if( i == line.Length || isUncertain != ( showUncertainSymbols && ( flags[ i ] & SymbolProperties.Uncertain ) != 0 ) ) {
					Run run = new Run();
					run.Text = line.Substring( startIndex, i - startIndex );
					run.Foreground = new SolidColorBrush( isUncertain ? FieldBlockTextEditor.UncertainSymbolColor : FieldBlockTextEditor.CertainSymbolColor );
					lineTextBlock.Inlines.Add( run );
					startIndex = i;
				}
			}
			_parentPanel.Children.Add( lineTextBlock );
		}
	}
}
