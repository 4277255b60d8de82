/*
 * Runs a MonoBehaviour-based REST client. It logs a user in against an OAuth-style token endpoint,
 * keeps the access token in the default request headers and saves the refresh token to a file,
 * then loads a data set and sends GET, POST and PUT requests as coroutines. Init builds the
 * default headers and the default auth fields, then hands over to the BeginAuthenticate hook. The
 * login methods add their own form fields to those defaults and go through Authenticate, whose
 * success path runs SaveToken and then LoginDone, which adds subclass headers and starts
 * Initialize on a new data set. Each request coroutine puts its UnityWebRequest in a shared
 * in-flight set while it runs and goes through SendAndWait, which first renews a nearly expired
 * access token and applies the timeout and slow-request warning; the response then becomes a typed
 * callback. Awake must run before any request, and Init before any login.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Fox.Extensions;
using Fox.Helpers;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Fox.Data
{
    /// <summary>
    /// Generic over three types: the data set built after login, the access token shape returned by
    /// the token endpoint, and the refresh token shape written to disk. TRefreshToken needs a
    /// parameterless constructor because SaveToken builds one with an object initializer. TDataSet
    /// needs one because GetDataSet creates it with new.
    /// </summary>
    public abstract class DataHandler<TDataSet, TAccessToken, TRefreshToken> : DataHandlerBase, ILoginHandler
        where TDataSet : IDataSet, new()
        where TAccessToken : DataHandlerBase.AccessTokenData
        where TRefreshToken : DataHandlerBase.RefreshToken, new()
    {
        #region Public Events

        /// <summary>
        /// Raised by RaiseBreakingError with the message and the wrapper flag; the default
        /// HandleOfflineMode raises it when there is no connection.
        /// </summary>
        public event Action<string, bool> BreakingErrorOccurred;
        /// <summary>
        /// Raised by RaiseRecoverableError; the Action argument is the callback the caller
        /// supplied, passed on to the listener unchanged.
        /// </summary>
        public event Action<string, bool, Action> RecoverableErrorOccurred;
        /// <summary>
        /// Raised at the end of LoginDone with the user name taken from the login result.
        /// </summary>
        public event Action<string> LoggedIn;
        /// <summary>
        /// Raised by Logout after the refresh token file is deleted and the access token cleared.
        /// </summary>
        public event Action LoggedOut;

        /// <summary>
        /// Raised only through OnPostSucceeded and OnPostFailed, which subclasses call.
        /// </summary>
        public event Action PostSucceeded;
        public event Action<string> PostFailed;

        /// <summary>
        /// Raised from OnApplicationFocus with the minutes spent away, after UserReturnedToApp has
        /// run.
        /// </summary>
        public event Action<float> UserReturned;

        #endregion

        #region Serialized Fields

        /// <summary>
        /// When false, UserReturnedToApp never forces a refresh-token login, however long the user
        /// was away.
        /// </summary>
        [SerializeField]
        private bool _usesAuthentication = true;
        /// <summary>
        /// Read in Awake: when true, Init runs there with _autoInitAnonymous as its anonymous flag.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private bool _autoInit = true;
        /// <summary>
        /// Sent as the client id field of every token request through _defaultAuthData.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private string _clientId = "MobileApp";
        /// <summary>
        /// Sent next to the client id in _defaultAuthData on every token request.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private string _clientSecret = "<client-secret>";
        /// <summary>
        /// Path segment CreateApiUrl puts between the host and the route when it is not empty;
        /// full-path URLs skip it.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private string _apiRootPath = "api";
        /// <summary>
        /// Compared in UserReturnedToApp against the minutes spent away. With 1440, a return after
        /// 1441 minutes triggers a refresh-token login and a return after 60 does not.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private float _forceRefreshTokenInterval = 1440; //Amount of minutes to consider when deciding if the token should be refreshed, defaults to a day
        /// <summary>
        /// Seconds after which SendAndWait stops waiting on a request; zero or negative means no
        /// timeout. It is measured with Time.time, so it follows scaled game time.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private float _defaultTimeOut = -1;
        /// <summary>
        /// Seconds after which SendAndWait calls LongRequestDetected, at most once per request;
        /// zero or negative disables the warning.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private float _longRequestWarning = -1;

        /// <summary>
        /// Sent either as an api-version header or as a URL path segment, depending on
        /// _setVersionInHeader; an empty value is sent in neither place.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private string _apiVersion;
        [UsedImplicitly]
        [SerializeField]
        private bool _setVersionInHeader;

        /// <summary>
        /// Anonymous flag that Awake passes to Init when _autoInit is on.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private bool _autoInitAnonymous;

        /// <summary>
        /// Editor only: makes Authenticate report a login error without sending a request.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private bool _fakeLoginError;

        /// <summary>
        /// Editor only: makes HasInternet report no connection, so Authenticate goes to
        /// HandleOfflineMode.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private bool _fakeConnectionLost;

        /// <summary>
        /// When both name and password are set, Init adds a Basic Authorization header from them.
        /// SaveToken later overwrites that same header with the bearer token as long as
        /// HeaderKeys.Authorization keeps the name Authorization.
        /// </summary>
        [SerializeField]
        private BasicAuthUser _basicAuthUser;

        /// <summary>
        /// Extra key/value pairs appended to the form of the credential, Facebook and refresh-token
        /// logins. A key already in the form makes Dictionary.Add throw.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private HttpParameter[] _tokenRequestParameters;
        /// <summary>
        /// Field names for the OAuth form and the authorization header; subclasses can override
        /// OAuthKeys and HeaderKeys instead of using these.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private DefaultModelKeys _modelKeys;

        #endregion

        #region Private Fields

        /// <summary>
        /// Cache for ThisInstance, filled lazily by a scene search.
        /// </summary>
        private static DataHandler<TDataSet, TAccessToken, TRefreshToken> _thisInstance;
        /// <summary>
        /// Client id, client secret and device id fields. Every login request copies this
        /// dictionary and adds its own fields, so Init must have created it before any login.
        /// </summary>
        private Dictionary<string, string> _defaultAuthData;
        /// <summary>
        /// In-memory refresh token: set by SaveToken, loaded by CredentialsRequired and cleared by
        /// ClearRefreshToken.
        /// </summary>
        private RefreshToken _refreshToken;
        /// <summary>
        /// Set in Init; IsFullyLoaded stays false until then.
        /// </summary>
        private bool _hasInitialized;
        /// <summary>
        /// Requests now in flight: each request coroutine adds its request before sending and
        /// removes it after the wait. Awake creates it.
        /// </summary>
        private HashSet<UnityWebRequest> _currentRequests;
        
        /// <summary>
        /// True while anonymous use is allowed; LoginDone clears it after the first accepted login.
        /// </summary>
        private bool _allowAnonymous;
        /// <summary>
        /// Set when a refresh-token login finds no stored token or the token request fails; this
        /// class never sets it back to false.
        /// </summary>
        private bool _refreshTokenLoginFailed;
        /// <summary>
        /// Moment the app last lost focus, or first gained it; OnApplicationFocus measures time
        /// away from it.
        /// </summary>
        private DateTime? _lastUsedAt;

        #endregion

        #region Properties

        /// <summary>
        /// Loading while Initialize waits for the data set, and Ready once the data set is fully
        /// loaded.
        /// </summary>
        public override DataStoreStatus Status { get; protected set; }

        /// <summary>
        /// True only after Init, with a data set present that reports no dirty data; Initialize
        /// polls it every frame.
        /// </summary>
        public override bool IsFullyLoaded => _hasInitialized && Data != null && !Data.HasDirtyData;

        /// <summary>
        /// Takes the refresh token's user name first, then the access token's, and otherwise an
        /// empty string.
        /// </summary>
        public string UserName
        {
            get
            {
                if (_refreshToken != null)
                    return _refreshToken.UserName;
                if (CurrentAccessToken != null)
                    return CurrentAccessToken.UserName;
                return "";
            }
        }

        public virtual string UserId { get { throw new NotImplementedException("User ID is not present in this project, please override the UserId method in the data handler"); } }

        public string UserDisplayName
        {
            get
            {
                if (CurrentAccessToken != null)
                    return CurrentAccessToken.DisplayName;
                return "";
            }
        }

        public bool AllowAnonymous => _allowAnonymous;

        public bool RefreshTokenLoginFailed => _refreshTokenLoginFailed;

        /// <summary>
        /// True as soon as an access token is stored, whatever its expiry.
        /// </summary>
        public bool IsLoggedIn => CurrentAccessToken != null;

        public bool CredentialsRequired
        {
            get
            {
                if (_refreshToken != null)
                {
                    return false;
                }

                // Whatever is loaded, even null, is cached in _refreshToken.
                _refreshToken = LoadRefreshToken();
                // A null ExpiresAt makes the lifted comparison false, so a stored token with no
                // expiry counts as usable.
                return _refreshToken == null || string.IsNullOrEmpty(_refreshToken.Token) || DateTime.Now > _refreshToken.ExpiresAt;
            }
        }

        /// <summary>
        /// Reads the set that Awake creates, so LINQ's Any throws if this is read before Awake.
        /// </summary>
        public bool AnyRequestRunning => _currentRequests.Any();

        public Dictionary<string, string> DefaultAuthData
        {
            get { return _defaultAuthData; }
            set { _defaultAuthData = value; }
        }

        /// <summary>
        /// Found with FindObjectOfType on first access and cached. A search that finds nothing
        /// leaves the field null, so the next access searches again.
        /// </summary>
        public static DataHandler<TDataSet, TAccessToken, TRefreshToken> ThisInstance => _thisInstance ?? (_thisInstance = FindObjectOfType<DataHandler<TDataSet, TAccessToken, TRefreshToken>>());

        public string ApiVersion  => _apiVersion;

        #endregion

        #region Protected Properties

        protected string ClientId => _clientId;
        #endregion

        /// <summary>
        /// URL of the ServiceHosts entry whose Name equals HostName. With no match, FirstOrDefault
        /// gives null and reading Url throws.
        /// </summary>
        protected string WebApiHost => ServiceHosts.FirstOrDefault(sh => sh.Name == HostName).Url;

        protected RefreshToken CurrentRefreshToken
        {
            get { return _refreshToken; }
            set { _refreshToken = value; }
        }

        protected bool HasInternet
        {
            get
            {
                if (Application.isEditor && _fakeConnectionLost)
                    return false;

                // Reports only whether the device has a network route, not whether the server
                // answers.
                return Application.internetReachability != NetworkReachability.NotReachable;
            }
        }
        
        /// <summary>
        /// Sent with every request through GetAllHeaders. It holds the api-version, Basic auth and
        /// bearer token headers, plus whatever AddDefaultHeaders adds.
        /// </summary>
        protected Dictionary<string, string> DefaultHeaders { get; set; }
        protected TDataSet Data { get; set; }
        /// <summary>
        /// Set only by SaveToken and cleared by Logout; IsLoggedIn and LoginDone check whether it
        /// is present.
        /// </summary>
        protected TAccessToken CurrentAccessToken { get; private set; }
        
        protected virtual string TokenEndpoint => "Token";
        protected virtual IOAuthKeys OAuthKeys => _modelKeys.OAuth;
        protected virtual IHeaderKeys HeaderKeys => _modelKeys.Headers;
        /// <summary>
        /// Yields the serialized parameters one by one; an override can add to them or replace
        /// them.
        /// </summary>
        protected virtual IEnumerable<HttpParameter> TokenRequestParameters
        {
            get
            {
                foreach (var param in _tokenRequestParameters)
                {
                    yield return param;
                }
            }
        }

        /// <summary>
        /// True when the access token expires in under five seconds or has already expired; a token
        /// without ExpiresAt never needs a refresh. For example, ExpiresAt 3 s from now gives 3
        /// &lt; 5, so true.
        /// </summary>
        protected bool NeedsTokenRefresh
        {
            get
            {
                if (CurrentAccessToken?.ExpiresAt == null)
                {
                    return false;
                }

                return (CurrentAccessToken.ExpiresAt.Value - DateTime.Now).TotalSeconds < 5;
            }
        }
        #region Unity Methods

        /// <summary>
        /// The in-flight set is created before Init, since Init can start requests that add to it.
        /// </summary>
        private void Awake()
        {
            _currentRequests = new HashSet<UnityWebRequest>();
            if(_autoInit)
              Init(_autoInitAnonymous);
        }

        #endregion
        
        #region Public Methods

        public void Init()
        {
            Init(false);
        }

        /// <summary>
        /// _hasInitialized is set first, so IsFullyLoaded can become true as soon as a data set
        /// exists.
        /// </summary>
        public void Init(bool allowAnonymous)
        {
            _allowAnonymous = allowAnonymous;
            _hasInitialized = true;
            
            // Headers are rebuilt on each call, which drops any bearer token stored by an earlier
            // login.
            DefaultHeaders = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(_apiVersion) && _setVersionInHeader)
            {
                // Sent as a header only when the version is not placed in the URL path;
                // CreateApiUrl applies the opposite rule.
                DefaultHeaders.Add("api-version", ApiVersion);
            }
            
            if (_basicAuthUser.IsComplete)
            {
                AddBasicAuthHeaders();
            }
            
            // Base form fields for every token request: client id, client secret and the device id
            // from SystemInfo.deviceUniqueIdentifier.
            _defaultAuthData = new Dictionary<string, string>
            {
                {OAuthKeys.ClientId, _clientId},
                {OAuthKeys.ClientSecret, _clientSecret},
                {OAuthKeys.DeviceId, SystemInfo.deviceUniqueIdentifier}
            };

            // No request is made here by default; BeginAuthenticate is the subclass hook that
            // starts a login.
            BeginAuthenticate(_defaultAuthData);
            // In anonymous mode AnonymousInitDone runs right away, without waiting for any login.
            if (AllowAnonymous)
            {
                AnonymousInitDone();
            }
        }

        protected virtual void AnonymousInitDone()
        {
            
        }

        protected virtual void BeginAuthenticate(Dictionary<string, string> defaultAuthData)
        {
            
        }

        /// <summary>
        /// Shared path of all login methods. The form is posted to TokenEndpoint with the
        /// token-refresh flag set, so SendAndWait does not try to renew the token it is fetching.
        /// </summary>
        private void Authenticate(Dictionary<string, string> data, Action<string> succeeded, Action<string, int> failed, Dictionary<string, string> additionalHeaders = null, Action<TAccessToken> tokenProcessor = null)
        {
            if (Application.isEditor && _fakeLoginError)
            {
                HandleLoginError("Fake error logging in.");
                return;
            }
            
            // Offline: no request is sent and neither callback runs; HandleOfflineMode decides
            // what happens, by default a breaking error.
            if (!HasInternet)
            {
                HandleOfflineMode();
                return;
            }

            PostData<TAccessToken>(TokenEndpoint, data, result =>
                {
                    // Order matters: SaveToken must set CurrentAccessToken before LoginDone, which
                    // throws when no access token is present and anonymous use is off.
                    SaveToken(result);
                    // Wraps a success status code and an empty LoginResult for LoginDone.
                    var res = HttpResult<LoginResult>.Successful(Errors.OK.Code, new LoginResult());
                    LoginDone(res);
                    
                    // The caller's callbacks run after LoginDone, so headers and the data set are
                    // already in place; the token processor gets the raw token last.
                    succeeded.SafeInvoke(result.DisplayName);
                    tokenProcessor.SafeInvoke(result);
                }, 
                (error, body, responseCode) =>
                {
                    // When the body deserializes as ApiBaseError, its error_description, possibly
                    // null, goes to failed and HandleLoginError is skipped.
                    if (GetServerError(body, out var errorDetail, ref responseCode))
                    {
                        failed.SafeInvoke(errorDetail, responseCode);
                        return;
                    }

                    // Any other failure is reported to HandleLoginError with the raw error text,
                    // and the caller gets a generic message with the response code.
                    HandleLoginError(error);
                    failed.SafeInvoke("An unknown login error occurred.", responseCode);
                }, true, additionalHeaders, true);
        }

        /// <summary>
        /// Swaps the stored refresh token for a new access token; _refreshToken must be set, or
        /// reading its Token throws. The callback receives true after SaveToken, and false on any
        /// failure.
        /// </summary>
        protected void UpdateAccessToken(Action<bool> callback)
        {
            // The form starts from a copy of the default auth fields, so the shared dictionary is
            // not changed.
            var data = new Dictionary<string, string>(_defaultAuthData)
            {
                {OAuthKeys.GrantType, "refresh_token"},
                {OAuthKeys.RefreshToken, _refreshToken.Token}
            };
            PostData<TAccessToken>(TokenEndpoint, data, token =>
            {
                SaveToken(token);
                callback.SafeInvoke(true);
            }, (error, body, responseCode) =>
            {
                LogError("Failed to update access token.");
                callback.SafeInvoke(false);
            }, true, null, true);
        }

        /// <summary>
        /// Finishes a login. An access token is required unless anonymous use is allowed.
        /// Subclasses then add headers, a fresh data set is created and Initialize starts on it.
        /// </summary>
        protected void LoginDone(HttpResult<LoginResult> res)
        {
            if (!_allowAnonymous && CurrentAccessToken == null)
            {
                throw new InvalidOperationException("Unable to accept the login as we are not allowing anonymous call and the access token " +
                                                    "is not present.");
            }
            AddDefaultHeaders(DefaultHeaders);
            Data = GetDataSet();
            StartCoroutine(Initialize(Data));
            // Anonymous use ends with the first completed login, so any later LoginDone without an
            // access token throws.
            _allowAnonymous = false;
            LoggedIn.SafeInvoke(res.Data.UserName);
        }

        private void AddBasicAuthHeaders()
        {
            DefaultHeaders.Add("Authorization", GetAuthHeaderValue(_basicAuthUser.Username, _basicAuthUser.Password));
        }

        /// <summary>
        /// Builds an HTTP Basic value: user:password encoded as ISO-8859-1 bytes, then Base64. For
        /// example, user a and password b give Basic followed by the Base64 of a:b, which is YTpi.
        /// </summary>
        private string GetAuthHeaderValue(string username, string password)
        {
            var headerValue = username + ":" + password;
            headerValue = System.Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(headerValue));
            headerValue = "Basic " + headerValue;
            return headerValue;
        }

        /// <summary>
        /// Coroutine: Status is Loading while the subclass fills the data set, and turns Ready on
        /// the first frame IsFullyLoaded is true.
        /// </summary>
        private IEnumerator Initialize(TDataSet dataSet)
        {
            Status = DataStoreStatus.Loading;
            var args = new Dictionary<string, object>();
            InitializeDataSet(dataSet, args);

            // Polls once per frame; nothing else moves Status to Ready.
            while (!IsFullyLoaded)
            {
                yield return null;
            }
            
            Status = DataStoreStatus.Ready;
        }

        /// <summary>
        /// Subclass hook that starts loading the data set; the parameters dictionary arrives empty.
        /// </summary>
        protected abstract void InitializeDataSet(TDataSet dataSet, IDictionary<string, object> parameters);

        /// <summary>
        /// Called on every login, so each login starts with a new data set.
        /// </summary>
        protected virtual TDataSet GetDataSet()
        {
            return new TDataSet();
        }

        /// <summary>
        /// Unity calls this on focus changes. Losing focus, or a first focus with no earlier time,
        /// only records the moment. Regaining focus afterwards reports the minutes since then: lost
        /// focus, back 30 minutes later, gives 30.
        /// </summary>
        public void OnApplicationFocus(bool focus)
        {
            if (!focus || !_lastUsedAt.HasValue)
            {
                _lastUsedAt = DateTime.Now;
                return;
            }

            // _lastUsedAt is not updated here, so a second gain of focus with no loss in between
            // measures from the same moment.
            var timeSinceLastPause = (DateTime.Now - _lastUsedAt)?.TotalMinutes;

            UserReturnedToApp(timeSinceLastPause.Value);
            UserReturned.SafeInvoke((float) timeSinceLastPause.Value);
        }

        /// <summary>
        /// Default reaction to a return: a refresh-token login with no callbacks when
        /// authentication is used and the time away exceeds _forceRefreshTokenInterval.
        /// </summary>
        protected virtual void UserReturnedToApp(double minutesSinceLastSeen)
        {
            if (_usesAuthentication && minutesSinceLastSeen > _forceRefreshTokenInterval)
            {
                Log("Refresh of login was needed, logging in with current refresh token", LogType.Log);
                TryLoginWithRefreshToken(null, null);
            }
        }

        protected void RaiseRecoverableError(string msg, Action callback, bool useWrapper = false)
        {
            RecoverableErrorOccurred.SafeInvoke(msg, useWrapper, callback);
        }
        protected void RaiseBreakingError(string msg, bool useWrapper =false)
        {
            BreakingErrorOccurred.SafeInvoke(msg, useWrapper);
        }
        
        protected void OnPostSucceeded()
        {
            PostSucceeded.SafeInvoke();
        }

        protected void OnPostFailed(string error)
        {
            PostFailed.SafeInvoke(error);
        }

        /// <summary>
        /// Coroutine started by SaveToken. Every five seconds it checks NeedsTokenRefresh and, when
        /// true, requests a new access token without waiting for the answer.
        /// </summary>
        private IEnumerator CheckToken()
        {
            while (true)
            {
                if (NeedsTokenRefresh)
                {
                    UpdateAccessToken(null);
                }

                yield return new WaitForSeconds(5);
            }
        }
        /// <summary>
        /// Stores a newly received access token and sets the bearer header. Where needed it
        /// computes an absolute expiry. If the response carried a refresh token, that token is kept
        /// in memory and written to the refresh token file.
        /// </summary>
        private void SaveToken(TAccessToken token)
        {
            Log("Access token updated", LogType.Log);
            CurrentAccessToken = token;
            DefaultHeaders[HeaderKeys.Authorization] = "Bearer " + CurrentAccessToken.AccessToken;
            TRefreshToken newToken;
            // When the expiry belongs to the access token and the server sent only ExpiresIn,
            // ExpiresAt is derived and the CheckToken loop is restarted. For example, ExpiresIn
            // 3600 gives now plus one hour, and NeedsTokenRefresh turns true at 59 min 55 s.
            if (!token.ExpireTimeIsRefreshToken)
            {
                if (token.ExpiresIn != null)
                {
                    if (token.ExpiresAt == null)
                    {
                        token.ExpiresAt = DateTime.Now + TimeSpan.FromSeconds(token.ExpiresIn.Value);
                        StopCoroutine(CheckToken);
                        StartCoroutine(CheckToken);
                    }
                }
            }

            // A response without a refresh token keeps the one already stored, in memory and on
            // disk.
            if (string.IsNullOrEmpty(token.RefreshToken))
            {
                return;
            }
            
            // ExpiresAt is copied only when the expiry describes the refresh token; otherwise the
            // saved token has no expiry and CredentialsRequired treats it as usable.
            newToken = new TRefreshToken
            {
                Token = token.RefreshToken,
                ExpiresAt = token.ExpireTimeIsRefreshToken ? token.ExpiresAt : null,
                IssuedAt = token.IssuedAt,
                UserName = token.UserName
            };
            // The subclass hook runs before the token is cached and written, so changes it makes
            // are saved too.
            ProcessRefreshToken(newToken, token);
            _refreshToken = newToken;

            // Saved as JSON, encrypted with the serialized key and vector when EncryptRefreshToken
            // is on; LoadRefreshToken must use the same setting to read it back.
            var jsonContent = JsonConvert.SerializeObject(newToken);
            if (EncryptRefreshToken)
            {
                var encrypter = new Encrypter(EncryptionKeys, EncryptionVector);
                jsonContent = encrypter.EncryptToString(jsonContent);
            }

            // Overwrites any earlier file at RefreshTokenFile.
            File.WriteAllText(RefreshTokenFile.FullName, jsonContent);
        }
        /// <summary>
        /// Reads the token file back. A missing file gives null. A file that cannot be read,
        /// decrypted or parsed is logged and deleted, which also gives null.
        /// </summary>
        protected TRefreshToken LoadRefreshToken()
        {
            if (!RefreshTokenFile.Exists)
            {
                return null;
            }

            try
            {
                var content = File.ReadAllText(RefreshTokenFile.FullName);
                var encrypter = new Encrypter(EncryptionKeys, EncryptionVector);
                return JsonConvert.DeserializeObject<TRefreshToken>(EncryptRefreshToken ? encrypter.DecryptString(content) : content);
            }
            catch (Exception e)
            {
                Debug.LogError($"Loading the refresh token failed: {e.Message}");
                RefreshTokenFile.Delete();
                return null;
            }
        }

        protected virtual void ProcessRefreshToken(TRefreshToken refreshToken, TAccessToken accessToken)
        {
            
        }

        /// <summary>
        /// Reruns Initialize on the current data set, so Status goes back to Loading until the data
        /// is fully loaded again.
        /// </summary>
        protected virtual void Refresh()
        {
            StartCoroutine(Initialize(Data));
        }

        // Headers handling
        /// <summary>
        /// Adds default request headers
        /// </summary>
        /// <param name="headerCollection">The headers as a Dictionary, format: "Header Key" - "Header Value"</param>
        protected virtual void AddDefaultHeaders(IDictionary<string, string> headerCollection)
        {
        }
        /// <summary>
        /// Provides a hook for handling offline mode.
        /// </summary>
        protected virtual void HandleOfflineMode()
        {
            RaiseBreakingError("No internet connection detected."); 
        }

        /// <summary>
        /// Starting query parameters for LoadItems and LoadItem; a new dictionary on each call, so
        /// those methods can add to it.
        /// </summary>
        protected virtual IDictionary<string, object> GetDefaultSendParams()
        {
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Builds host/[root/][version/]route and lower-cases only the route. For example, host H,
        /// root api, version v2 in the path and route Users give H/api/v2/users; with isFullPath
        /// the same call gives H/users.
        /// </summary>
        protected virtual string CreateApiUrl(string route, bool isFullPath = false)
        {
            if (isFullPath)
                return $"{WebApiHost}/{route.ToLower()}";

            return $"{WebApiHost}/{(!string.IsNullOrEmpty(_apiRootPath) ? _apiRootPath + "/" : null)}{(!string.IsNullOrEmpty(_apiVersion) && !_setVersionInHeader ? _apiVersion + "/" : null)}{route.ToLower()}";
        }

        /// <summary>
        /// With no extra headers, the shared DefaultHeaders dictionary itself is returned.
        /// Otherwise the result is a copy with the extras merged in, and the extra wins on a shared
        /// key.
        /// </summary>
        protected virtual Dictionary<string, string> GetAllHeaders(IDictionary<string, string> additionalHeaders)
        {
            if (additionalHeaders == null)
            {
                return DefaultHeaders;
            }

            var headers = new Dictionary<string, string>(DefaultHeaders);
            foreach (var kvp in additionalHeaders)
            {
                headers[kvp.Key] = kvp.Value;
            }

            return headers;
        }

        protected virtual void HandleServerError(string error, int responseCode)
        {
            
        }

        /// <summary>
        /// Login errors go to HandleServerError with response code 0.
        /// </summary>
        protected virtual void HandleLoginError(string error)
        {
            HandleServerError(error, 0);
        }

        protected virtual void LongRequestDetected(string url)
        {
            
        }

        /// <summary>
        /// ProcessRequestResult calls this with each response's headers before it looks at the
        /// result.
        /// </summary>
        protected virtual void ProcessResponseHeaders(Dictionary<string, string> headers)
        {
        }
        
        #endregion

        #region Protected Methods

        protected void LoadItems<TViewModel, TData>(Action<TData[]> itemsLoaded, DataEntry<TData> dataItem, params KeyValuePair<string, object>[] addtionalParams)
        {
            LoadItems<TViewModel, TData>(itemsLoaded, null, dataItem, addtionalParams);
        }

        /// <summary>
        /// Returns the cached items when none of the extra parameters changed and the entry is not
        /// dirty. Otherwise the entry's stored parameters are merged into the defaults and the
        /// array is loaded from its ApiRoute, replacing the entry's data.
        /// </summary>
        protected void LoadItems<TViewModel, TData>(Action<TData[]> itemsLoaded, Action<string, int> errorCallback,
            DataEntry<TData> dataItem, params KeyValuePair<string, object>[] addtionalParams)
        {
            var parameters = GetDefaultSendParams();
            if (addtionalParams != null && addtionalParams.Any())
            {
                foreach (var kvp in addtionalParams)
                {
                    // A parameter that is new or has a different value marks the entry dirty so it
                    // is reloaded; the parameter is stored on the entry either way.
                    if (!dataItem.HasParameterWithValue(kvp.Key, kvp.Value))
                        dataItem.SetDirty();

                    dataItem.SetParameter(kvp.Key, kvp.Value);
                }
            }
            
            if (!dataItem.IsDirty)
            {
                itemsLoaded.SafeInvoke(dataItem.Data.ToArray());
                return;
            }

            if (dataItem.Parameters != null)
            {
                foreach (var kvp in dataItem.Parameters)
                {
                    // Dictionary.Add throws if a stored parameter has the same key as one from
                    // GetDefaultSendParams.
                    parameters.Add(kvp.Key, kvp.Value);
                }
            }

            GetArrayData<TViewModel>(dataItem.ApiRoute, parameters, result =>
            {
                // Each item is cast from TViewModel to TData, so an item that is not a TData makes
                // the cast throw.
                dataItem.Load(result.Cast<TData>());
                itemsLoaded.SafeInvoke(dataItem.Data.ToArray());
            }, errorCallback);
        }

        protected void LoadItem<TViewModel, TData>(Action<TData> itemLoaded, SingleDataEntry<TData> dataItem, params KeyValuePair<string, object>[] addtionalParams) where TData : class
        {
            LoadItem<TViewModel, TData>(itemLoaded, null, dataItem, addtionalParams);
        }

        /// <summary>
        /// Single-item form of LoadItems with the same cache and dirty rules.
        /// </summary>
        protected void LoadItem<TViewModel, TData>(Action<TData> itemLoaded, Action<string, int> errorCallback,
            SingleDataEntry<TData> dataItem, params KeyValuePair<string, object>[] addtionalParams) where TData : class
        {
            var parameters = GetDefaultSendParams();
            if (addtionalParams != null && addtionalParams.Any())
            {
                foreach (var kvp in addtionalParams)
                {
                    if (!dataItem.HasParameterWithValue(kvp.Key, kvp.Value))
                        dataItem.SetDirty();

                    dataItem.SetParameter(kvp.Key, kvp.Value);
                }
            }

            if (!dataItem.IsDirty)
            {
                itemLoaded.SafeInvoke(dataItem.Data);
                return;
            }
            
            if (dataItem.Parameters != null)
            {
                foreach (var kvp in dataItem.Parameters)
                {
                    parameters.Add(kvp.Key, kvp.Value);
                }
            }
            
            GetData<TViewModel>(dataItem.ApiRoute, parameters, result =>
            {
                // as TData gives null when the result is not a TData, and that null is stored in
                // the entry.
                dataItem.Load(result as TData);
                itemLoaded.SafeInvoke(dataItem.Data);
            }, errorCallback);
        }

        /// <summary>
        /// Each request helper resolves the URL with CreateApiUrl and the headers with
        /// GetAllHeaders at call time, then starts the matching coroutine with the configured
        /// timeout and warning thresholds.
        /// </summary>
        protected void GetArrayData<T>(string route, IDictionary<string, object> data, Action<IEnumerable<T>> callback, Action<string, int> errorCallback = null, bool isFullUrl = false, IDictionary<string, string> headers = null)
        {
            StartCoroutine(GetArrayDataAsync(CreateApiUrl(route, isFullUrl), data, callback, errorCallback, GetAllHeaders(headers), _currentRequests, _defaultTimeOut, _longRequestWarning));
        }

        protected void GetData<T>(string route, IDictionary<string, object> data, Action<T> callback, Action<string, int> errorCallback = null, bool isFullUrl = false, IDictionary<string, string> headers = null)
        {
            StartCoroutine(GetDataAsync(CreateApiUrl(route, isFullUrl), data, callback, errorCallback, GetAllHeaders(headers), _currentRequests, _defaultTimeOut, _longRequestWarning));
        }

        protected void GetDataResult<TResult>(string route, IDictionary<string, object> data, Action<HttpResult<TResult>> callback, bool isFullUrl = false, IDictionary<string, string> headers = null, bool expectsHttpResultWrapper = true)
        {
            StartCoroutine(GetDataResultAsync(CreateApiUrl(route, isFullUrl), data, callback, GetAllHeaders(headers), _currentRequests, expectsHttpResultWrapper, _defaultTimeOut, _longRequestWarning));
        }

        /// <summary>
        /// Fetches a texture from the URL as given, without CreateApiUrl or the default headers.
        /// </summary>
        protected void GetSprite(string url, Action<Sprite> callback)
        {
            StartCoroutine(GetSpriteAsync(url, callback));
        }

        /// <summary>
        /// Posts to the URL exactly as given, without CreateApiUrl, but still with the default
        /// headers.
        /// </summary>
        [Obsolete("This is obsolete, as its not using CreateApiUrl internally. Please move to PostObject")]
        protected void PostData<TResult>(string url, object objectToSerialize, Action<HttpResult<TResult>> callback = null, bool expectsHttpResultWrapper = true, IDictionary<string, string> headers = null)
        {
            StartCoroutine(PostJsonDataAsync(url, null, objectToSerialize, callback, GetAllHeaders(headers), expectsHttpResultWrapper, _currentRequests, _defaultTimeOut, _longRequestWarning));
        }

        protected void PostObject<TResult>(string url, object objectToSerialize, Action<HttpResult<TResult>> callback = null, bool expectsHttpResultWrapper = true, IDictionary<string, string> headers = null, bool isFullUrl = false)
        {
            StartCoroutine(PostJsonDataAsync(CreateApiUrl(url, isFullUrl), null, objectToSerialize, callback, GetAllHeaders(headers), expectsHttpResultWrapper, _currentRequests, _defaultTimeOut, _longRequestWarning));
        }

        protected void PostQueryWithData<TResult>(string route, IDictionary<string, string> queryParams, object objectToSerialize, Action<HttpResult<TResult>> callback = null, bool isFullUrl = false, bool expectsHttpResultWrapper = true, IDictionary<string, string> headers = null)
        {
            StartCoroutine(PostJsonDataAsync(CreateApiUrl(route, isFullUrl), queryParams, objectToSerialize, callback, GetAllHeaders(headers), expectsHttpResultWrapper, _currentRequests, _defaultTimeOut, _longRequestWarning));
        }

        /// <summary>
        /// Form POST; isTokenRefreshCall lets token requests skip the token renewal that
        /// SendAndWait does first.
        /// </summary>
        protected void PostData<T>(string route, IDictionary<string, string> formData, Action<T> callback, Action<string, string, int> errorCallback, bool isFullUrl = false, IDictionary<string, string> headers = null, bool isTokenRefreshCall = false)
        {
            StartCoroutine(PostDataAsync(CreateApiUrl(route, isFullUrl), formData, null, callback, errorCallback, GetAllHeaders(headers), _currentRequests, _defaultTimeOut, _longRequestWarning, isTokenRefreshCall));
        }

        protected void PostFormData<T>(string route, IDictionary<string, string> formData, Action<T> callback, Action<string, string, int> errorCallback, bool isFullUrl = false, IDictionary<string, string> headers = null)
        {
            StartCoroutine(PostDataAsync(CreateApiUrl(route, isFullUrl), formData, null, callback, errorCallback, GetAllHeaders(headers), _currentRequests, _defaultTimeOut, _longRequestWarning));
        }

        /// <summary>
        /// Posts an empty form with queryParams in the URL. Every value goes through ToString, so a
        /// null value throws here.
        /// </summary>
        protected void PostQuery<T>(string route, IDictionary<string, object> queryParams, Action<T> callback, Action<string, string, int> errorCallback, bool isFullUrl = false, IDictionary<string, string> headers = null)
        {
            StartCoroutine(PostDataAsync(CreateApiUrl(route, isFullUrl), null, queryParams.ToDictionary(d => d.Key, d=> d.Value.ToString()), callback, errorCallback, GetAllHeaders(headers), _currentRequests, _defaultTimeOut, _longRequestWarning));
        }

        /// <summary>
        /// Sends to the URL exactly as given and always expects an HttpResult wrapper.
        /// </summary>
        protected void PutData<TResult>(string url, object data, Action<HttpResult<TResult>> callback = null, IDictionary<string, string> headers = null)
        {
            StartCoroutine(PutDataAsync(url, null, data, callback, GetAllHeaders(headers), true, _currentRequests, _defaultTimeOut, _longRequestWarning));
        }

        protected void PutData<TResult>(string url, IDictionary<string, object> query, object data, Action<HttpResult<TResult>> callback = null, bool isFullUrl = false, bool expectsHttpResultWrapper = true, IDictionary<string, string> headers = null)
        {
            StartCoroutine(PutDataAsync(CreateApiUrl(url, isFullUrl), query, data, callback, GetAllHeaders(headers), expectsHttpResultWrapper, _currentRequests, _defaultTimeOut, _longRequestWarning));
        }

        protected void PutQuery<TResult>(string url, IDictionary<string, object> query, Action<HttpResult<TResult>> callback = null, bool isFullUrl = false, bool expectsHttpResultWrapper = true, IDictionary<string, string> headers = null)
        {
            StartCoroutine(PutDataAsync(CreateApiUrl(url, isFullUrl), query, null, callback, GetAllHeaders(headers), expectsHttpResultWrapper, _currentRequests, _defaultTimeOut, _longRequestWarning));
        }

        // Actions
        private IEnumerator GetSpriteAsync(string url, Action<Sprite> callback)
        {
            var request = UnityWebRequestTexture.GetTexture(url);
            yield return request.SendWebRequest();
            if (!string.IsNullOrEmpty(request.error))
            {
                Debug.LogError($"Failed to download team logo: {url}");
            }
            else
            {
                var newTexture = ((DownloadHandlerTexture) request.downloadHandler).texture;
                var rect = new Rect(0, 0, newTexture.width, newTexture.height);
                callback.SafeInvoke(Sprite.Create(newTexture, rect, Vector2.zero));
            }
        }

        /// <summary>
        /// Coroutine for a single object. A request that never finished is reported as a timeout.
        /// Network errors and status codes above 299 send the error text to errorCallback.
        /// Otherwise the body is deserialized to T.
        /// </summary>
        private IEnumerator GetDataAsync<T>(string url, IDictionary<string, object> queryParams, Action<T> callback, Action<string, int> errorCallback, IDictionary<string, string> authHeaders, HashSet<UnityWebRequest> requests, float timeOut, float longRequestWarning)
        {
            AddQueryParams(queryParams, ref url);
            Log($"GET to {url}", LogType.Log); 
            var request = UnityWebRequest.Get(url);
            SetHeaders(request, authHeaders);
            requests.Add(request);
            yield return SendAndWait(request, timeOut, longRequestWarning);
            requests.Remove(request);
            // isDone is false only when SendAndWait stopped waiting because of the timeout.
            if (!request.isDone)
            {
                errorCallback.SafeInvoke("Time out", Errors.RequestTimeout.Code);
                request.Dispose();
                yield break;
            }

            if (request.isNetworkError || request.responseCode > 299)
            {
                var err = GetErrorText(request);
                errorCallback.SafeInvoke(err, Convert.ToInt32(request.responseCode));
            }
            else
            {
                try
                {
                    var result = JsonConvert.DeserializeObject<T>(request.downloadHandler.text);
                    callback.SafeInvoke(result);
                }
                catch (Exception e)
                {
                    ThrowDeserializationException<List<T>>(request.downloadHandler.text, e);
                    errorCallback.SafeInvoke(e.Message, Convert.ToInt32(request.responseCode));
                }
            }
        }

        /// <summary>
        /// Same send path, but success and failure both reach the callback as an HttpResult through
        /// ProcessRequestResult.
        /// </summary>
        private IEnumerator GetDataResultAsync<TResult>(string url, IDictionary<string, object> queryParams, Action<HttpResult<TResult>> callback, IDictionary<string, string> authHeaders, HashSet<UnityWebRequest> requests, bool expectsHttpResultWrapper, float timeOut, float longRequestWarning)
        {
            AddQueryParams(queryParams, ref url);
            Log($"GET to {url}", LogType.Log);
            var getRequest = UnityWebRequest.Get(url);
            SetHeaders(getRequest, authHeaders);
            requests.Add(getRequest);
            yield return SendAndWait(getRequest, timeOut, longRequestWarning);
            requests.Remove(getRequest);
            ProcessRequestResult(getRequest, callback, expectsHttpResultWrapper);
        }

        /// <summary>
        /// Like GetDataAsync, but the body is read as a JSON array. A body that cannot be parsed
        /// goes to errorCallback with code 0, or throws when there is no errorCallback.
        /// </summary>
        private IEnumerator GetArrayDataAsync<T>(string url, IDictionary<string, object> queryParams, Action<IEnumerable<T>> callback, Action<string, int> errorCallback, IDictionary<string, string> authHeaders, HashSet<UnityWebRequest> requests, float timeOut, float longRequestWarning)
        {
            AddQueryParams(queryParams, ref url);
            Log($"GET to {url}", LogType.Log);
            var getRequest = UnityWebRequest.Get(url);
            SetHeaders(getRequest, authHeaders);
            requests.Add(getRequest);
            yield return SendAndWait(getRequest, timeOut, longRequestWarning);
            requests.Remove(getRequest);
            if (!getRequest.isDone)
            {
                errorCallback.SafeInvoke("Time out", Errors.RequestTimeout.Code);
                getRequest.Dispose();
                yield break;
            }

            if (getRequest.isNetworkError || getRequest.responseCode > 299)
            {
                var err = GetErrorText(getRequest);
                errorCallback.SafeInvoke(err, Convert.ToInt32(getRequest.responseCode));
            }
            else
            {
                try
                {
                    var result = JsonConvert.DeserializeObject<List<T>>(getRequest.downloadHandler.text);
                    callback.SafeInvoke(result);
                }
                catch (Exception e)
                {
                    if(errorCallback != null)
                        errorCallback.SafeInvoke(e.Message, 0);
                    else
                        ThrowDeserializationException<List<T>>(getRequest.downloadHandler.text, e);
                }
            }
        }

        /// <summary>
        /// Serializes the object to JSON and sends it as a raw UTF-8 body with a JSON content type;
        /// any queryParams are added to the URL first.
        /// </summary>
        private IEnumerator PostJsonDataAsync<TResult>(string url, IDictionary<string, string> queryParams, object data, Action<HttpResult<TResult>> callback, IDictionary<string, string> authHeaders, bool expectsHttpResultWrapper, HashSet<UnityWebRequest> requests, float timeOut, float longRequestWarning)
        {
            AddQueryParams(queryParams, ref url);
            var jsonPostData = JsonConvert.SerializeObject(data);
            var bodyRaw = Encoding.UTF8.GetBytes(jsonPostData);
            var request = new UnityWebRequest(url, "POST")
            {
                uploadHandler = new UploadHandlerRaw(bodyRaw),
                downloadHandler = new DownloadHandlerBuffer()
            };

            SetHeaders(request, authHeaders, new KeyValuePair<string, string>("Content-Type", "application/json"));
            Log($"POST to {url}. Data: {jsonPostData}", LogType.Log);
            requests.Add(request);
            yield return SendAndWait(request, timeOut, longRequestWarning);
            requests.Remove(request);
            ProcessRequestResult(request, callback, expectsHttpResultWrapper);
        }

        /// <summary>
        /// Form POST coroutine. Failures pass the error text, the raw body and GetErrorCode's code
        /// to errorCallback, and successes deserialize the body to TResult.
        /// </summary>
        private IEnumerator PostDataAsync<TResult>(string url, IDictionary<string, string> formData, IDictionary<string, string> queryParams, Action<TResult> callback, Action<string, string, int> errorCallback, IDictionary<string, string> authHeaders, HashSet<UnityWebRequest> requests, float timeOut, float longRequestWarning, bool isTokenRefreshCall = false)
        {
            AddQueryParams(queryParams, ref url);
            var form = new WWWForm();
            if (formData != null && formData.Any())
            {
                foreach (var keyValuePair in formData)
                {
                    form.AddField(keyValuePair.Key, keyValuePair.Value);
                }
            }
            else
            {
                // With no form data, a single Void=1 field is sent so the form is never empty.
                form.AddField("Void", "1");
            }

            var postRequest = UnityWebRequest.Post(url, form);
            SetHeaders(postRequest, authHeaders, new KeyValuePair<string, string>("Content-Type", "application/x-www-form-urlencoded"));
            Log($"POST to {url}.", LogType.Log);
            requests.Add(postRequest);
            yield return SendAndWait(postRequest, timeOut, longRequestWarning, isTokenRefreshCall);
            requests.Remove(postRequest);
            var responseCode = Convert.ToInt32(postRequest.responseCode);
            // Any network error, any error text, or a status above 299 counts as failure.
            if (postRequest.isNetworkError || !string.IsNullOrEmpty(postRequest.error) || responseCode > 299)
            {
                var result = GetErrorText(postRequest);
                // The body falls back to the error text only when the download text is null.
                var body = postRequest.downloadHandler.text ?? result;
                var code = GetErrorCode(postRequest);
                errorCallback.SafeInvoke(result, body, code);
                LogError($"Request to {postRequest.url} failed with the following error code: {code}");
            }
            else
            {
                try
                {
                    var result = JsonConvert.DeserializeObject<TResult>(postRequest.downloadHandler.text);
                    callback.SafeInvoke(result);
                }
                catch (Exception e)
                {
                    ThrowDeserializationException<HttpResult<TResult>>(postRequest.downloadHandler.text, e);
                }
            }
        }

        /// <summary>
        /// PUT coroutine. The data is serialized even when null, but a null data sends a fixed
        /// placeholder string as the body.
        /// </summary>
        private IEnumerator PutDataAsync<TResult>(string url, IDictionary<string, object> queryParams, object data, Action<HttpResult<TResult>> callback, IDictionary<string, string> authHeaders, bool expectsHttpResultWrapper, HashSet<UnityWebRequest> requests, float timeOut, float longRequestWarning)
        {
            var jsonPostData = JsonConvert.SerializeObject(data);
            var bodyRaw = Encoding.UTF8.GetBytes(jsonPostData);
            AddQueryParams(queryParams, ref url);
            var putRequest = data != null ? UnityWebRequest.Put(url, bodyRaw) : UnityWebRequest.Put(url, "Placeholder");

            SetHeaders(putRequest, authHeaders, new KeyValuePair<string, string>("Content-Type", "application/json"));
            Log($"PUT to {url}. Data: {jsonPostData}", LogType.Log);
            requests.Add(putRequest);
            yield return SendAndWait(putRequest, timeOut, longRequestWarning);
            requests.Remove(putRequest);
            ProcessRequestResult(putRequest, callback, expectsHttpResultWrapper);
        }

        /// <summary>
        /// Waits for any token renewal, then sends the request. Unless this is itself a token call,
        /// a token close to expiry is renewed first. On success the request's Authorization header
        /// is replaced with the new bearer token; on failure the request goes out with its old
        /// headers.
        /// </summary>
        private IEnumerator SendAndWait(UnityWebRequest request, float timeOut, float longRequestWarning, bool isTokenRefreshCall = false)
        {
            var isUpdatingToken = false;
            if (!isTokenRefreshCall && NeedsTokenRefresh)
            {
                isUpdatingToken = true;
                UpdateAccessToken(success =>
                {
                    isUpdatingToken = false;
                    if (!success)
                    {
                        LogError("Failed to refresh token prior to loading matches.");
                        return;
                    }
                    request.SetRequestHeader(HeaderKeys.Authorization, "Bearer " + CurrentAccessToken.AccessToken);
                });
            }

            while (isUpdatingToken)
            {
                yield return null;   
            }
            // With a timeout or warning configured, the request is polled once per frame;
            // otherwise the coroutine simply waits for it to finish.
            if (timeOut > 0 || longRequestWarning > 0)
            {
                request.SendWebRequest();
                var start = Time.time;
                request.disposeUploadHandlerOnDispose = true;
                var sentLongRequestWarning = false;
                while (!request.isDone)
                {
                    var diff = Time.time - start;
                    // Leaving before isDone is how a timeout is signalled, since callers then see
                    // isDone false. For example, with timeout 10 and Time.time 10.0 at send, it
                    // gives up on the first frame after 20.0.
                    if (timeOut > 0 && diff > timeOut)
                    {
                        yield break;
                    }
                    if (!sentLongRequestWarning && longRequestWarning > 0 && diff > longRequestWarning)
                    {
                        sentLongRequestWarning = true;
                        // Goes through ThisInstance and fires at most once per request, because
                        // sentLongRequestWarning is set first.
                        ThisInstance.LongRequestDetected(request.url);
                    }

                    yield return null;
                }
            }
            else
            {
                yield return request.SendWebRequest();
            }
        }
        
        /// <summary>
        /// Turns a finished request into an HttpResult for the callback. An unfinished request
        /// means a timeout and is disposed. Errors go through CreateErrorResult, and successful
        /// bodies through ProcessTextResult.
        /// </summary>
        private void ProcessRequestResult<TResult>(UnityWebRequest request, Action<HttpResult<TResult>> callback, bool expectsHttpResultWrapper)
        {
            ProcessResponseHeaders(request.GetResponseHeaders());
            var responseCode = Convert.ToInt32(request.responseCode);
            if (!request.isDone)
            {
                callback.SafeInvoke(CreateErrorResult<TResult>(request, Errors.RequestTimeout.Code));
                request.disposeDownloadHandlerOnDispose = true;
                request.disposeUploadHandlerOnDispose = true;
                request.Dispose();
                return;
            }
            
            if (request.isNetworkError || !string.IsNullOrEmpty(request.error) || responseCode > 299)
            {
                callback.SafeInvoke(CreateErrorResult<TResult>(request));
            }
            else
            {
                ProcessTextResult(request.downloadHandler.text, responseCode, callback, expectsHttpResultWrapper);
            }
        }

        /// <summary>
        /// When a wrapper is expected and the status is not Errors.NoContent, the body must be an
        /// HttpResult, and an empty body becomes a failed result carrying the status code. Without
        /// a wrapper, or on NoContent, the body is read as TResult and wrapped as successful. Parse
        /// errors are rethrown with the JSON attached.
        /// </summary>
        private static void ProcessTextResult<TResult>(string rawContent, int responseCode, Action<HttpResult<TResult>> callback, bool expectsHttpResultWrapper)
        {
            try
            {
                if (expectsHttpResultWrapper && responseCode != Errors.NoContent.Code)
                {
                    if (!string.IsNullOrEmpty(rawContent))
                    {
                        var result = JsonConvert.DeserializeObject<HttpResult<TResult>>(rawContent);
                        callback.SafeInvoke(result);
                    }
                    else
                    {
                        // no content, so we can make a failure result
                        callback.SafeInvoke(HttpResult<TResult>.Failed("", (ResultCode) responseCode));
                    }
                }
                else
                {
                    // wrap the result manually
                    var data = JsonConvert.DeserializeObject<TResult>(rawContent);
                    var result = HttpResult<TResult>.Successful(responseCode, data);
                    callback.SafeInvoke(result);
                }
            }
            catch (Exception e)
            {
                ThrowDeserializationException<HttpResult<TResult>>(rawContent, e);
            }
        }

        /// <summary>
        /// Prefers an HttpResult the server sent in the error body. If the body is empty or is not
        /// such JSON, it builds a failed result from the error text or body, with the given special
        /// code or else GetErrorCode's code.
        /// </summary>
        private HttpResult<TResult> CreateErrorResult<TResult>(UnityWebRequest request, int? specialResponseCode = null)
        {
            var errorContent = !string.IsNullOrEmpty(request.error) ? request.error : request.downloadHandler.text;
            try
            {
                if (!string.IsNullOrEmpty(request.downloadHandler.text))
                {
                    return JsonConvert.DeserializeObject<HttpResult<TResult>>(request.downloadHandler.text);
                }
            }
            catch (Exception) { }
            if (specialResponseCode == null)
            {
                specialResponseCode = GetErrorCode(request);
            }
            LogError($"Request to {request.url} failed with the following error code: {specialResponseCode}");
            return HttpResult<TResult>.Failed(errorContent, (ResultCode) specialResponseCode.Value);
        }

        /// <summary>
        /// Returns true whenever the body deserializes as ApiBaseError, even without
        /// error_description; an empty or non-JSON body returns false. mostDetailedResponseCode is
        /// left as it came in, for overrides to change.
        /// </summary>
        protected virtual bool GetServerError(string errorBody, out string errorDetail, ref int mostDetailedResponseCode)
        {
            try
            {
                var apiError = JsonConvert.DeserializeObject<ApiBaseError>(errorBody);
                errorDetail = apiError.ErrorDescription;
                return true;   
            }
            catch (Exception)
            {
                errorDetail = null;
                return false;
            }
        }
        
        private static string GetErrorText(UnityWebRequest request)
        {
            // UWR errors, like 404, don't actually populate the downloadHandler, so we need to grab the content from request.error
            return !string.IsNullOrEmpty(request.error) ? request.error : request.downloadHandler.text;
        }

        /// <summary>
        /// Overridable source of the failure code for form posts and error results; by default the
        /// HTTP status.
        /// </summary>
        protected virtual int GetErrorCode(UnityWebRequest request)
        {
            return (int) request.responseCode;
        }

        private static bool TryGetResponseCodeFromHeaders(IDictionary<string, string> headers, out int code, out string msg)
        {
            code = 200;
            msg = null;
            
            var regexString = "HTT./.* (.*) (.*)";
            
            var statusHeader = headers.FirstOrDefault(h => h.Key.ToLower() == "status");
            if (statusHeader.Key == null)
                return false;
            
            var regex = new Regex(regexString, RegexOptions.IgnoreCase);
            var header = statusHeader.Value;
            foreach (Match match in regex.Matches(header))
            {
                if (match.Success)
                {
                    int.TryParse(match.Groups[1].Value, out code);
                    msg = match.Groups[2].Value;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Default headers are set first and the extra ones after, so an extra header such as
        /// Content-Type replaces a default header of the same name.
        /// </summary>
        private static void SetHeaders(UnityWebRequest request, IDictionary<string, string> authHeaders, params  KeyValuePair<string, string>[] additionalParams)
        {
            if (authHeaders != null)
            {
                // Auth header
                foreach (var header in authHeaders)
                {
                    request.SetRequestHeader(header.Key, header.Value);
                }   
            }

            // Additional Headers
            foreach (var kvp in additionalParams)
            {
                request.SetRequestHeader(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Null values are dropped and the rest are turned into strings before being added to the
        /// URL.
        /// </summary>
        private static bool AddQueryParams(IDictionary<string, object> queryParams, ref string url)
        {
            if (queryParams == null)
                return false;
            
            return AddQueryParams(queryParams.Where(d => d.Value != null).ToDictionary(d => d.Key, d => d.Value.ToString()), ref url);
        }

        /// <summary>
        /// Adds ?k=v&amp;k=v with each value escaped as UTF-8 and trims the trailing &amp;. For
        /// example, a=1 and b=x y give url?a=1&amp;b=x+y; keys are not escaped.
        /// </summary>
        private static bool AddQueryParams(IDictionary<string, string> queryParams, ref string url)
        {
            if (queryParams != null && queryParams.Any())
            {
                url += "?";
                foreach (var kvp in queryParams)
                {
                    var value = kvp.Value.ToString();
                    url += kvp.Key + "=" + UnityWebRequest.EscapeURL(value, Encoding.UTF8);
                    url += "&";
                }

                url = url.TrimEnd('&');
                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps each public property name of the object to its current value through reflection;
        /// fields are not included, and a null argument throws.
        /// </summary>
        protected static Dictionary<string, object> ConvertToDictionary(object data)
        {
            var dict = new Dictionary<string, object>();

            var props = data.GetType().GetProperties();
            foreach (var propertyInfo in props)
            {
                dict.Add(propertyInfo.Name, propertyInfo.GetValue(data, null));
            }

            return dict;
        }

        /// <summary>
        /// Always throws, wrapping the original exception with the target type name and the full
        /// JSON text.
        /// </summary>
        private static void ThrowDeserializationException<T>(string json, Exception actualException)
        {
            throw new Exception($"Deserialization to {typeof(T).Name} failed. Provided JSON was: {json}", actualException);
        }
        #endregion

        #region Logger

        protected static void LogError(string error)
        {
            Log(error, LogType.Error);
        }

        protected static void LogWarning(string warning)
        {
            Log(warning, LogType.Warning);
        }

        /// <summary>
        /// Routes to the base class Logger through the static Instance and maps Assert and
        /// Exception to error; a DataHandlerBase must be in the scene.
        /// </summary>
        protected static void Log(string msg, LogType logType = LogType.Log)
        {
            var log = Instance.Logger;
            switch (logType)
            {
                case LogType.Warning:
                    log.LogWarning(msg);
                    break;
                case LogType.Log:
                    log.LogInfo(msg);
                    break;
                case LogType.Error:
                case LogType.Assert:
                case LogType.Exception:
                    log.LogError(msg);
                    break;
            }
        }

        /// <summary>
        /// One line for a finished call: its status code, and on failure the server's error message
        /// (or the raw error text), as a warning.
        /// </summary>
        protected static void LogResult(string operation, HttpResult result)
        {
            if (result.Succeeded)
                Log($"{operation} succeeded ({result.ResponseCode})");
            else
                LogWarning($"{operation} failed ({result.MostDetailedStatusCode}): {result.ErrorData?.Message ?? result.Error}");
        }
        #endregion

        #region LoginHandler
        
        /// <summary>
        /// Password grant: the default auth fields plus user name, grant type password and
        /// password, then the configured token parameters.
        /// </summary>
        public virtual void TryLoginWithCredentials(string user, string password, Action<string> succeeded, Action<string, int> failed)
        {
            var data = new Dictionary<string, string>(_defaultAuthData)
            {
                {OAuthKeys.Username, user},
                {OAuthKeys.GrantType, "password"},
                {OAuthKeys.Password, password},
            };
            
            foreach (var tokenRequestParameter in TokenRequestParameters)
            {
                data.Add(tokenRequestParameter.Key, tokenRequestParameter.Value);
            }
            
            Authenticate(data, succeeded, failed);
        }

        /// <summary>
        /// Same password grant with a placeholder password and the Facebook token. additionalParams
        /// must not be null, and like the token parameters it must not repeat a key already in the
        /// form.
        /// </summary>
        public virtual void TryLoginWithFacebook(string user, string facebookToken, Dictionary<string, string> additionalParams,
            Dictionary<string, string> additionalHeaders, Action<string> succeeded, Action<string, int> failed, Action<TAccessToken> tokenProcessor = null)
        {
            var data = new Dictionary<string, string>(_defaultAuthData)
            {
                {OAuthKeys.Username, user},
                {OAuthKeys.GrantType, "password"},
                {OAuthKeys.Password, "placeholder"},
                {OAuthKeys.FacebookToken, facebookToken}
            };
            
            foreach (var param in additionalParams)
            {
                data.Add(param.Key, param.Value);
            }

            foreach (var tokenRequestParameter in TokenRequestParameters)
            {
                data.Add(tokenRequestParameter.Key, tokenRequestParameter.Value);
            }
            
            Authenticate(data, succeeded, failed, additionalHeaders, tokenProcessor);
        }

        /// <summary>
        /// Reads the refresh token from disk rather than from memory. RefreshTokenLoginFailed is
        /// set when no token is stored or the login fails.
        /// </summary>
        public virtual void TryLoginWithRefreshToken(Action<string> succeeded, Action<string, int> failed)
        {
            var refreshToken = LoadRefreshToken();
            if (refreshToken == null)
            {
                _refreshTokenLoginFailed = true;
                failed.SafeInvoke("No refresh token available.", 0);
                return;
            }
            var data = new Dictionary<string, string>(_defaultAuthData)
            {
                {OAuthKeys.GrantType, "refresh_token"},
                {OAuthKeys.RefreshToken, refreshToken.Token},
            };
            
            foreach (var tokenRequestParameter in TokenRequestParameters)
            {
                data.Add(tokenRequestParameter.Key, tokenRequestParameter.Value);
            }
            
            Authenticate(data, succeeded, (msg, responseCode) =>
            {
                _refreshTokenLoginFailed = true;
                failed.SafeInvoke(msg, responseCode);
            });
        }

        /// <summary>
        /// Sends an invite_id field in place of the user name and, unlike the other logins, adds no
        /// token parameters.
        /// </summary>
        public virtual void TryLoginFromInvite(string inviteId, string password, Action<string> succeeded, Action<string, int> failed)
        {
            var data = new Dictionary<string, string>(_defaultAuthData)
            {
                {"invite_id", inviteId},
                {OAuthKeys.GrantType, "password"},
                {OAuthKeys.Password, password},
            };
            Authenticate(data, succeeded, failed);
        }

        public void ResetPassword(string identifier, Action succeeded, Action<string> error)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Deletes the saved refresh token and drops the access token before raising LoggedOut.
        /// </summary>
        public virtual void Logout()
        {
            ClearRefreshToken();
            CurrentAccessToken = default;
            LoggedOut.SafeInvoke();
        }

        protected void ClearRefreshToken()
        {
            if (RefreshTokenFile.Exists)
            {
                RefreshTokenFile.Delete();
            }

            _refreshToken = null;
        }

        #endregion
    }
}
