/*
 * Polls the player's state through test, moving through two stages. While stage is 0 it looks for
 * an artifact in the avatar's inventory. From then on it looks for an artifact in slot 0 of any
 * ArtifactActivator on the current ship. test returns true only on the call that moves to stage 1
 * or completes the quest, and false otherwise.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Watches for the first artifact the avatar carries, then explains artifact activators and
    /// completes once the current ship's activator holds an artifact. It keeps no save data: a
    /// reload starts watching again.
    /// </summary>
    public class ArtifactIntroQuest : TriggerEvent
    {
        public ArtifactIntroQuest()
        {
            // name and tracked are not declared in this class. tracked stays false until the first
            // artifact is seen.
            name = "artifact_intro";
            tracked = false;
        }

        /// <summary>
        /// Called repeatedly; elapsed is not read. Each call either advances once or returns false.
        /// </summary>
        public override bool test(float elapsed)
        {
            if (stage == 0)
            {
                if (PLAYER.avatar != null && PLAYER.avatar.inventory != null)
                {
                    // Stops at the first artifact it finds, so later items are not examined.
                    foreach (InventoryItem i in PLAYER.avatar.inventory)
                    {
                        if (i != null && i.type == InventoryItemType.artifact)
                        {
                            // stage, tracked and tip change together, so the next call goes
                            // straight to the ship check.
                            stage = 1;
                            tracked = true;
                            tip = new ToolTip();
                            tip.tip = "Artifacts";
                            tip.setDescription("You found an artifact. Place it in an artifact activator module aboard your ship: while the module has power it turns the artifact into effects on the ship.");
                            return true;
                        }
                    }
                }
                return false;
            }
            // Any null along currentShip, cosm or modules ends the call with false, and the next
            // call tries again.
            if (PLAYER.currentShip != null && PLAYER.currentShip.cosm != null && PLAYER.currentShip.cosm.modules != null)
            {
                foreach (Module m in PLAYER.currentShip.cosm.modules)
                {
                    ArtifactActivator activator = m as ArtifactActivator;
                    // Only slot 0 of an activator's storage counts, so an artifact held in any
                    // other slot does not finish the quest.
                    if (activator != null && activator.storage.inventory != null && activator.storage.inventory[0] != null && activator.storage.inventory[0].type == InventoryItemType.artifact)
                    {
                        // Returns at once, so completeQuest runs once per call even when several
                        // activators hold artifacts.
                        PLAYER.currentGame.completeQuest(this);
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
