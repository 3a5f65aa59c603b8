/*
 * Hands out and takes back 64-bit unique ids. It uses the IDCache in cache when one is set,
 * otherwise asks PLAYER.currentWorld, and returns 0 when neither exists.
 */
using System;
using WaywardExtensions;

//IDBags are used to generalize the retrieval of a "Generic object's parent" ID
namespace CoOpSpRpG
{
    public static class IDBAG
    {
        public static IDCache cache;

        public static UInt64 getUID()
        {
            if (cache != null)
                return cache.getUID();
            else
            {
                if (PLAYER.currentWorld != null)
                    return PLAYER.currentWorld.getUID();
            }
            return 0;
        }
        /// <summary>
        /// Without a cache, returned and reserved ids are dropped.
        /// </summary>
        public static void returnUID(UInt64 id)
        {
            if (cache != null)
                cache.returnedIDs.Enqueue(id);
        }
        public static void reserveUID(UInt64 id)
        {
            if(cache != null)
                cache.toReserve.Enqueue(id);
        }
    }
}
