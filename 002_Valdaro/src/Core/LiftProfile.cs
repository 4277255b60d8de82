/*
 * Describes one lift model: its id, name, description, base capacity and speed, acceleration,
 * deceleration, upgrade caps, unlock level, sort order, price tier and visual. The Name getter
 * falls back to the id when no name is set, and SafeName and ToString both build on it. ReadValues
 * copies the tuning and text fields from another profile while leaving the id, order, unlock
 * level, price tier and visual unchanged. Clone is a shallow copy that shares the visual
 * reference.
 */
using System;


using Fox;
using Fox.Extensions;
using Fox.Helpers;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;

namespace Valdaro.Core
{
    [Serializable]
    public class LiftProfile: ILiftProfile, IUpdateable<LiftProfile>
    {
        
        [SerializeField] [UsedImplicitly] private string _name;
        [SerializeField] [UsedImplicitly] private string _id;
        [SerializeField] [UsedImplicitly] private string _description;
        [SerializeField] [UsedImplicitly] private int _capacity;
        [SerializeField] [UsedImplicitly] private int _speed;

        [SerializeField] [UsedImplicitly] private int _acceleration = 1;
        [SerializeField] [UsedImplicitly] private int _decceleration = 1;
        
        [SerializeField] [UsedImplicitly] private int _maxCapacity = 10;
        [SerializeField] [UsedImplicitly] private int _maxSpeed = 10;
        
        [SerializeField] [UsedImplicitly] private int _availableFromLevel;

        [SerializeField] [UsedImplicitly] private GameObject _visual;
        [SerializeField] [UsedImplicitly] private int _order;
        [SerializeField] [UsedImplicitly] private PriceTier _priceTier;

        public int MaxCapacity
        {
            get => _maxCapacity;
            set => _maxCapacity = value;
        }

        public int MaxSpeed
        {
            get => _maxSpeed;
            set => _maxSpeed = value;
        }

        public PriceTier PriceTier
        {
            get => _priceTier;
            set => _priceTier = value;
        }

        public int Order
        {
            get => _order;
            set => _order = value;
        }

        public string Description
        {
            get => _description;
            set => _description = value;
        }

        /// <summary>
        /// Built from Name, so it also falls back to the id when no name is set.
        /// </summary>
        public string SafeName => Name.ToPascalCase();
        
        public string Name
        {
            // Returns _id when _name has no value according to HasValue. For example, id "3" with
            // no name reads as "3".
            get => _name.HasValue() ? _name : _id;
            set => _name = value;
        }

        public int AvailableFromLevel
        {
            get => _availableFromLevel;
            set => _availableFromLevel = value;
        }
        
        /// <summary>
        /// Json.NET skips this property, so JSON copies of a profile carry no visual.
        /// </summary>
        [JsonIgnore]
        public GameObject Visual
        {
            get => _visual;
            set => _visual = value;
        }

        public string Id
        {
            get => _id;
            set => _id = value;
        }

        public string ReadableId
        {
            // Left-pads the id with zeros to at least two characters: id "7" gives "Lift07" and
            // "12" gives "Lift12". A null id throws.
            get => "Lift" + this.Id.PadLeft(2, '0');
        }

        public int Capacity
        {
            get => _capacity;
            set => _capacity = value;
        }
        public int Speed
        {
            get => _speed;
            set => _speed = value;
        }

        public int Acceleration
        {
            get => _acceleration;
            set => _acceleration = value;
        }

        public int Decceleration
        {
            get => _decceleration;
            set => _decceleration = value;
        }

        public override string ToString()
        {
            return Name;
        }

        public void ReadValues(LiftProfile externalLift)
        {
            _capacity = externalLift.Capacity;
            _speed = externalLift.Speed;
            _acceleration = externalLift.Acceleration;
            _decceleration = externalLift.Decceleration;
            // Reads the source's Name property rather than its field, so a source with no name
            // hands over its id, which then becomes this profile's stored name.
            _name = externalLift.Name;
            _description = externalLift.Description;
            _maxCapacity = externalLift.MaxCapacity;
            _maxSpeed = externalLift.MaxSpeed;
        }

        public LiftProfile Clone()
        {
            return (LiftProfile)MemberwiseClone();
        }
    }

}
