/*
 * Links a power-up to its remaining usages and whether it is depleted.
 */
using Valdaro.Core;

namespace Valdaro.User
{
	public interface IUserPowerUp
	{
		int RemainingUsages { get; }
		bool IsDepleted { get; }
		IPowerUp PowerUp { get; }
	}
}
