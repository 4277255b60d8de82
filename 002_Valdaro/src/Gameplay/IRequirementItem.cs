/*
 * Adds an integer Count to the passenger data of IPassengerData.
 */
namespace Valdaro.Gameplay
{
	public interface IRequirementItem : IPassengerData
	{
		int Count { get; }
	}
}
