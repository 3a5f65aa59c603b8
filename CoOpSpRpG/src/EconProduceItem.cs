/*
 * Turns a node's stored inputs into outputs on each economy tick, and saves its rate tables in
 * binary. update scales the per-second rates by elapsed time, masterRateMod and the crew
 * multiplier from EconCrewProductionMult.of. It finds the smallest share that input stock and
 * output room allow, then takes inputs from node.storage and adds outputs to it. writeData and
 * readData must use the same order, production before consumption.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CoOpSpRpG
{
    public partial class EconomyNode
    {
        /// <summary>
        /// Economy step that turns inputs into outputs: each second (scaled by masterRateMod and
        /// the crew multiplier) it makes production units while using consumption units. It runs
        /// only as far as every input is in stock and every output has room.
        /// </summary>
        public class EconProduceItem : EconomyLogic, EconomyData
        {
            public Dictionary<InventoryItemType, float> production = new Dictionary<InventoryItemType, float>();
            public Dictionary<InventoryItemType, float> consumption = new Dictionary<InventoryItemType, float>();

            public void update(EconomyNode node, float elapsed)
            {
                // The share of a full step that can run: 1 unless an input runs short or an output
                // runs out of room.
                float step = masterRateMod * elapsed * EconCrewProductionMult.of(node);
                // Example at step 1: an input used at 2 with stock 1 gives share 0.5, and an
                // output made at 1 with cap 10 and stock 9.8 gives share 0.2. So 0.4 input is used
                // and 0.2 output is made.
                float share = 1f;
                foreach (KeyValuePair<InventoryItemType, float> c in consumption)
                {
                    float stock;
                    // A missing input leaves stock at 0, so share becomes 0 and the whole tick is
                    // skipped.
                    node.storage.TryGetValue(c.Key, out stock);
                    float need = c.Value * step;
                    if (need > 0)
                        share = Math.Min(share, stock / need);
                }
                foreach (KeyValuePair<InventoryItemType, float> p in production)
                {
                    float stock;
                    node.storage.TryGetValue(p.Key, out stock);
                    int cap;
                    // An output with no capacity entry has no room. Stock above capacity gives
                    // negative room. Either one stops the tick.
                    float room = node.capacity.TryGetValue(p.Key, out cap) ? cap - stock : 0;
                    float make = p.Value * step;
                    if (make > 0)
                        share = Math.Min(share, room / make);
                }
                if (share <= 0)
                    return;
                foreach (KeyValuePair<InventoryItemType, float> c in consumption)
                {
                    // Max clamps the new stock at zero.
                    node.storage[c.Key] = Math.Max(0, node.storage[c.Key] - c.Value * step * share);
                }
                foreach (KeyValuePair<InventoryItemType, float> p in production)
                {
                    node.storage[p.Key] = node.storage[p.Key] + p.Value * step * share;
                }
            }

            public void writeData(BinaryWriter w)
            {
                writeRates(w, production);
                writeRates(w, consumption);
            }

            public void readData(BinaryReader r)
            {
                readRates(r, production);
                readRates(r, consumption);
            }

            /// <summary>
            /// Writes the entry count, then each key as a uint and its rate as a float.
            /// </summary>
            static void writeRates(BinaryWriter w, Dictionary<InventoryItemType, float> rates)
            {
                w.Write(rates.Count);
                foreach (KeyValuePair<InventoryItemType, float> c in rates)
                {
                    w.Write((uint)c.Key);
                    w.Write(c.Value);
                }
            }

            /// <summary>
            /// Reads into the existing dictionary, so entries that are not in the data stay as they
            /// were.
            /// </summary>
            static void readRates(BinaryReader r, Dictionary<InventoryItemType, float> rates)
            {
                int count = r.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    InventoryItemType k = (InventoryItemType)r.ReadUInt32();
                    rates[k] = r.ReadSingle();
                }
            }
        }
    }
}
