/*
 * Holds the shared level height value for stages, serialized and exposed through a settable
 * property.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Core
{
	[Serializable]
	public class StageConstants
	{
		[SerializeField, UsedImplicitly] float _levelHeight;
		public float LevelHeight
		{
			get
			{
				return _levelHeight;
			}
			set
			{
				_levelHeight = value;
			}
		}
	}
}
