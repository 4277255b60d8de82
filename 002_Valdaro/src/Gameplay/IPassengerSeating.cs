/*
 * Holds one settable Vector3 Position for a passenger seating point.
 */
using UnityEngine;

namespace Valdaro.Gameplay
{
    public interface IPassengerSeating
    {
        Vector3 Position { get; set;}
    }
}
