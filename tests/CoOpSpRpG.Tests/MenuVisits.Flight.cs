using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG.Tests
{
    // A stop of the start test's tour of the main menu (StartTests.cs): flying a new world's ship.

    /// <summary>
    /// A pilot walks with the movement keys onto the node a console gives its user (below its desk,
    /// past the selector beside it) and takes the console with the interact key, as a player does.
    /// </summary>
    public class ConsoleWalk
    {
        readonly int group;
        int step;
        Vector2 console;

        /// <summary>A walk to the console of the given group of the current cosm.</summary>
        public ConsoleWalk(int group)
        {
            this.group = group;
        }

        /// <summary>The keys down as MonoGame's keyboard reports them to Keyboard.GetState.</summary>
        public static List<Keys> keys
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

        /// <summary>Takes a step a frame; true once the interact key has been let go.</summary>
        public bool taken()
        {
            Vector2 pilot = PLAYER.avatar == null ? Vector2.Zero : PLAYER.avatar.position;
            switch (step)
            {
                case 0:
                    ConsoleAccess access = PROCESS_REGISTER.currentCosm.consoles.FirstOrDefault(c => c.console != null && c.console.group == group);
                    if (access == null || access.node == null)
                        return false;
                    console = PROCESS_REGISTER.currentCosm.walkingLocation(access.node.index);
                    step++;
                    return false;
                case 1:
                    // Down below the selector beside the console, across to the console, up to its desk.
                    if (walk((int)BIND_WORDS.MOV_DOWN, pilot.Y > console.Y + 16))
                        step++;
                    return false;
                case 2:
                    // Right or left to the console, whichever side the pilot starts on.
                    bool fromLeft = walk((int)BIND_WORDS.MOV_RIGHT, pilot.X >= console.X), fromRight = walk((int)BIND_WORDS.MOV_LEFT, pilot.X <= console.X + 6);
                    if (fromLeft && fromRight)
                        step++;
                    return false;
                case 3:
                    if (walk((int)BIND_WORDS.FORWARD_SHIP, pilot.Y <= console.Y))
                        step++;
                    return false;
                case 4:
                    // The interact key acts as it is let go.
                    keys.Add(CONFIG.keyBindings[(int)BIND_WORDS.ACTION].bind);
                    step++;
                    return false;
                case 5:
                    keys.Remove(CONFIG.keyBindings[(int)BIND_WORDS.ACTION].bind);
                    step++;
                    return false;
                default:
                    return true;
            }
        }
    }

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
        readonly ConsoleWalk walk = new ConsoleWalk(0);

        public override int frames { get { return 60; } }

        protected override string world { get { return "tourflight"; } }

        public override bool arrived()
        {
            switch (step)
            {
                case 0:
                    // The first tutorial stage (its setup, which moves the pilot) is done.
                    Tutorial2 tutorial = PLAYER.currentGame == null ? null : PLAYER.currentGame.activeQuests.OfType<Tutorial2>().FirstOrDefault();
                    if (!base.arrived() || tutorial == null || tutorial.currentStage.stage < 2)
                        return false;
                    step++;
                    return false;
                case 1:
                    if (walk.taken())
                        step++;
                    return false;
                case 2:
                    if (!(SCREEN_MANAGER.ActiveScreen is VNavigationRev3) || PLAYER.currentConsole == null || PLAYER.currentConsole.group != 0)
                        return false;
                    start = PLAYER.currentShip.position;
                    ConsoleWalk.keys.Add(CONFIG.keyBindings[(int)BIND_WORDS.FORWARD_SHIP].bind);
                    step++;
                    return false;
                case 3:
                    if (++held < 60)
                        return false;
                    ConsoleWalk.keys.Remove(CONFIG.keyBindings[(int)BIND_WORDS.FORWARD_SHIP].bind);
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
