/*
 * Offers every id in ContentManager.Pickups as a selectable string, rebuilt on each read.
 */
using System.Linq;
using Fox.Helpers;

namespace Valdaro.Core
{
	public class PickupIdAttribute : SelectableStringAttribute
	{
		public PickupIdAttribute() : base()
		{
		}
		public override string[] Items => ContentManager.Pickups.Select(g => g.Id).ToArray();
	}
}
