using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Crestron.SimplSharp;

namespace midaLio
{
    /// <summary>
    /// Holds the licence state that the LicenceManager reads: the product settings, the offline key that has
    /// been verified and the trial. This code reaches no licence server, so the status stays at NoContact.
    /// </summary>
    internal sealed class LicenceManagerSettings : IDisposable
    {
        /// <summary>
        /// Length of the trial, counted from the first start on this processor.
        /// </summary>
        private const int TrialDays = 7;

        private static readonly object _InstanceLock = new object();
        private static LicenceManagerSettings _Instance;
        private static string _ProductName;
        private static string _AppCode;
        private static string _ClientReference;
        private static bool _Debug;

        private readonly LicenceStatus _LicenceStatus = LicenceStatus.NoContact;
        private EventHandler<LicenceChangedEventArgs> _LicenceChanged;
        private EventHandler _LinkChanged;
        private string _OfflineKey;
        private string _LastError;
        private bool _TrialEnded;

        private LicenceManagerSettings()
        {
            CrestronEthernetHelper.LinkChanged += OnLinkChanged;
        }

        /// <summary>
        /// Enables the trial; with it off there is no trial.
        /// </summary>
        public static bool DemoModeEnabled { get; set; }

        public static string GetProductName()
        {
            return _ProductName;
        }

        public static void SetProductName(string value)
        {
            _ProductName = value;
        }

        /// <summary>
        /// The app code also names the file that holds the trial's start date.
        /// </summary>
        public static void SetAppCode(string value)
        {
            _AppCode = value;
        }

        public static string GetClientReference()
        {
            return _ClientReference;
        }

        public static void SetClientReference(string value)
        {
            _ClientReference = value;
        }

        public static void SetDebugMode(bool value)
        {
            _Debug = value;
        }

        public static bool IsTrialLimitEnabled()
        {
            return DemoModeEnabled;
        }

        /// <summary>
        /// The name that licence log lines carry.
        /// </summary>
        public static string GetLogName()
        {
            return "LicenceManager";
        }

        /// <summary>
        /// Keeps letters and digits only, so a key typed with spaces or dashes still compares.
        /// </summary>
        public static string RemoveInvalidChars(string value)
        {
            return new string(value.Where(char.IsLetterOrDigit).ToArray());
        }

        /// <summary>
        /// The one shared instance, made on the first call.
        /// </summary>
        public static LicenceManagerSettings GetInstance()
        {
            lock (_InstanceLock)
            {
                if (_Instance == null)
                    _Instance = new LicenceManagerSettings();
                return _Instance;
            }
        }

        public EventHandler<LicenceChangedEventArgs> GetLicenceChanged()
        {
            return _LicenceChanged;
        }

        public void SetLicenceChanged(EventHandler<LicenceChangedEventArgs> value)
        {
            _LicenceChanged = value;
        }

        public EventHandler GetLinkChanged()
        {
            return _LinkChanged;
        }

        public void SetLinkChanged(EventHandler value)
        {
            _LinkChanged = value;
        }

        public bool HasValidKey()
        {
            return _OfflineKey != null;
        }

        public LicenceStatus GetLicenceStatus()
        {
            return _LicenceStatus;
        }

        public bool IsTrial()
        {
            return GetRemainingDays() > 0;
        }

        /// <summary>
        /// Whole days left of the trial. Its start date is written once to a file in the processor's program
        /// folder, so a restart does not renew it; a start that cannot be read or lies ahead leaves no days.
        /// </summary>
        public int GetRemainingDays()
        {
            if (!DemoModeEnabled || _TrialEnded)
                return 0;

            string path = Path.Combine(InitialParametersClass.ProgramDirectory, _AppCode + ".trial");
            if (!File.Exists(path))
                File.WriteAllText(path, DateTime.UtcNow.ToString("o"));

            DateTime start;
            if (!DateTime.TryParse(File.ReadAllText(path), CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out start) || start > DateTime.UtcNow)
                return 0;

            return Math.Max(0, TrialDays - (int) (DateTime.UtcNow - start).TotalDays);
        }

        public void EndTrial()
        {
            _TrialEnded = true;
            NotifyLicenceChanged();
        }

        public void SetLastError(string value)
        {
            _LastError = value;
        }

        public string GetMacAddress()
        {
            return CrestronEthernetHelper.GetMacAddress();
        }

        /// <summary>
        /// Keeps an offline key that ApplyOfflineKey has verified.
        /// </summary>
        public void SetOfflineKey(string value)
        {
            _OfflineKey = value;
            NotifyLicenceChanged();
        }

        public void ClearProductKey()
        {
            _OfflineKey = null;
            NotifyLicenceChanged();
        }

        private void NotifyLicenceChanged()
        {
            var handler = _LicenceChanged;
            if (handler != null)
            {
                int remainingDays = GetRemainingDays();
                var args = new LicenceChangedEventArgs();
                args.SetIsValid(HasValidKey());
                args.SetIsTrial(remainingDays > 0);
                args.SetRemainingDays(remainingDays);
                args.SetStatus(GetLicenceStatus());
                handler(this, args);
            }
        }

        private void OnLinkChanged(object sender, EventArgs e)
        {
            var handler = _LinkChanged;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Detaches from the host and drops the shared instance.
        /// </summary>
        public void Dispose()
        {
            CrestronEthernetHelper.LinkChanged -= OnLinkChanged;
            lock (_InstanceLock)
            {
                if (_Instance == this)
                    _Instance = null;
            }
        }
    }
}
