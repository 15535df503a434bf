/*
 * Holds the data for checkmark verification. CheckmarkObject records one checkbox's name, page,
 * position, reference string, and checked and verified flags. CheckmarkGroupObject bundles a
 * non-empty set of these with context rectangles and the allowed range of selected checkmarks.
 * Only the checked flag can be undone, and it returns to the value given at construction.
 */
using System;
using System.Windows;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class CheckmarkObject
    {
        /// <summary>
        /// Requires a non-empty name and page id and a non-null reference string, which may be
        /// empty. isChecked is stored twice so that Undo can restore it later.
        /// </summary>
        public CheckmarkObject(string name, bool isChecked, string pageId, Rect coordinates, string referenceString, bool isVerified)
        {
            Assertions.ArgumentValid(!String.IsNullOrEmpty(name));
            Assertions.ArgumentValid(!String.IsNullOrEmpty(pageId));

            _name = name;
            _isChecked = isChecked;
            _originalValue = isChecked;
            _pageId = pageId;
            _coordinates = coordinates;
            Assertions.ArgumentNotNull(referenceString != null);
            _referenceString = referenceString;
            _isVerified = isVerified;
        }

        public string Name
        {
            get { return _name; }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; }
        }

        public string PageId
        {
            get { return _pageId; }
        }

        public Rect Coordinates
        {
            get { return _coordinates; }
        }

        public string ReferenceString
        {
            get { return _referenceString; }
        }

        public bool IsVerified
        {
            get { return _isVerified; }
            set { _isVerified = value; }
        }

        /// <summary>
        /// Restores IsChecked to the value passed to the constructor. IsVerified and any changes to
        /// it are left as they are.
        /// </summary>
        public void Undo()
        {
            _isChecked = _originalValue;
        }

        string _name;
        bool _isChecked;
        /// <summary>
        /// Set once in the constructor and never changed, so repeated Undo calls always return to
        /// the same value.
        /// </summary>
        bool _originalValue;
        string _pageId;
        Rect _coordinates;
        string _referenceString;
        bool _isVerified;
    }

    public class CheckmarkGroupObject : VerificationObject
    {
        /// <summary>
        /// Both arrays must be non-null and hold at least one element. The selection limits arrive
        /// as strings and are parsed with Int32.Parse, which throws on null or non-numeric text.
        /// The parsed values must satisfy 0 &lt;= min &lt;= max, so "1" and "3" pass while "3" and
        /// "1" fail the last check.
        /// </summary>
        public CheckmarkGroupObject(string fieldName, string referenceString, VerificationObjectState state, CheckmarkObject[] checkmarks, ObjectRectangle[] contextRectangles, string minSelectedCount, string maxSelectedCount, bool hasErrors, string doubleVerificationError)
            : base(fieldName, referenceString, state)
        {
            Assertions.ArgumentValid(checkmarks != null && checkmarks.Length > 0);
            _checkmarks = checkmarks;
            Assertions.ArgumentValid(contextRectangles != null && contextRectangles.Length > 0);
            _contextRectangles = contextRectangles;
            _minSelectedCount = Int32.Parse(minSelectedCount);
            Assertions.ArgumentValid(_minSelectedCount >= 0);
            _maxSelectedCount = Int32.Parse(maxSelectedCount);
            Assertions.ArgumentValid(_maxSelectedCount >= 0);
            Assertions.ArgumentValid(_minSelectedCount <= _maxSelectedCount);
            _hasErrors = hasErrors;
            _doubleVerificationError = doubleVerificationError;
        }

        public CheckmarkObject[] Checkmarks
        {
            get { return _checkmarks; }
        }

        public ObjectRectangle[] ContextRectangles
        {
            get { return _contextRectangles; }
        }

        public int MinSelectedCount
        {
            get { return _minSelectedCount; }
        }

        public int MaxSelectedCount
        {
            get { return _maxSelectedCount; }
        }

        public bool HasErrors
        {
            get { return _hasErrors; }
        }

        public string DoubleVerificationError
        {
            get { return _doubleVerificationError; }
        }

        /// <summary>
        /// Finds the document through the page of the first context rectangle, which the
        /// constructor guarantees to exist. Any exception during the lookup yields an empty string
        /// instead.
        /// </summary>
        public string GetDocumentName()
        {
            try
            {
                string pageId = ContextRectangles[0].PageId;
                return App.CurrentTask.GetPageInformation(pageId).DocumentName;
            }
            catch
            {
                return String.Empty;
            }
        }

        CheckmarkObject[] _checkmarks;
        ObjectRectangle[] _contextRectangles;
        int _minSelectedCount;
        int _maxSelectedCount;
        bool _hasErrors;
        string _doubleVerificationError;
    }
}
