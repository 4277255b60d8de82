/*
 * Offers lift ids as selectable strings and shows lift names in their place; both arrays follow
 * ContentManager.Lifts order, so matching indexes pair up.
 */
using System.Linq;
using Fox.Helpers;

namespace Valdaro.Core
{
	public class LiftIdAttribute : SelectableStringAttribute
	{
		public LiftIdAttribute(string nullValueText = null) : base(nullValueText)
		{
		}

		public override string[] Items => ContentManager.Lifts.Select(g => g.Id).ToArray();
		public override string[] DisplayedValues => ContentManager.Lifts.Select(g => g.Name).ToArray();
	}
}
