/*
 * Declares deep link state, including the inviting user and query parameters, an event for new
 * links, and methods to consume a link, invite, share or read values by key.
 */
using System;
using System.Collections.Generic;

namespace Fox
{
	public interface IDeeplinksHandler {
        string InvitingUserId { get; }
        bool HasBeenDeeplinked { get; }
        Dictionary<string, string> QueryParams { get; }
        event Action NewDeeplinkDetected;
        void ConsumeLink();

        /// <summary>
        /// The link configuration may be left out and then defaults to null.
        /// </summary>
        void SendInvite(string localUserId, string localUsername, ILinkConfiguration config = null);
        void Share(ILinkConfiguration configuration, Action<bool> doneCallback = null);
        bool TryGetDeeplinkedData(string key, out string result);
        bool TryGetDeeplinkedData<T>(string key, out T result);
	}
}
