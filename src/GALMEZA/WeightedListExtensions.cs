/*
 * Builds and maintains lists of WeightPair entries for weighted random picks. Lists built from
 * dictionaries are sorted by ascending weight, and RedistributeWeights sorts again after it
 * changes weights. RedistributeWeights sets one pair's weight and spreads the difference evenly
 * over the others. PeekRandomPair draws a value below the summed weight and returns the pair whose
 * cumulative band holds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALMEZA
{
    using UnityEngine;
    
    public static class WeightedListExtensions
    {
        private const float RANGE_MIN = 0f;
        private const float RANGE_MAX = 100f;

        public static void Add <T>(this List <WeightPair <T>> list, T key, float value)
        {
            list.Add (new WeightPair <T> (key, value));
        }

        public static List <WeightPair<T>> CreateWeightedList <T> (Dictionary <T, float> weights)
        {
            var weightedList = new List <WeightPair <T>> ();

            foreach (var pair in weights)
            {
                weightedList.Add (new WeightPair <T> (pair.Key, pair.Value));
            }

            // Order does not change the odds, since each pair's band width still equals its
            // weight.
            SortByWeights (weightedList);

            return weightedList;
        }

        public static List <WeightPair<T>> CreateWeightedList <T> (Dictionary <T, int> weights)
        {
            var weightedList = new List <WeightPair <T>> ();

            foreach (var pair in weights)
            {
                weightedList.Add (new WeightPair <T> (pair.Key, pair.Value));
            }

            SortByWeights (weightedList);

            return weightedList;
        }

        public static T PeekRandomKey <T> (this List <WeightPair <T>> weights)
        {
            if (weights.Count == 0)
            {
                return default (T);
            }

            return weights.PeekRandomPair ().Key;
        }

        public static WeightPair <T> GetPair <T> (this List <WeightPair <T>> weights, T key) where T : IComparable <T>
        {
            // First throws InvalidOperationException when no key matches.
            return weights.First (x => x.Key.CompareTo(key) == 0);
        }

        public static void RedistributeWeights <T> (this List <WeightPair <T>> weights, WeightPair <T> changedPair, float newWeight)
            where T : IComparable <T>
        {
            var changedPairOldWeight = changedPair.Value;
            // Example: a pair at 40 set to 10 in a list of four frees 30, so each of the other
            // three gains 10 and the total stays the same.
            var freeWeight = changedPairOldWeight - newWeight;
            // With one pair or fewer no other pair receives the difference, so the total changes.
            var valuePerPair = weights.Count <= 1 ? 0 : freeWeight / (weights.Count - 1);

            foreach (var pair in weights)
            {
                // Matching is by key comparison, so every pair whose key compares equal gets
                // newWeight.
                if(pair.Key.CompareTo(changedPair.Key) == 0)
                {
                    pair.Value = newWeight;
                }
                else
                {
                    pair.Value += valuePerPair;
                }
            }

            SortByWeights <T> (weights);
        }

        public static WeightPair <T> PeekRandomPair <T> (this List <WeightPair <T>> weights)
        {
            var totalWeight = 0f;

            foreach (var pair in weights)
            {
                totalWeight += pair.Value;
            }

            // Example: weights 1 and 3 give a total of 4. A draw of 2.5 passes the running sum 1,
            // then falls below 4 and returns the second pair.
            var randomValue = UnityEngine.Random.Range (RANGE_MIN, totalWeight);

            var currentValue = 0f;

            foreach (var pair in weights)
            {
                currentValue += pair.Value;

                if(randomValue < currentValue)
                {
                    return pair;
                }
            }

            // Reached when the draw equals the total, since the float Random.Range can return its
            // maximum. On an empty list Last throws.
            return weights.Last ();
        }

        public static void SortByWeights<T> (this List <WeightPair <T>> weights)
        {
            weights.Sort ((pair1, pair2) => pair1.Value.CompareTo (pair2.Value));
        }
    }
}
