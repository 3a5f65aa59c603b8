/*
 * A module that opens a trade overlay when crew activate it through one of its walkable tiles,
 * with stock chosen by where the player's ship is. If the ship is an economy node of the current
 * world, the stock is generated from that node. At the home base it is a fixed starter set. In a
 * BattleSessionG session it is the shop storage of a challenge holding the ship. The first case
 * that applies is used.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class SpecialtyShop : Module, Activateable
    {
        /// <summary>
        /// lootType and quantity are handed to the node's getShopStorage to build the stock.
        /// </summary>
        public LootTableType lootType;

        public int quantity;

        public SpecialtyShop(ModTile[] list) : base(list)
        {
            this.type = ModuleType.specialty_shop;

            this.active = true;
        }

        public SpecialtyShop()
        {
            this.type = ModuleType.specialty_shop;

            this.active = true;
        }

        #region Activateable implementations

        public void activate(Crew crew, MicroCosm cosm, Vector2 target)
        {
            EconomyNode node;

            if (PLAYER.currentShip != null && PLAYER.currentWorld != null && PLAYER.currentWorld.economy.allNodes.TryGetValue(PLAYER.currentShip.id, out node))
            {
                // Deposit is the first docked ship with the player faction anywhere in its
                // ownership history; it is searched only when the player has a team and stays null
                // otherwise.
                Ship deposit = null;

                if (PLAYER.currentTeam != null)
                {
                    foreach (Ship dock in PLAYER.currentShip.docked)
                    {
                        foreach (UInt64 owner in dock.ownershipHistory)
                        {
                            if (owner == CONFIG.playerFaction)
                            {
                                deposit = dock;
                                break;
                            }
                        }

                        // The inner break only leaves the owner loop, so this check is what ends
                        // the ship search.
                        if (deposit != null)
                            break;
                    }
                }

                SCREEN_MANAGER.popupOverlay = new TradeOverlay(node.getShopStorage(lootType, quantity), deposit);
            }
            else if (PLAYER.currentShip != null && PLAYER.currentGame != null && PLAYER.currentShip.id == PLAYER.currentGame.homeBaseId)
            {
                // Home-base stock: a RepairGun, Extinguisher and Digger, three small-ammo
                // consumables and three 100-unit grey goo stacks.
                Storage test = new Storage(24, 6, 4);

                test.addLoot(new RepairGun());
                test.addLoot(new Extinguisher());
                test.addLoot(new Digger());

                test.addLoot(new Consumable(ConsumableType.SMALL_AMMO));
                test.addLoot(new Consumable(ConsumableType.SMALL_AMMO));
                test.addLoot(new Consumable(ConsumableType.SMALL_AMMO));

                InventoryItem i = new InventoryItem(InventoryItemType.grey_goo);
                i.stackSize = 100;
                test.addLoot(i);
                i = new InventoryItem(InventoryItemType.grey_goo);
                i.stackSize = 100;
                test.addLoot(i);
                i = new InventoryItem(InventoryItemType.grey_goo);
                i.stackSize = 100;
                test.addLoot(i);

                SCREEN_MANAGER.popupOverlay = new TradeOverlay(test, null);
            }
            else if (PLAYER.currentSession.GetType() == typeof(BattleSessionG))
            {
                // Each challenge whose stations include the current ship and that has shop storage
                // replaces the overlay, so the last such challenge wins; with no match the overlay
                // is left unchanged.
                foreach(GauntletChallengeRev2 chall in (PLAYER.currentSession as BattleSessionG).challenges)
                {
                    if(chall.stations.Contains(PLAYER.currentShip))
                    {
                        if (chall.shopStorage != null)
                        {
                            SCREEN_MANAGER.popupOverlay = new TradeOverlay(chall.shopStorage, null);
                        }
                    }
                }
            }
        }

        public void trip(ShipActor crew, MicroCosm cosm)
        {
        }

        public string getTip()
        {
            return "Trade with shop";
        }

        #endregion

        public void setActiveTiles(MicroCosm cosm)
        {
            foreach (ModTile tile in this.tiles)
            {
                // Only non-blocking tiles get this module as their trigger; blocking tiles never
                // activate it.
                if (!tile.blocking)
                    tile.setTrigger(this);
            }
        }
    }
}
