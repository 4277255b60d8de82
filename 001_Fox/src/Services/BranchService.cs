/*
 * Receives incoming deeplinks and creates outgoing share and invite links through the Branch SDK.
 * At Start it opens a session on device, or in the editor it builds the received object from
 * inspector JSON. A deeplink result is kept as the stored object, and its custom metadata is kept
 * as QueryParams, before NewDeeplinkDetected fires. Outgoing links go through ShareInternal, which
 * builds the object and link properties from an ILinkConfiguration and lets callers adjust each
 * one. On device it then requests a short URL and shares it, and in the editor it only logs.
 * ConsumeLink drops the stored state, so later metadata lookups fail.
 */
using System;
using System.Collections.Generic;
using Fox.Extensions;
using JetBrains.Annotations;
using UnityEngine;

namespace Fox.Services
{
	public class BranchService : Singleton<BranchService>, IDeeplinksHandler
	{
		[SerializeField] private string _testInvitingUser;
		[SerializeField] private bool _useTestInitialObject;

		[SerializeField]
		private LogHelper _logger = LogHelper.CreateDefaults("BranchService", Color.HSVToRGB(0.09f, 1f, 1f));

		/// <summary>
		/// Serialized JSON for an editor-only received object; Start uses it only when
		/// _useTestInitialObject is also set.
		/// </summary>
		[SerializeField] [TextArea] private string _testInitialObject;

		[SerializeField] private LinkConfiguration _defaultConfiguration;

		private BranchUniversalObject _initialObject;

		public event Action NewDeeplinkDetected;

		/// <summary>
		/// On device this is null until a deeplink with control params arrives, and again after
		/// ConsumeLink; in the editor the inspector value wins even when an object is stored.
		/// </summary>
		public string InvitingUserId => Application.isEditor ? _testInvitingUser : _initialObject?.InvitingUserId;
		public Dictionary<string, string> QueryParams { get; private set; }
		
		/// <summary>
		/// Becomes false again after ConsumeLink, because that clears the dictionary in place
		/// rather than replacing it.
		/// </summary>
		public bool HasBeenDeeplinked => QueryParams != null && QueryParams.Count > 0;

		void Start()
		{
			if (!Application.isEditor)
			{
				// The SDK reports its result through the callback below, which handles both errors
				// and sessions without link data.
				Branch.initSession(CallbackWithBranchUniversalObject);
			}
			else
			{
				// Both a non-empty JSON string and the toggle are needed; otherwise the editor
				// runs as if no deeplink was received.
				if (!string.IsNullOrEmpty(_testInitialObject) && _useTestInitialObject)
				{
					_initialObject = new BranchUniversalObject(_testInitialObject);
					QueryParams = _initialObject.metadata.GetCustomMetadata();
				}
			}
		}

		private void CallbackWithBranchUniversalObject(BranchUniversalObject deeplinkedObject, 
			BranchLinkProperties linkProps, string error)
		{
			_logger.LogInfo("");
			// On error the previously stored object and QueryParams are left as they were.
			if (error != null)
			{
				_logger.LogError("Error : " + error);
				return;
			}

			//Deep link flow
			if (linkProps.controlParams.Count > 0)
			{
				
				//save for later to fetch details
				_initialObject = deeplinkedObject;
				// Only a result carrying at least one control param counts as a deeplink; any
				// other result leaves the earlier state untouched.
				QueryParams = deeplinkedObject.metadata.GetCustomMetadata();
				
				_logger.LogInfo("Deeplink params : " + deeplinkedObject.ToJsonString() + linkProps.ToJsonString());
				_logger.LogInfo("Inviting user: " + InvitingUserId);
				
				// Raised after both fields are assigned, so handlers can read QueryParams,
				// InvitingUserId or TryGetDeeplinkedData right away.
				NewDeeplinkDetected.SafeInvoke();
			}
			else
			{
				_logger.LogDebug("Deeplinked object received with zero control params");
			}
		}

		void Temp()
		{
		}

		void ShareInternal(ILinkConfiguration configuration, [CanBeNull] Action<bool> doneCallback = null,
			[CanBeNull] Action<BranchUniversalObject> setupObject = null, [CanBeNull] Action<BranchLinkProperties> setupLink = null)
		{
			var shareObject = new BranchUniversalObject
			{
				contentIndexMode = 1,
				title = configuration.Title,
				contentDescription = configuration.ContentDescription,
				imageUrl = configuration.ImageUrl
			};

			if (configuration.CustomMetaData != null)
			{
				foreach (var keyValuePair in configuration.CustomMetaData)
				{
					shareObject.metadata.AddCustomMetadata(keyValuePair.Key, keyValuePair.Value);
				}
			}
			
			// Runs after the configuration metadata is copied in, so the hook can add further
			// entries, as SendInvite does with the inviting user key.
			setupObject.SafeInvoke(shareObject);

			var linkProperties = new BranchLinkProperties
			{
				feature = "invite",
				channel = configuration.Channel,
				stage = "2"
			};
			
			linkProperties.controlParams.Add("$email_subject", configuration.EmailSubject);
			// Runs after the email subject control param is added, so the hook sees it.
			setupLink.SafeInvoke(linkProperties);
			
			if (Application.isEditor)
			{
				_logger.LogInfo("This seems to be working, would be sending off the following:\n" +
				                $"{shareObject.ToNiceJson()}" + "\n\n" +
				                $"{linkProperties.ToNiceJson()}");

				// Storing the shared object lets TryGetDeeplinkedData read back its metadata in
				// the editor, as if the link had been opened.
				_initialObject = shareObject;
				doneCallback.SafeInvoke(true);
			}
			else
			{
				// Two steps on device: the share sheet opens only after a short URL is created; if
				// both the URL and the error are null, doneCallback is not called.
				Branch.getShortURL(shareObject, linkProperties, (url, createLinkError) =>
				{
					if (createLinkError != null)
					{
						_logger.LogError("Creating a short URL failed: " + createLinkError);
						doneCallback.SafeInvoke(false);
					}
					else if (url != null)
					{
						_logger.LogInfo("Short URL created successfully with shared params: " + url);

						Branch.shareLink(
							shareObject, linkProperties, configuration.Title,
							(parameters, shareError) =>
							{
								if (shareError != null)
								{
									_logger.LogError("Sharing of link failed: " + shareError);
									doneCallback.SafeInvoke(false);
								}
								else if (parameters != null)
								{
									_logger.LogInfo("Link shared successfully: " +
									                parameters.ToCommaDelimited());
									doneCallback.SafeInvoke(true);
								}
								else
								{
									_logger.LogInfo("Link shared successfully, but the returned parameters were null");
									// Null share parameters without an error still count as
									// success.
									doneCallback.SafeInvoke(true);
								}
							});
					}
				});
			}
		}

		/// <summary>
		/// No doneCallback is passed on, so callers of SendInvite get no result.
		/// </summary>
		public void SendInvite(string localUserId, string localUsername, [CanBeNull]ILinkConfiguration config = null)
		{
			if (config == null)
			{
				config = _defaultConfiguration;
			}

			ShareInternal(config, setupObject:
				shareObject =>
				{
					// For example, localUserId "42" gives the identifier "invite-42".
					shareObject.canonicalIdentifier = "invite-" + localUserId;
					shareObject.metadata.AddCustomMetadata(BranchKeys.InvitingUser, localUserId);
				});
		}

		public void Share(ILinkConfiguration configuration, Action<bool> doneCallback = null)
		{
			ShareInternal(configuration, doneCallback);
		}

		public void ConsumeLink()
		{
			QueryParams?.Clear();
			_initialObject = null;
		}

		/// <summary>
		/// Reads the stored object's metadata on each call, not QueryParams, so it keeps working
		/// after QueryParams is changed elsewhere.
		/// </summary>
		public bool TryGetDeeplinkedData(string key, out string result)
		{
			result = null;
			if (_initialObject == null)
			{
				return false;
			}

			var dict = _initialObject.metadata.GetCustomMetadata();
			return dict.TryGetValue(key, out result);
		}
		
		public bool TryGetDeeplinkedData<T>(string key, out T result)
		{
			result = default;
			if (_initialObject == null)
			{
				return false;
			}

			var dict = _initialObject.metadata.GetCustomMetadata();
			if (dict.TryGetValue(key, out var resultStr))
			{
				try
				{
					// Converts with Convert.ChangeType, for example "5" to int 5; if the
					// conversion throws, the method returns false and result stays default.
					result = (T)Convert.ChangeType(resultStr, typeof(T));
					return true;
				}
				catch(Exception e)
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}
	}
}
