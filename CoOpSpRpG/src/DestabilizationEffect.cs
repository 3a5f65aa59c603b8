/*
 * Debuff that may set off a medium antimatter explosion on the ship, on its first update only. The
 * odds are the sum of the chance values of every other DestabilizationEffect in the ship's status
 * list. After that it simply counts its own timer up to duration and returns true when it gets
 * there.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class DestabilizationEffect : StatusEffect
    {
        float escalateTimer = 0;
        private bool fired;
        public float chance;
        double procChance = 0.06;
        public DestabilizationEffect(float duration, float chance)
            : base()
        {
            this.duration = duration;
            this.chance = chance;
            isDebuff = true;
            icon = new Rectangle(170, 1, 32, 32);
        }
        public override ToolTip getTip()
        {
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Molecular Destabilization";
                tip.setDescription("Ship molecular structure is destabilized after last effect, there is chance for antimatter explosion if same effect is applied again");
            }
            return tip;
        }
        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            if (!fired)
            {
                // Setting fired first means each instance rolls exactly once, not on every update.
                fired = true;
                float amass = 0;
                // Example: two other instances with chance 0.2 and 0.3 give amass 0.5. With no
                // others, amass stays 0.
                foreach (var s in ship.status)
                {
                    if (s is DestabilizationEffect && s != this)
                    {
                        amass += ((DestabilizationEffect)s).chance;
                    }
                }
                if (RANDOM.chance(amass))
                    Explode(ship);
            }
            timer += elapsed;
            if (timer >= duration)
                return true;
            return false;
        }
        void Explode(Ship ship)
        {
            ExplosionMessage msg = new ExplosionMessage();
            // The explosion goes at a random valid pixel index, cast to uint for the message, and
            // is sent through the ship's publisher.
            msg.location = (uint)ship.randomValidPixel();
            msg.type = ExplosionType.antimatter_medium;
            ship.publisher.serverExplosion(msg);
        }

    }
}
