/*
 * Scales a ship's forward speed stat by a fixed multiplier over a set duration; update returns
 * whatever the inherited maintain returns.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class AccelBuffStatus : StatusEffect
    {
        private float mod;
        public AccelBuffStatus(float dur, float modifier)
        {
            this.duration = dur;
            this.mod = modifier;
            // Any multiplier below 1 marks it a debuff: 0.8 lowers tempSpeed, while 1.25 raises it
            // and shows as 125% in the tooltip.
            this.isDebuff = modifier < 1;
            this.icon = new Rectangle(136, 1, 32, 32);
        }

        public override ToolTip getTip()
        {
            if (this.tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Acceleration";
                tip.setDescription("Ship forward acceleration is increased");
                tip.addStat("Multiplier", (mod * 100).ToString() + "%");
            }
            return tip;
        }

        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            // Through tempSpeed, which is reset each frame, so the scaling does not compound.
            ship.tempSpeed *= mod;
            return maintain(elapsed, ship);
        }
    }
}
