/*
 * A wait dialog that shows a prompt with a wait cursor and no close button, applied once it loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Torlatix.WelleLia.WebStations.DataVerification {
	public partial class WaitChildWindow : ChildWindow {
		public WaitChildWindow(String prompt) {
			InitializeComponent();
			Loaded += WaitChildWindow_Loaded;
			// Loaded fires after construction, so _prompt is set before the handler copies it.
			_prompt = prompt;
		}

		private void WaitChildWindow_Loaded(object sender, RoutedEventArgs e) {
			Cursor = Cursors.Wait;
			HasCloseButton = false;
			promptTextBlock.Text = _prompt;
		}

		private String _prompt;
	}
}
