/*
 * Pairs an index with a distance, so sorting a collection of these orders them by ascending
 * distance; null compares as smaller.
 */
using System;

namespace CoOpSpRpG
{
    public class ShieldSorter : IComparable
    {
        public float distance = 0.0f;
        public int index;
        public ShieldSorter(int i, float d)
        {
            index = i;
            distance = d;
        }
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;

            ShieldSorter otherTile = obj as ShieldSorter;
            return distance.CompareTo(otherTile.distance);
        }
    }
}
