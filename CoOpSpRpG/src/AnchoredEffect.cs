/*
 * Debuff that pins a ship in place for its one-second duration. Each update forces the ship's
 * temporary speed and turn to zero and ends any boost, then hands the lifetime check to maintain.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class AnchoredEffect : StatusEffect
    {
        TipStatLarge timeStat;
        float strength;
        bool removeNow;
        float maxSpeedMulti;
        public AnchoredEffect()
        {
            isDebuff = true;
            icon = new Rectangle(136, 1, 32, 32);
            duration = 1f;
            maxSpeedMulti = 0;
        }
        public override ToolTip getTip()
        {
            // The tooltip is built on the first request and reused afterwards, so its stat texts
            // show the field values as they were at that moment.
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Anchored";
                tip.setDescription("Your ship is anchored in space");
                tip.addStat("Immobilized", strength.ToString(), true);
                tip.addStat("Siege turrets available", maxSpeedMulti.ToString(), true);
            }
            return tip;
        }
        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            // These values are set to zero rather than scaled, so whatever other effects added to
            // them earlier in the same update is wiped out.
            ship.tempSpeed = 0;
            ship.tempTurn = 0;
            ship.endBoost();
            return maintain(elapsed, ship);
        }
    }
}
