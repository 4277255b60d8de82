/*
 * Holds the text and metadata for one share link. Localized defaults are set in the inspector, and
 * code can override them per use with non-serialized strings. Each getter returns the override
 * when one is set, otherwise the localized value. Reset drops the overrides and the metadata,
 * leaving only the inspector values.
 */
using System;
using System.Collections.Generic;
using Fox.Extensions;
using I2.Loc;
using UnityEngine;

namespace Fox.Services
{
	[Serializable]
	public class LinkConfiguration : ILinkConfiguration
	{
		[SerializeField] private LocalizedString _title;
		[SerializeField] private LocalizedString _contentDescription;

		[SerializeField]
		private LocalizedString _emailBody = "Branch/EmailBody";

		[SerializeField] private LocalizedString _imageUrl;
		[SerializeField] private LocalizedString _emailSubject;

		/// <summary>
		/// Channel has no override field: its setter writes this serialized value directly, so
		/// Reset does not restore it.
		/// </summary>
		[SerializeField] private string _channel = "Email";

		[NonSerialized] private string _customTitle;
		[NonSerialized] private string _customDescription;
		[NonSerialized] private string _customImageUrl;
		[NonSerialized] private string _customEmailSubject;
		[NonSerialized] private string _customEmailBody;

		public string Title { get => _customTitle ?? _title; set => _customTitle = value; }

		public string ContentDescription
		{
			// Uses HasValue instead of the null check used by the other properties.
			get => _customDescription.HasValue() ? _customDescription : _contentDescription.ToString();
			set => _customDescription = value;
		}

		public string ImageUrl { get => _customImageUrl ?? _imageUrl; set => _customImageUrl = value; }

		public string EmailSubject { get => _customEmailSubject ?? _emailSubject; set => _customEmailSubject = value; }

		public Dictionary<string, string> CustomMetaData { get; private set; }

		public string EmailBody { get => _customEmailBody ?? _emailBody; set => _customEmailBody = value; }

		public string Channel { get => _channel; set => _channel = value; }

		public void AddMetaData(params KeyValuePair<string, string>[] data)
		{
			if (CustomMetaData == null)
			{
				// Created only on first use, so CustomMetaData is null until AddMetaData is
				// called.
				CustomMetaData = new Dictionary<string, string>();
			}

			foreach (var keyValuePair in data)
			{
				// Dictionary.Add throws on a duplicate key, including keys added by earlier calls
				// that were not cleared.
				CustomMetaData.Add(keyValuePair.Key, keyValuePair.Value);
			}
		}

		public void ClearMetaData()
		{
			CustomMetaData?.Clear();
		}

		public void Reset()
		{
			ClearMetaData();
			// Clears all five overrides so every getter falls back to its localized value.
			_customTitle = _customDescription = _customImageUrl = _customEmailSubject = _customEmailBody = null;
		}
	}
}
