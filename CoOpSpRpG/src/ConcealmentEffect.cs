/*
 * Lowers a ship's visibility by scaling tempVis on each update, with no timer of its own.
 */
using Microsoft.Xna.Framework;


namespace CoOpSpRpG
{
    public class ConcealmentEffect : CloudEffect
    {
        private float signalMult = 1;

        public ConcealmentEffect(float multiplier)
        {
            this.signalMult = multiplier;
            isDebuff = false;
            icon = new Rectangle(136, 1, 32, 32);
        }

        public override ToolTip getTip()
        {
            if (this.tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Concealment";
                tip.setDescription("Your ship is concealed and will be harder to detect.");
                // Shows the raw multiplier rather than a percentage, so 0.5 appears as 0.5.
                tip.addStat("Detection range", signalMult.ToString(), true);
            }
            return tip;
        }

        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            ship.tempVis *= signalMult;
            // Always false, so this class never reports expiry on its own.
            return false;
        }
    }
}
