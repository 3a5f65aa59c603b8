using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace CoOpSpRpG.Tests
{
    // A stop of the start test's tour (StartTests.cs): trading and shopping at an economy station.

    /// <summary>
    /// In phase 1 the player flies from the pilot console to the market sector's "econ_trade_2"
    /// hub, docks at its airlock, walks aboard to its trade depot and takes it with the interact
    /// key, buys a ware at the market and sells it back (the money and the hub's stock change),
    /// then takes the item shop and buys an item there. Keys are held through MonoGame's keyboard
    /// list, as B5 holds them; the trade screen's clicks are a release of the mouse over a slot or
    /// a button, the release its update acts on.
    /// </summary>
    public class B8_TradeVisit : B3_NewWorldStartsVisit
    {
        const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
        int step;
        int frame;
        int docking;
        bool lining = true;
        bool through;
        readonly ConsoleWalk pilot = new ConsoleWalk(0);
        EconomyNode hub;
        Station station;
        TradeOverlay overlay;
        InventoryItemType ware;
        ulong credits;
        float stock;

        public override TimeSpan timeout { get { return TimeSpan.FromMinutes(10); } }

        protected override string world { get { return "tourtrade"; } }

        static void hold(int binding, bool down)
        {
            Keys key = CONFIG.keyBindings[binding].bind;
            if (down && !ConsoleWalk.keys.Contains(key))
                ConsoleWalk.keys.Add(key);
            if (!down)
                ConsoleWalk.keys.Remove(key);
        }

        static void releaseAll()
        {
            ConsoleWalk.keys.Clear();
        }

        Keys tapped = Keys.None;
        int tapFrames;

        /// <summary>Presses a key for three frames and lets it go for three; the game reads keys once a frame.</summary>
        void tap(Keys key)
        {
            tapped = key;
            tapFrames = 6;
            ConsoleWalk.keys.Add(key);
        }

        /// <summary>
        /// The stop's start: a new world whose first tutorial is finished by its own finishQuest
        /// and whose second tutorial takes its own normal end (stage 10000, setPhase(1)), so the
        /// player flies design 67 (B7's saved world leaves him on the home base by the shuttle).
        /// </summary>
        bool phaseOneStart()
        {
            Tutorial2 tutorial = PLAYER.currentGame == null ? null : PLAYER.currentGame.activeQuests.OfType<Tutorial2>().FirstOrDefault();
            if (!base.arrived() || tutorial == null || tutorial.currentStage.stage < 2)
                return false;
            typeof(Tutorial2).GetMethod("finishQuest", BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null).Invoke(tutorial, null);
            PLAYER.currentGame.activeQuests.OfType<Tutorial1>().First().stage = 10000;
            return true;
        }

        /// <summary>The way a heading points: 0 is up the screen (-Y).</summary>
        static Vector2 heading(float a)
        {
            return new Vector2((float)Math.Sin(a), -(float)Math.Cos(a));
        }

        static float wrap(float a)
        {
            while (a > MathHelper.Pi) a -= MathHelper.TwoPi;
            while (a < -MathHelper.Pi) a += MathHelper.TwoPi;
            return a;
        }

        /// <summary>Holds the turn keys toward a heading; true once the ship points there and is still.</summary>
        static bool turnTo(float heading, float tolerance)
        {
            Ship ship = PLAYER.currentShip;
            float err = wrap(heading - ship.rotationAngle);
            float spin = ship.rotationVelocity;
            float braking = ship.turnRate > 0 ? spin * spin / (2 * ship.turnRate) : 0;
            bool coast = Math.Sign(spin) == Math.Sign(err) && Math.Abs(err) <= braking + tolerance / 2;
            hold((int)BIND_WORDS.MOV_RIGHT, !coast && err > tolerance / 2);
            hold((int)BIND_WORDS.MOV_LEFT, !coast && err < -tolerance / 2);
            return Math.Abs(err) < tolerance && Math.Abs(spin) < 0.05f;
        }

        /// <summary>The point in the player's sector coordinates of a spot in another sector.</summary>
        internal static Vector2 local(Point grid, Vector2 spot)
        {
            Point g = PLAYER.currentSession.grid;
            return spot + new Vector2(grid.X - g.X, grid.Y - g.Y) * 200000f;
        }

        /// <summary>Holds the walking keys toward a spot of the interior; true on arrival.</summary>
        static bool walkTo(Vector2 spot)
        {
            Vector2 error = spot - PLAYER.avatar.position;
            hold((int)BIND_WORDS.MOV_RIGHT, error.X > 3);
            hold((int)BIND_WORDS.MOV_LEFT, error.X < -3);
            hold((int)BIND_WORDS.MOV_DOWN, error.Y > 3);
            hold((int)BIND_WORDS.FORWARD_SHIP, error.Y < -3);
            return error.Length() <= 4.5f;
        }

        /// <summary>The walking spot whose top left tile is the given module's first tile.</summary>
        static Vector2 standAt(Module module)
        {
            MicroCosm cosm = PROCESS_REGISTER.currentCosm;
            int tile = module.tiles[0].X;
            return cosm.walkingLocation(tile % cosm.width + tile / cosm.width * (cosm.width - 1));
        }

        /// <summary>Answers an open dialogue with its first option, as key 1 does.</summary>
        static void answerDialogue()
        {
            DialogueSelectRev2 dialogue = SCREEN_MANAGER.dialogue;
            if (dialogue != null && !dialogue.removeMe)
            {
                var tree = (DialogueTree)typeof(DialogueSelectRev2).GetField("tree", hidden).GetValue(dialogue);
                var options = (List<string>)typeof(DialogueSelectRev2).GetField("optionKey", hidden).GetValue(dialogue);
                if (options.Count > 0)
                    typeof(DialogueSelectRev2).GetMethod("present", hidden).Invoke(dialogue, new object[] { tree.options[options[0]] });
            }
        }

        /// <summary>The trade screen the interior view holds open, if any.</summary>
        static TradeOverlay openTrade()
        {
            ShipNavigationRev3 view = SCREEN_MANAGER.ActiveScreen as ShipNavigationRev3;
            return view == null ? null : typeof(ShipNavigationRev3).GetField("inventoryOverlay", hidden).GetValue(view) as TradeOverlay;
        }

        T tradeField<T>(string name)
        {
            return (T)typeof(TradeOverlay).GetField(name, hidden).GetValue(overlay);
        }

        /// <summary>
        /// Puts the pointer on a spot of the trade screen and lets its next update see the button
        /// released there after a frame that held it down.
        /// </summary>
        void click(Rectangle region, bool rightButton)
        {
            Point p = region.Center;
            Mouse.SetPosition(p.X, p.Y);
            typeof(ScreenOverlay).GetField("oldMouse", hidden).SetValue(overlay, new MouseState(p.X, p.Y, Mouse.GetState().ScrollWheelValue,
                rightButton ? ButtonState.Released : ButtonState.Pressed, ButtonState.Released, rightButton ? ButtonState.Pressed : ButtonState.Released,
                ButtonState.Released, ButtonState.Released));
        }

        /// <summary>The screen box of the first slot of a storage that holds an item passing the test.</summary>
        Rectangle slotOf(string boxesField, string slotsField, Func<int, bool> holds)
        {
            var slots = tradeField<Dictionary<Rectangle, int>>(slotsField);
            foreach (Rectangle box in tradeField<List<Rectangle>>(boxesField))
                if (holds(slots[box]))
                    return box;
            return Rectangle.Empty;
        }

        public override bool arrived()
        {
            frame++;
            answerDialogue();
            if (tapped != Keys.None)
            {
                if (--tapFrames == 3)
                    ConsoleWalk.keys.Remove(tapped);
                if (tapFrames == 0)
                    tapped = Keys.None;
                return false;
            }

            Ship ship = PLAYER.currentShip;
            if (hub != null && PLAYER.currentSession != null)
                station = PLAYER.currentSession.stations.FirstOrDefault(s => s.id == hub.id) ?? station;
            switch (step)
            {
                case 0:
                    if (phaseOneStart())
                        step++;
                    return false;
                case 1:
                    // Phase 1 has begun; the pilot walks onto the pilot console and takes it with
                    // the interact key.
                    if (PLAYER.currentGame.phase != 1 || !(SCREEN_MANAGER.ActiveScreen is ShipNavigationRev3))
                        return false;
                    if (pilot.taken())
                        step++;
                    return false;
                case 2:
                    if (!(SCREEN_MANAGER.ActiveScreen is VNavigationRev3) || PLAYER.currentConsole == null)
                        return false;
                    hub = PLAYER.currentWorld.economy.allNodes.Values.FirstOrDefault(n => n.type == EconomicStationType.independent_trade);
                    if (hub == null)
                        return false;
                    step++;
                    return false;
                case 3:
                {
                    // Flight, on the travel drive while far: toward the hub, and once its station
                    // is in the sector, to a spot 1000 out from its airlock (toward a spot 6000
                    // out to its side first while the ship is behind it). The ship's own airlock
                    // leads: design 67's floor lies far from its middle.
                    station = PLAYER.currentSession.stations.FirstOrDefault(s => s.id == hub.id);
                    Vector2 at = ship.docking[0].position;
                    Vector2 target = local(hub.grid, hub.position);
                    bool last = false;
                    if (station != null)
                    {
                        Vector2 outward = Vector2.Normalize(station.docking[0].position - station.position);
                        Vector2 across = new Vector2(-outward.Y, outward.X);
                        Vector2 from = at - station.position;
                        last = Vector2.Dot(Vector2.Normalize(from), outward) > 0.3f;
                        target = last ? station.docking[0].position + outward * 1000
                            : station.position + Vector2.Normalize(outward + across * Math.Sign(Vector2.Dot(from, across) + 0.1f)) * 6000;
                    }
                    Vector2 toTarget = target - at;
                    float distance = toTarget.Length();
                    float toward = (float)Math.Atan2(toTarget.X, -toTarget.Y);
                    bool aligned = turnTo(toward, 0.05f);
                    if ((distance > 4000 && aligned && ship.boostStage == TravelDriveStage.inactive) || (last && distance < 1500 && ship.boostStage > TravelDriveStage.charging))
                    {
                        tap(CONFIG.keyBindings[(int)BIND_WORDS.TRAVEL_DRIVE_MODE].bind);
                        return false;
                    }
                    hold((int)BIND_WORDS.FORWARD_SHIP, distance > 1500 && Math.Abs(wrap(toward - ship.rotationAngle)) < 0.3f);
                    if (last && distance < 1500 && ship.boostStage == TravelDriveStage.inactive)
                    {
                        releaseAll();
                        step++;
                    }
                    return false;
                }
                case 4:
                {
                    // Docking, in dock mode, lined up as a player does: design 67 turns about its
                    // middle, far from its airlock, and its reverse key only brakes. So its middle
                    // first goes where, turned so the two airlocks face each other, its airlock
                    // lies in front of the hub's (out from it, along its facing, and a little short
                    // of it along the hub's edge); there it stops and turns; then it closes in along
                    // that line with the thrust and brake keys and across it with the strafe keys.
                    // A ship that passes the airlock or turns off lines up again.
                    if (!ship.dockingActive)
                    {
                        tap(CONFIG.keyBindings[(int)BIND_WORDS.DOCKING_MODE].bind);
                        return false;
                    }
                    DockSpot mine = ship.docking[0];
                    DockSpot theirs = station.docking[0];
                    float facing = wrap(station.rotationAngle + theirs.rotationOffset + MathHelper.Pi - mine.rotationOffset);
                    float off = Math.Abs(wrap(facing - ship.rotationAngle));
                    Vector2 along = heading(facing);
                    Vector2 outward = heading(station.rotationAngle + theirs.rotationOffset + MathHelper.Pi);
                    Vector2 gap = theirs.position - mine.position;
                    float ahead = Vector2.Dot(gap, along), across = -Vector2.Dot(gap, outward);
                    if (!lining && (ahead < -10 || off > 0.15f))
                        lining = true;
                    Vector2 wanted;
                    if (lining)
                    {
                        Vector2 spot = theirs.position + outward * 60 - along * 120;
                        Vector2 middle = spot - Vector2.Transform(mine.position - ship.position, Matrix.CreateRotationZ(facing - ship.rotationAngle));
                        Vector2 toMiddle = middle - ship.position;
                        float distance = toMiddle.Length();
                        if (distance > 60)
                        {
                            // Nose first, slow enough to brake there.
                            float toward = (float)Math.Atan2(toMiddle.X, -toMiddle.Y);
                            turnTo(toward, 0.05f);
                            float speed = Math.Min(60, (float)Math.Sqrt(0.2f * Math.Max(1, ship.forwardAccel) * distance));
                            wanted = Math.Abs(wrap(toward - ship.rotationAngle)) < 0.3f ? toMiddle / distance * speed : Vector2.Zero;
                        }
                        else
                        {
                            wanted = toMiddle * 0.3f;
                            if (turnTo(facing, 0.03f) && ship.velocity.Length() < 3)
                                lining = false;
                        }
                    }
                    else
                    {
                        turnTo(facing, 0.03f);
                        // Across the line only as much as the way left along it allows.
                        wanted = along * MathHelper.Clamp(ahead * 0.4f, 0, 25)
                            - outward * MathHelper.Clamp((across - Math.Min(60, Math.Max(0, ahead - 20) * 0.5f)) * 0.5f, -15, 15);
                    }
                    Vector2 change = wanted - ship.velocity;
                    Vector2 forward = heading(ship.rotationAngle);
                    float thrust = Vector2.Dot(change, forward), right = Vector2.Dot(change, new Vector2(-forward.Y, forward.X));
                    hold((int)BIND_WORDS.FORWARD_SHIP, thrust > 1);
                    // The reverse key brakes to a stop: only while moving on too fast.
                    hold((int)BIND_WORDS.MOV_DOWN, thrust < -1 && Vector2.Dot(ship.velocity, forward) > 1);
                    hold((int)BIND_WORDS.STRAFE_RIGHT, right > 2.5f);
                    hold((int)BIND_WORDS.STRAFE_LEFT, right < -2.5f);
                    // The dock key docks while the two airlocks are in reach.
                    if (ship.dockAvailable[1] != null)
                    {
                        // The dock key, with no other key down: turning or thrust while docked
                        // stresses the airlocks.
                        releaseAll();
                        hold((int)BIND_WORDS.DOCK, true);
                        docking = frame;
                        step = 5;
                    }
                    return false;
                }
                case 5:
                    if (ship.dockedAt != null && ship.dockedAt.id == hub.id)
                    {
                        releaseAll();
                        // Leaves the console for the ship's interior (the console's F key).
                        tap(CONFIG.keyBindings[(int)BIND_WORDS.CONSOLE].bind);
                        step = 6;
                    }
                    else if (frame > docking + 60)
                    {
                        releaseAll();
                        step = 4;
                    }
                    return false;
                case 6:
                    if (!(SCREEN_MANAGER.ActiveScreen is ShipNavigationRev3))
                        return false;
                    step++;
                    return false;
                case 7:
                {
                    // Walks to the airlock's outer edge, through the portal the dock opened.
                    if (PLAYER.currentShip is Station)
                    {
                        releaseAll();
                        step++;
                        return false;
                    }
                    Airlock airlock = PROCESS_REGISTER.currentCosm.modules.OfType<Airlock>().FirstOrDefault(a => a.spot != null && a.spot.docked != null);
                    if (airlock == null)
                        return false;
                    int tile = airlock.tiles[0].X;
                    MicroCosm cosm = PROCESS_REGISTER.currentCosm;
                    // Along the airlock's middle row to its outer edge, then on through the portal.
                    if (through || walkTo(new Vector2(tile % cosm.width * 16 + 6, (tile / cosm.width + 2) * 16)))
                    {
                        through = true;
                        releaseAll();
                        hold((int)BIND_WORDS.MOV_LEFT, true);
                    }
                    return false;
                }
                case 8:
                {
                    if (!(SCREEN_MANAGER.ActiveScreen is ShipNavigationRev3))
                        return false;
                    Module depot = PROCESS_REGISTER.currentCosm.modules.First(m => m is TradeDepot);
                    if (walkTo(standAt(depot)))
                    {
                        releaseAll();
                        tap(CONFIG.keyBindings[(int)BIND_WORDS.ACTION].bind);
                        step++;
                    }
                    return false;
                }
                case 9:
                    overlay = openTrade();
                    if (overlay == null || overlay.node == null)
                        return false;
                    Assert.Same(hub, overlay.node);
                    // Buys a ware of the market: a right click on it opens the quantity picker.
                    {
                        Storage wares = tradeField<Storage>("shopStorage");
                        Rectangle box = slotOf("shopBoxes", "shopSlots", s => wares.seeItem(s) != null);
                        ware = wares.seeItem(tradeField<Dictionary<Rectangle, int>>("shopSlots")[box]).type;
                        credits = CHARACTER_DATA.credits;
                        stock = hub.storage[ware];
                        click(box, true);
                    }
                    step++;
                    return false;
                case 10:
                    if (!tradeField<bool>("tradingOverlay"))
                        return false;
                    click(tradeField<AnimatedButton>("buy").region, false);
                    step++;
                    return false;
                case 11:
                    if (tradeField<bool>("tradingOverlay"))
                        return false;
                {
                    // The goods go to the docked ship's cargo bays first, then to the inventory.
                    Storage[] holds = tradeField<Storage[]>("shipStores") ?? new Storage[0];
                    int held = PLAYER.avatar.countItemOfType(ware) + holds.Sum(h => h.countItemByType(ware));
                    Assert.True(held > 0, "nothing bought");
                    Assert.True(CHARACTER_DATA.credits < credits, "the purchase cost nothing");
                    credits = CHARACTER_DATA.credits;
                    stock = hub.storage[ware];
                    // Sells them back: a right click on them in the inventory (design 67 has no
                    // cargo bay).
                    click(slotOf("boxes", "slots", s => PLAYER.avatar.seeItem(s) != null && PLAYER.avatar.seeItem(s).type == ware), true);
                }
                    step++;
                    return false;
                case 12:
                    if (!tradeField<bool>("tradingOverlay"))
                        return false;
                    click(tradeField<AnimatedButton>("sell").region, false);
                    step++;
                    return false;
                case 13:
                    if (tradeField<bool>("tradingOverlay"))
                        return false;
                    Assert.True(CHARACTER_DATA.credits > credits, "the sale paid nothing");
                    Assert.True(hub.storage[ware] > stock, "the hub's stock did not grow");
                    tap(Keys.Escape);
                    step++;
                    return false;
                case 14:
                {
                    if (openTrade() != null)
                        return false;
                    Module shop = PROCESS_REGISTER.currentCosm.modules.OfType<SpecialtyShop>().First(m => m.lootType == LootTableType.item_store);
                    if (walkTo(standAt(shop)))
                    {
                        releaseAll();
                        tap(CONFIG.keyBindings[(int)BIND_WORDS.ACTION].bind);
                        step++;
                    }
                    return false;
                }
                case 15:
                {
                    overlay = openTrade();
                    if (overlay == null)
                        return false;
                    Storage stock = tradeField<Storage>("shopStorage");
                    float[] prices = tradeField<float[]>("prices");
                    credits = CHARACTER_DATA.credits;
                    Rectangle box = slotOf("shopBoxes", "shopSlots", s => stock.seeItem(s) != null && prices[s] <= credits);
                    Assert.NotEqual(Rectangle.Empty, box);
                    click(box, true);
                    step++;
                    return false;
                }
                case 16:
                    Assert.True(CHARACTER_DATA.credits < credits, "the shop sold nothing");
                    // Closes the shop, then opens the pause menu, from which the stop leaves.
                    tap(Keys.Escape);
                    step++;
                    return false;
                case 17:
                    if (openTrade() != null)
                        return false;
                    tap(Keys.Escape);
                    step++;
                    return false;
                case 18:
                    return ((IEnumerable<Screen>)typeof(SCREEN_MANAGER).GetField("overlays", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Contains(SCREEN_MANAGER.get_screen("pause"));
                default:
                    return true;
            }
        }
    }
}
