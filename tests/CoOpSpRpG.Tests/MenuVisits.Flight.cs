using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG.Tests
{
    // A stop of the start test's tour of the main menu (StartTests.cs): flying a new world's ship.

    /// <summary>
    /// A new world's pilot walks with the movement keys onto the node the start ship's navigation
    /// console gives its user (below its desk, past the selector) and takes the console with the
    /// interact key; the flight view it leads to moves the ship under W.
    /// </summary>
    public class B5_NewWorldShipFliesVisit : B3_NewWorldStartsVisit
    {
        int step;
        int held;
        Vector2 start;
        Vector2 console;

        public override int frames { get { return 60; } }

        protected override string world { get { return "tourflight"; } }

        /// <summary>The keys down as MonoGame's keyboard reports them to Keyboard.GetState.</summary>
        static List<Keys> keys
        {
            get { return (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        /// <summary>Holds a movement key until the pilot is there; true once it is (the key let go).</summary>
        static bool walk(int binding, bool there)
        {
            keys.Remove(CONFIG.keyBindings[binding].bind);
            if (!there)
                keys.Add(CONFIG.keyBindings[binding].bind);
            return there;
        }

        public override bool arrived()
        {
            Vector2 pilot = PLAYER.avatar == null ? Vector2.Zero : PLAYER.avatar.position;
            switch (step)
            {
                case 0:
                    // The first tutorial stage (its setup, which moves the pilot) is done.
                    Tutorial2 tutorial = PLAYER.currentGame == null ? null : PLAYER.currentGame.activeQuests.OfType<Tutorial2>().FirstOrDefault();
                    if (!base.arrived() || tutorial == null || tutorial.currentStage.stage < 2)
                        return false;
                    ConsoleAccess navigation = PROCESS_REGISTER.currentCosm.consoles.FirstOrDefault(c => c.console != null && c.console.group == 0);
                    if (navigation == null || navigation.node == null)
                        return false;
                    console = PROCESS_REGISTER.currentCosm.walkingLocation(navigation.node.index);
                    step++;
                    return false;
                case 1:
                    // Down below the selector beside the console, right to the console, up to its desk.
                    if (walk(3, pilot.Y > console.Y + 16))
                        step++;
                    return false;
                case 2:
                    if (walk(2, pilot.X >= console.X))
                        step++;
                    return false;
                case 3:
                    if (walk(0, pilot.Y <= console.Y))
                        step++;
                    return false;
                case 4:
                    // The interact key acts as it is let go.
                    keys.Add(CONFIG.keyBindings[4].bind);
                    step++;
                    return false;
                case 5:
                    keys.Remove(CONFIG.keyBindings[4].bind);
                    step++;
                    return false;
                case 6:
                    if (!(SCREEN_MANAGER.ActiveScreen is VNavigationRev3) || PLAYER.currentConsole == null || PLAYER.currentConsole.group != 0)
                        return false;
                    start = PLAYER.currentShip.position;
                    keys.Add(CONFIG.keyBindings[0].bind);
                    step++;
                    return false;
                case 7:
                    if (++held < 60)
                        return false;
                    keys.Remove(CONFIG.keyBindings[0].bind);
                    // The engine's thrust is divided by the interior's mass.
                    Xunit.Assert.True(float.IsFinite(PLAYER.currentShip.forwardAccel), "forward acceleration " + PLAYER.currentShip.forwardAccel);
                    step++;
                    return Vector2.Distance(start, PLAYER.currentShip.position) > 1f;
                default:
                    return SCREEN_MANAGER.ActiveScreen is VNavigationRev3 && Vector2.Distance(start, PLAYER.currentShip.position) > 1f;
            }
        }
    }
}
