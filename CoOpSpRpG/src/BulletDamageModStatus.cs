/*
 * Changes the damage of bullets the ship fires. update only runs the inherited maintain, while
 * onBullet scales each bullet passed to it.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class BulletDamageModStatus : StatusEffect
    {
        private float mod;
        public BulletDamageModStatus(float dur, float modifier)
        {
            this.duration = dur;
            this.mod = modifier;
            this.isDebuff = modifier < 1;
            this.icon = new Rectangle(136, 1, 32, 32);
        }

        public override ToolTip getTip()
        {
            if (this.tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Bullet damage";
                tip.setDescription("Bullet damage intensity modified");
                tip.addStat("Multiplier", (mod * 100).ToString() + "%");
            }
            return tip;
        }

        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            return maintain(elapsed, ship);
        }

        public override bool onBullet(Ship ship, Bullet b)
        {
            // Multiplies rather than assigns, so several such effects compound on one bullet: 1.5
            // and 0.8 give 1.2 times the starting damageMod.
            b.damageMod *= mod;
            return false;
        }
    }
}
