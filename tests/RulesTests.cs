/*
 * Tests the verification rules without a browser. They cover rectangle and state conversion in
 * Tools, the character counts and progress of TaskStatistics and the cropping of
 * WriteableBitmapWrapper. They also cover moving through fields in the checkmark and context
 * stages and the XML round trip of VerificationXmlProcessor. The two tests that need a running
 * application first call TestHost.Reset and TestHost.Start, then wait on Host.Page through
 * Host.Pump, because Host and App.CurrentTask are static and shared by every test.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Silverlight.StandIn;
using Torlatix.WelleLia.WebStations.DataVerification;
using static Torlatix.WelleLia.WebStations.DataVerification.VerificationObjectState;

namespace DataVerification.Tests;

public class RulesTests
{
	/// <summary>
	/// Task elements such as VerificationObject and Operator are in T's namespace, and the value
	/// elements TextValue, Choice and BoolValue are in D's. obj finds a VerificationObject by
	/// ReferenceString anywhere in the task and throws if none matches.
	/// </summary>
	static readonly XNamespace T = "urn:dataverification:task", D = "urn:dataverification:document";

	static XElement obj(XDocument xml, string reference) =>
		xml.Descendants(T + "VerificationObject").First(e => (string)e.Attribute("ReferenceString") == reference);

	[Fact]
	public void ToolsParseRectanglesAndStates()
	{
		// The four numbers are left, top, right and bottom, not a size: [10, 20, 110, 70] gives
		// width 110 - 10 = 100 and height 70 - 20 = 50. Brackets are optional, and commas, spaces
		// or both separate the numbers.
		foreach (string form in new[] { "[10, 20, 110, 70]", "10,20,110,70", "[10,  20 ,110 70]" })
			Assert.Equal(new Rect(10, 20, 100, 50), Tools.ParseRectangle(form));
		// Three numbers are refused with ArgumentException.
		Assert.Throws<ArgumentException>(() => Tools.ParseRectangle("[10, 20, 110]"));

		var names = new Dictionary<VerificationObjectState, string> {
			[Confirmed] = "Confirmed", [Corrected] = "Corrected", [Deleted] = "Deleted", [Initial] = "Initial", [Postponed] = "Postponed",
		};
		// Each name written in upper case parses back to its own state.
		foreach (var pair in names) {
			Assert.Equal(pair.Value, Tools.ConvertStateToString(pair.Key));
			Assert.Equal(pair.Key, Tools.ConvertStringToState(pair.Value.ToUpperInvariant()));
		}
		// Two cases break the symmetry: Uncertain is written as "Initial", and the lower-case
		// "initial" parses to Pending, while "INITIAL" in the loop above gives Initial.
		Assert.Equal("Initial", Tools.ConvertStateToString(Uncertain));
		Assert.Equal(Pending, Tools.ConvertStringToState("initial"));
		// Unknown names and enum values outside the known states both throw ArgumentException.
		Assert.Throws<ArgumentException>(() => Tools.ConvertStringToState("Done"));
		Assert.Throws<ArgumentException>(() => Tools.ConvertStateToString((VerificationObjectState)99));
	}

	[Fact]
	public void TaskStatisticsCountCharactersAndFieldsAsStatesChange()
	{
		var stats = new TaskStatistics();
		// The later expectations split the total of 7 into 3 for the one-character symbols, 3 for
		// the field once confirmed and 1 for the checkmark group.
		var symbols = Enumerable.Range(1, 3).Select(i => new GroupVerificationObject("Amount", "F2_" + i, Initial, "5", "", "501", "", "[20, 70, 160, 100]")).ToArray();
		var field = new ContextVerificationObject("Name", "F1", Initial, "J0hn", false, FieldValueType.Text, "") { InitialUncertainCharacterCount = 2 };
		var marks = new CheckmarkGroupObject("Payment", "F4", Initial, new[] { new CheckmarkObject("Cash", true, "501", new Rect(20, 200, 20, 20), @"F4\1", false) },
			new[] { new ObjectRectangle("501", new Rect(10, 190, 290, 40)) }, "1", "1", false, "");
		foreach (var symbol in symbols)
			stats.InitStatisticsForGroupVerificationObject(symbol);
		stats.InitStatisticsForContextVerificationObject(field);
		stats.InitStatisticsForCheckmarkVerificationObject(marks);
		Assert.Equal(7, stats.TotalCharacterCount);

		// The group table changes symbols through its cells.
		var canvas = new Canvas();
		var cells = symbols.Select((s, i) => new GroupVerificationCell(i, 0, i, s, new WriteableBitmapWrapper { Bitmap = new WriteableBitmap(50, 50) }, canvas)).ToArray();
		cells[0].ChangeSymbolState(Confirmed, "");
		cells[1].ChangeSymbolState(Corrected, "6");
		cells[2].ChangeSymbolState(Deleted, "");
		Assert.Equal("6", symbols[1].CorrectedSymbolValue);
		Assert.Equal(Deleted, symbols[2].State);
		// Deleted is counted with the corrected characters, so Confirmed, Corrected and Deleted
		// give 1, 0 and 2. The counts change with no call on stats, so the statistics follow the
		// state changes of the objects passed to the Init methods.
		Assert.Equal((1, 0, 2), (stats.ConfirmedCharacterCount, stats.PostponedCharacterCount, stats.CorrectedCharacterCount));
		// 43 matches 3 of the 7 characters handled, rounded from 42.9.
		Assert.Equal(43, stats.ProgressPercentage);
		cells[0].ChangeSymbolState(Postponed, "");
		// Changing a symbol's state moves it from one count to another rather than counting it
		// twice.
		Assert.Equal((0, 1, 2), (stats.ConfirmedCharacterCount, stats.PostponedCharacterCount, stats.CorrectedCharacterCount));

		field.State = Confirmed;
		Assert.Equal((3, 1, 2), (stats.ConfirmedCharacterCount, stats.PostponedCharacterCount, stats.CorrectedCharacterCount));
		// 86 matches 6 of 7 handled, so postponed characters count toward progress.
		Assert.Equal(86, stats.ProgressPercentage);
		marks.State = Postponed;
		// With the group postponed as well, all 7 count as handled.
		Assert.Equal(100, stats.ProgressPercentage);
		marks.State = Corrected;
		Assert.Equal((3, 1, 3), (stats.ConfirmedCharacterCount, stats.PostponedCharacterCount, stats.CorrectedCharacterCount));
		// Correcting the group raises the corrected count to 3 and leaves 1 postponed. The
		// expected 99 shows that the percentage is not simply these counts over 7.
		Assert.Equal(99, stats.ProgressPercentage);
	}

	[Fact]
	public void CropBitmapScalesKeepsPartlyCoveredPixelsAndClips()
	{
		var page = new WriteableBitmap(4, 4);
		// Pixel i holds the value i, so each value in a crop gives its source position: row i / 4,
		// column i % 4.
		for (int i = 0; i < 16; i++)
			page.Pixels[i] = i;
		var wrapper = new WriteableBitmapWrapper { Bitmap = page };
		string crop(Rect r) { var b = wrapper.CropBitmap(8, r).Bitmap; return $"{b.PixelWidth}x{b.PixelHeight}: {string.Join(" ", b.Pixels)}"; }
		// With the first argument 8, the expected crops match the rectangle halved onto the 4x4
		// page: (2, 2, 4, 4) becomes pixels 1 to 2 in each direction, giving 5 6 9 10.
		Assert.Equal("2x2: 5 6 9 10", crop(new Rect(2, 2, 4, 4)));
		// (1, 1, 2, 2) becomes 0.5 to 1.5, and both partly covered pixels in each direction are
		// kept, giving 0 1 4 5.
		Assert.Equal("2x2: 0 1 4 5", crop(new Rect(1, 1, 2, 2)));
		// (6, 6, 4, 4) becomes 3 to 5 and is clipped at the page edge to the single pixel 15.
		Assert.Equal("1x1: 15", crop(new Rect(6, 6, 4, 4)));
	}

	[Fact]
	public void StatesMoveAcrossSetsAndLeaveTheirStageWhenNothingIsLeft()
	{
		XDocument xml = TestHost.SampleTask();
		XElement sample = xml.Descendants(T + "ContextVerification").Single().Element(T + "VerificationGroup");
		XElement second = new XElement(sample);
		// The sample group holds the fields F1, F2 and F3 and the checkmark group F4. The copy
		// drops F2 and F3 and renames F1 to F5 and every other object to F6, which adds a second
		// set to both the context and the checkmark stage.
		second.Elements().Where(e => (string)e.Attribute("ReferenceString") is "F2" or "F3").Remove();
		foreach (XElement o in second.Elements())
			o.SetAttributeValue("ReferenceString", (string)o.Attribute("ReferenceString") == "F1" ? "F5" : "F6");
		sample.AddAfterSelf(second);
		TestHost.Reset(xml);
		TestHost.Start(() => Host.Page is GroupVerification);

		var marks = new CheckmarkVerificationState { CurrentSetIndex = 0, CurrentFieldIndex = 0 };
		Assert.Equal(("F4", false, true), (marks.CurrentField.ReferenceString, marks.CanMoveToPrevField, marks.CanMoveToNextField));
		// Field indexes run across sets: index 1 is the first field of the second set, so
		// CurrentSetIndex follows it to 1, and there is no next field.
		marks.CurrentFieldIndex = 1;
		Assert.Equal(("F6", 1, true, false), (marks.CurrentField.ReferenceString, marks.CurrentSetIndex, marks.CanMoveToPrevField, marks.CanMoveToNextField));
		// Setting -1 while in the second set lands on the last field of the first set, here F4 in
		// set 0. The context fields below do the same, going from F5 to F3.
		marks.CurrentFieldIndex = -1;
		Assert.Equal(("F4", 0), (marks.CurrentField.ReferenceString, marks.CurrentSetIndex));
		// Postponing F4 moves on to F6. Confirming F6 then leaves no checkmark group in Initial,
		// and the program moves to the context stage by itself, which Pump waits for.
		marks.PostponeFieldAndMoveToNext();
		Assert.Equal("F6", marks.CurrentField.ReferenceString);
		marks.ConfirmFieldAndMoveToNext();
		Assert.Equal((Postponed, Confirmed), (App.CurrentTask.CheckmarkSets[0].CheckmarkGroups[0].State, App.CurrentTask.CheckmarkSets[1].CheckmarkGroups[0].State));
		Assert.True(Host.Pump(() => Host.Page is ContextVerification));

		var fields = new ContextVerificationState { CurrentSetIndex = 0, CurrentFieldIndex = 2 };
		Assert.Equal(("F3", true, true), (fields.CurrentField.ReferenceString, fields.CanMoveToPrevField, fields.CanMoveToNextField));
		fields.CurrentFieldIndex = 3;
		// F5 is the last field over all sets, so there is no next one.
		Assert.Equal(("F5", 1, false), (fields.CurrentField.ReferenceString, fields.CurrentSetIndex, fields.CanMoveToNextField));
		fields.CurrentFieldIndex = -1;
		Assert.Equal("F3", fields.CurrentField.ReferenceString);
		fields.ConfirmFieldAndMoveToNext();
		Assert.Equal("F5", fields.CurrentField.ReferenceString);
		fields.PostponeFieldAndMoveToNext();
		// Postponing F5, the last field, wraps round to F1 in set 0, the first field still
		// Initial.
		Assert.Equal(("F1", 0), (fields.CurrentField.ReferenceString, fields.CurrentSetIndex));
		fields.ConfirmFieldAndMoveToNext();
		Assert.Equal("F2", fields.CurrentField.ReferenceString);
		// No task event is logged while F2 is still open.
		Assert.Empty(TestHost.Recorded("task-events.log"));
		fields.ConfirmFieldAndMoveToNext();
		// Confirming F2 leaves only confirmed or postponed fields, so the task closes and logs
		// "closed" without offering the postponed F5 again.
		Assert.True(Host.Pump(() => TestHost.Recorded("task-events.log").Contains("closed")));
	}

	[Fact]
	public void XmlProcessorParsesAndSavesEachObjectKind()
	{
		TestHost.Reset();
		TestHost.Start(() => Host.Page is GroupVerification);
		XDocument xml = TestHost.SampleTask();
		var processor = new VerificationXmlProcessor { VerificationXml = xml };
		var (groups, marks, fields, pages) = (new List<GroupVerificationSet>(), new List<CheckmarkGroupSet>(), new List<ContextVerificationSet>(), new Dictionary<string, PageInformation>());
		// ParseXml fills the four collections passed in rather than returning new ones, and page
		// information is keyed by page id.
		processor.ParseXml(groups, marks, fields, pages);

		Assert.Equal(("Sample batch", false), (processor.GetBatchName(), processor.HideAreaWithoutVerificationData));
		GroupVerificationSet digits = Assert.Single(groups);
		Assert.Equal(("5", "Digit 5"), (digits.OriginalSymbolValue, digits.Description));
		GroupVerificationObject symbol = digits.Symbols[0];
		Assert.Equal(("F2_2", "5", "501", new Rect(60, 72, 20, 26), new Rect(20, 70, 140, 30)),
			(symbol.ReferenceString, symbol.InitialSymbolValue, symbol.PageId, symbol.SymbolRect, symbol.ContextRect));
		// Only F2_2 and F2_4 are symbols of this set, as the save below shows.
		Assert.Equal(2, digits.Symbols.Count);
		ContextVerificationSet invoice = Assert.Single(fields);
		Assert.Equal(FieldVerificationMode.VerifyAlways, invoice.VerificationMode);
		ContextVerificationObject name = invoice.Fields[0], amount = invoice.Fields[1], date = invoice.Fields[2];
		// The "0" at index 1 of "J0hn Smith" is the one uncertain character.
		Assert.Equal(("J0hn Smith", 1, SymbolProperties.Uncertain, 1), (name.Text, name.SymbolFlags.IndexOf(SymbolProperties.Uncertain), name.SymbolFlags[1], name.InitialUncertainCharacterCount));
		Assert.Equal(("501", new Rect(20, 20, 200, 30)), (name.ContextRects[0].PageId, name.ContextRects[0].Coordinates));
		Assert.Equal((FieldValueType.Text, FieldValueType.Number, FieldValueType.Date), (name.ValueType, amount.ValueType, date.ValueType));
		CheckmarkGroupObject payment = Assert.Single(Assert.Single(marks).CheckmarkGroups);
		Assert.Equal((1, 1), (payment.MinSelectedCount, payment.MaxSelectedCount));
		Assert.Equal(new[] { ("Cash", true, false, @"F4\1"), ("Card", false, false, @"F4\2") },
			payment.Checkmarks.Select(c => (c.Name, c.IsChecked, c.IsVerified, c.ReferenceString)));
		Assert.Equal(new Rect(120, 200, 20, 20), payment.Checkmarks[1].Coordinates);
		PageInformation page = pages["501"];
		Assert.Equal(("1", true, "301", "Invoice 301", 11, 1), (page.PageModification, page.HasColorImage, page.DocumentId, page.DocumentName, page.TemplateId, page.TemplateVersion));

		symbol.CorrectedSymbolValue = "6";
		symbol.State = Corrected;
		digits.Symbols[1].State = Postponed;
		name.Text = "John Smith";
		// The flag list is replaced to match the ten characters of the corrected text.
		name.SymbolFlags = Enumerable.Repeat(SymbolProperties.None, 10).ToList();
		name.State = Corrected;
		amount.State = Confirmed;
		// The date's text and flags change while its state stays Initial.
		date.Text = "03/13/2024";
		date.SymbolFlags = Enumerable.Range(0, 10).Select(i => i == 4 ? SymbolProperties.Uncertain : SymbolProperties.None).ToList();
		payment.Checkmarks[0].IsChecked = false;
		payment.Checkmarks[1].IsChecked = true;
		payment.State = Confirmed;
		processor.SaveChangesToXml(groups, marks, fields);

		string at(string reference, XName element, string attribute) =>
			(string)(element == null ? obj(xml, reference) : obj(xml, reference).Descendants(element).First()).Attribute(attribute);
		// The postponed symbol keeps its initial "5" as Value, while the corrected one gets "6".
		Assert.Equal(("Corrected", "6", "Postponed", "5"), (at("F2_2", null, "State"), at("F2_2", null, "Value"), at("F2_4", null, "State"), at("F2_4", null, "Value")));
		// Flags are written as one digit per character, with 1 for uncertain, as the "0000100000"
		// of the date shows. The corrected field gets no IsVerified attribute, while the confirmed
		// amount gets IsVerified true and NeedVerification false.
		Assert.Equal(("Corrected", "John Smith", "0000000000", null), (at("F1", null, "State"), at("F1", D + "TextValue", "Text"), at("F1", D + "TextValue", "Flags"), at("F1", D + "TextValue", "IsVerified")));
		Assert.Equal(("Confirmed", "000000", "true", "false"), (at("F2", null, "State"), at("F2", D + "TextValue", "Flags"), at("F2", D + "TextValue", "IsVerified"), at("F2", D + "TextValue", "NeedVerification")));
		// The date is saved with its new text and flags although its state stays Initial.
		Assert.Equal(("Initial", "03/13/2024", "0000100000"), (at("F3", null, "State"), at("F3", D + "TextValue", "Text"), at("F3", D + "TextValue", "Flags")));
		Assert.Equal(("Confirmed", "true"), (at("F4", null, "State"), at("F4", D + "Choice", "IsVerified")));
		// Each BoolValue carries the new checked value, and neither asks for verification any
		// more.
		Assert.Equal(new[] { ("false", "false"), ("true", "false") },
			obj(xml, "F4").Descendants(D + "BoolValue").Select(v => ((string)v.Attribute("Value"), (string)v.Attribute("NeedVerification"))));
		// Saving adds one Operator element with user, role, session, task and workstation ids. Its
		// DateTime has seconds but no fraction or time zone.
		XElement op = Assert.Single(xml.Root.Elements(T + "Operator"));
		Assert.Equal(("7", "2", "1", "1001", "WS-1"), ((string)op.Attribute("UserId"), (string)op.Attribute("RoleId"), (string)op.Attribute("SessionId"), (string)op.Attribute("TaskId"), (string)op.Attribute("Workstation")));
		Assert.Matches(new Regex(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d$"), (string)op.Attribute("DateTime"));

		// Parsing a copy of the saved XML reads back only F3, the one object left Initial. The
		// corrected, confirmed and postponed objects are skipped, while page information is still
		// read.
		var again = new VerificationXmlProcessor { VerificationXml = XDocument.Parse(xml.ToString()) };
		(groups, marks, fields, pages) = (new(), new(), new(), new());
		again.ParseXml(groups, marks, fields, pages);
		Assert.Empty(groups);
		Assert.Empty(marks);
		ContextVerificationObject dateAgain = Assert.Single(Assert.Single(fields).Fields);
		Assert.Equal(("F3", "03/13/2024", 4), (dateAgain.ReferenceString, dateAgain.Text, dateAgain.SymbolFlags.IndexOf(SymbolProperties.Uncertain)));
		Assert.Equal("Invoice 301", pages["501"].DocumentName);
		again.SaveChangesToXml(groups, marks, fields);
		// Saving a second time still leaves a single Operator element rather than adding another.
		Assert.Single(again.VerificationXml.Root.Elements(T + "Operator"));
	}
}
