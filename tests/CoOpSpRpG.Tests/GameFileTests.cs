using System.Collections.Generic;
using System.Linq;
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

            var loaded = new GameFile(game.writeData());

            Assert.Equal(3, loaded.phase);
            Assert.Equal(77ul, loaded.homeBaseId);
            Assert.Equal(new[] { "first_flight" }, loaded.completedQuests);
            // The saved quests come back in order; loading may add the Everett fix-up after them.
            Assert.Equal(new[] { "pirate_cove_shopping", "artifact_intro" }, loaded.activeQuests.Take(2).Select(q => q.name));
            Assert.IsType<PirateCoveShopping>(loaded.activeQuests[0]);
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
            tutorial.stage = 9999;
            game.activeQuests = new List<TriggerEvent> { tutorial };
            game.agentTracker = new AgentTracker();

            var loaded = new GameFile(game.writeData());

            // The save resumes at the scrap stage; the running quest goes on with its dialogue.
            Assert.Equal(61u, loaded.activeQuests[0].stage);
            Assert.Equal(9999u, tutorial.stage);
        }
    }
}
