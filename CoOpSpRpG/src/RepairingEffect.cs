/*
 * Buff that repairs one pixel per tick at pixPerSec for a set time, restoring full alpha on both
 * the botD and topD layers of the chosen pixel. repairOne jumps a random distance ahead, then
 * steps two at a time until invalidIndex accepts a pixel. Each repair goes out as one SpriteUpdate
 * that can cover both layers.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class RepairingEffect : StatusEffect
    {
        float repTimer = 0;
        int indexRoller = 0;
        float repFreq = 0.2f;
        public RepairingEffect(float dur, float pixPerSec)
            : base()
        {
            duration = dur;
            isDebuff = false;
            icon = new Rectangle(34, 1, 32, 32);
            // For example, 5 pixels per second gives 0.2 seconds per tick. With pixPerSec 0 the
            // interval is infinite, so nothing is ever repaired.
            repFreq = 1f / pixPerSec;
        }
        public override ToolTip getTip()
        {
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Repairing";
                tip.setDescription("Your ship is being repaired over time.");
            }
            return tip;
        }
        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            repTimer += elapsed;
            while (repTimer > repFreq)
            {
                repTimer -= repFreq;
                repairOne(ship);
            }
            return maintain(elapsed, ship);
        }

        private bool invalidIndex(Ship ship)
        {
            Color d = ship.botD[indexRoller];
            // A pixel with zero red, green and blue is treated as empty.
            if ((int)d.R + (int)d.G + (int)d.B == 0)
                return true;
            // A pixel that is fully opaque on both layers has nothing to repair.
            if (d.A == 255 && ship.topD[indexRoller].A == 255)
                return true;
            // The pixel also needs at least one visible botD neighbour above, right, below or
            // left.
            if (indexRoller >= ship.Width && ship.botD[indexRoller - ship.Width].A > 0)
                return false;
            if (indexRoller < ship.botD.Length - 1 && ship.botD[indexRoller + 1].A > 0)
                return false;
            if (indexRoller < ship.botD.Length - ship.Width - 1 && ship.botD[indexRoller + ship.Width].A > 0)
                return false;
            if (indexRoller > 1 && ship.botD[indexRoller - 1].A > 0)
                return false;
            return true;
        }

        private void repairOne(Ship ship)
        {
            int max = ship.botD.Length;
            int checkAmt = max / 8;
            // Since indexRoller persists, each search starts from where the last one stopped, plus
            // a random offset below the ship's width.
            indexRoller += RANDOM.Next(ship.Width);
            if (indexRoller >= max)
                indexRoller = 0;
            int found = 0;
            while (found < checkAmt && invalidIndex(ship))
            {
                indexRoller += 2;
                found += 2;
                if (indexRoller >= max)
                    indexRoller = 0;
            }

            // If the budget of botD length divided by 8 runs out, nothing is repaired on this
            // tick.
            if (found < checkAmt)
            {
                Color d = ship.topD[indexRoller];
                Color c = ship.botD[indexRoller];
                var sp = SpriteUpdate.newPooled();
                // Each layer is repaired only if it is below full alpha, and each sets its own
                // change flag. The entry carries the amount restored, so an alpha of 100 sends
                // 155.
                if (c.A != 255)
                {
                    sp.add(indexRoller, false, false, (byte)(255 - c.A));
                    ship.botD[indexRoller].A = 255;
                    ship.dataChangedB = true;
                }
                if (d.A != 255)
                {
                    sp.add(indexRoller, true, false, (byte)(255 - d.A));
                    ship.topD[indexRoller].A = 255;
                    ship.dataChangedT = true;
                }
                // This is reached only after invalidIndex returned false, so at least one layer
                // was below full alpha and the update is never empty.
                ship.publisher.publishClient(sp);
            }
        }
    }
}
