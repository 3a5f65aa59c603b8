/*
 * Debuff that collects static charge through addCharge and turns each whole unit of charge into a
 * spark. A unit either creates a new ChargeSpark on the ship or adds a charge to an existing one,
 * up to four sparks. addCharge also makes idle sparks near the hit point zap, and update drops
 * sparks that are no longer visible.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoOpSpRpG
{
    public class IonizedParticleBuildup : StatusEffect
    {
        float charge = 0f;
        List<ChargeSpark> sparks;
        const int maxSparkSpots = 4;
        /// <summary>
        /// Holds the highest arcsPerCharge seen so far; it is only ever raised. New sparks are
        /// created with this value.
        /// </summary>
        float ratio = 0.01f;
        public IonizedParticleBuildup()
        {
            sparks = new List<ChargeSpark>(maxSparkSpots);
            timer = 0;
            duration = 30f;
            isDebuff = true;
            icon = new Rectangle(136, 1, 32, 32);
        }
        public override ToolTip getTip()
        {
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Charge buildup";
                tip.setDescription("A static charge is building up on the hull. If it gets too intense lightning arcs could cause damage to the ship.");
            }
            return tip;
        }
        public void addCharge(Vector2 spot, float c, Color color, float arcsPerCharge, float burnChance, float overload)
        {
            if (arcsPerCharge > ratio)
                ratio = arcsPerCharge;
            charge += c;
            foreach (var s in sparks)
            {
                // Only sparks within 16 units of the hit point that are not already zapping are
                // triggered.
                if (!s.zapping && Vector2.Distance(s.position, spot) < 16f)
                    s.zap(color,burnChance,overload);
            }
        }

        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            foreach (var s in sparks)
            {
                if (!s.visible)
                {
                    // The loop breaks right after the removal, because changing the list
                    // invalidates the enumerator. As a result, at most one hidden spark is dropped
                    // per update.
                    sparks.Remove(s);
                    break;
                }
            }
            // Fractional charge carries over. For example, a charge of 2.4 gives two spark steps
            // and leaves 0.4.
            while (charge >= 1f)
            {
                charge--;
                if (sparks.Count == 0)
                {
                    ChargeSpark c = new ChargeSpark(ship,ratio);
                    sparks.Add(c);
                    // The spark animation is queued only when the ship is on the local player's
                    // grid.
                    if (ship.grid == PLAYER.currentSession.grid)
                        PLAYER.currentSession.newAnims.Enqueue(c);
                }
                else if (sparks.Count == maxSparkSpots)
                {
                    int r = RANDOM.Next(maxSparkSpots);
                    sparks[r].charges++;
                }
                else
                {
                    // r equal to Count is an extra slot that means "create a new spark". With two
                    // sparks, a new one appears one time in three.
                    int r = RANDOM.Next(sparks.Count + 1);
                    if (r == sparks.Count)
                    {
                        ChargeSpark c = new ChargeSpark(ship, ratio);
                        sparks.Add(c);
                        if (ship.grid == PLAYER.currentSession.grid)
                            PLAYER.currentSession.newAnims.Enqueue(c);
                    }
                    else
                        sparks[r].charges++;
                }
            }
            // Timer is held at 0 while any spark lives, so the 30-second duration only counts down
            // once all sparks are gone.
            if (sparks.Count > 0)
                timer = 0;
            return maintain(elapsed,ship);
        }
    }
}
