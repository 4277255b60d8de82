/*
 * Offers the ids of ContentManager.Passengers.PassengerTypes as selectable strings, rebuilt on
 * every read.
 */
using System.Linq;
using Fox.Helpers;
using Valdaro.Services;
using UnityEngine;

namespace Valdaro.Core
{
	public class PassengerTypeIdAttribute : SelectableStringAttribute
	{
		public PassengerTypeIdAttribute() : base() { }

		public override string[] Items => ContentManager.Passengers.PassengerTypes.Select(g => g.Id).ToArray();
	}
}
