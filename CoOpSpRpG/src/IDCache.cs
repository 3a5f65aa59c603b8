/*
 * Hands out unique ulong ids from a pool. getUID takes a pre-filled id from availableIDs; when the
 * pool is empty, it instead advances lastID under a lock, skipping reserved and queued values.
 * queueUID is the refill step. It records ids queued for reservation, recycles at most one
 * returned id per call, and tops the pool up in batches of 30 when it holds fewer than 90.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Collections.Concurrent;
namespace CoOpSpRpG
{
    public class IDCache
    {
        /// <summary>
        /// The next fresh id is lastID + 1, so the first generated id is 101.
        /// </summary>
        public ulong lastID = 100;
        public ConcurrentQueue<ulong> availableIDs = new ConcurrentQueue<ulong>();
        public ConcurrentQueue<ulong> returnedIDs = new ConcurrentQueue<ulong>();
        public ConcurrentQueue<ulong> toReserve = new ConcurrentQueue<ulong>();
        public List<ulong> reservedIDs = new List<ulong>();
        public ulong getUID()
        {
            ulong ID;
            if (availableIDs.TryDequeue(out ID))
            {
                return ID;
            }
            lock (this)
            {
                lastID++;
                // Skips ids already reserved or waiting in the pool, so this fallback never
                // duplicates an id the pool will hand out later. With 101 reserved, the first call
                // returns 102.
                while (reservedIDs.Contains(lastID) || availableIDs.Contains(lastID))
                {
                    lastID++;
                }
                return lastID;
            }
        }
        public void queueUID()
        {
                ulong ID;
                while (toReserve.TryDequeue(out ID))
                {
                    if (ID != 0 && !reservedIDs.Contains(ID))
                    {
                        reservedIDs.Add(ID);
                    }
                }
                // Only one returned id is recycled per call, so recycling many takes as many
                // calls.
                if (returnedIDs.TryDequeue(out ID))
                {
                    if (ID != 0)
                    {
                        reservedIDs.Remove(ID);
                        availableIDs.Enqueue(ID);
                    }
                }
                // A pool of 85 gets up to 30 more ids; reserved values are skipped but still
                // consumed, so fewer may be added.
                if (availableIDs.Count < 90)
                {
                    for (int i = 0; i < 30; i++)
                    {
                        lastID++;
                        // After ulong.MaxValue, lastID wraps to 0, which is excluded here as in
                        // the checks above. Stepping back ends the batch at the maximum value.
                        if (lastID != 0)
                        {
                            if(!reservedIDs.Contains(lastID))
                            {
                                availableIDs.Enqueue(lastID);
                            }
                        }
                        else// resets and hopes for the best...
                        {
                            lastID--;
                            break;
                        }
                    }
                }
        }
    }
}
