/*
 * Exposes a color profile's Id, its Unity BaseColor and an IsNeutral flag, all read-only.
 */
using UnityEngine;

namespace Valdaro.Core
{
	public interface IColorProfile
	{
		string Id { get; }
		Color BaseColor { get; }
		bool IsNeutral { get; }
	}
}
