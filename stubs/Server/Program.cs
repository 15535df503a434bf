// Stands in for the product's web server (and the file service of its application server); not that server.
// Usage: dotnet run --project stubs/Server -- <port> <data folder>. Listens on 127.0.0.1; pages are found by
// file name under any folder (the client asks the folder that holds its XAP). What it records goes into plain
// files in the data folder: requests.log (every request), task-events.log, statistics.log, exceptions.log,
// settings-<userId>.txt and task-<taskId>.saved.xml.
using System.Text;
using System.Web;

if (args.Length < 2 || !int.TryParse(args[0], out int port)) {
	Console.Error.WriteLine("usage: Server <port> <data folder>");
	return 2;
}
string data = Path.GetFullPath(args[1]);
Directory.CreateDirectory(data);
object gate = new object();

var builder = WebApplication.CreateSlimBuilder();
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
builder.Logging.ClearProviders();
var app = builder.Build();

string file(string name) => Path.Combine(data, name);
void record(string name, string line) {
	lock (gate) {
		if (!File.Exists(file(name)))
			File.WriteAllText(file(name), "# Written by stubs/Server, which stands in for the product's web server.\n");
		File.AppendAllText(file(name), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {line}\n");
	}
}
// The session the server knows from the operator's login (session.txt): userId, taskId.
string session(string key) => File.ReadLines(file("session.txt"))
	.Select(l => l.Split('=', 2)).FirstOrDefault(p => p.Length == 2 && p[0].Trim() == key)?[1].Trim()
	?? throw new InvalidOperationException($"session.txt has no {key}");
string oneLine(string s) => s.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n");

app.Use(async (ctx, next) => {
	ctx.Request.EnableBuffering();
	await next();
	string line = $"{ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString}{ctx.Items["note"]} -> {ctx.Response.StatusCode}";
	record("requests.log", line);
	Console.WriteLine(line);
});

IResult text(string s, int status = 200) => Results.Text(s, "text/plain", Encoding.UTF8, status);
async Task<string> body(HttpRequest r) {
	r.Body.Position = 0;
	using var reader = new StreamReader(r.Body, Encoding.UTF8, leaveOpen: true);
	return await reader.ReadToEndAsync();
}
string savedTask() => file($"task-{session("taskId")}.saved.xml");
Dictionary<string, string> form(string s) => s.Split('&', StringSplitOptions.RemoveEmptyEntries)
	.Select(p => p.Split('=', 2)).GroupBy(p => HttpUtility.UrlDecode(p[0]))
	.ToDictionary(g => g.Key, g => HttpUtility.UrlDecode(g.First().ElementAtOrDefault(1) ?? ""));

var pages = new Dictionary<string, Func<HttpRequest, Task<IResult>>>(StringComparer.OrdinalIgnoreCase) {
	["UpdateTicket.aspx"] = async r => { record("task-events.log", "ticket updated (session kept)"); return text("OK"); },
	["CancelTask.aspx"] = async r => { record("task-events.log", $"task {session("taskId")} cancelled"); return text("OK"); },
	["NothingToVerify.aspx"] = async r => { record("task-events.log", $"task {session("taskId")} had nothing to verify"); return text("OK"); },
	["CloseTask.aspx"] = async r => { record("task-events.log", $"task {session("taskId")} closed"); return text("OK"); },
	["TaskAction.aspx"] = async r => {
		if (r.Query["action"] != "saveStat")
			return text($"unknown action '{r.Query["action"]}'", 400);
		int[] counts = new[] { "confirmed", "postponed", "corrected" }.Select(k => int.TryParse(r.Query[k], out int n) ? n : -1).ToArray();
		if (counts.Any(n => n < 0))
			return text("confirmed, postponed and corrected must be counts", 400);
		record("statistics.log", $"task {session("taskId")} confirmed={counts[0]} postponed={counts[1]} corrected={counts[2]}");
		return text("OK");
	},
	["SendToExceptions.aspx"] = async r => {
		string comment = r.Query["Comment"];
		if (string.IsNullOrEmpty(comment))
			return text("a comment is required", 400);
		bool saved = r.Query["saveChanges"] == "True";
		record("exceptions.log", $"task {session("taskId")} sent to exceptions, changes saved={saved}, comment={oneLine(comment)}");
		return text("OK");
	},
	["ServerAction.aspx"] = async r => {
		var f = form(await body(r));
		r.HttpContext.Items["note"] = $" action={f.GetValueOrDefault("action")}";
		string settings = file($"settings-{session("userId")}.txt");
		switch (f.GetValueOrDefault("action")) {
		case "SaveUserSettings":
			lock (gate)
				File.WriteAllText(settings, f.GetValueOrDefault("argument") ?? "");
			return text("OK");
		case "LoadUserSettings":
			lock (gate)
				return text(File.Exists(settings) ? File.ReadAllText(settings) : "");
		default:
			return text($"unknown action '{f.GetValueOrDefault("action")}'", 400);
		}
	},
	["LoadTaskXml.aspx"] = async r => {
		string saved = savedTask(), path = File.Exists(saved) ? saved : file($"task-{session("taskId")}.xml");
		return File.Exists(path) ? Results.File(File.ReadAllBytes(path), "text/xml; charset=utf-8") : text("no task XML", 404);
	},
	["SaveTaskXml.aspx"] = async r => {
		string xml = await body(r);
		r.HttpContext.Items["note"] = $" ({xml.Length} characters)";
		try {
			System.Xml.Linq.XDocument.Parse(xml);
		} catch (System.Xml.XmlException e) {
			return text("not XML: " + e.Message, 400);
		}
		lock (gate)
			File.WriteAllText(savedTask(), xml);
		record("task-events.log", $"task {session("taskId")} XML saved to {Path.GetFileName(savedTask())}");
		return text("OK");
	},
	["LoadPageImage.aspx"] = async r => {
		string name = $"{r.Query["pageId"]}_{r.Query["version"]}_{r.Query["stream"]}.png";
		string path = Path.Combine(data, "pages", name);
		return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && File.Exists(path)
			? Results.File(File.ReadAllBytes(path), "image/png") : text($"no page image {name}", 404);
	},
	// The file service of the application server (the page attribute applicationServer names it).
	// A load body names the object by its fields: type, id, version, streamName.
	["FileService"] = async r => {
		var f = form(await body(r));
		string[] keys = { "type", "id", "version", "streamName" };
		if (keys.Any(k => string.IsNullOrEmpty(f.GetValueOrDefault(k))))
			return text("the request body names no object (type, id, version, streamName)", 400);
		string name = string.Join("_", keys.Select(k => f[k]));
		string path = Path.Combine(data, "objects", name);
		return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && File.Exists(path)
			? Results.File(File.ReadAllBytes(path), "application/octet-stream") : text($"no object {name}", 404);
	},
};

app.Map("{**path}", async (HttpContext ctx) =>
	pages.TryGetValue(Path.GetFileName(ctx.Request.Path.Value ?? ""), out var page) ? await page(ctx.Request) : Results.NotFound());

Console.WriteLine($"stubs/Server (stands in for the product's web server) on http://127.0.0.1:{port}/, data in {data}");
app.Run();
return 0;
