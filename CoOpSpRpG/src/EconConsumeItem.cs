/*
 * A nested economy step that drains stock at fixed per-good rates on each update. It saves those
 * rates as a count followed by key and rate pairs.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CoOpSpRpG
{
    public partial class EconomyNode
    {
        /// <summary>
        /// Economy step that uses up goods at fixed rates (units per second, scaled by
        /// masterRateMod), never taking stock below 0.
        /// </summary>
        public class EconConsumeItem : EconomyLogic, EconomyData
        {
            public Dictionary<InventoryItemType, float> consumption = new Dictionary<InventoryItemType, float>();

            public void update(EconomyNode node, float elapsed)
            {
                foreach (KeyValuePair<InventoryItemType, float> c in consumption)
                {
                    float stock;
                    // Goods that are missing from storage are skipped, so a rate never adds a new
                    // key to the stock.
                    if (node.storage.TryGetValue(c.Key, out stock))
                    {
                        // Worked example: with rate 0.5 and elapsed 2, stock 10 drops by 0.5 × 0.5
                        // × 2 = 0.5, to 9.5. A stock of 0.2 would go below zero, so it is clamped
                        // to 0.
                        node.storage[c.Key] = Math.Max(0, stock - c.Value * masterRateMod * elapsed);
                    }
                }
            }

            public void writeData(BinaryWriter w)
            {
                w.Write(consumption.Count);
                foreach (KeyValuePair<InventoryItemType, float> c in consumption)
                {
                    w.Write((uint)c.Key);
                    w.Write(c.Value);
                }
            }

            public void readData(BinaryReader r)
            {
                int count = r.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    InventoryItemType k = (InventoryItemType)r.ReadUInt32();
                    // Loaded rates are merged into the dictionary. Rates that are absent from the
                    // file keep the value the constructor set.
                    consumption[k] = r.ReadSingle();
                }
            }
        }
    }
}
