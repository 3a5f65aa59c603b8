/*
 * Runs a four-stage quest: reach the boss location, spawn the boss, wait for the ship death event
 * to report it, then grant research and complete the quest. Both constructors build the stage
 * array from a stage index and subscribe to EVENTS.shipDied, so clearEventSubscriptions has to run
 * when the quest is dropped. writeData and the reading constructor share one field order. test
 * drives each tick, refreshing the boss location if needed before doStageLogic. Subclasses supply
 * only the faction fields to read, the ship to spawn, the research to grant and the quest text.
 */
using System.IO;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// An SSC boss hunt that the data center raid hands out: travel to the boss's point of
    /// interest, where the boss ship is spawned hostile to the player, destroy it, and receive its
    /// research. The spot comes from the SSC faction; a grid of (0,0) is taken as not yet known
    /// and looked up again on each tick.
    /// </summary>
    public abstract class SSCBossQuest : TriggerEvent
    {
        /// <summary>
        /// The boss location in world and grid coordinates. The stage arrows and the spawned actor
        /// both use it, and both coordinates are saved.
        /// </summary>
        protected Vector2 position;
        protected Point grid;

        /// <summary>
        /// Id of the spawned boss. It stays 0 until the boss spawns, so deaths before that are
        /// ignored.
        /// </summary>
        ulong targetID;

        /// <summary>
        /// Not written by writeData, so after loading it starts false, and only a later shipDied
        /// for targetID sets it.
        /// </summary>
        bool bossKilled = false;

        /// <summary>
        /// Without an SSC faction the location keeps its zero defaults. The stages are still built
        /// at stage 0, and test fills in the location later.
        /// </summary>
        protected SSCBossQuest(string key)
        {
            name = key;
            SSCFactionRev2 ssc = findSSC();
            if (ssc != null)
                findBoss(ssc, out position, out grid);
            buildStages(0);
            EVENTS.shipDied += new ShipDied(shipDeathEventHandler);
        }

        /// <summary>
        /// Save layout: stage, position X and Y, grid X and Y, targetID.
        /// </summary>
        protected SSCBossQuest(string key, BinaryReader r)
        {
            name = key;
            // The stage is read first so that buildStages can resume at it. The reads must keep
            // writeData's order and types, or every later field is misread.
            stage = r.ReadUInt32();
            position = new Vector2(r.ReadSingle(), r.ReadSingle());
            grid = new Point(r.ReadInt32(), r.ReadInt32());
            targetID = r.ReadUInt64();
            buildStages(stage);
            EVENTS.shipDied += new ShipDied(shipDeathEventHandler);
        }

        public override void writeData(BinaryWriter w)
        {
            w.Write(stage);
            w.Write(position.X);
            w.Write(position.Y);
            w.Write(grid.X);
            w.Write(grid.Y);
            w.Write(targetID);
        }

        /// <summary>
        /// Removing a newly made delegate works because delegates compare equal by target and
        /// method. Without this call, the static event keeps the quest alive and still handling
        /// deaths.
        /// </summary>
        public override void clearEventSubscriptions()
        {
            EVENTS.shipDied -= new ShipDied(shipDeathEventHandler);
        }

        protected abstract void findBoss(SSCFactionRev2 ssc, out Vector2 spot, out Point system);
        protected abstract int bossShip { get; }
        protected abstract uint research { get; }
        protected abstract string title { get; }
        protected abstract string description { get; }

        /// <summary>
        /// Matches the exact type, so subclasses of SSCFactionRev2 are skipped. If several factions
        /// match, the last one wins; null means none matched.
        /// </summary>
        private static SSCFactionRev2 findSSC()
        {
            SSCFactionRev2 ssc = null;
            foreach (FactionControllerRev2 f in PLAYER.currentWorld.factions)
            {
                if (f.GetType() == typeof(SSCFactionRev2))
                    ssc = (f as SSCFactionRev2);
            }
            return ssc;
        }

        public void shipDeathEventHandler(Ship dead)
        {
            if (targetID != 0 && dead.id == targetID)
                bossKilled = true;
        }

        private void buildStages(uint stage)
        {
            // The array index equals the stored stage number, so a saved stage outside 0 to 3
            // makes the lookup below throw.
            allStages = new QuestStage[4];
            allStages[0] = new PlayerShipAtLocationStage(position, grid, 10000f);
            allStages[1] = new CallFunctionStage(spawnBoss);
            allStages[2] = new CallFunctionStage(awaitBossDead);
            allStages[3] = new CallFunctionStage(giveRewardStage);

            tip = new ToolTip();
            tip.tip = title;
            tip.setDescription(description);

            for (uint i = 0; i < allStages.Length; i++)
            {
                allStages[i].stage = i;
                allStages[i].tip = tip;
            }
            // Only the travel stage and the kill stage show a green arrow to the boss location.
            allStages[0].arrowGrid = grid;
            allStages[0].arrowLocation = position;
            allStages[0].hasGreenArrow = true;
            allStages[2].arrowGrid = grid;
            allStages[2].arrowLocation = position;
            allStages[2].hasGreenArrow = true;

            currentStage = allStages[stage];
        }

        /// <summary>
        /// Sets targetID before spawning, which arms shipDeathEventHandler, and resets bossKilled
        /// so that an earlier flag cannot carry over. The boss team counts the player faction as a
        /// threat and aims to kill enemies within an 8000 aggro radius.
        /// </summary>
        public bool spawnBoss(CallFunctionStage stage, float elapsed)
        {
            WorldActor wa = new WorldActor(bossShip, 3ul, position, 1f);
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

        public bool awaitBossDead(CallFunctionStage stage, float elapsed)
        {
            // Sets nextStage to itself on each tick until bossKilled turns true, then clears it as
            // spawnBoss does.
            stage.nextStage = stage;
            if (bossKilled)
                stage.nextStage = null;
            return false;
        }

        /// <summary>
        /// The only stage callback that returns true; it runs after adding the research and
        /// completing the quest.
        /// </summary>
        public bool giveRewardStage(CallFunctionStage stage, float elapsed)
        {
            CHARACTER_DATA.addResearch(new ResearchProgress(research));
            PLAYER.currentGame.completeQuest(this);
            return true;
        }

        public override bool test(float elapsed)
        {
            // Here the arrows are set on all four stages, not only the two that buildStages marks.
            // The green arrow is registered under the quest name.
            if (grid.X == 0 && grid.Y == 0)
            {
                SSCFactionRev2 ssc = findSSC();
                if (ssc != null)
                    findBoss(ssc, out position, out grid);
                for (int i = 0; i < allStages.Length; i++)
                {
                    allStages[i].arrowGrid = grid;
                    allStages[i].arrowLocation = position;
                }
                PLAYER.addGreenArrow(name, grid, position, this);
            }
            return doStageLogic(elapsed);
        }
    }

    /// <summary>
    /// The SSC missile boss: a dervish launching hunter missiles, guarding the "ssc_missileboss"
    /// point.
    /// </summary>
    public class MissileBossQuest : SSCBossQuest
    {
        public MissileBossQuest() : base("missile_boss") { }
        public MissileBossQuest(BinaryReader r) : base("missile_boss", r) { }

        /// <summary>
        /// Called from the base constructor and from test.
        /// </summary>
        protected override void findBoss(SSCFactionRev2 ssc, out Vector2 spot, out Point system)
        {
            spot = ssc.missileBossSpot;
            system = ssc.missileBossSystem;
        }
        protected override int bossShip { get { return 87; } }
        protected override uint research { get { return 400475; } }
        protected override string title { get { return "Destroy the SSC missile boat"; } }
        protected override string description { get { return "The data center pointed at an SSC missile boat guarding its sector. Destroy it to claim the research it protects."; } }
    }

    /// <summary>
    /// The SSC drone boss: a drone cruiser guarding the "ssc_droneboss" point.
    /// </summary>
    public class DroneBossQuest : SSCBossQuest
    {
        public DroneBossQuest() : base("drone_boss") { }
        public DroneBossQuest(BinaryReader r) : base("drone_boss", r) { }

        protected override void findBoss(SSCFactionRev2 ssc, out Vector2 spot, out Point system)
        {
            spot = ssc.droneBossSpot;
            system = ssc.droneBossSystem;
        }
        protected override int bossShip { get { return 27; } }
        protected override uint research { get { return 400476; } }
        protected override string title { get { return "Destroy the SSC drone cruiser"; } }
        protected override string description { get { return "The data center pointed at an SSC drone cruiser guarding its sector. Destroy it to claim the research it protects."; } }
    }
}
