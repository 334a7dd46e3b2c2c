/*
 * Deals items in random order without replacement: a pool copied from allItems is drained one
 * random pick at a time and refilled when empty. The item that ended a round is kept out of the
 * next round's pool, so with at least two items none comes twice in a row across a refill. Items
 * added later join at the next refill.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Random = System.Random;

namespace AlreNor.Tools.Extensions
{
	public class Shuffler<T> : IEnumerable
	{
		private T last;
		private bool hasLast;
		private readonly List<T> allItems = new List<T>();
		private readonly List<T> pool = new List<T>();
		private Random random = new Random();

		private int PoolCount => this.pool.Count;

		public Shuffler(Random random = null)
		{
			this.SetRandom(random);
		}

		public Shuffler(IEnumerable<T> allItems, Random random = null)
		{
			this.allItems.AddRange(allItems);
			this.SetRandom(random);
		}
	
		public IEnumerator GetEnumerator()
		{
			if (this.IsPoolEmpty())
			{
				this.PopulatePool();
			}
	
			// Enumeration yields only what remains of the current round, or one full new round if
			// the pool was empty; it does not loop forever.
			while (this.PoolCount > 0)
			{
				yield return this.PopRandomElement();
			}
		}

		public T GetNext()
		{
			if (this.IsPoolEmpty())
			{
				this.PopulatePool();
			}

			return this.PopRandomElement();
		}

		public ReadOnlyCollection<T> GetAllPossibleValues()
		{
			return this.allItems.AsReadOnly();
		}

		public void Add(T element)
		{
			this.allItems.Add(element);
		}

		private T PopRandomElement()
		{
			if (this.PoolCount == 0)
			{
				// Reached when allItems is empty, since a refill then leaves the pool empty too.
				throw new ArgumentException("List of elements is empty !");
			}

			int index = this.random.Next(this.PoolCount);
			T element = this.pool[index];

			this.pool.RemoveAt(index);

			if (this.IsPoolEmpty())
			{
				this.last = element;
				this.hasLast = true;
			}

			return element;
		}

		private void PopulatePool()
		{
			this.pool.Clear();
			this.pool.AddRange(this.allItems);

			// Example: items A, B, C with B drawn last leave A and C for the next round; a single
			// item is never removed, so it repeats.
			if (this.PoolCount > 1 && this.hasLast)
			{
				this.RemoveLastFromPool();
			}
		}

		private void RemoveLastFromPool()
		{
			this.pool.Remove(this.last);
			this.last = default(T);
		}

		private bool IsPoolEmpty()
		{
			return this.PoolCount == 0;
		}

		private void SetRandom(Random r)
		{
			if (r != null)
			{
				this.random = r;
			}
		}

		public void AddRange(IEnumerable<T> values)
		{
			allItems.AddRange(values);
		}
	}
}
