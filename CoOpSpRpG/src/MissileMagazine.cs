/*
 * Holds at most one missile and links with touching magazines of the same size category into a
 * chain. configure lists those neighbors in pullFrom. getMissile and giveMissile recurse through
 * the chain, taking from or storing into the farthest reachable magazine before using their own
 * slot. The pulled flag marks a magazine as visited so that neighbors listing each other don't
 * recurse forever. It is cleared by resetCascade, which callers run around each transfer, and by
 * animate every frame. When broken while loaded, the magazine may explode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lidgren.Network;  

namespace CoOpSpRpG
{
        public class MissileMagazine : Module
        {
            /// <summary>
            /// The single missile slot; null means empty.
            /// </summary>
            public Missile missile;
            public List<MissileMagazine> pullFrom;
            /// <summary>
            /// Visited marker for one traversal; while set, getMissile returns null and giveMissile
            /// returns false.
            /// </summary>
            bool pulled;
            public int sizeCategory = 1;

           public MissileMagazine(ModTile[] list)
            {
                type = ModuleType.missile_magazine;
                tiles = list; 
                foreach(ModTile t in tiles){
                    t.owner = this; 
                }
            }
            public MissileMagazine(){
                type = ModuleType.missile_magazine;
            }
            public override void setTiles(ref ModTile[] list)
            {
                base.setTiles(ref list);
            }
            public void configure()
            {
                pullFrom = new List<MissileMagazine>(); 
                // Checks neighbor indices 6, 3, 4 and 1 of every tile. The owner comparison skips
                // this module's own tiles and Contains filters duplicates, so pullFrom holds each
                // distinct adjacent magazine once.
                foreach(ModTile t in tiles){
                    if (t.neighbors[6] != null && t.neighbors[6].owner != null && t.neighbors[6].owner != t.owner && t.neighbors[6].owner.type == ModuleType.missile_magazine)
                    {//if the north neighbor is a magazine...

                        MissileMagazine mag = t.neighbors[6].owner as MissileMagazine; 
                        if(mag.sizeCategory == sizeCategory && !pullFrom.Contains(mag))
                        {
                            pullFrom.Add(mag); 
                        }
                    }
                    if (t.neighbors[3] != null && t.neighbors[3].owner != null && t.neighbors[3].owner != t.owner && t.neighbors[3].owner.type == ModuleType.missile_magazine)
                    {//if the west neightbor is a magazine
                        MissileMagazine mag = t.neighbors[3].owner as MissileMagazine;  
                        if(mag.sizeCategory == sizeCategory && !pullFrom.Contains(mag))
                        {
                            pullFrom.Add(mag); 
                        }
                    }
                    if (t.neighbors[4] != null && t.neighbors[4].owner != null && t.neighbors[4].owner != t.owner && t.neighbors[4].owner.type == ModuleType.missile_magazine)
                    {//if the east neighbor is a magazine
                         MissileMagazine mag = t.neighbors[4].owner as MissileMagazine; 
                        if (mag.sizeCategory == sizeCategory && !pullFrom.Contains(mag))
                        {
                            pullFrom.Add(mag);
                        }
                    }
                    if (t.neighbors[1] != null && t.neighbors[1].owner != null && t.neighbors[1].owner != t.owner && t.neighbors[1].owner.type == ModuleType.missile_magazine)
                    {//if the south neighbor is a magazine
                        MissileMagazine mag = t.neighbors[1].owner as MissileMagazine;  
                        if(mag.sizeCategory == sizeCategory && !pullFrom.Contains(mag))
                        {
                            pullFrom.Add(mag); 
                        }
                    }
                } //foreach t in tiles
            }//method configure

            public Missile getMissile(){
                if (pulled || !functioning)
                    return null;
                pulled = true; 
                // Depth first: with magazines A, B and C in a row, asking A marks A and asks B; B
                // marks itself, finds A already pulled and asks C, so C's missile is returned
                // before B's or A's.
                foreach(MissileMagazine mag in pullFrom){
                    Missile retVal = mag.getMissile(this);
                    if (retVal != null)
                        return retVal;
                }
                Missile ret = missile;
                missile = null;
                return ret; 
            }
            /// <summary>
            /// Same traversal as the parameterless overload; requester is not read.
            /// </summary>
            public Missile getMissile(MissileMagazine requester)
            {
                if (pulled || !functioning)
                    return null;
                pulled = true;
                foreach (MissileMagazine mag in pullFrom)
                {
                    Missile retVal = mag.getMissile(this);
                    if (retVal != null)
                        return retVal; 
                }
                Missile ret = missile;
                missile = null; 
                return ret;
            }
            public bool giveMissile(Missile m)
            {
                if (pulled || !functioning)
                    return false; 
                pulled = true;
                // Stores into the farthest empty slot reachable, so missiles fill the chain from
                // its far end; the own slot is used only when no linked magazine accepted.
                foreach(MissileMagazine mag in pullFrom){
                    if(mag.giveMissile(m))
                    {
                        return true; 
                    }
                }
                if (missile == null)
                {
                    missile = m;
                    return true;
                }
                return false; 
            }
            public void resetCascade(){
                // Stops at magazines already cleared, which ends the recursion through mutual
                // links while still reaching the whole connected chain.
                if (pulled)
                {
                    pulled = false;
                    foreach (MissileMagazine mag in pullFrom)
                    {
                        mag.resetCascade();
                    }
                }
            }
            public override void whenBroken(bool shardRemoval)
            {
                if (!shardRemoval)
                {
                    if (missile != null)
                    {
                        // The player's talent cancels the explosion only in the cosm currently
                        // shown.
                        if (cosm == PROCESS_REGISTER.currentCosm && PLAYER.talents.noMagazineExplode)
                        {

                            return;
                        }
                        if (RANDOM.chance(.2))
                        {
                            // The explosion is placed at the first fully destroyed tile, otherwise
                            // at the first damaged one, otherwise at tiles[0].
                            uint loc = (uint)tiles[0].X;
                            bool foundZero = false;
                            foreach (ModTile t in tiles)
                            {
                                if (t.A == 0)
                                {
                                    foundZero = true;
                                    loc = (uint)t.X;
                                    break;
                                }
                            }
                            if (foundZero == false)
                            {
                                foreach (ModTile t in tiles)
                                {
                                    if (t.A < 255)
                                    {
                                        loc = (uint)t.X;
                                        break;
                                    }
                                }
                            }
                            ExplosionMessage em = new ExplosionMessage();
                            em.location = loc;
                            em.type = ExplosionType.tiny_reactor;
                            cosm.makeExplosion(em);
                        }
                    }
                }
                // Empties the slot after the explosion check, also on shard removal.
                missile = null; 
            }
            public override void animate(float elapsed)
            {
                // Cleared every frame, so a magazine left pulled without resetCascade is usable
                // again on the next frame.
                pulled = false; 
                if (animation != null)
                {
                    // Skipped when getAnim produced no animation; otherwise the slot contents are
                    // mirrored into the cached animation.
                    var mmAnim = animation as MissileMagazineAnim;
                    if (missile != null)
                    {
                        mmAnim.setType(missile.type);
                        mmAnim.loaded = true;
                    }
                    else
                    {
                        mmAnim.loaded = false;
                    }
                }

                base.animate(elapsed);
            }
        } //class MissileMagazine : Module
} //namespace CoOpSpRpG
