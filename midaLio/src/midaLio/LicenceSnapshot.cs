/*
 * Holds one snapshot of licence state: status, revision, active flag, validity window and linked
 * OAuth accounts, each behind a get/set pair with no checks. Until they are set, both dates are
 * DateTime.MinValue, the flag is false and the account list is null. GetAccounts returns the
 * stored list itself, so any change a caller makes to it also changes the snapshot.
 */
using System;
using System.Collections.Generic;

namespace midaLio
{
    /// <summary>
    /// Object model which holds a snapshot of the licence information.
    /// </summary>
    internal sealed class LicenceSnapshot
    {
        private LicenceStatus _LicenceState;
        private int _Revision;
        private bool _Active;
        private DateTime _ValidFrom;
        private DateTime _ValidTo;
        /// <summary>
        /// Holds the list reference it was given, without copying it.
        /// </summary>
        private List<OAuthAccount> _Accounts;

        public LicenceSnapshot()
        {
        }

        public LicenceStatus GetStatus()
        {
            return _LicenceState;
        }

        public void SetStatus(LicenceStatus value)
        {
            _LicenceState = value;
        }

        public int GetRevision()
        {
            return _Revision;
        }

        public void SetRevision(int value)
        {
            _Revision = value;
        }

        public bool IsActive()
        {
            return _Active;
        }

        public void SetActive(bool value)
        {
            _Active = value;
        }

        public DateTime GetValidFrom()
        {
            return _ValidFrom;
        }

        public void SetValidFrom(DateTime value)
        {
            _ValidFrom = value;
        }

        public DateTime GetValidTo()
        {
            return _ValidTo;
        }

        public void SetValidTo(DateTime value)
        {
            _ValidTo = value;
        }

        public List<OAuthAccount> GetAccounts()
        {
            return _Accounts;
        }

        public void SetAccounts(List<OAuthAccount> value)
        {
            _Accounts = value;
        }
    }
}
