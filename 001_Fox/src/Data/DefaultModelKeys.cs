/*
 * Serializable set of the field names the handler uses to build OAuth token forms and the
 * authorization header, so a project can rename them in the inspector. Each name is a serialized
 * string with a default and is exposed read-only through IOAuthKeys or IHeaderKeys.
 */
using System;
using UnityEngine;

namespace Fox.Data
{
    [Serializable]
    public class DefaultModelKeys
    {
        public HeaderKeys Headers => _headers;
        public OAuthKeys OAuth => _OAuth;
        
        /// <summary>
        /// Initialized inline so a new component starts with the defaults before any inspector
        /// values are saved.
        /// </summary>
        [SerializeField] private OAuthKeys _OAuth = new();
        [SerializeField] private HeaderKeys _headers = new();
        
        [Serializable]
        public class OAuthKeys: IOAuthKeys
        {
            public string ClientId => _clientId;
            public string ClientSecret => _clientSecret;
            public string DeviceId => _deviceId;
            public string GrantType => _grantType;
            public string RefreshToken => _refreshToken;
            public string Password => _password;
            public string Username => _username;
            public string FacebookToken => _facebookToken;
            
            /// <summary>
            /// Defaults follow the OAuth 2 form field names; device_id and facebook_token are
            /// additions.
            /// </summary>
            [SerializeField] private string _clientId = "client_id";
            [SerializeField] private string _clientSecret = "client_secret";
            [SerializeField] private string _deviceId = "device_id";
            [SerializeField] private string _refreshToken = "refresh_token";
            [SerializeField] private string _grantType = "grant_type";
            [SerializeField] private string _password = "password";
            [SerializeField] private string _username = "username";
            [SerializeField] private string _facebookToken = "facebook_token";
        }
        [Serializable]
        public class HeaderKeys: IHeaderKeys
        {
            public string Authorization => _authorization;
            
            [SerializeField] private string _authorization = "Authorization";
        }
    }
}
