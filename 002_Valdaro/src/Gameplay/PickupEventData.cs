/*
 * Mutable event payload whose CollectDelay is filled in when a pickup is collected.
 */
using Valdaro.Core;

namespace Valdaro.Gameplay
{
    public class PickupEventData : IPickupEventData
    {
        public float CollectDelay { get; set; }
    }
}
