/*
 * Collects pixel changes for one sprite id: byte-valued entries flagged as damage or not, plus
 * colour overrides, each tagged top or bottom. Instances are pooled in a static concurrent queue.
 * newPooled or merge hands one out, callers fill it with add, and recycle lowers a reference
 * count, returning the instance cleared to the pool at zero. compress and merge fold entries at
 * the same index and layer into one, counting damage as negative.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Collections.Concurrent;

namespace CoOpSpRpG
{
    public class SpriteUpdate
    {
        public ulong id;
        public List<PixelUpdate> updates;
        public Dictionary<uint, Color> topChanges;
        public Dictionary<uint, Color> botChanges;

        public bool isFastUpdate;

        public TurretType fastType;
        public float fastDamageMod;
        public Vector2 fastLoc;
        public float fastRotation;

        public float tempArmorHardness, tempShieldHardness;
        public float tempHardness, shipRot;

        /// <summary>
        /// Reference count; recycle pools the instance only when this drops from 1 to 0. Instances
        /// from newPooled arrive with 0, so the caller sets it.
        /// </summary>
        public int users;

        public static SpriteUpdate newPooled()
        {
            SpriteUpdate sprite;
            if (!buffer.TryDequeue(out sprite))
                sprite = new SpriteUpdate();
            return sprite;
        }

        static public ConcurrentQueue<SpriteUpdate> buffer = new ConcurrentQueue<SpriteUpdate>();

        public SpriteUpdate()
        {
            this.updates = new List<PixelUpdate>(32);
        }

        /// <summary>
        /// users is not touched here, because recycle calls this only after users has reached zero.
        /// Clearing the list keeps its capacity for reuse.
        /// </summary>
        public void reset()
        {
            this.id = 0;
            this.isEmpty = true;
            this.isFastUpdate = false;
            updates.Clear();
            botChanges = null;
            topChanges = null;
        }

        public void sort()
        {
            // Orders entries by start index; List.Sort is unstable, so entries that share an index
            // keep no set order.
            updates.Sort(delegate(PixelUpdate s1, PixelUpdate s2) { return s1.startIndex.CompareTo(s2.startIndex); });
        }

        public void compress()
        {
            // Rebuilds the list through slowEfficientAdd, so entries with the same index and layer
            // collapse into one, at quadratic cost.
            List<PixelUpdate> tempUpdates = updates;
            updates = new List<PixelUpdate>();

            foreach (PixelUpdate p in tempUpdates)
                slowEfficientAdd(p);

            sort();
        }

        public static SpriteUpdate merge(SpriteUpdate first, SpriteUpdate second)
        {
            SpriteUpdate result = null;
            if (!buffer.TryDequeue(out result))
                result = new SpriteUpdate();

            // The inputs are read but not changed or recycled; the result has users set to 1 and
            // takes the first input's id.
            foreach (PixelUpdate p in first.updates)
                result.slowEfficientAdd(p);

            foreach (PixelUpdate p in second.updates)
                result.slowEfficientAdd(p);

            // Colour overrides from the second input overwrite those of the first at the same
            // index and layer.
            foreach (SpriteUpdate s in new SpriteUpdate[] { first, second })
            {
                if (s.topChanges != null)
                    foreach (KeyValuePair<uint, Color> kv in s.topChanges)
                        result.add((int)kv.Key, true, kv.Value);
                if (s.botChanges != null)
                    foreach (KeyValuePair<uint, Color> kv in s.botChanges)
                        result.add((int)kv.Key, false, kv.Value);
            }

            result.id = first.id;
            result.sort();
            result.isEmpty = result.updates.Count == 0;
            result.users = 1;

            return result;
        }

        public bool isEmpty = true;

        public void add(int index, bool isTop, Color value)
        {
            if (isTop)
            {
                if (topChanges == null)
                    topChanges = new Dictionary<uint, Color>();

                // The last colour written for an index wins.
                topChanges[(uint)index] = value;
            }
            else
            {
                if (botChanges == null)
                    botChanges = new Dictionary<uint, Color>();

                botChanges[(uint)index] = value;
            }
        }

        public void add(int index, bool isTop, bool isDamage, byte value)
        {
            byte val = value;
            // Zero values are dropped, and nothing is merged with existing entries, so duplicates
            // remain until compress.
            if (val != 0)
            {
                isEmpty = false;
                PixelUpdate p = new PixelUpdate
                {
                    startIndex = (uint)index,
                    isTop = isTop,
                    isDamage = isDamage,
                    val = val
                };
                updates.Add(p);
            }
        }
        
        public void add(PixelUpdate p)
        {
            isEmpty = false;
            updates.Add(p);
        }

        public void slowEfficientAdd(int index, bool isTop, bool isDamage, byte value)
        {
            byte val = value;
            bool addNew = true;
            // Every entry with the same index, layer and damage flag has the value added, capped
            // at 255: 200 plus 100 stores 255.
            for (int i = 0; i < updates.Count; i++)
            {
                PixelUpdate u = updates[i];
                if (u.startIndex == index && u.isTop == isTop && u.isDamage == isDamage)
                {
                    addNew = false;
                    u.val = (byte)Math.Min(255,u.val+val);
                    updates[i] = u;
                }
            }
            if (addNew && val != 0)
            {
                isEmpty = false;
                PixelUpdate p = new PixelUpdate
                {
                    startIndex = (uint)index,
                    isTop = isTop,
                    isDamage = isDamage,
                    val = val
                };
                updates.Add(p);
            }
        }

        public void slowEfficientAdd(PixelUpdate update)
        {
            // Matches on index and layer alone and nets opposite kinds: existing damage 50 plus
            // incoming non-damage 30 gives -20, stored as damage 20. A net of 0 removes the entry;
            // with no match, the update is appended unchanged.
            for (int i = 0; i < updates.Count; i++)
            {
                PixelUpdate u = updates[i];
                if (u.startIndex == update.startIndex && u.isTop == update.isTop)
                {
                    int result = u.val;
                    int other = update.val;

                    if (u.isDamage)
                        result *= -1;

                    if (update.isDamage)
                        other *= -1;

                    result += other;

                    if (result == 0)
                    {
                        updates.Remove(u);
                        return;
                    }
                    else
                    {
                        u.isDamage = result < 0;
                        u.val = (byte)Math.Min(255,Math.Abs(result));

                        updates[i] = u;
                        return;
                    }
                }
            }

            updates.Add(update);
        }

        public void recycle()
        {
            // At users 0 the call does nothing. After the last release, the cleared instance is
            // back in the pool and may be handed out again.
            if (this.users > 0)
            {
                this.users--;
                if (this.users == 0)
                {
                    this.reset();
                    buffer.Enqueue(this);
                }
            }
        }
    }
}
