/*
 * Relays a renderer's visibility changes as events, counting each change. Unity calls
 * OnBecameVisible and OnBecameInvisible when the renderer enters or leaves every camera's view,
 * and Reset fills _renderer in the editor.
 */
using System;
using Fox.Extensions;
using JetBrains.Annotations;
using UnityEngine;

namespace Fox.Visuals
{
	[RequireComponent(typeof(Renderer))]
	public class RendererHandler : MonoBehaviour
	{
		[SerializeField, UsedImplicitly] private Renderer _renderer;

		public int TimesBecomeVisible { get; private set; }
		public int TimesBecomeInvisible { get; private set; }

		public event Action<Renderer, int> BecameVisible; 
		public event Action<Renderer, int> BecameInvisible; 

		[UsedImplicitly]
		public void OnBecameVisible()
		{
			// Counting starts at one, so the first event carries 1.
			TimesBecomeVisible++;
			BecameVisible.SafeInvoke(_renderer, TimesBecomeVisible);
		}

		[UsedImplicitly]
		public void OnBecameInvisible()
		{
			TimesBecomeInvisible++;

			BecameInvisible.SafeInvoke(_renderer, TimesBecomeInvisible);
		}

		[UsedImplicitly]
		private void Reset()
		{
			_renderer = GetComponent<Renderer>();
		}
	}
}
