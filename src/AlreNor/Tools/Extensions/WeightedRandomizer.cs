/*
 * Picks items at random with a chance proportional to each entry's weight; entries sit in a
 * serialized list and can be rescaled to sum to 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Tools.Extensions
{
	[Serializable]
	public class WeightedRandomizer<T> : IEnumerable
	{
		[SerializeField] private List<Entry> pool = new List<Entry>();
     
		public WeightedRandomizer(){}
     
		public WeightedRandomizer(double weight, T item)
		{
			this.Add(weight, item);
		}
     
		public WeightedRandomizer(Entry entry)
		{
			this.Add(entry);
		}
     
		public IEnumerator GetEnumerator()
		{
			foreach (var entry in this.pool)
			{
				yield return entry;
			}
		}
     
		public T RandomElement()
		{
			if (this.pool.Count == 0)
			{
				throw new Exception("Cannot call next on a empty pool !");
			}
     
			// Draws a point in [0, sum) and walks the entries, subtracting each weight until the
			// point falls inside one. With weights 1 and 3, a draw of 2.5 passes the first, drops
			// to 1.5 and lands in the second, which wins three times in four.
			double itemWeightIndex = UnityEngine.Random.Range(0f, this.GetWeightsSum());
			
			foreach (var item in this.pool)
			{
				if (itemWeightIndex < item.Weight)
				{
					return item.Item;
				}
          
				itemWeightIndex -= item.Weight;
			}
     
			throw new Exception("This code is unreachable");
		}

		public void Normalize()
		{
			float weightsSum = this.GetWeightsSum();

			foreach (Entry item in this.pool)
			{
				// Entry is a class, so this rescales the stored entries in place; weights 1 and 3
				// become 0.25 and 0.75.
				item.Weight /= weightsSum;
			}
		}

		private float GetWeightsSum()
		{
			double weightsSum = 0;
          
			foreach (var item in this.pool)
			{
				weightsSum += item.Weight;
			}

			return (float) weightsSum;
		}

		public void Add(double weight, T item)
		{
			this.pool.Add(new Entry(weight, item));
		}
     
		public void Add(Entry entry)
		{
			this.pool.Add(entry);
		}
     
		public void AddRange(IEnumerable<Entry> range)
		{
			this.pool.AddRange(range);
		}
     
		[Serializable]
		public class Entry
		{
			public Entry(double weight, T item)
			{
				this.Weight = weight;
				this.Item = item;
			}

			public double Weight { get; set; }
			public T Item { get; set; }
		}
	}
}
