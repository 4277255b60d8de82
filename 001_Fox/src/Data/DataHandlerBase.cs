/*
 * Holds the non-generic state of the data handler: a scene-wide Instance found lazily, the
 * serialized service hosts and selected host name, the logger, and the settings for the refresh
 * token file and its encryption. It also defines the small serializable and JSON types the generic
 * handler passes around: Basic auth credentials, host entries, extra form parameters, the access
 * and refresh token shapes and the OAuth error body. An extension maps Unity LogType values onto
 * InternalLogType.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Fox.Extensions;
using I2.Loc;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace Fox.Data
{
    public static class Extensions
    {
        /// <summary>
        /// Throws ArgumentOutOfRangeException for any value outside the five LogType members
        /// handled here.
        /// </summary>
        public static InternalLogType ToInternalLogType(this LogType logType)
        {
            return logType switch
            {
                LogType.Error => InternalLogType.Error,
                LogType.Assert => InternalLogType.Assert,
                LogType.Warning => InternalLogType.Warning,
                LogType.Log => InternalLogType.Log,
                LogType.Exception => InternalLogType.Exception,
                _ => throw new ArgumentOutOfRangeException(nameof(logType), logType, null)
            };
        }
    }
    
    public abstract class DataHandlerBase : NorreVio
    {
        private static DataHandlerBase _instance;
        
        /// <summary>
        /// Found with FindObjectOfType on first access and cached. The null check is Unity's, so a
        /// destroyed instance triggers a new search.
        /// </summary>
        public static DataHandlerBase Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<DataHandlerBase>();
                }
                return _instance;
            }
        }
        public List<ServiceHostSetup> ServiceHosts => _serviceHosts;
        public ServiceHostSetup SelectedHost { get => _selectedHost; set => _selectedHost = value; }
        public LogHelper Logger { get => _logger; protected set => _logger = value; }
        public abstract bool IsFullyLoaded { get; }
        public abstract DataStoreStatus Status { get; protected set; }

        [UsedImplicitly]
        [SerializeField] private bool _encryptRefreshToken = true;
        [SerializeField] private LogHelper _logger = LogHelper.CreateDefaults("DataHandler");
        /// <summary>
        /// A new FileInfo on every access, so Exists reflects the disk at that moment. The file is
        /// ua.cache in persistentDataPath.
        /// </summary>
        protected FileInfo RefreshTokenFile => new(string.Format("{0}/{1}.{2}", Application.persistentDataPath, "ua", "cache"));
        [UsedImplicitlyAttribute]
        [HideInInspector][SerializeField] private ServiceHost _host;
        [UsedImplicitlyAttribute]
        [HideInInspector][SerializeField] private ServiceHostSetup _selectedHost;
        [UsedImplicitlyAttribute]
        [HideInInspector][SerializeField] private string _hostName;
        [UsedImplicitlyAttribute]
        [SerializeField] private List<ServiceHostSetup> _serviceHosts;
        /// <summary>
        /// Key and vector passed to Encrypter when the refresh token is encrypted, sized 32 and 16
        /// bytes.
        /// </summary>
        [UsedImplicitlyAttribute]
        [SerializeField] private byte[] _encryptionKeys = new byte[32];
        [UsedImplicitlyAttribute]
        [SerializeField] private byte[] _encryptionVector = new byte[16];
        public ServiceHost Host { get => _host; set => _host = value; }
        public string HostName { get => _hostName; set => _hostName = value; }
        protected byte[] EncryptionKeys { get => _encryptionKeys; set => _encryptionKeys = value; }
        protected byte[] EncryptionVector { get => _encryptionVector; set => _encryptionVector = value; }
        protected bool EncryptRefreshToken => _encryptRefreshToken;
        
        [Serializable]
        public class BasicAuthUser
        {
            public string Username => _username;
            public string Password => _password;
            /// <summary>
            /// Both name and password must be non-empty for Init to add the Basic header.
            /// </summary>
            public bool IsComplete => !string.IsNullOrEmpty(_password) && !string.IsNullOrEmpty(_username);
            
            [SerializeField] private string _username;
            [SerializeField] private string _password;
        }
        
        [Serializable]
        public class ServiceHostSetup
        {
            public string Name => _name;
            public string Url => _url;
            /// <summary>
            /// Case-insensitive check for localhost anywhere in the URL.
            /// </summary>
            public bool IsLocalHost => _url.ToLower().Contains("localhost");
            
            [UsedImplicitlyAttribute]
            [SerializeField] private string _name;
            [FormerlySerializedAs("Url")]  
            [UsedImplicitlyAttribute]
            [SerializeField] private string _url;
        }
        
        [Serializable]
        public class HttpParameter
        {
            public string Key;
            public string Value;
        }
        
        /// <summary>
        /// JSON shape of the token endpoint response. Properties have private setters that Json.NET
        /// fills through the JsonProperty attributes, so other code can change only ExpiresAt.
        /// </summary>
        [UsedImplicitlyAttribute]
        public class AccessTokenData
        {
            [JsonProperty("access_token")] public string AccessToken { get; private set; }
            [JsonProperty("token_type")] public string TokenType { get; private set; }
            [JsonProperty("expires_in")] public int? ExpiresIn { get; private set; }
            [JsonProperty("userName")] public string UserName { get; private set; }
            [JsonProperty("display_name")] public virtual string DisplayName { get; private set; }
            [JsonProperty("refresh_token")] public string RefreshToken { get; private set; }
            /// <summary>
            /// .issued and .expires are read as absolute times; SaveToken fills ExpiresAt from
            /// expires_in when the server left it out.
            /// </summary>
            [JsonProperty(".issued")] public DateTime? IssuedAt { get; private set; }
            [JsonProperty(".expires")] public DateTime? ExpiresAt { get; set; }
            /// <summary>
            /// Override to false when the expiry times describe the access token. SaveToken then
            /// derives ExpiresAt and schedules renewals, and the saved refresh token gets no
            /// expiry.
            /// </summary>
            public virtual bool ExpireTimeIsRefreshToken => true;
        }
        
        /// <summary>
        /// Serialized with Json.NET into the refresh token file and read back by LoadRefreshToken.
        /// </summary>
        [UsedImplicitlyAttribute]
        public class RefreshToken
        {
            public string Token { get; set; }
            public DateTime? IssuedAt { get; set; }
            public DateTime? ExpiresAt { get; set; }
            public string UserName { get; set; }
        }

        /// <summary>
        /// Shape of an OAuth error body, read by GetServerError.
        /// </summary>
        [UsedImplicitlyAttribute]
        protected class ApiBaseError
        {
            [JsonProperty("error")] public string Error { get; private set; }
            [JsonProperty("error_description")] public string ErrorDescription { get; private set; }
        }
    }
}
