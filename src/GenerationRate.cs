/*
 * Picks one registered value at random, with each value's chance proportional to its integer
 * weight. Callers add pairs with AddList and then call GetDataType as often as needed; each call
 * re-sorts the list by weight and copies it into rateArray before drawing.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

namespace QuavoNor
{
    public class GenerationRate<T>
    {
        /// <summary>
        /// Pairs a candidate value with its weight; a weight only matters relative to the sum of
        /// all weights.
        /// </summary>
        private class RateData
        {
            public T type;
            public int spawnRate;  // numerator of generation rate

            public RateData(T type, int spawnRate)
            {
                this.type = type;
                this.spawnRate = spawnRate;
            }
        }

        private List<RateData> rateList = new List<RateData>();
        private RateData[] rateArray;

        public GenerationRate()
        {

        }

        public void AddList(T type, int spawnRate)
        {
            rateList.Add(new RateData(type, spawnRate));
        }

        public T GetDataType()
        {
            T resultType;
            resultType = default(T);

            // Sorts by weight, highest first, so the heaviest entries are checked first in
            // randomChoose.
            rateList.Sort((RateData a, RateData b) => { return b.spawnRate - a.spawnRate; });
            rateArray = rateList.ToArray();

            // With nothing registered, the result stays default(T).
            if (rateArray.Length > 0)
            {
               int idx = randomChoose(rateArray);
               resultType = rateArray[idx].type;
            }
            return resultType;
        }


        /// <summary>
        /// Walks a random point in [0, sum] along the weights. With weights 5, 3 and 2 the sum is
        /// 10; a draw of 6.2 fails 6.2 &lt; 5 and becomes 1.2, then passes 1.2 &lt; 3, so index 1
        /// is chosen.
        /// </summary>
        private int randomChoose(RateData[] array)
        {
            // calc sum
            float sum = 0;
            foreach(var rate in array)
            {
                sum += rate.spawnRate;
            }

            float rand = UnityEngine.Random.value * sum;
            for (int index = 0; index < array.Length; index++)
            {
                if (rand < array[index].spawnRate)
                    return index;
                rand -= array[index].spawnRate;
            }

            // Reached when the draw equals the sum, since Random.value can return 1, or when every
            // weight is zero.
            return array.Length - 1;
        }

    }
}
