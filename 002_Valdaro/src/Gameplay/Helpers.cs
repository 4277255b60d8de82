/*
 * Picks one element at random with probability proportional to its weight, by drawing a number in
 * [0, total weight) and walking a running sum of weights until it reaches the draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdaro.Gameplay;

namespace Valdaro.Gameplay
{
    public static class Helpers
    {
        private static readonly System.Random _random = new System.Random();

        public static T GetRandomElementByWeight<T>(this IEnumerable<T> items, Func<T, float> weightSelector)
        {
            var itemArray = items.ToArray();
            var weights = itemArray.Sum(weightSelector);
            var randomNumber = _random.NextDouble() * weights;
            float upTo = 0;
            // Example: weights 1 and 3 with a draw of 2.5 give running sums 1 then 4, so the
            // second item is returned. An empty sequence returns default(T).
            foreach (var weightedItem in itemArray.Select(weightedItem => new { Value = weightedItem, Weight = weightSelector(weightedItem) }))
            {
                upTo += weightedItem.Weight;
                if (upTo >= randomNumber) return weightedItem.Value;
            }
            return default(T);
        }
    }
}
