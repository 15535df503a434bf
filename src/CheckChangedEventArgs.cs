/*
 * Event data for a checkmark change, holding the control that raised it and a flag about
 * unchecking the others; both are set by the constructor and exposed read-only.
 */
namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class CheckChangedEventArgs : System.EventArgs
    {
        private CheckmarkControl _trigger;
        private bool _shouldUncheckTheOthers;

        public CheckChangedEventArgs( CheckmarkControl trigger, bool shouldUncheckTheOthers )
        {
            Assertions.ArgumentNotNull( trigger != null );

            // Stored once here; the properties have no setters, so handlers cannot change either
            // value.
            _trigger = trigger;
            _shouldUncheckTheOthers = shouldUncheckTheOthers;
        }

        public CheckmarkControl Trigger
        {
            get { return _trigger; }
        }

        public bool ShouldUncheckTheOthers
        {
            get { return _shouldUncheckTheOthers; }
        }
    }
}
