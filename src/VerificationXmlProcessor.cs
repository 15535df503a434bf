/*
 * Reads a verification task XML document into lists and a page map supplied by the caller, and
 * later writes the operator's results back into the same document. ParseXml walks each work set
 * under the session element in this order: group verification sets, context verification sets
 * (each split into text fields and checkmark groups), then the pages of each document. Only
 * objects in the pending state end up in the lists. While parsing, every text field and checkmark
 * group that is created is also stored by reference string. SaveChangesToXml depends on those
 * maps, so it must run after ParseXml on the same instance. Saving updates states, values and flag
 * strings in place and replaces the operator element of the session.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Torlatix.WelleLia.WebStations.DataVerification.Resources;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    /// <summary>
    /// Parses and saves data from an XML file with fields to verify
    /// </summary>
    public class VerificationXmlProcessor
    {

        // Symbol certainty flags
        private const char CertainSymbolFlag = '0';
        /// <summary>
        /// These two characters make up the per-character flag strings of text values. On parse,
        /// any character other than UncertainSymbolFlag counts as certain. On save, each symbol is
        /// written back as one of the two.
        /// </summary>
        private const char UncertainSymbolFlag = '1';

        // Xml document
        private XDocument _verificationXml;

        // Data from the document
        private List<GroupVerificationSet> _groupSets;
        /// <summary>
        /// ParseXml and SaveChangesToXml each store the caller's lists here, so parsed sets are
        /// appended straight into the caller's objects.
        /// </summary>
        private List<CheckmarkGroupSet> _checkmarkGroupSets;
        private List<ContextVerificationSet> _contextSets;
        /// <summary>
        /// Keyed by page id and filled from the Page elements of every document.
        /// </summary>
        private Dictionary<string, PageInformation> _pageInformations;

        // Checkmark groups and fields per id
        private Dictionary<string, CheckmarkGroupObject> _checkmarkGroupReferenceStrings = new Dictionary<string, CheckmarkGroupObject>();
        /// <summary>
        /// Filled during parsing, including fields and groups that are not pending, and never
        /// cleared. Saving looks up each XML object by reference string in these maps, so an object
        /// absent from both keeps its XML unchanged.
        /// </summary>
        private Dictionary<string, ContextVerificationObject> _fieldReferenceStrings = new Dictionary<string, ContextVerificationObject>();

        // Task properties
        private bool _hideAreaWithoutVerificationData;

        /// <summary>
        /// XML document
        /// </summary>
        public XDocument VerificationXml
        {
            get { return _verificationXml; }
            // Must be set before any other public method is called, since each one asserts that it
            // is not null.
            set { _verificationXml = value; }
        }

        /// <summary>
        /// Dictionary with group fields (used in checkmark tooltips)
        /// </summary>
        public Dictionary<string, CheckmarkGroupObject> CheckmarkGroupReferenceStrings
        {
            // Returns the dictionary filled by ParseXml itself, so later additions are visible to
            // callers holding it.
            get { return _checkmarkGroupReferenceStrings; }
        }

        /// <summary>
        /// Dictionary with context fields (used in highlighting)
        /// </summary>
        public Dictionary<string, ContextVerificationObject> FieldReferenceStrings
        {
            // Holds only text fields that got past the context-rectangle check in createTextField,
            // whatever their state.
            get { return _fieldReferenceStrings; }
        }

        /// <summary>
        /// Hide the document area without rectangles to verify
        /// </summary>
        public bool HideAreaWithoutVerificationData
        {
            // Meaningful only after ParseXml has set it from the session element; before that it
            // keeps the default false.
            get { return _hideAreaWithoutVerificationData; }
        }

        /// <summary>
        /// Get the batch name
        /// </summary>
        public string GetBatchName()
        {
            Assertions.OperationValid(_verificationXml != null);
            XElement sessionElement = _verificationXml.Element(
                XElementExtensions.VerificationTaskNamespace + TaskXmlSchema.SessionNode);
            // When the document has no session element in the task namespace, the batch name is
            // the empty string rather than an error.
            if (sessionElement == null)
            {
                return string.Empty;
            }
            var workSetElement = sessionElement.TaskChild(TaskXmlSchema.WorkSetNode);
            // The batch name is read from the work set element returned by TaskChild.
            return workSetElement.SafeKeyValue(TaskXmlSchema.BatchNameKey);
        }

        /// <summary>
        /// Parse the verification xml and fill the data
        /// </summary>
        public void ParseXml(List<GroupVerificationSet> groupSets, List<CheckmarkGroupSet> checkmarkGroupSets,
            List<ContextVerificationSet> contextSets, Dictionary<string, PageInformation> pageInformations)
        {
            // The document must be loaded first; then each list is checked and stored before any
            // parsing starts.
            Assertions.OperationValid(_verificationXml != null);

            Assertions.ArgumentNotNull(groupSets != null);
            // Parsed sets are appended with Add, so entries already in the caller's lists stay in
            // front of them.
            _groupSets = groupSets;
            Assertions.ArgumentNotNull(checkmarkGroupSets != null);
            _checkmarkGroupSets = checkmarkGroupSets;
            Assertions.ArgumentNotNull(contextSets != null);
            _contextSets = contextSets;
            Assertions.ArgumentNotNull(pageInformations != null);
            _pageInformations = pageInformations;

            // Find the common root element
            XElement sessionElement = _verificationXml.Element(
                XElementExtensions.VerificationTaskNamespace + TaskXmlSchema.SessionNode);

            // Get properties
            _hideAreaWithoutVerificationData =
                bool.TrueString.Equals(sessionElement.SafeKeyValue(TaskXmlSchema.HideAreaWithoutVerificationDataKey),
                    StringComparison.OrdinalIgnoreCase);
            // The hide flag set above is true only when the attribute text equals "True" ignoring
            // case: "true" gives true, while "1", "yes" or a missing value give false. Each work
            // set is then parsed in document order, and all of them append to the same lists.
            foreach (var workSetElement in sessionElement.SafeTaskChildren(TaskXmlSchema.WorkSetNode))
            {
                parseWorkSet(workSetElement);
            }
        }

        /// <summary>
        /// Save changes to the xml
        /// </summary>
        public void SaveChangesToXml(List<GroupVerificationSet> groupSets, List<CheckmarkGroupSet> checkmarkGroupSets,
            List<ContextVerificationSet> contextSets)
        {
            // The lists passed here replace the parsed ones and are searched for group sets. Text
            // fields and checkmark groups, however, are read through the maps built by ParseXml,
            // so the objects the operator changed must be the very instances that parsing created.
            Assertions.OperationValid(_verificationXml != null);

            Assertions.ArgumentNotNull(groupSets != null);
            _groupSets = groupSets;
            Assertions.ArgumentNotNull(checkmarkGroupSets != null);
            _checkmarkGroupSets = checkmarkGroupSets;
            Assertions.ArgumentNotNull(contextSets != null);
            _contextSets = contextSets;

            // Find the common root element
            XElement sessionElement = _verificationXml.Element(
                XElementExtensions.VerificationTaskNamespace + TaskXmlSchema.SessionNode);
            // Unlike ParseXml, saving asserts that the session element exists before it touches
            // any work set.
            Assertions.OperationValid(sessionElement != null);

            // Save properties
            foreach (var workSetElement in sessionElement.SafeTaskChildren(TaskXmlSchema.WorkSetNode))
            {
                saveChangesToWorkSet(workSetElement);
            }

            // Save data
            saveOperatorInformation(sessionElement);
        }

        /// <summary>
        /// Mark all documents as invalid
        /// </summary>
        public void MarkTaskDocumentsAsInvalid()
        {
            // Find the common root element
            Assertions.OperationValid(_verificationXml != null);
            XElement sessionElement = _verificationXml.Element(
                XElementExtensions.VerificationTaskNamespace + TaskXmlSchema.SessionNode);
            foreach (var workSetElement in sessionElement.SafeTaskChildren(TaskXmlSchema.WorkSetNode))
            {
                // Writes "True" (bool.TrueString) on every work set of the session; the parsed
                // lists and maps are left as they are.
                workSetElement.SetAttributeValue("MarkDocumentsInvalid", bool.TrueString);
            }
        }

        private void parseWorkSet(XElement workSetElement)
        {
            // Group sets are parsed before context sets and documents. None of these steps reads
            // another's output, so the order only decides where entries land in the lists.
            parseGroupVerification(workSetElement.TaskChild(TaskXmlSchema.GroupVerificationNode));
            parseContextVerification(workSetElement.TaskChild(TaskXmlSchema.ContextVerificationNode));
            foreach (var documentElement in workSetElement.SafeTaskChildren(TaskXmlSchema.DocumentNode))
            {
                parseDocumentInformation(documentElement);
            }
        }

        /// <summary>
        /// Parse group verification element
        /// </summary>
        private void parseGroupVerification(XElement groupVerificationElement)
        {
            // Each VerificationGroup child becomes at most one GroupVerificationSet; sets with
            // nothing pending are discarded.
            foreach (var verificationGroupElement in groupVerificationElement.SafeTaskChildren(TaskXmlSchema.VerificationGroupNode))
            {
                parseGroupVerificationSet(verificationGroupElement);
            }
        }

        /// <summary>
        /// Parse group verification set element
        /// </summary>
        private void parseGroupVerificationSet(XElement setElement)
        {
            // The reference string of the set element is the same value that findGroupSet later
            // compares with OriginalSymbolValue when saving.
            GroupVerificationSet set = new GroupVerificationSet(
                setElement.KeyValue(TaskXmlSchema.ReferenceStringKey),
                setElement.SafeKeyValue(TaskXmlSchema.DescriptionKey));

            GroupVerificationObject newObject;
            foreach (var verificationObjectElement in setElement.TaskChildren(TaskXmlSchema.VerificationObjectNode))
            {
                // Every object receives the set's OriginalSymbolValue as its initial value.
                // Objects that cannot be placed on a page come back as null.
                newObject = createGroupVerificationObject(verificationObjectElement, set.OriginalSymbolValue);
                // Objects that are not pending are dropped here but stay in the XML. Saving then
                // finds no match for them and leaves them untouched.
                if (newObject != null && newObject.State == VerificationObjectState.Pending)
                {
                    set.Symbols.Add(newObject);
                }
            }
            if (set.Symbols.Count > 0) // Add the set only tf it contains at least one group to verify
            {
                _groupSets.Add(set);
            }
        }

        /// <summary>
        /// Create a group verification object
        /// </summary>
        private GroupVerificationObject createGroupVerificationObject(XElement objectElement, string initialValue)
        {
            // pageId is null when the object carries no page id; the loop below then takes the
            // first context region and its page id.
            string pageId = objectElement.KeyValue(TaskXmlSchema.PageIdKey);
            string rectString = objectElement.SafeKeyValue(TaskXmlSchema.CharacterRectangleKey);
            // Without a character rectangle, objectRect is the empty Rect with Left, Top, Right
            // and Bottom all 0, so the containment test checks only the point (0,0).
            Rect objectRect = string.IsNullOrEmpty(rectString)
                ? new Rect()
                : Tools.ParseRectangle(rectString);

            // Find the page
            var pagesElements = objectElement.TaskChildren(TaskXmlSchema.ContextRegionNode);
            // If no collection of context regions comes back, the object cannot be placed and is
            // dropped.
            if (pagesElements == null)
            {
                return null;
            }
            XElement pageElement = null;
            // With a known page id, the first region on that page whose rectangle holds both the
            // top-left and the bottom-right corner of the character rectangle wins. For example, a
            // character rectangle from (10,20) to (30,40) matches a region from (0,0) to
            // (100,100). A region from (0,0) to (25,25) holds (10,20) but not (30,40), so it is
            // skipped. Regions on other pages are ignored.
            foreach (var pageSubRegion in pagesElements)
            {
                if (pageId == null)
                {
                    pageId = pageSubRegion.KeyValue(TaskXmlSchema.PageIdKey);
                    pageElement = pageSubRegion;
                    break; // If no page identifier is known, it is the first group
                }
                if (pageId == pageSubRegion.KeyValue(TaskXmlSchema.PageIdKey))
                {
                    Rect pageSubRect = Tools.ParseRectangle(
                        pageSubRegion.DocumentChild(TaskXmlSchema.RectangleNode).Value);
                    if (pageSubRect.Contains(new Point(objectRect.Left, objectRect.Top)) &&
                        pageSubRect.Contains(new Point(objectRect.Right, objectRect.Bottom)))
                    {
                        pageElement = pageSubRegion;
                        break;
                    }
                }
            }
            // No matching region means no object; the caller skips the null.
            if (pageElement == null)
            {
                return null;
            }
            var rectElement = pageElement.DocumentChild(TaskXmlSchema.RectangleNode);
            if (rectElement == null)
            {
                return null;
            }

            // The object keeps the raw character-rectangle string and the raw text of the chosen
            // region's rectangle, not parsed Rect values.
            return new GroupVerificationObject(
                objectElement.SafeKeyValue(TaskXmlSchema.FieldNameKey),
                objectElement.KeyValue(TaskXmlSchema.ReferenceStringKey),
                Tools.ConvertStringToState(objectElement.KeyValue(TaskXmlSchema.StateKey)),
                initialValue,
                objectElement.KeyValue(TaskXmlSchema.ValueKey),
                pageId,
                objectElement.SafeKeyValue(TaskXmlSchema.CharacterRectangleKey),
                rectElement.Value);
        }

        /// <summary>
        /// Parse context verification group element
        /// </summary>
        private void parseContextVerification(XElement contextVerificationElement)
        {
            // Each VerificationGroup child is parsed on its own and may add up to two sets.
            foreach (var verificationGroupElement in contextVerificationElement.SafeTaskChildren(TaskXmlSchema.VerificationGroupNode))
            {
                parseContextVerificationSet(verificationGroupElement);
            }
        }

        /// <summary>
        /// Parse context verification set element
        /// </summary>
        private void parseContextVerificationSet(XElement setElement)
        {
            string description = setElement.SafeKeyValue(TaskXmlSchema.DescriptionKey);
            // The description and the verification mode are shared by both sets built from this
            // element.
            FieldVerificationMode verificationMode =
                Tools.ConvertStringToVerificationMode(
                    setElement.KeyValue(TaskXmlSchema.VerificationModeKey));
            // A single XML set is split into a set of text fields and a set of checkmark groups,
            // which go to different output lists.
            ContextVerificationSet set = new ContextVerificationSet(description, verificationMode);
            CheckmarkGroupSet groupSet = new CheckmarkGroupSet(description, verificationMode);

            // Create objects
            ContextVerificationObject newField;
            CheckmarkGroupObject newGroup;
            foreach (var verificationObjectElement in setElement.TaskChildren(TaskXmlSchema.VerificationObjectNode))
            {
                // Objects whose Field has a TextValue child become text fields; every other object
                // is handled as a checkmark group.
                if (objectIsTextField(verificationObjectElement))
                {
                    newField = createTextField(verificationObjectElement);
                    // The null check covers fields without context regions. Non-pending fields are
                    // filtered here, after createTextField has already registered them.
                    if (newField != null && newField.State == VerificationObjectState.Pending)
                    {
                        set.Fields.Add(newField);
                    }
                }
                else // Checkmark group
                {
                    newGroup = createCheckmarkGroup(verificationObjectElement);
                    if (newGroup != null && newGroup.State == VerificationObjectState.Pending)
                    {
                        groupSet.CheckmarkGroups.Add(newGroup);
                    }
                }
            }

            // Add the field sets only if they contain at least one object to verify
            if (set.Fields.Count > 0)
            {
                _contextSets.Add(set);
            }
            // Either set may be added, both, or neither, depending on which kinds of pending
            // objects the XML set held.
            if (groupSet.CheckmarkGroups.Count > 0)
            {
                _checkmarkGroupSets.Add(groupSet);
            }
        }

        private bool objectIsTextField(XElement objectElement)
        {
            XElement fieldElement = objectElement.TaskChild(TaskXmlSchema.FieldNode);
            // Only the presence of the TextValue child matters, not its content.
            return fieldElement.DocumentChild(TaskXmlSchema.TextValueNode) != null;
        }

        /// <summary>
        /// Create a text field
        /// </summary>
        private ContextVerificationObject createTextField(XElement objectElement)
        {
            XElement fieldElement = objectElement.TaskChild(TaskXmlSchema.FieldNode);
            XElement valueElement = fieldElement.DocumentChild(TaskXmlSchema.TextValueNode);

            // The Text attribute of the value element becomes the field's initial text.
            string initialText = valueElement.KeyValue(TaskXmlSchema.TextKey);
            // hasErrors is true whenever an Errors element exists, even if it holds no Error
            // entries.
            bool hasErrors = objectElement.TaskChild(TaskXmlSchema.ErrorsNode) != null;
            FieldValueType valueType = getFieldType(valueElement);
            string doubleVerificationErrorMessage = getDoubleVerificationErrorMessage(objectElement);
            var newField =
                new ContextVerificationObject(
                    objectElement.SafeKeyValue(TaskXmlSchema.FieldNameKey),
                    objectElement.KeyValue(TaskXmlSchema.ReferenceStringKey),
                    Tools.ConvertStringToState(objectElement.KeyValue(TaskXmlSchema.StateKey)),
                    initialText,
                    hasErrors,
                    valueType,
                    doubleVerificationErrorMessage);

            // Find the pages
            newField.ContextRects.AddRange(getContextRectangles(objectElement));
            // A field with no context region is dropped before registration, so its XML is left as
            // it is on save.
            if (newField.ContextRects.Count == 0)
            {
                return null;
            }
            // Block rectangles are filled after the context rectangles because fillBlockRectangles
            // pads from ContextRects.
            fillSymbolUncertainties(newField, valueElement.KeyValue(TaskXmlSchema.FlagsKey));
            fillBlockRectangles(newField, valueElement);
            // Registration happens before the caller checks the state, so non-pending fields are
            // in the map too and get their state written back on save. A reference string that
            // appears twice makes Dictionary.Add throw ArgumentException.
            _fieldReferenceStrings.Add(newField.ReferenceString, newField);
            return newField;
        }

        /// <summary>
        /// Determine field type from xml
        /// </summary>
        private FieldValueType getFieldType(XElement valueElement)
        {
            FieldValueType valueType = FieldValueType.Text;
            // Only the presence of an attribute is tested, not its value, so Numeric="false" still
            // gives Number. The checks run in the order Numeric, Currency, DateTime; with none of
            // them present the type stays Text.
            if (valueElement.Attribute("Numeric") != null)
            {
                valueType = FieldValueType.Number;
            }
            else if (valueElement.Attribute("Currency") != null)
            {
                valueType = FieldValueType.Currency;
            }
            else if (valueElement.Attribute("DateTime") != null)
            {
                // IsDateOnly takes precedence over IsTimeOnly. A DateTime value with neither
                // attribute gives DateTime.
                if (valueElement.Attribute("IsDateOnly") != null)
                {
                    valueType = FieldValueType.Date;
                }
                else if (valueElement.Attribute("IsTimeOnly") != null)
                {
                    valueType = FieldValueType.Time;
                }
                else
                {
                    valueType = FieldValueType.DateTime;
                }
            }
            return valueType;
        }

        /// <summary>
        /// Get the double verification error message from xml
        /// </summary>
        private string getDoubleVerificationErrorMessage(XElement objectElement)
        {
            XElement errorsElement = objectElement.TaskChild(TaskXmlSchema.ErrorsNode);
            // Returns the message of the first Error whose type matches
            // DoubleVerificationErrorValue through NoCaseEquals; later matches are ignored.
            foreach (var errorElement in errorsElement.SafeDocumentChildren(TaskXmlSchema.ErrorNode))
            {
                string type = errorElement.SafeKeyValue(TaskXmlSchema.TypeKey);
                if (type.NoCaseEquals(TaskXmlSchema.DoubleVerificationErrorValue))
                {
                    return errorElement.SafeKeyValue(TaskXmlSchema.MessageKey);
                }
            }
            // When no error of that type is found, the result is the empty string, not null.
            return string.Empty;
        }

        /// <summary>
        /// Get context rectangles (several regions on several pages) from the object element
        /// </summary>
        private IEnumerable<ObjectRectangle> getContextRectangles(XElement objectElement)
        {
            // The result holds one ObjectRectangle per context region that has at least one
            // rectangle. Regions without rectangles are skipped, so the result can be empty.
            List<ObjectRectangle> regionsAndRectangles = new List<ObjectRectangle>();
            foreach (var pageSubRegion in objectElement.SafeTaskChildren(TaskXmlSchema.ContextRegionNode))
            {
                // The page id is taken per region, so one object can span several pages.
                string pageId = pageSubRegion.KeyValue(TaskXmlSchema.PageIdKey);
                List<Rect> subRects = new List<Rect>();
                foreach (var rectElement in pageSubRegion.SafeDocumentChildren(TaskXmlSchema.RectangleNode))
                {
                    subRects.Add(Tools.ParseRectangle(rectElement.Value));
                }
                if (subRects.Count > 0)
                {
                    Rect regionRect = subRects[0];
                    for (int i = 1; i < subRects.Count; i++)
                    {
                        // The region rectangle grows to the bounding box of all its rectangles,
                        // including any gap between them. For example, rectangles with Left, Top,
                        // Right, Bottom of 0,0,10,10 and 5,5,25,10 merge into 0,0,25,10.
                        regionRect = new Rect(
                            new Point(Math.Min(regionRect.Left, subRects[i].Left), Math.Min(regionRect.Top, subRects[i].Top)),
                            new Point(Math.Max(regionRect.Right, subRects[i].Right), Math.Max(regionRect.Bottom, subRects[i].Bottom)));
                    }
                    regionsAndRectangles.Add(new ObjectRectangle(pageId, regionRect));
                }
            }
            return regionsAndRectangles;
        }

        /// <summary>
        /// Fill symbol uncertainties from a flags string
        /// </summary>
        private void fillSymbolUncertainties(ContextVerificationObject field, string flagsString)
        {
            List<SymbolProperties> flags = new List<SymbolProperties>();
            int uncertainCount = 0;
            // There is one flag per character of the flags string. For example, "0110" gives None,
            // Uncertain, Uncertain, None and an InitialUncertainCharacterCount of 2. Any character
            // other than '1' counts as certain.
            foreach (char ch in flagsString)
            {
                if (ch == UncertainSymbolFlag)
                {
                    flags.Add(SymbolProperties.Uncertain);
                    ++uncertainCount;
                }
                else
                {
                    flags.Add(SymbolProperties.None);
                }
            }
            field.SymbolFlags = flags;
            field.InitialUncertainCharacterCount = uncertainCount;
        }

        /// <summary>
        /// Fill block rectangles from the value element
        /// </summary>
        private void fillBlockRectangles(ContextVerificationObject field, XElement valueElement)
        {
            // Get block rectangles (one region per page)
            foreach (var pageBlocksElement in valueElement.SafeDocumentChildren(TaskXmlSchema.BlockRectangleNode))
            {
                // Block groups without a page id are skipped entirely, together with their
                // rectangles.
                string pageId = pageBlocksElement.SafeKeyValue(TaskXmlSchema.PageIdKey);
                if (!string.IsNullOrEmpty(pageId))
                {
                    foreach (var rectElement in pageBlocksElement.SafeDocumentChildren(TaskXmlSchema.RectangleNode))
                    {
                        field.ParagraphRects.Add(new ObjectRectangle(pageId, Tools.ParseRectangle(rectElement.Value)));
                    }
                }
            }

            // Check and, if necessary, create a single block
            if (field.ParagraphRects.Count < field.ContextRects.Count)
            {
                // Missing block rectangles are padded by position from ContextRects. With 1 block
                // rectangle and 3 context rectangles, ContextRects[1] and ContextRects[2] are
                // appended, giving 3. With as many or more blocks than context rectangles, nothing
                // is added.
                for (int i = field.ParagraphRects.Count; i < field.ContextRects.Count; ++i)
                {
                    field.ParagraphRects.Add(field.ContextRects[i]);
                }
            }
        }

        /// <summary>
        /// Create a checkmark group
        /// </summary>
        private CheckmarkGroupObject createCheckmarkGroup(XElement objectElement)
        {
            XElement fieldElement = objectElement.TaskChild(TaskXmlSchema.FieldNode);
            // Checkmark groups read their limits from the ChoiceValue element instead of
            // TextValue.
            XElement valueElement = fieldElement.DocumentChild(TaskXmlSchema.ChoiceValueNode);
            string referenceString = objectElement.KeyValue(TaskXmlSchema.ReferenceStringKey);
            bool hasErrors = objectElement.TaskChild(TaskXmlSchema.ErrorsNode) != null;

            string doubleVerificationErrorMessage = getDoubleVerificationErrorMessage(objectElement);

            // A missing or empty minimum or maximum count defaults to the string "1". Both limits
            // are passed on as strings, unparsed.
            string minSelectedCountString = valueElement.SafeKeyValue(TaskXmlSchema.MinSelectedCountKey);
            if (string.IsNullOrEmpty(minSelectedCountString))
            {
                minSelectedCountString = "1";
            }
            string maxSelectedCountString = valueElement.SafeKeyValue(TaskXmlSchema.MaxSelectedCountKey);
            if (string.IsNullOrEmpty(maxSelectedCountString))
            {
                maxSelectedCountString = "1";
            }

            // Find the page
            var pages = new List<ObjectRectangle>(getContextRectangles(objectElement));
            // A group with no context region is dropped and not registered, so its XML stays
            // unchanged on save.
            if (pages.Count == 0)
            {
                return null;
            }

            var checkmarks =
                createCheckmarks(fieldElement.DocumentChild(TaskXmlSchema.ChildrenNode), referenceString);
            // A group whose children produce no usable checkmark is dropped as well.
            if (checkmarks.Length == 0)
            {
                return null;
            }
            var newGroup = new CheckmarkGroupObject(
                objectElement.SafeKeyValue(TaskXmlSchema.FieldNameKey),
                referenceString,
                Tools.ConvertStringToState(objectElement.KeyValue(TaskXmlSchema.StateKey)),
                checkmarks, pages.ToArray(),
                minSelectedCountString,
                maxSelectedCountString,
                hasErrors,
                doubleVerificationErrorMessage);
            // The group is registered whatever its state, so non-pending groups are also saved
            // back. A duplicate reference string makes Add throw ArgumentException.
            _checkmarkGroupReferenceStrings.Add(referenceString, newGroup);
            return newGroup;
        }

        /// <summary>
        /// Fill a checkmark array from xml
        /// </summary>
        private CheckmarkObject[] createCheckmarks(XElement childrenElement, string groupReferenceString)
        {
            List<CheckmarkObject> checkmarks = new List<CheckmarkObject>();
            string id;
            string name;
            XElement regionsElement;
            XElement regionElement;
            string pageId;
            XElement rectangleElement;
            XElement valueElement;
            bool isChecked;
            bool isVerified;
            // Only children that have Regions, a Region and a Rectangle produce a checkmark;
            // others are skipped silently. saveChangesToCheckmarkGroup applies the same three
            // checks while it counts checkmarks by index, so the two filters must stay in step or
            // values are written to the wrong child.
            foreach (var element in childrenElement.SafeDocumentChildren(TaskXmlSchema.FieldNode))
            {
                id = element.KeyValue(TaskXmlSchema.IdKey);
                name = element.SafeKeyValue(TaskXmlSchema.NameKey);
                regionsElement = element.DocumentChild(TaskXmlSchema.RegionsNode);
                if (regionsElement != null)
                {
                    regionElement = regionsElement.DocumentChild(TaskXmlSchema.RegionNode);
                    if (regionElement != null)
                    {
                        // Only the Region element returned by DocumentChild supplies the page and
                        // the rectangle of the checkmark.
                        pageId = regionElement.KeyValue(TaskXmlSchema.PageIdKey);
                        rectangleElement = regionElement.DocumentChild(TaskXmlSchema.RectangleNode);
                        if (rectangleElement != null)
                        {
                            valueElement = element.DocumentChild(TaskXmlSchema.BooleanValueNode);
                            // bool.Parse accepts only "true" or "false", in any case, and throws
                            // otherwise, so a malformed Value or NeedVerification attribute stops
                            // parsing. isVerified is the inverse of NeedVerification: "false"
                            // there gives true.
                            isChecked = bool.Parse(valueElement.KeyValue(TaskXmlSchema.ValueKey));
                            isVerified = ! bool.Parse(valueElement.KeyValue(TaskXmlSchema.NeedVerificationKey));
                            // The checkmark id is the group's reference string, then
                            // IdPartsSeparator, then the child's own id.
                            checkmarks.Add(new CheckmarkObject(name, isChecked, pageId,
                                Tools.ParseRectangle(rectangleElement.Value),
                                string.Concat(groupReferenceString, TaskXmlSchema.IdPartsSeparator, id),
                                isVerified));
                        }
                    }
                }
            }
            return checkmarks.ToArray();
        }

        /// <summary>
        /// Parse document information
        /// </summary>
        private void parseDocumentInformation(XElement documentElement)
        {
            string docId = documentElement.KeyValue(TaskXmlSchema.IdKey);
            string docTitle = documentElement.SafeKeyValue(TaskXmlSchema.TitleKey);
            // The document id, title, template id and template version are copied into the
            // information of each of its pages.
            int docTemplateId = documentElement.SafeKeyIntValue(TaskXmlSchema.TemplateIdKey);
            int docTemplateVersion = documentElement.SafeKeyIntValue(TaskXmlSchema.TemplateVersionKey);

            // Create the necessary information for each page
            string pageId, pageVersion, hasColorImage;
            foreach (var pageElement in documentElement.TaskChildren(TaskXmlSchema.PageNode))
            {
                pageId = pageElement.KeyValue(TaskXmlSchema.IdKey);
                pageVersion = pageElement.KeyValue(TaskXmlSchema.PageVersionKey);
                hasColorImage = pageElement.KeyValue(TaskXmlSchema.HasColorImageKey);
                // The indexer is used instead of Add, so a page id seen again overwrites the
                // earlier entry instead of throwing. HasColorImage must be "true" or "false", or
                // bool.Parse throws.
                _pageInformations[pageId] =
                    new PageInformation(pageId, pageVersion, bool.Parse(hasColorImage), docId, docTitle,
                        docTemplateId, docTemplateVersion);
            }
        }

        /// <summary>
        /// Save changes to work set
        /// </summary>
        private void saveChangesToWorkSet(XElement workSetElement)
        {
            // Saving mirrors parsing: group verification sets are written first, then context
            // verification sets.
            XElement groupElement = workSetElement.TaskChild(TaskXmlSchema.GroupVerificationNode);
            foreach (var setElement in groupElement.SafeTaskChildren(TaskXmlSchema.VerificationGroupNode))
            {
                saveChangesToGroupVerificationSet(setElement);
            }

            XElement contextElement = workSetElement.TaskChild(TaskXmlSchema.ContextVerificationNode);
            foreach (var setElement in contextElement.SafeTaskChildren(TaskXmlSchema.VerificationGroupNode))
            {
                saveChangesToContextVerificationSet(setElement);
            }
        }

        /// <summary>
        /// Save changed to a group verification set
        /// </summary>
        private void saveChangesToGroupVerificationSet(XElement groupSetElement)
        {
            // Get the original value as the set identifier to find the set
            GroupVerificationSet groupSet = findGroupSet(groupSetElement.KeyValue(TaskXmlSchema.ReferenceStringKey));
            // A set dropped during parsing because none of its objects was pending, or removed
            // from the list since, is not found, and its XML stays unchanged.
            if (groupSet == null)
            {
                return; // Nothing can do, the set was removed
            }
            // If the set was found, go to objects
            GroupVerificationObject setObject;
            foreach (var objectElement in groupSetElement.TaskChildren(TaskXmlSchema.VerificationObjectNode))
            {
                // Only objects that are in the found set, meaning they were pending at parse time,
                // are updated.
                setObject = findGroupObject(objectElement.KeyValue(TaskXmlSchema.ReferenceStringKey), groupSet);
                if (setObject != null)
                {
                    // The state is always written. The value is written only for Corrected
                    // objects, so a confirmed object keeps its original Value.
                    objectElement.SetAttributeValue(TaskXmlSchema.StateKey,
                        Tools.ConvertStateToString(setObject.State));
                    if (setObject.State == VerificationObjectState.Corrected)
                    {
                        objectElement.SetAttributeValue(TaskXmlSchema.ValueKey, setObject.CorrectedSymbolValue);
                    }
                }
            }
        }

        /// <summary>
        /// Find a group verification set with the specified value or return null
        /// </summary>
        private GroupVerificationSet findGroupSet(string initialValue)
        {
            // The first match in list order wins; a later set with the same value is never
            // reached.
            foreach (GroupVerificationSet set in _groupSets)
            {
                if (initialValue.NoCaseEquals(set.OriginalSymbolValue))
                {
                    return set;
                }
            }
            return null;
        }

        /// <summary>
        /// Find a group verification object with the specified value or return null
        /// </summary>
        private GroupVerificationObject findGroupObject(string referenceString, GroupVerificationSet groupSet)
        {
            foreach (GroupVerificationObject groupObject in groupSet.Symbols)
            {
                if (referenceString.NoCaseEquals(groupObject.ReferenceString))
                {
                    return groupObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Save changes to a context verification set
        /// </summary>
        private void saveChangesToContextVerificationSet(XElement contextSetElement)
        {
            string referenceString;
            CheckmarkGroupObject checkmarkGroup;
            ContextVerificationObject field;
            foreach (var objectElement in contextSetElement.TaskChildren(TaskXmlSchema.VerificationObjectNode))
            {
                referenceString = objectElement.KeyValue(TaskXmlSchema.ReferenceStringKey);
                // The same reference string can be present in both maps, and then both writers run
                // on the one element.
                if (_checkmarkGroupReferenceStrings.TryGetValue(referenceString, out checkmarkGroup))
                {
                    saveChangesToCheckmarkGroup(checkmarkGroup, objectElement);
                }
                if (_fieldReferenceStrings.TryGetValue(referenceString, out field))
                {
                    saveChangesToField(field, objectElement);
                }
            }
        }

        /// <summary>
        /// Save changes to a checkmark group
        /// </summary>
        private void saveChangesToCheckmarkGroup(CheckmarkGroupObject checkmarkGroup, XElement objectElement)
        {
            // The group state is written first, then the verification flags of the group's value.
            objectElement.SetAttributeValue(TaskXmlSchema.StateKey,
                Tools.ConvertStateToString(checkmarkGroup.State));

            XElement fieldElement = objectElement.TaskChild(TaskXmlSchema.FieldNode);
            XElement valueElement = fieldElement.DocumentChild(TaskXmlSchema.ChoiceValueNode);
            setVerificationFlagsForValue(valueElement, checkmarkGroup.State);

            XElement childrenElement = fieldElement.DocumentChild(TaskXmlSchema.ChildrenNode);
            // checkmarkIndex advances only for children that pass the checks in createCheckmarks,
            // so it points at the matching entry in Checkmarks.
            int checkmarkIndex = 0;
            foreach (var checkmarkElement in childrenElement.SafeDocumentChildren(TaskXmlSchema.FieldNode))
            {
                var regionsElement = checkmarkElement.DocumentChild(TaskXmlSchema.RegionsNode);
                if (regionsElement != null)
                {
                    var regionElement = regionsElement.DocumentChild(TaskXmlSchema.RegionNode);
                    if (regionElement != null)
                    {
                        var rectangleElement = regionElement.DocumentChild(TaskXmlSchema.RectangleNode);
                        if (rectangleElement != null)
                        {
                            var checkmark = checkmarkGroup.Checkmarks[checkmarkIndex];
                            var childValueElement = checkmarkElement.DocumentChild(TaskXmlSchema.BooleanValueNode);
                            // The checked value is written in lower case, "true" or "false", and
                            // each child's flags follow the group state.
                            childValueElement.SetAttributeValue(TaskXmlSchema.ValueKey,
                                checkmark.IsChecked.ToString().ToLower());
                            setVerificationFlagsForValue(childValueElement, checkmarkGroup.State);
                            ++checkmarkIndex;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set value flags
        /// </summary>
        private void setVerificationFlagsForValue(XElement valueElement, VerificationObjectState objectState)
        {
            // Only the Confirmed state writes anything. In every other state, IsVerified and
            // NeedVerification keep the values already in the document; when written, they are
            // lower-case "true" and "false".
            if (objectState == VerificationObjectState.Confirmed)
            {
                valueElement.SetAttributeValue(TaskXmlSchema.IsVerifiedKey, bool.TrueString.ToLower());
                valueElement.SetAttributeValue(TaskXmlSchema.NeedVerificationKey, bool.FalseString.ToLower());
            }
        }

        /// <summary>
        /// Save changes to a context field
        /// </summary>
        private void saveChangesToField(ContextVerificationObject field, XElement objectElement)
        {
            objectElement.SetAttributeValue(TaskXmlSchema.StateKey, Tools.ConvertStateToString(field.State));
            XElement fieldElement = objectElement.TaskChild(TaskXmlSchema.FieldNode);
            XElement valueElement = fieldElement.DocumentChild(TaskXmlSchema.TextValueNode);
            // Confirmed fields get all-certain flags, while every other state keeps the operator's
            // per-symbol flags.
            if (field.State == VerificationObjectState.Confirmed)
            {
                saveChangesToConfirmedField(valueElement, field.Text);
            }
            else
            {
                saveChangesToUnconfirmedField(valueElement, field);
            }
        }

        /// <summary>
        /// Save changes to a confirmed field
        /// </summary>
        private void saveChangesToConfirmedField(XElement valueElement, string text)
        {
            setVerificationFlagsForValue(valueElement, VerificationObjectState.Confirmed);
            valueElement.SetAttributeValue(TaskXmlSchema.TextKey, text);
            // After confirmation every character counts as certain: the text "abc" gets the flags
            // "000", and empty text gets empty flags.
            valueElement.SetAttributeValue(TaskXmlSchema.FlagsKey, text.Length == 0 ? string.Empty : new string(CertainSymbolFlag, text.Length));
        }

        /// <summary>
        /// Save changes to a corrected field
        /// </summary>
        private void saveChangesToUnconfirmedField(XElement valueElement, ContextVerificationObject field)
        {
            // Text is written for every state other than Confirmed, and the verification flags are
            // not touched in this case.
            valueElement.SetAttributeValue(TaskXmlSchema.TextKey, field.Text);
            string flags = string.Empty;
            if (field.SymbolFlags.Count > 0)
            {
                StringBuilder flagBuilder = new StringBuilder(field.SymbolFlags.Count);
                foreach (var flag in field.SymbolFlags)
                {
                    // Flags are rebuilt from SymbolFlags; for example None, Uncertain, None gives
                    // "010". An empty list writes an empty string.
                    flagBuilder.Append(flag == SymbolProperties.Uncertain ? UncertainSymbolFlag : CertainSymbolFlag);
                }
                flags = flagBuilder.ToString();
            }
            valueElement.SetAttributeValue(TaskXmlSchema.FlagsKey, flags);
        }

        /// <summary>
        /// Save operator information
        /// </summary>
        private void saveOperatorInformation(XElement rootElement)
        {
            // Replace the existing operator element with a new one
            var existingOperatorElement = rootElement.TaskChild(TaskXmlSchema.OperatorNode);
            // An operator element found by TaskChild is removed first; the new one is then
            // appended.
            if (existingOperatorElement != null)
            {
                existingOperatorElement.Remove();
            }

            var operatorElement =
                new XElement(XElementExtensions.VerificationTaskNamespace + TaskXmlSchema.OperatorNode);
            // All values come from App.CurrentTask.TaskInformation at the time of saving. Numeric
            // ids and the role are turned into text with ToString.
            operatorElement.SetAttributeValue(TaskXmlSchema.UserIdKey, App.CurrentTask.TaskInformation.UserId.ToString());
            operatorElement.SetAttributeValue(TaskXmlSchema.UserNameKey, App.CurrentTask.TaskInformation.UserName);
            operatorElement.SetAttributeValue(TaskXmlSchema.RoleIdKey, App.CurrentTask.TaskInformation.UserRole.ToString());
            operatorElement.SetAttributeValue(TaskXmlSchema.SessionIdKey, App.CurrentTask.TaskInformation.SessionId.ToString());
            operatorElement.SetAttributeValue(TaskXmlSchema.TaskIdKey, App.CurrentTask.TaskInformation.TaskId.ToString());
            operatorElement.SetAttributeValue(TaskXmlSchema.WorkstationKey, App.CurrentTask.TaskInformation.ClientComputer);
            // The timestamp is built from local time in the schema's format, read once for all parts.
            DateTime now = DateTime.Now;
            // The format string receives year, month, day, hour, minute and second, in that order,
            // as positional arguments 0 to 5.
            operatorElement.SetAttributeValue(TaskXmlSchema.DateTimeKey,
                string.Format(TaskXmlSchema.DateTimeFormat, now.Year, now.Month, now.Day,
                now.Hour, now.Minute, now.Second));

            // The new operator element is added as the last child of the session element.
            rootElement.Add(operatorElement);
        }
    }
}
