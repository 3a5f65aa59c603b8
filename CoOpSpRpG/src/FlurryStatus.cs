/*
 * Buff that adds 0.1 to the ship's tempFireRate on every update until maintain ends it.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class FlurryStatus : StatusEffect
    {
        public FlurryStatus(float d, bool hotSwap)
            : base()
        {
            // A hot swap doubles the given duration, so 5 becomes 10.
            if (hotSwap)
                duration = d * 2;
            else duration = d;
            isDebuff = false;
            icon = new Rectangle(102, 1, 32, 32);
        }
        public override ToolTip getTip()
        {
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Flurry";
                tip.setDescription("Fire rate of all turrets increased. Buffs stack additively.");
                tip.addStat("Multiplier", "110%", true);
            }
            return tip;
        }
        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            // The bonus is added, not multiplied, so two active Flurry effects give 0.2.
            ship.tempFireRate += 0.1f;
            return maintain(elapsed, ship);
        }
    }
}
