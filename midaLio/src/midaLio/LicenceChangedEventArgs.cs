using System;

namespace midaLio
{
    /// <summary>
    /// Event argument model object to allow for the passing back of the licence validation state to any listeners.
    /// Generally this occurs to a wrapper class
    /// </summary>
    internal sealed class LicenceChangedEventArgs : EventArgs
    { 
        /// <summary>
        /// Until a setter runs, the fields hold language defaults: not valid, not trial, zero days
        /// and the default LicenceStatus.
        /// </summary>
        private bool _Valid, _Trial;
        private int _Days;
        private LicenceStatus _LicenceState;

        public LicenceChangedEventArgs()
        {
        }

        public bool IsValid()
        {
            return _Valid;
        }

        public void SetIsValid(bool value)
        {
            _Valid = value;
        }

        public bool IsTrial()
        {
            return _Trial;
        }

        public void SetIsTrial(bool value)
        {
            _Trial = value;
        }

        /// <summary>
        /// Zero is also the unset value, so zero days cannot be told apart from a count that was
        /// never set.
        /// </summary>
        public int GetRemainingDays()
        {
            return _Days;
        }

        public void SetRemainingDays(int value)
        {
            _Days = value;
        }

        public LicenceStatus GetStatus()
        {
            return _LicenceState;
        }

        public void SetStatus(LicenceStatus value)
        {
            _LicenceState = value;
        }
    }
}
