using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Torlatix.WelleLia.WebStations.DataVerification.Task;

namespace Torlatix.WelleLia.WebStations.DataVerification {
	/// <summary>
	/// Reads children and attributes of the task, document and template XML. Children are looked up in
	/// the namespace that their method names; attributes carry no namespace.
	/// </summary>
	public static class XElementExtensions {
		public static readonly XNamespace VerificationTaskNamespace = "urn:dataverification:task";
		private static readonly XNamespace DocumentNamespace = DocumentXmlSchema.DocumentNamespace;
		public static readonly XNamespace DocumentTemplateNamespace = DocumentXmlSchema.TemplateNamespace;

		// The child in the given namespace, or null when there is none.
		public static XElement TaskChild( this XElement element, String name ) {
			return element.Element( VerificationTaskNamespace + name );
		}

		public static XElement DocumentChild( this XElement element, String name ) {
			return element.Element( DocumentNamespace + name );
		}

		public static XElement TemplateChild( this XElement element, String name ) {
			return element.Element( DocumentTemplateNamespace + name );
		}

		public static IEnumerable<XElement> TaskChildren( this XElement element, String name ) {
			return element.Elements( VerificationTaskNamespace + name );
		}

		// The Safe* forms give no children for a null element.
		public static IEnumerable<XElement> SafeTaskChildren( this XElement element, String name ) {
			return element == null ? Enumerable.Empty<XElement>() : element.TaskChildren( name );
		}

		public static IEnumerable<XElement> SafeDocumentChildren( this XElement element, String name ) {
			return element == null ? Enumerable.Empty<XElement>() : element.Elements( DocumentNamespace + name );
		}

		public static IEnumerable<XElement> SafeTemplateChildren( this XElement element, String name ) {
			return element == null ? Enumerable.Empty<XElement>() : element.Elements( DocumentTemplateNamespace + name );
		}

		// The attribute value, or null when the attribute is missing.
		public static String KeyValue( this XElement element, String key ) {
			XAttribute attribute = element.Attribute( key );
			return attribute == null ? null : attribute.Value;
		}

		// An empty string for a null element or a missing attribute.
		public static String SafeKeyValue( this XElement element, String key ) {
			return element == null ? String.Empty : element.KeyValue( key ) ?? String.Empty;
		}

		public static Int32 KeyIntValue( this XElement element, String key ) {
			return Int32.Parse( element.KeyValue( key ), CultureInfo.InvariantCulture );
		}

		// The default for a null element or a missing or non-numeric attribute.
		public static Int32 SafeKeyIntValue( this XElement element, String key, Int32 defaultValue = 0 ) {
			Int32 value;
			return Int32.TryParse( element.SafeKeyValue( key ), NumberStyles.Integer, CultureInfo.InvariantCulture, out value ) ? value : defaultValue;
		}

		// "true" or "false" in any case, as the task XML writes them.
		public static Boolean KeyBoolValue( this XElement element, String key ) {
			return Boolean.Parse( element.KeyValue( key ) );
		}

		// False for a null element or a missing or unreadable attribute.
		public static Boolean SafeKeyBoolValue( this XElement element, String key ) {
			Boolean value;
			return Boolean.TryParse( element.SafeKeyValue( key ), out value ) && value;
		}
	}
}
