/*
 * Round-trips story and zone state through writeData and the loading constructors, and checks
 * which stage a quest resumes at. It also drives FirstTradeQuest and a gauntlet zone through their
 * dialogues, and checks that retired or reloaded quests keep the right event subscriptions. Tests
 * that touch the static SCREEN_MANAGER, PLAYER or ART_THREAD state save the old values, set their
 * own and restore them in finally. Private fields are reached by reflection, and some objects are
 * built with GetUninitializedObject so no constructor runs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace CoOpSpRpG.Tests
{
    /// <summary>
    /// The game's story state as the world stores it (GameFile.writeData, handed to
    /// WorldRev3.saveGamedata) and reads it back (new GameFile from the stored blob).
    /// </summary>
    [Collection("Graphics")]
    public class GameFileTests
    {
        /// <summary>
        /// Graphics device and content manager shared by the Graphics collection; tests that build
        /// textures, fonts or ships use it.
        /// </summary>
        readonly GraphicsFixture gfx;

        public GameFileTests(GraphicsFixture gfx)
        {
            this.gfx = gfx;
        }

        [Fact]
        public void AGameSavedByItsGameFileLoadsBackWithItsQuests()
        {
            // The character database the talents of the game are kept in, as the start opens it.
            CHARACTER_DATA.init();
            var game = new GameFile();
            var cove = new PirateCoveShopping();
            cove.stage = 2;
            game.activeQuests = new List<TriggerEvent> { cove, new ArtifactIntroQuest() };
            game.agentTracker = new AgentTracker();
            game.phase = 3;
            game.homeBaseId = 77;
            game.completedQuests.Add("first_flight");

            // The bytes from writeData are the whole input of the loading constructor, so
            // everything checked below must pass through them.
            var loaded = new GameFile(game.writeData());

            Assert.Equal(3, loaded.phase);
            Assert.Equal(77ul, loaded.homeBaseId);
            Assert.Equal(new[] { "first_flight" }, loaded.completedQuests);
            // The saved quests come back in order; loading may add the Everett fix-up after them.
            Assert.Equal(new[] { "pirate_cove_shopping", "artifact_intro" }, loaded.activeQuests.Take(2).Select(q => q.name));
            Assert.IsType<PirateCoveShopping>(loaded.activeQuests[0]);
            // The stage set before saving, 2, survives the load unchanged.
            Assert.Equal(2u, loaded.activeQuests[0].stage);
            Assert.IsType<ArtifactIntroQuest>(loaded.activeQuests[1]);
            Assert.NotNull(loaded.agentTracker);
        }

        [Fact]
        public void SavingDuringTheTutorialsFinalDialogueLeavesTheRunningStage()
        {
            CHARACTER_DATA.init();
            var game = new GameFile();
            var tutorial = new Tutorial1(5);
            // 9999 is the stage the test name calls the tutorial's final dialogue.
            tutorial.stage = 9999;
            game.activeQuests = new List<TriggerEvent> { tutorial };
            game.agentTracker = new AgentTracker();

            var loaded = new GameFile(game.writeData());

            // The save resumes at the scrap stage; the running quest goes on with its dialogue.
            Assert.Equal(61u, loaded.activeQuests[0].stage);
            Assert.Equal(9999u, tutorial.stage);
        }

        [Fact]
        public void ClosingTheTradeQuestsMarketTalkUnpausesTheSession()
        {
            // Each static this test replaces is saved here and put back in finally, because the
            // statics are shared by every test in the run.
            Texture2D[] oldArt = SCREEN_MANAGER.GameArt;
            SpriteFont old14 = SCREEN_MANAGER.FF14, old16 = SCREEN_MANAGER.FF16;
            DialogueSelectRev2 oldDialogue = SCREEN_MANAGER.dialogue;
            BattleSession oldSession = PLAYER.currentSession;
            GameFile oldGame = PLAYER.currentGame;
            // Index 1 gets a 1×1 texture and index 0 stays null; the fonts come from the fixture's
            // content manager.
            SCREEN_MANAGER.GameArt = new[] { null, new Texture2D(gfx.Device, 1, 1) };
            SCREEN_MANAGER.FF14 = gfx.Content.Load<SpriteFont>("Forgotten14");
            SCREEN_MANAGER.FF16 = gfx.Content.Load<SpriteFont>("Forgotten16");
            PLAYER.currentSession = new BattleSession();
            PLAYER.currentGame = new GameFile();
            PLAYER.currentGame.agentTracker = new AgentTracker();
            OneAgent one = new OneAgent();
            // Reflection sets the private loaded flag, so the agent counts as loaded without being
            // loaded.
            typeof(NPCAgent).GetField("loaded", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(one, true);
            PLAYER.currentGame.agentTracker.addAgent(one);
            // The talk names the map key: the default bindings, as a start without settings has them.
            if (CONFIG.keyBindings[20] == null)
                typeof(CONFIG).GetMethod("setDefaultBinds", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            FirstTradeQuest quest = new FirstTradeQuest();
            try
            {
                // The player has looked at the market: the second conversation opens.
                quest.stage = 4;
                typeof(FirstTradeQuest).GetField("overlayDetector", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(quest, true);
                // Cleared, so the dialogue found after the next call must be the one the quest
                // opened.
                SCREEN_MANAGER.dialogue = null;
                // At stage 4 with the overlay flag set, one test call must open the talk and pause
                // the session.
                quest.test(0.1f);
                Assert.True(PLAYER.currentSession.paused);
                // Marking the dialogue for removal is how closing it is shown to the quest.
                SCREEN_MANAGER.dialogue.removeMe = true;
                quest.test(0.1f);
                // The second call sees the closed talk: the stage moves from 4 to 6 and the pause
                // is lifted.
                Assert.Equal(6u, quest.stage);
                Assert.False(PLAYER.currentSession.paused);
            }
            finally
            {
                // Drops the quest's event subscriptions, so it cannot react to events raised by
                // later tests.
                quest.clearEventSubscriptions();
                SCREEN_MANAGER.GameArt = oldArt;
                SCREEN_MANAGER.FF14 = old14;
                SCREEN_MANAGER.FF16 = old16;
                SCREEN_MANAGER.dialogue = oldDialogue;
                PLAYER.currentSession = oldSession;
                PLAYER.currentGame = oldGame;
            }
        }

        [Fact]
        public void SavingAGauntletZoneKeepsItsPendingStages()
        {
            var zone = new GauntletChallengeRev2(null, 1, Vector2.Zero, "zone");
            zone.stages.Enqueue(GauntletChallengeStage.spawn_boss);
            zone.stages.Enqueue(GauntletChallengeStage.boss_battle);
            MemoryStream save = new MemoryStream();
            zone.writeData(new BinaryWriter(save));
            // Rewound so the reader starts at the first byte written.
            save.Position = 0;

            var loaded = new GauntletChallengeRev2(null, new BinaryReader(save), null);

            // Writing must leave the zone's own queue untouched and in order.
            Assert.Equal(new[] { GauntletChallengeStage.spawn_boss, GauntletChallengeStage.boss_battle }, zone.stages);
            Assert.Equal(zone.stages, loaded.stages);
        }

        [Fact]
        public void AGauntletBossBattleLoadedFromASaveGoesOn()
        {
            Ship oldShip = PLAYER.currentShip;
            var zone = new GauntletChallengeRev2(null, 1, Vector2.Zero, "zone");
            zone.currentStage = GauntletChallengeStage.boss_battle;
            MemoryStream save = new MemoryStream();
            zone.writeData(new BinaryWriter(save));
            save.Position = 0;
            var loaded = new GauntletChallengeRev2(null, new BinaryReader(save), null);
            // The zone only runs while the player has a ship.
            SCREEN_MANAGER.Device = gfx.Device;
            // The queue is created only when absent, so one made by another test is kept.
            if (ART_THREAD.art == null)
                ART_THREAD.art = new System.Collections.Concurrent.ConcurrentQueue<Ship>();
            PLAYER.currentShip = new Ship(new Color[1], new Color[1], (Texture2D)null, null, null, 1, 1);
            try
            {
                // No enemies are left, so the battle ends.
                loaded.update(0.1f, null);
                Assert.Equal(GauntletChallengeStage.idle, loaded.currentStage);
            }
            finally
            {
                PLAYER.currentShip = oldShip;
            }
        }

        [Fact]
        public void AnEverettQuestRetiredOnLoadNoLongerAnswersScans()
        {
            CHARACTER_DATA.init();
            var game = new GameFile();
            game.activeQuests = new List<TriggerEvent> { new EverettsCoherenceQuest() };
            game.agentTracker = new AgentTracker();

            var loaded = new GameFile(game.writeData());
            // Clearing the original's subscriptions means any EverettsCoherenceQuest handler still
            // on iconScanned can only come from the load.
            game.cleanUpQuests();
            try
            {
                // Only the quest that replaced it hears the far end being scanned.
                var scanned = (IconScannedEvent)typeof(EVENTS).GetField("iconScanned", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Assert.DoesNotContain(scanned.GetInvocationList(), h => h.Target is EverettsCoherenceQuest);
                // The loaded list holds exactly one quest, and it is the Rev2 replacement.
                Assert.IsType<EverettsCoherenceQuestRev2>(Assert.Single(loaded.activeQuests));
            }
            finally
            {
                // The loaded quests' subscriptions are dropped even when an assertion fails.
                loaded.cleanUpQuests();
            }
        }

        [Fact]
        public void AGauntletExitPutOffIsOfferedAgainAfterTheCooldown()
        {
            Texture2D[] oldArt = SCREEN_MANAGER.GameArt;
            SpriteFont old14 = SCREEN_MANAGER.FF14, old16 = SCREEN_MANAGER.FF16;
            DialogueSelectRev2 oldDialogue = SCREEN_MANAGER.dialogue;
            GameFile oldGame = PLAYER.currentGame;
            Ship oldShip = PLAYER.currentShip;
            SCREEN_MANAGER.GameArt = new[] { null, new Texture2D(gfx.Device, 1, 1) };
            SCREEN_MANAGER.FF14 = gfx.Content.Load<SpriteFont>("Forgotten14");
            SCREEN_MANAGER.FF16 = gfx.Content.Load<SpriteFont>("Forgotten16");
            PLAYER.currentGame = new GameFile();
            PLAYER.currentGame.agentTracker = new AgentTracker();
            OneAgent one = new OneAgent();
            typeof(NPCAgent).GetField("loaded", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(one, true);
            PLAYER.currentGame.agentTracker.addAgent(one);
            SCREEN_MANAGER.Device = gfx.Device;
            if (ART_THREAD.art == null)
                ART_THREAD.art = new System.Collections.Concurrent.ConcurrentQueue<Ship>();
            // The player boosts at the zone's centre.
            PLAYER.currentShip = new Ship(new Color[1], new Color[1], (Texture2D)null, null, null, 1, 1);
            PLAYER.currentShip.boostStage = 2;
            // Built without running a constructor, so its fields keep their defaults and paused
            // starts false.
            var session = (BattleSessionG)RuntimeHelpers.GetUninitializedObject(typeof(BattleSessionG));
            var zone = new GauntletChallengeRev2((PlanetGauntlet)RuntimeHelpers.GetUninitializedObject(typeof(PlanetGauntlet)), 1, Vector2.Zero, "zone");
            zone.currentStage = GauntletChallengeStage.next_stage_dialogue;
            try
            {
                // The first update at next_stage_dialogue opens the exit dialogue, kept in exit
                // for the later identity check.
                zone.update(0.1f, session);
                DialogueSelectRev2 exit = SCREEN_MANAGER.dialogue;
                // "There is still loot to collect here!", then "Okay".
                exit.removeMe = true;
                // Closing the dialogue this way puts the exit off, per the test name.
                zone.update(0.1f, session);
                // A 10 s step is the time the test lets pass for the cooldown before the exit is
                // offered again.
                zone.update(10f, session);
                zone.update(0.1f, session);
                // A new dialogue object and a paused session show that the exit was offered a
                // second time.
                Assert.NotSame(exit, SCREEN_MANAGER.dialogue);
                Assert.True(session.paused);
            }
            finally
            {
                // Stopped in cleanup along with the restored statics, so nothing started by the
                // updates carries into later tests.
                PROCESS_REGISTER.stop();
                SCREEN_MANAGER.GameArt = oldArt;
                SCREEN_MANAGER.FF14 = old14;
                SCREEN_MANAGER.FF16 = old16;
                SCREEN_MANAGER.dialogue = oldDialogue;
                PLAYER.currentGame = oldGame;
                PLAYER.currentShip = oldShip;
            }
        }

        [Fact]
        public void ATaxiPassengerAboardAShipInAnotherOpenSessionIsFoundAfterALoad()
        {
            CHARACTER_DATA.init();
            var game = new GameFile();
            // A passenger last seen aboard a ship in the open session at (3, -2).
            var taxi = (ProceduralTaxiQuest)RuntimeHelpers.GetUninitializedObject(typeof(ProceduralTaxiQuest));
            taxi.name = "Passenger delivery";
            // Private fields set by reflection: the passenger's name and the grid she was last
            // seen in.
            typeof(ProceduralTaxiQuest).GetField("passenger", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(taxi, "Ada");
            typeof(ProceduralTaxiQuest).GetField("crewLastSector", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(taxi, new Point(3, -2));
            game.activeQuests = new List<TriggerEvent> { taxi };
            game.agentTracker = new AgentTracker();
            World oldWorld = PLAYER.currentWorld;
            GameFile oldGame = PLAYER.currentGame;
            Ship oldShip = PLAYER.currentShip;
            SCREEN_MANAGER.Device = gfx.Device;
            if (ART_THREAD.art == null)
                ART_THREAD.art = new System.Collections.Concurrent.ConcurrentQueue<Ship>();
            var ferry = new Ship(new Color[1], new Color[1], (Texture2D)null, null, null, 1, 1);
            bool rendering = CONFIG.rendering;
            CONFIG.rendering = false; // no crew art is loaded here
            ferry.data = new CosmMetaData { crew = new[] { new Crew { name = "Ada" } } };
            CONFIG.rendering = rendering;
            // The session's grid matches crewLastSector, (3, -2), and the ferry is registered in
            // it under id 7.
            var session = new BattleSessionSP { grid = new Point(3, -2) };
            session.allShips[7] = ferry;
            var world = new WorldRev3("taxi", true);
            world.openSessions.Add(session);
            try
            {
                PLAYER.currentGame = new GameFile(game.writeData());
                PLAYER.currentWorld = world;
                // The player flies another ship than the one the passenger is aboard.
                PLAYER.currentShip = new Ship(new Color[1], new Color[1], (Texture2D)null, null, null, 1, 1);
                PLAYER.currentShip.setID(PLAYER.currentTeam.ownedShip + 1);
                TriggerEvent loaded = PLAYER.currentGame.activeQuests[0];

                // A false result and the quest still in the list mean the passenger was found
                // aboard the ferry rather than counted as lost.
                Assert.False(loaded.test(0.1f));
                Assert.Contains(loaded, PLAYER.currentGame.activeQuests);
            }
            finally
            {
                // Clears the subscriptions of the quests loaded inside the try before the statics
                // are restored.
                PLAYER.currentGame.cleanUpQuests();
                PLAYER.currentWorld = oldWorld;
                PLAYER.currentGame = oldGame;
                PLAYER.currentShip = oldShip;
            }
        }
    }
}
