/*
 * A mutable position, presumably where a passenger sits.
 */
using UnityEngine;

namespace Valdaro.Gameplay
{
    public class PassengerSeating : IPassengerSeating
    {
        public Vector3 Position { get; set; }
    }
}
