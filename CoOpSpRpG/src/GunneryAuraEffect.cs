/*
 * Timed gunnery aura that scales turret reload and fire rate and adds a double-shot chance on each
 * update. When the timer drops below zero it enqueues itself into the static buffer and returns
 * true, and reset restores its values for reuse.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class GunneryAuraEffect : StatusEffect
    {
        public static Queue<GunneryAuraEffect> buffer = new Queue<GunneryAuraEffect>();
        private float reload;
        private float rate;
        private float shot;
        private bool triggered = false;

        public GunneryAuraEffect(float duration, float reloadRate, float fireRate, float doublshot)
        {
            this.timer = duration;
            this.reload = reloadRate;
            this.rate = fireRate;
            this.shot = doublshot;
            this.isDebuff = false;
            this.icon = new Rectangle(136, 1, 32, 32);
        }

        public void reset(float duration, float reloadRate, float fireRate, float doublshot)
        {
            this.triggered = false;
            this.timer = duration;
            this.reload = reloadRate;
            this.rate = fireRate;
            this.shot = doublshot;
            this.tip = null;
        }

        public override ToolTip getTip()
        {
            if (this.tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Gunnery command";
                tip.setDescription("Improved gunnery performance");
                if (this.reload > 1) tip.addStat("Reload rate", "*" + (reload * 100).ToString() + "%", false);
                if (this.rate > 1) tip.addStat("Fire rate", "*" + (rate * 100).ToString() + "%", false);
                // Double shot is a flat addition, so it is listed with + when above 0: 0.15 shows
                // as +15%.
                if (this.shot > 0) tip.addStat("double shot", "+" + (shot * 100).ToString() + "%", false);
            }
            return tip;
        }

        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            timer -= elapsed;
            if (timer < 0)
            {
                buffer.Enqueue(this);
                return true;
            }
            // Reload and fire rate multiply, so they compound with other scaling effects;
            // tempDoubleShot is summed, so two 0.15 auras give 0.3.
            ship.tempTurReload *= reload;
            ship.tempFireRate *= rate;
            ship.tempDoubleShot += shot;
            return false;
        }
    }
}
