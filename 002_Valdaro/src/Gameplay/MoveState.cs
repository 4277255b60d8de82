/*
 * Lists four thrust phases; DownThrust is -1 and UpThrust 1, so the values are not 0-based.
 */
namespace Valdaro.Gameplay
{
	public enum MoveState
	{
		DownThrust = -1,
		PostUpThrust = 0,
		UpThrust = 1,
		PostDownThrust = 2
	}
}
