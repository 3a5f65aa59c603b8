/*
 * Twelve-second buff that restores armor pixels one at a time, every 0.2 seconds. repairOne jumps
 * a random distance ahead in the ship's botD pixel array, then steps two at a time until
 * invalidIndex accepts a damaged armor pixel next to a visible one, and sets that pixel's alpha to
 * full. Each repair is published to clients as a SpriteUpdate.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class LatticeRepairEffect : StatusEffect
    {
        float repTimer = 0;
        /// <summary>
        /// The scan position is kept between calls, so each search carries on from the last pixel.
        /// </summary>
        int indexRoller = 0;
        const float repFreq = 0.2f;
        public LatticeRepairEffect()
            : base()
        {
            duration = 12;
            isDebuff = false;
            icon = new Rectangle(34, 1, 32, 32);
        }
        public override ToolTip getTip()
        {
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Repairing armor";
                tip.setDescription("Your nanite lattice microbots are repairing your armor.");
            }
            return tip;
        }
        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            repTimer += elapsed;
            // A long frame can trigger several repairs. For example, 0.5 seconds gives two repairs
            // and leaves 0.1.
            while (repTimer > repFreq)
            {
                repTimer -= repFreq;
                repairOne(ship);
            }
            return maintain(elapsed, ship);
        }

        private bool invalidIndex(Ship ship)
        {
            Color c = ship.botD[indexRoller];
            // Fully opaque pixels need no repair.
            if (c.A == 255)
                return true;
            if (TILEBAG.isAnyArmorTileColor(ref c))
            {
                // Checks the pixels above, right, below and left. Any one with alpha above zero
                // makes the pixel repairable, so a pixel with no visible neighbour is skipped.
                if (indexRoller >= ship.Width && ship.botD[indexRoller - ship.Width].A > 0)
                    return false;
                if (indexRoller < ship.botD.Length - 1 && ship.botD[indexRoller + 1].A > 0)
                    return false;
                if (indexRoller < ship.botD.Length - ship.Width - 1 && ship.botD[indexRoller + ship.Width].A > 0)
                    return false;
                if (indexRoller > 1 && ship.botD[indexRoller - 1].A > 0)
                    return false;
            }
            return true;
        }

        private void repairOne(Ship ship)
        {
            int max = ship.botD.Length;
            // Search budget. A 4096-pixel ship allows 512, and since found grows by 2 per step, at
            // most 256 pixels are tested.
            int checkAmt = max / 8;
            indexRoller += RANDOM.Next(ship.Width);
            if (indexRoller >= max)
                indexRoller = 0;
            int found=0;
            while (found < checkAmt && invalidIndex(ship))
            {
                indexRoller+=2;
                found+=2;
                if (indexRoller >= max)
                    indexRoller = 0;
            }
            
            // If the budget runs out, nothing is repaired on this tick.
            if (found < checkAmt)
            {
                Color c = ship.botD[indexRoller];
                var sp = SpriteUpdate.newPooled();
                // Sends the amount of alpha restored. For example, a pixel with alpha 100 sends
                // 155.
                sp.add(indexRoller, false, false, (byte)(255 - c.A));
                ship.botD[indexRoller].A = 255;
                ship.dataChangedB = true;
                ship.publisher.publishClient(sp);
            }
        }
    }
}
