/*
 * A station module that, when activated through a walkable tile, opens a trade overlay for the
 * world economy node matching the player's current ship. If the ship is not such a node, it does
 * nothing. It finds the deposit ship the same way SpecialtyShop does.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class TradeDepot : Module, Activateable
    {
        public TradeDepot(ModTile[] list) : base(list)
        {
            this.type = ModuleType.trade_depot;

            this.active = true;
        }

        public TradeDepot()
        {
            this.type = ModuleType.trade_depot;

            this.active = true;
        }

        #region Activateable implementations

        public void activate(Crew crew, MicroCosm cosm, Vector2 target)
        {
            EconomyNode node;

            if (PLAYER.currentShip != null && PLAYER.currentWorld != null && PLAYER.currentWorld.economy.allNodes.TryGetValue(PLAYER.currentShip.id, out node))
            {
                // Deposit is the first docked ship whose ownership history contains the player
                // faction; it is searched only when the player has a team and is null otherwise.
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

                        // Needed because the inner break only exits the owner loop.
                        if (deposit != null)
                            break;
                    }
                }

                SCREEN_MANAGER.popupOverlay = new TradeOverlay(node, deposit);
            }
        }

        public void trip(ShipActor crew, MicroCosm cosm)
        {
        }

        public string getTip()
        {
            return "Trade with station";
        }

        #endregion

        public void setActiveTiles(MicroCosm cosm)
        {
            foreach (ModTile tile in this.tiles)
            {
                // Blocking tiles are never made triggers.
                if (!tile.blocking)
                    tile.setTrigger(this);
            }
        }
    }
}
