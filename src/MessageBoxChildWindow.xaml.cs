/*
 * Child window that shows the given message; OK sets DialogResult to true, which closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Torlatix.WelleLia.WebStations.DataVerification {
	public partial class MessageBoxChildWindow: ChildWindow {
		public MessageBoxChildWindow(String message) {
			InitializeComponent();
			_messageTextBlock.Text = message;
		}

		private void okButtonClicked(Object sender, RoutedEventArgs e) {
			this.DialogResult = true;
		}
	}
}
