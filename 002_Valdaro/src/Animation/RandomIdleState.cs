/*
 * Each time this state machine is entered, calls RandomIdleState on the PassengerVisual found two
 * transform levels above the animator.
 */
using UnityEngine;
using JetBrains.Annotations;
using Valdaro.Visuals;
namespace Valdaro.Animation
{
	public class RandomIdleState : StateMachineBehaviour
	{
		public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
		{
			animator.transform.parent.parent.GetComponent<PassengerVisual>().RandomIdleState();
		}
	}
}
