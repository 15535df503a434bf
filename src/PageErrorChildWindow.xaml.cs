/*
 * Child window for an exception: the full error description is filled in on load, and clicking a
 * text block toggles its visibility. Reload closes the window with DialogResult false and cancel
 * closes it with true, so the caller tells the two apart by DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Torlatix.WelleLia.WebStations.DataVerification.Resources;

namespace Torlatix.WelleLia.WebStations.DataVerification {
	public partial class PageErrorChildWindow: ChildWindow {
		private Exception _error;
		
		public PageErrorChildWindow(Exception error) {
			InitializeComponent();
			// A null error fails the assertion here rather than later in ChildWindow_Loaded.
			Assertions.ArgumentNotNull(error != null);
			_error = error;
		}

		private void ChildWindow_Loaded(Object sender, RoutedEventArgs e) {
			// The description is built when the window loads, after InitializeComponent has
			// created detailsTextBlock.
			detailsTextBlock.Text = Tools.GetFullErrorDescription(_error);
		}

		private void TextBlock_MouseLeftButtonDown(Object sender, System.Windows.Input.MouseButtonEventArgs e) {
			detailsTextBlock.Visibility = detailsTextBlock.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
		}

		private void reloadButton_Click(object sender, RoutedEventArgs e) {
			DialogResult = false;
		}

		private void cancelButton_Click(object sender, RoutedEventArgs e) {
			DialogResult = true;
		}
	}
}
