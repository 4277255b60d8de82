/*
 * On every state enter, writes a random float between Min and Max, both inclusive, into the named
 * animator float parameter.
 */
using UnityEngine;

namespace Valdaro.Animation
{
	public class RandomStart : StateMachineBehaviour
	{

		public string RandomValue = "Random";
		public float Min = 0;
		public float Max = 1;
		override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			animator.SetFloat(RandomValue, Random.Range(Min, Max));
		}
		
	}
}
