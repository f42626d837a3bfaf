using System;
using System.Linq;

using Peldatro.Camera;
using Peldatro.Camera.NetworkSettings;

namespace b900Cam.NetworkSettings
{
    /// <summary>
    /// Abstract class to manage network settings of B-series devices.
    /// </summary>
    public abstract class BSeriesNetworkSettings : INetworkSettings
    {
        #region protected fields

        /// <summary>
	    /// Cache of ethernet parameters.
	    /// </summary>
        protected EthernetSettings ethernetSettingsCache;

        /// <summary>
	    /// Cache of wifi parameters.
	    /// </summary>
        protected WiFiSettings wifiSettingsCache;

        /// <summary>
	    /// Cache of mobile parameters.
	    /// </summary>
        protected MobileSettings lteSettingsCache;

        /// <summary>
        /// Cache of vpn parameters.
        /// </summary>
        protected VPNSettings vpnSettingsCache;

        /// <summary>
        /// Cache of DDNS parameters.
        /// </summary>
        protected DDNSSettings ddnsSettingsCache;

        /// <summary>
        /// Cache of PPPoE parameters.
        /// </summary>
        protected PPPoESettings pppoeSettingsCache;

        /// <summary>
	    /// Cache of  interval update settings.
	    /// </summary>
        protected ushort intervalUpdateSettingsCache;

        /// <summary>
	    /// Timestamp for ethernet settings.
	    /// </summary>
        protected DateTime lastTimeRefreshEthernetSettings;

        /// <summary>
        /// Timestamp for wifi settings.
        /// </summary>
        protected DateTime lastTimeRefreshWiFiSettings;

        /// <summary>
        /// Timestamp for lte settings.
        /// </summary>
        protected DateTime lastTimeRefreshLTESettings;

        /// <summary>
        /// Timestamp for vpn settings.
        /// </summary>
        protected DateTime lastTimeRefreshVPNSettings;

        /// <summary>
        /// Timestamp for DDNS settings.
        /// </summary>
        protected DateTime lastTimeRefreshDDNSSettings;

        /// <summary>
        /// Timestamp for PPPoE settings.
        /// </summary>
        protected DateTime lastTimeRefreshPPPoESettings;

        #endregion

        #region protected methods

        #region for ethernet params

        /// <summary>
        /// Gets the ethernet settings from the device.
        /// </summary>
        /// <returns>Ethernet settings.</returns>
        protected abstract EthernetSettings GetEthernetSettingsInternal();

        /// <summary>
        /// Sets the ethernet settings to the device.
        /// </summary>
        /// <param name="value">Ethernet settings.</param>
        protected abstract void SetEthernetSettingsInternal(EthernetSettings value);

        #endregion

        #region for wi-fi params

        /// <summary>
        /// Gets the WiFi settings from the device.
        /// </summary>
        /// <returns>WiFi settings.</returns>
        protected abstract WiFiSettings GetWiFiSettingsInternal();

        /// <summary>
        /// Sets the WiFi settings to the device.
        /// </summary>
        /// <param name="value">WiFi settings.</param>
        protected abstract void SetWiFiSettingsInternal(WiFiSettings value);

        #endregion
        
        #region for mobile params

        /// <summary>
        /// Gets the mobile settings from the device.
        /// </summary>
        /// <returns>Mobile settings.</returns>
        protected abstract MobileSettings GetLTESettingsInternal();

        /// <summary>
        /// Sets the mobile settings to the device.
        /// </summary>
        /// <param name="value">Mobile settings.</param>
        protected abstract void SetLTESettingsInternal(MobileSettings value);

        #endregion

        #region for vpn params

        /// <summary>
        /// Gets the VPN settings from the device.
        /// </summary>
        /// <returns>VPN settings.</returns>
        protected abstract VPNSettings GetVPNSettingsInternal();

        /// <summary>
        /// Sets the VPN settings to the device.
        /// </summary>
        /// <param name="value">VPN settings.</param>
        protected abstract void SetVPNSettingsInternal(VPNSettings value);

        #endregion

        #region for DDNS params

        /// <summary>
        /// Gets the DDNS settings from the device.
        /// </summary>
        /// <returns>DDNS settings.</returns>
        protected abstract DDNSSettings GetDDNSSettingsInternal();

        /// <summary>
        /// Sets the DDNS settings to the device.
        /// </summary>
        /// <param name="value">DDNS settings.</param>
        protected abstract void SetDDNSSettingsInternal(DDNSSettings value);

        #endregion

        #region for PPPoE params

        /// <summary>
        /// Gets the PPPoE settings from the device.
        /// </summary>
        /// <returns>PPPoE settings.</returns>
        protected abstract PPPoESettings GetPPPoESettingsInternal();

        /// <summary>
        /// Sets the PPPoE settings to the device.
        /// </summary>
        /// <param name="value">PPPoE settings.</param>
        protected abstract void SetPPPoESettingsInternal(PPPoESettings value);

        #endregion

        #endregion

        #region public properties

        protected ITransmittedParameters transmittedParameters;

        public ITransmittedParameters TransmittedParameters
        {
            get
            {
                return transmittedParameters;
            }
            set
            {
                // Null is refused here as well, so once the field is set through this property or
                // the public constructor it stays non-null.
                if (value == null)
                {
                    throw new ArgumentNullException("TransmittedParameters");
                }

                transmittedParameters = value;
            }
        }

        protected VideoSource.ConString ConnectionString
        {
            get
            {
                // The parameterless constructor leaves the parameters unset. Until they are
                // assigned, this property and the others that read through them throw
                // NullReferenceException.
                return transmittedParameters.conString;
            }
        }
        protected Peldatro.Camera.UserSecurityLevelType SecurityLevel
        {
            get
            {
                return transmittedParameters.SecurityLevel;
            }
        }
        public b900Cam.Support.SupportFunctions SupportFunctions
        {
            get
            {
                return transmittedParameters.CamSupportFunctions;
            }
        }

        #endregion

        #region public members of INetworkSettings

        public bool IsEthernetSupported
        {
            get 
            {
                // Ethernet is reported as always supported. The other features depend on the
                // device's support functions.
                return true;
            }
        }
        public bool IsWiFiSupported
        {
            get 
            {
                return SupportFunctions.IsWiFiSupported; 
            }
        }
        public bool IsLTESupported
        {
            get 
            { 
                return SupportFunctions.IsLTESupported;
            }
        }
        public bool IsVPNSupported
        {
            get 
            {
                return SupportFunctions.IsVPNSupported; 
            }
        }
        public bool IsDDNSSupported
        {
            get 
            {
                return SupportFunctions.IsDDNSSupported;
            }
        }
        public bool IsPPPoESupported
        {
            get 
            {
                return SupportFunctions.IsPPPoESupported;
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public event EventHandler<SettingsChangedArgs> SettingsChanged;

        // ReSharper disable once MemberCanBePrivate.Global
        // ReSharper disable once UnusedMember.Global
        protected virtual void OnSettingsChanged(SettingsChangedArgs args)
        {
            // The null-conditional call does nothing when there are no subscribers.
            SettingsChanged?.Invoke(this, args);
            
        }

        #region for ethernet params

        /// <summary>
        /// Gets network settings.
        /// </summary>
        // ReSharper disable once MemberCanBePrivate.Global
        public virtual EthernetSettings GetEthernetSettings()
        {
            // The null check also covers a fresh timestamp with no cached value, for example after
            // a derived class changes a timestamp or clears the cache.
            if (IsNeedRefreshSettings(lastTimeRefreshEthernetSettings) || ethernetSettingsCache == null)
            {
                // The cache and timestamp change only after the device read returns. If
                // GetEthernetSettingsInternal throws, the old cache and its timestamp stay as they
                // were.
                ethernetSettingsCache = GetEthernetSettingsInternal();
                lastTimeRefreshEthernetSettings = DateTime.Now;
            }
            // A clone is returned so callers can edit the result without changing the cached copy.
            // Later Gets inside the interval still return what the device last reported.
            return (EthernetSettings)ethernetSettingsCache.Clone();
        }

        /// <summary>
        /// Sets network settings.
        /// </summary>
        // ReSharper disable once UnusedMember.Global
        public virtual void SetEthernetSettings(EthernetSettings value)
        {
            // The device is written first. The cache is updated only if this call returns without
            // throwing, so a failed write leaves the cached values in place.
            SetEthernetSettingsInternal(value);
            // The caller's object is cloned into the cache, so later changes the caller makes to
            // value do not leak into what Get returns.
            ethernetSettingsCache = (EthernetSettings)value.Clone();
            // A successful Set counts as a refresh, so the next Gets within the interval return
            // the written values without reading the device.
            lastTimeRefreshEthernetSettings = DateTime.Now;
        }

        #region for INetworkSettings

        IEthernetSettings INetworkSettings.GetEthernetSettings()
        {
            return GetEthernetSettings();
        }

        // ReSharper disable once UnusedMember.Global
        void INetworkSettings.SetEthernetSettings(IEthernetSettings value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            // Only the concrete EthernetSettings type can be cloned into the typed cache, so other
            // IEthernetSettings implementations are rejected before anything is sent to the
            // device.
            if (!(value is EthernetSettings))
            {
                throw new ArgumentException("value");
            }
            SetEthernetSettings((EthernetSettings)value);
        }

        #endregion

        #endregion

        #region for wi-fi params

        /// <summary>
        /// Gets WiFi settings.
        /// </summary>
        public virtual WiFiSettings GetWiFiSettings()
        {
            // Same caching rule as for Ethernet: the device is read when the interval has passed
            // or nothing is cached yet.
            if (IsNeedRefreshSettings(lastTimeRefreshWiFiSettings) || wifiSettingsCache == null)
            {
                wifiSettingsCache = GetWiFiSettingsInternal();
                lastTimeRefreshWiFiSettings = DateTime.Now;
            }
            return (WiFiSettings)wifiSettingsCache.Clone();
        }

        /// <summary>
        /// Sets WiFi settings.
        /// </summary>
        public virtual void SetWiFiSettings(WiFiSettings value)
        {
            // The device is written before the cache, so the cache only holds values the device
            // accepted without an exception.
            SetWiFiSettingsInternal(value);
            wifiSettingsCache = (WiFiSettings)value.Clone();
            lastTimeRefreshWiFiSettings = DateTime.Now;
        }
        
        #region for INetworkSettings

        IWiFiSettings INetworkSettings.GetWiFiSettings()
        {
            return GetWiFiSettings();
        }

        // ReSharper disable once UnusedMember.Global
        void INetworkSettings.SetWiFiSettings(IWiFiSettings value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            // Only WiFiSettings itself fits the typed cache. Other IWiFiSettings implementations
            // are rejected before any device write.
            if (!(value is WiFiSettings))
            {
                throw new ArgumentException("value");
            }
            SetWiFiSettings((WiFiSettings)value);
        }

        #endregion

        #endregion

        #region for mobile params

        /// <summary>
        /// Gets mobile settings.
        /// </summary>
        public virtual MobileSettings GetLTESettings()
        {
            // Same caching rule as for Ethernet, applied to the mobile group under its own
            // timestamp.
            if (IsNeedRefreshSettings(lastTimeRefreshLTESettings) || lteSettingsCache == null)
            {
                lteSettingsCache = GetLTESettingsInternal();
                lastTimeRefreshLTESettings = DateTime.Now;
            }
            return (MobileSettings)lteSettingsCache.Clone();
        }

        /// <summary>
        /// Sets mobile settings.
        /// </summary>
        public virtual void SetLTESettings(MobileSettings value)
        {
            SetLTESettingsInternal(value);
            lteSettingsCache = (MobileSettings)value.Clone();
            lastTimeRefreshLTESettings = DateTime.Now;
        }

        #region for INetworkSettings

        IMobileSettings INetworkSettings.GetLTESettings()
        {
            return GetLTESettings();
        }

        // ReSharper disable once UnusedMember.Global
        void INetworkSettings.SetLTESettings(IMobileSettings value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            // Only MobileSettings itself fits the typed cache, so other IMobileSettings
            // implementations are rejected.
            if (!(value is MobileSettings))
            {
                throw new ArgumentException("value");
            }
            SetLTESettings((MobileSettings)value);
        }

        #endregion

        #endregion

        #region for vpn params

        /// <summary>
        /// Gets network settings.
        /// </summary>
        public virtual VPNSettings GetVPNSettings()
        {
            // Same caching rule as for Ethernet, applied to the VPN group under its own timestamp.
            if (IsNeedRefreshSettings(lastTimeRefreshVPNSettings) || vpnSettingsCache == null)
            {
                vpnSettingsCache = GetVPNSettingsInternal();
                lastTimeRefreshVPNSettings = DateTime.Now;
            }
            return (VPNSettings)vpnSettingsCache.Clone();
        }

        /// <summary>
        /// Sets network settings.
        /// </summary>
        public virtual void SetVPNSettings(VPNSettings value)
        {
            SetVPNSettingsInternal(value);
            vpnSettingsCache = (VPNSettings)value.Clone();
            lastTimeRefreshVPNSettings = DateTime.Now;
        }

        #region for INetworkSettings

        IVPNSettings INetworkSettings.GetVPNSettings()
        {
            return GetVPNSettings();
        }

        // ReSharper disable once UnusedMember.Global
        void INetworkSettings.SetVPNSettings(IVPNSettings value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            // Only VPNSettings itself fits the typed cache, so other IVPNSettings implementations
            // are rejected.
            if (!(value is VPNSettings))
            {
                throw new ArgumentException("value");
            }
            SetVPNSettings((VPNSettings)value);
        }

        #endregion
        #endregion

        #region for DDNS params

        /// <summary>
        /// Gets network settings.
        /// </summary>
        public virtual DDNSSettings GetDDNSSettings()
        {
            // Same caching rule as for Ethernet, applied to the DDNS group under its own
            // timestamp.
            if (IsNeedRefreshSettings(lastTimeRefreshDDNSSettings) || ddnsSettingsCache == null)
            {
                ddnsSettingsCache = GetDDNSSettingsInternal();
                lastTimeRefreshDDNSSettings = DateTime.Now;
            }
            return (DDNSSettings)ddnsSettingsCache.Clone();
        }

        /// <summary>
        /// Sets network settings.
        /// </summary>
        public virtual void SetDDNSSettings(DDNSSettings value)
        {
            SetDDNSSettingsInternal(value);
            ddnsSettingsCache = (DDNSSettings)value.Clone();
            lastTimeRefreshDDNSSettings = DateTime.Now;
        }

        #region for INetworkSettings

        IDDNSSettings INetworkSettings.GetDDNSSettings()
        {
            return GetDDNSSettings();
        }

        // ReSharper disable once UnusedMember.Global
        void INetworkSettings.SetDDNSSettings(IDDNSSettings value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            // Only DDNSSettings itself fits the typed cache, so other IDDNSSettings
            // implementations are rejected.
            if (!(value is DDNSSettings))
            {
                throw new ArgumentException("value");
            }
            SetDDNSSettings((DDNSSettings)value);
        }

        #endregion
        #endregion

        #region for PPPoE params

        /// <summary>
        /// Gets network settings.
        /// </summary>
        public virtual PPPoESettings GetPPPoESettings()
        {
            // Same caching rule as for Ethernet, applied to the PPPoE group under its own
            // timestamp.
            if (IsNeedRefreshSettings(lastTimeRefreshPPPoESettings) || pppoeSettingsCache == null)
            {
                pppoeSettingsCache = GetPPPoESettingsInternal();
                lastTimeRefreshPPPoESettings = DateTime.Now;
            }
            return (PPPoESettings)pppoeSettingsCache.Clone();
        }

        /// <summary>
        /// Sets network settings.
        /// </summary>
        public virtual void SetPPPoESettings(PPPoESettings value)
        {
            SetPPPoESettingsInternal(value);
            pppoeSettingsCache = (PPPoESettings)value.Clone();
            lastTimeRefreshPPPoESettings = DateTime.Now;
        }

        #region for INetworkSettings

        IPPPoESettings INetworkSettings.GetPPPoESettings()
        {
            return GetPPPoESettings();
        }

        // ReSharper disable once UnusedMember.Global
        void INetworkSettings.SetPPPoESettings(IPPPoESettings value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            // Only PPPoESettings itself fits the typed cache, so other IPPPoESettings
            // implementations are rejected.
            if (!(value is PPPoESettings))
            {
                throw new ArgumentException("value");
            }
            SetPPPoESettings((PPPoESettings)value);
        }

        #endregion
        #endregion

        #endregion // public members of INetworkSettings
        
        #region protected members

        /// <summary>
        /// Init parameters.
        /// </summary>
        protected virtual void InitializeParams()
        {
            // Cache lifetime in seconds. Every Get method reuses its cached group until this many
            // seconds have passed since the group's last refresh, so 30 means a device read at
            // most once per 30 seconds per group, unless the cache is still null.
            intervalUpdateSettingsCache = 30;
            // Each timestamp starts at DateTime.MinValue, so the first Get of every group always
            // goes to the device: the elapsed time from MinValue to now is far above any ushort
            // interval.
            lastTimeRefreshEthernetSettings = DateTime.MinValue;
            lastTimeRefreshWiFiSettings = DateTime.MinValue;
            lastTimeRefreshLTESettings = DateTime.MinValue;
            lastTimeRefreshVPNSettings = DateTime.MinValue;
            lastTimeRefreshDDNSSettings = DateTime.MinValue;
            lastTimeRefreshPPPoESettings = DateTime.MinValue;
        }

        /// <summary>
        /// Checks security level.
        /// </summary>
        // ReSharper disable once MemberCanBePrivate.Global
        // ReSharper disable UnusedParameter.Global
        protected virtual void CheckSecurityLevel(Predicate<UserSecurityLevelType> userSecurityLevelCondition)
        {
            // The predicate decides which levels are allowed. When it returns false, an exception
            // carrying the connection string and the current level is thrown, and the caller's
            // operation does not go on.
            if (!userSecurityLevelCondition(SecurityLevel))
            {
                throw new PermissionRestrictionException(ConnectionString, SecurityLevel);
            }
        }

        // ReSharper restore UnusedParameter.Global

        /// <summary>
        /// Checks time since last settings update and the update interval.
        /// </summary>
        protected virtual bool IsNeedRefreshSettings(DateTime lastTimeRefresh)
        {
            // Uses local time on both sides. A jump of the system clock shifts the result: moving
            // the clock back can leave a group cached longer than the interval, and moving it
            // forward expires it early.
            var secondsElapsed = (DateTime.Now - lastTimeRefresh).TotalSeconds;
            // The test is inclusive, so with an interval of 30 a group refreshed at 10:00:00 is
            // read again on the first call at 10:00:30 or later. An interval of 0 makes every call
            // read the device.
            return secondsElapsed >= intervalUpdateSettingsCache;
        }

        #endregion

        #region constructors

        /// <summary>
        /// Protected BSeriesNetworkSettings constructor.
        /// </summary>
        protected BSeriesNetworkSettings()
        {
            // This runs before the derived constructor bodies, and it calls a virtual method, so
            // an override runs before the derived class's own fields are set.
            InitializeParams();
        }

        /// <summary>
        /// Public BSeriesNetworkSettings constructor.
        /// </summary>
        public BSeriesNetworkSettings(ITransmittedParameters transmittedParameters)
            : this()
        {
            // The parameters object must never be null. ConnectionString, SecurityLevel,
            // SupportFunctions and the feature flags all read through it.
            if (transmittedParameters == null)
            {
                throw new ArgumentNullException("transmittedParameters");
            }
            
            this.transmittedParameters = transmittedParameters;
        }

        #endregion
    }
}
