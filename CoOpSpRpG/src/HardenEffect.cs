/*
 * Scales a ship's armor, shield and overall hardness over a set duration; update returns whatever
 * the inherited maintain returns. The three ratios act independently, so passing 1 for any of them
 * leaves that value unchanged.
 */
using Microsoft.Xna.Framework;
namespace CoOpSpRpG
{
    /// <summary>
    /// Scales damage received. A ratio below 1 means less damage, and the constructor flags any
    /// ratio above 1 as a debuff.
    /// </summary>
    public class HardenEffect : StatusEffect
    {
        private float shield;
        private float armor;
        private float all;

        public HardenEffect(float dur, float shieldRatio, float armorRatio, float allRatio)
        {
            this.duration = dur;
            this.shield = shieldRatio;
            this.armor = armorRatio;
            this.all = allRatio;
            // isDebuff is set when any ratio is above 1.
            isDebuff = shield > 1 || armor > 1 || all > 1;
            this.icon = new Rectangle(102, 1, 32, 32);
        }

        public override ToolTip getTip()
        {
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Hardened";
                tip.setDescription("You are taking less damage temporarily.");
                // Ratios are shown as damage received, so armorRatio 0.5 appears as 50%.
                tip.addStat("Armor damage received", ((this.armor) * 100) + "%");
                tip.addStat("Shields damage received", ((this.shield) * 100) + "%");
                tip.addStat("All damage received", ((this.all) * 100) + "%");
            }
            return tip;
        }

        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            // All three are multiplied into the temp values, so two effects at armor 0.5 leave
            // tempArmorHardness at 0.25 times its starting value.
            ship.tempArmorHardness *= armor;
            ship.tempShieldHardness *= shield;
            ship.tempHardness *= all;
            return maintain(elapsed, ship);
        }
    }
}
