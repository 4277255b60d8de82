// Stand-in for the Branch deep-link SDK (Branch, BranchUniversalObject, BranchLinkProperties,
// BranchContentMetadata): a link handed in through Branch.OpenLink (by the host, from a setting or a
// command) reaches initSession's callback with its parameters; getShortURL builds a link from the
// object's and the link's parameters; the share sheet, with no one to pick a channel, closes unshared.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class BranchContentMetadata
{
    private readonly Dictionary<string, string> _custom = new Dictionary<string, string>();

    public void AddCustomMetadata(string key, string value)
    {
        _custom[key] = value;
    }

    public Dictionary<string, string> GetCustomMetadata()
    {
        return new Dictionary<string, string>(_custom);
    }
}

public class BranchUniversalObject
{
    public string canonicalIdentifier;
    public string title;
    public string contentDescription;
    public string imageUrl;
    public int contentIndexMode;
    public BranchContentMetadata metadata = new BranchContentMetadata();

    public BranchUniversalObject()
    {
    }

    /// <summary>
    /// Reads the form ToJsonString writes.
    /// </summary>
    public BranchUniversalObject(string json)
    {
        var obj = JObject.Parse(json);
        canonicalIdentifier = (string)obj["$canonical_identifier"];
        title = (string)obj["$og_title"];
        contentDescription = (string)obj["$og_description"];
        imageUrl = (string)obj["$og_image_url"];
        contentIndexMode = (int?)obj["$content_index_mode"] ?? 0;
        if (obj["metadata"] is JObject custom)
        {
            foreach (var property in custom.Properties())
            {
                metadata.AddCustomMetadata(property.Name, (string)property.Value);
            }
        }
    }

    /// <summary>
    /// The inviting user's id, kept in the custom metadata under "InvitingUser" (Fox BranchKeys).
    /// </summary>
    [JsonIgnore]
    public string InvitingUserId => metadata.GetCustomMetadata().TryGetValue("InvitingUser", out var id) ? id : null;

    public string ToJsonString()
    {
        var obj = new JObject
        {
            ["$canonical_identifier"] = canonicalIdentifier,
            ["$og_title"] = title,
            ["$og_description"] = contentDescription,
            ["$og_image_url"] = imageUrl,
            ["$content_index_mode"] = contentIndexMode,
            ["metadata"] = JObject.FromObject(metadata.GetCustomMetadata())
        };
        return obj.ToString(Formatting.None);
    }
}

public class BranchLinkProperties
{
    public string feature;
    public string channel;
    public string stage;
    public Dictionary<string, string> controlParams = new Dictionary<string, string>();

    public string ToJsonString()
    {
        var obj = new JObject
        {
            ["~feature"] = feature,
            ["~channel"] = channel,
            ["~stage"] = stage,
            ["control_params"] = JObject.FromObject(controlParams)
        };
        return obj.ToString(Formatting.None);
    }
}

public static class Branch
{
    public delegate void BranchCallbackWithBranchUniversalObject(BranchUniversalObject universalObject,
        BranchLinkProperties linkProperties, string error);

    public delegate void BranchCallbackWithUrl(string url, string error);

    public delegate void BranchCallbackWithParams(Dictionary<string, object> parameters, string error);

    /// <summary>
    /// The link domain of the links getShortURL builds.
    /// </summary>
    public const string LinkDomain = "https://valdaro.app.link/";

    private static BranchCallbackWithBranchUniversalObject _sessionCallback;
    private static string _pendingLink;

    public static void initSession(BranchCallbackWithBranchUniversalObject callback)
    {
        _sessionCallback = callback;
        var link = _pendingLink;
        _pendingLink = null;
        if (link != null)
        {
            Deliver(link);
            return;
        }

        StandIns.LaterFrame.Run(() => Deliver(null));
    }

    /// <summary>
    /// Hands a clicked link in, e.g. "https://valdaro.app.link/?GiftCodeId=12&amp;GiftCode=ABCD" (a bare
    /// query also works). It reaches initSession's callback on a later frame, or when initSession is
    /// called if the session has not started yet. Called by the host and by tests.
    /// </summary>
    public static void OpenLink(string url)
    {
        Debug.Log("[Branch stand-in] Link opened: " + url);
        if (_sessionCallback == null)
        {
            _pendingLink = url;
            return;
        }

        StandIns.LaterFrame.Run(() => Deliver(url));
    }

    public static void getShortURL(BranchUniversalObject universalObject, BranchLinkProperties linkProperties,
        BranchCallbackWithUrl callback)
    {
        // Unlike the real SDK, which asks Branch's service for a short link, this stub never makes
        // a request or reports an error. It returns a long link carrying every non-empty parameter
        // in its query.
        var url = BuildUrl(universalObject, linkProperties);
        StandIns.LaterFrame.Run(() => callback?.Invoke(url, null));
    }

    public static void shareLink(BranchUniversalObject universalObject, BranchLinkProperties linkProperties,
        string message, BranchCallbackWithParams callback)
    {
        var url = BuildUrl(universalObject, linkProperties);
        Debug.Log($"[Branch stand-in] Share sheet: \"{message}\" {url}");
        StandIns.LaterFrame.Run(() => callback?.Invoke(null, "The share sheet was closed without sharing."));
    }

    private static void Deliver(string url)
    {
        var universalObject = new BranchUniversalObject();
        var linkProperties = new BranchLinkProperties();

        if (!string.IsNullOrEmpty(url))
        {
            foreach (var pair in ParseQuery(url))
            {
                switch (pair.Key)
                {
                    case "$canonical_identifier":
                        universalObject.canonicalIdentifier = pair.Value;
                        break;
                    case "$og_title":
                        universalObject.title = pair.Value;
                        break;
                    case "$og_description":
                        universalObject.contentDescription = pair.Value;
                        break;
                    case "$og_image_url":
                        universalObject.imageUrl = pair.Value;
                        break;
                    case "~feature":
                        linkProperties.feature = pair.Value;
                        break;
                    case "~channel":
                        linkProperties.channel = pair.Value;
                        break;
                    case "~stage":
                        linkProperties.stage = pair.Value;
                        break;
                    default:
                        if (pair.Key.StartsWith("$"))
                        {
                            linkProperties.controlParams[pair.Key] = pair.Value;
                        }
                        else if (!pair.Key.StartsWith("~") && !pair.Key.StartsWith("+"))
                        {
                            universalObject.metadata.AddCustomMetadata(pair.Key, pair.Value);
                        }
                        break;
                }
            }

            linkProperties.controlParams["~referring_link"] = url;
        }

        _sessionCallback?.Invoke(universalObject, linkProperties, null);
    }

    private static IEnumerable<KeyValuePair<string, string>> ParseQuery(string url)
    {
        var query = url;
        var mark = url.IndexOf('?');
        if (mark >= 0)
        {
            query = url.Substring(mark + 1);
        }
        else if (!url.Contains("="))
        {
            yield break;
        }

        var hash = query.IndexOf('#');
        if (hash >= 0)
        {
            query = query.Substring(0, hash);
        }

        foreach (var part in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var equals = part.IndexOf('=');
            var key = equals >= 0 ? part.Substring(0, equals) : part;
            var value = equals >= 0 ? part.Substring(equals + 1) : "";
            yield return new KeyValuePair<string, string>(Decode(key), Decode(value));
        }
    }

    private static string Decode(string text)
    {
        return Uri.UnescapeDataString(text.Replace('+', ' '));
    }

    private static string BuildUrl(BranchUniversalObject universalObject, BranchLinkProperties linkProperties)
    {
        var pairs = new List<KeyValuePair<string, string>>
        {
            new KeyValuePair<string, string>("$canonical_identifier", universalObject.canonicalIdentifier),
            new KeyValuePair<string, string>("$og_title", universalObject.title),
            new KeyValuePair<string, string>("$og_description", universalObject.contentDescription),
            new KeyValuePair<string, string>("$og_image_url", universalObject.imageUrl),
            new KeyValuePair<string, string>("~feature", linkProperties.feature),
            new KeyValuePair<string, string>("~channel", linkProperties.channel),
            new KeyValuePair<string, string>("~stage", linkProperties.stage)
        };
        pairs.AddRange(linkProperties.controlParams);
        pairs.AddRange(universalObject.metadata.GetCustomMetadata());

        var query = new StringBuilder();
        foreach (var pair in pairs.Where(p => !string.IsNullOrEmpty(p.Value)))
        {
            query.Append(query.Length == 0 ? "?" : "&");
            query.Append(Uri.EscapeDataString(pair.Key)).Append('=').Append(Uri.EscapeDataString(pair.Value));
        }

        return LinkDomain + query;
    }
}
