/*
 * Turns a document-template XML tree into template model objects: the root element yields a
 * template name and a sequence of sections, each holding a list of fields. Sections, tables and
 * groups recurse through createFieldsForElement, so nesting can go as deep as the XML does. Leaf
 * fields are dispatched on the type of their value base element to per-kind builders for numbers,
 * text, currency, dates, checkmarks and pictures. The only shared state is the root element found
 * by the constructor, and each builder reads just the element it is handed. Types and date orders
 * are matched without regard to case, and an unknown one fails an assertion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Torlatix.WelleLia.WebStations.DataVerification.Task;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public class TemplateXmlParser
	{
		private XDocument _templateXml;
		/// <summary>
		/// The template's root element, located once in the constructor; both public methods start
		/// from it.
		/// </summary>
		private XElement _rootElement;

		public TemplateXmlParser( XDocument templateXml )
		{
			Assertions.ArgumentNotNull( templateXml != null );
			_templateXml = templateXml;
			// The root must be the document-template node in the template namespace; a root with
			// another name or namespace gives null here and fails the next assertion.
			_rootElement = _templateXml.Element( XElementExtensions.DocumentTemplateNamespace + DocumentXmlSchema.DocumentTemplateNode );
			Assertions.ArgumentNotNull( _rootElement != null );
		}

		public string GetTemplateName()
		{
			return _rootElement.KeyValue( DocumentXmlSchema.NameKey );
		}

		public IEnumerable<TemplateSection> CreateTemplateSections()
		{
			// The Select is deferred: sections are built only when the result is enumerated, and
			// again on each enumeration. A malformed section therefore fails at that point rather
			// than during this call, and each pass yields new objects.
			return _rootElement.SafeTemplateChildren( DocumentXmlSchema.SectionNode ).Select(
				sectionElement => createSectionForElement( sectionElement ) );
		}

		private TemplateSection createSectionForElement( XElement sectionElement )
		{
			string fieldType = sectionElement.KeyValue( DocumentXmlSchema.TypeKey );
			// Top-level children must declare the section type; a section nested deeper is reached
			// through createFieldsForElement instead.
			Assertions.ArgumentValid( fieldType.NoCaseEquals( DocumentXmlSchema.SectionValue ) );
			return new TemplateSection( sectionElement.KeyIntValue( DocumentXmlSchema.IdKey ),
				sectionElement.KeyValue( DocumentXmlSchema.NameKey ),
				sectionElement.SafeKeyBoolValue( DocumentXmlSchema.IsRepetetiveKey ),
				createFieldsForElement( sectionElement ) );
		}

		/// <summary>
		/// Builds the children eagerly into a list, in document order. Container types recurse
		/// through createGroupForElement back into this method, and the checkmark group has its own
		/// builder. Every other type, including one not recognised here, goes to
		/// createFieldForElement, which decides by the value base element's type instead.
		/// </summary>
		private IEnumerable<TemplateFieldBase> createFieldsForElement( XElement parentElement )
		{
			List<TemplateFieldBase> fields = new List<TemplateFieldBase>();
			foreach ( var element in parentElement.SafeTemplateChildren( DocumentXmlSchema.FieldNode ) )
			{
				string elementType = element.KeyValue( DocumentXmlSchema.TypeKey );
				if ( elementType.NoCaseEquals( DocumentXmlSchema.SectionValue ) )
				{
					fields.Add( createGroupForElement( element, TemplateFieldType.Section ) );
					continue;
				}
				if ( elementType.NoCaseEquals( DocumentXmlSchema.TableValue ) )
				{
					fields.Add( createGroupForElement( element, TemplateFieldType.Table ) );
					continue;
				}
				if ( elementType.NoCaseEquals( DocumentXmlSchema.GroupValue ) )
				{
					fields.Add( createGroupForElement( element, TemplateFieldType.Group ) );
					continue;
				}
				if ( elementType.NoCaseEquals( DocumentXmlSchema.CheckmarkGroupValue ) )
				{
					fields.Add( createCheckmarkGroup( element ) );
					continue;
				}
				fields.Add( createFieldForElement( element ) );
			}
			return fields;
		}

		private TemplateFieldBase createGroupForElement( XElement groupElement, TemplateFieldType groupType )
		{
			int id = groupElement.KeyIntValue( DocumentXmlSchema.IdKey );
			string name = groupElement.KeyValue( DocumentXmlSchema.NameKey );
			bool isRepetetive = groupElement.SafeKeyBoolValue( DocumentXmlSchema.IsRepetetiveKey );
			var children = createFieldsForElement( groupElement );
			// The three callers pass only Section, Table or Group, so the lines after the switch
			// run only for another value, failing the assertion and returning null.
			switch ( groupType )
			{
				case TemplateFieldType.Section:
					return new TemplateSection( id, name, isRepetetive, children );
				case TemplateFieldType.Table:
					return new TemplateTable( id, name, isRepetetive, children );
				case TemplateFieldType.Group:
					return new TemplateGroup( id, name, isRepetetive, children );
			}
			Assertions.ArgumentValid( false );
			return null;
		}

		/// <summary>
		/// Reads the same header and base flags as a plain field, plus the minimum and maximum
		/// selection counts from the choice element; no child fields are parsed for it.
		/// </summary>
		private TemplateCheckmarkGroup createCheckmarkGroup( XElement groupElement )
		{
			int id = groupElement.KeyIntValue( DocumentXmlSchema.IdKey );
			string name = groupElement.KeyValue( DocumentXmlSchema.NameKey );
			bool isRepetetive = groupElement.SafeKeyBoolValue( DocumentXmlSchema.IsRepetetiveKey );
			bool hasServerRules = groupElement.SafeKeyBoolValue( DocumentXmlSchema.HasServerRulesKey );
			// A checkmark group must have a value element; its base child carries the empty and
			// warning flags, and its choice child carries the selection counts.
			XElement valueElement = groupElement.TemplateChild( DocumentXmlSchema.TemplateValueNode );
			Assertions.ArgumentNotNull( valueElement != null );
			XElement baseElement = valueElement.TemplateChild( DocumentXmlSchema.TemplateValueBaseNode );
			bool canBeEmpty = baseElement.SafeKeyBoolValue( DocumentXmlSchema.CanBeEmptyKey );
			bool treatErrorsAsWarnings = baseElement.SafeKeyBoolValue( DocumentXmlSchema.TreatErrorsAsWarningsKey );
			XElement choiceElement = valueElement.TemplateChild( DocumentXmlSchema.TemplateChoiceNode );
			return new TemplateCheckmarkGroup( id, name,
				isRepetetive,
				choiceElement.KeyIntValue( DocumentXmlSchema.TemplateMinSelectedKey ),
				choiceElement.KeyIntValue( DocumentXmlSchema.TemplateMaxSelectedKey ),
				canBeEmpty,
				treatErrorsAsWarnings,
				hasServerRules );
		}

		private TemplateFieldBase createFieldForElement( XElement fieldElement )
		{
			int id = fieldElement.KeyIntValue( DocumentXmlSchema.IdKey );
			string name = fieldElement.KeyValue( DocumentXmlSchema.NameKey );
			bool isRepetetive = fieldElement.SafeKeyBoolValue( DocumentXmlSchema.IsRepetetiveKey );
			bool hasServerRules = fieldElement.SafeKeyBoolValue( DocumentXmlSchema.HasServerRulesKey );
			XElement valueElement = fieldElement.TemplateChild( DocumentXmlSchema.TemplateValueNode );
			Assertions.ArgumentNotNull( valueElement != null );
			XElement baseElement = valueElement.TemplateChild( DocumentXmlSchema.TemplateValueBaseNode );
			bool canBeEmpty = baseElement.SafeKeyBoolValue( DocumentXmlSchema.CanBeEmptyKey );
			bool treatErrorsAsWarnings = baseElement.SafeKeyBoolValue( DocumentXmlSchema.TreatErrorsAsWarningsKey );
			// The field kind comes from the base element's type, not from the field element's own
			// type attribute, which createFieldsForElement has already used only to rule out
			// containers.
			string elementType = baseElement.KeyValue( DocumentXmlSchema.TypeKey );
			if ( elementType.NoCaseEquals( DocumentXmlSchema.BooleanValue ) )
			{
				// Checkmarks and pictures take no canBeEmpty flag, so the value read for them is
				// dropped.
				return new TemplateCheckmark( id, name,
					isRepetetive,
					treatErrorsAsWarnings,
					hasServerRules );
			}
			if ( elementType.NoCaseEquals( DocumentXmlSchema.NumberValue ) )
			{
				return createNumericField( valueElement, id, name, isRepetetive, canBeEmpty, treatErrorsAsWarnings, hasServerRules );
			}
			if ( elementType.NoCaseEquals( DocumentXmlSchema.TextValue ) )
			{
				return createTextField( valueElement, id, name, isRepetetive, canBeEmpty, treatErrorsAsWarnings, hasServerRules );
			}
			if ( elementType.NoCaseEquals( DocumentXmlSchema.CurrencyValue ) )
			{
				return createCurrencyField( valueElement, id, name, isRepetetive, canBeEmpty, treatErrorsAsWarnings, hasServerRules );
			}
			if ( elementType.NoCaseEquals( DocumentXmlSchema.DateTimeValue ) )
			{
				return createDateTimeField( valueElement, id, name, isRepetetive, canBeEmpty, treatErrorsAsWarnings, hasServerRules );
			}
			if ( elementType.NoCaseEquals( DocumentXmlSchema.PictureValue ) )
			{
				return new TemplatePictureField( id, name, isRepetetive, treatErrorsAsWarnings, hasServerRules );
			}
			// A base type matching none of the six kinds fails the assertion; null is returned if
			// execution continues.
			Assertions.ArgumentValid( false );
			return null;
		}

		private TemplateNumericField createNumericField( XElement valueElement, int id, string name, bool isRepetetive,
			bool canBeEmpty, bool treatErrorsAsWarnings, bool takesPartInServerRules )
		{
			XElement specElement = valueElement.TemplateChild( DocumentXmlSchema.TemplateNumericNode );
			bool isInteger = specElement.KeyBoolValue( DocumentXmlSchema.IsIntegerKey );
			// A missing bound and one that does not parse both become null, meaning no limit on
			// that side.
			double? minValue = getDoubleValue( specElement.SafeKeyValue( DocumentXmlSchema.MinValueKey ) );
			double? maxValue = getDoubleValue( specElement.SafeKeyValue( DocumentXmlSchema.MaxValueKey ) );
			var textConversions = getTextConversions( valueElement );
			return new TemplateNumericField( id, name, isRepetetive, isInteger, minValue, maxValue, canBeEmpty, treatErrorsAsWarnings,
				textConversions, takesPartInServerRules );
		}

		/// <summary>
		/// Returns null for null, empty or unparsable text. The styles allow a sign, surrounding
		/// white space, a decimal point, an exponent and comma group separators, so "-1e3" gives
		/// -1000 and "1,234.5" gives 1234.5. Group sizes are not checked, so "1,5" gives 15 rather
		/// than 1.5.
		/// </summary>
		private double? getDoubleValue( string valueString )
		{
			if ( string.IsNullOrEmpty( valueString ) )
			{
				return null;
			}
			double value;
			// The template's numbers are read in the invariant format, whatever the machine's
			// regional settings.
			if ( double.TryParse( valueString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value ) )
			{
				return value;
			}
			return null;
		}

		/// <summary>
		/// Flags are read in a fixed order, upper case, lower case, then superfluous spaces,
		/// whatever their order in the XML. Any combination can be set, including both case
		/// conversions. With no conversions element the result is an empty array.
		/// </summary>
		private IEnumerable<TextConversionType> getTextConversions( XElement valueElement )
		{
			XElement conversionsElement = valueElement.TemplateChild( DocumentXmlSchema.TextConversionsNode );
			if ( conversionsElement == null )
			{
				return new TextConversionType[0];
			}
			List<TextConversionType> conversions = new List<TextConversionType>();
			if ( conversionsElement.SafeKeyBoolValue( DocumentXmlSchema.ToUpperCaseValue ) )
			{
				conversions.Add( TextConversionType.ToUpperCase );
			}
			if ( conversionsElement.SafeKeyBoolValue( DocumentXmlSchema.ToLowerCaseValue ) )
			{
				conversions.Add( TextConversionType.ToLowerCase );
			}
			if ( conversionsElement.SafeKeyBoolValue( DocumentXmlSchema.RemoveSuperfluousSpacesValue ) )
			{
				conversions.Add( TextConversionType.RemoveSuperfluousSpaces );
			}
			return conversions;
		}

		private TemplateTextField createTextField( XElement valueElement, int id, string name, bool isRepetetive,
			bool canBeEmpty, bool treatErrorsAsWarnings, bool takesPartInServerRules )
		{
			XElement specElement = valueElement.TemplateChild( DocumentXmlSchema.TemplateTextNode );
			var conversions = getTextConversions( valueElement );
			// A missing maximum length is passed on as 0.
			return new TemplateTextField( id, name, isRepetetive,
				specElement.SafeKeyIntValue( DocumentXmlSchema.MaxLengthKey, 0 ),
				canBeEmpty, treatErrorsAsWarnings, conversions, takesPartInServerRules );
		}

		private TemplateCurrencyField createCurrencyField( XElement valueElement, int id, string name, bool isRepetetive,
			bool canBeEmpty, bool treatErrorsAsWarnings, bool takesPartInServerRules )
		{
			XElement specElement = valueElement.TemplateChild( DocumentXmlSchema.TemplateCurrencyNode );
			var conversions = getTextConversions( valueElement );
			// Currency bounds go through the same number parsing as numeric fields, so a missing
			// or unparsable bound is null.
			double? minValue = getDoubleValue( specElement.SafeKeyValue( DocumentXmlSchema.MinValueKey ) );
			double? maxValue = getDoubleValue( specElement.SafeKeyValue( DocumentXmlSchema.MaxValueKey ) );

			return new TemplateCurrencyField( id, name, isRepetetive,
				minValue,
				maxValue,
				canBeEmpty, treatErrorsAsWarnings, conversions, takesPartInServerRules );
		}

		private TemplateDateTimeField createDateTimeField( XElement valueElement, int id, string name, bool isRepetetive,
			bool canBeEmpty, bool treatErrorsAsWarnings, bool takesPartInServerRules )
		{
			XElement specElement = valueElement.TemplateChild( DocumentXmlSchema.TemplateDateTimeNode );
			var conversions = getTextConversions( valueElement );
			// Also deferred: a format element is parsed each time the sequence is enumerated, so
			// an unknown date order fails then, not during this call.
			var formats = specElement.SafeTemplateChildren( DocumentXmlSchema.TemplateDateTimeFormatNode ).Select(
				formatElement => createDateTimeFormat( formatElement ) );
			DateTime? minValue = getDateTimeValue( specElement.SafeKeyValue( DocumentXmlSchema.MinValueKey ) );
			DateTime? maxValue = getDateTimeValue( specElement.SafeKeyValue( DocumentXmlSchema.MaxValueKey ) );

			return new TemplateDateTimeField( id, name, isRepetetive,
				formats,
				minValue,
				maxValue,
				canBeEmpty, treatErrorsAsWarnings, conversions, takesPartInServerRules );
		}

		/// <summary>
		/// Shared by both date bounds; a null result means no limit on that side.
		/// </summary>
		private DateTime? getDateTimeValue( string valueString )
		{
			if ( string.IsNullOrEmpty( valueString ) )
			{
				return null;
			}
			DateTime value;
			// The bound must match DocumentXmlSchema.XmlDateTimeFormat exactly, read with the
			// invariant culture. Any other layout yields null, the same as no bound.
			if ( DateTime.TryParseExact( valueString, DocumentXmlSchema.XmlDateTimeFormat, CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out value ) )
			{
				return value;
			}
			return null;
		}

		/// <summary>
		/// The include flags and both separators are read straight from the attributes; the
		/// component order text is mapped to the enum by stringToDateComponentOrder.
		/// </summary>
		private DateTimeFormat createDateTimeFormat( XElement formatElement )
		{
			return new DateTimeFormat(
				formatElement.KeyBoolValue( DocumentXmlSchema.IncludeDateKey ),
				stringToDateComponentOrder( formatElement.KeyValue( DocumentXmlSchema.DateComponentOrderKey ) ),
				formatElement.KeyValue( DocumentXmlSchema.DateSeparatorKey ),
				formatElement.KeyBoolValue( DocumentXmlSchema.IncludeTimeKey ),
				formatElement.KeyValue( DocumentXmlSchema.TimeSeparatorKey ) );
		}

		/// <summary>
		/// Accepts four orders, compared without regard to case; for example, text equal to
		/// YearMonthDayValue in any letter case gives YearMonthDay. Anything else fails the
		/// assertion, and DayMonthYear is returned only if execution continues past it.
		/// </summary>
		private DateComponentOrder stringToDateComponentOrder( string orderString )
		{
			if ( orderString.NoCaseEquals( DocumentXmlSchema.DayMonthYearValue ) )
			{
				return DateComponentOrder.DayMonthYear;
			}
			if ( orderString.NoCaseEquals( DocumentXmlSchema.MonthDayYearValue ) )
			{
				return DateComponentOrder.MonthDayYear;
			}
			if ( orderString.NoCaseEquals( DocumentXmlSchema.YearMonthDayValue ) )
			{
				return DateComponentOrder.YearMonthDay;
			}
			if ( orderString.NoCaseEquals( DocumentXmlSchema.YearDayMonthValue ) )
			{
				return DateComponentOrder.YearDayMonth;
			}
			Assertions.ArgumentValid( false );
			return DateComponentOrder.DayMonthYear;
		}
	}

}
