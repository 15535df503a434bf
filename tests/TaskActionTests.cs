/*
 * Checks how a verification task ends and what it leaves behind: finishing, cancelling,
 * discarding, sending to exceptions, tasks with nothing to verify or unreadable XML, a lost
 * connection, calls from the browser page, and the cookie and URL helpers. Most tests reset the
 * host, start until the group page shows with its image, make edits through edit or typeIntoName,
 * trigger an action and pump until a navigation. Results are read from the XML the server recorded
 * for task 1001, from the request, event, statistics and exception logs, and from the task files
 * in isolated storage.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Linq;
using Silverlight.StandIn;
using Torlatix.WelleLia.WebStations.DataVerification;
using Torlatix.WelleLia.WebStations.DataVerification.Resources;

namespace DataVerification.Tests;

public class TaskActionTests
{
	/// <summary>
	/// T holds task elements such as VerificationObject and WorkSet; D holds values such as
	/// TextValue.
	/// </summary>
	static readonly XNamespace T = "urn:dataverification:task", D = "urn:dataverification:document";

	/// <summary>
	/// clearStorage false keeps the previous run's local task copy and settings.
	/// </summary>
	static void start(XDocument taskXml = null, bool clearStorage = true)
	{
		TestHost.Reset(taskXml, clearStorage);
		TestHost.Start(shown);
	}

	// The group page is shown and has its page image, so no request of it is still under way.
	static bool shown() => Host.Page is GroupVerification && App.CurrentTask.PageImages.GetPageImage("501") != null;

	/// <summary>
	/// AbsolutePath excludes the query, so GetTask.aspx matches with or without its hash.
	/// </summary>
	static bool navigated(string page) => Host.Navigations.Any(u => u.AbsolutePath.EndsWith("/ClientBin/" + page));
	static string iso(string file) => Path.Combine(Host.IsolatedStorageRoot, file);
	/// <summary>
	/// The task XML as the server last recorded it for task 1001.
	/// </summary>
	static XDocument saved() => XDocument.Parse(TestHost.Recorded("task-1001.saved.xml"));
	static XElement savedObject(string reference) => saved().Descendants(T + "VerificationObject").Single(e => (string)e.Attribute("ReferenceString") == reference);
	/// <summary>
	/// SingleOrDefault gives null for a field no longer in any set, as in a resumed run.
	/// </summary>
	static ContextVerificationObject field(string reference) => App.CurrentTask.ContextSets.SelectMany(s => s.Fields).SingleOrDefault(f => f.ReferenceString == reference);

	/// <summary>
	/// The failure message lists any message boxes shown, which usually tell why the condition was
	/// not reached.
	/// </summary>
	static void pumpTo(Func<bool> until) => Assert.True(Host.Pump(until), "not reached; messages: " + string.Join(" | ", Host.MessageBoxes));

	// The operator corrects one symbol to 6 and confirms the name as "John Smith".
	static void edit()
	{
		// F2_2 from the first group set.
		GroupVerificationObject symbol = App.CurrentTask.GroupSets[0].Symbols.Single(s => s.ReferenceString == "F2_2");
		symbol.CorrectedSymbolValue = "6";
		symbol.State = VerificationObjectState.Corrected;
		field("F1").Text = "John Smith";
		field("F1").State = VerificationObjectState.Confirmed;
	}

	// On the field page the operator types over the name's uncertain "0", and does not move on.
	static ContextVerification typeIntoName()
	{
		App.ChangeVerificationStage(VerificationStage.ContextVerification);
		StackPanel editors = null;
		// Waits until the field page has built its editors.
		pumpTo(() => (editors = (Host.Page as ContextVerification)?.FindName("_fieldBlockPanel") as StackPanel)?.Children.Count > 0);
		((FieldBlockTextEditor)editors.Children[0]).Blocks.OfType<Paragraph>().First().Inlines.OfType<Run>().Single(r => r.Text == "0").Text = "o";
		// The change sits only in the editor and has not been written to the field.
		return (ContextVerification)Host.Page;
	}

	static void writeTaskFiles()
	{
		// Writes the task into the app's isolated store directly, so a cancel has a local copy to
		// delete.
		using var store = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication();
		App.CurrentTask.SaveXmlToIsolatedStorage(store);
		Assert.True(File.Exists(iso(VerificationTask.XmlFile)));
	}

	[Fact]
	public void NothingToVerifyClosesAndUnreadableXmlGoesToExceptions()
	{
		// A session with one document and page but no verification objects.
		TestHost.Reset(XDocument.Parse("<Session xmlns='urn:dataverification:task'><WorkSet BatchName='B'>"
			+ "<Document Id='301' Title='I' TemplateId='11' TemplateVersion='1'><Page Id='501' PageVersion='1' HasColorImage='false' /></Document></WorkSet></Session>"));
		// With nothing to verify the app reports it, logs it and returns to GetTask without
		// showing a page.
		TestHost.Start(() => navigated("GetTask.aspx"));
		Assert.Equal(new[] { StringRes.NothingToVerify }, Host.MessageBoxes);
		Assert.Contains("task 1001 had nothing to verify", TestHost.Recorded("task-events.log"));
		Assert.Null(Host.Page);

		XDocument rejected = TestHost.SampleTask();
		// An unknown state makes otherwise valid XML unreadable, just like text that is not XML at
		// all.
		rejected.Descendants(T + "VerificationObject").First().SetAttributeValue("State", "Bogus");
		foreach (Action setUp in new Action[] { () => TestHost.Reset(rejected),
			() => { TestHost.Reset(); File.WriteAllText(Path.Combine(TestHost.Data, "task-1001.xml"), "not XML"); } }) {
			setUp();
			TestHost.Start(() => navigated("GetTask.aspx"));
			Assert.Equal(new[] { StringRes.InvalidXml }, Host.MessageBoxes);
			// Each case is sent to exceptions unsaved, with the message as comment and its line
			// breaks escaped as \r and \n.
			Assert.Contains("changes saved=False, comment=" + StringRes.InvalidXml.Replace("\r", "\\r").Replace("\n", "\\n"), TestHost.Recorded("exceptions.log"));
			Assert.Null(Host.Page);
		}
	}

	[Fact]
	public void FinishSavesStatesAndOperatorThenClosesTask()
	{
		start();
		edit();
		App.ChangeVerificationStage(VerificationStage.VerificationCompleted);
		pumpTo(() => navigated("GetTask.aspx"));

		// Saved objects keep their operator states and corrected values; the deleted F2_4 is saved
		// as Initial.
		Assert.Equal("Corrected", (string)savedObject("F2_2").Attribute("State"));
		Assert.Equal("6", (string)savedObject("F2_2").Attribute("Value"));
		Assert.Equal("Initial", (string)savedObject("F2_4").Attribute("State"));
		Assert.Equal("Confirmed", (string)savedObject("F1").Attribute("State"));
		XElement text = savedObject("F1").Descendants(D + "TextValue").Single();
		// The typed text is saved as verified with all flags cleared.
		Assert.Equal(("John Smith", "0000000000", "true"), ((string)text.Attribute("Text"), (string)text.Attribute("Flags"), (string)text.Attribute("IsVerified")));
		XElement op = saved().Root.Element(T + "Operator");
		// Operator attributes: user 7, role 2, session 1, task 1001 and workstation WS-1.
		Assert.Equal("7 2 1 1001 WS-1", string.Join(" ", new[] { "UserId", "RoleId", "SessionId", "TaskId", "Workstation" }.Select(a => (string)op.Attribute(a))));
		// Stamped with the current local date.
		Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-ddT"), (string)op.Attribute("DateTime"));

		Assert.Contains("task 1001 confirmed=2 postponed=0 corrected=1", TestHost.Recorded("statistics.log"));
		string requests = TestHost.Recorded("requests.log");
		// Requests go in this order: task XML, then statistics, then closing.
		Assert.True(requests.IndexOf("SaveTaskXml.aspx") < requests.IndexOf("TaskAction.aspx?action=saveStat") && requests.IndexOf("TaskAction.aspx") < requests.IndexOf("CloseTask.aspx"), requests);
		// Closing navigates to GetTask with the token as hash.
		Assert.EndsWith("/ClientBin/GetTask.aspx?hash=t0k3n", Host.Navigations.Last().ToString());
		Assert.False(App.CurrentTask.ShouldConfirmExit);
	}

	[Fact]
	public void CancelClearsLocalCopyWithAndWithoutSavingFirst()
	{
		// Cancels both without and with saving the edits first.
		foreach (bool saveFirst in new[] { false, true }) {
			start();
			edit();
			writeTaskFiles();
			if (saveFirst)
				App.CurrentTask.SaveChangesAndCancelTask();
			else
				App.CurrentTask.Cancel();
			pumpTo(() => navigated("GetTask.aspx"));
			// Either way both local task files are deleted.
			Assert.False(File.Exists(iso(VerificationTask.XmlFile)) || File.Exists(iso(VerificationTask.TaskDataFile)));
			string requests = TestHost.Recorded("requests.log");
			Assert.Contains("task 1001 cancelled", TestHost.Recorded("task-events.log"));
			Assert.Equal(saveFirst, requests.Contains("SaveTaskXml.aspx"));
			if (saveFirst) {
				Assert.True(requests.IndexOf("SaveTaskXml.aspx") < requests.IndexOf("CancelTask.aspx"));
				Assert.Equal("Corrected", (string)savedObject("F2_2").Attribute("State"));
			}
			// Cancelling is logged as such, never as a close.
			Assert.DoesNotContain("closed", TestHost.Recorded("task-events.log"));
		}

		// cancelled from the field page, saving: what is typed into the current field is saved too
		start();
		// Cancelling from the field page and answering yes saves the changes, including the text
		// still in the editor.
		TestHost.MouseDown((UIElement)typeIntoName().FindName("cancelTaskTextBlock"));
		Host.Click((Button)Host.OpenWindows.OfType<CancelPromptChildWindow>().Single().FindName("_yesButton"));
		pumpTo(() => navigated("GetTask.aspx"));
		Assert.Equal("John Smith", (string)savedObject("F1").Descendants(D + "TextValue").Single().Attribute("Text"));
	}

	[Fact]
	public void DiscardMarksDocumentsInvalidThenCloses()
	{
		start();
		App.CurrentTask.Discard();
		pumpTo(() => navigated("GetTask.aspx"));
		// Every WorkSet is saved as invalid, no statistics are counted and the task is closed.
		Assert.All(saved().Descendants(T + "WorkSet"), w => Assert.Equal("True", (string)w.Attribute("MarkDocumentsInvalid")));
		Assert.Contains("task 1001 confirmed=0 postponed=0 corrected=0", TestHost.Recorded("statistics.log"));
		Assert.Contains("task 1001 closed", TestHost.Recorded("task-events.log"));
	}

	[Fact]
	public void SendToExceptionsWindowSendsCommentAndChoice()
	{
		foreach (string choice in new[] { "_saveChangesButton", "_doNotSaveChangesButton", "_cancelButton" }) {
			start();
			edit();
			App.CurrentTask.SendToExceptions();
			var window = Host.OpenWindows.OfType<SendToExceptionsChildWindow>().Single();
			Host.Click((Button)window.FindName(choice));
			// With an empty comment the save and don't-save buttons keep the window open, while
			// cancel closes it.
			Assert.Equal(choice != "_cancelButton", Host.OpenWindows.Contains(window)); // a send needs a comment
			((TextBox)window.FindName("CommentTextBox")).Text = "Page 2\nis torn";
			Host.Click((Button)window.FindName(choice));
			Assert.DoesNotContain(window, Host.OpenWindows);
			// Cancel sends nothing and leaves the task open with unsaved work.
			if (choice == "_cancelButton") {
				Host.Pump();
				Assert.Equal("", TestHost.Recorded("exceptions.log"));
				Assert.Empty(Host.Navigations);
				Assert.True(App.CurrentTask.ShouldConfirmExit);
				continue;
			}
			bool save = choice == "_saveChangesButton";
			pumpTo(() => navigated("GetTask.aspx"));
			// The comment's line break is logged as \n.
			Assert.Contains($"task 1001 sent to exceptions, changes saved={save}, comment=Page 2\\nis torn", TestHost.Recorded("exceptions.log"));
			// Edits reach the saved XML only through the save button.
			Assert.Equal(save, TestHost.Recorded("task-1001.saved.xml").Contains("State=\"Corrected\""));
		}
	}

	[Fact]
	public void LostConnectionKeepsWorkLocallyForTheSameTaskOnly()
	{
		start();
		edit();
		// A port taken and released at once, so connections to it are refused.
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		// Server pages are resolved next to the XAP, so every request now fails.
		Host.XapSource = new Uri($"http://127.0.0.1:{closedPort}/ClientBin/DataVerification.xap");
		App.ChangeVerificationStage(VerificationStage.VerificationCompleted);
		pumpTo(() => App.CurrentTask.IsInOfflineMode);
		var message = Assert.IsType<MessageBoxChildWindow>(Host.OpenWindows.Last());
		Assert.Equal(StringRes.ConnectionLost, ((TextBlock)message.FindName("_messageTextBlock")).Text);
		// In offline mode the work is kept in both local files and the operator is told the
		// connection was lost.
		Assert.True(File.Exists(iso(VerificationTask.TaskDataFile)));
		Assert.Contains("Corrected", File.ReadAllText(iso(VerificationTask.XmlFile)));
		Assert.True(App.CurrentTask.ShouldConfirmExit);
		Assert.Empty(Host.Navigations);
		Assert.DoesNotContain("SaveTaskXml", TestHost.Recorded("requests.log"));

		// offline, finishing may be tried again once the server answers
		Host.XapSource = new Uri(TestHost.ServerUrl + "DataVerification.xap");
		// Once the server answers again, finishing from offline mode closes the task.
		App.ChangeVerificationStage(VerificationStage.VerificationCompleted);
		pumpTo(() => navigated("GetTask.aspx"));
		Assert.Contains("task 1001 closed", TestHost.Recorded("task-events.log"));

		// A new run of task 1001 resumes from the local copy: F2_2 and F1 are done and gone from
		// their sets.
		start(clearStorage: false);
		Assert.Equal("F2_4", Assert.Single(App.CurrentTask.GroupSets[0].Symbols).ReferenceString);
		Assert.Null(field("F1"));

		TestHost.Reset(clearStorage: false);
		// Another task id ignores that copy and loads the server's unedited task.
		Host.Attributes["taskId"] = "1002";
		TestHost.Start(shown);
		Assert.Equal(2, App.CurrentTask.GroupSets[0].Symbols.Count);
		Assert.Equal("J0hn Smith", field("F1").Text);
	}

	[Fact]
	public void PageScriptCalls()
	{
		start();
		// The App registers itself for page script under "activity".
		var activity = (App)Host.ScriptableObjects.Single(p => p.Key == "activity").Value;
		Assert.Equal(0, activity.GetUserInactivityPeriod());
		edit();
		// Logging off navigates to login and keeps the edits locally, so unloading afterwards
		// needs no prompt.
		activity.LogOff();
		Assert.EndsWith("/ClientBin/Login.aspx", Host.Navigations.Single().ToString());
		Assert.True(File.Exists(iso(VerificationTask.TaskDataFile)));
		Assert.Contains("Corrected", File.ReadAllText(iso(VerificationTask.XmlFile)));
		Assert.Equal("", activity.OnBeforeUnload());

		TestHost.Reset();
		Host.UserAgent = "Mozilla/5.0 Chrome/120.0";
		TestHost.Start(shown);
		var page = (App)Host.ScriptableObjects.Single(p => p.Key == App.ScriptableObjectName).Value;
		// With this user agent the app registers under App.ScriptableObjectName, asks before
		// unload, has SessionId -1 and does not navigate yet.
		Assert.Equal(StringRes.VerificationAborted, page.OnBeforeUnload());
		Assert.Equal(-1, App.CurrentTask.TaskInformation.SessionId);
		Assert.Empty(Host.Navigations);
		// the operator comes back to the page: the root grid's MouseEnter (the stand-in has no way to raise it)
		var mouseEnter = (MouseEventHandler)typeof(UIElement).GetField("MouseEnter", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Host.RootVisual);
		mouseEnter(Host.RootVisual, new MouseEventArgs());
		// Coming back then sends the browser to GetTask, after which unloading no longer prompts.
		Assert.EndsWith("/ClientBin/GetTask.aspx?hash=t0k3n", Host.Navigations.Single().ToString());
		Assert.Equal("", page.OnBeforeUnload());

		// leaving the page while work is unsaved closes the session through the script function that startup defines
		TestHost.Reset();
		TestHost.Start(shown);
		object[] closed = null;
		// Replaces the script function startup defines, to capture its arguments.
		Host.SetScriptFunction("closeWelleLiaSession", args => closed = args);
		Assert.Contains(Host.Evals, e => e.Contains("window.closeWelleLiaSession = function"));
		Host.Exit();
		// Exiting with unsaved work calls it once with the session id.
		Assert.Equal("id=1", Assert.Single(closed));

		// the browser is closed on the field page: the copy kept for the next run has what is typed into the current field
		start();
		ContextVerification fieldPage = typeIntoName();
		// The field page registers itself for page script while shown.
		Assert.Same(fieldPage, Host.ScriptableObjects.Single(p => p.Key == ContextVerification.ScriptableObjectName).Value);
		Assert.Equal(StringRes.ClosePrompt, fieldPage.OnBeforeUnload());
		// Its unload prompt first saves the typed text into the local task copy.
		Assert.Contains("Text=\"John Smith\"", File.ReadAllText(iso(VerificationTask.XmlFile)));
	}

	[Fact]
	public void CookieValuesAndPageUrls()
	{
		TestHost.Reset();
		Assert.Equal("", App.GetCookieValue("a", ""));
		Host.Cookies = "ab=2; a=x=1&y=2";
		// An empty name returns the whole cookie string.
		Assert.Equal("ab=2; a=x=1&y=2", App.GetCookieValue("", ""));
		// "a" does not match the cookie "ab", and the value keeps the equals signs after its
		// first.
		Assert.Equal("x=1&y=2", App.GetCookieValue("a", ""));
		// A key picks one &-separated pair of the value; a missing key gives "".
		Assert.Equal("2", App.GetCookieValue("a", "y"));
		Assert.Equal("", App.GetCookieValue("a", "z"));
		Assert.Equal("", App.GetCookieValue("b", ""));

		// Only a real token adds a hash; an empty token and the word hash add nothing.
		foreach (var (token, hash) in new[] { ("t0k3n", "hash=t0k3n"), ("", null), ("hash", null) }) {
			TestHost.Reset();
			Host.Attributes["token"] = token;
			Host.Start<App>();
			Host.Pump(() => token == "" || shown());
			// The hash is appended with ? or, when the URL already has a query, with &.
			Assert.Equal(TestHost.ServerUrl + "GetTask.aspx" + (hash == null ? "" : "?" + hash), App.GetPageUrl("GetTask.aspx"));
			Assert.Equal(TestHost.ServerUrl + "A.aspx?b=1" + (hash == null ? "" : "&" + hash), App.GetPageUrl("A.aspx?b=1"));
		}
	}
}
