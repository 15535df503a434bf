/*
 * Checks document templates and the field checks built on them. A template written into the
 * isolated storage cache before start is loaded from there without the server, and its sections,
 * nested fields and value specs are parsed. FormatErrorChecker.CheckField follows a field's
 * reference to its document and template field to decide whether an empty value is allowed, and
 * checks numbers, dates and times. Without a template, or with only another database's copy
 * cached, the checks go on without one and the task still starts.
 */
using System.Xml.Linq;
using Silverlight.StandIn;
using Torlatix.WelleLia.WebStations.DataVerification;
using Torlatix.WelleLia.WebStations.DataVerification.Resources;
using S = Torlatix.WelleLia.WebStations.DataVerification.Task.DocumentXmlSchema;

namespace DataVerification.Tests;

public class TemplateTests
{
	/// <summary>
	/// Template nodes use the schema's template namespace; task and document values use their own.
	/// </summary>
	static readonly XNamespace Ft = S.TemplateNamespace, Tk = "urn:dataverification:task", Dc = S.DocumentNamespace;
	// Reference strings: part 1 is the document id (301 in the sample task), then field ids level by level.
	const string Doc = @"R\301\";

	/// <summary>
	/// start writes its copy into the "db" folder, the one the app reads in these runs.
	/// </summary>
	static string cachePath(string database = "db") => Path.Combine(Host.IsolatedStorageRoot, "Templates", database, "1_11_1.xml");

	/// <summary>
	/// The content is a value element or nested child fields.
	/// </summary>
	static XElement field(int id, string name, string type, params object[] content) => new(Ft + S.FieldNode,
		new XAttribute(S.IdKey, id), new XAttribute(S.NameKey, name), new XAttribute(S.TypeKey, type), content);

	/// <summary>
	/// A null spec adds nothing, since XElement skips null content.
	/// </summary>
	static XElement value(string type, bool canBeEmpty, XElement spec, bool warnings = false) => new(Ft + S.TemplateValueNode,
		new XElement(Ft + S.TemplateValueBaseNode, new XAttribute(S.TypeKey, type), new XAttribute(S.CanBeEmptyKey, canBeEmpty),
			new XAttribute(S.TreatErrorsAsWarningsKey, warnings)), spec);

	static XElement spec(string node, params (string key, object value)[] attributes) =>
		new(Ft + node, attributes.Select(a => new XAttribute(a.key, a.value)));

	// Template 11 version 1 of the sample task's document: one section holding every field kind.
	static XDocument template() => new(new XElement(Ft + S.DocumentTemplateNode, new XAttribute(S.NameKey, "Invoice"),
		new XElement(Ft + S.SectionNode, new XAttribute(S.IdKey, 1), new XAttribute(S.NameKey, "Head"), new XAttribute(S.TypeKey, S.SectionValue),
			field(1, "Name", S.TextValue, value(S.TextValue, false, spec(S.TemplateTextNode, (S.MaxLengthKey, 40)))),
			field(2, "Amount", S.NumberValue, value(S.NumberValue, false, spec(S.TemplateNumericNode,
				(S.IsIntegerKey, true), (S.MinValueKey, 0), (S.MaxValueKey, 1000.5)), true)),
			field(3, "Date", S.DateTimeValue, value(S.DateTimeValue, false, new XElement(Ft + S.TemplateDateTimeNode,
				spec(S.TemplateDateTimeFormatNode, (S.IncludeDateKey, true), (S.DateComponentOrderKey, S.MonthDayYearValue),
					(S.DateSeparatorKey, "/"), (S.IncludeTimeKey, false), (S.TimeSeparatorKey, ":"))))),
			field(4, "Notes", S.SectionValue, field(1, "Remark", S.TextValue, value(S.TextValue, true, spec(S.TemplateTextNode)))),
			field(5, "Lines", S.TableValue, field(1, "Price", S.CurrencyValue, value(S.CurrencyValue, false, spec(S.TemplateCurrencyNode)))),
			field(6, "Totals", S.GroupValue, field(1, "Paid", S.BooleanValue, value(S.BooleanValue, false, null))),
			field(7, "Payment", S.CheckmarkGroupValue, value(S.CheckmarkGroupValue, true,
				spec(S.TemplateChoiceNode, (S.TemplateMinSelectedKey, 1), (S.TemplateMaxSelectedKey, 1)))),
			field(8, "Signature", S.PictureValue, value(S.PictureValue, false, null)))));

	// The sample task with its Name, Amount and Date fields pointing into the template; Name is empty.
	static XDocument task()
	{
		XDocument task = TestHost.SampleTask();
		// The first three field objects become Name, Amount and Date: section 1, fields 1 to 3 of
		// document 301.
		var objects = task.Descendants(Tk + "ContextVerification").Descendants(Tk + "VerificationObject").ToList();
		for (int i = 0; i < 3; i++)
			objects[i].SetAttributeValue("ReferenceString", Doc + @"1\" + (i + 1));
		XElement name = objects[0].Descendants(Dc + "TextValue").Single();
		// Name's empty text fails its not-empty rule.
		name.SetAttributeValue("Text", "");
		name.SetAttributeValue("Flags", "");
		return task;
	}

	static void start(XDocument cached = null, bool clearStorage = true, string language = "en-US")
	{
		TestHost.Reset(task(), clearStorage);
		// Format checks run on the client only with this attribute set.
		Host.Attributes["CheckClientFormatErrors"] = "True";
		Host.Attributes["language"] = language;
		// Written after Reset, so clearing storage cannot remove it.
		if (cached != null) {
			Directory.CreateDirectory(Path.GetDirectoryName(cachePath()));
			cached.Save(cachePath());
		}
		TestHost.Start(() => Host.Page is GroupVerification);
	}

	/// <summary>
	/// Checks a standalone field F in state Initial; true means valid, and message holds the error
	/// text.
	/// </summary>
	static bool check(string reference, FieldValueType type, string text, out string message) =>
		FormatErrorChecker.CheckField(new ContextVerificationObject("F", reference, VerificationObjectState.Initial, text, false, type, null), out message);

	[Fact]
	public void TemplateInStorageLoadsWithoutServerParsesAndChecksTheTasksFields()
	{
		start(template());
		DocumentTemplate loaded = Assert.Single(App.CurrentTask.Templates).Value;
		// The name comes from the template; id and version match the task document's template.
		Assert.Equal(("Invoice", 11, 1), (loaded.Name, loaded.Id, loaded.Version));
		TemplateSection head = Assert.Single(loaded.Sections);
		Assert.Equal((1, "Head", TemplateFieldType.Section), (head.Id, head.Name, head.Type));
		Assert.Equal(new[] { TemplateFieldType.Text, TemplateFieldType.Numeric, TemplateFieldType.DateTime, TemplateFieldType.Section,
			TemplateFieldType.Table, TemplateFieldType.Group, TemplateFieldType.CheckmarkGroup, TemplateFieldType.Picture },
			head.Children.Select(f => f.Type));
		// Notes, Lines and Totals each hold one child; Totals' boolean child is parsed as a
		// checkmark.
		Assert.Equal(new[] { TemplateFieldType.Text, TemplateFieldType.Currency, TemplateFieldType.Checkmark },
			head.Children.Skip(3).Take(3).Select(g => Assert.Single(g.Children).Type));
		Assert.All(head.Children, f => Assert.Same(head, f.Parent));
		var amount = (TemplateNumericField)head.Children.ElementAt(1);
		// Amount's bounds and flags come from its spec and its base value attributes.
		Assert.Equal((true, 0d, 1000.5d, true, false), (amount.IsInteger, amount.MinValue, amount.MaxValue, amount.TreatErrorsAsWarnings, amount.CanBeEmpty));
		var date = Assert.Single(((TemplateDateTimeField)head.Children.ElementAt(2)).DateTimeFormats);
		// Month-day-year with "/" and no time gives this pattern.
		Assert.Equal("MM/dd/yyyy", date.CreateFormatString());
		Assert.Equal(40, ((TemplateTextField)head.Children.First()).MaxLength);
		Assert.True(head.Children.ElementAt(3).Children.Single().CanBeEmpty);

		var fields = App.CurrentTask.ContextSets.SelectMany(s => s.Fields).ToDictionary(f => f.FieldName);
		// Empty Name fails, Amount and Date pass, and a pass leaves the message empty.
		Assert.False(FormatErrorChecker.CheckField(fields["Name"], out string message));
		Assert.Equal(StringRes.FieldCanNotBeEmpty, message);
		Assert.True(FormatErrorChecker.CheckField(fields["Amount"], out message));
		Assert.True(FormatErrorChecker.CheckField(fields["Date"], out message));
		Assert.Equal("", message);

		// Where the decimal separator is a comma, the template's bound reads the same.
		start(template(), language: "de-DE");
		// The bound 1000.5 reads the same under a comma-decimal culture.
		Assert.Equal(1000.5d, ((TemplateNumericField)Assert.Single(App.CurrentTask.Templates).Value.Sections.Single().Children.ElementAt(1)).MaxValue);
	}

	[Fact]
	public void EmptinessFollowsTheTemplateFieldAtTheEndOfTheWholePath()
	{
		start(template());
		string message;
		// A field that cannot be empty is checked before the value's format.
		Assert.False(check(Doc + @"1\2", FieldValueType.Number, "", out message));
		Assert.Equal(StringRes.FieldCanNotBeEmpty, message);
		// The path ends at the section itself, which is never allowed to be empty.
		Assert.False(check(Doc + "1", FieldValueType.Text, "", out message));
		// Two levels down: the nested section's field may be empty.
		Assert.True(check(Doc + @"1\4\1", FieldValueType.Text, "", out message));
		// A deeper id that matches nothing finds no template field (not the section above it), so no emptiness rule.
		Assert.True(check(Doc + @"1\9", FieldValueType.Text, "", out message));
		Assert.True(check(Doc + @"1\4\9", FieldValueType.Text, "", out message));
		// No page of the task belongs to the document.
		Assert.True(check(@"R\999\1\1", FieldValueType.Text, "", out message));
		Assert.Equal("", message);
	}

	[Fact]
	public void EachValueTypeIsCheckedWithThePagesFormats()
	{
		// The sample task has no template, so only the value type and the page's formats apply.
		TestHost.Reset();
		TestHost.Start(() => Host.Page is GroupVerification);
		string message;
		// Text, currency and checkmark group values get no format check.
		foreach (var type in new[] { FieldValueType.Text, FieldValueType.Currency, FieldValueType.CheckmarkGroup })
			Assert.True(check("F", type, "12a", out message));
		// Group separators are accepted, and an empty number passes with no template rule.
		Assert.True(check("F", FieldValueType.Number, "1,234.5", out message));
		Assert.True(check("F", FieldValueType.Number, "", out message));
		Assert.False(check("F", FieldValueType.Number, "12a", out message));
		Assert.Equal(StringRes.NumberFormatError, message);

		// Page formats: DateTimeFormats "MM/dd/yyyy HH:mm:ss", DateFormats "MM/dd/yyyy", TimeFormats "HH:mm:ss|HH:mm".
		Assert.True(check("F", FieldValueType.Date, "03/12/2024", out message));
		// Year-first or time-only text fails the date check, whose message names the date format.
		Assert.False(check("F", FieldValueType.Date, "2024-03-12", out message));
		Assert.Equal(string.Format(StringRes.DateFormatError, "MM/dd/yyyy"), message);
		Assert.False(check("F", FieldValueType.Date, "14:05", out message));
		Assert.True(check("F", FieldValueType.Time, "14:05:09", out message));
		Assert.True(check("F", FieldValueType.Time, "14:05", out message));
		Assert.False(check("F", FieldValueType.Time, "03/12/2024", out message));
		// The message lists the time formats joined as the page gives them.
		Assert.Equal(string.Format(StringRes.TimeFormatError, "HH:mm:ss|HH:mm"), message);
		// DateTime accepts any of the three page formats, and empty text.
		foreach (string text in new[] { "03/12/2024 14:05:09", "03/12/2024", "14:05", "" })
			Assert.True(check("F", FieldValueType.DateTime, text, out message), text);
		Assert.False(check("F", FieldValueType.DateTime, "2024-03-12 14:05:09", out message));
		// The message names all three format lists.
		Assert.Equal(string.Format(StringRes.DateTimeFormatError, "MM/dd/yyyy HH:mm:ss", "MM/dd/yyyy", "HH:mm:ss|HH:mm"), message);
	}

	[Fact]
	public void LoaderTakesOnlyThisDatabasesCopyAndOtherwiseGoesOnWithoutTheTemplate()
	{
		// Not in this database's folder: the load from the server fails (its request body cannot be built); the task still starts.
		TestHost.Reset(task());
		// The copy sits only under the "old" database folder.
		Directory.CreateDirectory(Path.GetDirectoryName(cachePath("old")));
		template().Save(cachePath("old"));
		// Storage is kept, so that copy stays, yet the app does not use it.
		start(clearStorage: false);
		// The template's entry exists with no value, and no error message is shown.
		Assert.Null(Assert.Single(App.CurrentTask.Templates).Value);
		Assert.Empty(Host.MessageBoxes);
	}
}
