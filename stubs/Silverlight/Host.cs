// Stand-in for Silverlight 5's browser host (the page, the plug-in and the operator); not Silverlight.
// Tests and the example set the host page up and read back what the program showed through this class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Silverlight.StandIn
{
	public static class Host
	{
		private static readonly Dictionary<string, Func<object[], object>> _scripts = new Dictionary<string, Func<object[], object>>();
		private static object _page;

		static Host()
		{
			IsolatedStorageRoot = Path.Combine(Path.GetTempPath(), "SilverlightStandIn", "IsolatedStorage");
			setDefaults();
		}

		public static IDictionary<string, string> Attributes { get; } = new Dictionary<string, string>();
		public static string Cookies { get; set; }
		public static string UserAgent { get; set; }
		public static string PluginId { get; set; }
		public static Uri XapSource { get; set; }
		public static string IsolatedStorageRoot { get; set; }
		public static long IsolatedStorageQuota { get; set; }
		public static IList<string> MessageBoxes { get; } = new List<string>();
		public static IList<Uri> Navigations { get; } = new List<Uri>();
		public static IList<string> Evals { get; } = new List<string>();
		public static IList<ChildWindow> OpenWindows { get; } = new List<ChildWindow>();
		public static IList<KeyValuePair<string, object>> ScriptableObjects { get; } = new List<KeyValuePair<string, object>>();
		public static event Action<string> Log;

		public static UIElement RootVisual => Application.Current?.RootVisual;

		public static object Page
		{
			get { var children = (RootVisual as Panel)?.Children; return children != null && children.Count > 0 ? children[0] : null; }
		}

		public static void Reset()
		{
			Deployment.Current.Dispatcher = new Dispatcher();
			Application.Current = null;
			Attributes.Clear();
			_scripts.Clear();
			MessageBoxes.Clear();
			Navigations.Clear();
			Evals.Clear();
			OpenWindows.Clear();
			ScriptableObjects.Clear();
			_page = null;
			setDefaults();
		}

		private static void setDefaults()
		{
			Cookies = string.Empty;
			UserAgent = "Mozilla/5.0";
			PluginId = "silverlightControlHost";
			XapSource = new Uri("http://127.0.0.1/ClientBin/DataVerification.xap");
			IsolatedStorageQuota = 1048576;
		}

		public static void SetScriptFunction(string name, Func<object[], object> fn) => _scripts[name] = fn;

		internal static Func<object[], object> ScriptFunction(string name) => _scripts.TryGetValue(name, out var fn) ? fn : null;

		public static void ClearIsolatedStorage()
		{
			if (Directory.Exists(IsolatedStorageRoot))
				Directory.Delete(IsolatedStorageRoot, true);
			Directory.CreateDirectory(IsolatedStorageRoot);
		}

		public static T Start<T>() where T : Application, new()
		{
			T app = null;
			Dispatcher.Run(() => { app = new T(); app.RaiseStartup(); });
			CheckPage();
			return app;
		}

		public static bool Pump(Func<bool> until = null, int timeoutMs = 10000)
		{
			Dispatcher dispatcher = Deployment.Current.Dispatcher;
			long start = Environment.TickCount64, lastRun = start;
			while (true) {
				if (until != null && until())
					return true;
				if (dispatcher.RunNext()) {
					CheckPage();
					lastRun = Environment.TickCount64;
					continue;
				}
				long now = Environment.TickCount64;
				if (until == null && now - lastRun >= 100)
					return true;
				if (now - start >= timeoutMs)
					return false;
				dispatcher.Wait(10);
			}
		}

		// The browser leaves the page: Silverlight raises Application.Exit.
		public static void Exit() => Dispatcher.Run(Application.Current.RaiseExit);

		public static void Click(ButtonBase button)
		{
			Dispatcher.Run(button.RaiseClick);
			CheckPage();
		}

		internal static void Write(string line) => Log?.Invoke(line);

		private static void CheckPage()
		{
			object page = Page;
			if (page != null && page != _page)
				Write("page: " + page.GetType().Name);
			_page = page;
		}
	}
}
