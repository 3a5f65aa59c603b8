/*
 * Module that offers a generated stack of items to the local player. When activated by the
 * player's avatar, it calls the assigned itemSpawnFunction, places each returned item into a new
 * storage, and opens a take-only inventory overlay. setActiveTiles registers the module as the
 * trigger for each of its non-blocking tiles.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class ItemSpawner : Module, Activateable
    {
        public delegate InventoryItem[] itemListDelegate();
        public itemListDelegate itemSpawnFunction;

        public ItemSpawner(ModTile[] list) : base(list)
        {
            type = ModuleType.item_spawner;
            active = true;
        }
        public ItemSpawner()
        {
            type = ModuleType.item_spawner;
            active = true;
        }
        public void activate(Crew crew, MicroCosm cosm, Vector2 target)
        {
            // Only the local player's avatar gets the overlay; other crew activating the module do
            // nothing.
            if (crew == PLAYER.avatar)
            {
                if (itemSpawnFunction != null)
                {
                    InventoryItem[] items = itemSpawnFunction();
                    if (items != null)
                    {
                        // The storage is sized to the number of returned items, so each item has a
                        // slot. An empty array gives a zero-sized storage, which still opens.
                        Storage loot = new Storage(items.Length, items.Length, 1);

                        foreach (InventoryItem item in items)
                        {
                            loot.placeInFirstSlot(item);
                        }

                        // With takeOnly, the player can remove items but not store their own.
                        SCREEN_MANAGER.popupOverlay = new CharacterInventory(PLAYER.avatar, loot, StorageAuthority.takeOnly);
                    }
                }
            }
        }
        /// <summary>
        /// Tripping the module has no effect.
        /// </summary>
        public void trip(ShipActor crew, MicroCosm cosm)
        {
        }
        public string getTip()
        {
            return "Access cargo";
        }
        public void setActiveTiles(MicroCosm cosm)
        {
            // Only walkable (non-blocking) tiles become triggers, so the player activates the
            // module from the tiles around it.
            foreach (ModTile tile in tiles)
            {
                if (!tile.blocking)
                {
                    tile.setTrigger(this);
                }
            }
        }
    }
}
