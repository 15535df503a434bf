/*
 * Describes a document template by id, version, name and top-level sections, and resolves a field
 * reference string to the template field it names. The reference is split on backslashes. The
 * second part is a document id, which leads to that document's page and from there to its
 * template. Each later part is a numeric field id, matched one level deeper among the children of
 * the field found before it.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    // Template document
    public class DocumentTemplate
    {
        // Template ID
        public int Id
        {
            get { return _id; }
        }

        // Template version
        public int Version
        {
            get { return _version; }
        }

        // Template name
        public string Name
        {
            get { return _name; }
        }

        // Sequence of document sections
        public IEnumerable<TemplateSection> Sections
        {
            get { return _sections; }
        }

        // Constructor
        public DocumentTemplate(int id, int version,
            string name, IEnumerable<TemplateSection> sections)
        {
            // Id and version may be zero but not negative, and the name must be non-empty.
            Assertions.ArgumentValid(id >= 0);
            _id = id;
            Assertions.ArgumentValid(version >= 0);
            _version = version;
            Assertions.ArgumentValid(!string.IsNullOrEmpty(name));
            _name = name;
            Assertions.ArgumentNotNull(sections != null);
            // ToArray copies the sequence, so later changes to the caller's collection do not
            // change the sections.
            _sections = sections.ToArray();
        }

        /// <summary>
        /// Example: for a reference split into parts "x", "D1", "3" and "7", the first part is
        /// ignored, D1 selects the template, 3 a section and 7 a child of that section. Returns
        /// null when an id is missing at its level or when there are only two parts. It also
        /// returns null on any exception, such as a bad number, an unknown document or a missing
        /// template key.
        /// </summary>
        public static TemplateFieldBase FindTemplateField(string referenceString)
        {
            try
            {
                // get template and field
                string[] refStringParts = referenceString.Split("\\".ToCharArray());
                PageInformation pageInformation = findFirstPageOfDocument(refStringParts[1]);
                // Templates are keyed by id and version joined with an underscore, such as 12_3.
                DocumentTemplate docTemplate = App.CurrentTask.Templates[pageInformation.TemplateId + "_" +
                    pageInformation.TemplateVersion];
                
                // Sections are searched as fields, so the first level of ids is matched against
                // section ids.
                IEnumerable<TemplateFieldBase> fields = docTemplate._sections;
                TemplateFieldBase templateField = null;
                for (int i = 2; i < refStringParts.Length; i++)
                {
                    int fieldId = System.Int32.Parse(refStringParts[i]);
                    templateField = null;
                    foreach (TemplateFieldBase childField in fields)
                    {
                        if (childField.Id == fieldId)
                        {
                            templateField = childField;
                            break;
                        }
                    }
                    if (templateField == null)
                        return null;
                    else
                        fields = templateField.Children;
                }

                return templateField;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the first matching page in the dictionary's enumeration, or null; a null result
        /// makes the caller's property access throw, and the caller then returns null.
        /// </summary>
        private static PageInformation findFirstPageOfDocument(string documentId)
        {
            foreach (PageInformation pageInformation in App.CurrentTask.PageInformations.Values)
            {
                if (pageInformation.DocumentId == documentId)
                    return pageInformation;
            }
            return null;
        }

        private int _id;
        private int _version;
        private string _name;
        private TemplateSection[] _sections;
    }
}
