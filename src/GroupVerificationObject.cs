/*
 * Holds one symbol under group verification: the recognized value, the user's corrected value, the
 * page it sits on and two rectangles parsed from strings.
 */
using System.Windows;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class GroupVerificationObject : VerificationObject
    {
        public GroupVerificationObject(string fieldName, string referenceString,
            VerificationObjectState state, string initialSymbolValue, string correctedSymbolValue,
            string pageId, string symbolRect, string contextRect) :
            base(fieldName, referenceString, state)
        {
            _initialSymbolValue = initialSymbolValue;
            // The base constructor has already set _state, so a corrected value is kept only for
            // an object that arrives as Corrected; any other state starts with an empty
            // correction.
            _correctedSymbolValue = (_state == VerificationObjectState.Corrected) ? correctedSymbolValue : "";
            _pageId = pageId;
            _contextRect = Tools.ParseRectangle(contextRect);
            // With no rectangle of its own the symbol uses the context rectangle, so SymbolRect is
            // always set.
            if (string.IsNullOrEmpty(symbolRect))
                _symbolRect = _contextRect;
            else
                _symbolRect = Tools.ParseRectangle(symbolRect);
        }

        public string CorrectedSymbolValue{
            get{ return _correctedSymbolValue;}
            set{_correctedSymbolValue = value;}
        }

        public string InitialSymbolValue{
            get{ return _initialSymbolValue; }
        }

        public string PageId{
            get{ return _pageId;}
        }

        public Rect SymbolRect{
            get{return _symbolRect;}
        }

        public Rect ContextRect{
            get{ return _contextRect; }
        }

        private string _initialSymbolValue;
        private string _correctedSymbolValue;
        private string _pageId;
        private Rect _symbolRect;
        private Rect _contextRect;
    }
}
