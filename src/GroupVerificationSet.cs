using System.Collections.Generic;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    /// <summary>
    /// Groups the characters that share one original value, so they can be reviewed together under
    /// one description.
    /// </summary>
    public class GroupVerificationSet
    {
        public GroupVerificationSet(string _originalSymbolValue,
            string _description)
        {
            originalSymbolValue = _originalSymbolValue;
            description = _description;
        }

        public string OriginalSymbolValue
        {
            get { return originalSymbolValue; }
        }

        public string Description
        {
            get { return description; }
        }

        public List<GroupVerificationObject> Symbols
        {
            get { return symbols; }
        }

        private string originalSymbolValue;
        private string description;

        /// <summary>
        /// Created empty with the set, so Symbols is never null; callers fill it through the
        /// returned list.
        /// </summary>
        private List<GroupVerificationObject> symbols =
            new List<GroupVerificationObject>();
    }
}
