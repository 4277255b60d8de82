/*
 * Starts ContentManager's asynchronous loading and tracks each resource request's progress every
 * frame. Once all recorded requests are done, it passes the same requests back to FinishAsyncInit.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fox;
using UnityEngine;

namespace Valdaro.Core
{
	public class Preloader : NorreVio
	{
		private readonly Dictionary<ResourceRequest, float> _progress = new Dictionary<ResourceRequest, float>();
		private float _totalProgress;

		/// <summary>
		/// Mean of the recorded progress: two requests at 0.4 and 0.8 give 1.2 / 2 = 0.6.
		/// </summary>
		private float CurrentProgress => _progress.Sum(i => i.Value) / _totalProgress;

		/// <summary>
		/// All over an empty dictionary returns true, and an entry appears only when
		/// HandleLoadAsync finds its request unfinished.
		/// </summary>
		private bool IsDone => _progress.All(p => p.Key.isDone);

		private IEnumerator Start()
		{
			var loaders = ContentManager.InitializeAsync();
			_totalProgress = loaders.Count;

			var start = Time.time;

			foreach (var request in loaders) StartCoroutine(HandleLoadAsync, request);

			while (!IsDone)
			{
				Debug.Log(CurrentProgress);
				yield return new WaitForEndOfFrame();
			}

			ContentManager.FinishAsyncInit(loaders);

			Debug.Log("Done: " + (Time.time - start));
		}

		private IEnumerator HandleLoadAsync(ResourceRequest request)
		{
			while (!request.isDone)
			{
				_progress[request] = request.progress;
				yield return null;
			}
		}
	}
}
