/*
 * Asks the user to confirm a discard, using the task's prompt text when it is set and otherwise
 * the text from the markup, and closes with DialogResult true for yes or false for no.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public partial class DiscardPromptChildWindow: ChildWindow
	{
		public DiscardPromptChildWindow()
		{
			InitializeComponent();
			if( !String.IsNullOrEmpty( App.CurrentTask.TaskInformation.DiscardButtonPrompt ) )
				PromptTextBlock.Text = App.CurrentTask.TaskInformation.DiscardButtonPrompt;
		}

		#region Event handlers

		private void yesButtonClicked( object sender, RoutedEventArgs e )
		{
			this.DialogResult = true;
		}

		private void noButtonClicked( object sender, RoutedEventArgs e )
		{
			this.DialogResult = false;
		}

		#endregion
	}
}
