using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml.Linq;
using Silverlight.StandIn;
using Torlatix.WelleLia.WebStations.DataVerification;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataVerification.Tests;

/// <summary>
/// Runs stubs/Server in this process on a free 127.0.0.1 port with a fresh copy of its sample data in a
/// temporary folder, and starts the App through the Silverlight stand-in's host class.
/// </summary>
public static class TestHost
{
	public static readonly string Root = findRoot();
	public static readonly string Data = Path.Combine(Path.GetTempPath(), "dv-tests-" + Environment.ProcessId);
	public static readonly int Port = startServer();
	public static string ServerUrl => $"http://127.0.0.1:{Port}/ClientBin/";

	public static Dictionary<string, string> DefaultAttributes() => new() {
		["language"] = "en-US", ["token"] = "t0k3n", ["DatabaseGuid"] = "db",
		["DateTimeFormatsSeparator"] = "|", ["DateTimeFormats"] = "MM/dd/yyyy HH:mm:ss",
		["DateFormats"] = "MM/dd/yyyy", ["TimeFormats"] = "HH:mm:ss|HH:mm",
		["applicationServer"] = $"http://127.0.0.1:{Port}/FileService",
		["sessionId"] = "1", ["projectId"] = "1", ["batchId"] = "1", ["taskId"] = "1001", ["userId"] = "7",
		["userRole"] = "2", ["userMachine"] = "WS-1", ["projectGuid"] = "pg", ["projectName"] = "Sample",
		["taskComment"] = "Check the totals", ["useCustomAuthentication"] = "False", ["CheckClientFormatErrors"] = "False",
		["ShowPosponeButton"] = "True", ["ShowSaveChangesButton"] = "True", ["ShowSendToExceptionButton"] = "True",
		["ShowDiscardButton"] = "True", ["DiscardButtonCaption"] = "Discard", ["DiscardButtonToolTip"] = "Discard",
		["DiscardButtonPrompt"] = "Discard?", ["RejectButtonCaption"] = "Reject", ["RejectButtonToolTip"] = "Reject",
		["RejectButtonPrompt"] = "Reject?",
	};

	/// <summary>Fresh server data (the sample, or the given task XML), a reset host and empty isolated storage.</summary>
	public static void Reset(XDocument taskXml = null, bool clearStorage = true)
	{
		if (Directory.Exists(Data))
			Directory.Delete(Data, true);
		copy(Path.Combine(Root, "stubs", "Server", "data"), Data);
		taskXml?.Save(Path.Combine(Data, "task-1001.xml"));
		Host.Reset();
		Host.IsolatedStorageRoot = Path.Combine(Data + "-iso");
		if (clearStorage)
			Host.ClearIsolatedStorage();
		Host.XapSource = new Uri(ServerUrl + "DataVerification.xap");
		foreach (var pair in DefaultAttributes())
			Host.Attributes[pair.Key] = pair.Value;
	}

	/// <summary>Starts the App and pumps the dispatcher until the condition holds.</summary>
	public static App Start(Func<bool> until)
	{
		App app = Host.Start<App>();
		Assert.True(Host.Pump(until), "the condition was not reached; messages: " + string.Join(" | ", Host.MessageBoxes));
		return app;
	}

	public static XDocument SampleTask() => XDocument.Load(Path.Combine(Root, "stubs", "Server", "data", "task-1001.xml"));

	// The stand-in has no operator mouse; its event is raised as Silverlight would on a click.
	public static void MouseDown(System.Windows.UIElement element) =>
		((System.Windows.Input.MouseButtonEventHandler)typeof(System.Windows.UIElement).GetField("MouseLeftButtonDown", BindingFlags.Instance | BindingFlags.NonPublic)
			.GetValue(element))?.Invoke(element, new System.Windows.Input.MouseButtonEventArgs());

	/// <summary>What the server recorded in one of its files, or "" when it wrote none.</summary>
	public static string Recorded(string file) => File.Exists(Path.Combine(Data, file)) ? File.ReadAllText(Path.Combine(Data, file)) : "";

	private static string findRoot()
	{
		string dir = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(dir, "DataVerification.sln")))
			dir = Path.GetDirectoryName(dir);
		return dir;
	}

	private static void copy(string from, string to)
	{
		Directory.CreateDirectory(to);
		// What a server run records in the sample folder (git-ignored there) is not sample data.
		foreach (string f in Directory.GetFiles(from).Where(f => !f.EndsWith(".log") && !f.EndsWith(".saved.xml") && !Path.GetFileName(f).StartsWith("settings-")))
			File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
		foreach (string d in Directory.GetDirectories(from))
			copy(d, Path.Combine(to, Path.GetFileName(d)));
	}

	private static int startServer()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		string data = Data;
		copy(Path.Combine(Root, "stubs", "Server", "data"), data);
		MethodInfo entry = Assembly.Load("Server").EntryPoint;
		new Thread(() => entry.Invoke(null, new object[] { new[] { port.ToString(), data } })) { IsBackground = true }.Start();
		for (int i = 0; i < 200; i++) {
			try {
				using var client = new TcpClient("127.0.0.1", port);
				return port;
			} catch (SocketException) {
				Thread.Sleep(50);
			}
		}
		throw new InvalidOperationException("stubs/Server did not start");
	}
}
