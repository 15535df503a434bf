using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
	/// <summary>
	/// One symbol of the group verification table, drawn on the table's canvas: its crop inside a
	/// frame coloured by its state, inside a focus frame. Corrected, postponed and deleted symbols
	/// show their new value over the dimmed crop.
	/// </summary>
	public class GroupVerificationCell
	{
		// The table starts 10 px in; a cell with its focus frame is 50 + 2 * 4 + 2 * 6 = 70 px, the
		// table's pitch, so its state frame falls where GroupVerificationTable draws an empty cell.
		private const int TableOrigin = 10;
		private const int CellPitch = Constants.SymbolBitmapSize + Constants.SymbolSpacingSize;
		private const double LargeValueFontSize = 28;
		private const double SmallValueFontSize = 12;
		private const double DimmedSymbolOpacity = 0.3;
		private const string CheckedImagePath = "Images/BigCheckedCheckmark.png";
		private const string UncheckedImagePath = "Images/BigUncheckedCheckmark.png";

		private int _symbolIndex;
		private GroupVerificationObject _symbol;
		private WriteableBitmapWrapper _symbolBitmap;
		private Canvas _parentCanvas;
		private Border _focusBorder = new Border();
		private Border _stateBorder = new Border();
		private Image _symbolImage = new Image();
		private Image _valueImage = new Image();
		private TextBlock _valueTextBlock = new TextBlock();
		private ToolTip _toolTip;
		private Image _toolTipImage;

		public event MouseButtonEventHandler Clicked;

		public GroupVerificationCell( int index, int rowNumber, int columnNumber, GroupVerificationObject symbol,
			WriteableBitmapWrapper symbolBitmap, Canvas parentCanvas )
		{
			Assertions.ArgumentNotNull( symbol != null );
			_symbol = symbol;
			Assertions.ArgumentNotNull( symbolBitmap != null );
			_symbolBitmap = symbolBitmap;
			Assertions.ArgumentNotNull( parentCanvas != null );
			_parentCanvas = parentCanvas;
			_symbolIndex = index;

			_symbolBitmap.SetAsSourceForImage( _symbolImage );
			_valueImage.Stretch = Stretch.None;
			_valueTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
			_valueTextBlock.VerticalAlignment = VerticalAlignment.Center;

			Grid symbolGrid = new Grid();
			symbolGrid.Width = Constants.SymbolBitmapSize;
			symbolGrid.Height = Constants.SymbolBitmapSize;
			symbolGrid.Children.Add( _symbolImage );
			symbolGrid.Children.Add( _valueImage );
			symbolGrid.Children.Add( _valueTextBlock );

			_stateBorder.BorderThickness = new Thickness( Constants.SymbolStateBorderThickness );
			_stateBorder.Child = symbolGrid;

			_focusBorder.BorderThickness = new Thickness( Constants.SymbolFocusBorderThickness );
			// A transparent background makes the whole cell take clicks.
			_focusBorder.Background = new SolidColorBrush( Colors.Transparent );
			_focusBorder.Child = _stateBorder;
			_focusBorder.MouseLeftButtonDown += cellClicked;
			_focusBorder.SetValue( Canvas.LeftProperty, (double)( TableOrigin + columnNumber * CellPitch ) );
			_focusBorder.SetValue( Canvas.TopProperty, (double)( TableOrigin + rowNumber * CellPitch ) );

			UnsetFocus();
			redraw();
			_parentCanvas.Children.Add( _focusBorder );
		}

		public int SymbolIndex
		{
			get { return _symbolIndex; }
		}

		public VerificationObjectState SymbolState
		{
			get { return _symbol.State; }
		}

		public string InitialSymbolValue
		{
			get { return _symbol.InitialSymbolValue; }
		}

		/// <summary>
		/// The value is taken only for Corrected; it is set before the state so that state change
		/// handlers see it.
		/// </summary>
		public void ChangeSymbolState( VerificationObjectState newState, string newValue )
		{
			if( newState == VerificationObjectState.Corrected )
				_symbol.CorrectedSymbolValue = newValue;
			_symbol.State = newState;
			redraw();
		}

		public void SetFocus()
		{
			_focusBorder.BorderBrush = new SolidColorBrush( Colors.Black );
		}

		public void UnsetFocus()
		{
			_focusBorder.BorderBrush = new SolidColorBrush( Colors.Transparent );
		}

		/// <summary>
		/// Shows the symbol's context at half size below the cell, as the other verification views
		/// do. Nothing happens if the page image is not loaded.
		/// </summary>
		public void ShowToolTip()
		{
			HideToolTip();
			PageImage pageImage = App.CurrentTask.PageImages.GetPageImage( _symbol.PageId );
			if( pageImage == null )
				return;

			var bitmap = new PageBitmap( pageImage );
			var contextBitmap = bitmap.CreateCroppedBitmap( _symbol.ContextRect );
			bitmap.Clear();
			_toolTipImage = new Image();
			contextBitmap.SetAsSourceForImage( _toolTipImage );
			_toolTipImage.Width = _symbol.ContextRect.Width / 2;
			_toolTipImage.Height = _symbol.ContextRect.Height / 2;

			_toolTip = new ToolTip();
			_toolTip.Placement = PlacementMode.Bottom;
			_toolTip.PlacementTarget = _focusBorder;
			_toolTip.Content = _toolTipImage;
			_toolTip.IsOpen = true;
		}

		public void HideToolTip()
		{
			if( _toolTip != null ) {
				if( _toolTipImage != null )
					WriteableBitmapWrapper.ClearImageSource( _toolTipImage );
				_toolTip.IsOpen = false;
				_toolTip = null;
			}
		}

		public void Clear()
		{
			HideToolTip();
			WriteableBitmapWrapper.ClearImageSource( _symbolImage );
			_symbolBitmap.Clear();
			_parentCanvas.Children.Remove( _focusBorder );
		}

		#region Event handlers

		private void cellClicked( object sender, MouseButtonEventArgs e )
		{
			if( Clicked != null )
				Clicked( this, e );
		}

		#endregion

		/// <summary>
		/// Colours the state frame and shows the new value: the corrected value (a checked or
		/// unchecked image for checkmark symbols), the postponed or the deleted symbol.
		/// </summary>
		private void redraw()
		{
			Color stateColor = Colors.Gray;
			string valueText = string.Empty;
			string valueImagePath = null;
			switch( _symbol.State ) {
				case VerificationObjectState.Confirmed:
					stateColor = Colors.Green;
					break;
				case VerificationObjectState.Corrected:
					stateColor = Colors.Blue;
					if( _symbol.InitialSymbolValue == Constants.CheckedSymbol || _symbol.InitialSymbolValue == Constants.UncheckedSymbol )
						valueImagePath = _symbol.CorrectedSymbolValue == Constants.CheckedSymbol ? CheckedImagePath : UncheckedImagePath;
					else
						valueText = _symbol.CorrectedSymbolValue;
					break;
				case VerificationObjectState.Postponed:
					stateColor = Colors.Orange;
					valueText = Constants.PostponedSymbol;
					break;
				case VerificationObjectState.Deleted:
					stateColor = Colors.Red;
					valueText = Constants.DeletedSymbol;
					break;
			}

			var stateBrush = new SolidColorBrush( stateColor );
			_stateBorder.BorderBrush = stateBrush;
			_valueTextBlock.Foreground = stateBrush;
			_valueTextBlock.FontSize = valueText.Length > 1 ? SmallValueFontSize : LargeValueFontSize;
			_valueTextBlock.Text = valueText;
			_valueImage.Source = valueImagePath == null ? null : new BitmapImage( new Uri( valueImagePath, UriKind.Relative ) );
			_symbolImage.Opacity = valueText.Length > 0 || valueImagePath != null ? DimmedSymbolOpacity : 1.0;
		}
	}
}
