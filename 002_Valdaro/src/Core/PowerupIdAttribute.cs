/*
 * Offers every id in ContentManager.PowerUps as a selectable string, rebuilt on each read.
 */
using System.Linq;
using Fox.Helpers;

namespace Valdaro.Core
{
	public class PowerupIdAttribute : SelectableStringAttribute
	{
		public PowerupIdAttribute() : base()
		{
		}

		public override string[] Items => ContentManager.PowerUps.Select(g => g.Id).ToArray();
	}
}
