using System.Collections.Generic;
using System;

namespace WaywardExtensions
{
	public static class RandomHelper
	{
		/**Get Basic Random Between Numbers*/
		public static double getRandomNumber(double minimum, double maximum, System.Random random)
		{
			return random.NextDouble() * (maximum - minimum) + minimum;
		}

		/**Sum A Set, Get A Random Number Between 0 And That Sum, Then Shave That List To Find Which Key In The List That Number Corresponds*/
		public static object GetWeightedRandom<T>(Dictionary<T, float> set, System.Random random)
		{
			float sum = 0;
			foreach (KeyValuePair<T, float> pair in set)
			{
				sum += pair.Value;
			}

			float fRan = (float)getRandomNumber(0, sum, random);

			object locate = null;
			foreach (KeyValuePair<T, float> pair in set)
			{
				float val = pair.Value;
				if (fRan < val)
				{
					locate = pair.Key;
					break;
				}
				else
				{
					fRan -= val;
				}
			}
			return locate;
		}

		/// <summary>
		/// Each slot swaps with an index drawn from i upward in the list, so every order is equally likely;
		/// this is a uniform shuffle.
		/// </summary>
		public static void shuffle<T>(ref List<T> list, System.Random random)
		{
			for (int i = 0; i < list.Count; i++)
			{
				T temp = list[i];
				int randomIndex = random.Next(i, list.Count);
				list[i] = list[randomIndex];
				list[randomIndex] = temp;
			}
		}

		public static void shuffle<T>(ref T[] list, System.Random random)
		{
			for (int i = 0; i < list.Length; i++)
			{
				T temp = list[i];
				int randomIndex = random.Next(i, list.Length);
				list[i] = list[randomIndex];
				list[randomIndex] = temp;
			}
		}
	}
}
