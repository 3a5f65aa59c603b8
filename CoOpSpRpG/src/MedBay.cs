/*
 * Heals crew members standing within a radius of a point in the module. Tiles that don't block get
 * this module as their trigger, and trip records crew from the same cosm as targets. animate waits
 * for a timer, then heals targets inside the radius up to the byte ceiling of 255. It drops
 * targets that left the cosm or the radius, and it emits particles only when this cosm is the one
 * being shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;     
using Lidgren.Network;    

namespace CoOpSpRpG
{
        public class MedBay : Module, Activateable
        {
            /// <summary>
            /// Counts up to 2 between heals and is reset only when someone is actually healed, so
            /// once past 2 the targets are checked every frame.
            /// </summary>
            float timer = 0;

            /// <summary>
            /// Crew registered by trip, each at most once.
            /// </summary>
            List<Crew> targets;
            public uint healAmount;
            public Vector2 centerPoint;
            public float radius;

           public MedBay(ModTile[] list)
            {
                type = ModuleType.med_bay;
                tiles = list; 
                foreach(ModTile t in tiles){
                    t.owner = this; 
                }
                active = true;
                targets = new List<Crew>();
            }
            public MedBay(){
                type = ModuleType.med_bay;
                active = true;
                targets = new List<Crew>();
            }

            public void activate(Crew crew, MicroCosm cosm, Vector2 target)
            {
                
            }
            public string getTip()
            {
                return null; 
            }
            public void trip(ShipActor crew, MicroCosm cosm)
            {
                // An exact type comparison, so subclasses of Crew are never recorded.
                if (crew.GetType() == (typeof(Crew)))
                {
                    Crew c = crew as Crew;
                    if ((c.currentCosm == this.cosm) && !targets.Contains(c))
                    {
                        targets.Add(c);
                    }
                }
            }
            public void setActiveTiles(MicroCosm cosm)
            {
                
                    foreach(ModTile t in tiles){
                        if(!t.blocking){
                            t.setTrigger(this); 
                        }
                    }
                    // Turns the first tile's cell index into pixels, 16 per cell, and shifts
                    // centerPoint by that amount; a second call would shift it again.
                    int x = tiles[0].X % cosm.width;
                    int y = tiles[0].X / cosm.width;
                    Vector2 offset = new Vector2(x*16,y*16);
                    centerPoint += offset;
                   
            }
            /// <summary>
            /// module specific update loop
            /// </summary>
            /// <param name="elapsed"></param>
            public override void animate(float elapsed)
            {

                if (timer < 2f)
                {
                    timer += elapsed;
                    // Returning here means no target is checked or dropped until the timer passes
                    // 2.
                    return;
                }
                foreach (Crew t in targets)
                {
                    if (t.currentCosm != cosm)
                    {
                        // Returning right after Remove is required, because continuing a foreach
                        // after List.Remove throws; at most one target is dropped per frame and
                        // the rest wait for the next frame.
                        targets.Remove(t);
                        return;
                    }
                    if (Vector2.Distance(t.position, centerPoint) < radius)
                    {
                        if (t.health < 255)
                        {
                            timer = 0;//reset healing timer
                            // Caps the heal at the missing health: health 250 with healAmount 10
                            // gives min(5, 10) = 5, landing exactly on 255.
                            uint usedHealth = Math.Min(255u - t.health, healAmount);
                            t.health += (byte)usedHealth;

                            // Particles are visual only and are drawn just for the cosm currently
                            // shown.
                            if (cosm == PROCESS_REGISTER.currentCosm)
                            {
                                int num = RANDOM.Next(32);
                                while (num > 0)
                                {
                                    num--;

                                    Vector3 start = new Vector3(centerPoint, 0);
                                    start.X += (float)(RANDOM.NextDouble() * this.radius * 2 - this.radius);
                                    start.Y += (float)(RANDOM.NextDouble() * this.radius * 2 - this.radius);
                                    // Each particle starts at a random point in the square around
                                    // centerPoint and moves toward it, with its speed divided by a
                                    // factor between 1 and 2.
                                    Vector3 direc = new Vector3(centerPoint, 0) - start;
                                    direc /= 1 + (float)RANDOM.NextDouble();
                                    PARTICLE.systems[2].addParticle(start, direc);
                                }
                            }
                        }
                    }
                    else
                    {
                        targets.Remove(t);
                        return;
                    }
                }

            } //method animate
     } //class MedBay : Module
} //namespace CoOpSpRpG
