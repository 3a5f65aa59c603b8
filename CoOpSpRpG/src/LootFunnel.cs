/*
 * Passes each item given to addLoot straight to the MicroCosm's threadDumpCargo and keeps none
 * itself.
 */
using System;

namespace CoOpSpRpG
{
    public class LootFunnel : LootContainer
    {
        MicroCosm c;

        public LootFunnel(MicroCosm cosm)
        {
            c = cosm;
        }

        public void addLoot(InventoryItem i)
        {
            c.threadDumpCargo(i);
        }

        /// <summary>
        /// Nothing is held here, so counts are always zero.
        /// </summary>
        public int countItemByType(InventoryItemType type)
        {
            return 0;
        }

        public bool hasResearch(UInt32 id)
        {
            return false;
        }
    }
}
