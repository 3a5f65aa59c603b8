/*
 * Debuff with a one-second duration that scales the ship's temporary speed by 0.9 and ends any
 * boost on every update. The lifetime check is left to maintain.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class GravitonWebEffect : StatusEffect
    {
        TipStatLarge timeStat;
        float strength;
        bool removeNow;
        float maxSpeedMulti = 1f;
        public GravitonWebEffect(float strength)
        {
            this.strength = strength;
            isDebuff = true;
            icon = new Rectangle(136, 1, 32, 32);
            duration = 1f;
            // Used only by the tooltip. For example, strength 3 gives 0.7.
            maxSpeedMulti = 1f - strength / 10;
        }
        public override ToolTip getTip()
        {
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Graviton web";
                tip.setDescription("Entangled in graviton web, travel drive disabled and top speed lowered");
                tip.addStat("Strength", strength.ToString(), true);
                tip.addStat("Speed multiplier", maxSpeedMulti.ToString(), true);
            }
            return tip;
        }
        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            ship.tempSpeed *= 0.9f;
            // Ending the boost on every update keeps travel drive off for as long as the web
            // lasts.
            ship.endBoost();
            return maintain(elapsed, ship);
        }
    }
}
