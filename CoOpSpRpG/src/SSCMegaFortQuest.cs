/*
 * Runs a quest that sends the player to the SSC gate, spawns one hostile guard ship there, waits
 * for it to die and then grants two research entries. The gate position and grid come from the
 * world's SSCFactionRev2 at creation, and test fetches them again while the grid is still (0,0).
 * shipDeathEventHandler, hooked to the global shipDied event, compares each dead ship with
 * targetID. spawnBoss sets targetID, so deaths only count once the guard exists.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class SSCMegaFortQuest : TriggerEvent
    {
        Vector2 position;
        Point grid;
        
        /// <summary>
        /// World id of the spawned guard. It is 0 until spawnBoss runs, and while it is 0 every
        /// ship death is ignored.
        /// </summary>
        ulong targetID;

        /// <summary>
        /// Not saved; spawnBoss resets it when it spawns the guard.
        /// </summary>
        bool bossKilled = false;

        public SSCMegaFortQuest()
        {
            name = "mega_fort";
            SSCFactionRev2 ssc = null;
            foreach (FactionControllerRev2 f in PLAYER.currentWorld.factions)
            {
                if (f.GetType() == typeof(SSCFactionRev2))
                {
                    ssc = (f as SSCFactionRev2);
                }
            }
            position = ssc.systemGateSpot;
            grid = ssc.gateSystem;

            buildStages(0);
            EVENTS.shipDied += new ShipDied(shipDeathEventHandler);
        }
        /// <summary>
        /// Reads fields in writeData's order: stage, position, grid, targetID, then a bool that is
        /// discarded.
        /// </summary>
        public SSCMegaFortQuest(System.IO.BinaryReader r)  
        {
            name = "mega_fort";
            stage = r.ReadUInt32();


            position = new Vector2(r.ReadSingle(), r.ReadSingle());
            grid = new Point(r.ReadInt32(), r.ReadInt32());
            targetID = r.ReadUInt64();
            r.ReadBoolean();

            buildStages(stage);
            EVENTS.shipDied += new ShipDied(shipDeathEventHandler);
        }
        public override void writeData(System.IO.BinaryWriter w)  
        {
            w.Write(stage);
            w.Write(position.X);
            w.Write(position.Y);
            w.Write(grid.X);
            w.Write(grid.Y);
            w.Write(targetID);
            w.Write(false);
        }
        public override void clearEventSubscriptions()
        {
            EVENTS.shipDied -= new ShipDied(shipDeathEventHandler);
        }
        public void shipDeathEventHandler(Ship dead)
        {
            if (targetID != 0)
            {
                if (dead.id == targetID)
                    bossKilled = true;
            }
        }
        /// <summary>
        /// There are four stages: arrive within 10000 of the gate, spawn the guard, wait for its
        /// death, reward. Stages 0 and 2 show a green arrow at the gate.
        /// </summary>
        private void buildStages(uint stage)
        {
            allStages = new QuestStage[4];
            allStages[0] = new PlayerShipAtLocationStage(position, grid, 10000f);
            allStages[1] = new CallFunctionStage(spawnBoss);
            allStages[2] = new CallFunctionStage(awaitBossDead);
            allStages[3] = new CallFunctionStage(giveRewardStage);


            tip = new ToolTip();
            tip.tip = "Destroy SSC gate";
            tip.description = "This is the final quest of the grey zone and it is incomplete. The only thing missing is some hilarious awesome dialogue and a neat explosion animation. Feel free to destroy the ship guarding the gate to claim the final quest reward and then you may either explore the green zone or move directly to the forums and begin complaining that you've reached the end of the story and want more content.";

            for (uint i = 0; i < allStages.Length; i++)
            {
                allStages[i].stage = i;
                // All four stages share one ToolTip instance, so a change to it shows on every
                // stage.
                allStages[i].tip = tip;
            }
            allStages[0].arrowGrid = grid;
            allStages[0].arrowLocation = position;
            allStages[0].hasGreenArrow = true;

            allStages[2].arrowGrid = grid;
            allStages[2].arrowLocation = position;
            allStages[2].hasGreenArrow = true;

            currentStage = allStages[stage];
        }

        /// <summary>
        /// Spawns the guard at the gate with a fresh world id, used both as the actor id and as its
        /// crew team's owned ship. The crew is hostile to the player faction with an 8000 aggro
        /// radius. targetID is stored and bossKilled reset before spawning, and nextStage is
        /// cleared so this step runs once.
        /// </summary>
        public bool spawnBoss( CallFunctionStage stage, float elapsed)
        {
            WorldActor wa = new WorldActor(111, 3ul, position, 1f);
            wa.grid = grid;
            ulong id = PLAYER.currentWorld.getUID();
            wa.id = id;
            wa.dominantTeam = new CrewTeam();
            wa.dominantTeam.ownedShip = id;
            wa.dominantTeam.threats.Add(CONFIG.playerFaction);
            wa.dominantTeam.goalType = ConsoleGoalType.kill_enemies;
            wa.dominantTeam.aggroRadius = 8000f;
            wa.crewOutfitQuality = 25f;

            targetID = wa.id;
            bossKilled = false;
            PLAYER.currentWorld.spawnActor(wa);
            stage.nextStage = null;
            return false;
        }
        /// <summary>
        /// Holds the stage until shipDeathEventHandler reports the guard's death.
        /// </summary>
        public bool awaitBossDead(CallFunctionStage stage, float elapsed)
        {
            stage.nextStage = stage;
            if (bossKilled)
            {
                stage.nextStage = null;
            }
            return false;
        }
        /// <summary>
        /// Adds two research entries and completes the quest; nextStage is left as it is.
        /// </summary>
        public bool giveRewardStage(CallFunctionStage stage, float elapsed)
        {
            CHARACTER_DATA.addResearch(new ResearchProgress(400478));

            CHARACTER_DATA.addResearch(new ResearchProgress(400479));
            PLAYER.currentGame.completeQuest(this);
            return true;
        }

        /// <summary>
        /// A grid of (0,0) is taken as unset and replaced with the faction's gateSystem, and
        /// position with its systemGateSpot. The stages and arrow are then rebuilt. If the new
        /// value is still (0,0), this repeats every tick.
        /// </summary>
        public override bool test( float elapsed)
        {
            if (grid.X == 0 && grid.Y == 0 )
            {
                SSCFactionRev2 ssc = null;
                foreach (FactionControllerRev2 f in PLAYER.currentWorld.factions)
                {
                    if (f.GetType() == typeof(SSCFactionRev2))
                    {
                        ssc = (f as SSCFactionRev2);
                    }
                }
                grid = ssc.gateSystem;
                position = ssc.systemGateSpot;
                // Rebuilding at the current index replaces stages built with the old location.
                // Stage 0 received position and grid by value when it was constructed, so changing
                // the fields alone would not move it.
                buildStages(currentStage.stage);
                allStages[0].arrowGrid = grid;
                allStages[2].arrowGrid = grid;
                PLAYER.addGreenArrow(name, grid, position, this);
            }
            return doStageLogic(elapsed);
        }
    }
}
