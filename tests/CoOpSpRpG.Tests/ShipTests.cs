using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using CoOpSpRpG.Gameplay_Management;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using QuikGraph;
using Xunit;

namespace CoOpSpRpG.Tests
{
    /// <summary>
    /// A ship built from a design of module colours the way the hangar builds one (Hull): TILEBAG's
    /// catalogue, Ship, MicroCosm; its gunnery console firing through the cosm's power and the
    /// ship's update; a missile from MISSILEBAG flown by the session.
    /// </summary>
    [Collection("Graphics")]
    public class ShipTests
    {
        static bool loaded;

        // Catalogue colours of TILEBAG.HandLaidModules: the tiny gun mount (3 x 6, fires straight
        // ahead), the small turret mount (10 x 10, turns on track), turret track, the gun group 1
        // selector and the control console (4 x 2 frame).
        static readonly Color gunMount = new Color(2, 127, 70);
        static readonly Color turretMount = new Color(1, 127, 70);
        static readonly Color track = new Color(127, 127, 70);
        static readonly Color gunGroup1 = new Color(255, 75, 1);
        static readonly Color controlConsole = new Color(124, 0, 0);

        public ShipTests(GraphicsFixture gfx)
        {
            // Its default: these ships are heard by no player.
            CONFIG.sound = false;
            if (loaded)
                return;
            // The loader's steps that ships, turrets and bullets rest on, in the loader's order.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            SCREEN_MANAGER.Device = gfx.Device;
            SCREEN_MANAGER.GameArt = Table(gfx, "GameArt", 231);
            SCREEN_MANAGER.TurretDifs = Table(gfx, "TurretDifs", 96);
            SCREEN_MANAGER.TurretSpecs = Table(gfx, "TurretSpecs", 96);
            SCREEN_MANAGER.TurretBumps = Table(gfx, "TurretBumps", 96);
            SCREEN_MANAGER.TurretEmits = Table(gfx, "TurretEmits", 96);
            // Ships queue their art here; no art thread runs in these tests.
            ART_THREAD.art = new ConcurrentQueue<Ship>();
            TURRET_BAG.setupTurrets();
            TILEBAG.init();
            BULLETBAG.loadBullets();
            loaded = true;
        }

        static Texture2D[] Table(GraphicsFixture gfx, string folder, int length)
        {
            return Enumerable.Range(0, length).Select(i => gfx.Content.Load<Texture2D>(folder + "/" + i)).ToArray();
        }

        /// <summary>
        /// Places a module the way the ship designer does: its footprint in the grey marker, its
        /// colour key on the anchor.
        /// </summary>
        static void Place(Color[] design, int width, Color key, int x, int y)
        {
            foreach (ModTile tile in TILEBAG.getModule(key).tiles)
                design[x + tile.X / 16 + (y + tile.Y / 16) * width] = new Color(100, 100, 100);
            design[x + y * width] = key;
        }

        /// <summary>
        /// A gun mount, a gun group 1 selector beside it and a console beside the selector.
        /// </summary>
        static Ship GunShip()
        {
            Color[] design = new Color[12 * 10];
            Place(design, 12, gunMount, 1, 1);          // columns 1-3, rows 1-6
            Place(design, 12, gunGroup1, 4, 3);         // right of the mount's row 3
            Place(design, 12, controlConsole, 5, 3);    // right of the selector
            return BuildShip(design, 12, 10, TurretType.t_e_blaster);
        }

        /// <summary>
        /// Turns a design into a ship the way Hull does it: one turret a mount, then the cosm.
        /// </summary>
        static Ship BuildShip(Color[] design, int width, int height, TurretType turretType)
        {
            Ship ship = new Ship(new Color[width * height], design, (Color[])null, null, null, width, height);
            ship.turrets = TURRET_BAG.makeTurrets(turretType);
            foreach (Turret turret in ship.turrets)
            {
                turret.ship = ship;
                turret.source = ship.id;
            }
            ship.data = new CosmMetaData();
            ship.data.reload = true;
            ship.cosm = new MicroCosm(ship, ship.topD, ship.botD, 0);
            ship.artOrigin = ship.cosm.centerOfMass;
            return ship;
        }

        /// <summary>
        /// Frames as the game runs them: the cosm charges the mounts, the ship turns its turrets,
        /// the gunner pulls the trigger.
        /// </summary>
        static void AimAndFire(Ship ship, Console console, BattleSession session, Vector2 aim)
        {
            console.setAim(aim);
            for (int frame = 0; frame < 20; frame++)
            {
                ship.cosm.updateViaRoot(0.05f, session);
                ship.mandatoryUpdate(0.05f, session);
                console.fireIfGood(0.2f, session);
            }
        }

        [Fact]
        public void ADesignGetsItsModulesAndAGunneryConsoleWiredToItsTurret()
        {
            Ship ship = GunShip();
            Turret turret = ship.turrets[0];

            PoweredTurretMount mount = ship.cosm.mounts.Single();
            Assert.Same(turret, mount.mounted);
            Assert.Single(ship.cosm.modules.OfType<ConsoleConnect>());
            ConsoleAccess access = ship.cosm.consoles.Single();

            Console console = Assert.Single(ship.consoles).Value;
            Assert.Equal((byte)1, console.group);
            Assert.Same(ship, console.ship);
            Assert.Same(console, access.console);
            Assert.Equal(new[] { turret }, console.turrets);
            // A mount without turret track fires straight ahead only, from its place on the hull:
            // column 1 + 1.5 and row 1 + 3, from the design's centre (6, 5).
            Assert.Equal(0f, turret.direction);
            Assert.Equal(0f, turret.arc);
            Assert.False(turret.fullCircle);
            Assert.Equal(new Vector2(-3.5f, -1f), turret.offset);
        }

        [Fact]
        public void AQueuedInteriorJobGetsOneTilePerPixelOfItsShip()
        {
            Ship ship = GunShip();
            Assert.False(INTERIOR_RENDER.getInterior(ship, out _));
            INTERIOR_RENDER.update();
            object job = typeof(INTERIOR_RENDER).GetField("currentJob", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            var tiles = (ModTile[])job.GetType().GetField("tiles").GetValue(job);
            INTERIOR_RENDER.update();
            INTERIOR_RENDER.draw(null);
            Assert.NotNull(tiles);
            Assert.Equal(ship.botD.Length, tiles.Length);
        }

        [Fact]
        public void TheConsoleFiresAtATargetInItsTurretsArcAndNotAtOneOutsideIt()
        {
            Ship ship = GunShip();
            Console console = ship.consoles[1];
            BattleSession session = new BattleSession();

            AimAndFire(ship, console, session, new Vector2(500, 0));
            Assert.Empty(session.myBullets);
            Assert.True(ship.turrets[0].energy >= ship.turrets[0].shotCost);

            Vector2 ahead = new Vector2(0, -500);
            AimAndFire(ship, console, session, ahead);
            Bullet shot = Assert.Single(session.myBullets);
            Assert.True(Vector2.Dot(Vector2.Normalize(shot.velocity), Vector2.Normalize(ahead - shot.position)) > 0.99f);
        }

        [Fact]
        public void TrackBehindATurretMountGivesItsTurretAnArcToSwingAndFireIn()
        {
            // Two track pieces behind the mount (spots 7 and 8, pointing at -pi/8 to pi/8): the
            // turret faces ahead and swings pi/8 either way.
            Color[] design = new Color[22 * 18];
            Place(design, 22, turretMount, 8, 4);
            Place(design, 22, track, 9, 16);
            Place(design, 22, track, 8, 16);
            Place(design, 22, gunGroup1, 14, 8);        // right of the mount's widest row
            Place(design, 22, controlConsole, 15, 8);
            Ship ship = BuildShip(design, 22, 18, TurretType.s_e_basicblaster);
            Turret turret = ship.turrets[0];
            Assert.Equal(0f, turret.direction, 4);
            Assert.Equal(MathHelper.Pi / 8, turret.arc, 4);

            Console console = ship.consoles[1];
            BattleSession session = new BattleSession();
            // Seen from the turret, 60 degrees off the bow is outside the arc, 15 degrees inside.
            ship.mandatoryUpdate(0.05f, session);
            Vector2 from = turret.position;
            AimAndFire(ship, console, session, from + 500 * new Vector2((float)Math.Sin(MathHelper.Pi / 3), -(float)Math.Cos(MathHelper.Pi / 3)));
            Assert.Empty(session.myBullets);
            Assert.Equal(MathHelper.Pi / 8, turret.localRotation, 4);

            AimAndFire(ship, console, session, from + 500 * new Vector2((float)Math.Sin(MathHelper.Pi / 12), -(float)Math.Cos(MathHelper.Pi / 12)));
            Bullet shot = Assert.Single(session.myBullets);
            Assert.InRange(shot.rotationAngle, 0f, MathHelper.Pi / 8 + 0.01f);
        }

        [Fact]
        public void AnAccelerationBuffScalesTheShipsAccelerationOnceEveryFrame()
        {
            Ship ship = GunShip();
            BattleSession session = new BattleSession();
            ship.mandatoryUpdate(0.05f, session);
            float plain = ship.forwardAccel;
            Assert.True(plain > 0);

            ship.newEffects.Enqueue(new AccelBuffStatus(10f, 1.5f));
            for (int frame = 0; frame < 3; frame++)
            {
                ship.mandatoryUpdate(0.05f, session);
                Assert.Equal(plain * 1.5f, ship.forwardAccel, 3);
            }
        }

        [Fact]
        public void AMissileOfAGivenTypeFliesToItsTarget()
        {
            BattleSession session = new BattleSession();
            Ship target = GunShip();
            target.position = new Vector2(400, -800);
            target.mandatoryUpdate(0.05f, session);

            Missile missile = MISSILEBAG.createMissile(MissileType.standard);
            Assert.Equal(MissileType.standard, missile.type);
            // Launched as Console.launch does it, heading straight up, the target off to the right.
            missile.position = Vector2.Zero;
            missile.grid = target.grid;
            missile.initVelocity(0f);
            missile.desiredHeading = 0f;
            missile.target = target;
            // Trails belong to the renderer's particle systems, which these tests don't make.
            CONFIG.rendering = false;
            try
            {
                session.localFireShot(missile);
                float closest = float.MaxValue;
                for (int frame = 0; frame < 200 && session.allMissiles.Count > 0; frame++)
                {
                    session.checkCollisions(0.05f);
                    closest = Math.Min(closest, Vector2.Distance(missile.position, target.position));
                }
                Assert.Empty(session.allMissiles);
                Assert.True(closest < 20f, "closest approach " + closest);
            }
            finally
            {
                CONFIG.rendering = true;
            }
        }

        /// <summary>
        /// On the way to the main menu the world's database stores every ship and waits until the
        /// game has taken each ship's cosm out; with the game paused (a dialogue open) a waiting
        /// cosm and one no queue holds (the player's own) are still handed back, so the save ends.
        /// </summary>
        [Fact]
        public void APausedGameHandsBackTheCosmsTheDatabaseTakesOut()
        {
            MicroCosm cosm = GunShip().cosm, own = GunShip().cosm;
            PROCESS_REGISTER.pause();
            try
            {
                PROCESS_REGISTER.initQueue.Enqueue(cosm);
                PROCESS_REGISTER.update(0);
                PROCESS_REGISTER.murderRequested.Enqueue(cosm);
                PROCESS_REGISTER.murderRequested.Enqueue(own);
                PROCESS_REGISTER.update(0);
                Assert.True(PROCESS_REGISTER.murderCompleted.TryDequeue(out MicroCosm done));
                Assert.Same(cosm, done);
                Assert.True(PROCESS_REGISTER.murderCompleted.TryDequeue(out done));
                Assert.Same(own, done);
            }
            finally
            {
                PROCESS_REGISTER.stop();
            }
        }

        /// <summary>
        /// A pixel update the server sent goes to the ship's client and microcosm queues, with
        /// networking on too: never back to the server it came from.
        /// </summary>
        [Fact]
        public void AnUpdateFromTheServerIsNotSentBackToIt()
        {
            ShipSemaphore publisher = new ShipSemaphore();
            publisher.makeNet();
            SpriteUpdate update = new SpriteUpdate();
            publisher.publishServer(update);
            Assert.True(publisher.toServer.IsEmpty);
            Assert.Equal(2, update.users);
        }

        [Fact]
        public void ANetworkPoseTurningBackStopsAtItsAngle()
        {
            Ship ship = GunShip();
            ship.rotationAngle = 1f;
            ship.netSetPosition(ship.position.X, ship.position.Y, 0.5f);
            for (int frame = 0; frame < 10; frame++)
                ship.interpolate(0.1f);
            Assert.Equal(0.5f, ship.rotationAngle, 4);
        }

        [Fact]
        public void AnEnginesThrustRaisesTheTopSpeed()
        {
            // A small engine (164,184,255) on its own, holding power.
            Color[] design = new Color[12 * 12];
            Place(design, 12, new Color(164, 184, 255), 4, 1);
            Ship ship = BuildShip(design, 12, 12, TurretType.t_e_blaster);
            Engine engine = ship.cosm.engines.Single();
            engine.currentPower = engine.capacity;
            typeof(MicroCosm).GetMethod("updateEngines", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ship.cosm, new object[] { 0.2f });
            Assert.True(engine.output > 0);
            Assert.Equal(MicroCosm.calculateTopSpeed(engine.output, (float)ship.cosm.mass / 16), ship.cosm.topSpeed.data);
        }

        [Fact]
        public void APathTakesTheCheaperRouteToANodeFoundLater()
        {
            // A lies on the straight line and is searched first, but N is nearer by way of B.
            NavArea s = new NavArea(new Vector2(0, 0), 1), a = new NavArea(new Vector2(500, 0), 1),
                b = new NavArea(new Vector2(300, -300), 1), n = new NavArea(new Vector2(500, -400), 1),
                e = new NavArea(new Vector2(1000, 0), 1);
            var graph = new AdjacencyGraph<NavArea, NavEdge>(false);
            foreach (var (from, to) in new[] { (s, a), (s, b), (a, n), (b, n), (n, e) })
            {
                graph.AddVerticesAndEdge(new NavEdge(from, to));
                graph.AddVerticesAndEdge(new NavEdge(to, from));
            }
            AStarPathfinding pathfinding = new AStarPathfinding(graph);
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            Assert.True((bool)typeof(AStarPathfinding).GetMethod("setStartAndEnd", flags).Invoke(pathfinding, new object[] { s, e }));
            typeof(AStarPathfinding).GetMethod("advancePath", flags).Invoke(pathfinding, new object[] { 0 });
            Assert.Equal(PathingRequestState.PathFound, pathfinding.RequestState);
            Assert.Equal(new[] { e, n, b, s }, pathfinding.CurrentPath);
        }

        [Fact]
        public void AShipAskedToFlyOffItsCourseBrakesByFourTopSpeedsASecond()
        {
            Ship ship = GunShip();
            ship.topSpeed = 100;
            ship.velocity = new Vector2(0, -100);
            // Running ahead at top speed, asked to fly to the right.
            ship.flyInDirection(new Vector2(1, 0));
            ship.chooseAccelActions(0.05f, new BattleSession());
            Assert.Equal(new Vector2(0, -80), ship.velocity);
        }

        /// <summary>
        /// The server's database stores a grid's wrecks with its session and reads them back into
        /// a session of that grid.
        /// </summary>
        [Fact]
        public void AWreckStoredWithItsSessionComesBackIntoTheSession()
        {
            // The database file lives in the working directory; it is removed afterwards.
            File.Delete("serverdata.sqlite");
            DatabaseHandler database = new DatabaseHandler();
            try
            {
                BattleSession stored = new BattleSession();
                stored.terrainInfo = new WaywardExtensions.SectorTerrainList(0);
                Ship wreck = GunShip();
                wreck.setFaction(CONFIG.deadShipFaction);
                stored.addLocalShip(wreck, SessionEntry.preexisting);
                database.storeSession(stored);

                BattleSession loaded = new BattleSession();
                database.getSessionContents(loaded);

                Ship back = loaded.allShips.Values.Single();
                Assert.Equal(CONFIG.deadShipFaction, back.faction);
                Assert.Equal(wreck.Width, back.Width);
            }
            finally
            {
                database.shutdown();
                File.Delete("serverdata.sqlite");
            }
        }

        [Fact]
        public void AStationTargetedAfterAShipShowsItsOwnIntegrity()
        {
            // The target box's bracket art, read when it is made.
            Texture2D[] oldArt = SCREEN_MANAGER.MenuArt;
            SCREEN_MANAGER.MenuArt = Enumerable.Range(0, 256).Select(i => new Texture2D(SCREEN_MANAGER.Device, 8, 8)).ToArray();
            try
            {
                TargetOverlay box = new TargetOverlay();
                Ship ship = new Ship(new Color[4], new Color[4], (Color[])null, null, null, 2, 2);
                ship.integrity = ship.integrityCap = 100;
                Station station = new Station(new Color[4], new Color[4], (Color[])null, null, null, 2, 2, null);
                station.integrity = 25;
                station.integrityCap = 100;
                // The ship is targeted first, then the station, as the navigation screen updates the box.
                foreach (Actor target in new Actor[] { ship, station })
                    box.Update(new Vector2(100, 300), new Vector2(300, 300), new Vector2(100, 100), new Vector2(300, 100), 200, 200, 0.5f, false, target, false, false, Rectangle.Empty, 800, 600);
                // A quarter of the 102 px bar.
                Assert.Equal(25, (int)typeof(TargetOverlay).GetField("integrityBarLength", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
            }
            finally
            {
                SCREEN_MANAGER.MenuArt = oldArt;
            }
        }

        [Fact]
        public void FillingAnActorWithoutMetadataWithCargoAddsNothing()
        {
            NonPlayerShip ship = new NonPlayerShip(new Puppet(new Point(1, 1)));

            ship.fillWithCargo(InventoryItemType.consumer_goods);

            Assert.Equal(0, ship.countInventory(InventoryItemType.consumer_goods));
        }
    }
}
