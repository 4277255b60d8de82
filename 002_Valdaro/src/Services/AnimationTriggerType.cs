namespace Valdaro.Services
{
	/// <summary>
	/// Names the four Unity Animator parameter kinds: trigger, bool, float and int.
	/// </summary>
	public enum AnimationTriggerType
	{
		Trigger,
		Bool,
		Float,
		Int
	}
}
