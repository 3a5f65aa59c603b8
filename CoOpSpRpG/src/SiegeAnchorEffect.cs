/*
 * Anchors the ship and adds flat accuracy and bullet-lifetime bonuses while active; the
 * constructor sets duration to 1, and update returns whatever maintain returns.
 */
using System;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class SiegeAnchorEffect : StatusEffect
    {
        private TipStatLarge timeStat;
        float strength;
        private bool removeNow;
        private float maxSpeedMulti;
        private float bonusRange = .2f;
        private float bonusAccuracy = .2f;
  
        
        public SiegeAnchorEffect() 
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
                tip.setDescription("Siege anchor is activated, gun performance increased");
                // Shows the raw 0.2 that update adds to tempBulletDuration.
                tip.addStat("Bonus Range", bonusRange.ToString(), true);
            }
            return tip;
        }

        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            // Both bonuses are added, not multiplied, so the result depends on whether multiplying
            // effects ran earlier in the frame: 1 + 0.2 then *1.5 gives 1.8, while *1.5 then + 0.2
            // gives 1.7.
            ship.tempGunAccuracy += bonusAccuracy;
            ship.tempBulletDuration += bonusRange;
            ship.tempAnchored = true;
            return maintain(elapsed, ship);
        }
    }
}
