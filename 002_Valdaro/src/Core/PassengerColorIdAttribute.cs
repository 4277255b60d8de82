/*
 * Offers the ids of ContentManager.Passengers.PassengerColors as selectable strings, rebuilt on
 * every read.
 */
using System.Linq;
using Fox.Helpers;
using Valdaro.Services;
using UnityEngine;

namespace Valdaro.Core
{
	public class PassengerColorIdAttribute : SelectableStringAttribute
	{
		public PassengerColorIdAttribute() : base() { }

		public override string[] Items => ContentManager.Passengers.PassengerColors.Select(g => g.Id).ToArray();
	}
}
