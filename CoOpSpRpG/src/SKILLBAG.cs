using Microsoft.Xna.Framework;
using System;

namespace CoOpSpRpG
{
    /// <summary>
    /// Registries filled by prepareSkills: skills by skill id, spellLambdas by spell id as
    /// factories, so each lookup can build a fresh spell instance instead of sharing one.
    /// </summary>
    public static class SKILLBAG
    {
        public static System.Collections.Generic.Dictionary<uint, Skill> skills = new System.Collections.Generic.Dictionary<uint, Skill>();
        public static System.Collections.Generic.Dictionary<uint, Func<SystemSpell>> spellLambdas = new System.Collections.Generic.Dictionary<uint, Func<SystemSpell>>();

        /// <summary>
        /// Assignment by index overwrites, so calling this again just re-registers the same
        /// entries. Skill id 4 is never set and ids 1 to 9 are never set in spellLambdas, so
        /// lookups there must handle a missing key.
        /// </summary>
        public static void prepareSkills()
        {
            //consumable skills are one shot (things like a pistol or a shield), there's no alt, they just activate their behaviors. 
            skills[1] = new Dig();
            skills[2] = new RadioOrder();
            skills[3] = new Shoot();
            skills[5] = new LearnDesign(); //AGGGGH MISSING THIS SKILL for so long hahaha
            skills[6] = new RepairLathe();
            skills[7] = new Extinguish();
            skills[8] = new HitScanShoot();
            skills[9] = new PlaceCrystalShard();
            skills[10] = new ReadLog();
            skills[11] = new UseConsumable();
            skills[12] = new Tinker();
            // Ids 13 and 14 each get their own SimpleMPServerLogicTrigger instance; only the key
            // tells them apart.
            skills[13] = new SimpleMPServerLogicTrigger(); //focus prime
            skills[14] = new SimpleMPServerLogicTrigger(); //kill session

            //I think all of these should share a common cooldown in spirit. 
            spellLambdas[10] = () => { return new DrillBoreSpell(); };
            spellLambdas[11] = () => { return new OgreSpell(); };
            spellLambdas[12] = () => { return new TOBISpell(3); };
            // Ids 13 and 35 launch the same drone type with the same rectangle and differ only in
            // count (4 versus 2).
            spellLambdas[13] = () => { return new DroneLaunchSpell(MissileType.railarray_drone_t2, 4, new Rectangle(144, 64, 72, 32)); }; //launch drone 4 rail tracers
            spellLambdas[14] = () => { return new ShortTeleportSpell(); };
            spellLambdas[15] = () => { return new SinidalSpell(); };
            spellLambdas[16] = () => { return new HadronTeleportSpell(); };
            spellLambdas[17] = () => { return new WarpOrbSpell(); };
            spellLambdas[18] = () => { return new WarpLanceSpell(); };
            spellLambdas[19] = () => { return new RetargetSpell(); };
            spellLambdas[20] = () => { return new InhibitorPulseSpell(); };
            spellLambdas[21] = () => { return new GuidedFusionSpell(); };
            spellLambdas[22] = () => { return new GuidedMineSpell(); };
            spellLambdas[23] = () => { return new HeatventSpell(6); };
            spellLambdas[24] = () => { return new HeatventSpell(2); };
            spellLambdas[25] = () => { return new TachyonBurstSpell(); };
            spellLambdas[26] = () => { return new FissionTorpedoesSpell(); };
            spellLambdas[27] = () => { return new SmallShieldBoostSpell(); };
            spellLambdas[28] = () => { return new MedShieldBoostSpell(); };
            spellLambdas[29] = () => { return new TOBISpell(5); };
            spellLambdas[30] = () => { return new DistortionSpell(2); };
            spellLambdas[31] = () => { return new DroneLaunchSpell(MissileType.antimatter_drone_t2, 4, new Rectangle(144, 96, 72, 32)); }; //launch drone 4 antimat tracers
            spellLambdas[32] = () => { return new DroneLaunchSpell(MissileType.repair_drone_t1, 1, new Rectangle(72, 32, 72, 32)); }; //launch drone 1 repair
            spellLambdas[33] = () => { return new DroneLaunchSpell(MissileType.supply_drone, 1, new Rectangle(72, 64, 72, 32)); }; //launch drone 1 resup
            spellLambdas[34] = () => { return new DroneLaunchSpell(MissileType.repair_drone_t1, 2, new Rectangle(144, 32, 72, 32)); }; //launch drone 2 repair
            spellLambdas[35] = () => { return new DroneLaunchSpell(MissileType.railarray_drone_t2, 2, new Rectangle(144, 64, 72, 32)); }; //launch drone 2 rail tracers
            spellLambdas[36] = () => { return new WarheadConversionSpell(); };
            spellLambdas[37] = () => { return new ScytheRaySpell(); };
            spellLambdas[38] = () => { return new CloakSpell(); };
            spellLambdas[39] = () => { return new GravWebSpell(1); };
            spellLambdas[40] = () => { return new GravWebSpell(2); };
            spellLambdas[41] = () => { return new TractorBeamSpell(1); };
            spellLambdas[42] = () => { return new TractorBeamSpell(2); };
            spellLambdas[43] = () => { return new AnchorSpell(SpellTypeFlag.mining_anchor); };
            spellLambdas[44] = () => { return new AnchorSpell(SpellTypeFlag.siege_anchor); };
            spellLambdas[45] = () => { return new FighterLaunchSpell(MissileType.goliath_fighter_t2, 8, new Rectangle(144, 96, 72, 32)); };
            spellLambdas[46] = () => { return new FighterLaunchSpell(MissileType.goliath_support_t2, 2, new Rectangle(144, 96, 72, 32)); };
        }

        /// <summary>
        /// Restores tiles with U == 5 toward A == 255 from a budget of 6000, in steps of at most 20
        /// per tile per pass, and publishes one SpriteUpdate only if at least one tile changed.
        /// </summary>
        public static void smallShieldBoostSpellDelegate(MicroCosm cosm, EnergyUseActivate module)
        {
            SpriteUpdate update = SpriteUpdate.newPooled();
            int numInRestore = 3000 * 2; //how much of each thing should be restored. add 20 per tile type 5, capped at 255. 20mw = 20 heatpurge, or heatpurge at the rate of 352 trans. Use it for regular purging, or use medshield for an 88 tps purge.
            bool somethingRestored = true;
            // Picks a random start direction, then alternates per pass, so a budget that runs out
            // mid-pass does not always favour the low-index or high-index tiles.
            bool flip = RANDOM.Next(2) == 1;
            // Stops when the budget drops below 10 or when a full pass found no tile to restore;
            // the second check ends the loop once every shield tile is full.
            while (numInRestore >= 10 & somethingRestored) //there are still shields to restore and we made progress
            {
                somethingRestored = false;
                if (flip) //forwards
                {
                    for (int i = 0; i < cosm.tiles.Length; i++)
                    {
                        ModTile tile = cosm.tiles[i];
                        if (tile != null && tile.U == 5 && tile.A < 255)
                        {
                            somethingRestored = true;
                            // Below 235 a full step of 20 fits under 255 without the byte
                            // wrapping; e.g. A = 234 becomes 254.
                            if (tile.A < 235) //just add 20
                            {
                                tile.A += 20;
                                numInRestore -= 20; //and restore 86 ergs
                                update.slowEfficientAdd(i, false, false, 20);
                            }
                            else //top it off!
                            {
                                // From 235 up only the gap is added, e.g. A = 250 costs 5 and
                                // lands exactly on 255.
                                int needToRestore = 255 - tile.A;
                                numInRestore -= needToRestore; //and restore 86 ergs
                                update.slowEfficientAdd(i, false, false, (byte)needToRestore);
                                tile.A = 255;
                            }
                            // Breaking below 20 keeps the next tile from taking a full step the
                            // budget cannot cover; the remainder between 10 and 19 still allows
                            // another pass, where topping-off tiles may use it.
                            if (numInRestore < 20)
                                break;
                        }
                    }
                }
                else //backwards
                {
                    for (int i = cosm.tiles.Length - 1; i >= 0; i--)
                    {
                        ModTile tile = cosm.tiles[i];
                        if (tile != null && tile.U == 5 && tile.A < 255)
                        {
                            somethingRestored = true;
                            if (tile.A < 235) //just add 20
                            {
                                tile.A += 20;
                                numInRestore -= 20; //and restore 86 ergs
                                update.slowEfficientAdd(i, false, false, 20);
                            }
                            else //top it off!
                            {
                                int needToRestore = 255 - tile.A;
                                numInRestore -= needToRestore; //and restore 86 ergs
                                update.slowEfficientAdd(i, false, false, (byte)needToRestore);
                                tile.A = 255;
                            }
                            if (numInRestore < 20)
                                break;
                        }
                    }
                }
                // Flips direction so the next pass walks the array the other way.
                flip = !flip;
            }

            // The budget only shrinks when a tile was changed, so being below the start value
            // means the update holds at least one entry.
            if (numInRestore < 3000 * 2) //dirty the cosm
            {
                //dirty time
                cosm.publisher.publishCosm(update);
            }
            //else we didn't make any progress
        }

        /// <summary>
        /// Same restore as smallShieldBoostSpellDelegate with a 12000 budget; e.g. tiles starting
        /// at 0 take 13 steps each (12 x 20 + 15 = 255), so about 46 of them can be filled.
        /// </summary>
        public static void medShieldBoostSpellDelegate(MicroCosm cosm, EnergyUseActivate module)
        {
            SpriteUpdate update = SpriteUpdate.newPooled();
            int numInRestore = 6000*2; //with this amount of purging, we cover FOUR HUNDRED tiles if they're all 5s. [the shield can be purged at 88 tps, FOUR TIMES FASTER. 32 tiles got done in 1 second, so real speed (regen) is now 512 tps.
            bool somethingRestored = true;
            bool flip = RANDOM.Next(2) == 1; //forwards or backwards? it changes every time I launch a new pass.
            while (numInRestore >= 10 & somethingRestored) //there are still shields to restore and we made progress
            {
                somethingRestored = false;
                if (flip) //forwards
                {
                    for (int i = 0; i < cosm.tiles.Length; i++)
                    {
                        ModTile tile = cosm.tiles[i];
                        if (tile != null && tile.U == 5 && tile.A < 255)
                        {
                            somethingRestored = true;
                            if (tile.A < 235) //just add 20
                            {
                                tile.A += 20;
                                numInRestore -= 20; //and restore 86 ergs
                                update.slowEfficientAdd(i, false, false, 20);
                            }
                            else //top it off!
                            {
                                int needToRestore = 255 - tile.A;
                                numInRestore -= needToRestore; //and restore 86 ergs
                                update.slowEfficientAdd(i, false, false, (byte)needToRestore);
                                tile.A = 255;
                            }
                            if (numInRestore < 20)
                                break;
                        }
                    }
                }
                else //backwards
                {
                    for (int i = cosm.tiles.Length - 1; i >= 0; i--)
                    {
                        ModTile tile = cosm.tiles[i];
                        if (tile != null && tile.U == 5 && tile.A < 255)
                        {
                            somethingRestored = true;
                            if (tile.A < 235) //just add 20
                            {
                                tile.A += 20;
                                numInRestore -= 20; //and restore 86 ergs
                                update.slowEfficientAdd(i, false, false, 20);
                            }
                            else //top it off!
                            {
                                int needToRestore = 255 - tile.A;
                                numInRestore -= needToRestore; //and restore 86 ergs
                                update.slowEfficientAdd(i, false, false, (byte)needToRestore);
                                tile.A = 255;
                            }
                            if (numInRestore < 20)
                                break;
                        }
                    }
                }
                flip = !flip;
            }

            // 12000 is the starting budget here; it must match numInRestore above or a no-op boost
            // could still publish or a real one be skipped.
            if (numInRestore < 12000) //dirty the cosm
            {
                //dirty time
                cosm.publisher.publishCosm(update);
            }
            //else we didn't make any progress
        }
    }
}
