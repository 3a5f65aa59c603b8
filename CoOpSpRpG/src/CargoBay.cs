/*
 * Storage module that crew open as an inventory, that spills its contents when broken, and that
 * can periodically push an ore-yield bonus onto its ship. Only the player's avatar gets the
 * inventory popup. On the home-base ship, that popup is built without this bay's storage.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class CargoBay : Module, Activateable
    {
        public Storage storage;
        public float miningBonus = 0;
        float timer;
        float frequency = 10;
        public CargoBay(ModTile[] list)
            : base(list)
        {
            type = ModuleType.cargo_bay;
            active = true;
        }
        public CargoBay()
        {
            type = ModuleType.cargo_bay;
            active = true;
        }
        public void activate(Crew crew, MicroCosm cosm, Vector2 target)
        {
            if (crew == PLAYER.avatar)
            {
                if (PLAYER.currentGame != null && PLAYER.currentGame.homeBaseId == PLAYER.currentShip.id)
                {
                    SCREEN_MANAGER.popupOverlay = new CharacterInventory(PLAYER.avatar, StorageAuthority.full, true);
                }
                else
                {
                    SCREEN_MANAGER.popupOverlay = new CharacterInventory(PLAYER.avatar, this.storage, StorageAuthority.full);
                }
            }
        }
        public void trip(ShipActor crew, MicroCosm cosm)
        {
        }
        public override void whenBroken(bool shardRemoval)
        {
            //put it's contents somewhere
            if (cosm != null && cosm.ship != null && this.storage != null)
            {
                cosm.announce("-cargo bay");
                InventoryItem loser = null;
                loser = storage.getSemiRandomItem();
                int countr = 0;
                // Empties storage one item at a time until getSemiRandomItem returns null; each
                // item is dumped unless RANDOM.Next(5) returns 0.
                while (loser != null)
                {
                    if (RANDOM.Next(5) > 0)
                    {
                        cosm.ship.threadDumpCargo(loser);
                    }
                    loser = storage.getSemiRandomItem();
                    countr++;
                }
                // Crew are alerted only when more than one item was pulled.
                if (countr > 1)
                {
                    foreach (Crew cr in cosm.crew.Values)
                    {
                        cr.interiorAlerts.Enqueue(CrewInteriorAlert.cargo_lost);
                    }
                }
            }
        }
        public string getTip()
        {
            return "Access cargo";
        }
        /// <summary>
        /// Every non-blocking tile triggers this bay.
        /// </summary>
        public void setActiveTiles(MicroCosm cosm)
        {
            foreach (ModTile t in tiles)
            {
                if (!t.blocking)
                {
                    t.setTrigger(this);
                }
            }
        }

        /// <summary>
        /// With a nonzero miningBonus, every frequency seconds (10) a StatStatus lasting that long,
        /// with tempOreYield set to the bonus, is queued on the ship. A zero bonus leaves the timer
        /// idle.
        /// </summary>
        public override void animate(float elapsed)
        {
            if (miningBonus != 0)
            {
                timer += elapsed;
                if (timer >= frequency)
                {
                    timer = 0;
                    StatStatus refresh = new StatStatus(frequency);
                    refresh.tempOreYield = miningBonus;
                    cosm.ship.newEffects.Enqueue(refresh);
                }
            }
        }
    }
}
