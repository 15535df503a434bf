/*
 * Groups symbol verification objects that share one original recognized value, with a description
 * for display. Symbols is the live list that callers fill; it starts empty and is never replaced.
 */
using System.Collections.Generic;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class GroupVerificationSet
    {
        public GroupVerificationSet(string originalSymbolValue,
            string description)
        {
            _originalSymbolValue = originalSymbolValue;
            _description = description;
        }

        public string OriginalSymbolValue
        {
            get { return _originalSymbolValue; }
        }

        public string Description
        {
            get { return _description; }
        }

        public List<GroupVerificationObject> Symbols
        {
            get { return _symbols; }
        }

        private string _originalSymbolValue;
        private string _description;

        private List<GroupVerificationObject> _symbols =
            new List<GroupVerificationObject>();
    }
}
