/*
 * Holds a passenger's colour profile and type. RequirementItem builds one from an objective item
 * by looking both up in the content catalogue and keeping the required count.
 */
using System;
using System.Linq;
using Valdaro.Core;

namespace Valdaro.Gameplay
{
    public class PassengerData : IPassengerData
    {
        public IPassengerProfile Profile { get; protected set; }
        public IPassengerType Type { get; protected set; }

        protected PassengerData()
        {
        }

        public PassengerData(IPassengerProfile profile, IPassengerType type)
        {
            Profile = profile;
            Type = type;
        }
    }

    public class RequirementItem : PassengerData, IRequirementItem
    {
        public int Count { get; private set; }

        public RequirementItem(ObjectiveItem item)
        {
            Profile = ContentManager.Passengers.PassengerColors.First(c => c.Id == item.PassengerColorId);
            // An empty or null type id falls back to the "Normal" type. If no colour or type
            // matches, First throws.
            Type = ContentManager.Passengers.PassengerTypes.First(c =>
                c.Id == (String.IsNullOrEmpty(item.PassengerTypeId)
                    ? "Normal"
                    : item.PassengerTypeId));
            Count = item.Count;
        }
    }
}
