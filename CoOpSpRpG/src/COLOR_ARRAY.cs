/*
 * Keeps Color arrays grouped by length: update drains the concurrent garbage queue into per-length
 * lists in arrays, getArray allocates a fresh array on each call, and recycle only counts returns
 * in received.
 */
using Microsoft.Xna.Framework;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace CoOpSpRpG
{
    public static class COLOR_ARRAY
    {
        const int minLength = 10000;
        static Dictionary<int, List<Color[]>> arrays = new Dictionary<int, List<Color[]>>();
        static ConcurrentQueue<Color[]> garbage = new ConcurrentQueue<Color[]>();

        public static int given = 0;
        public static int received = 0;

        public static Color[] getArray(int length)
        {
            return new Color[length];
        }
        public static void recycle(Color[] a)
        {
            received++;
            var b = a.Length;
        }
        public static void update()
        {
            Color[] a = null;
            // Each dequeued array joins the list for its exact length, created on first sight, so
            // 40- and 41-element arrays sit apart.
            while (garbage.TryDequeue(out a))
            {
                if (!arrays.ContainsKey(a.Length))
                    arrays[a.Length] = new List<Color[]>();
                arrays[a.Length].Add(a);
            }
        }
    }
}
