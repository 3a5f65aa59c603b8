using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG.Tests
{
    // A stop of the start test's tour of the main menu (StartTests.cs): flying a new world's ship.

    /// <summary>
    /// A new world's pilot, on the node beside the start ship's navigation console, takes the
    /// console with the call the interact key makes; the flight view it leads to moves the ship under W.
    /// </summary>
    public class B5_NewWorldShipFliesVisit : B3_NewWorldStartsVisit
    {
        int step;
        int held;
        Vector2 start;

        public override int frames { get { return 60; } }

        protected override string world { get { return "tourflight"; } }

        /// <summary>The keys down as MonoGame's keyboard reports them to Keyboard.GetState.</summary>
        static List<Keys> keys
        {
            get { return (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        public override bool arrived()
        {
            switch (step)
            {
                case 0:
                    // The first tutorial stage (its setup, which moves the pilot) is done.
                    Tutorial2 tutorial = PLAYER.currentGame == null ? null : PLAYER.currentGame.activeQuests.OfType<Tutorial2>().FirstOrDefault();
                    if (!base.arrived() || tutorial == null || tutorial.currentStage.stage < 2)
                        return false;
                    // The pilot stands on the node the navigation console gives its user and
                    // activates the console as the interact key does (ShipNavigationRev3): the
                    // console's tiles all block, so none of them carries the trigger the key
                    // looks for.
                    ConsoleAccess pilot = PROCESS_REGISTER.currentCosm.consoles.First(c => c.console != null && c.console.group == 0);
                    PLAYER.avatar.position = PROCESS_REGISTER.currentCosm.walkingLocation(pilot.node.index);
                    PROCESS_REGISTER.currentCosm.publisher.activate(pilot, PLAYER.avatar, PLAYER.avatar.position);
                    step++;
                    return false;
                case 1:
                    if (!(SCREEN_MANAGER.ActiveScreen is VNavigationRev3) || PLAYER.currentConsole == null || PLAYER.currentConsole.group != 0)
                        return false;
                    start = PLAYER.currentShip.position;
                    keys.Add(CONFIG.keyBindings[0].bind);
                    step++;
                    return false;
                case 2:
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
