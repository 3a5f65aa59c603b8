/*
 * Power-using module with a one-slot storage that the player opens by activating it. Each time the
 * timer reaches frequency, it checks that slot for an artifact, pays the artifact's cost from
 * stored power and queues the artifact's status effects on the ship. The resulting hasArtifact
 * flag then drives the room animation in animate. When broken it may drop one stored item as
 * cargo.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class ArtifactActivator : PowerUser, Activateable
    {
        /// <summary>
        /// timer counts up to frequency (10) between artifact checks; hasArtifact is recomputed at
        /// each check and read by animate.
        /// </summary>
        float timer = 0;
        bool hasArtifact;
        float frequency = 10;
        public Storage storage = new Storage(1,1,1);

        public ArtifactActivator(ModTile[] list) : base(list)
        {
            type = ModuleType.artifact_activator;
            active = true;
        }
        public ArtifactActivator()
        {
            type = ModuleType.artifact_activator;
            active = true;
        }

        public void activate(Crew crew, MicroCosm cosm, Vector2 target)
        {
            // Only the player's own avatar gets the inventory overlay; other crew activating it
            // see nothing happen.
            if (crew == PLAYER.avatar)
                SCREEN_MANAGER.popupOverlay = new CharacterInventory(PLAYER.avatar, storage, StorageAuthority.full);
        }

        public void trip(ShipActor crew, MicroCosm cosm)
        {
        }

        public override void update(float elapsed)
        {
            timer += elapsed;
            // The timer is zeroed only when the cost is paid, so with too little power the check
            // repeats on every update until power reaches the cost.
            if (timer >= frequency)
            {
                hasArtifact = false;
                List<StatusEffect> newStatus = null;
                if (storage.inventory != null && storage.inventory[0] != null && storage.inventory[0].type == InventoryItemType.artifact)
                {
                    try
                    {
                        // If slot 0 holds something typed as an artifact that is not an
                        // ArtifactItem, item is null and reading cost throws, which the catch
                        // handles by dumping the item.
                        ArtifactItem item = storage.inventory[0] as ArtifactItem;
                        hasArtifact = true;
                        if (currentPower >= item.cost)
                        {
                            currentPower -= item.cost;
                            newStatus = item.getEffects();
                            timer = 0;
                        }
                    }
                    catch
                    {
                        //something happened and we don't know what. Get rid of it to avoid errors.
                        cosm.threadDumpCargo(storage.inventory[0]);
                        storage.inventory[0] = null;
                        hasArtifact = false;
                    }
                }
                if (newStatus != null && cosm != null && cosm.ship != null)
                {
                    foreach (StatStatus s in newStatus)
                    {
                        cosm.ship.newEffects.Enqueue(s);
                    }
                }
            }
        }

        public override void whenBroken(bool shardRemoval = false)
        {
            if (cosm != null && cosm.ship != null && storage != null)
            {
                cosm.announce("-artifact", 1);
                InventoryItem temp = null;
                temp = storage.getSemiRandomItem();
                // An item is dropped only when storage returns one and the 80% roll succeeds.
                if (temp != null && RANDOM.chance(0.8))
                {
                    cosm.ship.threadDumpCargo(temp);
                }
            }
        }

        public string getTip()
        {
            return "Access artifact";
        }

        public void setActiveTiles(MicroCosm cosm)
        {
            foreach (ModTile c in this.tiles)
            {
                if (!c.blocking)
                {
                    c.setTrigger(this);
                }
            }
        }

        //module
        public override void animate(float elapsed)
        {
            if (animation != null)
            {
                ArtifactRoomModuleAnim anim = animation as ArtifactRoomModuleAnim;
                // Calls onActivation whenever an artifact is present and the animation is not
                // marked activated; the flag is cleared below once a check finds no artifact.
                if (hasArtifact && !anim.activated)
                {
                    anim.onActivation();
                }
                if (!hasArtifact)
                {
                    anim.activated = false;
                }
            }
            base.animate(elapsed);
        }
    }
}
