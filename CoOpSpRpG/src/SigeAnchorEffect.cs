/*
 * Anchors the ship and adds flat turret tracking, range and damage bonuses while active; duration
 * starts at 1, and update returns whatever maintain returns.
 */
using System;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class SigeAnchorEffect : StatusEffect
    {
        private TipStatLarge timeStat;
        float strength;
        private bool removeNow;
        private float maxSpeedMulti;
        private float bonusRange = .2f;
        private float bonusTracking = .1f;
        private float bonusDamage = .1f;
        
        public SigeAnchorEffect() 
        {
            isDebuff = false;
            icon = new Rectangle(136, 1, 32, 32);
            this.duration = 1;
            this.maxSpeedMulti = 0;
        }

        public override ToolTip getTip()
        {
            if (this.tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Siege Anchor";
                tip.setDescription("Siege anchor is activated, turret performance increased");
                // Each stat prints the raw added amount, such as 0.1 for damage, not a percentage.
                tip.addStat("Turret Range", bonusRange.ToString(), true);
                tip.addStat("Turret Tracking", bonusTracking.ToString(), true);
                tip.addStat("Turret Damage", bonusDamage.ToString(), true);
            }
            return tip;
        }

        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            ship.tempAnchored = true;
            // tempTurTraverse is the value the tooltip calls tracking.
            ship.tempTurTraverse += bonusTracking;
            ship.tempBulletDuration += bonusRange;
            // Additive on a field that other effects multiply, so order matters: 1 + 0.1 then *1.5
            // gives 1.65, but *1.5 then + 0.1 gives 1.6.
            ship.tempBulletDamageMod += bonusDamage;
            return maintain(elapsed, ship);
        }
    }
}
