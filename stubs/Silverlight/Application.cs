// Stand-in for Silverlight 5 (System.Windows.Application and its host); not Silverlight.
using System;
using System.Windows.Interop;

namespace System.Windows
{
	public class Application
	{
		public Application()
		{
			Current = this;
		}

		public static Application Current { get; internal set; }
		public SilverlightHost Host { get; } = new SilverlightHost();
		public UIElement RootVisual { get; set; }

		public ResourceDictionary Resources { get; } = new ResourceDictionary();

		public event StartupEventHandler Startup;
		public event EventHandler Exit;
		public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

		public static void LoadComponent(object component, Uri resourceLocator) => XamlLoader.Load(component, resourceLocator);

		internal void RaiseStartup() => Startup?.Invoke(this, new StartupEventArgs());

		internal void RaiseExit() => Exit?.Invoke(this, EventArgs.Empty);

		internal bool RaiseUnhandledException(Exception exception)
		{
			var e = new ApplicationUnhandledExceptionEventArgs(exception, false);
			UnhandledException?.Invoke(this, e);
			return e.Handled;
		}
	}

	public sealed class StartupEventArgs : EventArgs
	{
		internal StartupEventArgs() { }
	}

	public delegate void StartupEventHandler(object sender, StartupEventArgs e);

	public class ApplicationUnhandledExceptionEventArgs : EventArgs
	{
		public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
		{
			ExceptionObject = ex;
			Handled = handled;
		}

		public Exception ExceptionObject { get; }
		public bool Handled { get; set; }
	}
}

namespace System.Windows.Interop
{
	public sealed class SilverlightHost
	{
		public Uri Source => global::Silverlight.StandIn.Host.XapSource;
	}
}
