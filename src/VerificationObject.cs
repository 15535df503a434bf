/*
 * Abstract base for one verifiable item that carries a field name, a reference string and a
 * verification state, all three passed in by derived classes through the protected constructor.
 * Assigning a different value to State raises VerificationObjectStateChanged with the old and new
 * state before the field changes, so handlers that read State still see the previous value.
 * Assigning the same value raises nothing.
 */
using System;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public abstract class VerificationObject
    {
        #region Private Fields

        protected string _fieldName;
        protected string _referenceString;
        protected VerificationObjectState _state;

        #endregion

        #region Events

        /// <summary>
        /// Backing delegate for the event below, which uses explicit accessors; the State setter
        /// invokes it directly, and it is null while nothing is subscribed.
        /// </summary>
        private EventHandler<ObjectStateChangedEventArgs> _verificationObjectStateChanged;

        #endregion

        #region Properties

        public VerificationObjectState State
        {
            get
            {
                return _state;
            }
            set
            {
                if( _state == value )
                {
                    return;
                }
                if( _verificationObjectStateChanged != null )
                {
                    // Raised before _state is updated; if a handler throws, the state stays
                    // unchanged.
                    _verificationObjectStateChanged( this, new ObjectStateChangedEventArgs( _state, value ) );
                }
                _state = value;
            }
        }

        public string FieldName
        {
            get
            {
                return _fieldName;
            }
        }

        public string ReferenceString
        {
            get
            {
                return _referenceString;
            }
        }

        #endregion

        #region Events

        public event EventHandler<ObjectStateChangedEventArgs> VerificationObjectStateChanged
        {
            add
            {
                _verificationObjectStateChanged += value;
            }
            remove
            {
                _verificationObjectStateChanged -= value;
            }
        }

        #endregion

        #region Constructors

        protected VerificationObject( string fieldName, string referenceString, VerificationObjectState state )
        {
            _fieldName = fieldName;
            _referenceString = referenceString;
            // Sets the field directly rather than through State, so the initial state never raises
            // the change event.
            _state = state;
        }

        #endregion
    }
}
