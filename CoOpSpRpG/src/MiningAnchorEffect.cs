/*
 * Anchors the ship and raises ore yield while active; the constructor sets duration to 1, and
 * update returns whatever maintain returns.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class MiningAnchorEffect : StatusEffect
    {
        private TipStatLarge timeStat;
        float strength;
        private bool removeNow;
        private float maxSpeedMulti;
        private float bonusYield = .2f;

        public MiningAnchorEffect() 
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
                tip.tip = "Mining Anchor";
                tip.setDescription("Mining anchor is activated, ore yield increased");
                // Shows the flat 0.2 that update adds, not a percentage.
                tip.addStat("Ore yield", bonusYield.ToString(), true);
            }
            return tip;
        }

        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            // Additive, so two anchors would add 0.4 to tempOreYield.
            ship.tempOreYield += bonusYield;
            // Set to true on every update; nothing here clears it.
            ship.tempAnchored = true;
            return maintain(elapsed, ship);
        }
    }
}
