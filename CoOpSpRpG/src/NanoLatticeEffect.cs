/*
 * Passive buff with no duration, for the local player's ship only. After every 4 seconds of slow
 * rotation it queues a 12-second LatticeRepairEffect.
 */
using Microsoft.Xna.Framework;
using System;

namespace CoOpSpRpG
{
    public class NanoLatticeEffect : StatusEffect
    {
        float stabilityTimer = 0;
        const float maxRot = 0.5f;
        public NanoLatticeEffect()
            : base()
        {
            isDebuff = false;
            icon = new Rectangle(34, 1, 32, 32);
        }
        public override ToolTip getTip()
        {
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Nanite lattice";
                tip.setDescription("Grants passive armor repair when you are not rotating quickly.");
            }
            return tip;
        }
        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            // On any other ship it returns true straight away.
            if (ship == PLAYER.currentShip)
            {
                // Turning at 0.5 or more in either direction resets the count, so the 4 seconds
                // must be continuous.
                if (Math.Abs(ship.rotationVelocity) < maxRot)
                {
                    stabilityTimer += elapsed;
                    if (stabilityTimer >= 4f)
                    {
                        // The timer is reset to 0 rather than reduced by 4, so any overshoot is
                        // dropped.
                        stabilityTimer = 0;
                        ship.newEffects.Enqueue(new LatticeRepairEffect());
                    }
                }
                else
                    stabilityTimer = 0;
                // Always returns false for the player's ship, so the effect stays active.
                return false;
            }
            else
                return true;
        }
    }
}
