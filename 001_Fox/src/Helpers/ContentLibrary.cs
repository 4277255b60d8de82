/*
 * Base ScriptableObject for content assets. It holds a display name, external URL, timestamp and
 * version that are edited in the inspector, and MarkDirty advances the version and timestamp.
 */
using System;
using System.Globalization;
using Fox.Extensions;
using JetBrains.Annotations;
using UnityEngine;

namespace Fox.Helpers
{
    public class ContentLibrary : ScriptableObject
    {
        public string DisplayName => _displayName;
        public string ExternalLibUrl => _externalLibUrl;
        public virtual int Version => _version;
        public string TimeStamp => _timeStamp;

        /// <summary>
        /// Uses DisplayName when HasValue reports it as set, and otherwise the sentence-cased type
        /// name. For example, "Items" at version 3 gives "Items, version: 3".
        /// </summary>
        public string VersionStamp =>
            $"{(DisplayName.HasValue() ? DisplayName : GetType().Name.ToSentenceCase())}, version: {Version}";

        [UsedImplicitly, SerializeField]
        private string _externalLibUrl;

        [UsedImplicitly, SerializeField]
        private string _timeStamp;

        [UsedImplicitly, SerializeField]
        private string _displayName;

        private const string RootPath = "Assets/Resources/Content/";

        public void MarkDirty()
        {
            _version++;
            // The time is taken in UTC and formatted through the fixed sv-SE culture, so the text
            // doesn't depend on the machine's culture.
            _timeStamp = DateTime
                .UtcNow.ToString(new CultureInfo("sv-SE"));
        }

        [UsedImplicitly, SerializeField] private int _version = 1;

        public virtual void Init()
        {
        }
    }
}
