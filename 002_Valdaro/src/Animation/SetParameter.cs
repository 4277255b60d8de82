/*
 * Sets parameters configured in the inspector on an Animator found through
 * GetComponentInChildrenOnly on the state machine's Animator transform. Each entry holds a
 * parameter name, a value (none for triggers) and a ParameterUse flag pair. On state enter,
 * entries flagged UseInEnter are applied; on exit, those flagged UseInExit are applied. Both apply
 * the same Value, so an entry flagged for both writes the same value twice.
 */
using System.Collections.Generic;
using Fox;
using UnityEngine;

namespace Valdaro.Animation
{
	public class SetParameter : StateMachineBehaviour
	{
		/// <summary>
		/// Each list is iterated on both enter and exit, so a null list throws there; an empty list
		/// is simply skipped.
		/// </summary>
		public List<ParameterTypeBool> Bools;

		public List<ParameterTypeInt> Ints;

		public List<ParameterTypeTrigger> Triggers;

		public List<ParameterTypeFloat> Floats;

		private Animator _carAnimator;

		/// <summary>
		/// OnStateEnter is called before OnStateEnter is called on any state inside this state machine
		/// </summary>
		/// <param name="animator"></param>
		/// <param name="stateInfo"></param>
		/// <param name="layerIndex"></param>
		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			// The target Animator is looked up again on each callback instead of being reused from
			// the last one.
			_carAnimator = animator.transform.GetComponentInChildrenOnly<Animator>();
			// Parameters are applied in a fixed order: bools, ints, floats, then triggers.
			foreach (ParameterTypeBool parameter in Bools)
			{
				if(parameter.Use.UseInEnter)
					_carAnimator.SetBool(parameter.Name, parameter.Value);
			}

			foreach (var parameter in Ints)
			{
				if(parameter.Use.UseInEnter)
					_carAnimator.SetInteger(parameter.Name, parameter.Value);
			}

			foreach (var parameter in Floats)
			{
				if(parameter.Use.UseInEnter)
					_carAnimator.SetFloat(parameter.Name, parameter.Value);
			}

			foreach (var parameter in Triggers)
			{
				if(parameter.Use.UseInEnter)
					_carAnimator.SetTrigger(parameter.Name);
			}
		}

		/// <summary>
		/// OnStateExit is called before OnStateExit is called on any state inside this state machine
		/// </summary>
		/// <param name="animator"></param>
		/// <param name="stateInfo"></param>
		/// <param name="layerIndex"></param>
		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			// Same lookup and order as OnStateEnter, filtered by UseInExit instead.
			_carAnimator = animator.transform.GetComponentInChildrenOnly<Animator>();
			foreach (ParameterTypeBool parameter in Bools)
			{
				if(parameter.Use.UseInExit)
					_carAnimator.SetBool(parameter.Name, parameter.Value);
			}

			foreach (var parameter in Ints)
			{
				if(parameter.Use.UseInExit)
					_carAnimator.SetInteger(parameter.Name, parameter.Value);
			}

			foreach (var parameter in Floats)
			{
				if(parameter.Use.UseInExit)
					_carAnimator.SetFloat(parameter.Name, parameter.Value);
			}

			foreach (var parameter in Triggers)
			{
				if(parameter.Use.UseInExit)
					_carAnimator.SetTrigger(parameter.Name);
			}
		}
	}

	[System.Serializable]
	public class ParameterTypeBool
	{
		public string Name;
		public bool Value;
		public ParameterUse Use;
	}

	[System.Serializable]
	public class ParameterTypeTrigger
	{
		public string Name;
		public ParameterUse Use;
	}

	[System.Serializable]
	public class ParameterTypeInt
	{
		public string Name;
		public int Value;
		public ParameterUse Use;
	}

	[System.Serializable]
	public class ParameterTypeFloat
	{
		public string Name;
		public float Value;
		public ParameterUse Use;
	}

	/// <summary>
	/// Chooses whether an entry is applied on state enter, on state exit, or both; with both flags
	/// false the entry is never applied.
	/// </summary>
	[System.Serializable]
	public class ParameterUse
	{
		public bool UseInEnter;
		public bool UseInExit;
	}
}
