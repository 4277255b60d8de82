/*
 * Offers stage ids as selectable strings. They come from GameManager.Instance.EditorLib when
 * useDebugLib is set and from ContentManager.Stages otherwise, and nullValueText is passed to the
 * base.
 */
using System.Linq;
using Fox.Helpers;
using Valdaro.Services;

namespace Valdaro.Core
{
	public class StageIdAttribute : SelectableStringAttribute
	{
		private readonly bool _useDebugLib;

		public StageIdAttribute(bool useDebugLib = false, string nullValueText = null) : base(nullValueText) =>
			_useDebugLib = useDebugLib;

		public override string[] Items => (_useDebugLib ? GameManager.Instance.EditorLib : ContentManager.Stages).Select(s => s.Id).ToArray();
	}
}
