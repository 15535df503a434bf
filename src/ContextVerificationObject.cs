/*
 * Holds one field under context verification: its recognized text, one flag per character, the
 * rectangles that place the field and its paragraph on pages, and error and value-type data given
 * at construction. Text and the flag list are meant to stay parallel, which the SymbolFlags setter
 * checks when the whole list is replaced. GetDocumentName maps the page of the first context
 * rectangle to the task's page information to find the document name.
 */
using System;
using System.Collections.Generic;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class ContextVerificationObject : VerificationObject
    {
        public ContextVerificationObject(string fieldName,
            string referenceString, VerificationObjectState state,
            string text, bool hasErrors, FieldValueType valueType,
            string doubleVerificationError) :
            base(fieldName, referenceString, state)
        {
            _text = text;
            _hasErrors = hasErrors;
            _valueType = valueType;
            _doubleVerificationError = doubleVerificationError;
        }

        public string Text
        {
            get
            {
                return _text;
            }

            set
            {
                _text = value;
            }
        }
        public List<SymbolProperties> SymbolFlags
        {
            get
            {
                return _symbolFlags;
            }

            set
            {
                // The check runs only when the list is replaced here; clearing and refilling the
                // returned list in place does not pass through it, so the caller must keep the
                // counts equal. When both change, set Text first.
                Assertions.ArgumentValid(value.Count == _text.Length);
                _symbolFlags = value;
            }
        }
        /// <summary>
        /// These lists start empty and have no setter, so callers fill them in place through the
        /// getter.
        /// </summary>
        public List<ObjectRectangle> ContextRects
        {
            get
            {
                return _contextRects;
            }
        }
        public List<ObjectRectangle> ParagraphRects
        {
            get
            {
                return _paragraphRects;
            }
        }
        public bool HasErrors
        {
            get
            {
                return _hasErrors;
            }
        }
        public FieldValueType ValueType
        {
            get
            {
                return _valueType;
            }
        }
        public string DoubleVerificationError
        {
            get
            {
                return _doubleVerificationError;
            }
        }
        public int InitialUncertainCharacterCount
        {
            get
            {
                return _initialUncertainCharacterCount;
            }

            set
            {
                _initialUncertainCharacterCount = value;
            }
        }

        /// <summary>
        /// Falls back to an empty string when there is no context rectangle, the page lookup fails
        /// or any other step throws, because the bare catch takes every exception.
        /// </summary>
        public string GetDocumentName()
        {
            try
            {
                string pageId = ContextRects[0].PageId;
                return App.CurrentTask.GetPageInformation(pageId).DocumentName;
            }
            catch
            {
                return string.Empty;
            }
        }

        private string _text;
        private List<SymbolProperties> _symbolFlags = new List<SymbolProperties>();
        private List<ObjectRectangle> _contextRects = new List<ObjectRectangle>();
        private List<ObjectRectangle> _paragraphRects = new List<ObjectRectangle>();
        private bool _hasErrors;
        private FieldValueType _valueType;
        private int _initialUncertainCharacterCount;
        private string _doubleVerificationError;
    }
}
