/*
 * Timed evasion buff that adds its dodge chance to the ship on each update and sets the ship's
 * visual-effect flag while running. On expiry it enqueues itself into the static buffer, and reset
 * refreshes timer, chance and tooltip for reuse.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
namespace CoOpSpRpG
{
    public class DodgeChanceStatus : StatusEffect
    {
        public static Queue<DodgeChanceStatus> buffer = new Queue<DodgeChanceStatus>();

        float chance;

        public DodgeChanceStatus(float duration, float dodgeChance)
        {
            this.timer = duration;
            chance = dodgeChance;
            this.isDebuff = false;
            this.icon = new Rectangle(170, 1, 32, 32);
        }

        public void reset(float duration, float dodgeChance)
        {
            this.timer = duration;
            chance = dodgeChance;
            this.tip = null;
        }

        public override ToolTip getTip()
        {
            if (tip == null) 
            {
                tip = new ToolTip();
                tip.tip = "Evasive";
                tip.setDescription("Grants a chance to avoid bullets");
                tip.addStat("Chance", (chance * 100) + "%");
            }
            return tip;
        }

        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            timer -= elapsed;
            // Strictly below zero: with duration 2 and elapsed 1 per frame, the frame that reaches
            // exactly 0 still applies the bonus and the next one expires.
            if (timer < 0)
            {
                buffer.Enqueue(this);
                return true;
            }
            ship.visualEffectActive = true;
            ship.tempDodge += chance;
            return false;
        }
    }
}
