/*
 * Groups the context verification fields that share one description and one verification mode.
 * ContextVerificationState walks these sets and their fields by index through
 * App.CurrentTask.ContextSets.
 */
using System.Collections.Generic;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class ContextVerificationSet
    {
        public ContextVerificationSet(string description,
            FieldVerificationMode mode)
        {
            _description = description;
            _verificationMode = mode;
        }

        public string Description
        {
            get
            {
                return _description;
            }
        }

        /// <summary>
        /// Returned as the live list, so fields are added through this getter; their order is the
        /// order in which navigation visits them.
        /// </summary>
        public List<ContextVerificationObject> Fields
        {
            get
            {
                return _fields;
            }
        }
        public FieldVerificationMode VerificationMode
        {
            get
            {
                return _verificationMode;
            }
        }

        private string _description;
        private FieldVerificationMode _verificationMode;

        private List<ContextVerificationObject> _fields =
            new List<ContextVerificationObject>();
    }
}
