/*
 * Debuff that can set off a small explosion each time the ship takes damage. After an explosion
 * the odds drop to 0.1% and climb back toward 6%. Expiry is handled by its own timer rather than
 * by maintain.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class RandomlyExplodesEffect : StatusEffect
    {
        float escalateTimer = 0;
        double procChance = 0.06;
        public RandomlyExplodesEffect(float d)
            : base()
        {
            duration = d;
            isDebuff = true;
            icon = new Rectangle(170, 1, 32, 32);
        }
        public override ToolTip getTip()
        {
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Explodes randomly";
                tip.setDescription("This ship must have been poorly designed. Sometimes when taking damage it will randomly explode. It may only explode slightly.");
            }
            return tip;
        }
        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            timer += elapsed;
            if (timer >= duration)
                return true;
            // The odds recover only while below the 0.06 cap, by 0.001 for every 0.1 seconds.
            // Starting from 0.001, that takes 59 steps, about 5.9 seconds.
            if (procChance < 0.06)
            {
                escalateTimer += elapsed;
                while (escalateTimer >= 0.1)
                {
                    escalateTimer -= 0.1f;
                    procChance += 0.001;
                }
            }
            return false;
        }
        public override void onDamageTaken(Ship ship)
        {
            if (RANDOM.chance(procChance))
            {
                // The odds are reset as soon as an explosion fires, so further damage right
                // afterwards is unlikely to cause another.
                procChance = 0.001;
                ExplosionMessage msg = new ExplosionMessage();
                // Placed at a random valid pixel index, cast to uint for the message, and sent
                // through the ship's publisher.
                msg.location = (uint)ship.randomValidPixel();
                msg.type = ExplosionType.mini_explode;
                ship.publisher.serverExplosion(msg);
            }
        }
    }
}
