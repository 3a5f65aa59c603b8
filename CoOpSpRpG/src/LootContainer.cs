/*
 * Defines what a loot holder exposes: adding items, counting by type, research lookup.
 */
namespace CoOpSpRpG
{
    public interface LootContainer
    {
        void addLoot(InventoryItem i);
        int countItemByType(InventoryItemType type);
        bool hasResearch(uint id);

    }
}
