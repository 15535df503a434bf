using System.Collections.Generic;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    /// <summary>
    /// An ordered list of fields reviewed together under one description and verification mode.
    /// </summary>
    public class ContextVerificationSet
    {
        public ContextVerificationSet(string _description,
            FieldVerificationMode mode)
        {
            description = _description;
            verificationMode = mode;
        }

        public string Description
        {
            get
            {
                return description;
            }
        }

        public List<ContextVerificationObject> Fields
        {
            get
            {
                return fields;
            }
        }
        public FieldVerificationMode VerificationMode
        {
            get
            {
                return verificationMode;
            }
        }

        private string description;
        private FieldVerificationMode verificationMode;

        /// <summary>
        /// Never null; callers add fields through the returned list.
        /// </summary>
        private List<ContextVerificationObject> fields =
            new List<ContextVerificationObject>();
    }
}
