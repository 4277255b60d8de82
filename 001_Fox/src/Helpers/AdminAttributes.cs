/*
 * Declares attributes that only carry settings for whatever code reads them through reflection.
 * Four of them derive from plain Attribute. The two bit mask attributes derive from Unity's
 * PropertyAttribute, so a property drawer can be bound to them. Each one stores its constructor
 * arguments in public properties or in a field.
 */
using System;
using UnityEngine;

namespace Fox.Helpers
{
    /// <summary>
    /// AllowMultiple lets one field or property carry several of these, and each copy keeps its own
    /// Index.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Property |
        AttributeTargets.Field,
        AllowMultiple = true)
    ]
    public class MinMaxValueAttribute : Attribute
    {
        public float MinValue { get; set; }
        public float MaxValue { get; set; }
        public int Index { get; set; }
        public int Precision { get; set; }
        public float Step { get; set; }

        /// <summary>
        /// Omitted arguments give Precision 1, Step -1 and Index 0, so [MinMaxValue(0, 10)] stores
        /// only the range plus those defaults.
        /// </summary>
        public MinMaxValueAttribute(
            float minVal,
            float maxVal,
            int precision = 1,
            float step = -1f,
            int index = 0)
        {
            MinValue = minVal;
            MaxValue = maxVal;
            Precision = precision;
            Step = step;
            Index = index;
        }
    }
    
    /// <summary>
    /// With no AttributeUsage of its own, it takes the defaults: any target, once per member,
    /// inherited.
    /// </summary>
    public class MaxLengthAttribute : Attribute
    {
        public int MaxLength { get; set; }
        
        public MaxLengthAttribute(int maxLength)
        {
            MaxLength = maxLength;
        }
    }
    
    public class PropertyListingAttribute : Attribute
    {
        public string ListDelimiter { get; private set; }
        public bool UseOnChildren { get; private set; }
         
        /// <summary>
        /// The setters are private, so the delimiter and the child flag are fixed when the
        /// attribute is constructed.
        /// </summary>
        public PropertyListingAttribute(
            bool useOnChildren = false, 
            string listDelimiter = ", ")
        {
            UseOnChildren = useOnChildren;
            ListDelimiter = listDelimiter;
        }
    }

    public class HideInAdminViewAttribute : Attribute
    {
        public HideInAdminViewAttribute()
        {
        }
    }

    public class BitMaskAttribute : PropertyAttribute
    {
        public System.Type propType;
        
        public BitMaskAttribute(System.Type aType)
        {
            propType = aType;
        }
    }
    
    public class BitMask2Attribute : PropertyAttribute
    {
        public System.Type propType;
        
        public BitMask2Attribute(System.Type aType)
        {
            propType = aType;
        }
    }
}
