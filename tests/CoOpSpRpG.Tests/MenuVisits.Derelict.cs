using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static CoOpSpRpG.Tests.B7_SecondTutorialVisit;

namespace CoOpSpRpG.Tests
{
    // Stops of the start test's tour (StartTests.cs): phase 1's derelict stations of the home sector.

    /// <summary>
    /// A stop that plays a quest in the world the second tutorial's stop saved in phase 1; its
    /// dialogues are answered with the number keys.
    /// </summary>
    public abstract class DerelictVisit : TutorialWorldVisit
    {
        const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
        int answering;
        readonly List<Keys> held = new List<Keys>();

        public override TimeSpan timeout { get { return TimeSpan.FromMinutes(8); } }

        /// <summary>A dialogue pauses the session: its lines are answered with key 1 first.</summary>
        protected override bool waiting()
        {
            if (!dialogueOpen && answering == 0)
                return false;
            hold();
            answering = (answering + 1) % 6;
            if (answering == 1)
                ConsoleWalk.keys.Add(Keys.D1);
            if (answering == 4)
                ConsoleWalk.keys.Remove(Keys.D1);
            return true;
        }

        /// <summary>True once the world is entered, as WorldVisit.arrived.</summary>
        protected static bool inWorld { get { return SCREEN_MANAGER.ActiveScreen is ShipNavigationRev3 && PLAYER.currentShip != null; } }

        /// <summary>Holds these keys down, and no other this stop holds.</summary>
        protected void hold(params Keys[] down)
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

        protected static Keys key(int binding) { return CONFIG.keyBindings[binding].bind; }

        /// <summary>Presses and lets go of a key, as the game reads it once a frame.</summary>
        protected IEnumerable<string> tap(Keys k)
        {
            for (int i = 0; i < 6; i++)
            {
                hold(i < 3 ? new[] { k } : new Keys[0]);
                yield return "tap " + k;
            }
        }

        /// <summary>Walks the avatar to a spot of the interior with the movement keys.</summary>
        protected IEnumerable<string> walkTo(Vector2 target)
        {
            while (Vector2.Distance(PLAYER.avatar.position, target) > 4.5f)
            {
                Vector2 d = target - PLAYER.avatar.position;
                var down = new List<Keys>();
                if (d.X > 3) down.Add(key((int)BIND_WORDS.MOV_RIGHT));
                if (d.X < -3) down.Add(key((int)BIND_WORDS.MOV_LEFT));
                if (d.Y > 3) down.Add(key((int)BIND_WORDS.MOV_DOWN));
                if (d.Y < -3) down.Add(key((int)BIND_WORDS.FORWARD_SHIP));
                hold(down.ToArray());
                yield return "walk to " + target;
            }
            hold();
        }

        /// <summary>The walking spot whose top left tile is the module's first tile.</summary>
        protected static Vector2 standAt(Module module)
        {
            MicroCosm cosm = PROCESS_REGISTER.currentCosm;
            int tile = module.tiles[0].X;
            return cosm.walkingLocation(tile % cosm.width + tile / cosm.width * (cosm.width - 1));
        }

        /// <summary>Walks onto a module and uses it with the interact key.</summary>
        protected IEnumerable<string> use(Module module)
        {
            foreach (string s in walkTo(standAt(module))) yield return s;
            foreach (string s in tap(key((int)BIND_WORDS.ACTION))) yield return s;
        }

        /// <summary>Walks onto the pilot console's user node and takes it with the interact key.</summary>
        protected IEnumerable<string> takeConsole()
        {
            ConsoleWalk walk = new ConsoleWalk(0);
            while (!walk.taken())
                yield return "to the console";
            foreach (string s in until(() => SCREEN_MANAGER.ActiveScreen is VNavigationRev3, "at the console")) yield return s;
        }

        /// <summary>Leaves the console (its F key) for the ship's interior.</summary>
        protected IEnumerable<string> leaveConsole()
        {
            foreach (string s in tap(key((int)BIND_WORDS.CONSOLE))) yield return s;
            foreach (string s in until(() => SCREEN_MANAGER.ActiveScreen is ShipNavigationRev3, "off the console")) yield return s;
        }

        /// <summary>
        /// Brings a ship near the home base to its dock, unless it is docked there: Logistics, from
        /// its console, where the menu of a ship near the base offers "Tractor to dock".
        /// </summary>
        protected IEnumerable<string> tractorToDock(Station home, Ship ship)
        {
            if (home.docked.Contains(ship))
                yield break;
            MicroCosm cosm = PROCESS_REGISTER.currentCosm;
            ScreenAccess logistics = cosm.modules.OfType<ScreenAccess>().First(m => m.screen == "logistics");
            foreach (string s in use(logistics)) yield return s;
            foreach (string s in until(() => SCREEN_MANAGER.ActiveScreen.Name == "logistics", "logistics")) yield return s;
            LogisticsScreenRev3 screen = (LogisticsScreenRev3)SCREEN_MANAGER.ActiveScreen;
            typeof(LogisticsScreenRev3).GetField("selected", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(screen, ship);
            typeof(LogisticsScreenRev3).GetMethod("doRightClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(screen, new object[] { "Tractor to dock" });
            foreach (string s in until(() => home.docked.Contains(ship), "tractored")) yield return s;
            foreach (string s in tap(key(KeyConfig.enterDoor))) yield return s;
            foreach (string s in until(() => SCREEN_MANAGER.ActiveScreen is ShipNavigationRev3, "out of logistics")) yield return s;
        }

        /// <summary>Walks from a ship into the one docked at it, out through their airlocks.</summary>
        protected IEnumerable<string> boardThrough(Ship from, Ship to)
        {
            DockSpot spot = from.docking.First(d => d.docked != null && d.docked.parent == to);
            int origin = spot.airlock.tiles[0].X, width = PROCESS_REGISTER.currentCosm.width;
            // Along the airlock's middle row to its outer edge, where its portal takes the walker.
            foreach (string s in walkTo(new Vector2(origin % width * 16 + 6, (origin / width + 2) * 16))) yield return s;
            hold(key((int)BIND_WORDS.MOV_LEFT));
            // Aboard once the other interior has placed the avatar at its airlock's entry: until
            // then its position is still the one it had in the ship it left.
            foreach (string s in until(() => PLAYER.currentShip == to && PLAYER.avatar.currentCosm == to.cosm, "through the airlock")) yield return s;
            hold();
        }

        /// <summary>
        /// Flies the ship from its console to a point: turned to it, on the travel drive while
        /// far, thrust while the drag would not stop the ship before it, until it is there.
        /// </summary>
        protected IEnumerable<string> cruise(Func<Vector2> target, float within, Func<bool> stop = null)
        {
            Ship ship = PLAYER.currentShip;
            while ((Vector2.Distance(target(), ship.position) > within || ship.velocity.Length() > 20) && (stop == null || !stop()))
            {
                Vector2 to = target() - ship.position;
                float speed = ship.velocity.Length();
                bool aligned = Math.Abs(wrap(heading(to) - ship.rotationAngle)) < 0.1f;
                if ((to.Length() > 8000 && aligned && ship.boostStage == TravelDriveStage.inactive) || (to.Length() < 6000 && ship.boostStage > TravelDriveStage.charging))
                {
                    foreach (string s in tap(key((int)BIND_WORDS.TRAVEL_DRIVE_MODE))) yield return s;
                    continue;
                }
                var down = turnKeys(heading(to)).ToList();
                if (aligned && to.Length() - speed * speed / 8 > within * 0.8f)
                    down.Add(key((int)BIND_WORDS.FORWARD_SHIP));
                else if (!aligned || to.Length() < within)
                    down.Add(key((int)BIND_WORDS.MOV_DOWN));
                hold(down.ToArray());
                yield return "cruise";
            }
            hold();
        }

        /// <summary>
        /// Docks the ship at a station's free airlock, in dock mode: turned so the two airlocks face
        /// each other, its own airlock moved in front of the station's and onto it, and the dock key
        /// pressed once the game offers the dock.
        /// </summary>
        protected IEnumerable<string> dock(Ship other)
        {
            Ship ship = PLAYER.currentShip;
            if (!ship.dockingActive)
                foreach (string s in tap(key((int)BIND_WORDS.DOCKING_MODE))) yield return s;
            DockSpot mine = ship.docking.First();
            DockSpot theirs = other.docking.First(d => d.docked == null);
            while (ship.dockAvailable[1] == null)
            {
                float facing = other.rotationAngle + theirs.rotationOffset + MathHelper.Pi - mine.rotationOffset;
                bool turned = Math.Abs(wrap(facing - ship.rotationAngle)) < 0.1f;
                Vector2 outward = Vector2.Normalize(theirs.position - other.position);
                Vector2 gap = theirs.position + outward * (turned ? 0 : 300) - mine.position;
                float slow = (float)Math.Sqrt(gap.Length() * Math.Max(1, ship.forwardAccel));
                Vector2 wanted = gap.Length() > 0 ? Vector2.Normalize(gap) * Math.Min(Math.Min(gap.Length() * 0.6f, 60), slow) : Vector2.Zero;
                Vector2 change = wanted - ship.velocity;
                var down = turnKeys(facing).ToList();
                float ahead = Vector2.Dot(change, forward(ship.rotationAngle)), right = Vector2.Dot(change, forward(ship.rotationAngle + MathHelper.PiOver2));
                // Thrust and strafe push along the ship's own axes, so not while it still turns: they
                // would push it every way and could leave it drifting forward, which reverse thrust (a
                // fifth of the engines', less than the drag on a ship at rest) does not take back;
                // stopped with the airlock behind it, beyond the game's dock assist (60), it never docked.
                if (Math.Abs(wrap(facing - ship.rotationAngle)) < 0.3f)
                {
                    if (ahead > 1) down.Add(key((int)BIND_WORDS.FORWARD_SHIP));
                    if (ahead < -1) down.Add(key((int)BIND_WORDS.MOV_DOWN));
                    if (right > 2.5f) down.Add(key((int)BIND_WORDS.STRAFE_RIGHT));
                    if (right < -2.5f) down.Add(key((int)BIND_WORDS.STRAFE_LEFT));
                }
                hold(down.ToArray());
                yield return "dock";
            }
            hold(key((int)BIND_WORDS.DOCK));
            foreach (string s in until(() => ship.dockedAt != null || ship.docked.Count > 0, "docking")) yield return s;
            hold();
        }

        /// <summary>
        /// Puts the pointer on a spot of the open inventory screen and lets its next update see
        /// the left button released there after a frame that held it down.
        /// </summary>
        protected IEnumerable<string> click(Rectangle region)
        {
            Point p = region.Center;
            Mouse.SetPosition(p.X, p.Y);
            yield return "point";
            typeof(ScreenOverlay).GetField("oldMouse", hidden).SetValue(inventory, new MouseState(p.X, p.Y, Mouse.GetState().ScrollWheelValue,
                ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
            yield return "click";
            yield return "clicked";
        }

        /// <summary>The inventory screen the interior view holds open, if any.</summary>
        protected static CharacterInventory inventory
        {
            get
            {
                ShipNavigationRev3 view = SCREEN_MANAGER.ActiveScreen as ShipNavigationRev3;
                return view == null ? null : typeof(ShipNavigationRev3).GetField("inventoryOverlay", hidden).GetValue(view) as CharacterInventory;
            }
        }

        protected static T field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, hidden).GetValue(o);
        }

        /// <summary>Opens a cargo bay of the current station with the interact key.</summary>
        protected IEnumerable<string> openBay(CargoBay bay)
        {
            // Out of the airlock along its row first, then along the floor to the bay.
            foreach (string s in walkTo(new Vector2(standAt(bay).X, PLAYER.avatar.position.Y))) yield return s;
            foreach (string s in use(bay)) yield return s;
            foreach (string s in until(() => inventory != null && field<Storage>(inventory, "openStorage") == bay.storage, "cargo bay open")) yield return s;
        }

        /// <summary>Closes the inventory screen with Escape.</summary>
        protected IEnumerable<string> closeInventory()
        {
            foreach (string s in tap(Keys.Escape)) yield return s;
            foreach (string s in until(() => inventory == null, "inventory closed")) yield return s;
        }

        /// <summary>
        /// Aboard the ship docked where the player is (if he is on a station), to its pilot
        /// console, and undocked.
        /// </summary>
        protected IEnumerable<string> launch()
        {
            if (PLAYER.currentShip is Station)
                foreach (string s in boardDocked(x => !(x is Station))) yield return s;
            Ship ship = PLAYER.currentShip;
            Assert.False(ship is Station);
            foreach (string s in takeConsole()) yield return s;
            if (ship.dockedAt != null || ship.docked.Count > 0)
                foreach (string s in tap(key((int)BIND_WORDS.UNDOCK))) yield return s;
            foreach (string s in until(() => ship.dockedAt == null && ship.docked.Count == 0, "undocked")) yield return s;
        }

        /// <summary>Where the player's current ship is docked with the given one, walks aboard it.</summary>
        protected IEnumerable<string> boardDocked(Func<Ship, bool> which)
        {
            Ship here = PLAYER.currentShip;
            Ship to = here.docked.Concat(here.dockedAt == null ? new Ship[0] : new[] { here.dockedAt }).FirstOrDefault(which);
            if (to != null)
            {
                // To the airlock's middle row first, then along it.
                DockSpot spot = here.docking.First(d => d.docked != null && d.docked.parent == to);
                foreach (string s in walkTo(new Vector2(PLAYER.avatar.position.X, (spot.airlock.tiles[0].X / PROCESS_REGISTER.currentCosm.width + 2) * 16))) yield return s;
                foreach (string s in boardThrough(here, to)) yield return s;
            }
        }

        /// <summary>
        /// Waits on a spot of the interior with the gun aimed (right button) and, once a monster
        /// comes within the gun's reach, fires (left button) with the pointer toward it (short of
        /// it, on screen), then toward the nearest once its health has dropped, until a blow has
        /// lowered the avatar's own health or the avatar is dead; then lets go of both buttons.
        /// </summary>
        protected IEnumerable<string> fight(Vector2 at)
        {
            foreach (string s in walkTo(at)) yield return s;
            byte health = PLAYER.avatar.health;
            Monster first = null;
            int before = 0;
            E2_ShipDesignerVisit.Pointer.button(3, true);
            while (PLAYER.avatar.state != CrewState.dead && (first == null || first.health >= before || PLAYER.avatar.health >= health))
            {
                Monster next = PROCESS_REGISTER.currentCosm.monsters.Where(m => m.health > 0).OrderBy(m => Vector2.Distance(m.position, PLAYER.avatar.position)).First();
                if (first == null && Vector2.Distance(next.position, PLAYER.avatar.position) < 600)
                {
                    first = next;
                    before = next.health;
                    E2_ShipDesignerVisit.Pointer.button(1, true);
                }
                Vector2 to = (first != null && first.health >= before ? first : next).position - PLAYER.avatar.position;
                B6_FirstTutorialVisit.pointAt(PLAYER.avatar.position + to * Math.Min(1, 160 / to.Length()));
                yield return "fight";
            }
            E2_ShipDesignerVisit.Pointer.button(1, false);
            E2_ShipDesignerVisit.Pointer.button(3, false);
            Assert.True(first != null && first.health < before, "no shot hurt the monster");
        }

        /// <summary>The respawn screen the avatar's death opens: its Return home clones him at the home base.</summary>
        protected IEnumerable<string> returnHome()
        {
            foreach (string s in until(() => SCREEN_MANAGER.ActiveScreen is Respawning && field<float>(SCREEN_MANAGER.ActiveScreen, "wasteTimer") >= 10, "respawn screen")) yield return s;
            Point home = field<List<Clickable>>(SCREEN_MANAGER.ActiveScreen, "buttons").First(b => b.action == 0).region.Center;
            Mouse.SetPosition(home.X, home.Y);
            yield return "point";
            typeof(Respawning).GetField("oldMouse", hidden).SetValue(SCREEN_MANAGER.ActiveScreen, new MouseState(home.X, home.Y, 0,
                ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
            foreach (string s in until(() => inWorld && PLAYER.avatar.state != CrewState.dead && PLAYER.currentShip.id == PLAYER.currentGame.homeBaseId, "cloned at home")) yield return s;
        }
    }

    /// <summary>
    /// "Explore a bit" (FirstFlightQuest): in phase 1, as the second tutorial left the player on
    /// the home base, Logistics' "Tractor to dock" brings the shuttle to the base; the player
    /// boards it, flies it to the abandoned asteroid mine near the base, docks, walks aboard to a
    /// cargo bay beside the airlock and takes its loot with the inventory screen's Take All: the
    /// gold ore ends the quest. He is back aboard the shuttle before the mine's monsters, which
    /// start in its hall at the far end of a corridor, reach him.
    /// </summary>
    public class E3_AsteroidMineVisit : DerelictVisit
    {
        protected override IEnumerable<string> play()
        {
            foreach (string s in until(() => inWorld && PLAYER.currentGame.phase == 1, "loading")) yield return s;
            Assert.Contains(PLAYER.currentGame.activeQuests, q => q is FirstFlightQuest);
            Station home = (Station)PLAYER.currentShip;
            Assert.Equal(PLAYER.currentGame.homeBaseId, home.id);
            // The shuttle B7 flew: the ship nearest the base (the first tutorial's ship lies farther out).
            Ship shuttle = PLAYER.currentSession.allShips.Values.Where(x => !(x is Station)).OrderBy(x => Vector2.Distance(x.position, home.position)).First();
            foreach (string s in tractorToDock(home, shuttle)) yield return s;
            foreach (string s in boardThrough(home, shuttle)) yield return s;
            foreach (string s in takeConsole()) yield return s;
            foreach (string s in tap(key((int)BIND_WORDS.UNDOCK))) yield return s;
            foreach (string s in until(() => shuttle.dockedAt == null && shuttle.docked.Count == 0, "undocked")) yield return s;
            // The quest picks the station nearest its "start_asteroid" point once the ship is out.
            FirstFlightQuest quest = PLAYER.currentGame.activeQuests.OfType<FirstFlightQuest>().Single();
            foreach (string s in until(() => quest.stage >= 3, "quest dialogue")) yield return s;
            ulong id = (ulong)typeof(FirstFlightQuest).GetField("stationID", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(quest);
            Station mine = PLAYER.currentSession.stations.OfType<Station>().Single(x => x.id == id);
            foreach (string s in cruise(() => mine.docking[0].position + Vector2.Normalize(mine.docking[0].position - mine.position) * 800, 300)) yield return s;
            foreach (string s in dock(mine)) yield return s;
            foreach (string s in leaveConsole()) yield return s;
            foreach (string s in boardThrough(shuttle, mine)) yield return s;
            // Aboard: the quest's dialogue, then a cargo bay's loot taken with Take All.
            foreach (string s in until(() => quest.stage >= 8, "aboard the mine")) yield return s;
            CargoBay bay = PROCESS_REGISTER.currentCosm.cargoBays.First(b => b.storage != null && b.storage.countItemByType(InventoryItemType.gold_ore) > 0);
            foreach (string s in openBay(bay)) yield return s;
            foreach (string s in click(field<ImageButton>(inventory, "takeAll").region)) yield return s;
            Assert.True(PLAYER.avatar.countItemOfType(InventoryItemType.gold_ore) > 0, "no gold ore taken");
            foreach (string s in closeInventory()) yield return s;
            foreach (string s in until(() => PLAYER.currentGame.completedQuests.Contains("first_flight"), "quest completed")) yield return s;
            Assert.DoesNotContain(quest, PLAYER.currentGame.activeQuests);
            // Back aboard the shuttle before the mine's monsters come down the corridor.
            foreach (string s in boardDocked(x => x == shuttle)) yield return s;
            Assert.Equal(logsBefore, logs());
        }
    }

    /// <summary>
    /// "Station parts" (ExploreForVat): in phase 1 the player flies from the mine (where E3 left
    /// him) toward the home sector's dungeon station until his scan range wakes it and the quest
    /// points there, docks, walks aboard, takes the vat chip (research 300101) from a cargo bay
    /// beside the airlock to his inventory; aboard a station with it, the quest ends. Then he
    /// fights: he waits at the corridor's end by the airlock, aims and fires at the first monster
    /// that comes down it until its health drops and a blow lowers his own, and goes back through
    /// the airlock to his ship (dead, he is cloned at the home base, where E5 starts).
    /// </summary>
    public class E4_DerelictStationVisit : DerelictVisit
    {
        protected override IEnumerable<string> play()
        {
            foreach (string s in until(() => inWorld && PLAYER.currentGame.phase == 1, "loading")) yield return s;
            ExploreForVat quest = PLAYER.currentGame.activeQuests.OfType<ExploreForVat>().Single();
            // Aboard the ship docked where the player is, to its pilot console; undocked.
            foreach (string s in launch()) yield return s;
            Ship ship = PLAYER.currentShip;
            // East of the mine until the quest's dialogue has named the station.
            Vector2 east = ship.position + new Vector2(60000, 0);
            Vector2 arrow = Vector2.Zero;
            Func<Vector2> target = () => quest.stage >= 3 ? (arrow = (Vector2)typeof(ExploreForVat).GetField("arrowLocation", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(quest)) : east;
            foreach (string s in cruise(target, 300, () => quest.stage > 0)) yield return s;
            foreach (string s in until(() => quest.stage >= 3, "quest dialogue")) yield return s;
            target();
            Station station = PLAYER.currentSession.stations.OfType<Station>().First(x => Vector2.Distance(x.position, arrow) < 1);
            foreach (string s in cruise(() => station.docking[0].position + Vector2.Normalize(station.docking[0].position - station.position) * 800, 300)) yield return s;
            foreach (string s in dock(station)) yield return s;
            foreach (string s in leaveConsole()) yield return s;
            foreach (string s in boardThrough(ship, station)) yield return s;
            // The chip, from the bay that holds it: a click on its slot picks it up, one on a free
            // slot of the avatar's puts it there (Take All would fill the avatar's free slots with
            // the bay's other loot first).
            CargoBay bay = PROCESS_REGISTER.currentCosm.cargoBays.First(b => b.storage != null && b.storage.inventory != null &&
                b.storage.inventory.Any(i => i is ResearchLoot && ((ResearchLoot)i).lootId == 300101));
            foreach (string s in openBay(bay)) yield return s;
            int chip = Array.FindIndex(bay.storage.inventory, i => i is ResearchLoot && ((ResearchLoot)i).lootId == 300101);
            int free = Array.IndexOf(PLAYER.avatar.inventory, null);
            foreach (string s in click(bay.storage.slots.First(p => p.Value == chip).Key)) yield return s;
            foreach (string s in click(field<Dictionary<Rectangle, int>>(inventory, "slots").First(p => p.Value == free).Key)) yield return s;
            // Aboard a station with the chip, the quest's closing dialogue plays; then it takes the
            // chip from the avatar into research.
            foreach (string s in until(() => PLAYER.currentGame.completedQuests.Contains("find_a_vat"), "quest completed")) yield return s;
            Assert.DoesNotContain(quest, PLAYER.currentGame.activeQuests);
            Assert.True(CHARACTER_DATA.hasResearchExclusion(300101), "the chip's research is not granted");
            Assert.Null(PLAYER.avatar.inventory[free]);
            foreach (string s in closeInventory()) yield return s;
            // The fight: at the corridor's end by the airlock (eight tiles right of its left edge,
            // on its middle row), the first monster that comes is shot until a blow lands; then
            // back through the airlock to the ship, or, dead, cloned at the home base.
            int origin = station.docking.First(d => d.docked != null && d.docked.parent == ship).airlock.tiles[0].X, width = PROCESS_REGISTER.currentCosm.width;
            foreach (string s in fight(new Vector2((origin % width + 8) * 16, (origin / width + 2) * 16))) yield return s;
            foreach (string s in PLAYER.avatar.state == CrewState.dead ? returnHome() : boardDocked(x => x == ship)) yield return s;
            Assert.Equal(logsBefore, logs());
        }
    }
}
