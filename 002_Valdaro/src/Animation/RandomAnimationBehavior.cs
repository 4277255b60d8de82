/*
 * When the animator enters this state machine, sets the named integer parameter to a randomly
 * chosen entry of m_stateIDArray, or to 0 if the array is empty.
 */
using UnityEngine;
using System;

namespace Valdaro.Animation
{
	public class RandomAnimationBehavior : StateMachineBehaviour
	{
		public string m_parameterName = "idleAnimID";
		public int[] m_stateIDArray = new int[]{0, 1, 2, 3};
		override public void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
		{
			if (m_stateIDArray.Length == 0)
			{
				animator.SetInteger(m_parameterName, 0);
				return;
			}

			// The integer overload of Range excludes its maximum, so every index from 0 to Length
			// - 1 can be chosen.
			int index = UnityEngine.Random.Range(0, m_stateIDArray.Length);
			animator.SetInteger(m_parameterName, m_stateIDArray[index]);
		}
	}
}
