using System.IO;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Points the player at the pirate cove, whose shops now trade with them, and completes when
    /// the player boards the cove's home station. The cove is looked up on every tick until the
    /// friendly pirate faction exists.
    /// </summary>
    public class PirateCoveShopping : TriggerEvent
    {
        private FriendlyPirateFaction cove;

        public PirateCoveShopping()
        {
            name = "pirate_cove_shopping";
        }

        public PirateCoveShopping(BinaryReader r)
        {
            name = "pirate_cove_shopping";
            stage = r.ReadUInt32();
        }

        public override void writeData(BinaryWriter w)
        {
            w.Write(stage);
        }

        public override bool test(float elapsed)
        {
            if (cove == null)
            {
                foreach (FactionControllerRev2 fc in PLAYER.currentWorld.factions)
                {
                    if (fc.GetType() == typeof(FriendlyPirateFaction))
                        cove = fc as FriendlyPirateFaction;
                }
                if (cove == null)
                    return false;
            }
            if (tip == null)
            {
                PLAYER.addGreenArrow(name, cove.homeGrid, cove.homeSpot, this);
                tip = new ToolTip();
                tip.tip = "Pirate cove shopping";
                tip.setDescription("The pirates of the cove will trade with you now. Visit their station to see what their shops sell.");
                return true;
            }
            if (PLAYER.currentShip != null && PLAYER.currentShip.id == cove.homeID)
            {
                PLAYER.currentGame.completeQuest(this);
                return true;
            }
            return false;
        }
    }
}
