using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace CoOpSpRpG.Tests
{
    // A stop of the start test's tour of the main menu (StartTests.cs): the first tutorial.

    /// <summary>
    /// A New World named "tourtutorial" plays the first tutorial (Tutorial2) as a player does: crew 0
    /// is selected and ordered to console 1 with the crew key, the pilot walks onto the navigation
    /// console with the movement keys and takes it with the interact key (as B5 does), and flies on
    /// through both waypoints until no attacker is near. The tutorial ends on crew 0 of
    /// a design-67 ship on the home grid, beside the home base, with Tutorial1 begun, and no log
    /// written. The pause menu's Exit saves the world for the next stop.
    /// </summary>
    public class B6_FirstTutorialVisit : B3_NewWorldStartsVisit
    {
        int step;
        int frame;
        int logs;
        Vector2 start;
        Vector2 target;
        readonly ConsoleWalk walk = new ConsoleWalk(0);

        public override TimeSpan timeout { get { return TimeSpan.FromMinutes(6); } }

        protected override string world { get { return "tourtutorial"; } }

        static string logFolder { get { return Path.Combine(Directory.GetCurrentDirectory(), "logs"); } }

        static int logCount { get { return Directory.Exists(logFolder) ? Directory.GetFiles(logFolder).Length : 0; } }

        public override void open(RootMenuRev2 menu)
        {
            logs = logCount;
            base.open(menu);
        }

        /// <summary>
        /// Puts the pointer over a place in the ship's interior, through the ship screen's camera
        /// (the screen unprojects the pointer with its Y flipped).
        /// </summary>
        internal static void pointAt(Vector2 interior)
        {
            Vector3 at = SCREEN_MANAGER.Device.Viewport.Project(new Vector3(interior, 0),
                (Matrix)typeof(ShipNavigationRev3).GetField("projection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SCREEN_MANAGER.ActiveScreen),
                ShipNavigationRev3.view, Matrix.Identity);
            Mouse.SetPosition((int)Math.Round(at.X), SCREEN_MANAGER.Device.Viewport.Height - (int)Math.Round(at.Y));
        }

        /// <summary>
        /// Releases the crew key (binding 7, a mouse side button) over the pointer: the ship
        /// screen's last frame held it down.
        /// </summary>
        static void click()
        {
            typeof(ShipNavigationRev3).GetField("oldMouse", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(SCREEN_MANAGER.ActiveScreen,
                new MouseState(0, 0, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Pressed, ButtonState.Released));
        }

        /// <summary>True once the step has waited the given frames; the next call starts the next step.</summary>
        bool waited(int count)
        {
            if (++frame < count)
                return false;
            frame = 0;
            step++;
            return true;
        }

        public override bool arrived()
        {
            Tutorial2 tutorial = PLAYER.currentGame == null ? null : PLAYER.currentGame.activeQuests.OfType<Tutorial2>().FirstOrDefault();
            MicroCosm cosm = PROCESS_REGISTER.currentCosm;
            switch (step)
            {
                case 0:
                    // The tutorial waits for crew at console 1 (gunCheckFunc).
                    if (!base.arrived() || tutorial == null || tutorial.currentStage.stage != 4)
                        return false;
                    start = PLAYER.currentShip.position;
                    step++;
                    return false;
                case 1:
                    // The pointer follows crew 0 (the screen reads it a frame late), then the crew
                    // key is clicked on it.
                    pointAt(cosm.crew[0].position);
                    if (waited(40))
                        click();
                    return false;
                case 2:
                    {
                        // A click waits half a second for the one before; crew 0 is selected
                        // unless it walked off before the click (then again), and the order goes
                        // to the tile of console 1 farthest from it (the click takes a crew member
                        // under it before a tile).
                        if (frame++ < 40)
                            return false;
                        frame = 0;
                        ConsoleAccess gunner = cosm.consoles.First(c => c.console != null && c.console.group == 1);
                        target = gunner.tiles.Select(m => new Vector2(m.X % cosm.width * 16 + 8, m.X / cosm.width * 16 + 8))
                            .OrderBy(p => -Vector2.Distance(p, cosm.crew[0].position)).First();
                        step = typeof(ShipNavigationRev3).GetField("selected", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SCREEN_MANAGER.ActiveScreen) == cosm.crew[0] ? 3 : 1;
                        return false;
                    }
                case 3:
                    pointAt(target);
                    if (waited(10))
                        click();
                    return false;
                case 4:
                    {
                        // Crew 0 at console 1 unlocks the bridge; an order that went astray is
                        // given again.
                        if (tutorial.currentStage.stage < 5)
                        {
                            if (frame++ > 900)
                                frame = step = 1;
                            return false;
                        }
                        step++;
                        return false;
                    }
                case 5:
                    // The pilot walks onto the navigation console and takes it with the interact key.
                    if (walk.taken())
                        step++;
                    return false;
                case 6:
                    if (!(SCREEN_MANAGER.ActiveScreen is VNavigationRev3))
                        return false;
                    ConsoleWalk.keys.Add(CONFIG.keyBindings[(int)BIND_WORDS.FORWARD_SHIP].bind);
                    step++;
                    return false;
                case 7:
                    // Past both location stages the ship has flown a real distance.
                    if (tutorial != null && tutorial.currentStage != null && tutorial.currentStage.stage < 7)
                        return false;
                    Assert.True(Vector2.Distance(start, PLAYER.currentShip.position) > 1000f, "flown " + Vector2.Distance(start, PLAYER.currentShip.position));
                    step++;
                    return false;
                case 8:
                    // On, away from the attackers, until the tutorial has ended (finishQuest).
                    if (tutorial != null)
                        return false;
                    ConsoleWalk.keys.Remove(CONFIG.keyBindings[(int)BIND_WORDS.FORWARD_SHIP].bind);
                    step++;
                    return false;
                default:
                    if (!base.arrived())
                        return false;
                    Assert.Equal(67, PLAYER.currentShip.unlockIndex);
                    Assert.Same(PLAYER.currentShip.cosm.crew[0], PLAYER.avatar);
                    // finishQuest puts the player at interior (1652.5, 3311), on the ship's floor.
                    Assert.True(PLAYER.currentShip.cosm.smartNodes[PLAYER.currentShip.cosm.nodeAt(PLAYER.avatar.position)].passable);
                    Assert.Contains(PLAYER.currentSession.stations, s => s.id == PLAYER.currentGame.homeBaseId);
                    Assert.Contains(PLAYER.currentGame.activeQuests, q => q is Tutorial1);
                    Assert.Equal(logs, logCount);
                    return true;
            }
        }
    }
}
