/*
 * Pairs a float value with a seconds count that is serialized as a string. Seconds parses that
 * string once and caches the resulting int.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Core
{
	[Serializable]
	public class IntervalValue 
	{
		[SerializeField] string _seconds;
		[SerializeField] float _value;
		int? _convertedSeconds;
		public int Seconds { get
		{
			if (_convertedSeconds == null)
			{
				// int.Parse throws on text that is not an integer; nothing is cached then, so the
				// next read parses again.
				_convertedSeconds = int.Parse(_seconds);
			}
			return _convertedSeconds.Value;
		}}
		public float Value { get { return _value; } }
		public override string ToString()
		{
			// For example, a value of 1.5 with seconds "30" formats as "1.5@30".
			return String.Format("{0}@{1}", _value, _seconds);
		}
	}
}
