/*
 * Drives the verification app through its stages on a test host and checks what each stage passes
 * on. Each test edits a sample task with the XML helpers below, resets the host with it, starts
 * the app until a condition holds, then sets model state or clicks controls and pumps until the
 * effect appears. Effects are read from the model, from shown controls and from files the host
 * records, such as the request log that requests counts and the settings stored for user 7. The
 * tests cover group results feeding fields and checkmarks, user settings kept locally and on the
 * server, page image loading and caching, and the checkmark page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using Silverlight.StandIn;
using Torlatix.WelleLia.WebStations.DataVerification;
using Torlatix.WelleLia.WebStations.DataVerification.Resources;

namespace DataVerification.Tests;

public class StageTests
{
	/// <summary>
	/// Task elements such as VerificationObject, VerificationGroup and Page live in T; values
	/// inside them such as TextValue, Field and Rect live in D.
	/// </summary>
	static readonly XNamespace T = "urn:dataverification:task", D = "urn:dataverification:document";

	/// <summary>
	/// First throws when no verification object has the reference, so looking up an absent object
	/// fails the test at once.
	/// </summary>
	static XElement obj(XDocument xml, string reference) =>
		xml.Descendants(T + "VerificationObject").First(e => (string)e.Attribute("ReferenceString") == reference);

	/// <summary>
	/// When text is given, Flags is set too, and a null flags removes that attribute, since
	/// SetAttributeValue with null deletes it; Single requires the object to hold exactly one
	/// TextValue.
	/// </summary>
	static XElement copy(XElement o, string reference, string text = null, string flags = null)
	{
		// The XElement copy constructor copies the whole subtree, so the edits below leave the
		// source object in the task untouched.
		var c = new XElement(o);
		c.SetAttributeValue("ReferenceString", reference);
		if (text != null) {
			c.Descendants(D + "TextValue").Single().SetAttributeValue("Text", text);
			c.Descendants(D + "TextValue").Single().SetAttributeValue("Flags", flags);
		}
		return c;
	}

	/// <summary>
	/// A group holding one symbol object in state Initial on page 501; the group's reference is the
	/// recognised value, and both rectangles are passed as bracketed coordinate strings.
	/// </summary>
	static XElement symbols(string value, string reference, string rect, string region) =>
		new XElement(T + "VerificationGroup", new XAttribute("ReferenceString", value),
			new XElement(T + "VerificationObject", new XAttribute("ReferenceString", reference), new XAttribute("State", "Initial"),
				new XAttribute("Value", value), new XAttribute("PageId", "501"), new XAttribute("CharacterRectangle", rect),
				new XElement(T + "ContextRegion", new XAttribute("PageId", "501"), new XElement(D + "Rect", region))));

	/// <summary>
	/// Description and VerificationMode both get the mode name, and the given objects become the
	/// group's children.
	/// </summary>
	static XElement fields(string mode, params XElement[] objects) =>
		new XElement(T + "VerificationGroup", new XAttribute("Description", mode), new XAttribute("VerificationMode", mode), objects);

	// The task with a second page, 502 (no colour image), whose image is a copy of 501's.
	static void resetWithPage502(XDocument xml)
	{
		// Single needs the task to have exactly one Page; the new page follows it with version 1
		// and no colour image.
		xml.Descendants(T + "Page").Single().AddAfterSelf(new XElement(T + "Page", new XAttribute("Id", "502"), new XAttribute("PageVersion", "1"), new XAttribute("HasColorImage", "false")));
		TestHost.Reset(xml);
		// Image files are named by page id, version and stream, so this file answers requests for
		// page 502's black-and-white image.
		File.Copy(Path.Combine(TestHost.Data, "pages", "501_1_blackWhitePageImage.png"), Path.Combine(TestHost.Data, "pages", "502_1_blackWhitePageImage.png"));
	}

	/// <summary>
	/// Each log line is one request, so requests("pageId=502") counts every stream fetched for that
	/// page.
	/// </summary>
	static int requests(string text) => TestHost.Recorded("requests.log").Split('\n').Count(l => l.Contains(text));

	[Fact]
	public void GroupResultsReachFieldsAndCheckmarksAndCertainObjectsLeaveTheirSets()
	{
		XDocument xml = TestHost.SampleTask();
		// groups receives the extra symbol groups; sample is the first field set of the context
		// stage.
		XElement groups = xml.Descendants(T + "GroupVerification").Single(), sample = xml.Descendants(T + "ContextVerification").Single().Element(T + "VerificationGroup");
		// F1_1 lies inside the name field's region, while F4\1 and F5\2 are symbols for checkmarks
		// in two groups, with values true and false.
		groups.Add(symbols("0", "F1_1", "[30, 22, 40, 48]", "[20, 20, 220, 50]"),
			symbols("true", @"F4\1", "[20, 200, 40, 220]", "[10, 190, 300, 230]"),
			symbols("false", @"F5\2", "[120, 200, 140, 220]", "[10, 190, 300, 230]"));
		sample.SetAttributeValue("VerificationMode", "VerifyUncertain");
		// Gives F2's text new flags; after the group stage only the last of them is still
		// Uncertain.
		obj(xml, "F2").Descendants(D + "TextValue").Single().SetAttributeValue("Flags", "001011");
		// The Card boolean no longer needs verification.
		xml.Descendants(D + "Field").Single(f => (string)f.Attribute("Name") == "Card").Element(D + "BoolValue").SetAttributeValue("NeedVerification", "false");
		// Adds a never-verified set and an always-verified set, the latter holding F8 with text
		// "ok" and a copy of F4 under reference F5.
		sample.AddAfterSelf(fields("VerifyNever", copy(obj(xml, "F1"), "F6"), copy(obj(xml, "F4"), "F7")),
			fields("VerifyAlways", copy(obj(xml, "F1"), "F8", "ok", "00"), copy(obj(xml, "F4"), "F5")));
		TestHost.Reset(xml);
		TestHost.Start(() => Host.Page is GroupVerification);
		VerificationTask task = App.CurrentTask;
		GroupVerificationObject symbol(string r) => task.GroupSets.SelectMany(s => s.Symbols).Single(s => s.ReferenceString == r);
		ContextVerificationObject field(string r) => task.ContextSets.SelectMany(s => s.Fields).Single(f => f.ReferenceString == r);
		CheckmarkGroupObject marks(string r) => task.CheckmarkSets.SelectMany(s => s.CheckmarkGroups).Single(g => g.ReferenceString == r);
		// Captured before the stage change: afterwards F1 and F4 leave their sets, and the Single
		// lookups above could no longer find them.
		ContextVerificationObject f1 = field("F1"), f2 = field("F2");
		CheckmarkGroupObject f4 = marks("F4"), f5 = marks("F5");
		// The sample set and both added field sets.
		Assert.Equal(3, task.ContextSets.Count);

		// Operator results: F2_2 corrected to 6, F2_4 deleted, F1_1 and F4\1 confirmed, F5\2
		// corrected to true.
		symbol("F2_2").CorrectedSymbolValue = "6";
		symbol("F2_2").State = VerificationObjectState.Corrected;
		symbol("F2_4").State = VerificationObjectState.Deleted;
		symbol("F1_1").State = VerificationObjectState.Confirmed;
		symbol(@"F4\1").State = VerificationObjectState.Confirmed;
		symbol(@"F5\2").CorrectedSymbolValue = "true";
		symbol(@"F5\2").State = VerificationObjectState.Corrected;
		// Leaving the group stage is what applies these results to fields and checkmarks.
		App.ChangeVerificationStage(VerificationStage.CheckmarkGroupVerification);
		Assert.True(Host.Pump(() => Host.Page is CheckmarkVerification));

		// F2's corrected and deleted symbols change its text, and only its last flag stays
		// Uncertain.
		Assert.Equal("126.0", f2.Text);
		Assert.Equal(new[] { SymbolProperties.None, SymbolProperties.None, SymbolProperties.None, SymbolProperties.None, SymbolProperties.Uncertain }, f2.SymbolFlags);
		// Confirming the name's only group symbol clears its uncertainty without changing its
		// text.
		Assert.Equal("J0hn Smith", f1.Text);
		Assert.DoesNotContain(SymbolProperties.Uncertain, f1.SymbolFlags);
		// A corrected or confirmed checkmark symbol leaves its checkmark checked and verified; F4,
		// whose mark was confirmed, becomes Confirmed itself.
		Assert.True(f5.Checkmarks[1].IsChecked && f5.Checkmarks[1].IsVerified);
		Assert.True(f4.Checkmarks[0].IsChecked && f4.Checkmarks[0].IsVerified);
		Assert.Equal(VerificationObjectState.Confirmed, f4.State);
		// The never-verified set is gone, and the now certain F1 and F4 have left their sets.
		Assert.Equal(new[] { FieldVerificationMode.VerifyUncertain, FieldVerificationMode.VerifyAlways }, task.ContextSets.Select(s => s.VerificationMode));
		Assert.Equal(new[] { "F2", "F8" }, task.ContextSets.SelectMany(s => s.Fields).Select(f => f.ReferenceString));
		Assert.Equal(new[] { "F5" }, task.CheckmarkSets.SelectMany(s => s.CheckmarkGroups).Select(g => g.ReferenceString));
	}

	[Fact]
	public void UserSettingsAreKeptAcrossRunsAndGoToAndComeFromTheServer()
	{
		TestHost.Reset();
		TestHost.Start(() => Host.Page is GroupVerification);
		// Each setting change is sent to the server, which keeps it in settings-7.txt.
		App.CurrentSettings.PageImageZoomPercentage = 150;
		App.CurrentSettings.SelectWholeFieldText = true;
		Assert.True(Host.Pump(() => TestHost.Recorded("settings-7.txt").Contains("<SelectWholeFieldText>true<")));
		// Kept to seed the server copy of a later run.
		string onServer = TestHost.Recorded("settings-7.txt");

		// With isolated storage kept, the next run reads settings from its local copy and sends no
		// LoadUserSettings request.
		TestHost.Reset(clearStorage: false);
		TestHost.Start(() => Host.Page is GroupVerification);
		Assert.Equal(150, App.CurrentSettings.PageImageZoomPercentage);
		Host.Pump();
		Assert.Equal(0, requests("action=LoadUserSettings"));

		// With storage cleared and the server copy put back, settings come from one server request
		// and are then written to the local UserSettings.xml.
		TestHost.Reset();
		File.WriteAllText(Path.Combine(TestHost.Data, "settings-7.txt"), onServer);
		TestHost.Start(() => App.CurrentSettings?.PageImageZoomPercentage == 150);
		Assert.Equal(1, requests("action=LoadUserSettings"));
		Assert.Contains("<PageImageZoomPercentage>150<", File.ReadAllText(Path.Combine(Host.IsolatedStorageRoot, "UserSettings.xml")));

		// One OK that switches the selection mode sets two settings: the second is sent once the first is saved.
		Assert.True(Host.Pump(() => Host.Page is GroupVerification));
		// Opens the settings window through its link.
		TestHost.MouseDown((UIElement)((GroupVerification)Host.Page).FindName("_settingsLink"));
		var window = Host.OpenWindows.OfType<SettingsChildWindow>().Single();
		((RadioButton)window.FindName("SelectFirstUncertain")).IsChecked = true;
		((RadioButton)window.FindName("SelectWholeText")).IsChecked = false; // the stand-in applies no GroupName
		Host.Click((Button)window.FindName("OkButton"));
		// Waits, without pumping, until the first setting reaches the server.
		Assert.True(SpinWait.SpinUntil(() => TestHost.Recorded("settings-7.txt").Contains("<SelectFirstUncertainCharacter>true<"), 10000));
		// After a short wait the server copy still holds the old SelectWholeFieldText, so the
		// second value is only sent once pumping lets the first save complete.
		Thread.Sleep(200);
		Assert.Contains("<SelectWholeFieldText>true<", TestHost.Recorded("settings-7.txt"));
		Assert.True(Host.Pump(() => TestHost.Recorded("settings-7.txt").Contains("<SelectWholeFieldText>false<")));
		Host.Pump();
		// Both values end up in the server copy, in this element order.
		Assert.Contains("<SelectFirstUncertainCharacter>true</SelectFirstUncertainCharacter><SelectWholeFieldText>false<", TestHost.Recorded("settings-7.txt"));
	}

	[Fact]
	public void PageImagesComeInTheTasksStreamsAreCachedAndAMissingOneIsReportedOnce()
	{
		XDocument xml = TestHost.SampleTask();
		resetWithPage502(xml);
		// Waits until 501's black-and-white image is cached.
		TestHost.Start(() => App.CurrentTask?.PageImages.GetPageImage("501") != null);
		PageImageCollection images = App.CurrentTask.PageImages;
		var shown = new Image();
		// shown is the Image the viewer draws into; its Tag names the page last drawn.
		var viewer = new ScalablePageImageViewer(new Border(), new ScrollViewer(), new Canvas(), shown, new RectangleGeometry(), null, new RectangleGeometry());
		Rect region = new Rect(20, 70, 140, 30);
		PageImage blackWhite = images.GetPageImage("501");
		// 502 is not cached yet, so it is requested; 501 is in the cache and is drawn at once.
		viewer.Draw("502", region, region);
		viewer.Draw("501", region, region);
		// page 502 comes after page 501 was drawn from the cache, and is not drawn over it
		Assert.True(Host.Pump(() => images.GetPageImage("502") != null));
		Assert.Equal("501", shown.Tag);
		// In colour mode 501 fetches its colour stream; 502 has no colour image, so its
		// black-and-white stream is fetched a second time.
		images.ShouldUseColorImages = true;
		viewer.Draw("501", region, region);
		viewer.Draw("502", region, region);
		Assert.True(Host.Pump(() => images.GetPageImage("501") != null && images.GetPageImage("502") != null && requests("pageId=502") == 2));
		// Drawn again in colour mode, 502 comes from the cache and the request count stays at two.
		viewer.Draw("502", region, region);
		images.ShouldUseColorImages = false;
		Host.Pump();
		// Switching back gives the same black-and-white object for 501 instead of a new load.
		Assert.Same(blackWhite, images.GetPageImage("501"));
		Assert.Equal(1, requests("pageId=501&version=1&stream=blackWhitePageImage"));
		Assert.Equal(1, requests("pageId=501&version=1&stream=colorPageImage"));
		Assert.Equal(2, requests("pageId=502&version=1&stream=blackWhitePageImage"));
		Assert.Empty(Host.MessageBoxes);

		xml = TestHost.SampleTask();
		// The task now asks for redacted streams, and the host answers them with 404, as the log
		// shows.
		xml.Root.SetAttributeValue("HideAreaWithoutVerificationData", "true");
		TestHost.Reset(xml);
		TestHost.Start(() => requests("stream=redactedBlackWhitePageImage -> 404") == 1);
		App.CurrentTask.PageImages.ShouldUseColorImages = true;
		// A second failing load, of the redacted colour stream.
		new LoadPageImageRequest("501").DoRequest();
		Assert.True(Host.Pump(() => requests("stream=redactedColorPageImage -> 404") == 1));
		Host.Pump();
		// Both failures together show a single loading-error message.
		Assert.Equal(new[] { StringRes.PageImageLoadingError }, Host.MessageBoxes);
	}

	[Fact]
	public void CheckmarkPageSwitchesSelectionModeAndConfirmingTheLastGroupMovesToFields()
	{
		// A second group, on page 502, after Payment.
		XDocument xml = TestHost.SampleTask();
		// F9 is a copy of Payment whose every PageId points to page 502.
		XElement onPage502 = copy(obj(xml, "F4"), "F9");
		foreach (XAttribute pageId in onPage502.Descendants().Attributes("PageId"))
			pageId.Value = "502";
		// Placed right after Payment in the same set, so it is the next group.
		obj(xml, "F4").AddAfterSelf(onPage502);
		resetWithPage502(xml);
		// Waits for 501's image, so only page 502's image can still be loading later.
		TestHost.Start(() => Host.Page is GroupVerification && App.CurrentTask.PageImages.GetPageImage("501") != null);
		CheckmarkGroupObject payment = App.CurrentTask.CheckmarkSets.Single().CheckmarkGroups.First();
		App.ChangeVerificationStage(VerificationStage.CheckmarkGroupVerification);
		StackPanel panel = null;
		// The panel holds one row per checkmark of the shown group; Payment has two.
		Assert.True(Host.Pump(() => (panel = (Host.Page as CheckmarkVerification)?.FindName("_checkmarkGroupPanel") as StackPanel)?.Children.Count == 2));
		var page = (CheckmarkVerification)Host.Page;
		var link = (TextBlock)page.FindName("selectionModeLink");
		// The third child of the i-th checkmark row is its name text, which selects that checkmark
		// on mouse down.
		TextBlock name(int i) => (TextBlock)((StackPanel)panel.Children[i]).Children[2];

		// The link toggles between single and multiple selection and shows the current mode.
		TestHost.MouseDown(link);
		Assert.True(App.CurrentSettings.IsMultipleSelectionForCheckmarks);
		Assert.Equal("Multiple selection", link.Text);
		// In multiple mode the click adds the second checkmark to the first, which was already
		// checked.
		TestHost.MouseDown(name(1));
		Assert.Equal(new[] { true, true }, payment.Checkmarks.Select(c => c.IsChecked));
		TestHost.MouseDown(link);
		Assert.False(App.CurrentSettings.IsMultipleSelectionForCheckmarks);
		// In single mode the click leaves only the clicked checkmark checked.
		TestHost.MouseDown(name(1));
		Assert.Equal(new[] { false, true }, payment.Checkmarks.Select(c => c.IsChecked));

		// Back from the group on page 502 before that page comes: its late page is not cut into Payment's marks.
		Host.Click((Button)page.FindName("nextFieldButton"));
		Host.Click((Button)page.FindName("prevFieldButton"));
		// The first child of a checkmark row shows that mark's image cut from the page.
		ImageSource mark() => ((Image)((StackPanel)panel.Children[0]).Children[0]).Source;
		ImageSource cut = mark();
		Assert.True(Host.Pump(() => App.CurrentTask.PageImages.GetPageImage("502") != null));
		Host.Pump();
		// Page 502's arrival leaves Payment's cut image as it was.
		Assert.Same(cut, mark());

		var confirm = (Button)page.FindName("confirmFieldButton");
		// Confirm becomes enabled only after pumping, both here and after moving to the next
		// group.
		Assert.True(Host.Pump(() => confirm.IsEnabled));
		// The first confirm takes Payment, the second F9; confirming that last group moves the app
		// to the field page.
		Host.Click(confirm);
		Assert.True(Host.Pump(() => confirm.IsEnabled));
		Host.Click(confirm);
		Assert.True(Host.Pump(() => Host.Page is ContextVerification));
		Assert.Equal(VerificationObjectState.Confirmed, payment.State);
	}
}
