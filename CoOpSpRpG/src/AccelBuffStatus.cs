using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Multiplies forward acceleration while active. A modifier below 1 marks it as a debuff.
    /// </summary>
    public class AccelBuffStatus : StatusEffect
    {
        private float mod;
        public AccelBuffStatus(float dur, float modifier)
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
                tip.tip = "Acceleration";
                tip.setDescription("Ship forward acceleration is increased");
                tip.addStat("Multiplier", (mod * 100).ToString() + "%");
            }
            return tip;
        }

        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            // This scales forwardAccel itself rather than a temp field, so it compounds every
            // frame.
            ship.forwardAccel *= mod;
            return maintain(elapsed, ship);
        }
    }
}
