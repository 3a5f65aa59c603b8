/*
 * Returns a fixed list of integers for each survival wave from 0 through 12.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Steamworks;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace CoOpSpRpG
{
    public static class SURVIVAL
    {
        /// <summary>
        /// Each call builds a new array, so callers may change it. Repeated values count
        /// separately, for example wave 4 gives {0, 1, 1}. Case 9 writes 2 over the 2 already at
        /// index 1, so it returns {6, 2}. Any wave above 12 returns null.
        /// </summary>
        public static int[] nextWave(uint wave)
        {
            switch (wave)
            {
                case 0:
                    return new int[] { 1 };
                case 1:
                    return new int[] { 0 };
                case 2:
                    return new int[] { 2 };
                case 3:
                    return new int[] { 3 };
                case 4:
                    return new int[] { 0, 1, 1 };
                case 5:
                    return new int[] { 2, 2 };
                case 6:
                    return new int[] { 0, 3, 1, 1 };
                case 7:
                    return new int[] { 3, 2, 2, 1 };
                case 8:
                    return new int[] { 6 };
                case 9:
                    int[] nine = { 6, 2 };
                    nine[1] = 2;
                    return nine;
                case 10:
                    return new int[] { 6, 6 };
                case 11:
                    return new int[] { 6, 6, 1, 1, 1, 1 };
                case 12:
                    return new int[] { 6, 6, 6 };
                default:
                    return null;
            }
        }
    }
}
