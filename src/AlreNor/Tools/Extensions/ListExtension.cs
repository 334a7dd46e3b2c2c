/*
 * Extension helpers that read list elements by position (first, last, random, clamped, wrapped or
 * ping-ponged index), remove from the end, and check emptiness or index range.
 */
using UnityEngine;
using System.Collections.Generic;

namespace AlreNor.Tools.Extensions
{
	public static class ListExtension
	{
		// Get a random element from the list
		public static T Random<T>(this List<T> array) {
			// An empty list yields default(T) instead of throwing; Random, Pop, Last and First all
			// share this guard.
			if (array.Count <= 0) return default(T);
            // UnityEngine.Random.Range with int arguments excludes the upper bound, so indices 0
            // to Count - 1 can all come out.
            return array[UnityEngine.Random.Range(0, array.Count)];
		}
		
		// Get the last element of a list and delete it
		public static T Pop<T>(this List<T> array) {
			if (array.Count <= 0) return default(T);
			var element = array[array.Count - 1];
			array.RemoveAt(array.Count - 1);
			return element;
		}
		
		// Get the last element of a list
		public static T Last<T>(this List<T> array) {
			if (array.Count <= 0) return default(T);
			return array[array.Count - 1];
		}
		
		// Get the first element of a list
		public static T First<T>(this List<T> array) {
			if (array.Count <= 0) return default(T);
			return array[0];
		}

        public static T RandomElement<T>(this List<T> list) where T : class {
            // There is no empty check here, so an empty list ends in an out-of-range index.
            return list[UnityEngine.Random.Range(0, list.Count)];
        }

        public static T RandomElement<T>(this List<T> list, System.Random random)
        {
            return list[random.Next(0, list.Count)];
        }

        public static T ClampElement<T>(this List<T> list, int index) where T : class {
            return list[Mathf.Clamp(index, 0, list.Count - 1)];
        }

        public static T LoopElement<T>(this List<T> list, int index) {
            // index must be non-negative, since a negative remainder is not a valid index; with 3
            // items, index 7 gives 1.
            return list[index % list.Count];
        }

        public static T PingPongElement<T>(this List<T> list, int index) where T : class {
            // With 3 items, indices 0..5 map to 0, 1, 2, 2, 1, 0: odd passes run backwards, e.g.
            // index 4 gives remainder 1 in pass 1, so 3 - 1 - 1 = 1.
            int currentCircle = index % list.Count;
            int loope = index / list.Count;

            if (loope % 2 != 0) currentCircle = list.Count - currentCircle - 1;

            return list[currentCircle];
        }

        public static bool Empty<T>(this List<T> list) where T : class {
            return list.Count == 0;
        }

        public static bool IsInRange<T>(this List<T> list, int index) where T : class {
            return index >= 0 && index < list.Count;
        }
    }
}
