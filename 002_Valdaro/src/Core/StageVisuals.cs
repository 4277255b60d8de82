/*
 * Asset that lists a stage's platform and background prefabs by kind: normal, dead-end and special
 * platforms, first-layer backgrounds, a first-layer end piece and a menu background. The end piece
 * and background list can be replaced through setters. Background scrolling is reported as
 * supported only when more than one first-layer background is listed; a null list makes that check
 * throw.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Core
{
	public class StageVisuals : ScriptableObject
	{
		[SerializeField, UsedImplicitly] List<GameObject> _normalPlatforms;
		[SerializeField, UsedImplicitly] List<GameObject> _deadEndPlatforms;
		[SerializeField, UsedImplicitly] List<GameObject> _specialPlatforms;
		[SerializeField, UsedImplicitly] List<GameObject> _firstLayerBackgrounds;
		[SerializeField, UsedImplicitly] GameObject _menuBackgroundPrefab;
		[SerializeField, UsedImplicitly] GameObject _firstLayerEndPiece;
		
		public GameObject MenuBackgroundPrefab
		{
			get { return _menuBackgroundPrefab; }
		}
		public GameObject FirstLayerEndPiece
		{
			get { return _firstLayerEndPiece; }
			set { _firstLayerEndPiece = value; }
		}
		public List<GameObject> FirstLayerBackgrounds
		{
			get { return _firstLayerBackgrounds; }
			set { _firstLayerBackgrounds = value; }
		}
		public List<GameObject> NormalPlatforms
		{
			get { return _normalPlatforms; }
		}
		public List<GameObject> DeadEndPlatforms
		{
			get { return _deadEndPlatforms; }
		}

		public List<GameObject> SpecialPlatforms
		{
			get { return _specialPlatforms; }
		}
		public bool SupportsBackgroundScrolling
		{
			get
			{
				return _firstLayerBackgrounds.Count > 1;
			}
		}
	}
}
