/*
 * Buff that adds its chance to the ship's tempDoubleShot on every update until maintain ends it.
 * The tooltip describes this as a chance for each bullet fired to fire again for free.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class DoubleShotStatus : StatusEffect
    {
        float chance;
        public DoubleShotStatus(float dur, float dodgeChance)
            : base()
        {
            duration = dur;
            // The constructor's dodgeChance argument is the double-shot chance stored here.
            chance = dodgeChance;
            isDebuff = false;
            icon = new Rectangle(68, 1, 32, 32);
        }

        public override ToolTip getTip()
        {
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Micro inversion field";
                tip.setDescription("Every bullet fired has a chance to fire again for free");
                // Shown as a percentage, so 0.15 becomes "15%".
                tip.addStat("Chance", (chance * 100).ToString() + "%", true);
            }
            return tip;
        }

        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            ship.tempDoubleShot += chance;
            return maintain(elapsed, ship);
        }
    }
}
