/*
 * On Start, writes the serialized celebration ID into the animator's integer parameter named by
 * the Celebration constant.
 */
using UnityEngine;
using JetBrains.Annotations;
namespace Valdaro.Animation
{
	public class CelebrationAnimation : MonoBehaviour
	{
		[SerializeField, UsedImplicitly] Animator _animator;
		[SerializeField, UsedImplicitly] private int _celebrationID;
		private const string Celebration = "celebrationAnimID";

		[UsedImplicitly] void Start()
		{
			_animator.SetInteger(Celebration, _celebrationID);
		}
	}
}
