using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace CoOpSpRpG.Tests
{
    // A stop of the start test's tour (StartTests.cs): the home base's bar.

    /// <summary>
    /// Load World opens the world the second tutorial's stop saved in phase 1, the player on the
    /// home base. He walks to its tavern with the movement keys and takes it with the interact key;
    /// in the bar screen he clicks One's talk button and answers his conversation with the number
    /// keys, talks to the robot barkeep by his talk button (a drink ordered leads back to his
    /// greeting), and leaves the bar by its LEAVE button: "Return for conversation" (ComeTalkToMe) is
    /// completed, no log written. The pause menu's Exit saves the world.
    /// </summary>
    public class E1_BarVisit : TutorialWorldVisit
    {
        const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;

        public override TimeSpan timeout { get { return TimeSpan.FromMinutes(3); } }

        internal static bool barOpen
        {
            get { return ((IEnumerable<Screen>)typeof(SCREEN_MANAGER).GetField("overlays", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Contains(SCREEN_MANAGER.get_screen("bar")); }
        }

        /// <summary>
        /// Puts the pointer on a spot of the bar screen and lets its next update see the left
        /// button released there after a frame that held it down.
        /// </summary>
        internal static void click(Rectangle region)
        {
            Point p = region.Center;
            Mouse.SetPosition(p.X, p.Y);
            typeof(BarScreen).GetField("oldMouse", hidden).SetValue(SCREEN_MANAGER.get_screen("bar"),
                new MouseState(p.X, p.Y, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
        }

        protected override IEnumerable<string> play()
        {
            foreach (string s in B7_SecondTutorialVisit.until(() => base.arrived() && PLAYER.currentGame != null, "loading")) yield return s;
            Assert.Equal(1, PLAYER.currentGame.phase);
            Assert.Equal(PLAYER.currentGame.homeBaseId, PLAYER.currentShip.id);
            Assert.Contains(PLAYER.currentGame.activeQuests, q => q is ComeTalkToMe);
            // The tavern's tile takes its trigger; its node's first corner is that tile.
            MicroCosm cosm = PROCESS_REGISTER.currentCosm;
            ScreenAccess tavern = cosm.modules.OfType<ScreenAccess>().Single(m => m.screen == "bar");
            int tile = tavern.tiles[0].X;
            foreach (string s in B7_SecondTutorialVisit.walkTo(cosm.walkingLocation(tile % cosm.width + tile / cosm.width * (cosm.width - 1)))) yield return s;
            foreach (string s in B7_SecondTutorialVisit.tap(CONFIG.keyBindings[(int)BIND_WORDS.ACTION].bind)) yield return s;
            foreach (string s in B7_SecondTutorialVisit.until(() => barOpen, "bar")) yield return s;
            // The station's agents are One and the robot barkeep; One's talk button starts his
            // conversation.
            BarScreen bar = (BarScreen)SCREEN_MANAGER.get_screen("bar");
            List<BarAgentDrawer> agents = (List<BarAgentDrawer>)typeof(BarScreen).GetField("agents", hidden).GetValue(bar);
            BarAgentDrawer one = agents.Single(a => a.agent is OneAgent);
            click((Rectangle)typeof(BarAgentDrawer).GetField("talkCollide", hidden).GetValue(one));
            foreach (string s in B7_SecondTutorialVisit.until(() => B7_SecondTutorialVisit.dialogueOpen, "One's conversation")) yield return s;
            foreach (string s in B7_SecondTutorialVisit.answer()) yield return s;
            foreach (string s in B7_SecondTutorialVisit.until(() => typeof(BarScreen).GetField("activeConvo", hidden).GetValue(bar) == null, "conversation ends")) yield return s;
            // The barkeep's talk button: "Yes", the first drink, his reply's first line, which is
            // thanked and loops back to his greeting, then "No" ends his conversation.
            click((Rectangle)typeof(BarAgentDrawer).GetField("talkCollide", hidden).GetValue(agents.Single(a => a.agent is RobotBarkeep)));
            foreach (string s in B7_SecondTutorialVisit.until(() => B7_SecondTutorialVisit.dialogueOpen, "barkeep's conversation")) yield return s;
            Func<string> line = () => ((DialogueTree)typeof(DialogueSelectRev2).GetField("tree", hidden).GetValue(SCREEN_MANAGER.dialogue)).text;
            for (int i = 0; i < 3; i++)
                foreach (string s in B7_SecondTutorialVisit.tap(Keys.D1)) yield return s;
            Assert.Equal("THANK YOU FRIEND", line());
            foreach (string s in B7_SecondTutorialVisit.tap(Keys.D1)) yield return s;
            Assert.Equal("WOULD YOU LIKE A DRINK?", line());
            foreach (string s in B7_SecondTutorialVisit.answer("No")) yield return s;
            foreach (string s in B7_SecondTutorialVisit.until(() => typeof(BarScreen).GetField("activeConvo", hidden).GetValue(bar) == null, "barkeep's conversation ends")) yield return s;
            click(((Clickable)typeof(BarScreen).GetField("close", hidden).GetValue(bar)).region);
            foreach (string s in B7_SecondTutorialVisit.until(() => !barOpen, "leave the bar")) yield return s;
            // The quest is tested while the session runs, which the bar paused.
            foreach (string s in B7_SecondTutorialVisit.until(() => PLAYER.currentGame.completedQuests.Contains("ComeTalkToMe"), "quest ends")) yield return s;
            Assert.DoesNotContain(PLAYER.currentGame.activeQuests, q => q is ComeTalkToMe);
            Assert.Equal(logsBefore, B7_SecondTutorialVisit.logs());
        }
    }
}
