/*
 * Runs an arena survival mode on top of BattleSession. Each frame, update advances the local
 * simulation, and runEvent watches for the moment when no hostile ship is left. After a countdown,
 * the session pauses, wrecks and allied ships are cleared, stage is incremented, and a barkeep
 * dialogue opens whose options carry reward opcodes. When the player closes that dialogue,
 * doReward decodes the chosen opcode into crew, items, talent points, repair drones, allied ships
 * or designer unlocks. spawnPhase then builds the next wave from stage plus waveAdvancement and
 * the session resumes. Spawned allies use faction 2 and enemies faction 3, and allies are tracked
 * by id in PlayerAllies so they never count as remaining enemies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WaywardExtensions;
using Microsoft.Xna.Framework;



namespace CoOpSpRpG
{
    /// <summary>
    /// Session state lives in the fields below. stage and waveAdvancement together pick both the
    /// dialogue and the wave, and dialogue being non-null marks the gap between two waves.
    /// PlayerAllies lets the wave-end test ignore friendly ships. Nothing here locks, so all of
    /// these are expected to be touched from the update path only.
    /// </summary>
    public class BattleSessionSA : BattleSession
    {
        private int shipChecker = 0;
        
        /// <summary>
        /// Count of completed stages. It starts at -1 because runEvent increments it before the
        /// first dialogue, so the opening dialogue and the first wave both see stage 0.
        /// </summary>
        private int stage = -1;
        /// <summary>
        /// Offset added to stage whenever a dialogue or a wave is chosen. It lets the player skip
        /// ahead: doReward sets it to 10 or 20 for opcodes 10 and 11, and the stage-0 dialogue
        /// resets it to 0. Example: with waveAdvancement 10 and stage 3, offerDialogue uses case 13
        /// and spawnPhase spawns wave 13.
        /// </summary>
        private int waveAdvancement = 0;
        /// <summary>
        /// Seconds left before the next dialogue once the field has no enemies. InitialCheck sets
        /// it from the player's mass for the first wave, and runEvent resets it to 3 after each
        /// later wave.
        /// </summary>
        private float spawnTimer = 6.0f;
        /// <summary>
        /// The reward dialogue currently on screen. It is null while a wave is being fought, and
        /// runEvent uses that null test to decide between counting enemies and waiting for the
        /// dialogue to close.
        /// </summary>
        private DialogueSelectRev2 dialogue;
        /// <summary>
        /// Terrain textures returned by buildTerrain. Dispose walks their uniqueSources to release
        /// the matching sector art.
        /// </summary>
        public SectorTerrainList loadedTextures;
        /// <summary>
        /// Mass of the player's ship, read once by InitialCheck. The starting value of 1000 is
        /// replaced before it is used.
        /// </summary>
        private ulong PlayerMass = 1000;
        /// <summary>
        /// Set by the first update so InitialCheck runs exactly once, after the player's ship
        /// exists, rather than in the constructor.
        /// </summary>
        private bool bInitialCheckDone = false;
        /// <summary>
        /// Collects the two decoded halves of each reward opcode. doReward appends both the action
        /// code and the high code every time it runs, including zeros.
        /// </summary>
        List<int> GatheredRewards = new List<int>();

        /// <summary>
        /// Ids of ships spawned on the player's side. runEvent skips them when counting remaining
        /// enemies. postFightPhase and preSpawnPhase remove ids as they delete ships, and
        /// spawnRepairDronesForAllies looks each id up in allShips.
        /// </summary>
        private HashSet<ulong> PlayerAllies = new HashSet<ulong>();               

        /// <summary>
        /// initLists runs before anything else so the base collections exist before the first
        /// update touches them.
        /// </summary>
        public BattleSessionSA()
        {
            initLists();
            GatheredRewards.Clear();
        }

        /// <summary>
        /// The finalizer takes the same texture-release path as Dispose, so sector art is still
        /// released if Dispose is never called.
        /// </summary>
        ~BattleSessionSA()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases the textures, then stops the finalizer from running, so the same art is not
        /// released a second time.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);            
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases one reference per unique texture source. The disposing flag does not change
        /// what is released, and the method does nothing when buildTerrain was never called.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (loadedTextures != null)
            {                       
                // A null source, or one that is not in BACKDROP.sectorArt, is skipped, so a partly
                // built terrain list does not throw here.
                foreach (string s in  loadedTextures.uniqueSources)
                {
                    if (s != null)
                        if (BACKDROP.sectorArt.ContainsKey(s))
                        {
                            BACKDROP.sectorArt[s].release();
                        }
                }
            }
        }

       

        /// <summary>
        /// Stops both this session, through the paused flag checked in update, and the global
        /// process register. While paused, update still runs runEvent, which is how the reward
        /// dialogue can finish and resume play.
        /// </summary>
        public override void pause()
        {
            paused = true;
            PROCESS_REGISTER.pause();
        }

        /// <summary>
        /// Mirrors pause. runEvent calls it only after the next wave has spawned, so new ships
        /// start moving together with the rest of the session.
        /// </summary>
        public override void unpause()
        {
            paused = false;
            PROCESS_REGISTER.start();
        }

        /// <summary>
        /// Asks the current world for simple terrain tinted with the given colour and keeps the
        /// returned texture list for Dispose.
        /// </summary>
        public void buildTerrain(Color c)
        {
            loadedTextures = PLAYER.currentWorld.getSimpleSessionTerrain(this, c);

        }

        
        /// <summary>
        /// Order per frame: simulate and collide only when not paused, then the one-time mass
        /// check, then runEvent (which runs even while paused), and finally the base update.
        /// </summary>
        public override void update(float elapsed)
        {
            if (!paused)
            {
                localUpdate(elapsed);

                checkCollisions(elapsed);

                // localUpdate has already drained newcorpses at the top of this frame. Entries
                // seen here were queued during checkCollisions, so they are killed now and moved
                // into corpses on the next localUpdate.
                foreach (Crew c in newcorpses)
                {
                    if (c.state != CrewState.dead)
                    {
                        c.kill();
                    }
                }
            }

            // This runs on the first frame whether or not the session is paused, so the first
            // wave's countdown is ready before runEvent is called.
            if(!bInitialCheckDone)
            {
                bInitialCheckDone = true;
                InitialCheck();
            }

            runEvent(elapsed);

            base.update(elapsed);
        }

        /// <summary>
        /// Heavier player ships get a longer wait before the opening dialogue.
        /// </summary>
        void InitialCheck()
        {
            PlayerMass = PLAYER.currentShip.checkMass();
            // The timer is 2 seconds plus one second per 6000 mass units. Example: a ship of 12000
            // mass gets 2 + 2 = 4 seconds, and one of 3000 mass gets 2.5 seconds.
            spawnTimer = 2.0f + ((float)PlayerMass / (float) 6000);           
                        
        }

     



        /// <summary>
        /// A two-state machine keyed on dialogue. While it is null, it counts live enemies and,
        /// once none remain and the timer runs out, opens the reward dialogue. While it is set, it
        /// waits for the dialogue to report removeMe, then applies the reward and spawns the next
        /// wave.
        /// </summary>
        void runEvent(float elapsed)
        {
            
            
            if (dialogue == null)
            {
                int remain = 0;

                // A ship counts as an enemy only if it is not the player's ship, not in the
                // dead-ship faction, and not a known ally. Wrecks and escorts therefore never hold
                // up the end of a wave.
                foreach (Ship check in allShips.Values)
                {
                    if (check != PLAYER.currentShip)
                        if (check.faction != CONFIG.deadShipFaction)
                            if(!PlayerAllies.Contains(check.id))
                                remain++;
                }

                // The countdown only runs on frames where no enemy is left, and it is not reset if
                // an enemy appears mid-countdown, so any time already counted down is kept.
                if (remain == 0)
                {
                    spawnTimer -= elapsed;

                    if (spawnTimer <= 0.0f)
                    {
                        // Every wave after the first gets a fixed 3-second delay, not the
                        // mass-based one from InitialCheck.
                        spawnTimer = 3.0f;
                        // The order matters. The session is paused before ships are removed, and
                        // stage is incremented before offerDialogue, so the dialogue is picked for
                        // the stage just completed. On the first pass stage goes from -1 to 0.
                        pause();
                        postFightPhase();
                        stage++;
                        offerDialogue();
                    }

                }
            }
            else
            {
                // Cleanup of wrecks runs first, then the reward, so reward allies and drones are
                // not swept away. The wave spawns after the reward, so a chosen waveAdvancement
                // already applies to it. dialogue is cleared before unpausing, so the next frame
                // counts enemies again.
                if (dialogue.removeMe)
                {                   
                    preSpawnPhase();
                    doReward();                    
                    spawnPhase();
                    dialogue = null;
                    unpause();
                }
            }
        }

        /// <summary>
        /// Builds a one-level dialogue tree for the stage just finished. root holds the barkeep's
        /// line, and up to three child nodes c1 to c3 carry reward opcodes. doReward splits
        /// dialogue.opcode into a low action code (bits 0 to 14) and a high code (bits 16 and up),
        /// and the opcodes set here follow that layout. cont is a child on which this method never
        /// sets an opcode.
        /// </summary>
        void offerDialogue()
        {
            DialogueTree root = new DialogueTree();

            DialogueTree cont = new DialogueTree();
            DialogueTree c1 = new DialogueTree();
            DialogueTree c2 = new DialogueTree();
            DialogueTree c3 = new DialogueTree();
            
            // Current mass as a fraction of the hull's maximum, used by the repair stages.
            // Example: 9500 out of 10000 gives 0.95, which is below the 0.99 threshold, so a
            // single repair drone (action 14) is offered.
            float playerRatio = (float)PLAYER.currentShip.checkMass() / (float)PLAYER.currentShip.shipMetric.MaxMass;
            // The same sum that spawnPhase uses, so a player who skipped ahead gets the dialogue
            // for the wave they actually fought.
            int nextStage = stage + waveAdvancement;

            switch (nextStage)
            {
                // Reached only while stage is 0 and waveAdvancement is 0, which is the start of a
                // run. The reset here clears any advancement before the player picks a difficulty.
                case 0 :
                    {
                        waveAdvancement = 0;
                        //opening dialogue

                        DialogueTree c0 = new DialogueTree();
                        root.text = "Welcome to the ship testing survival arena. The purpose of this mode is to test designs against ever increasing waves of enemies. There is no prize at the end aside from death, or maybe the game crashing if you survive long enough. What do I know, I didn't write this junk, I'm designed to serve liquor.";
                        root.addOption("Got it.", c0);

                        c0.text = "Stay alive and kill all enemy crew to advance to the next stage";

                        // Actions 10 and 11 set waveAdvancement to 10 and 20. Because doReward
                        // runs before spawnPhase, the first wave is then wave 10 or 20 instead of
                        // wave 0.
                        c2.opcode = 10;
                        c3.opcode = 11;


                        // The easy option leads to cont, so the run starts at wave 0 with no
                        // advancement.
                        c0.addOption("Start with something easy. My ship isn't the best.", cont);
                        c0.addOption("I have a decent ship. Skip the boring stuff.", c2);
                        c0.addOption("My ship is really good. Give me a challenge.", c3);

                        break;
                    }
                // The talent-point gifts here and in cases 6, 18 and 20 are capped by the player's
                // current points. Example: at stage 2 a player with 0 points gets action 3 (+1
                // point), while one who already has 1 or more just continues.
                case 2:
                    {
                        if (PLAYER.talents.talentPoints < 1) {
                            // The text shows stage, not nextStage. After a skip-ahead the number
                            // displayed is lower than the case chosen, for example "Stage 3" for
                            // case 13.
                            root.text = "Stage " + stage.ToString() + " complete. You earned a mastery point.";

                            c2.opcode = 3;
                            root.addOption("Yay! A mastery point.", c2);
                        }
                        else
                        {
                            root.text = "Stage " + stage.ToString() + " complete.";
                            root.addOption("Next stage.", cont);
                        }
                        break;
                    }
                // Offers one repair drone only when the ship has lost more than 1% of its maximum
                // mass. Otherwise the player continues through cont.
                case 3:
                    {
                        if (playerRatio < 0.99f)
                        {
                            // "P1" formats the ratio as a percentage with one decimal, so 0.95
                            // becomes 95.0 with a percent sign, in the current culture's format.
                            root.text = "Stage " + stage.ToString() + " complete. Your ship is at " + playerRatio.ToString("P1") + "of mass. I will send you a repair drone.";
                            c2.opcode = 14;
                            root.addOption("Next stage.", c2);

                        }
                        else
                        {
                            root.text = "Stage " + stage.ToString() + " complete.";
                            root.addOption("Next stage.", cont);
                        }
                        break;
                    }
                // A three-way choice: action 27 spawns two or three allied hull-34 ships, action 9
                // puts a NanoAura(0, 12) item in inventory, and action 15 sends two repair drones.
                case 4:
                    {
                        root.text = "Stage " + stage.ToString() + " complete. Choose a reward.";                       
                        c2.opcode = 27;
                        c3.opcode = 9;
                        c1.opcode = 15;

                        root.addOption("Some friendly interceptor fighters for next stage", c2);
                        root.addOption("Ship repairing aura implant.", c3);
                        root.addOption("Drones that will temporarily repair my ship", c1);                        
                        break;
                    }
                case 5:
                    {
                        root.text = "Stage " + stage.ToString() + " complete. Sending you some repair drones.";
                        c2.opcode = 15;
                        root.addOption("Yay! Go next.", c2);
                        break;
                    }
                // Same pattern as case 2, with the cap raised to fewer than 3 existing talent
                // points.
                case 6:
                {
                        if (PLAYER.talents.talentPoints < 3)
                        {
                            root.text = "Stage " + stage.ToString() + " complete. You earned a mastery point.";

                            c2.opcode = 3;
                            root.addOption("Yay! A mastery point.", c2);
                        }
                        else
                        {
                            root.text = "Stage " + stage.ToString() + " complete.";
                            root.addOption("Next stage.", cont);
                        }
                        break;
                }
                case 7:
                {
                        if (playerRatio < 0.99f)
                        {
                            root.text = "Stage " + stage.ToString() + " complete. Your ship is at " + playerRatio.ToString("P1") + "of mass. I will send you a repair drone.";
                            c2.opcode = 14;
                            root.addOption("Next stage.", c2);

                        }
                        else
                        {
                            root.text = "Stage " + stage.ToString() + " complete.";
                            root.addOption("Next stage.", cont);
                        }
                        break;
                    }
                case 8:
                    {
                        root.text = "Stage " + stage.ToString() + " complete. Choose a reward.";                        
                        c2.opcode = 1;
                        c3.opcode = 2;
                        c1.opcode = 15;

                        root.addOption("Crew member with nano repair aura.", c2);
                        root.addOption("Shield repairing aura implant.", c3);
                        root.addOption("Drones that will temporarily repair my ship", c1);
                        break;
                    }
                case 9:
                    {
                        root.text = "Stage " + stage.ToString() + " complete. Choose a reward.";                      
                        c2.opcode = 1;
                        c3.opcode = 3;                        
                        c1.opcode = 16;

                        root.addOption("Crew member with nano repair aura.", c2);
                        root.addOption("A Mastery point.", c3);
                        root.addOption("Drones that will temporarily repair my ship", c1);
                        break;
                    }
                // Uses a looser threshold than cases 3 and 7: a drone is offered only once mass
                // falls below 96% of the maximum.
                case 11:
                    {
                        if (playerRatio < 0.96f)
                        {
                            root.text = "Stage " + stage.ToString() + " complete. Your ship is at " + playerRatio.ToString("P1") + "of mass. I will send you a repair drone.";
                            c2.opcode = 14;
                            root.addOption("Next stage.", c2);

                        }
                        else
                        {
                            root.text = "Stage " + stage.ToString() + " complete.";
                            root.addOption("Next stage.", cont);
                        }
                        break;
                    }
                case 12:
                    {
                        root.text = "Stage " + stage.ToString() + " complete. You earned a mastery point.";

                        c2.opcode = 3;
                        root.addOption("Yay! A mastery point.", c2);
                        break;
                    }
                // 65536000 is 1000 shifted left by 16 with an action of 0, so doReward runs no
                // action and only spawnRepairDronesForAllies. Because postFightPhase has already
                // removed the ally ships that were in allShips, allies still in PlayerAllies at
                // that point get drones.
                case 13:
                    {
                        root.text = "Stage " + stage.ToString() + " complete. Choose a reward.";                        
                        c2.opcode = 15;
                        c3.opcode = 27;
                        c1.opcode = 65536000;

                        root.addOption("Drones that will temporarily repair my ship.", c2);
                        root.addOption("Some escort ships.", c3);
                        root.addOption("Drones that will repair your allies.", c1);
                        break;
                    }
                case 14:
                    {
                        root.text = "Stage " + stage.ToString() + " complete. I will send you some repair drones.";

                        c2.opcode = 15;
                        root.addOption("Next stage.", c2);

                        break;
                    }
                case 15:
                    {
                        root.text = "Stage 15 complete. Choose a reward.";
                       c2.opcode = 4;
                        c3.opcode = 5;
                        c1.opcode = 6;

                        root.addOption("Crew with dodge chance defensive aura.", c2);
                        root.addOption("Crew with bullet damage aura.", c3);
                        root.addOption("Crew with shield regenerating aura.", c1);
                        break;
                    }
                case 16:
                    {
                        root.text = "Stage " + stage.ToString() + " complete. Choose a reward.";
                        c2.opcode = 27;
                        c3.opcode = 1;
                        c1.opcode = 15;

                        root.addOption("Some friendly interceptor fighters", c2);
                        root.addOption("Crew member with nano repair aura.", c3);
                        root.addOption("Drones that will temporarily repair my ship", c1);
                        break;
                    }
                case 17:
                    {
                        root.text = "Stage " + stage.ToString() + " complete. I will send you some repair drones.";

                        c2.opcode = 16;
                        root.addOption("Next stage.", c2);

                        break;
                    }
                case 18:
                    {
                        // Both options point to the same node, so either answer gives action 19
                        // (two talent points). With 5 or more points the gift drops to one.
                        if (PLAYER.talents.talentPoints < 5)
                        {
                            root.text = "Stage " + stage.ToString() + " complete. You earned two mastery poins.";
                            c2.opcode = 19;
                            root.addOption("I'm a master now.", c2);
                            root.addOption("Thanks.", c2);
                        }
                        else
                        {
                            root.text = "Stage " + stage.ToString() + " complete. You earned a mastery point.";
                            c2.opcode = 3;
                            root.addOption("Yay! A mastery point.", c2);
                        }
                        break;
                    }
                // The Pike unlock (action 31, which also sends 3 drones) is offered only while no
                // profile named SSC Pike exists. Once the design is owned, this stage gives four
                // drones instead.
                case 19:
                    {
                        if (hasSSCPikeDesign())
                        {
                            root.text = "Stage " + stage.ToString() + " complete. I will send you some repair drones.";

                            c2.opcode = 16;
                            root.addOption("Next stage.", c2);
                        }
                        else
                        {
                            root.text = "You are doing really well. As a special prize I'll unlock a ship you can play around with in ship designer.";                           
                            c2.opcode = 31;
                            root.addOption("Can't wait to slice something in half with this.", c2);
                        }
                        break;
                    }
                // 65536019 splits into action 19 (two points) with high code 1000 (drones for
                // allies), and 65536003 into action 3 (one point) with high code 1000.
                case 20:
                    {
                        if (PLAYER.talents.talentPoints < 7)
                        {
                            root.text = "Stage " + stage.ToString() + " complete. You earned two mastery poins.";
                            c2.opcode = 65536019;
                            root.addOption("Yay!", c2);                            
                        }
                        else
                        {
                            root.text = "Stage " + stage.ToString() + " complete. You earned a mastery point.";
                            c2.opcode = 65536003;
                            root.addOption("Yay! A mastery point.", c2);
                        }
                        break;
                    }
                case 21:
                    {

                        root.text = "Stage " + stage.ToString() + " complete. Choose a reward.";
               
                        c2.opcode = 4;
                        c3.opcode = 5;
                        c1.opcode = 6;

                        root.addOption("Crew with dodge chance defensive aura.", c2);
                        root.addOption("Crew with bullet damage aura.", c3);
                        root.addOption("Crew with shield regenerating aura.", c1);
                        break;
                    }
                // 65536015 splits into action 15 (two drones for the player) plus high code 1000,
                // which also sends drones to every listed ally.
                case 22:
                    {
                        root.text = "Stage " + stage.ToString() + " complete. I will send you some repair drones.";
                       
                        c2.opcode = 65536015;
                        root.addOption("Next stage.", c2);

                        break;
                    }
                // 65536007 to 65536009 split into actions 7, 8 and 9, each placing an item in the
                // first inventory slot, plus high code 1000 for ally drones.
                case 23:
                    {
                        root.text = "Stage " + stage.ToString() + " complete. Choose a reward.";                        
                        c2.opcode = 65536007;
                        c3.opcode = 65536008;
                        c1.opcode = 65536009;

                        root.addOption("Dodge chance defensive nano aura implant.", c2);
                        root.addOption("Double shot nano aura implant.", c3);
                        root.addOption("Improved nano repair aura implant.", c1);
                        break;
                    }
                case 24:
                    {
                        root.text = "Stage " + stage.ToString() + " complete. Choose a reward.";                        
                        c2.opcode = 6;
                        c3.opcode = 3;
                        c1.opcode = 23;
                        

                        root.addOption("Crew with shield regenerating aura.", c2);
                        root.addOption("Mastery point.", c3);
                        root.addOption("An ally ship for the next round: Exorcist (support ship)", c1);
                        break;
                    }
                // 65536003 gives action 3 (one talent point) and high code 1000, which repairs
                // only allies. The player's ship gets no drones from this opcode.
                case 25:
                    {
                        root.text = "Stage " + stage.ToString() + " complete. You earned a mastery point and will send you some repair drones.";
                        c2.opcode = 65536003;
                        root.addOption("Next stage.", c2);

                        break;
                    }
                // With high code 1001, 1001 shifted left by 16 is 65601536. These opcodes add 4, 5
                // and 6 to it, giving crew actions 4, 5 and 6 together with four player drones and
                // drones for allies.
                case 26:
                    {
                        root.text = "Stage " + stage.ToString() + " complete. Choose a reward. I'll also send you some repair drones.";
                        c2.opcode = 65601540;
                        c3.opcode = 65601541;
                        c1.opcode = 65601542;

                        root.addOption("Crew with dodge chance defensive aura.", c2);
                        root.addOption("Crew with bullet damage aura.", c3);
                        root.addOption("Crew with shield regenerating aura.", c1);
                        break;
                    }
                // 65601555 is 65601536 + 19: two talent points plus the 1001 drones. The plain
                // option gives action 19 with no drones.
                case 27:
                    {
                        root.text = "Stage " + stage.ToString() + " complete. You earned two mastery poins.";
                        c2.opcode = 19;
                        c3.opcode = 65601555;
                        root.addOption("I'm so good at this.", c2);
                        root.addOption("Hey, send me some repair drones too!", c3);                       
                        break;
                    }
                case 28:
                    {
                        root.text = "Stage " + stage.ToString() + " complete. I will send you some repair drones.";
                        
                        c2.opcode = 16;
                        root.addOption("Next stage.", c2);

                        break;
                    }
                // 65601552 is 65601536 + 16: four drones from action 16 plus four more and ally
                // drones from high code 1001.
                case 29:
                    {
                        root.text = "Stage " + stage.ToString() + " complete. Which one do you want?";
                        c2.opcode = 65601552;
                        c3.opcode = 3;
                        c1.opcode = 6;

                        root.addOption("Lots of repair drones.", c2);
                        root.addOption("Mastery point.", c3);
                        root.addOption("Crew with shield regenerating aura.", c1);
                        break;
                    }
                case 30:
                    {
                        root.text = "Stage " + stage.ToString() + " complete. You earned a mastery point.";
                        c2.opcode = 3;
                        c3.opcode = 65601539;
                        root.addOption("Yay! A mastery point.", c2);
                        root.addOption("Hey, send me some repair drones too!", c3);
                        break;
                    }
                // Same gating as case 19, for the SSC Arbalest profile, with action 32 (five
                // drones and the unlock).
                case 31:
                    {
                        if (hasSSCArbalestDesign())
                        {
                            root.text = "Stage " + stage.ToString() + " complete. I will send you some repair drones.";
                            
                            c2.opcode = 16;
                            root.addOption("Next stage.", c2);
                        }
                        else
                        {
                            root.text = "You are doing really well. As a special prize I'll unlock a ship you can play around with in ship designer.";
                            c2.opcode = 32;
                            root.addOption("Nice!", c2);
                        }
                        break;
                    }
                case 32:
                    {
                        root.text = "Stage " + stage.ToString() + " complete. Which one do you want?";
                        c2.opcode = 18;
                        c3.opcode = 3;
                        c1.opcode = 6;

                        root.addOption("Crew with super bullet damage aura.", c2);
                        root.addOption("A mastery point.", c3);
                        root.addOption("Crew with shield regenerating aura.", c1);
                        break;
                    }
                case 33:
                    {
                        root.text = "Stage " + stage.ToString() + " complete. Choose a reward.";                        
                        c2.opcode = 12;
                        c3.opcode = 13;
                        c1.opcode = 3;

                        root.addOption("Crew with mobility enhancing defensive aura.", c2);
                        root.addOption("Crew with double shot aura.", c3);
                        root.addOption("Mastery point.", c1);
                        break;
                    }
                case 34:
                    {
                        root.text = "Stage " + stage.ToString() + " complete. I will send you some repair drones.";
                       
                        c2.opcode = 17;
                        root.addOption("Next stage.", c2);

                        break;
                    }
                // 65601558 and 65601559 spawn allied hulls 109 and 93 (actions 22 and 23). High
                // code 1001 then runs after the action switch, so the ship just spawned also gets
                // repair drones.
                case 35:
                    {
                        root.text = "Stage " + stage.ToString() + " complete. Choose a reward. Also sending some repair drones.";
                        c2.opcode = 65601558;
                        c3.opcode = 65601559;
                        c1.opcode = 65601555;

                        root.addOption("An ally ship for the next round: Spear (beam based cruiser)", c2);
                        root.addOption("An ally ship for the next round: Exorcist (support ship)", c3);
                        root.addOption("Two mastery points", c1);                       
                        break;
                    }
                case 36:
                    {
                        root.text = "Stage " + stage.ToString() + " complete. You earned a mastery point.";
                        c2.opcode = 3;
                        root.addOption("Yay! A mastery point.", c2);

                        break;
                    }
                case 37:
                    {
                        root.text = "Stage " + stage.ToString() + " complete. I will send you some repair drones.";
                       
                        c2.opcode = 16;
                        root.addOption("Next stage.", c2);

                        break;
                    }
                // 65601553 is action 17 (eight drones) plus high code 1001 (four more and ally
                // drones), so twelve drones go to the player.
                case 38:
                    {
                        root.text = "Stage " + stage.ToString() + " complete. Sending you lots of repair drones.";
                       
                        c2.opcode = 65601553;
                        root.addOption("Thanks.", c2);
                        
                        break;
                    }
                case 39:
                    {
                        root.text = "You've just beaten the Arbalest, the most advanced missile platform SSC has deployed so far. Heres a mastery point and some repair drones.";
                        c2.opcode = 65601539;
                        root.addOption("Let's do this!", c2);

                        break;
                    }
                case 40:
                    {
                        root.text = "You've just beaten a Halberd, the best beam ship currently in game. Heres a mastery point and some repair drones. I doubt you'll survive next phase.";
                        c2.opcode = 65601539;
                        root.addOption("Let's do this!", c2);

                        break;
                    }
                // Actions 25 and 26 each spawn an allied ship with six drones, and high code 1000
                // then adds drones for that new ally.
                case 41:
                    {
                        root.text = "You've just beaten a Seraphim, arguably the strongest ship available currently. I recommend stopping here. From here on out its just more and more Seraphims. Here, take one of these.";
                        c2.opcode = 65536025;
                        c3.opcode = 65536026;

                        root.addOption("An ally ship for the next round: Inquisitor Mk2 (battlecruiser)", c2);
                        root.addOption("An ally ship for the next round: Arbalest (missile ship)", c3);                        
                        break;
                    }                
                // Reached only when nextStage is exactly 51. Action 40 unlocks the profiles, gives
                // a point and drones, then returns to the menu and ends the run.
                case 51:
                    {
                        root.text = "You've reached a secret reward for people like you.";
                        c2.opcode = 40;
                        root.addOption("I knew there was one.", c2);
                        root.addOption("Nice.", c2);
                        break;
                    }
                // Handles every nextStage with no case of its own. Above 40, except 51, each stage
                // pays out action 20 (eight drones, a point and an allied hull 38) plus ally
                // drones. Stages of 40 or below fall through to a plain continue.
                default:
                    {
                        if (stage + waveAdvancement > 40)
                        {
                            root.text = "Stage " + stage.ToString() + " complete. Heres a mastery point, an allied ship and some repair drones.";
                            c2.opcode = 65536020;
                            root.addOption("Let's go!", c2);
                            root.addOption("...", c2);
                        }
                        else
                        {
                            root.text = "Stage " + stage.ToString() + " complete.";
                            root.addOption("Next stage.", cont);
                        }
                        break;
                    }
            }

            // Handing the dialogue to SCREEN_MANAGER displays it. runEvent then polls this same
            // object for removeMe and for the chosen opcode.
            dialogue = new DialogueSelectRev2(new RobotBarkeep(), root);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        /// <summary>
        /// Applies the reward picked in the closing dialogue. It must run after preSpawnPhase, so
        /// spawned allies and crew are not removed as wrecks, and before spawnPhase, so a
        /// waveAdvancement change takes effect on this wave.
        /// </summary>
        void doReward()
        {
            // The low 15 bits select the action and the value shifted right by 16 selects an extra
            // effect. Example: 65601555 gives a = 19 (two talent points) and b = 1001 (player and
            // ally drones). Small opcodes such as 15 give b = 0, which matches no case.
            int a = dialogue.opcode & 0x7fff;
            int b = dialogue.opcode >> 16;

            switch (a)
            {
                // Crew rewards all follow one pattern: a new Crew holding an aura utility, placed
                // on the player's team and faction at the avatar's position, then added to the
                // current cosm. Only the utility and shirt differ between cases.
                case 1 :
                    {
                        Crew a_aura = new Crew();
                        a_aura.heldUtility = new NanoAura(0, 1);
                        a_aura.vanityItem = new Shirt(vanityItemType.red_shirt);
                        a_aura.team = PLAYER.currentTeam;
                        a_aura.faction = PLAYER.avatar.faction;
                        a_aura.factionless = false;
                        a_aura.pendingPosition = PLAYER.avatar.position;
                        PROCESS_REGISTER.currentCosm.addCrew(a_aura);
                        break;
                    }
                // Item rewards go into the avatar's first slot through placeInFirstSlot, and an
                // alert confirms the addition.
                case 2:
                    {
                        //item add
                        PLAYER.avatar.placeInFirstSlot(new NanoAura(6, 12));
                        SCREEN_MANAGER.alerts.Enqueue("Item added to inventory");
                        break;
                    }
                case 3:
                    {
                        //special
                        PLAYER.talents.talentPoints++;
                        break;
                    }
                case 4: //dodge aura
                    {
                        Crew a_aura = new Crew();
                        a_aura.heldUtility = new EmergencyDisplacementOrb(13.0f) ;
                        a_aura.vanityItem = new Shirt(vanityItemType.red_shirt);
                        a_aura.team = PLAYER.currentTeam;
                        a_aura.faction = PLAYER.avatar.faction;
                        a_aura.factionless = false;
                        a_aura.pendingPosition = PLAYER.avatar.position;
                        PROCESS_REGISTER.currentCosm.addCrew(a_aura);
                        break;
                    }
                case 5:// bullet damage aura
                    {
                        Crew a_aura = new Crew();
                        a_aura.heldUtility = new BulletEnhancer(5);
                        a_aura.vanityItem = new Shirt(vanityItemType.red_shirt);
                        a_aura.team = PLAYER.currentTeam;
                        a_aura.faction = PLAYER.avatar.faction;
                        a_aura.factionless = false;
                        a_aura.pendingPosition = PLAYER.avatar.position;
                        PROCESS_REGISTER.currentCosm.addCrew(a_aura);
                        break;
                    }
                case 6://nano aura
                    {
                        Crew a_aura = new Crew();
                        a_aura.heldUtility = new NanoAura(6, 12);
                        a_aura.vanityItem = new Shirt(vanityItemType.red_shirt);
                        a_aura.team = PLAYER.currentTeam;
                        a_aura.faction = PLAYER.avatar.faction;
                        a_aura.factionless = false;
                        a_aura.pendingPosition = PLAYER.avatar.position;
                        PROCESS_REGISTER.currentCosm.addCrew(a_aura);
                        break;
                    }
                case 7:
                    {
                        PLAYER.avatar.placeInFirstSlot(new EmergencyDisplacementOrb(16.0f));
                        SCREEN_MANAGER.alerts.Enqueue("Item added to inventory");                       
                        break;
                    }
                case 8:
                {
                        PLAYER.avatar.placeInFirstSlot(new DoubleShotCapacitor(14.0f));
                        SCREEN_MANAGER.alerts.Enqueue("Item added to inventory");
                        break;

                    }
                case 9:
                    {
                        PLAYER.avatar.placeInFirstSlot(new NanoAura(0, 12));
                        SCREEN_MANAGER.alerts.Enqueue("Item added to inventory");
                      
                        break;
                    }
                // Actions 10 and 11 only change the offset used by spawnPhase and later dialogues.
                // They grant nothing else.
                case 10:
                    {
                        waveAdvancement = 10;                       
                        break;
                    }
                case 11:
                    {
                        waveAdvancement = 20;
                       
                        break;
                    }
                case 12:
                    {
                    Crew a_aura = new Crew();
                    a_aura.heldUtility = new AbsorbShotSpeed(5.0f);
                    a_aura.vanityItem = new Shirt(vanityItemType.red_shirt);
                    a_aura.team = PLAYER.currentTeam;
                    a_aura.faction = PLAYER.avatar.faction;
                    a_aura.factionless = false;
                    a_aura.pendingPosition = PLAYER.avatar.position;
                    PROCESS_REGISTER.currentCosm.addCrew(a_aura);
                    break;
                    }
                case 13:
                    {
                    Crew a_aura = new Crew();
                    a_aura.heldUtility = new DoubleShotCapacitor(10.0f);
                    a_aura.vanityItem = new Shirt(vanityItemType.red_shirt);
                    a_aura.team = PLAYER.currentTeam;
                    a_aura.faction = PLAYER.avatar.faction;
                    a_aura.factionless = false;
                    a_aura.pendingPosition = PLAYER.avatar.position;
                    PROCESS_REGISTER.currentCosm.addCrew(a_aura);
                    break;
                    }
                // Actions 14 to 17 send 1, 2, 4 and 8 repair drones to the player's current
                // position.
                case 14:
                    {
                        //--single repair drone
                        spawnRepairDronesForPlayer(PLAYER.currentShip.position, 1);                            
                        break;
                    }
                case 15:
                    {
                        spawnRepairDronesForPlayer(PLAYER.currentShip.position, 2);
                        break;
                    }
                case 16:
                    {
                        //drone cluster
                        spawnRepairDronesForPlayer(PLAYER.currentShip.position, 4);
                        break;
                    }
                case 17:
                    {
                        spawnRepairDronesForPlayer(PLAYER.currentShip.position, 8);
                        break;
                    }
                case 18:
                    {
                        Crew a_aura = new Crew();
                        a_aura.heldUtility = new BulletEnhancer(18);
                        a_aura.vanityItem = new Shirt(vanityItemType.crew_shirt);
                        a_aura.team = PLAYER.currentTeam;
                        a_aura.faction = PLAYER.avatar.faction;
                        a_aura.factionless = false;
                        a_aura.pendingPosition = PLAYER.avatar.position;
                        PROCESS_REGISTER.currentCosm.addCrew(a_aura);
                        break;
                    }
                case 19: //2 mastery points
                    {
                        PLAYER.talents.talentPoints++;
                        PLAYER.talents.talentPoints++;
                        break;
                    }                 
                // Combines eight drones, a talent point and an allied hull 38 ship. This is the
                // reward for every stage past 40 that falls to the default dialogue case.
                case 20: //reward - mastery point, an allied ship and repair drones
                    {
                        spawnRepairDronesForPlayer(PLAYER.currentShip.position, 8);
                        PLAYER.talents.talentPoints++;
                        spawnSupportShip(38);
                        break;
                    }
                case 21:
                    {
                        spawnSupportShip(38);//exorcist mk1
                        spawnRepairDronesForPlayer(PLAYER.currentShip.position, 2);//drones
                        break;
                    }
                case 22:
                    {
                        spawnSupportShip(109);//spear
                        spawnRepairDronesForPlayer(PLAYER.currentShip.position, 2);
                        break;
                    }
                case 23:
                    {
                        spawnSupportShip(93);// exorcist
                        spawnRepairDronesForPlayer(PLAYER.currentShip.position, 2);
                        break;
                    }
                case 24:
                    {
                        spawnSupportShip(94); // shrike
                        spawnRepairDronesForPlayer(PLAYER.currentShip.position, 2);
                        break;
                    }
                case 25:
                    {
                        spawnSupportShip(97); // inquisitor mk2
                        spawnRepairDronesForPlayer(PLAYER.currentShip.position, 6);
                        break;
                    }
                case 26:
                    {
                        spawnSupportShip(91); // arbalest
                        spawnRepairDronesForPlayer(PLAYER.currentShip.position, 6);
                        break;
                    }
                // Always spawns two allied hull-34 ships and a third half of the time.
                // RANDOM.NextDouble is below 0.5 with even odds.
                case 27:
                    {
                        spawnSupportShip(34); // interceptors
                        spawnSupportShip(34);
                        if (RANDOM.NextDouble() < 0.5)
                        spawnSupportShip(34);
                        break;
                    }
                case 28:
                    {
                        spawnSupportShip(66); // carrier
                        break;
                    }
                case 31:
                    {
                        //ship unlock pike
                        spawnRepairDronesForPlayer(PLAYER.currentShip.position, 3);
                        UnlockSSCPike();
                        SCREEN_MANAGER.alerts.Enqueue("Unlocked SSC Pike for ship designer");
                        break;
                    }
                case 32:
                    {
                        //ship unlock Arbalest
                        spawnRepairDronesForPlayer(PLAYER.currentShip.position, 5);
                        UnlockSSCArbalest();
                        SCREEN_MANAGER.alerts.Enqueue("Unlocked SSC Arbalest for ship designer");
                        break;
                    }
                // The closing reward. endArena runs after the unlocks, so the screen changes only
                // once the profiles have been saved.
                case 40:
                    {
                        //ship unlock T2.5 line
                        spawnRepairDronesForPlayer(PLAYER.currentShip.position, 8);
                        PLAYER.talents.talentPoints++;
                        UnlockT2point5Line();
                        SCREEN_MANAGER.alerts.Enqueue("Unlocked SSC T2.5 ships for ship designer");

                        endArena();
                        break;
                    }
                default: { break; }
            }

            // Runs after the action switch, so allies created by the action already sit in
            // PlayerAllies and receive drones. 1000 repairs allies only, and 1001 also sends four
            // drones to the player.
            switch (b)
            {
                case 1000:
                    {
                        spawnRepairDronesForAllies();
                        break;
                    }
                case 1001:
                    {
                        spawnRepairDronesForPlayer(PLAYER.currentShip.position, 4);
                        spawnRepairDronesForAllies();
                        break;
                    }
                default: { break; }
            }
            
                // Both halves are recorded even when they are 0, so each reward adds two entries.
                GatheredRewards.Add(a);
            GatheredRewards.Add(b);
        }

        /// <summary>
        /// Linear search of the saved ship profiles by exact name. It returns false when the
        /// profile list is null or empty.
        /// </summary>
        bool hasSSCPikeDesign()
        {
            if (PROGRESS.ShipProfiles != null)
                if (PROGRESS.ShipProfiles.Count() > 0)
                {
                    foreach (Profile pr in PROGRESS.ShipProfiles)
                        if (pr.name == "SSC Pike") return true;
                }
                
            return false;
        }

        bool hasSSCArbalestDesign()
        {
            if (PROGRESS.ShipProfiles != null)
                if (PROGRESS.ShipProfiles.Count() > 0)
                {
                    foreach (Profile pr in PROGRESS.ShipProfiles)
                        if (pr.name == "SSC Arbalest") return true;
                }

            return false;
        }

        /// <summary>
        /// Leaving for the menu screen is the only way the arena ends from inside this file.
        /// </summary>
        void endArena()
        {
            SCREEN_MANAGER.goto_screen("menu");
        }

        /// <summary>
        /// Runs after the dialogue closes and before rewards. It removes any non-player ship now in
        /// the dead-ship faction and drops its id from PlayerAllies, so the next wave starts on a
        /// clear field.
        /// </summary>
        void preSpawnPhase()
        {
            if (PLAYER.currentShip != null)
            {
                List<Ship> shipdemo_to_remove = new List<Ship>();
                foreach (Ship check in allShips.Values)
                {
                    if (check != PLAYER.currentShip)
                    if (check.faction == CONFIG.deadShipFaction)
                    {
                        shipdemo_to_remove.Add(check);
                    }
                }

                foreach (Ship removing in shipdemo_to_remove)
                {                    
                    PlayerAllies.Remove(removing.id);
                    removeShip(removing);
                    }
                }
        }

        /// <summary>
        /// Runs while paused, just before the dialogue opens. It removes wrecks and every allied
        /// ship, so escorts last only one wave. The targets are collected first because removeShip
        /// cannot run while allShips is being enumerated.
        /// </summary>
        void postFightPhase()
        {
            if (PLAYER.currentShip != null)
            {
                List<Ship> shipdemo_to_remove = new List<Ship>();
                foreach (Ship check in allShips.Values)
                {
                    if (check != PLAYER.currentShip)
                        if (check.faction == CONFIG.deadShipFaction)
                        {
                            shipdemo_to_remove.Add(check);
                        }

                    // This check is not limited to non-player ships and runs separately from the
                    // wreck test, so an ally that is also dead is listed both times.
                    if (PlayerAllies.Contains(check.id))
                    {
                        shipdemo_to_remove.Add(check);
                    }
                }

                foreach (Ship removing in shipdemo_to_remove)
                {
                    PlayerAllies.Remove(removing.id);
                    removeShip(removing);                    
                }
            }
        }

        /// <summary>
        /// Spawns the wave for stage plus waveAdvancement. Each case picks hulls and distances,
        /// then an alert announces either a special border message or the stage number. Patrol
        /// spawns wander toward a random point, while attack spawns head straight for the player.
        /// </summary>
        void spawnPhase()
        {
            string border = null;
            // Example: stage 3 with waveAdvancement 20 spawns case 23, while the alert below still
            // reads "Stage 4 begins".
            int a = stage + waveAdvancement;
            switch (a)
            {

                case 0: //exolaser raider
                    {
                        spawnEnemyPatrol(33, 3000);    
                        break;
                    }
                case 1:// firfly
                    {
                        spawnEnemyPatrol(65, 3000);
                        break; 
                    }
                case 2:
                    {
                        spawnEnemyPatrol(46, 4500);                        
                        break;
                    }
                case 3: // 2 exo and a interceptor
                {
                        spawnEnemyPatrol(34, 4500);
                        spawnEnemyPatrol(33, 3000);
                        spawnEnemyPatrol(33, 3000);                        
                        break;
                    }
                case 4: // heavy coilgun and firefly
                {
                        spawnEnemyPatrol(48, 7500);
                        spawnEnemyPatrol(65, 6500);                        
                        break;
                    }
                case 5: // winderling and firefliesx2
                {
                        spawnEnemyAttack(45, 8000);
                        spawnEnemyAttack(65, 3500);
                        spawnEnemyAttack(65, 6000);
                        break;
                    }
                case 6:// gungnir, 2 fireflies
                    {
                        spawnEnemyPatrol(63, 6000);
                        spawnEnemyAttack(65, 10000);
                        spawnEnemyAttack(65, 10000);
                        break;
                    }
                case 7:// literally death
                {
                        spawnEnemyPatrol(73, 8500);
                        spawnEnemyAttack(65, 6000);
                        spawnEnemyAttack(65, 6000);                       
                        break;
                    }               
                case 8:
                    {
                        spawnEnemyPatrol(66, 6000);
                        break;
                    }
                case 9:
                    {
                        spawnEnemyPatrol(23, 6000); //trident
                        spawnEnemyAttack(23, 6000);
                        spawnEnemyAttack(33, 6000);
                        spawnEnemyAttack(33, 6000);
                        break;
                    }
                case 10: //4 exolasers and 3 minipythons
                    {
                        spawnEnemyAttack(33, 6000);
                        spawnEnemyAttack(33, 6000);
                        spawnEnemyAttack(33, 6000);
                        spawnEnemyAttack(33, 6000);
                        spawnEnemyAttack(34, 6000);
                        spawnEnemyAttack(34, 6000);
                        spawnEnemyAttack(34, 6000);
                        break;
                    }
                case 11: //hunter killer      
                    {
                        spawnEnemyPatrol(39, 6000);
                        break;
                    }
                case 12: // waveborn and an exolaser
                    {
                        spawnEnemyPatrol(41, 6000);
                        spawnEnemyAttack(33, 4500);
                        break;
                    }
                case 13:
                {
                        spawnEnemyAttackGroup(new List<int>{55,33}, 6000f);                        
                        spawnEnemyPatrol(34, 4500);
                        break;
                    }
                case 14:
                    {
                        spawnEnemyPatrol(71, 6000);
                        spawnEnemyAttack(33, 6000);
                        spawnEnemyAttack(33, 6000);
                        break;
                    }
                case 15:// anugnir
                    {
                        spawnEnemyAttackGroup(new List<int> { 54, 65, 65 }, 6000f);                        
                        break;
                    }
                case 16:
                    {
                        spawnEnemyAttack(39, 3000);
                        spawnEnemyAttack(39, 12000);
                        spawnEnemyAttackGroup(new List<int> { 33, 34, 34, 34 }, 6000f);
                        break;
                    }
                case 17:// 2 carriers
                    {
                        spawnEnemyAttack(66, 6000);
                        spawnEnemyAttack(66, 6000);
                        
                        break;
                    }
                case 18: //m43 jackboot and 2 waveborns and interceptor
                {
                        spawnEnemyAttackGroup(new List<int> { 38, 70, 71, 34 }, 9000f);                        
                        break;
                    }
                case 19: //pilum and shrike                   
                {
                        spawnEnemyAttack(71, 12000);
                        spawnEnemyAttack(94, 6000);                        
                        break;
                    }                
                case 20: //watchman and 3 exolasers
                {
                        spawnEnemyAttack(34, 6000);
                        spawnEnemyAttack(33, 6000);
                        spawnEnemyAttackGroup(new List<int>{38,33,33}, 8000f);                       
                        break;
                    }
                case 21: 
                    {
                        spawnEnemyPatrol(109, 6000);
                        break;
                    }
                case 22:
                    {
                        spawnEnemyAttackGroup(new List<int> { 109, 70, 38 }, 6000f);

                        spawnEnemyAttackGroup(new List<int> { 33, 33, 34, 34, 33, 33}, 10000f);
                        spawnEnemyAttack(34, 6000);
                        spawnEnemyAttack(34, 6000);
                        break;
                    }
                case 23: //nugnir, minivalk and 3 exo, minivalk and exo
                {
                        spawnEnemyAttackGroup(new List<int> { 89, 33,34,33,33 }, 8000f);
                        spawnEnemyAttackGroup(new List<int>{  89, 33, 34,33}, 11000f);
                        break;
                    }
                case 24:
                {
                        spawnEnemyAttack(94, 2000);
                        spawnEnemyAttack(38, 7000);
                        spawnEnemyAttack(34, 1000);                       
                        break;
                    }
                case 25:
                {
                        spawnEnemyPatrol(109, 6000);
                        spawnEnemyPatrol(68, 6000);

                        spawnEnemyAttack(38, 6000);
                        spawnEnemyAttack(70, 6000);                        
                        break;
                    }
                case 26: // two pilums, carrier, watchmen , pila
                {
                        spawnEnemyPatrol(68, 6000);
                        
                        spawnEnemyAttack(38, 6000);
                        spawnEnemyAttack(70, 6000);
                        
                        spawnEnemyPatrol(71, 6000);
                        spawnEnemyPatrol(71, 6000);

                        break;
                    }
                case 27: // lancer
                {
                        spawnEnemyPatrol(64, 6000);
                        break;
                    }
                case 28:
                {
                        spawnEnemyAttackGroup(new List<int> {109,109}, 5000f);
                        break;
                    }
                case 29:
                   {
                        spawnEnemyAttack(53, 6000);
                        spawnEnemyAttack(53, 8000);
                        spawnEnemyAttack(54, 6000);
                        spawnEnemyAttack(54, 10000);

                        break;
                    }
                case 30: // lancer
                    {
                        spawnEnemyAttack(64, 6000);
                        break;
                    }
                case 31: // lancer, 2x interceptor
                    {
                        spawnEnemyAttackGroup(new List<int> { 64, 34, 34 }, 6000f);
                        break;
                    }
                case 32: // jmanican, 2x pilum
                    {
                        spawnEnemyAttackGroup(new List<int> { 70, 70 }, 6000f);
                        spawnEnemyAttack(68, 8000);                      
                       
                        break;
                    }
                case 33: // lancer, hg09,phobos
                    {
                        spawnEnemyAttack(64, 6000);
                        spawnEnemyAttack(68, 6000);
                        spawnEnemyAttack(94, 6000);
                        break;
                    }
                case 34:
                    {
                        spawnEnemyAttack(34, 6000);
                        spawnEnemyAttack(94, 6000);
                        break;
                    }
                case 35:
                    {
                        spawnEnemyAttackGroup(new List<int>{93,93,34},7000f);
                        spawnEnemyAttack(34, 6000);
                        break;
                    }
                // Cases 36, 38, 39 and 40 set a custom announcement that replaces the usual stage
                // text.
                case 36:// inquisitor
                    {
                        
                        spawnEnemyAttack(92, 6000);
                        border = "Meet the Inquisitor";                        
                        break;
                    }
                case 37:// chura, coupling
                    {
                        spawnEnemyAttack(82, 6000);
                        spawnEnemyAttack(82, 6000);
                        
                        break;
                    }
                case 38:
                    {
                        spawnEnemyAttackGroup(new List<int>{ 91, 70, 34 }, 7500f);
                        border = "Meet the Arbalest.";
                        break;
                    }
                case 39:
                    {
                        spawnEnemyAttack(111, 9000);
                        spawnEnemyAttack(109, 5000);
                        spawnEnemyAttack(109, 5000);                        
                        border = "Meet the Halberd design";
                        break;
                    }
                case 40:
                    {
                        spawnEnemyAttackGroup(new List<int> { 105, 34, 34,34,34,34 }, 15000f);
                        spawnEnemyAttackGroup(new List<int> { 34, 34 }, 9000f);
                        spawnEnemyAttackGroup(new List<int> { 34, 34 }, 5000f);
                        border = "SERAPHIM!";
                        break;
                    }
                // Every value from 0 to 40 has its own case, so above 40 this branch keeps
                // spawning the endless wave.
                default :
                    {
                        // Endless waves: two hull-105 attackers at 8000 and 15000 distance. From
                        // stage 46 on, a hull-109 attacker is added.
                        if(stage + waveAdvancement > 40)
                        {
                            //endless mode
                            spawnEnemyAttack(105, 8000);
                            spawnEnemyAttack(105, 15000);
                            // This test uses stage alone, not stage plus waveAdvancement, so a
                            // player who skipped ahead reaches the extra spawn at the same stage
                            // count as anyone else.
                            if (stage > 45)
                                spawnEnemyAttack(109, 6000);
                        }
                    else    
                    {
                        spawnEnemyAttack(44, 6000);
                        spawnEnemyAttack(44, 6000);

                        int spawns = (stage - 30);
                        bool row = false;
                        while(spawns > 0)
                        {
                            spawns--;
                            if (row)
                            {
                                spawnEnemyAttack(64, 6000);
                                spawnEnemyAttack(33, 6000);
                                spawnEnemyAttack(34, 6000);
                            }
                            else
                            {
                                spawnEnemyAttack(68, 6000);
                                spawnEnemyAttack(70, 6000);
                                spawnEnemyAttack(71, 6000);
                            }

                        }
                    }

                        break;
                }
            }

            // The stage number shown is stage + 1, so the wave spawned after stage 0's dialogue is
            // announced as "Stage 1 begins".
            if (border != null)
                SCREEN_MANAGER.alerts.Enqueue(border);
            else
                SCREEN_MANAGER.alerts.Enqueue("Stage " + (stage + 1).ToString() + " begins");           
        }

        /// <summary>
        /// Creates one friendly escort of the given hull. It gets a new world id and faction 2, is
        /// placed near a random point snapped to pathable space, and is crewed by a new team told
        /// to escort the player. It is then registered in PlayerAllies and added to the session.
        /// </summary>
        void spawnSupportShip(int hull)
        {

            Ship support = SHIPBAG.makeEnemy(hull);
            support.id = PLAYER.currentWorld.getUID();
            support.setFaction((ulong)2);
            // The position is the value of RANDOM.squareVector(100f) itself, not an offset from
            // the player. FindNearestPathableLocation then moves it out of blocked space.
            support.position = RANDOM.squareVector(100f);
            Vector2 location = new Vector2();
            location = new Vector2();
            NavManager.FindNearestPathableLocation(support.position, out location);
            support.position = location;

            // If the ship has no crew, First() throws InvalidOperationException. The catch
            // swallows it and the ship is still added, just without the escort goal.
            try
            {
                CrewTeam support_team = new CrewTeam();
                support_team.threats.Add(3);
                foreach (Crew c in support.cosm.crew.Values)
                {
                    c.team = support_team;
                    c.factionless = false;
                    c.faction = 2;
                }

                support.cosm.crew.First().Value.team.threats.Add(3);
                support.cosm.crew.First().Value.team.goalType = ConsoleGoalType.kill_enemies_escort;
                support.cosm.crew.First().Value.team.focus = PLAYER.currentShip.id;
            }
            catch { }

            // The ally is registered before addLocalShip, so from its first frame runEvent never
            // counts it as an enemy.
            PlayerAllies.Add(support.id);

            // cosm.init runs after the ship joins the session, which is the order all spawn
            // helpers here use.
            addLocalShip(support, SessionEntry.flyin);
            support.cosm.init();
        }

         /// <summary>
         /// Same setup as spawnSupportShip, but every hull shares one random spawn point, each
         /// offset by up to 100 units. The group arrives together. A null list spawns nothing.
         /// </summary>
         void spawnSupportGroup(List<int> hulls, float distance = 6000f)
        {
            if (hulls == null)
                return;


            // The distance sets the size of the square the group point is drawn from, so larger
            // values can place the group further out.
            Vector2 spawnPoint = RANDOM.squareVector(distance);

            foreach (int singleHull in hulls)
            {
                Ship support = SHIPBAG.makeEnemy(singleHull);
                support.id = PLAYER.currentWorld.getUID();
                support.setFaction((ulong)2);
                support.position = spawnPoint + RANDOM.squareVector(100f);
                Vector2 location = new Vector2();
                location = new Vector2();
                NavManager.FindNearestPathableLocation(support.position, out location);
                support.position = location;

                try
                {
                    CrewTeam support_team = new CrewTeam();
                    support_team.threats.Add(3);
                    foreach (Crew c in support.cosm.crew.Values)
                    {
                        c.team = support_team;
                        c.factionless = false;
                        c.faction = 2;
                    }

                    support.cosm.crew.First().Value.team.threats.Add(3);
                    support.cosm.crew.First().Value.team.goalType = ConsoleGoalType.kill_enemies_escort;
                    support.cosm.crew.First().Value.team.focus = PLAYER.currentShip.id;
                }
                catch { }

                PlayerAllies.Add(support.id);

                addLocalShip(support, SessionEntry.flyin);
                support.cosm.init();
            }
        }

        /// <summary>
        /// Spawns one enemy in faction 3 that aggros on the player's ship. Its crew team lists
        /// faction 2, the allies' faction, as a threat and has a kill_target goal focused on the
        /// player.
        /// </summary>
        void spawnEnemyAttack(int hull, float distance = 6000f)
        {
            Ship attacker = SHIPBAG.makeEnemy(hull);
            attacker.id = PLAYER.currentWorld.getUID();
            attacker.setFaction((ulong)3);

            // Aggro is set before the position and crew, and depends on PLAYER.currentShip being
            // set when the wave spawns.
            attacker.aggro(PLAYER.currentShip.id, this);
            attacker.position = RANDOM.squareVector(distance);
            
            Vector2 location = new Vector2();
            location = new Vector2();
            NavManager.FindNearestPathableLocation(attacker.position, out location);
            attacker.position = location;

            try
            {
                CrewTeam attack_team = new CrewTeam();
                attack_team.threats.Add(2);
                foreach (Crew c in attacker.cosm.crew.Values)
                {
                    c.team = attack_team;
                    c.factionless = false;
                    c.faction = 3;
                }

                attacker.cosm.crew.First().Value.team.threats.Add(2);
                attacker.cosm.crew.First().Value.team.goalType = ConsoleGoalType.kill_target;
                attacker.cosm.crew.First().Value.team.focus = PLAYER.currentShip.id;
            }
            catch { }

            addLocalShip(attacker, SessionEntry.flyin);
            attacker.cosm.init();
        }

        /// <summary>
        /// Like spawnEnemyAttack, but all hulls share one random point drawn within the given
        /// distance, each offset by up to 150 units, so the group attacks as a cluster.
        /// </summary>
        void spawnEnemyAttackGroup(List<int> hulls, float distance = 6000f)
        {
            if (hulls == null)
                return;
            Vector2 spawnPoint = RANDOM.squareVector(distance);

            foreach (int singleHull in hulls)
            {
                Ship attacker = SHIPBAG.makeEnemy(singleHull);
                attacker.id = PLAYER.currentWorld.getUID();
                attacker.setFaction((ulong)3);

                attacker.aggro(PLAYER.currentShip.id, this);
                attacker.position = spawnPoint + RANDOM.squareVector(150f);

                Vector2 location = new Vector2();
                location = new Vector2();
                NavManager.FindNearestPathableLocation(attacker.position, out location);
                attacker.position = location;


                try
                {
                    CrewTeam attack_team = new CrewTeam();
                    attack_team.threats.Add(2);
                    foreach (Crew c in attacker.cosm.crew.Values)
                    {
                        c.team = attack_team;
                        c.factionless = false;
                        c.faction = 3;
                    }

                    attacker.cosm.crew.First().Value.team.threats.Add(2);
                    attacker.cosm.crew.First().Value.team.goalType = ConsoleGoalType.kill_target;
                    attacker.cosm.crew.First().Value.team.focus = PLAYER.currentShip.id;
                }
                catch { }

                addLocalShip(attacker, SessionEntry.flyin);
                attacker.cosm.init();
            }

        }

        /// <summary>
        /// Same as spawnEnemyAttack except for the crew goal. The team patrols toward a random
        /// destination on this session's grid instead of targeting the player, although the ship
        /// still aggros on the player.
        /// </summary>
        void spawnEnemyPatrol(int hull, float distance = 6000f)
        {
            Ship patroller = SHIPBAG.makeEnemy(hull);
            patroller.id = PLAYER.currentWorld.getUID();
            patroller.setFaction((ulong)3);

            patroller.aggro(PLAYER.currentShip.id, this);
            patroller.position = RANDOM.squareVector(distance);
            Vector2 location = new Vector2();
            location = new Vector2();
            NavManager.FindNearestPathableLocation(patroller.position, out location);
            patroller.position = location;

            try
            {
                CrewTeam attack_team = new CrewTeam();
                attack_team.threats.Add(2);
                foreach (Crew c in patroller.cosm.crew.Values)
                {
                    c.team = attack_team;
                    c.factionless = false;
                    c.faction = 3;
                }

                patroller.cosm.crew.First().Value.team.threats.Add(2);
                patroller.cosm.crew.First().Value.team.goalType = ConsoleGoalType.patrol;
                // The destination is drawn from a square of size 10000, so patrollers can head
                // well away from the spawn point.
                patroller.cosm.crew.First().Value.team.destination = RANDOM.squareVector(10000f);
                patroller.cosm.crew.First().Value.team.destinationGrid = this.grid;
            }
            catch { }

            addLocalShip(patroller, SessionEntry.flyin);
            patroller.cosm.init();
        }

        /// <summary>
        /// Fires count repair drones from just around loc, each aimed at and homing on the player's
        /// ship. A count of zero or less fires none.
        /// </summary>
        void spawnRepairDronesForPlayer(Vector2 loc, int count)
        {
            while (count > 0)
            {
                Missile m = MISSILEBAG.createMissile(MissileType.repair_drone_t1);
                m.position = loc + RANDOM.squareVector(10f);
                m.grid = PLAYER.currentShip.grid;
                m.initVelocity(PLAYER.currentShip.rotationAngle);
                m.target = PLAYER.currentShip;
                m.sourceFaction = PLAYER.currentShip.faction;
                localFireShot(m);
                // Drones are set to return to the player's ship. The controller is set only when
                // one exists after localFireShot.
                if (m.controller != null)
                    (m.controller as RepairDroneMissileController).home = PLAYER.currentShip;
                count--;

            }
        }

        /// <summary>
        /// Sends repair drones to each ship in PlayerAllies, scaled by its mass. doReward calls
        /// this after its action switch, so allies spawned by that same reward are included.
        /// </summary>
        void spawnRepairDronesForAllies()
        {
            foreach(ulong allyid in PlayerAllies)
            {
                Ship ally = this.allShips[allyid];
                if (ally != null)
                {
                   // The count is one drone plus one per full 8000 mass units, truncated. Example:
                   // mass 20000 gives 1 + 2 = 3 drones, and mass 5000 gives 1.
                   int count = 1 +  (int)((float)ally.checkMassFast() / 8000.0f);
                    while (count > 0)
                    {
                        Missile m = MISSILEBAG.createMissile(MissileType.repair_drone_t1);
                        m.position = ally.position + RANDOM.squareVector(10f);
                        m.grid = ally.grid;
                        m.initVelocity(ally.rotationAngle);
                        m.target =  ally;
                        m.sourceFaction = ally.faction;
                        localFireShot(m);
                        if (m.controller != null)
                            (m.controller as RepairDroneMissileController).home = ally;
                        count--;
                    }
                }
            }
           
        }



        /// <summary>
        /// Adds a fixed SSC Pike design to the saved profiles and makes it the player's current
        /// profile. It does nothing if a profile of that name exists. Any exception is caught,
        /// leaving the profiles as far as the code had reached.
        /// </summary>
        void UnlockSSCPike()
        {
            try
            {
                // The name check comes before any change, so calling this again after a successful
                // unlock leaves the list as it is.
                if ( PROGRESS.ShipProfiles != null)
                    if (PROGRESS.ShipProfiles.Count() > 0)
                    {
                        foreach (Profile p in PROGRESS.ShipProfiles)
                            if (p.name == "SSC Pike") return;
                    }
                if (PROGRESS.ShipProfiles == null)
                {
                    PROGRESS.ShipProfiles = new Profile[1];
                }
                else
                {
                    // The array grows by one slot. Example: three profiles become a four-slot
                    // array with entries 0 to 2 copied and slot 3 left null for the new design.
                    Profile[] profsx = new Profile[PROGRESS.ShipProfiles.Count() + 1];

                    for (int x = 0; x < profsx.Length; x++)
                    {
                        profsx[x] = null;
                    }

                    for (int x = 0; x < PROGRESS.ShipProfiles.Count(); x++)
                        profsx[x] = PROGRESS.ShipProfiles[x];

                    PROGRESS.ShipProfiles = profsx;
                }

                // The Pike takes fixed art indices from the SCREEN_MANAGER tables, a crew of 3 and
                // a fixed turret list, and save() is called before it is placed in the array.
                var prof = new Profile("SSC Pike");

                
                prof.setTop(SCREEN_MANAGER.ShipTops[68]);
                prof.setBot(SCREEN_MANAGER.ShipBots[105]);

                prof.emit = SCREEN_MANAGER.ShipEmits[47];
                prof.spec = SCREEN_MANAGER.ShipSpecs[47];
                prof.bump = SCREEN_MANAGER.ShipNorms[47];
                prof.crew = 3;
                prof.turrets = new TurretType[] { TurretType.t_b_railrepeater, TurretType.t_b_railrepeater, TurretType.t_b_railrepeater, TurretType.t_b_railrepeater, TurretType.t_b_railrepeater, TurretType.s_b_cluster, TurretType.s_b_cluster, TurretType.l_b_cluster, TurretType.l_b_cluster , TurretType.s_b_cluster};
                prof.save();


                // The new profile goes into the first null slot. That is the added last slot
                // unless an earlier entry is null.
                for (int x = 0; x < PROGRESS.ShipProfiles.Length; x++)
                {
                    if (PROGRESS.ShipProfiles[x] == null)
                    {
                        PROGRESS.ShipProfiles[x] = prof;
                        PLAYER.profile = PROGRESS.ShipProfiles[x];
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same steps as UnlockSSCPike, for an SSC Arbalest design with its own art indices, a crew
        /// of 4 and its own turret list.
        /// </summary>
        void UnlockSSCArbalest()
        {
            try
            {
                if (PROGRESS.ShipProfiles != null)
                    if (PROGRESS.ShipProfiles.Count() > 0)
                    {
                        foreach (Profile p in PROGRESS.ShipProfiles)
                            if (p.name == "SSC Arbalest") return;
                    }
                if (PROGRESS.ShipProfiles == null)
                {
                    PROGRESS.ShipProfiles = new Profile[1];
                }
                else
                {
                    Profile[] profsx = new Profile[PROGRESS.ShipProfiles.Count() + 1];

                    for (int x = 0; x < profsx.Length; x++)
                    {
                        profsx[x] = null;
                    }

                    for (int x = 0; x < PROGRESS.ShipProfiles.Count(); x++)
                        profsx[x] = PROGRESS.ShipProfiles[x];

                    PROGRESS.ShipProfiles = profsx;
                }

                var prof = new Profile("SSC Arbalest");


                prof.setTop(SCREEN_MANAGER.ShipTops[58]);
                prof.setBot(SCREEN_MANAGER.ShipBots[90]);

                prof.emit = SCREEN_MANAGER.ShipEmits[40];
                prof.spec = SCREEN_MANAGER.ShipSpecs[40];
                prof.bump = SCREEN_MANAGER.ShipNorms[40];
                prof.crew = 4;
                prof.turrets = new TurretType[] { TurretType.m_b_cluster, TurretType.m_b_cluster, TurretType.s_b_cluster, TurretType.s_b_cluster, TurretType.l_b_cluster, TurretType.l_b_cluster, TurretType.l_b_cluster, TurretType.l_b_cluster};
                prof.save();


                for (int x = 0; x < PROGRESS.ShipProfiles.Length; x++)
                {
                    if (PROGRESS.ShipProfiles[x] == null)
                    {
                        PROGRESS.ShipProfiles[x] = prof;
                        PLAYER.profile = PROGRESS.ShipProfiles[x];
                        break;
                    }
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Adds four designs (Exorcist, Inquisitor, Inquisitor Mk2 and Seraphim), each in its own
        /// try block that grows the array and saves the profile. A failure in one block does not
        /// stop the next.
        /// </summary>
        void UnlockT2point5Line()
        {
            try
            {
                if (PROGRESS.ShipProfiles != null)
                    if (PROGRESS.ShipProfiles.Count() > 0)
                    {
                        // A return here leaves the whole method, not just this block. If SSC
                        // Exorcist already exists, the Inquisitor, Inquisitor Mk2 and Seraphim
                        // blocks never run. The same holds for each later block's check.
                        foreach (Profile p in PROGRESS.ShipProfiles)
                            if (p.name == "SSC Exorcist") return;
                    }
                if (PROGRESS.ShipProfiles == null)
                {
                    PROGRESS.ShipProfiles = new Profile[1];
                }
                else
                {
                    Profile[] profsx = new Profile[PROGRESS.ShipProfiles.Count() + 1];

                    for (int x = 0; x < profsx.Length; x++)
                    {
                        profsx[x] = null;
                    }

                    for (int x = 0; x < PROGRESS.ShipProfiles.Count(); x++)
                        profsx[x] = PROGRESS.ShipProfiles[x];

                    PROGRESS.ShipProfiles = profsx;
                }

                var prof = new Profile("SSC Exorcist");


                prof.setTop(SCREEN_MANAGER.ShipTops[60]);
                prof.setBot(SCREEN_MANAGER.ShipBots[92]);

                prof.emit = SCREEN_MANAGER.ShipEmits[42];
                prof.spec = SCREEN_MANAGER.ShipSpecs[42];
                prof.bump = SCREEN_MANAGER.ShipNorms[42];
                prof.crew = 3;
                prof.turrets = new TurretType[] { TurretType.s_b_cluster, TurretType.s_b_cluster, TurretType.m_b_cluster, TurretType.l_b_vortex, TurretType.m_b_cluster , TurretType.s_b_cluster, TurretType.s_b_cluster };
                prof.save();


                for (int x = 0; x < PROGRESS.ShipProfiles.Length; x++)
                {
                    if (PROGRESS.ShipProfiles[x] == null)
                    {
                        PROGRESS.ShipProfiles[x] = prof;
                        // This block points PLAYER.profile at array slot 0 instead of the slot
                        // just filled. When the later blocks run, each one replaces it with its
                        // own new profile.
                        PLAYER.profile = PROGRESS.ShipProfiles[0];
                        break;
                    }
                }
            }
            catch
            {
            }

            // Second design, SSC Inquisitor, with crew 4 and a turret list of rail repeaters,
            // vortexes and clusters.
            try
            {
                if (PROGRESS.ShipProfiles != null)
                    if (PROGRESS.ShipProfiles.Count() > 0)
                    {
                        foreach (Profile p in PROGRESS.ShipProfiles)
                            if (p.name == "SSC Inquisitor") return;
                    }
                if (PROGRESS.ShipProfiles == null)
                {
                    PROGRESS.ShipProfiles = new Profile[1];
                }
                else
                {
                    Profile[] profsx = new Profile[PROGRESS.ShipProfiles.Count() + 1];

                    for (int x = 0; x < profsx.Length; x++)
                    {
                        profsx[x] = null;
                    }

                    for (int x = 0; x < PROGRESS.ShipProfiles.Count(); x++)
                        profsx[x] = PROGRESS.ShipProfiles[x];

                    PROGRESS.ShipProfiles = profsx;
                }
                {
                    var prof = new Profile("SSC Inquisitor");


                    prof.setTop(SCREEN_MANAGER.ShipTops[59]);
                    prof.setBot(SCREEN_MANAGER.ShipBots[91]);

                    prof.emit = SCREEN_MANAGER.ShipEmits[41];
                    prof.spec = SCREEN_MANAGER.ShipSpecs[41];
                    prof.bump = SCREEN_MANAGER.ShipNorms[41];
                    prof.crew = 4;
                    prof.turrets = new TurretType[] { TurretType.t_b_railrepeater, TurretType.t_b_railrepeater, TurretType.t_b_railrepeater, TurretType.t_b_railrepeater, TurretType.l_b_vortex , TurretType.l_b_vortex, TurretType.l_b_vortex, TurretType.l_b_vortex , TurretType.l_b_vortex , TurretType.l_b_vortex , TurretType.m_b_cluster, TurretType.m_b_cluster, TurretType.s_b_cluster, TurretType.s_b_cluster };
                    prof.save();


                    for (int x = 0; x < PROGRESS.ShipProfiles.Length; x++)
                    {
                        if (PROGRESS.ShipProfiles[x] == null)
                        {
                            PROGRESS.ShipProfiles[x] = prof;
                            PLAYER.profile = PROGRESS.ShipProfiles[x];
                            break;
                        }
                    }   
                }
                
            }
            catch
            {
            }
            // Third design, SSC Inquisitor Mk2, with crew 5.
            try
            {
                if (PROGRESS.ShipProfiles != null)
                    if (PROGRESS.ShipProfiles.Count() > 0)
                    {
                        foreach (Profile p in PROGRESS.ShipProfiles)
                            if (p.name == "SSC Inquisitor Mk2") return;
                    }
                if (PROGRESS.ShipProfiles == null)
                {
                    PROGRESS.ShipProfiles = new Profile[1];
                }
                else
                {
                    Profile[] profsx = new Profile[PROGRESS.ShipProfiles.Count() + 1];

                    for (int x = 0; x < profsx.Length; x++)
                    {
                        profsx[x] = null;
                    }

                    for (int x = 0; x < PROGRESS.ShipProfiles.Count(); x++)
                        profsx[x] = PROGRESS.ShipProfiles[x];

                    PROGRESS.ShipProfiles = profsx;
                }
                {
                    var prof = new Profile("SSC Inquisitor Mk2");


                    prof.setTop(SCREEN_MANAGER.ShipTops[65]);
                    prof.setBot(SCREEN_MANAGER.ShipBots[96]);

                    prof.emit = SCREEN_MANAGER.ShipEmits[45];
                    prof.spec = SCREEN_MANAGER.ShipSpecs[45];
                    prof.bump = SCREEN_MANAGER.ShipNorms[45];
                    prof.crew = 5;
                    prof.turrets = new TurretType[] { TurretType.t_b_railrepeater, TurretType.t_b_railrepeater, TurretType.m_b_cluster, TurretType.m_b_cluster, TurretType.l_b_vortex, TurretType.l_b_vortex, TurretType.l_b_vortex, TurretType.l_b_vortex, TurretType.l_b_vortex,TurretType.l_b_vortex,TurretType.h_b_vortex,TurretType.s_b_cluster, TurretType.s_b_cluster, TurretType.s_b_cluster, TurretType.s_b_cluster  };
                    prof.save();


                    for (int x = 0; x < PROGRESS.ShipProfiles.Length; x++)
                    {
                        if (PROGRESS.ShipProfiles[x] == null)
                        {
                            PROGRESS.ShipProfiles[x] = prof;
                            PLAYER.profile = PROGRESS.ShipProfiles[x];
                            break;
                        }
                    }
                }

            }
            catch
            {
            }
            // Last design, SSC Seraphim, with crew 6. When all four blocks succeed, this profile
            // is the one left in PLAYER.profile.
            try
            {
                if (PROGRESS.ShipProfiles != null)
                    if (PROGRESS.ShipProfiles.Count() > 0)
                    {
                        foreach (Profile p in PROGRESS.ShipProfiles)
                            if (p.name == "SSC Seraphim") return;
                    }
                if (PROGRESS.ShipProfiles == null)
                {
                    PROGRESS.ShipProfiles = new Profile[1];
                }
                else
                {
                    Profile[] profsx = new Profile[PROGRESS.ShipProfiles.Count() + 1];

                    for (int x = 0; x < profsx.Length; x++)
                    {
                        profsx[x] = null;
                    }

                    for (int x = 0; x < PROGRESS.ShipProfiles.Count(); x++)
                        profsx[x] = PROGRESS.ShipProfiles[x];

                    PROGRESS.ShipProfiles = profsx;
                }
                {
                    var prof = new Profile("SSC Seraphim");


                    prof.setTop(SCREEN_MANAGER.ShipTops[62]);
                    prof.setBot(SCREEN_MANAGER.ShipBots[94]);

                    prof.emit = SCREEN_MANAGER.ShipEmits[44];
                    prof.spec = SCREEN_MANAGER.ShipSpecs[44];
                    prof.bump = SCREEN_MANAGER.ShipNorms[44];
                    prof.crew = 6;
                    prof.turrets = new TurretType[] { TurretType.m_b_cluster, TurretType.m_b_cluster, TurretType.m_b_cluster, TurretType.m_b_cluster, TurretType.h_b_vortex, TurretType.h_b_vortex, TurretType.h_b_vortex, TurretType.h_b_vortex, TurretType.h_b_vortex, TurretType.h_b_vortex, TurretType.s_b_cluster, TurretType.s_b_cluster, TurretType.m_b_cluster, TurretType.m_b_cluster, TurretType.m_b_cluster, TurretType.m_b_cluster   };
                    prof.save();


                    for (int x = 0; x < PROGRESS.ShipProfiles.Length; x++)
                    {
                        if (PROGRESS.ShipProfiles[x] == null)
                        {
                            PROGRESS.ShipProfiles[x] = prof;
                            PLAYER.profile = PROGRESS.ShipProfiles[x];
                            break;
                        }
                    }
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Per-frame simulation used only while unpaused. It ages shards and corpses, ejects dead
        /// ships from stations, applies interdictor fields, updates ships and their terrain
        /// collisions, despawns removed ships, steps the AI and animations, and finally merges
        /// newly created fragments into allShips.
        /// </summary>
        public void localUpdate(float elapsed)
        {
            Point cur = grid;
            
            // All shards update before any is removed, so a shard that reaches fadeOut 0 this
            // frame is removed in the same frame.
            foreach (Shard s in shards)
            {
                s.update(elapsed);
            }

            // At most one faded shard is removed per frame. The break is required because removing
            // from a List during foreach throws InvalidOperationException on the next step.
            foreach (Shard s in shards)
            {
                if (s.fadeOut == 0)
                {
                    shards.Remove(s);
                    break;
                }
            }

            // Once there are more than 1000 shards, insignificant ones are purged. If more than
            // 500 survive, the static Shard.sigsize, shared by all shards, is increased by one.
            if (shards.Count > 1000)
            {
                shards.RemoveAll(BattleSession.isInsignificant);

                if (shards.Count > 500)
                {
                    Shard.sigsize++;
                }
            }


            // cargo is emptied at the start of every frame.
            cargo.Clear();

            // Stations update before ships, and stations other than the player's own ship or the
            // game's home base may eject one dead ship per frame.
            foreach (Station s in stations)
            {
                s.mandatoryUpdate(elapsed, this);

                if (s != PLAYER.currentShip)
                {
                    // The home-base test is skipped when there is no current game, so in the arena
                    // every station except the player's ship is checked.
                    if (PLAYER.currentGame == null || s.id != PLAYER.currentGame.homeBaseId)
                    {
                        if (s.docked.Count > 0)
                        {
                            foreach (Ship se in s.docked)
                            {
                                // Only dead-faction ships are ejected, and only when a player team
                                // exists and the ship is not that team's owned ship. The break
                                // leaves the loop right after the first undock.
                                if (se.faction == CONFIG.deadShipFaction)
                                {
                                    if(PLAYER.currentTeam != null )
                                    if (se.id != PLAYER.currentTeam.ownedShip)
                                    {
                                        se.performUndock(this);
                                        // Vector2.Normalize of a zero vector yields NaN, so the
                                        // push is applied only when the ship and station positions
                                        // differ. The ship gets 100 units of speed away from the
                                        // station and a random spin between -1.5 and 1.5.
                                        if (s.position != se.position)
                                        {
                                            se.velocity += Vector2.Normalize(se.position - s.position) * 100.0f;
                                            se.rotationVelocity += (float)(RANDOM.NextDouble() * 3.0 - 1.5);
                                        }
                                        break;
                                    }
                                }
                            }
                        }

                    }
                }
            }

            Crew grave;

            // Corpses are drained from the queue into the corpse list with duplicates skipped, so
            // a crew queued twice is updated only once.
            while (newcorpses.TryDequeue(out grave))
            {
                if (!corpses.Contains(grave))
                {
                    corpses.Add(grave);
                }
            }

            foreach (Crew grave1 in corpses)
            {
                grave1.updateExternal(elapsed);
            }

            // One fully dead corpse is removed per frame. The break is needed for the same
            // List-during-foreach reason as the shards.
            foreach (Crew grave2 in corpses)
            {
                if (grave2.state == CrewState.dead)
                {
                    corpses.Remove(grave2);
                    break;
                }
            }

            // One interdictor is checked per frame in rotation. X and Y give its centre and Z its
            // radius. Example with three interdictors: the stepper goes 0, 1, 2, 0. With none it
            // stays at 0 and no field is applied.
            interdictStepper++;
            Vector2 mid = new Vector2();
            float intenser = 0f;
            if (interdictStepper >= interdictors.Count)
                interdictStepper = 0;

            if (interdictors.Count > 0)
            {
                mid = new Vector2(interdictors[interdictStepper].X, interdictors[interdictStepper].Y);
                intenser = interdictors[interdictStepper].Z;
                interdictTimer += elapsed;

                // Every 3 seconds each interdictor emits a particle at its position, with a size
                // term scaled by its radius.
                if (interdictTimer >= 3.0f)
                {
                    interdictTimer = 0.0f;
                    foreach (Vector3 inter in interdictors)
                    {						
                        PARTICLE.systems[10].addParticle(new Vector3(inter.X, inter.Y, 0f), 0.38f, 0.3f, 0.0f, 4f * inter.Z, 1.0f, 4, 4);
                    }
                }
            }

            // Ships update after stations. Each is tested against terrain and the current
            // interdictor, then either marked for despawn or clamped inside the play area.
            foreach (Ship s in allShips.Values)
            {
                s.mandatoryUpdate(elapsed, this);

                // Terrain collisions are skipped once boostStage reaches 3. The rocks list is
                // refilled with items overlapping the ship's bounding box before each ship's
                // check.
                if (s.boostStage < 3)
                {
                    terrain.GetItems(s.bBox, ref rocks);
                    foreach (SpaceTerrain t in rocks)
                    {
                        t.doCollision(s);
                    }
                }

                // Any ship inside the current interdictor's radius has its boost ended. Because
                // only one interdictor is checked per frame, each field acts every N frames when
                // there are N interdictors.
                if (interdictors.Count > 0)
                {
                    if (Vector2.Distance(mid, s.position) < intenser)
                    {
                        s.endBoost();
                    }
                }

                if (s.removeThis)
                {
                    sessionGarbage.Add(s);
                }
                else
                {
                    // Positions are clamped to a square from -20000 to 20000 on each axis, so no
                    // ship leaves the arena.
                    if (s.position.X > 20000) s.position.X = 20000;
                    if (s.position.Y > 20000) s.position.Y = 20000;
                    if (s.position.X < -20000) s.position.X = -20000;
                    if (s.position.Y < -20000) s.position.Y = -20000;
                }
            }

            // Despawning is deferred until after the loop because it changes allShips, which
            // cannot be modified while it is being enumerated.
            foreach (Ship s in sessionGarbage)
            {
                despawnShip(s);
            }

            sessionGarbage.Clear();

            // The AI steps after all ships have moved and been despawned, so it only sees ships
            // still in the session.
            ai.stepAI(elapsed);

            // New animations are queued and moved in before stepping, so ones added last frame run
            // this frame. Invisible ones are collected and removed after the loop.
            while (newAnims.Count > 0)
                animations.Add(newAnims.Dequeue());

            foreach (Animation aniant in animations)
            {
                aniant.step(elapsed, this);
                if (!aniant.visible)
                {
                    particleTrash.Add(aniant);
                }
            }

            // particleTrash is cleared after removal so the next frame starts with an empty list.
            foreach (Animation heaven in particleTrash)
            {
                animations.Remove(heaven);
            }

            particleTrash.Clear();


            // Fragments created during the frame are added to allShips only now, after the ship
            // loop has finished enumerating it. An existing entry with the same id is overwritten.
            while (shardsCreated.Count > 0)
            {
                Ship frag = shardsCreated.Dequeue();
                allShips[frag.id] = frag;
            }
        }
    }
}
