using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Base for instant beams that trace from position along direction, stopping at the first
    /// terrain or enemy ship, and then damage the ship hit.
    /// </summary>
    public class BulletBeam:Animation
    {
        public Vector2 position;
        public Vector2 direction;
        public float rotationAngle;

        public Ship source;

        ProceduralDamageMap map;
		public float damageMod = 1;
		public float yeildBonus;
        public float handling;

        public int _collisionMap;
        public int collisionMap
        {
            get
            {
                return _collisionMap;
            }
            set
            {
                _collisionMap = value;
                // Setting the index also looks up the damage map, so the index must be valid for
                // BULLETBAG.damageMaps.
                map = BULLETBAG.damageMaps[value];
            }
        }

        //length
		//special effects (yeild bonus)
        public float range;
        public bool isDamage;

        public Vector2 end;

        protected Ship hit;

        List<SpaceTerrain> obstructions;

        const int precision = 1;//1 point per

        public virtual void activate(BattleSession session){}

        protected void sweep(BattleSession session)
        {
            // direction is expected to be unit length so end lies at range units from position.
            end = position + (direction * range);

            // Bounding box of the beam for narrowing terrain queries; a horizontal or vertical
            // beam gives zero width or height.
            Rectangle area = new Rectangle((int)Math.Min(end.X, position.X), (int)Math.Min(end.Y, position.Y), (int)Math.Abs(position.X - end.X), (int)Math.Abs(position.Y - end.Y));

            // The list is reused across calls to avoid allocating per sweep.
            if (obstructions == null)
            {
                obstructions = new List<SpaceTerrain>();
            }

            session.terrain.GetItems(area, ref obstructions);

            Vector2 increment = direction * precision;
            Vector2 tempEnd = position+increment;

            // Tests start one unit along the beam, so the origin point is never checked.
            float t = precision;//start at at least the second pos. may miss terrain in first place for unoptimized less accurate terrain system (fine for now), add < d if implement there
            ulong lastHitID = 0;
            while (t < range)
            {
                //slower on first but most likely place for a hit
                foreach (SpaceTerrain terrain in obstructions)
                {
                    // Terrain checks come before ships, so terrain covering the same point blocks
                    // the beam.
                    if (terrain.testCollision(tempEnd, session))
                    {
                        end = tempEnd;
                        return;
                    }
                }

                foreach (Ship h in session.allShips.Values)
                {
                    // Only one dodging ship is remembered; if the beam dodges a second, the first
                    // can be hit again on later points.
                    if (h.faction != source.faction && h.id != lastHitID)
                    {
                        if (h.testCollision(tempEnd, session))
                        {
                            // A dodge lets the beam pass through that ship and continue to
                            // whatever is behind it.
                            if (RANDOM.chance(h.tempDodge))
                            {//this is hella shit, but for dodge to effect BS, it must change hit or no hit, cant do that in networking (resolves diff), so this path : do nothing (look solution: dont have beams, beams are beams)
                                lastHitID = h.id;
                            }
                            else
                            {
                                hit = h;
                                end = tempEnd;
                                return;
                            }

                        }
                    }
                }
                tempEnd += increment;
                t += precision;
            }
            
        }

        protected void doDamage(BattleSession session)
        {
            // Zero damage modifier makes the beam purely visual.
            if (damageMod == 0) {
                return;
            }

            if (hit != null && map != null)
            {

                //doesnt effect BS, logic fails
                if (hit.tempDodge > 0 && RANDOM.chance(hit.tempDodge / 2))
                {
                    return;//dodged, umm
                }

                foreach (StatusEffect se in hit.status)
                {
                    // Any target status effect returning true cancels the damage entirely.
                    if (se.onHitByPulse(hit, this, session))
                    {//ignore
                        return;
                    }
                }

                if (source != null)
                {
                    foreach (StatusEffect se2 in source.status)
                    {
                        se2.onPulseLanded(source, hit, this, session);
                    }
                }

                hit.applyDamageMap(map, end, rotationAngle, yeildBonus, handling, session);

                // source is dereferenced here without the null check used above.
                hit.aggro(source.faction, session);
                
            }
        }
    }
}
