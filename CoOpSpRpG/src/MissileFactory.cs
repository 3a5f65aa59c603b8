/*
 * Turns supplied power into missiles and hands them to neighboring magazines of the same size
 * category. configure caches the construction cost and the adjacent magazines. update spends
 * received power on progress, consumes grey goo when the cost is reached and delivers the held
 * missile round-robin. While a missile is held no new power is consumed, so production pauses when
 * every magazine is full. configure must run before update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class MissileFactory :  PowerUser
    {
        /// <summary>
        /// Power accumulated toward constructCost; any surplus past the cost carries into the next
        /// missile.
        /// </summary>
        float missileProgress;
        Missile missile;
        List<MissileMagazine> mags;
        public int sizeCategory = 1;
        public float gooUse = 0.10f;
        
        public MissileType missileType;
        int constructCost;
        /// <summary>
        /// Latch so the insufficient-goo warning fires once per shortage and rearms once enough goo
        /// is obtained.
        /// </summary>
        bool gooAlert = true; 

        public MissileFactory(ModTile[] list) : base(list)
        {
            type = ModuleType.missile_factory;
            missileType = MissileType.standard; 
        }
        public MissileFactory()
        {
            type = ModuleType.missile_factory;
            missileType = MissileType.standard; 
        }
        public override void whenBroken(bool shardRemoval)
        {
            if (!shardRemoval && cosm != null)
            {
                cosm.announce("-missile factory", 1);
            }
        }

        public void configure()
        {
            constructCost = MISSILEBAG.constructionCost(missileType);  
            mags = new List<MissileMagazine>(); 
            // Only tiles marked preferOutside inspect their eight neighbors, so a magazine
            // touching only other tiles is ignored.
            for (int i = 0; i < tiles.Length; i++)
            {
                if (tiles[i].preferOutside)
                {
                    for (int d = 0; d < 8; d++)
                    {
                        ModTile next = tiles[i].neighbors[d];
                        if (next != null && next.owner != null && next.owner.type == ModuleType.missile_magazine)
                        {
                            MissileMagazine magazine = next.owner as MissileMagazine;
                            if (!mags.Contains(magazine) && magazine.sizeCategory == sizeCategory)
                            {
                                mags.Add(magazine);
                            }
                        }
                    }
                
                }
            }
        }
        public override void update(float elapsed)
        {
            if(missile == null && currentPower > 0){
                float rate = 1;
                if(cosm == PROCESS_REGISTER.currentCosm)
                    if (PLAYER.talents.missileEfficiency)
                    {
                        rate = PLAYER.talents.missileEfficiencyRate;
                    }
                // Example: with cost 100 and 30 power per update at rate 1, progress reaches 120
                // on the fourth update, a missile is built and 20 progress remains.
                missileProgress += currentPower * rate;
                currentPower = 0;

                if (missileProgress >= constructCost)
                {
                    if (goo < gooUse)
                    {
                        // Requests one unit from the cosm; even when this lifts goo to gooUse, the
                        // missile is built on a later update through the else branch.
                        goo += cosm.requestTakeGoo(1); 
                        if (goo < gooUse)
                        {
                            if (gooAlert == true)
                            {
                                cosm.announce("-insufficient goo", 50);
                                if (cosm == PROCESS_REGISTER.currentCosm)
                                {
                                    SCREEN_MANAGER.widgetChat.AddMessage("A missile factory failed to find sufficient grey goo in ship cargo to manufacture missiles", MessageTarget.both);
                                }
                                gooAlert = false; 
                            }
                        }
                        else
                        {
                            gooAlert = true;
                        } 
                    }
                    else
                    {
                        goo -= gooUse;
                        missileProgress -= constructCost;

                        missile = MISSILEBAG.createMissile( missileType );
                    }
                }
            }
            if (missile != null)
            {
                // The inherited rotation byte serves as a round-robin cursor; each magazine's
                // cascade flags are cleared before giveMissile so it can pass the missile along
                // its own chain.
                while (rotation < mags.Count)
                {
                    mags[rotation].resetCascade();
                    if (mags[rotation].giveMissile(missile))
                    {
                        missile = null;
                        rotation++;
                        break;
                    }
                    rotation++;
                }
                // Wraps after a success on the last magazine or after a full failed pass; on
                // failure the missile stays held and delivery retries from the first magazine on
                // the next update.
                if(rotation == mags.Count )
                {
                    rotation = 0;
                }
            }
        }
    }

}
