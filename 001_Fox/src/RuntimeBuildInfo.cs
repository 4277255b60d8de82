/*
 * Loads the cloud build manifest JSON from Resources on the first read of Manifest and caches it.
 * When the resource is absent, a fake manifest is used instead.
 */
using Fox.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace Fox
{
	public static class RuntimeBuildInfo
	{
		private static CloudBuildManifest _manifest;
		private const string ManifestResourceName = "UnityCloudBuildManifest.json";

		public static CloudBuildManifest Manifest => _manifest ?? (_manifest = LoadManifest());

		/// <summary>
		/// Set only by a successful load, so it reads false until Manifest has been accessed.
		/// </summary>
		public static bool HasRealInfo { get; private set; }
		
		private static CloudBuildManifest LoadManifest()
		{
			var loaded = (TextAsset)Resources.Load(ManifestResourceName);
			if (loaded != null)
			{
				var result = new CloudBuildManifest(JsonConvert.DeserializeObject<Dictionary<string, object>>(loaded.text));
				HasRealInfo = true;
				return result;
			}

			return CloudBuildManifest.CreateFakeManifest();
		}
	}
}
