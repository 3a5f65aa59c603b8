using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// The world's register of economy nodes. Each reported node is indexed by id, by grid, and by
    /// the goods it sells (supply, from its sales prices) and buys (demand, from its offer
    /// prices). `update` ticks every node; `writeData`/`loadData` persist them with the grids
    /// already economy-generated.
    /// </summary>
    public class Economy
    {
        public List<EconomyNode> nodes = new List<EconomyNode>();
        public Dictionary<ulong, EconomyNode> allNodes = new Dictionary<ulong, EconomyNode>();
        public Dictionary<Point, List<EconomyNode>> nodeMap = new Dictionary<Point, List<EconomyNode>>();
        public Dictionary<InventoryItemType, List<EconomyNode>> supply = new Dictionary<InventoryItemType, List<EconomyNode>>();
        public Dictionary<InventoryItemType, List<EconomyNode>> demand = new Dictionary<InventoryItemType, List<EconomyNode>>();
        /// <summary>
        /// Grids whose stations have been generated.
        /// </summary>
        public HashSet<Point> generated = new HashSet<Point>();

        private const uint version = 0;

        /// <summary>
        /// Interest tags of the tier one stations that "econ_random" may become.
        /// </summary>
        private static readonly string[] t1Nodes = new string[] {
            "econ_trade_1",
            "econ_farm_1",
            "econ_iron_mine_1",
            "econ_gold_mine_1",
            "econ_titanium_mine_1",
            "econ_smelter_1",
            "econ_alloy_smelter_1",
            "econ_refinery_1",
            "econ_parts_factory_1",
            "econ_materials_factory_1",
            "econ_materials_lab_1",
            "econ_electronics_lab_1",
        };

        public static string getRandomT1Node()
        {
            return t1Nodes[RANDOM.Next(t1Nodes.Length)];
        }

        /// <summary>
        /// Registers a node. A node reported again under the same id replaces the earlier one.
        /// </summary>
        public void report(EconomyNode node)
        {
            EconomyNode old;
            if (allNodes.TryGetValue(node.id, out old))
                purge(old);
            allNodes[node.id] = node;
            nodes.Add(node);
            addTo(nodeMap, node.grid, node);
            foreach (InventoryItemType t in node.salesPrices.Keys)
                addTo(supply, t, node);
            foreach (InventoryItemType t in node.offerPrices.Keys)
                addTo(demand, t, node);
        }

        public void purge(EconomyNode node)
        {
            allNodes.Remove(node.id);
            nodes.Remove(node);
            removeFrom(nodeMap, node.grid, node);
            foreach (InventoryItemType t in node.salesPrices.Keys)
                removeFrom(supply, t, node);
            foreach (InventoryItemType t in node.offerPrices.Keys)
                removeFrom(demand, t, node);
        }

        private static void addTo<T>(Dictionary<T, List<EconomyNode>> map, T key, EconomyNode node)
        {
            List<EconomyNode> list;
            if (!map.TryGetValue(key, out list))
            {
                list = new List<EconomyNode>();
                map[key] = list;
            }
            list.Add(node);
        }

        private static void removeFrom<T>(Dictionary<T, List<EconomyNode>> map, T key, EconomyNode node)
        {
            List<EconomyNode> list;
            if (map.TryGetValue(key, out list))
            {
                list.Remove(node);
                if (list.Count == 0)
                    map.Remove(key);
            }
        }

        public void update(float elapsed)
        {
            foreach (EconomyNode node in nodes)
                node.update(elapsed);
        }

        /// <summary>
        /// Each node is written as its id and type, which EconomyNode.writeData leaves out, then its
        /// own data.
        /// </summary>
        public void writeData(BinaryWriter w)
        {
            w.Write(version);
            w.Write(nodes.Count);
            foreach (EconomyNode node in nodes)
            {
                w.Write(node.id);
                w.Write((UInt32)node.type);
                node.writeData(w);
            }
            w.Write(generated.Count);
            foreach (Point p in generated)
            {
                w.Write(p.X);
                w.Write(p.Y);
            }
        }

        public void loadData(byte[] data)
        {
            using (MemoryStream s = new MemoryStream(data))
            {
                using (BinaryReader r = new BinaryReader(s))
                {
                    if (r.ReadUInt32() != version) { return; }
                    int count = r.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        ulong id = r.ReadUInt64();
                        EconomyNode node = new EconomyNode((EconomicStationType)r.ReadUInt32());
                        node.id = id;
                        node.readData(r);
                        report(node);
                    }
                    count = r.ReadInt32();
                    for (int i = 0; i < count; i++)
                        generated.Add(new Point(r.ReadInt32(), r.ReadInt32()));
                }
            }
        }
    }
}
