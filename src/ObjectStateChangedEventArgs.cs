/*
 * Carries the state a verification object had before a change and the state it has after it. Both
 * states are fixed at construction and passed to handlers of a state-change event.
 */
using System;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class ObjectStateChangedEventArgs : EventArgs
    {
        private VerificationObjectState _oldState;
        private VerificationObjectState _newState;

        public ObjectStateChangedEventArgs(VerificationObjectState oldState, VerificationObjectState newState)
        {
            _oldState = oldState;
            _newState = newState;
        }

        public VerificationObjectState OldState
        {
            get { return _oldState; }
        }

        public VerificationObjectState NewState
        {
            get { return _newState; }
        }
    }
}
