using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public partial class EconomyNode
    {
        /// <summary>
        /// Economy step that trades: it lists the sold goods in stock as wares and offers to buy
        /// the purchased goods up to capacity, and sets both prices from how full the node's stock
        /// is: a full stock sells and buys cheap, an empty one dear. The node pays more for critical
        /// inputs running low and sells its own produced goods cheaper.
        /// </summary>
        public class EconTradeGoods : EconomyLogic, EconomyData, EconomySales
        {
            public InventoryItemType[] purchased = new InventoryItemType[0];
            public InventoryItemType[] sold = new InventoryItemType[0];
            public List<InventoryItemType> produced = new List<InventoryItemType>();
            public List<InventoryItemType> critical = new List<InventoryItemType>();

            /// <summary>
            /// Stock as a share of capacity, 0 to 1.
            /// </summary>
            static float fill(EconomyNode node, InventoryItemType t)
            {
                float stock;
                int cap;
                if (!node.storage.TryGetValue(t, out stock) || !node.capacity.TryGetValue(t, out cap) || cap <= 0)
                    return 0;
                return MathHelper.Clamp(stock / cap, 0, 1);
            }

            public void update(EconomyNode node, float elapsed)
            {
                foreach (InventoryItemType t in sold)
                {
                    uint value;
                    if (ITEMBAG.defaultValues.TryGetValue(t, out value))
                        node.salesPrices[t] = value * priceMult(node, t);
                }
                foreach (InventoryItemType t in purchased)
                {
                    uint value;
                    if (ITEMBAG.defaultValues.TryGetValue(t, out value))
                    {
                        // The node pays less than it asks for the same good, so nothing can be
                        // bought from it and sold straight back at a profit.
                        float offer = value * priceMult(node, t) * 0.8f;
                        if (critical.Contains(t))
                            offer += value * 0.25f * (1f - fill(node, t));
                        node.offerPrices[t] = offer;
                    }
                }
            }

            /// <summary>
            /// 1.5 times the default value with no stock down to 0.5 times when full; produced
            /// goods 20% less.
            /// </summary>
            float priceMult(EconomyNode node, InventoryItemType t)
            {
                float mult = 1.5f - fill(node, t);
                if (produced.Contains(t))
                    mult *= 0.8f;
                return mult;
            }

            public void listWares(EconomyNode node, Dictionary<InventoryItem, int> inventory, Dictionary<InventoryItem, float> price)
            {
                foreach (InventoryItemType t in sold)
                {
                    float stock;
                    float p;
                    if (node.storage.TryGetValue(t, out stock) && stock >= 1 && node.salesPrices.TryGetValue(t, out p))
                    {
                        InventoryItem item = new InventoryItem(t);
                        inventory[item] = (int)stock;
                        price[item] = p;
                    }
                }
            }

            public void listOffers(EconomyNode node, Dictionary<InventoryItemType, float> storageSpace, Dictionary<InventoryItemType, float> offerPrice, List<InventoryItemType> tradedItemTypes)
            {
                foreach (InventoryItemType t in purchased)
                {
                    float stock;
                    int cap;
                    float p;
                    if (node.capacity.TryGetValue(t, out cap) && node.offerPrices.TryGetValue(t, out p))
                    {
                        node.storage.TryGetValue(t, out stock);
                        storageSpace[t] = Math.Max(0, cap - stock);
                        offerPrice[t] = p;
                        tradedItemTypes.Add(t);
                    }
                }
            }

            public void writeData(BinaryWriter w)
            {
                writeTypes(w, purchased);
                writeTypes(w, sold);
            }

            public void readData(BinaryReader r)
            {
                purchased = readTypes(r);
                sold = readTypes(r);
            }

            static void writeTypes(BinaryWriter w, InventoryItemType[] types)
            {
                w.Write(types.Length);
                foreach (InventoryItemType t in types)
                    w.Write((uint)t);
            }

            static InventoryItemType[] readTypes(BinaryReader r)
            {
                InventoryItemType[] types = new InventoryItemType[r.ReadInt32()];
                for (int i = 0; i < types.Length; i++)
                    types[i] = (InventoryItemType)r.ReadUInt32();
                return types;
            }
        }
    }
}
