// Plays the browser host's part for the client (with the Silverlight stand-in's host class) against stubs/Server,
// which stands in for the product's web server. Usage: dotnet run --project example -- [port] (default 5080).
using Silverlight.StandIn;
using Torlatix.WelleLia.WebStations.DataVerification;

int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
foreach (string line in File.ReadLines(Path.Combine(AppContext.BaseDirectory, "host-page.txt"))) {
	string[] pair = line.Split('=', 2);
	if (pair.Length == 2 && !line.StartsWith('#'))
		Host.Attributes[pair[0].Trim()] = pair[1].Trim();
}
Host.Attributes["applicationServer"] = new UriBuilder(Host.Attributes["applicationServer"]) { Host = "127.0.0.1", Port = port }.Uri.ToString();
Host.XapSource = new Uri($"http://127.0.0.1:{port}/ClientBin/DataVerification.xap");
Host.IsolatedStorageRoot = Path.Combine(Path.GetTempPath(), "dv-example-isolated-storage");
Host.ClearIsolatedStorage();
Host.Log += line => Console.WriteLine(line);

Console.WriteLine($"host page: {Host.XapSource}, applicationServer {Host.Attributes["applicationServer"]}");
Host.Start<App>();
Host.Pump(() => Host.Page != null || Host.Navigations.Count > 0, 15000);
if (Host.Page == null) {
	Console.WriteLine("no verification page was shown");
	return 1;
}
Host.Pump(() => false, 2000); // the page loads its images meanwhile
var task = App.CurrentTask;
Console.WriteLine($"{Host.Page.GetType().Name} shown; task {task.TaskInformation.TaskId}: {task.GroupSets.Count} group set(s), "
	+ $"{task.CheckmarkSets.Count} checkmark set(s), {task.ContextSets.Count} context set(s)");
return 0;
