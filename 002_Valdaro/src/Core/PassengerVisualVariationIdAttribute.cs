/*
 * Offers the ids of ContentManager.Passengers.PassengerVisualVariations as selectable strings,
 * rebuilt each time Items is read.
 */
using System.Linq;
using Fox.Helpers;
using Valdaro.Services;
using UnityEngine;

namespace Valdaro.Core
{
	public class PassengerVisualVariationIdAttribute : SelectableStringAttribute
	{
		public PassengerVisualVariationIdAttribute() : base() { }

		public override string[] Items => ContentManager.Passengers.PassengerVisualVariations.Select(g => g.Id).ToArray();
	}
}
