using System;
using System.Text;
using Crestron.SimplSharp;
using Crestron.SimplSharp.Cryptography;

namespace midaLio
{
    /// <summary>
    /// Holds the configuration that is handed to the LicenceManager when it is created.
    /// </summary>
    internal sealed class LicenceConfig 
    {
        private string _ClientReference;
        private string _ProductName;
        private string _AppCode;
        private bool _Debug;
        private bool _DemoMode;

        /// <summary>
        /// Public default constructor
        /// </summary>
        public LicenceConfig ()
        {}

        public string GetProductId()
        {
            return _ProductName;
        }

        public void SetProductId(string value)
        {
            _ProductName = value;
        }

        public string GetFeatureName()
        {
            return _AppCode;
        }

        public void SetFeatureName(string value)
        {
            _AppCode = value;
        }

        public string GetActionName()
        {
            return _ClientReference;
        }

        public void SetActionName(string value)
        {
            _ClientReference = value;
        }

        public bool IsEnabled()
        {
            return _Debug;
        }

        public void SetEnabled(bool value)
        {
            _Debug = value;
        }

        public bool IsPersistent()
        {
            return _DemoMode;
        }

        public void SetPersistent(bool value)
        {
            _DemoMode = value;
        }
    }
    
    /// <summary>
    /// The LicenceManager validates the offline key and reports the licence state to any listeners.
    /// </summary>
    internal sealed class LicenceManager : IDisposable
    {
        /// <summary>
        /// Indicates if the client is initialised with a valid product offline key.
        /// </summary>
        private bool _ValidProductKey;
        
        private EventHandler<LicenceChangedEventArgs> onLicenceUpdate;

        private int _TrialDays;
        
        /// <summary>
        /// Constructor that uses the Object configuration model to set configuration options
        /// </summary>
        /// <param name="aConfiguration">Client Configuration Object</param>
        public LicenceManager(LicenceConfig aConfiguration) : this(aConfiguration.GetProductId(),
            aConfiguration.GetFeatureName(),
            aConfiguration.GetActionName(), aConfiguration.IsEnabled(), aConfiguration.IsPersistent())
        {}
        
        /// <summary>
        /// Constructor that uses string parameters to initialise a new instance of the LicenceManager
        /// </summary>
        public LicenceManager(string productName, string anAppCode, string aClientReference,
            bool aDebugFlag, bool aDemoMode)
        {
            LicenceManagerSettings.SetProductName(productName);
            LicenceManagerSettings.SetAppCode(anAppCode);
            LicenceManagerSettings.SetClientReference(aClientReference);
            LicenceManagerSettings.SetDebugMode(aDebugFlag);
            LicenceManagerSettings.DemoModeEnabled = aDemoMode;

            var settings = LicenceManagerSettings.GetInstance();
            settings.SetLicenceChanged(settings.GetLicenceChanged() + new EventHandler<LicenceChangedEventArgs>(this.Licence_Update));
            var linkSettings = LicenceManagerSettings.GetInstance();
            linkSettings.SetLinkChanged(linkSettings.GetLinkChanged() + new EventHandler(this.OnLinkChange));
            SetValidProductKey(LicenceManagerSettings.GetInstance().HasValidKey());
        }

        public EventHandler<LicenceChangedEventArgs> GetStateChanged()
        {
            return onLicenceUpdate;
        }

        public void SetStateChanged(EventHandler<LicenceChangedEventArgs> value)
        {
            onLicenceUpdate = value;
        }

        public bool IsValid()
        {
            return _ValidProductKey;
        }
        
        private void SetValidProductKey(bool value)
        {
            if (_ValidProductKey != value)
            {
                _ValidProductKey = value;
                NotifyStateChanged();
            }
        }

        /// <summary>
        /// Determines as to whether that card has met all of its licence requirements before operating
        /// </summary>
        /// <returns>return true if the card has met the requirements of its licence file, false otherwise</returns>
        public bool IsAllowed()
        {
            bool validOutput = LicenceManagerSettings.GetInstance().GetLicenceStatus() == LicenceStatus.Valid || IsInTrial() || IsValid() && LicenceManagerSettings.GetInstance().GetLicenceStatus() != LicenceStatus.LicenceRevoked && !(LicenceManagerSettings.GetInstance().GetLicenceStatus() == LicenceStatus.LicenceExpired);

            if (LicenceManagerSettings.IsTrialLimitEnabled())
            {
                return (validOutput && !(GetTrialDays() > LicenceManagerSettings.GetInstance().GetRemainingDays()));
            }
            
            return validOutput;
        }
        
        /// <summary>
        /// Raises the state changed event with the current licence state
        /// </summary>
        public void NotifyStateChanged()
        {
            if (GetStateChanged() != null)
            {
                var handler = GetStateChanged();
                var args = new LicenceChangedEventArgs();
                args.SetIsValid(IsAllowed());
                args.SetIsTrial(LicenceManagerSettings.GetInstance().IsTrial());
                args.SetRemainingDays(GetRemainingDays());
                args.SetStatus(GetLicenceStatus());
                handler(this, args);
            }  
        }

        private void Licence_Update(object sender, LicenceChangedEventArgs e)
        {
            NotifyStateChanged();
        }

        public bool IsInTrial()
        {
            return LicenceManagerSettings.GetInstance().IsTrial();
        }

        public LicenceStatus GetLicenceStatus()
        {
            return LicenceManagerSettings.GetInstance().GetLicenceStatus();
        }

        public int GetRemainingDays()
        {
            return LicenceManagerSettings.GetInstance().GetRemainingDays();
        }
        
        /// <summary>
        /// Method that allows for the application of an Offline key, and all of the necessary functions that 
        /// need to occur to allow validation.
        /// </summary>
        public void ApplyOfflineKey(string aOfflineKeyValue)
        {
            if (string.IsNullOrEmpty(aOfflineKeyValue))
                return;
            
            LicenceManagerSettings.GetInstance().SetLastError(null);
            
            if (LicenceManagerSettings.GetInstance().GetLicenceStatus() == LicenceStatus.Valid)
                return;
            
            if (LicenceManagerSettings.GetInstance().GetLicenceStatus() == LicenceStatus.LicenceRevoked)
            {
                Log.WriteError(LicenceManagerSettings.GetLogName(), "ApplyOfflineKey", "Offline key verification failed - Licence is revoked");
                return;
            }

            aOfflineKeyValue = LicenceManagerSettings.RemoveInvalidChars(aOfflineKeyValue);
            
            var md5 = MD5.Create();
            
            // Append the product name, mac address, and client reference and hash them together
            string dataString = string.Format("{0}{1}{2}",
                LicenceManagerSettings.GetProductName().ToLower().Trim(),
                LicenceManagerSettings.GetInstance().GetMacAddress().ToLower(),
                LicenceManagerSettings.GetClientReference().ToLower().Trim());
            
            byte[] dataArray = Encoding.ASCII.GetBytes(dataString);
            byte[] hashedData = md5.ComputeHash(dataArray);
            
            char[] Chars = {'A', 'C', 'E', 'G', 'J', 'L', 'N', 'P', 'R', 'T', 'V', 'X', 'B', 'D', 'F', 'H'};
            string validOfflineKey = String.Empty;
            
            // Convert each 4-bit half of the hashed data into one of 16 characters
            for (int i = 0; i < 32; i++)
            {
                validOfflineKey +=
                    Chars[i % 2 == 0 ? hashedData[i / 2] >> 4 : hashedData[i / 2] & 0x0F];
            }

            // Compare the resulting hash string to the supplied offline key
            if (validOfflineKey == aOfflineKeyValue)
            {
                Log.WriteNotice(LicenceManagerSettings.GetLogName(), "ApplyOfflineKey", "Offline key applied successfully!");
                if (LicenceManagerSettings.GetInstance().IsTrial())
                {
                    Log.WriteNotice(LicenceManagerSettings.GetLogName(), "TrialState", "Elevating from trial state to valid offline key.");
                    LicenceManagerSettings.GetInstance().EndTrial();
                }
                
                SetValidProductKey(true);
                LicenceManagerSettings.GetInstance().SetOfflineKey(aOfflineKeyValue);
            }
            else
            {
                Log.WriteNotice(LicenceManagerSettings.GetLogName(), "ApplyOfflineKey", "Invalid offline key entered [{0}] for MAC Address : {1}", aOfflineKeyValue, LicenceManagerSettings.GetInstance().GetMacAddress());
                LicenceManagerSettings.GetInstance().ClearProductKey();
                SetValidProductKey(false);
            }
        }

        public int GetTrialDays()
        {
            return _TrialDays;
        }

        private void SetTrialDays(int value)
        {
            _TrialDays = value;
        }
        
        /// <summary>
        /// Triggered when the network connection changes, to re-read the offline key state
        /// </summary>
        private void OnLinkChange(object sender, EventArgs e)
        {
            SetValidProductKey(LicenceManagerSettings.GetInstance().HasValidKey());
        }

        public void Dispose()
        {
            var settings = LicenceManagerSettings.GetInstance();
            settings.SetLicenceChanged(settings.GetLicenceChanged() - new EventHandler<LicenceChangedEventArgs>(this.Licence_Update));
            var linkSettings = LicenceManagerSettings.GetInstance();
            linkSettings.SetLinkChanged(linkSettings.GetLinkChanged() - new EventHandler(this.OnLinkChange));
            LicenceManagerSettings.GetInstance().Dispose();
        }
    }
}
