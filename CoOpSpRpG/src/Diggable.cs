/*
 * Module marking a diggable block, holding the InventoryItemType it yields and a resultTile color;
 * it has no behaviour of its own.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class Diggable : Module
    {
        public InventoryItemType lootType;
        public Color resultTile;
        public Diggable(ModTile[] list)
            : base(list)
        {
            type = ModuleType.diggable;
        }
        public Diggable()
        {
            type = ModuleType.diggable;
        }
    }
}
