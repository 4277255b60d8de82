/*
 * Wraps a build manifest as a string dictionary whose known fields are exposed as properties with
 * matching JSON names. The public constructor copies a loaded key/value map and turns each value
 * into text. CreateFakeManifest fills in placeholder values for runs outside cloud builds. Every
 * property reads and writes the same dictionary through Get and Set, so a missing key reads as
 * null. BuildStartTimeParsed turns the start-time text into a DateTime and reports the whole
 * manifest when that fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Fox.Helpers
{
    public class CloudBuildManifest
    {
        /// <summary>
        /// Keys that no property covers are kept here too, so they still show up in the parsing
        /// error message.
        /// </summary>
        private Dictionary<string, string> _contents;

        /// <summary>
        /// Each constant is both the dictionary key and the JSON name of its property. Lookups are
        /// case-sensitive, so "XCodeVersion" must match exactly.
        /// </summary>
        private const string ScmCommitIdField = "scmCommitId";
        private const string ScmBranchField = "scmBranch";
        private const string BuildNumberField = "buildNumber";
        private const string BuildStartTimeField = "buildStartTime";
        private const string ProjectIdField = "projectId";
        private const string BundleIdField = "bundleId";
        private const string UnityVersionField = "unityVersion";
        private const string XCodeVersionField = "XCodeVersion";
        private const string CloudBuildTargetNameField = "cloudBuildTargetName";

        [JsonProperty(ScmCommitIdField)]
        public string ScmCommitId
        {
            get => Get(ScmCommitIdField);
            set => Set(ScmCommitIdField, value);
        }

        [JsonProperty(ScmBranchField)]
        public string ScmBranch
        {
            get => Get(ScmBranchField);
            set => Set(ScmBranchField, value);
        }

        [JsonProperty(BuildNumberField)]
        public string BuildNumber
        {
            get => Get(BuildNumberField);
            set => Set(BuildNumberField, value);
        }

        [JsonProperty(BuildStartTimeField)]
        public string BuildStartTime
        {
            get => Get(BuildStartTimeField);
            set => Set(BuildStartTimeField, value);
        }

        [JsonProperty(ProjectIdField)]
        public string ProjectId
        {
            get => Get(ProjectIdField);
            set => Set(ProjectIdField, value);
        }

        [JsonProperty(BundleIdField)]
        public string BundleId
        {
            get => Get(BundleIdField);
            set => Set(BundleIdField, value);
        }

        [JsonProperty(UnityVersionField)]
        public string UnityVersion
        {
            get => Get(UnityVersionField);
            set => Set(UnityVersionField, value);
        }

        [JsonProperty(XCodeVersionField)]
        public string XCodeVersion
        {
            get => Get(XCodeVersionField);
            set => Set(XCodeVersionField, value);
        }

        [JsonProperty(CloudBuildTargetNameField)]
        public string CloudBuildTargetName
        {
            get => Get(CloudBuildTargetNameField);
            set => Set(CloudBuildTargetNameField, value);
        }

        [JsonIgnore]
        public DateTime BuildStartTimeParsed
        {
            get
            {
                try
                {
                    // Parsed with the current culture. A value written by DateTime.Now.ToString()
                    // under the same culture reads back, while text in another format may fail or
                    // swap day and month.
                    return DateTime.Parse(BuildStartTime);
                }
                catch (Exception e)
                {
                    Debug.Log(e.Message);
                    var raw = JsonConvert.SerializeObject(_contents);
                    // A missing start time also fails, because the null returned by Get cannot be
                    // parsed. The message carries the raw manifest JSON, and the original
                    // exception is only logged.
                    throw new InvalidOperationException($"FAILED PARSING MANIFEST: {raw}");
                }
            }
        }

        public CloudBuildManifest(Dictionary<string, object> loadedManifest)
        {
            // Values are stored as their ToString() text, so a number 42 becomes "42", and null
            // values stay null.
            _contents = loadedManifest.ToDictionary(k => k.Key, v =>
                v.Value == null
                    ? null
                    : v.Value.ToString());
        }

        private CloudBuildManifest()
        {
            _contents = new Dictionary<string, string>();
        }

        private string Get(string key, string defaultValue = null)
        {
            if (_contents.TryGetValue(key, out var value))
                return value;

            return defaultValue;
        }

        private void Set(string key, string value)
        {
            _contents[key] = value;
        }

        public static CloudBuildManifest CreateFakeManifest()
        {
            return new CloudBuildManifest
            {
                CloudBuildTargetName = "Unity Editor",
                ProjectId = "Fake project id",
                ScmBranch = "main",
                ScmCommitId = "128 (debug value)",
                UnityVersion = Application.unityVersion,
                XCodeVersion = "5.5 (debug value)",
                BuildNumber = Application.isEditor ? "Editor runtime" : "None-cloud build",
                BuildStartTime = DateTime.Now.ToString(),
                BundleId = "com.yourbundle.id"
            };
        }
    }
}
