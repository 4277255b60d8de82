/*
 * Offers every gift id in ContentManager.Gifts as a selectable string, rebuilt on each read.
 */
using System.Linq;
using Fox.Helpers;

namespace Valdaro.Core
{
	public class GiftIdAttribute : SelectableStringAttribute
	{
		public GiftIdAttribute() : base()
		{
		}

		public override string[] Items => ContentManager.Gifts.Select(g => g.Id).ToArray();
	}
}
