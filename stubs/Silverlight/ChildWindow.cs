// Stand-in for the Silverlight 5 SDK's System.Windows.Controls.ChildWindow; not Silverlight.
// Show and Close record the open windows in Silverlight.StandIn.Host.OpenWindows; nothing is drawn.
using System;
using Silverlight.StandIn;

namespace System.Windows.Controls
{
	public class ChildWindow : ContentControl
	{
		private bool? _dialogResult;
		private bool _loaded;

		public bool HasCloseButton { get; set; } = true;

		public bool? DialogResult
		{
			get => _dialogResult;
			set
			{
				if (_dialogResult != value) {
					_dialogResult = value;
					Close();
				}
			}
		}

		public event EventHandler Closed;

		public void Show()
		{
			if (Host.OpenWindows.Contains(this))
				return;
			Host.OpenWindows.Add(this);
			Host.Write("window opened: " + GetType().Name);
			if (!_loaded) {
				_loaded = true;
				RaiseLoaded();
			}
		}

		public void Close()
		{
			if (Host.OpenWindows.Remove(this))
				Closed?.Invoke(this, EventArgs.Empty);
		}
	}
}
