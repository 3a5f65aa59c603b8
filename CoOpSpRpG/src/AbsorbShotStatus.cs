/*
 * Gives a one-time chance to absorb a bullet, then grants a speed and handling bonus. Until it
 * triggers, update only counts down, and onHitByBullet rolls the chance on each hit. The first
 * success sets triggered, restarts the timer at 60 and clears the cached tooltip. From then on,
 * update adds the bonuses every frame and no more hits are rolled. On expiry the instance goes
 * into the static buffer, and reset restores triggered, timer, chance and tip so a buffered
 * instance starts again untriggered.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class AbsorbShotStatus : StatusEffect
    {
        public static Queue<AbsorbShotStatus> buffer = new Queue<AbsorbShotStatus>();
        float chance;
        bool triggered = false;
        public AbsorbShotStatus(float duration, float dodgeChance)
        {
            this.timer = duration;
            chance = dodgeChance;
            this.isDebuff = false;
            this.icon = new Rectangle(136, 1, 32, 32);
        }

        public void reset(float duration, float dodgeChance)
        {
            this.triggered = false;
            this.timer = duration;
            chance = dodgeChance;
            this.tip = null;
        }

        public override ToolTip getTip()
        {
            if (tip == null) 
            {
                if (this.triggered)
                {
                    tip = new ToolTip();
                    tip.tip = "Speedy";
                    tip.setDescription("You have absorbed energy from incoming damage and used it to speed up your ship.");
                    // The speed phase shows a quarter of the absorb chance as dodge: chance 0.2
                    // gives (0.2 / 4) * 100 = 5%.
                    tip.addStat("Dodge chance", ((this.chance / 4) * 100).ToString() + "%", false);
                    tip.addStat("Speed increase", "10%", false);
                }
                else
                {
                    tip = new ToolTip();
                    tip.tip = "Absorb Damage";
                    tip.setDescription("Grants a chance to absorb energy from a single attack and increase your speed.");
                    tip.addStat("Chance", (chance * 100) + "%");
                }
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
            if (this.triggered)
            {
                // These are flat additions, so they stack with other additive effects on the same
                // temp fields; dodge uses a quarter of chance, as the tooltip shows.
                ship.tempDodge += chance / 4;
                ship.tempTurn += .1f;
                ship.tempStraff += .1f;
                ship.tempSpeed += .1f;
            }
            return false;
        }

        public override bool onHitByBullet(Ship ship, Bullet bullet, BattleSession session)
        {
            if (!triggered)
            {
                if (RANDOM.chance(chance))
                {
                    triggered = true;
                    timer = 60;
                    this.tip = null;
                    return true;
                }
            }
            return false;
        }
    }
}
