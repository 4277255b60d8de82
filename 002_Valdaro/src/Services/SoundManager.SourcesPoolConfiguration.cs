/*
 * Inspector-set pairing of a root GameObject with its AudioSource array. SoundManager.Start passes
 * both to an AudioSourcePool, with one configuration for UI sounds and one for SFX.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Services
{
	public partial class SoundManager
	{
		#region Public

		#region Classes

		[Serializable]
		public class SourcesPoolConfiguration
		{
			#region Private

			#region Fields

			[SerializeField, UsedImplicitly]
			private GameObject _sourceRoot;

			[SerializeField, UsedImplicitly]
			private AudioSource[] _sources;

			#endregion

			#region Properties
			public GameObject SourceRoot
			{
				get { return _sourceRoot; }
			}
			public AudioSource[] Sources
			{
				get { return _sources; }
			}
			#endregion

			#endregion
		}

		#endregion

		#endregion
	}
}
