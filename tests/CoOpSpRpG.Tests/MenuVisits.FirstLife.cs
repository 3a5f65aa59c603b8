using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace CoOpSpRpG.Tests
{
    // A stop of the start test's tour of the main menu (StartTests.cs): the second tutorial.

    /// <summary>
    /// Load World opens the world the first tutorial's stop saved, and the player plays the second
    /// tutorial, "First Life" (Tutorial1), with the game's keys and screens: the flight lesson on the
    /// ship the first one gave him, a death in space and a new clone on the home base, a shuttle
    /// from Logistics, the flight to the wreck and aboard it, the wreck flown home and docked, and
    /// its scrapping in Logistics. The tutorial ends in phase 1 with its quests, no log written;
    /// the pause menu's Exit saves the world for the next stop.
    /// </summary>
    public class B7_SecondTutorialVisit : WorldVisit
    {
        const string world = "tourtutorial";
        IEnumerator<string> script;
        bool played;
        string[] logsBefore;

        public override TimeSpan timeout { get { return TimeSpan.FromMinutes(10); } }

        internal static string[] logs()
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "logs");
            return Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
        }

        static Tutorial1 tutorial
        {
            get { return PLAYER.currentGame.activeQuests.OfType<Tutorial1>().FirstOrDefault(); }
        }

        public override void open(RootMenuRev2 menu)
        {
            this.menu = menu;
            logsBefore = logs();
            script = play().GetEnumerator();
        }

        /// <summary>Plays a frame's worth of the tutorial; arrived once it has ended.</summary>
        public override bool arrived()
        {
            if (!played)
                played = !script.MoveNext();

            return played && base.arrived();
        }

        IEnumerable<string> play()
        {
            press(menu, "actionOpenLoad");
            SaveEntry entry = (SaveEntry)field<ScrollCanvas>("scrollLoadCanvas").elementList.Find(e => e is SaveEntry && e.name == world);
            typeof(RootMenuRev2).GetMethod("selectEntry", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, new object[] { entry });
            call("loadGame");
            foreach (string s in until(() => base.arrived() && tutorial != null, "loading")) yield return s;
            // Stages 0 to 5: the first answers of the first dialogue lead to the flight lesson; the
            // bridge is the pilot console of the ship the first tutorial gave.
            foreach (string s in until(() => dialogueOpen, "first dialogue")) yield return s;
            foreach (string s in answer()) yield return s;
            foreach (string s in until(() => tutorial.stage == 4, "bridge tip")) yield return s;
            Ship first = PLAYER.currentShip;
            foreach (string s in takeConsole()) yield return s;
            foreach (string s in until(() => dialogueOpen, "on the bridge")) yield return s;
            foreach (string s in answer()) yield return s;
            // Stage 13: full thrust until the ship breaks down, its reactors and then its engine.
            foreach (string s in until(() => tutorial.stage == 13, "thrust tip")) yield return s;
            hold(CONFIG.keyBindings[(int)BIND_WORDS.FORWARD_SHIP].bind);
            foreach (string s in until(() => !first.cosm.reactors.Any(r => r.functioning) && first.forwardAccel == 0, "thrust")) yield return s;
            hold();
            foreach (string s in until(() => dialogueOpen, "ship broken")) yield return s;
            foreach (string s in answer()) yield return s;
            // Stage 29: "you might as well jump out a window": off the console, the clone walks out
            // into space and dies there; the next one wakes on the home base.
            foreach (string s in until(() => tutorial.stage == 29, "remorse tip")) yield return s;
            foreach (string s in tap(CONFIG.keyBindings[(int)BIND_WORDS.CONSOLE].bind)) yield return s;
            foreach (string s in until(() => SCREEN_MANAGER.ActiveScreen is ShipNavigationRev3, "off the console")) yield return s;
            hold(CONFIG.keyBindings[(int)BIND_WORDS.MOV_LEFT].bind);
            foreach (string s in until(() => SCREEN_MANAGER.ActiveScreen.Name == "EVA", "walk out")) yield return s;
            hold();
            foreach (string s in until(() => dialogueOpen, "respawn on the home base")) yield return s;
            Station home = (Station)PLAYER.currentShip;
            Assert.Equal(PLAYER.currentGame.homeBaseId, home.id);
            foreach (string s in answer()) yield return s;
            // Stages 33 to 36: Logistics, from its console; its Select builds the shuttle, docked.
            foreach (string s in until(() => tutorial.stage == 33, "logistics tip")) yield return s;
            foreach (string s in useLogistics()) yield return s;
            foreach (string s in until(() => dialogueOpen, "logistics dialogue")) yield return s;
            foreach (string s in answer()) yield return s;
            foreach (string s in until(() => tutorial.stage == 36, "select tip")) yield return s;
            LogisticsScreenRev3 screen = (LogisticsScreenRev3)SCREEN_MANAGER.ActiveScreen;
            WidgetLogistic widget = (WidgetLogistic)typeof(LogisticsScreenRev3).GetField("widgetLogistic", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
            // Its Spawn ship button opens the hull list (the button's action); the list's Select
            // builds the focused hull.
            widget.Open();
            Assert.NotNull(widget.scrollBase.focusedEntry);
            foreach (string s in until(() => widget.scrollBase.alphaMultiplier == 1, "hull list")) yield return s;
            GuiElement select = find(widget.scrollBase, "Build");
            widget.scrollBase.mouseCheck(select.region, MouseAction.leftClick);
            foreach (string s in until(() => dialogueOpen, "shuttle built")) yield return s;
            foreach (string s in answer()) yield return s;
            Ship shuttle = home.docked.Single();
            // Stages 44 to 47: out of Logistics, through the airlocks, to the shuttle's bridge; undock.
            foreach (string s in until(() => tutorial.stage == 44, "shuttle bridge tip")) yield return s;
            foreach (string s in tap(CONFIG.keyBindings[KeyConfig.enterDoor].bind)) yield return s;
            foreach (string s in until(() => SCREEN_MANAGER.ActiveScreen is ShipNavigationRev3, "out of logistics")) yield return s;
            foreach (string s in boardThrough(home, shuttle)) yield return s;
            foreach (string s in takeConsole()) yield return s;
            foreach (string s in until(() => dialogueOpen, "aboard the shuttle")) yield return s;
            foreach (string s in answer()) yield return s;
            foreach (string s in until(() => tutorial.stage == 47, "undock tip")) yield return s;
            foreach (string s in tap(CONFIG.keyBindings[(int)BIND_WORDS.UNDOCK].bind)) yield return s;
            // Stages 50 and 53: to the wreck, docked at it, and aboard.
            foreach (string s in until(() => tutorial.stage == 50, "undocked")) yield return s;
            Ship wreck = PLAYER.currentSession.allShips.Values.Single(x => x.unlockIndex == 48);
            foreach (string s in cruise(wreck.position, 300, () => dialogueOpen)) yield return s;
            foreach (string s in answer()) yield return s;
            foreach (string s in until(() => tutorial.stage == 53, "dock tip")) yield return s;
            foreach (string s in dock(wreck)) yield return s;
            foreach (string s in tap(CONFIG.keyBindings[(int)BIND_WORDS.CONSOLE].bind)) yield return s;
            foreach (string s in until(() => SCREEN_MANAGER.ActiveScreen is ShipNavigationRev3, "off the shuttle's console")) yield return s;
            foreach (string s in boardThrough(shuttle, wreck)) yield return s;
            foreach (string s in until(() => dialogueOpen, "aboard the wreck")) yield return s;
            foreach (string s in answer()) yield return s;
            // Stage 56: the wreck flown home from its bridge, docked at the base, and the player
            // aboard the base.
            foreach (string s in until(() => tutorial.stage == 56, "bring it back tip")) yield return s;
            foreach (string s in takeConsole()) yield return s;
            foreach (string s in tap(CONFIG.keyBindings[(int)BIND_WORDS.UNDOCK].bind)) yield return s;
            foreach (string s in until(() => wreck.dockedAt == null && wreck.docked.Count == 0, "undocked from the shuttle")) yield return s;
            foreach (string s in cruise(home.position, 250, () => Vector2.Distance(wreck.position, home.position) < 250 && wreck.velocity.Length() < 5)) yield return s;
            foreach (string s in dock(home)) yield return s;
            foreach (string s in tap(CONFIG.keyBindings[(int)BIND_WORDS.CONSOLE].bind)) yield return s;
            foreach (string s in until(() => SCREEN_MANAGER.ActiveScreen is ShipNavigationRev3, "off the wreck's console")) yield return s;
            foreach (string s in boardThrough(wreck, home)) yield return s;
            foreach (string s in until(() => dialogueOpen, "back with the wreck")) yield return s;
            foreach (string s in answer()) yield return s;
            // Stages 59 to 62: Logistics again; the menu of a ship docked at the base offers Scrap.
            foreach (string s in until(() => tutorial.stage == 59, "scrap tip")) yield return s;
            foreach (string s in useLogistics()) yield return s;
            foreach (string s in until(() => dialogueOpen, "scrap dialogue")) yield return s;
            foreach (string s in answer()) yield return s;
            foreach (string s in until(() => tutorial.stage == 62, "scrap it tip")) yield return s;
            screen = (LogisticsScreenRev3)SCREEN_MANAGER.ActiveScreen;
            Assert.Contains(wreck, home.docked);
            // The option the ship's menu offers acts on the ship the menu was opened on.
            typeof(LogisticsScreenRev3).GetField("selected", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(screen, wreck);
            typeof(LogisticsScreenRev3).GetMethod("doRightClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(screen, new object[] { "Scrap" });
            foreach (string s in until(() => dialogueOpen, "final dialogue")) yield return s;
            foreach (string s in answer()) yield return s;
            // Stage 10000: the tutorial is done and the main game's quests begin.
            foreach (string s in until(() => tutorial == null, "tutorial ends")) yield return s;
            Assert.Equal(1, PLAYER.currentGame.phase);
            Assert.Contains("tutorial1", PLAYER.currentGame.completedQuests);
            foreach (Type quest in new[] { typeof(RespawnTracker), typeof(ComeTalkToMe), typeof(TimeToGoShopping), typeof(FirstTradeQuest), typeof(FirstFlightQuest) })
                Assert.Contains(PLAYER.currentGame.activeQuests, q => q.GetType() == quest);
            foreach (string s in tap(CONFIG.keyBindings[KeyConfig.enterDoor].bind)) yield return s;
            foreach (string s in until(() => SCREEN_MANAGER.ActiveScreen is ShipNavigationRev3, "out of logistics")) yield return s;
            Assert.Equal(logsBefore, logs());
        }

        internal static bool dialogueOpen { get { return SCREEN_MANAGER.dialogue != null && !SCREEN_MANAGER.dialogue.removeMe; } }

        internal static IEnumerable<string> until(Func<bool> condition, string what)
        {
            while (!condition())
                yield return what;
        }

        static readonly List<Keys> held = new List<Keys>();

        /// <summary>Holds these keys down, and no other this stop holds.</summary>
        static void hold(params Keys[] down)
        {
            foreach (Keys k in held.Except(down).ToList())
            {
                ConsoleWalk.keys.Remove(k);
                held.Remove(k);
            }
            foreach (Keys k in down.Except(held).ToList())
            {
                ConsoleWalk.keys.Add(k);
                held.Add(k);
            }
        }

        /// <summary>Presses and lets go of a key, as the game reads it once a frame.</summary>
        internal static IEnumerable<string> tap(Keys key)
        {
            for (int i = 0; i < 6; i++)
            {
                hold(i < 3 ? new[] { key } : new Keys[0]);
                yield return "tap " + key;
            }
        }

        /// <summary>
        /// Answers the open dialogue with its number keys: at each line the first option that is
        /// one of the given ones, else its first option.
        /// </summary>
        internal static IEnumerable<string> answer(params string[] picks)
        {
            while (dialogueOpen)
            {
                List<string> options = (List<string>)typeof(DialogueSelectRev2).GetField("optionKey", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SCREEN_MANAGER.dialogue);
                foreach (string s in tap(Keys.D1 + Math.Max(0, options.FindIndex(o => picks.Contains(o))))) yield return s;
            }
        }

        /// <summary>Walks the avatar to a spot with the movement keys, straight on.</summary>
        internal static IEnumerable<string> walkTo(Vector2 target)
        {
            while (Vector2.Distance(PLAYER.avatar.position, target) > 5)
            {
                Vector2 d = target - PLAYER.avatar.position;
                var down = new List<Keys>();
                if (d.X > 3) down.Add(CONFIG.keyBindings[(int)BIND_WORDS.MOV_RIGHT].bind);
                if (d.X < -3) down.Add(CONFIG.keyBindings[(int)BIND_WORDS.MOV_LEFT].bind);
                if (d.Y > 3) down.Add(CONFIG.keyBindings[(int)BIND_WORDS.MOV_DOWN].bind);
                if (d.Y < -3) down.Add(CONFIG.keyBindings[(int)BIND_WORDS.FORWARD_SHIP].bind);
                hold(down.ToArray());
                yield return "walk to " + target;
            }
            hold();
        }

        /// <summary>Walks to the base's logistics console and uses it with the interact key.</summary>
        internal static IEnumerable<string> useLogistics()
        {
            MicroCosm cosm = PROCESS_REGISTER.currentCosm;
            ScreenAccess logistics = cosm.modules.OfType<ScreenAccess>().First(m => m.screen == "logistics");
            // The node whose first corner is the console's tile.
            int tile = logistics.tiles[0].X;
            foreach (string s in walkTo(cosm.walkingLocation(tile % cosm.width + tile / cosm.width * (cosm.width - 1)))) yield return s;
            foreach (string s in tap(CONFIG.keyBindings[(int)BIND_WORDS.ACTION].bind)) yield return s;
            foreach (string s in until(() => SCREEN_MANAGER.ActiveScreen.Name == "logistics", "logistics")) yield return s;
        }

        /// <summary>Walks onto the pilot console's user node and takes it with the interact key.</summary>
        static IEnumerable<string> takeConsole()
        {
            ConsoleWalk walk = new ConsoleWalk(0);
            while (!walk.taken())
                yield return "to the console";
            foreach (string s in until(() => SCREEN_MANAGER.ActiveScreen is VNavigationRev3, "at the console")) yield return s;
        }

        /// <summary>Walks from a ship into the one docked at it, out through their airlocks.</summary>
        static IEnumerable<string> boardThrough(Ship from, Ship to)
        {
            DockSpot spot = from.docking.First(d => d.docked != null && d.docked.parent == to);
            int origin = spot.airlock.tiles[0].X, width = PROCESS_REGISTER.currentCosm.width;
            // Along the airlock's middle row to its outer edge, where its portal takes the walker.
            foreach (string s in walkTo(new Vector2((origin % width + 5) * 16, (origin / width + 2) * 16))) yield return s;
            hold(CONFIG.keyBindings[(int)BIND_WORDS.MOV_LEFT].bind);
            foreach (string s in until(() => PLAYER.currentShip == to, "through the airlock")) yield return s;
            hold();
        }

        internal static float wrap(float angle)
        {
            while (angle > MathHelper.Pi)
                angle -= MathHelper.TwoPi;
            while (angle < -MathHelper.Pi)
                angle += MathHelper.TwoPi;
            return angle;
        }

        /// <summary>The direction a ship at this rotation faces (Ship.updateMovement's forward).</summary>
        internal static Vector2 forward(float rotation)
        {
            return new Vector2((float)Math.Sin(rotation), -(float)Math.Cos(rotation));
        }

        internal static float heading(Vector2 direction)
        {
            return (float)Math.Atan2(direction.X, -direction.Y);
        }

        /// <summary>The turn key that brings the ship to this heading, or none once it coasts there.</summary>
        internal static Keys[] turnKeys(float toward)
        {
            Ship ship = PLAYER.currentShip;
            float error = wrap(toward - ship.rotationAngle);
            // The angle the ship still turns through once the key is let go.
            float coast = ship.rotationVelocity * Math.Abs(ship.rotationVelocity) / (2 * Math.Max(ship.turnRate, 0.01f));
            if (error - coast > 0.01f)
                return new[] { CONFIG.keyBindings[(int)BIND_WORDS.MOV_RIGHT].bind };
            if (error - coast < -0.01f)
                return new[] { CONFIG.keyBindings[(int)BIND_WORDS.MOV_LEFT].bind };
            return new Keys[0];
        }

        /// <summary>
        /// Flies the ship from its console towards a point: turned to it, thrust while the drag
        /// would not stop the ship before it, until arrived.
        /// </summary>
        static IEnumerable<string> cruise(Vector2 target, float within, Func<bool> arrived)
        {
            while (!arrived())
            {
                Ship ship = PLAYER.currentShip;
                Vector2 to = target - ship.position;
                float speed = ship.velocity.Length();
                var down = turnKeys(heading(to)).ToList();
                if (Math.Abs(wrap(heading(to) - ship.rotationAngle)) < 0.2f && to.Length() - speed * speed / 8 > within * 0.8f)
                    down.Add(CONFIG.keyBindings[(int)BIND_WORDS.FORWARD_SHIP].bind);
                hold(down.ToArray());
                yield return "cruise";
            }
            hold();
        }

        /// <summary>
        /// Docks the ship at a free dock of another, in dock mode: turns the ship so the two
        /// airlocks face each other, moves its dock in front of the other's and onto it, and
        /// presses the dock key once the game offers the dock.
        /// </summary>
        static IEnumerable<string> dock(Ship other)
        {
            Ship ship = PLAYER.currentShip;
            if (!ship.dockingActive)
                foreach (string s in tap(CONFIG.keyBindings[(int)BIND_WORDS.DOCKING_MODE].bind)) yield return s;
            DockSpot mine = ship.docking.First();
            DockSpot theirs = other.docking.First(d => d.docked == null);
            while (ship.dockAvailable[1] == null)
            {
                float facing = other.rotationAngle + theirs.rotationOffset + MathHelper.Pi - mine.rotationOffset;
                bool turned = Math.Abs(wrap(facing - ship.rotationAngle)) < 0.1f;
                Vector2 outward = forward(other.rotationAngle + theirs.rotationOffset + MathHelper.Pi);
                Vector2 gap = theirs.position + outward * (turned ? 0 : 60) - mine.position;
                Vector2 wanted = gap.Length() > 0 ? Vector2.Normalize(gap) * Math.Min(gap.Length() * 0.6f, 30) : Vector2.Zero;
                Vector2 change = wanted - ship.velocity;
                var down = turnKeys(facing).ToList();
                float ahead = Vector2.Dot(change, forward(ship.rotationAngle)), right = Vector2.Dot(change, forward(ship.rotationAngle + MathHelper.PiOver2));
                if (ahead > 1)
                    down.Add(CONFIG.keyBindings[(int)BIND_WORDS.FORWARD_SHIP].bind);
                if (ahead < -1)
                    down.Add(CONFIG.keyBindings[(int)BIND_WORDS.MOV_DOWN].bind);
                if (right > 2.5f)
                    down.Add(CONFIG.keyBindings[(int)BIND_WORDS.STRAFE_RIGHT].bind);
                if (right < -2.5f)
                    down.Add(CONFIG.keyBindings[(int)BIND_WORDS.STRAFE_LEFT].bind);
                hold(down.ToArray());
                yield return "dock";
            }
            hold(CONFIG.keyBindings[(int)BIND_WORDS.DOCK].bind);
            foreach (string s in until(() => ship.dockedAt != null || ship.docked.Count > 0, "docking")) yield return s;
            hold();
        }

        /// <summary>A Logistics element by name, the hull list's selector panel included.</summary>
        internal static GuiElement find(GuiElement element, string name)
        {
            if (element.name == name)
                return element;
            foreach (GuiElement child in element.elementList ?? new List<GuiElement>())
            {
                GuiElement found = find(child, name);
                if (found != null)
                    return found;
            }
            if (element is LogisticCanvas)
                return find((GuiElement)typeof(LogisticCanvas).GetField("selectorCanvas", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(element), name);
            return null;
        }
    }
}
