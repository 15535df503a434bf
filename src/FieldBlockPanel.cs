using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public class FieldBlockPanel
	{
		public const char NewBlockCharacter = (char)0xE019;
		public const char NewLineCharacter = (char)0x2028;
		private const int MinEditorHeight = 200;
		private const int ScrollPadding = 20;

		private ScrollViewer _parentScroll;
		private StackPanel _parentPanel;
		private TextBlock _errorTextBlock;

		private List<FieldBlockTextEditor> _editors = new List<FieldBlockTextEditor>();

		private ContextVerificationState _currentState;

		private Border _doubleVerificationErrorPanelBorder;
		private TextBlock _doubleVerificationErrorTextBlock;

		public FieldBlockPanel( ScrollViewer parentScroll, StackPanel parentPanel, ContextVerificationState currentState, TextBlock errorTextBlock, Border doubleVerificationErrorPanelBorder, TextBlock doubleVerificationErrorTextBlock )
		{
			Assertions.ArgumentNotNull( parentScroll != null );
			this._parentScroll = parentScroll;
			Assertions.ArgumentNotNull( parentPanel != null );
			this._parentPanel = parentPanel;
			Assertions.ArgumentNotNull( errorTextBlock != null );
			this._errorTextBlock = errorTextBlock;
			Assertions.ArgumentNotNull( currentState != null );
			this._currentState = currentState;

			_currentState.CurrentFieldIndexChanging += new EventHandler( currentFieldChanging );
			_currentState.CurrentFieldIndexChanged += new EventHandler( currentFieldChanged );

			this._doubleVerificationErrorPanelBorder = doubleVerificationErrorPanelBorder;
			this._doubleVerificationErrorTextBlock = doubleVerificationErrorTextBlock;

			_parentPanel.MouseLeftButtonDown += new MouseButtonEventHandler( panelClicked );
		}

		public void Redraw()
		{
			currentFieldChanging( this, EventArgs.Empty );
			currentFieldChanged( this, EventArgs.Empty );
		}

		public void SaveUserChanges()
		{
			saveUserChanges();
		}

		public bool IsCurrentFieldChanged()
		{
			string text = null;
			List<SymbolProperties> symbolFlags = new List<SymbolProperties>();

			foreach( FieldBlockTextEditor blockEditor in _editors ) {
				if( text == null )
					text = string.Empty;
				else {
					text += NewBlockCharacter;
					symbolFlags.Add( SymbolProperties.None );
				}

				blockEditor.AddBlockTextToString( ref text, symbolFlags, false );
			}
			return text != _currentState.CurrentField.Text;
		}

		public void SetEditorsMaxHeight(double newHeight)
		{
			foreach( FieldBlockTextEditor blockEditor in _editors ) {
				blockEditor.MaxHeight = Math.Max( MinEditorHeight, newHeight - ScrollPadding );
			}
		}

		#region Event handlers

		private void currentFieldChanging( object sender, EventArgs e )
		{
			foreach( FieldBlockTextEditor blockEditor in _editors )
				blockEditor.HideToolTip();

			saveUserChanges();
		}

		private void saveUserChanges()
		{
			string text = null;
			List<SymbolProperties> symbolFlags = new List<SymbolProperties>();

			foreach( FieldBlockTextEditor blockEditor in _editors ) {
				if( text == null )
					text = string.Empty;
				else {
					text += NewBlockCharacter;
					symbolFlags.Add( SymbolProperties.None );
				}

				blockEditor.AddBlockTextToString( ref text, symbolFlags,
					_currentState.CurrentField.State == VerificationObjectState.Confirmed );
			}
			_currentState.ChangeCurrentFieldText( text, symbolFlags );
		}

		private void currentFieldChanged( object sender, EventArgs e )
		{
			foreach( FieldBlockTextEditor blockEditor in _editors ) {
				blockEditor.Clear();
			}

			_editors.Clear();
			_parentPanel.Children.Clear();

			int startPosition = 0;
			for( int i = 0; i <= _currentState.CurrentField.Text.Length; i++ ) {
				if( i == _currentState.CurrentField.Text.Length || _currentState.CurrentField.Text[ i ] == NewBlockCharacter ) {
					FieldBlockTextEditor blockEditor = createBlockEditor( _currentState.CurrentField.Text.Substring( startPosition, i - startPosition ),
						_currentState.CurrentField.SymbolFlags.GetRange( startPosition, i - startPosition ), _editors.Count );
					startPosition = i + 1;
					_editors.Add( blockEditor );
				}
			}

			string formatErrorMessage = string.Empty;
			if( App.CurrentTask.TaskInformation.CheckClientFormatErrors )
				FormatErrorChecker.CheckField( _currentState.CurrentField, out formatErrorMessage );

			_errorTextBlock.Text = string.IsNullOrEmpty( formatErrorMessage ) ? string.Empty :
				formatErrorMessage + Resources.StringRes.ConfirmTest;
			_errorTextBlock.Visibility = string.IsNullOrEmpty( formatErrorMessage ) ? Visibility.Collapsed : Visibility.Visible;
			if( _currentState.CurrentField.State == VerificationObjectState.Confirmed ||
				 !string.IsNullOrEmpty( formatErrorMessage ) ||
				 string.IsNullOrEmpty( _currentState.CurrentField.DoubleVerificationError ) ) {
				_doubleVerificationErrorPanelBorder.Visibility = Visibility.Collapsed;
				_doubleVerificationErrorTextBlock.Text = string.Empty;
			}
			else {
				_doubleVerificationErrorPanelBorder.Visibility = Visibility.Visible;
				_doubleVerificationErrorTextBlock.Text = _currentState.CurrentField.DoubleVerificationError;
			}
		}

		private FieldBlockTextEditor createBlockEditor( string blockText, List<SymbolProperties> blockFlags, int blockIndex )
		{
			FieldBlockTextEditor blockEditor = new FieldBlockTextEditor( blockText, blockFlags,
				_currentState.CurrentField.ParagraphRects[ blockIndex ], _currentState.CurrentField.ContextRects[ blockIndex ], blockIndex );
#if !SILVERLIGHT2
			blockEditor.MaxHeight = Math.Max( MinEditorHeight, _parentScroll.ActualHeight - ScrollPadding );
#endif
			_parentPanel.Children.Add( blockEditor );
			return blockEditor;
		}

		private void panelClicked( object sender, MouseButtonEventArgs e )
		{
			foreach( FieldBlockTextEditor blockEditor in _editors )
				blockEditor.HideToolTip();
		}

		#endregion

		#region Formal field format check

		public bool CheckFormatErrors()
		{
			if( !App.CurrentTask.TaskInformation.CheckClientFormatErrors )
				return true;

			string confirmErrorQuestion;
			string text = string.Empty;
			List<SymbolProperties> symbolFlags = new List<SymbolProperties>();
			TemplateFieldBase templateField = DocumentTemplate.FindTemplateField( _currentState.CurrentField.ReferenceString );
			_editors[ 0 ].AddBlockTextToString( ref text, symbolFlags, false );
			if( templateField != null &&
				 !FormatErrorChecker.CheckEmptiness( text, templateField.CanBeEmpty, out confirmErrorQuestion ) ) {
				_errorTextBlock.Text = confirmErrorQuestion + Resources.StringRes.ConfirmTest;
				_errorTextBlock.Visibility = Visibility.Visible;
				MessageBoxChildWindow messageBox = new MessageBoxChildWindow( Resources.StringRes.ConfirmWithFormatErrors +
					Environment.NewLine + confirmErrorQuestion );
				messageBox.Show();
				return false;
			}

			switch( _currentState.CurrentField.ValueType ) {
				case FieldValueType.Text:
				case FieldValueType.Currency:
				case FieldValueType.CheckmarkGroup:
					return true;

				case FieldValueType.Number:
					if( FormatErrorChecker.IsStringNumber( text, out confirmErrorQuestion ) )
						return true;

					_errorTextBlock.Text = string.IsNullOrEmpty( confirmErrorQuestion ) ? string.Empty :
						confirmErrorQuestion + Resources.StringRes.ConfirmTest;
					_errorTextBlock.Visibility = string.IsNullOrEmpty( confirmErrorQuestion ) ? Visibility.Collapsed : Visibility.Visible;
					MessageBoxChildWindow messageBox = new MessageBoxChildWindow( Resources.StringRes.ConfirmWithFormatErrors +
						Environment.NewLine + confirmErrorQuestion );
					messageBox.Show();
					return false;

				case FieldValueType.DateTime:
				case FieldValueType.Date:
				case FieldValueType.Time:
					if( FormatErrorChecker.IsStringDateTime( _currentState.CurrentField.ValueType, text, out confirmErrorQuestion ) )
						return true;

					_errorTextBlock.Text = string.IsNullOrEmpty( confirmErrorQuestion ) ? string.Empty :
						confirmErrorQuestion + Resources.StringRes.ConfirmTest;
					_errorTextBlock.Visibility = string.IsNullOrEmpty( confirmErrorQuestion ) ? Visibility.Collapsed : Visibility.Visible;
					messageBox = new MessageBoxChildWindow( Resources.StringRes.ConfirmWithFormatErrors +
						Environment.NewLine + confirmErrorQuestion );
					messageBox.Show();
					return false;

				default:
					Assertions.ArgumentValid( false );
					return false;
			}
		}
		#endregion
	}
}
