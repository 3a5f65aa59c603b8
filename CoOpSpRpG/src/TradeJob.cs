/*
 * Describes a trade run: product, quality, buy and sell prices, source and destination nodes,
 * collected flag.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public struct TradeJob
    {
        public InventoryItemType product;
        public float quality;
        public bool collected;
        public EconomyNode source;
        public EconomyNode destination;
        public float buyPrice;
        public float sellPrice;
    }
}
