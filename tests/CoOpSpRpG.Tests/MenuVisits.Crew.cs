using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;
using static CoOpSpRpG.Tests.B7_SecondTutorialVisit;

namespace CoOpSpRpG.Tests
{
    // A stop of the start test's tour (StartTests.cs): crew found in a neutral station's tavern.

    /// <summary>
    /// "Building a team" (GoFindSomeCrew, which One's conversation in E1 adds): in phase 1 the
    /// player boards the ship docked where the saved world left him, flies it from its pilot console
    /// to the market sector's trade hub, docks, walks aboard to its tavern and takes it with the
    /// interact key. Marv, waiting in his zone, is in the bar; his talk button starts his
    /// conversation, answered with the number keys, and he joins the crew; the player leaves the
    /// bar by its LEAVE button and the quest ends, no log written.
    /// </summary>
    public class E5_CrewVisit : DerelictVisit
    {
        protected override IEnumerable<string> play()
        {
            foreach (string s in until(() => inWorld && PLAYER.currentGame.phase == 1, "loading")) yield return s;
            Assert.Contains(PLAYER.currentGame.activeQuests, q => q is GoFindSomeCrew);
            // Aboard the ship docked where the player is (on the home base, as B7 left him, the
            // shuttle, the ship nearest it, as E3 brings it), to its pilot console; undocked.
            Station home = PLAYER.currentShip as Station;
            if (home != null && home.id == PLAYER.currentGame.homeBaseId)
                foreach (string s in tractorToDock(home, PLAYER.currentSession.allShips.Values.Where(x => !(x is Station)).OrderBy(x => Vector2.Distance(x.position, home.position)).First())) yield return s;
            foreach (string s in launch()) yield return s;
            Ship ship = PLAYER.currentShip;
            // Toward the hub, and once its station is in the sector, to its airlock.
            EconomyNode hub = PLAYER.currentWorld.economy.allNodes.Values.First(n => n.type == EconomicStationType.independent_trade);
            Func<Station> station = () => PLAYER.currentSession.stations.OfType<Station>().FirstOrDefault(x => x.id == hub.id);
            Func<Vector2> target = () => station() == null ? B8_TradeVisit.local(hub.grid, hub.position)
                : station().docking[0].position + Vector2.Normalize(station().docking[0].position - station().position) * 800;
            foreach (string s in cruise(target, 300)) yield return s;
            Station trade = station();
            foreach (string s in dock(trade)) yield return s;
            foreach (string s in leaveConsole()) yield return s;
            foreach (string s in boardThrough(ship, trade)) yield return s;
            // Out of the airlock along its row, then to the tavern, which the interact key enters.
            ScreenAccess tavern = PROCESS_REGISTER.currentCosm.modules.OfType<ScreenAccess>().Single(m => m.screen == "bar");
            foreach (string s in walkTo(new Vector2(standAt(tavern).X, PLAYER.avatar.position.Y))) yield return s;
            foreach (string s in use(tavern)) yield return s;
            foreach (string s in until(() => E1_BarVisit.barOpen, "bar")) yield return s;
            BarScreen bar = (BarScreen)SCREEN_MANAGER.get_screen("bar");
            BarAgentDrawer marv = field<List<BarAgentDrawer>>(bar, "agents").Single(a => a.agent is MarvAgent);
            E1_BarVisit.click(field<Rectangle>(marv, "talkCollide"));
            // The conversation is answered as it opens (waiting); its end adopts him.
            foreach (string s in until(() => PLAYER.currentGame.agentTracker.unlockedFriends.Contains(marv.agent), "Marv joins")) yield return s;
            foreach (string s in until(() => field<BarAgentDrawer>(bar, "activeConvo") == null, "conversation ends")) yield return s;
            E1_BarVisit.click(field<Clickable>(bar, "close").region);
            foreach (string s in until(() => !E1_BarVisit.barOpen, "leave the bar")) yield return s;
            foreach (string s in until(() => PLAYER.currentGame.completedQuests.Contains("find_crew"), "quest ends")) yield return s;
            Assert.DoesNotContain(PLAYER.currentGame.activeQuests, q => q is GoFindSomeCrew);
            Assert.Equal(logsBefore, logs());
        }
    }
}
