/*
 * Shows a loading screen while one of several jobs runs: building a new world, opening a saved
 * game or quicksave, loading game assets and screens, or starting up or flushing the world
 * database. Init chooses the job from mode. The new-game and asset jobs run on a background thread
 * that reports progress through concurrent queues; Update drains those queues into a fixed 20-slot
 * message list, and Draw renders that list. The other jobs wait until Draw has set the rendered
 * flag, so one frame of the loading screen is visible before their blocking work runs on the
 * update thread. When the work ends, Update checks that PLAYER holds a game, world, session and
 * avatar, then moves to EVA, Ship Navigation or the menu.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class LoadingWorldScreen : Screen
    {
        /// <summary>
        /// Background worker, started only in the make_new_game and load_assets modes; Update polls
        /// IsAlive to learn when it has finished.
        /// </summary>
        private Thread loadThread;
        /// <summary>
        /// Visible progress lines with index 0 newest; Update shifts entries down one slot per new
        /// message, so the entry at index 19 falls off the end. Some modes write fixed slots
        /// directly instead.
        /// </summary>
        private string[] messages;
        /// <summary>
        /// Error lines kept with the same shifting scheme; Draw shows them, in fading red, only in
        /// load_assets mode.
        /// </summary>
        private string[] errorMessages;
        /// <summary>
        /// Filled by the worker thread and by Draw, and emptied by Update; a concurrent queue lets
        /// these threads share it without locks.
        /// </summary>
        private ConcurrentQueue<string> messageQueue;
        private ConcurrentQueue<string> errorMessageQueue;
        /// <summary>
        /// Regions from world.generate that still need GPU work. Draw takes at most one per frame,
        /// processes it and hands it back through drawn; both queues are passed to world.generate.
        /// </summary>
        private ConcurrentQueue<GridRegion> toDraw;
        private ConcurrentQueue<GridRegion> drawn;
        private WorldRev3 world;
        private BattleSession session;
        private GameFile game;

        /// <summary>
        /// Must be set before Init runs, because Init, Update and Draw all branch on it.
        /// </summary>
        public LoadScreenType mode;
        /// <summary>
        /// Base name of the selected save: newGame and database_continue use it as the .wdb file in
        /// worldsaves, and the load paths pass it to GameFile.openWorldZip when loadSelectSet is
        /// true.
        /// </summary>
        public string loadSelectName;
        public bool loadSelectSet;

        /// <summary>
        /// Set at the end of every Draw and cleared in Init; waiting modes start their work only
        /// once it is true, so the loading text is already on screen while the update thread is
        /// blocked.
        /// </summary>
        private bool rendered;
        private bool started;

        /// <summary>
        /// Step counter for database_shutdown: 0 queues a sync request, 1 waits for the reply and
        /// shuts the world down, and 2 or higher only waits for the database to finalize.
        /// database_continue also increments it on each frame.
        /// </summary>
        private int stage;
        /// <summary>
        /// Size of both message arrays and the divisor for the fade: slot i gets alpha 255 -
        /// 255*i/20, so slot 0 is opaque and slot 10 gives 127.5, which becomes 127.
        /// </summary>
        private const int messageCount = 20;

        /// <summary>
        /// Top-left start of the message list; load_assets sets it to Vector2.Zero, and the other
        /// modes use (500, 400).
        /// </summary>
        private Vector2 homespot = new Vector2(500, 400);

        public LoadingWorldScreen(GraphicsDevice device, string name) : base(device, name)
        {
        }

        /// <summary>
        /// Resets all per-run state so the screen can be entered again, then starts the job chosen
        /// by mode.
        /// </summary>
        public override bool Init()
        {
            started = false;
            stage = 0;

            world = null;
            session = null;
            game = null;

            messages = new string[messageCount];
            errorMessages = new string[messageCount];
            // Fresh queues on each Init, so messages or regions left over from an earlier run
            // cannot appear in this one.
            this.messageQueue = new ConcurrentQueue<string>();
            this.errorMessageQueue = new ConcurrentQueue<string>();
            this.toDraw = new ConcurrentQueue<GridRegion>();
            this.drawn = new ConcurrentQueue<GridRegion>();

            // A null slot means empty: Draw skips nulls, and the shifting in Update pushes them
            // down as real messages arrive.
            for (int i = 0; i < messageCount; i++)
            {
                messages[i] = null;
            }

            for (int i = 0; i < messageCount; i++)
            {
                errorMessages[i] = null;
            }

            switch (mode)
            {
                case LoadScreenType.make_new_game:
                    this.homespot = new Vector2(500, 400);
                    // newGame runs off the update thread; once IsAlive becomes false, Update
                    // finishes the setup on the main thread.
                    this.loadThread = new Thread(newGame);
                    this.loadThread.Start();
                    break;

                case LoadScreenType.load_game:
                    this.homespot = new Vector2(500, 400);
                    break;

                case LoadScreenType.nuke_load_game:
                    this.homespot = new Vector2(500, 400);
                    break;

                case LoadScreenType.load_quick_save:
                    this.homespot = new Vector2(500, 400);
                    // This mode does not drain messageQueue, so a fixed line is written straight
                    // into the first slot.
                    this.messages[0] = "Loading";
                    break;

                case LoadScreenType.load_assets:
                    this.homespot = Vector2.Zero;
                    // loadAssets builds and registers every other screen; Update moves to "menu"
                    // once the thread exits.
                    this.loadThread = new Thread(loadAssets);
                    this.loadThread.Start();
                    break;
                case LoadScreenType.database_shutdown:
                    this.homespot = new Vector2(500, 400);
                    break;
                case LoadScreenType.database_continue:
                    this.homespot = new Vector2(500, 400);
                    break;
            }

            // Cleared so the waiting modes hold off until Draw has produced at least one frame of
            // this screen.
            rendered = false;
            return base.Init();
        }

        /// <summary>
        /// Drops references so world data and messages can be collected. The queues become null
        /// here, so Update and Draw must not run on this screen again until Init is called.
        /// </summary>
        public override void Shutdown()
        {
            world = null;
            session = null;
            game = null;

            messages = null;
            errorMessages = null;
            this.messageQueue = null;
            this.errorMessageQueue = null;
            this.toDraw = null;
            this.drawn = null;
        }

        /// <summary>
        /// Runs once per frame. Each mode either drains progress queues and waits for the worker,
        /// or waits for the first rendered frame and then does or polls its job.
        /// </summary>
        public override void Update(float elapsed)
        {
            switch (mode)
            {
                case LoadScreenType.load_game:
                    if (rendered)
                    {
                        // loadGame is handed to loadingScreenThis as a delegate. Success is judged
                        // afterwards by the four-way null check, because loadGame reports failure
                        // by clearing PLAYER or by returning early rather than by throwing.
                        SCREEN_MANAGER.game.loadingScreenThis(
                        () =>
                        {
                            loadGame();
                        });

                        if (PLAYER.currentGame != null && PLAYER.currentWorld != null &&
                            PLAYER.currentSession != null && PLAYER.avatar != null)
                        {
                            string message;
                            while (SCREEN_MANAGER.alerts.TryDequeue(out message)) ;

                            // The backdrop is loaded for the session's grid before the screen
                            // switch.
                            BACKDROP.loadNow(PLAYER.currentSession.grid);
                            // Having no current ship means the player is on foot, so EVA is chosen
                            // over Ship Navigation.
                            if (PLAYER.currentShip == null)
                            {
                                SCREEN_MANAGER.goto_screen("EVA");
                            }
                            else
                            {
                                SCREEN_MANAGER.goto_screen("Ship Navigation");
                            }
                            PROCESS_REGISTER.start();
                        }
                        else
                        {
                            // If any of game, world, session or avatar is missing, the player
                            // returns to the menu with a generic alert. Any "Error unpacking save
                            // file" alert queued earlier stays in the queue as well.
                            SCREEN_MANAGER.alerts.Enqueue("Game failed to load due to invalid format or data corruption");
                            SCREEN_MANAGER.goto_screen("menu");
                        }
                    }
                    break;

                // Same flow as load_game, but nukeLoadGame clears PLAYER first, so only data from
                // this load can pass the check.
                case LoadScreenType.nuke_load_game:
                    if (rendered)
                    {
                        SCREEN_MANAGER.game.loadingScreenThis(
                        () =>
                        {
                            nukeLoadGame();
                        });

                        if (PLAYER.currentGame != null && PLAYER.currentWorld != null &&
                            PLAYER.currentSession != null && PLAYER.avatar != null)
                        {
                            string message;
                            while (SCREEN_MANAGER.alerts.TryDequeue(out message)) ;

                            BACKDROP.loadNow(PLAYER.currentSession.grid);
                            if (PLAYER.currentShip == null)
                            {
                                SCREEN_MANAGER.goto_screen("EVA");
                            }
                            else
                            {
                                SCREEN_MANAGER.goto_screen("Ship Navigation");
                            }
                            PROCESS_REGISTER.start();
                        }
                        else
                        {
                            SCREEN_MANAGER.alerts.Enqueue("Game failed to load due to invalid format or data corruption");
                            SCREEN_MANAGER.goto_screen("menu");
                        }
                    }
                    break;

                // Each dequeued message pushes older ones down one slot. For example, with A, B
                // and C queued, the result is messages[0]=C, [1]=B and [2]=A.
                case LoadScreenType.load_assets:
                    {
                        string message;
                        while (messageQueue.TryDequeue(out message))
                        {
                            for (int i = messageCount - 1; i > 0; i--)
                            {
                                messages[i] = messages[i - 1];
                            }
                            messages[0] = message;
                        }

                        while (errorMessageQueue.TryDequeue(out message))
                        {
                            for (int i = messageCount - 1; i > 0; i--)
                            {
                                errorMessages[i] = errorMessages[i - 1];
                            }
                            errorMessages[0] = message;
                        }

                        // Once the worker exits, this forces a blocking collection of all
                        // generations and then opens the menu screen registered by loadAssets.
                        if (loadThread.IsAlive == false)
                        {
                            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                            SCREEN_MANAGER.goto_screen("menu");
                        }
                    }
                    break;

                // On the first rendered frame, this opens the world database file
                // worldsaves/<name>.wdb with the flag true and starts the process register. On
                // later frames it ticks both and shows counts until the world reports it is no
                // longer starting up.
                case LoadScreenType.database_continue:
                    if (rendered)
                    {
                        if (PLAYER.currentWorld == null)
                        {
                            string path = Path.Combine(Directory.GetCurrentDirectory(), "worldsaves");
                            if (!Directory.Exists(path))
                            {
                                Directory.CreateDirectory(path);
                            }

                            PLAYER.currentWorld = new WorldRev3(
                                    Path.Combine(path, this.loadSelectName + ".wdb"), true);
                            PROCESS_REGISTER.start();
                        }
                        else
                        {
                            // The cast gives access to WorldRev3 members used for the progress
                            // counts.
                            WorldRev3 tmp = PLAYER.currentWorld as WorldRev3;
                            PLAYER.currentWorld.update(elapsed);
                            PROCESS_REGISTER.update(elapsed);

                            messages[0] = tmp.puppetUpdateList.Count.ToString() + " puppets loaded";
                            messages[1] = tmp.factions.Count.ToString() + " factions loaded";
                            messages[2] = tmp.openSessions.Count.ToString() + " sessions loaded";

                            stage++;

                            // Proceeds only when the world is non-null and startingUp is false.
                            // The negated form reads as: not (null or still starting).
                            if (!(PLAYER.currentWorld == null || (PLAYER.currentWorld as WorldRev3).startingUp))
                            {
                                SCREEN_MANAGER.questLog = new QuestLog();
                                SCREEN_MANAGER.questJournal = new WidgetJournal();

                                // Reads PLAYER.currentSession, which this branch does not set
                                // itself.
                                BACKDROP.loadNow(PLAYER.currentSession.grid);
                                if (PLAYER.currentShip == null)
                                {
                                    SCREEN_MANAGER.goto_screen("EVA");
                                }
                                else
                                {
                                    SCREEN_MANAGER.goto_screen("Ship Navigation");
                                }
                            }
                        }
                    }
                    break;

                // Flushes the world database in stages, one step per frame, then returns to the
                // menu once the database reports it is finalized.
                case LoadScreenType.database_shutdown:
                    if (rendered)
                    {
                        WorldDatabase database = null;
                        if (PLAYER.currentWorld != null)
                        {
                            WorldRev3 tmp = PLAYER.currentWorld as WorldRev3;
                            database = tmp.database;

                            switch (stage)
                            {
                                case 0:
                                    messages[0] = "finishing active database jobs";

                                    // The sync token is queued for the database; stage 1 then
                                    // polls finishedSync until a token comes back.
                                    database.requestedSync.Enqueue(new DataSyncToken());
                                    this.stage++;
                                    break;
                                case 1:
                                    DataSyncToken sync;
                                    if (database.finishedSync.TryDequeue(out sync))
                                    {
                                        // The world is shut down only after the sync reply
                                        // arrives, so jobs queued before the request are handled
                                        // first.
                                        tmp.shutdown();
                                        this.stage++;
                                    }
                                    break;
                            }
                        }

                        // Checked on every frame once the stages are done: finalized clears the
                        // world and game; otherwise the pending item count is shown. For example,
                        // 3 faction saves + 1 game save + 10 terrain + 0 deposits gives "14 items
                        // writing to disk".
                        if (database != null)
                        {
                            if (database.finalized == true)
                            {
                                PLAYER.currentWorld = null;
                                PLAYER.currentGame = null;
                                SCREEN_MANAGER.goto_screen("menu");
                            }
                            else
                            {
                                int digitCount = database.factionSaves.Count +
                                    database.gameSaved.Count +
                                    database.terrainStorage.Count +
                                    database.actordeposits.Count;
                                messages[0] = digitCount.ToString() + " items writing to disk";
                            }
                        }
                        else
                        {
                            // With no current world there is nothing to flush, so the menu opens
                            // straight away.
                            SCREEN_MANAGER.goto_screen("menu");
                        }
                    }
                    break;

                case LoadScreenType.load_quick_save:
                    if (rendered)
                    {
                        // Unlike the other load modes, loadQuicksave is called directly rather
                        // than through loadingScreenThis.
                        loadQuicksave();

                        if (PLAYER.currentGame != null && PLAYER.currentWorld != null &&
                            PLAYER.currentSession != null && PLAYER.avatar != null)
                        {
                            string message;
                            while (SCREEN_MANAGER.alerts.TryDequeue(out message)) ;


                            BACKDROP.loadNow(PLAYER.currentSession.grid);
                            if (PLAYER.currentShip == null)
                            {
                                SCREEN_MANAGER.goto_screen("EVA");
                            }
                            else
                            {
                                SCREEN_MANAGER.goto_screen("Ship Navigation");
                            }
                            PROCESS_REGISTER.start();
                        }
                        else
                        {
                            SCREEN_MANAGER.alerts.Enqueue("Game failed to load due to invalid format or data corruption");
                            SCREEN_MANAGER.goto_screen("menu");
                        }
                    }
                    break;

                // Drains worker messages until newGame ends, then builds the player's ship and
                // avatar on the update thread.
                case LoadScreenType.make_new_game:
                    {
                        string message;
                        while (messageQueue.TryDequeue(out message))
                        {
                            for (int i = messageCount - 1; i > 0; i--)
                            {
                                messages[i] = messages[i - 1];
                            }
                            messages[0] = message;
                        }

                        if (loadThread.IsAlive == false)
                        {
                            // Same grid point that newGame passes to world.generate; the session
                            // for it becomes PLAYER.currentSession.
                            Point location = new Point(280, -200);
                            this.session = PLAYER.currentSession = world.getSession(location);
                            // Adds to the activeQuests list that newGame created.
                            game.activeQuests.Add(new Tutorial2());

                            // Blocks the update thread for one second, then keeps ticking the
                            // world with zero elapsed time and a 1 ms sleep until the session has
                            // filled valuesOfInterest.
                            System.Threading.Thread.Sleep(1000);

                            while (session.valuesOfInterest == null)
                            {
                                PLAYER.currentWorld.update(0);
                                System.Threading.Thread.Sleep(1);
                            }

                            if (session.valuesOfInterest != null)
                            {
                                // Finds the first point marked "introspawn". The sound listener is
                                // placed there at z 256, and a new player ship is built at that
                                // point, given the player faction and a fresh UID, and added to
                                // the session.
                                for (int i = 0; i < session.valuesOfInterest.Length; i++)
                                {
                                    if (session.valuesOfInterest[i] == "introspawn")
                                    {
                                        SOUND.placeEar(new Vector3(session.pointsOfInterest[i].X,
                                            session.pointsOfInterest[i].Y, 256));
                                        Ship newMyShip = SHIPBAG.makeShip(103, 2);
                                        newMyShip.dontAbstract();
                                        newMyShip.hackingAvailable = 0;
                                        newMyShip.unlockIndex = 103;
                                        newMyShip.setID(world.getUID());
                                        newMyShip.setFaction(CONFIG.playerFaction);
                                        newMyShip.grid = location;
                                        newMyShip.position = session.pointsOfInterest[i];
                                        session.addLocalShip(newMyShip, SessionEntry.preexisting);
                                        PLAYER.currentShip = newMyShip;
                                        break;
                                    }
                                }
                            }

                            PLAYER.avatar = CHARACTER_DATA.getCrew();
                            // Depends on the introspawn search having set PLAYER.currentShip. The
                            // avatar takes crew slot 1 of the ship's cosm: it inherits that
                            // member's position, and the old member is detached by clearing its
                            // currentCosm before being replaced.
                            PROCESS_REGISTER.currentCosm = PLAYER.currentShip.cosm;
                            PLAYER.avatar.position = PROCESS_REGISTER.currentCosm.crew[1].position;
                            PROCESS_REGISTER.currentCosm.crew[1].currentCosm = null;
                            PROCESS_REGISTER.currentCosm.crew[1] = PLAYER.avatar;
                            PLAYER.avatar.currentCosm = PROCESS_REGISTER.currentCosm;
                            // rearm is set before init runs on the cosm.
                            PLAYER.currentShip.cosm.rearm = true;
                            PLAYER.currentShip.cosm.init();


                            // Publishes the worker's results to PLAYER; newGame has already set
                            // PLAYER.currentWorld before generating.
                            if (this.game != null)
                            {
                                PLAYER.currentGame = game;
                            }

                            if (this.world != null)
                            {
                                PLAYER.currentWorld = world;
                            }

                            // Same final check as the load modes. PROCESS_REGISTER.start is not
                            // repeated here, because newGame already called it.
                            if (PLAYER.currentGame != null && PLAYER.currentWorld != null &&
                            PLAYER.currentSession != null && PLAYER.avatar != null)
                            {

                                string alert;
                                while (SCREEN_MANAGER.alerts.TryDequeue(out alert)) ;


                                BACKDROP.loadNow(PLAYER.currentSession.grid);
                                if (PLAYER.currentShip == null)
                                {
                                    SCREEN_MANAGER.goto_screen("EVA");
                                }
                                else
                                {
                                    SCREEN_MANAGER.goto_screen("Ship Navigation");
                                }
                            }
                            else
                            {
                                SCREEN_MANAGER.alerts.Enqueue("Game failed to load due to invalid format or data corruption");
                                SCREEN_MANAGER.goto_screen("menu");
                            }
                        }
                    }
                    break;

                case LoadScreenType.load_backup:
                    break;

            }
        }

        /// <summary>
        /// Runs on the worker thread. LoaderProc reports into both queues. Then each screen is
        /// constructed and registered with SCREEN_MANAGER under the name later passed to
        /// goto_screen, such as "menu", "EVA" and "Ship Navigation".
        /// </summary>
        private void loadAssets()
        {
            LoaderProc loader = new LoaderProc();
            loader.threadProcVerbose(messageQueue, errorMessageQueue);
            this.messageQueue.Enqueue("loading interface");
            Screen menu = new RootMenuRev2(SCREEN_MANAGER.Device, "menu");
            Screen profileselect = new ProfileSelection(SCREEN_MANAGER.Device, "profileSelect");
            // Ship Navigation and mpview are registered as soon as they are built; the rest are
            // registered after all of them are constructed.
            SCREEN_MANAGER.add_screen(new ShipNavigationRev3(SCREEN_MANAGER.Device, "Ship Navigation"));
            VNavigationRev3 view = new VNavigationRev3(SCREEN_MANAGER.Device, "view");
            ShipDesignRev4 mydesign = new ShipDesignRev4(SCREEN_MANAGER.Device, "fitting", ShipDesignScreenType.Undefined);
            Settings settingsScreen = new Settings(SCREEN_MANAGER.Device, "settings");
            UNavigationRev2 navigate = new UNavigationRev2(SCREEN_MANAGER.Device, "map");
            KeysConfig keysConfigScreen = new KeysConfig(SCREEN_MANAGER.Device, "keys");
            var logisticsScreen = new LogisticsScreenRev3(SCREEN_MANAGER.Device, "logistics");
            var researchScreen = new ResearchScreenRev2(SCREEN_MANAGER.Device, "research");
            var tutorialScreen = new TutorialScreen(SCREEN_MANAGER.Device, "tutorial");
            var rankScreen = new RankScreen(SCREEN_MANAGER.Device, "rank");
            ShipDesignRev4 design = new ShipDesignRev4(SCREEN_MANAGER.Device, "sdesign", ShipDesignScreenType.SinglePlayer);
            Screen igmenu = new InGameMenuRev2(SCREEN_MANAGER.Device, "pause");
            Respawning dead = new Respawning(SCREEN_MANAGER.Device, "respawn");
            BarScreen barscreen = new BarScreen(SCREEN_MANAGER.Device, "bar");
            Screen combatDebug = new CombatDebugScreen(SCREEN_MANAGER.Device, "debug");
            Screen eva = new EVANavigation(SCREEN_MANAGER.Device, "EVA");
            Screen hacking = new HackingScreenRev2(SCREEN_MANAGER.Device, "hacking");
            var mastery = new MasteryScreen(SCREEN_MANAGER.Device, "mastery");
            var intdat = new InteriorScreenShot(SCREEN_MANAGER.Device, "sshot");
            Screen debugSpawn = new DebugSpawnMenuScreen(SCREEN_MANAGER.Device, "debugspawn");
            var modUpload = new ModUploadScreen(SCREEN_MANAGER.Device, "modupload");
            var engineering = new EngineeringScreen(SCREEN_MANAGER.Device, "engineering");
            SCREEN_MANAGER.add_screen(new ClientVnavScreen(SCREEN_MANAGER.Device, "mpview"));
            SCREEN_MANAGER.add_screen(engineering);
            SCREEN_MANAGER.add_screen(modUpload);
            SCREEN_MANAGER.add_screen(debugSpawn);
            SCREEN_MANAGER.add_screen(hacking);
            SCREEN_MANAGER.add_screen(eva);
            SCREEN_MANAGER.add_screen(combatDebug);
            SCREEN_MANAGER.add_screen(barscreen);
            SCREEN_MANAGER.add_screen(dead);
            SCREEN_MANAGER.add_screen(igmenu);
            SCREEN_MANAGER.add_screen(design);
            SCREEN_MANAGER.add_screen(view);
            SCREEN_MANAGER.add_screen(mydesign);
            SCREEN_MANAGER.add_screen(menu);
            SCREEN_MANAGER.add_screen(profileselect);
            SCREEN_MANAGER.add_screen(settingsScreen);
            SCREEN_MANAGER.add_screen(navigate);
            SCREEN_MANAGER.add_screen(keysConfigScreen);
            SCREEN_MANAGER.add_screen(logisticsScreen);
            SCREEN_MANAGER.add_screen(researchScreen);
            SCREEN_MANAGER.add_screen(mastery);
            SCREEN_MANAGER.add_screen(intdat);
            SCREEN_MANAGER.add_screen(rankScreen);
            SCREEN_MANAGER.add_screen(tutorialScreen);
        }

        /// <summary>
        /// Builds the quicksave game with GameFile(2). With debugSaves, exceptions propagate
        /// unchanged. Otherwise a failure clears PLAYER, and the null check in Update turns that
        /// into the error alert.
        /// </summary>
        private void loadQuicksave()
        {
            SCREEN_MANAGER.questLog = new QuestLog();
            SCREEN_MANAGER.questJournal = new WidgetJournal();

            if (CONFIG.debugSaves)
            {
                PLAYER.currentGame = new GameFile(2);
                return;
            }

            try
            {
                this.messageQueue.Enqueue("Reading game data");
                PLAYER.currentGame = new GameFile(2);
            }
            catch
            {
                PLAYER.clear();
            }
        }

        /// <summary>
        /// Clears PLAYER before loading, so a failed load leaves nothing from the previous game
        /// that could pass the check in Update.
        /// </summary>
        private void nukeLoadGame()
        {
            PLAYER.clear();
            SCREEN_MANAGER.questLog = new QuestLog();
            SCREEN_MANAGER.questJournal = new WidgetJournal();

            if (CONFIG.debugSaves)
            {
                if (loadSelectSet)
                {
                    // The selected save is unpacked before GameFile(0) is constructed; in
                    // debugSaves mode, errors from either step are not caught.
                    GameFile.openWorldZip(this.loadSelectName);
                    PLAYER.currentGame = new GameFile(0);
                }
                else
                {
                    PLAYER.currentGame = new GameFile(0);
                }
            }
            else
            {
                if (loadSelectSet)
                {
                    try
                    {
                        GameFile.openWorldZip(this.loadSelectName);
                    }
                    catch
                    {
                        // An unpack failure queues its own alert and returns without creating a
                        // game, so the null check in Update then adds the generic failure alert.
                        SCREEN_MANAGER.alerts.Enqueue("Error unpacking save file");
                        return;
                    }
                    try
                    {
                        PLAYER.currentGame = new GameFile(0);
                    }
                    catch (Exception)
                    {
                        PLAYER.clear();
                    }
                }
                else
                {
                    try
                    {
                        PLAYER.currentGame = new GameFile(0);
                    }
                    catch (Exception)
                    {
                        PLAYER.clear();
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as nukeLoadGame but without clearing PLAYER first; an unpack failure returns
        /// and leaves PLAYER as it was.
        /// </summary>
        private void loadGame()
        {
            SCREEN_MANAGER.questLog = new QuestLog();
            SCREEN_MANAGER.questJournal = new WidgetJournal();

            if (CONFIG.debugSaves)
            {
                if (loadSelectSet)
                {
                    GameFile.openWorldZip(this.loadSelectName);
                }
                PLAYER.currentGame = new GameFile(0);
            }
            else
            {
                if (loadSelectSet)
                {
                    try
                    {
                        GameFile.openWorldZip(this.loadSelectName);
                    }
                    catch
                    {
                        SCREEN_MANAGER.alerts.Enqueue("Error unpacking save file");
                        return;
                    }
                }
                try
                {
                    PLAYER.currentGame = new GameFile(0);
                }
                catch (Exception)
                {
                    PLAYER.clear();
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. It ensures the designs and worldsaves folders exist, creates
        /// the world file and five factions, makes the world current and starts the process
        /// register, generates the world around the start point, and then initialises the game
        /// file, economy and player faction, posting a progress line before each step.
        /// </summary>
        private void newGame()
        {
            string savepath = Path.Combine(Directory.GetCurrentDirectory(), "worldsaves");
            string designpath = Path.Combine(Directory.GetCurrentDirectory(), "designs");

            if (!Directory.Exists(designpath))
            {
                Directory.CreateDirectory(designpath);
            }

            if (!Directory.Exists(savepath))
            {
                Directory.CreateDirectory(savepath);
            }

            this.messageQueue.Enqueue("creating data structures");
            world = new WorldRev3(
                Path.Combine(savepath, this.loadSelectName + ".wdb"),false);

            game = new GameFile();
            world.factions = new List<FactionControllerRev2>();
            world.factions.Add(new SSCFactionRev2(world, 3UL));
            world.factions.Add(new PirateFactionRev2(world, 4UL));
            // The freelancer faction is kept in a local so verboseInit can be called on it at the
            // end.
            FreelancerFactionRev2 player = new FreelancerFactionRev2(world, 5UL);
            world.factions.Add(player);
            world.factions.Add(new DerelictFactionRev2(world, 7UL));
            world.factions.Add(new FriendlyPirateFaction(world, 8UL));
            Point location = new Point(280, -200);

            this.messageQueue.Enqueue("generating world");
            PLAYER.currentWorld = world;
            PROCESS_REGISTER.start();
            // Region GPU work is passed to Draw through toDraw and drawn, and progress lines go to
            // messageQueue.
            world.generate(location, 50, this.toDraw, this.drawn, this.messageQueue);
            this.messageQueue.Enqueue("preparing start conditions");

            game.activeQuests = new List<TriggerEvent>();
            SCREEN_MANAGER.questLog = new QuestLog();
            SCREEN_MANAGER.questJournal = new WidgetJournal();

            game.team = new CrewTeamWidget(CHARACTER_DATA.maxCrew);

            game.agentTracker = new AgentTracker();

            this.messageQueue.Enqueue("initializing factions");
            // game.init receives the queue so it can post its own progress lines.
            game.init(this.messageQueue);
            this.messageQueue.Enqueue("simulating economy");
            // Five passes over every economy node, each calling update(60).
            for (int i = 0; i < 5; i++)
            {
                foreach(var node in world.economy.nodes)
                {
                    node.update(60);
                }
            }

            this.messageQueue.Enqueue("preparing factions");
            player.verboseInit(this.messageQueue);

            this.messageQueue.Enqueue("loading session data");
        }

        /// <summary>
        /// Renders the message list, and also processes at most one generated region per frame on
        /// the render thread, since doGPUMagic needs the sprite batch.
        /// </summary>
        public override void Draw(GameTime gameTime, SpriteBatch batch)
        {

            GridRegion region;
            if(toDraw.TryDequeue(out region))
            {
                region.doGPUMagic(batch);
                drawn.Enqueue(region);
                // This region line reaches the screen only in modes whose Update drains
                // messageQueue.
                this.messageQueue.Enqueue("generated region: " + region.location.ToString());
            }

            // The screen is cleared to black before the batch begins.
            SCREEN_MANAGER.Device.Clear(Color.Black);

            Vector2 press = homespot;

            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None,
                RasterizerState.CullCounterClockwise, null, null);

            // Asset mode: the splash fills the viewport, and a 32 px dark bar sits 54 px above the
            // bottom. The newest message is centred in that bar at 50 px from the bottom, and the
            // error list is drawn below it.
            if (mode == LoadScreenType.load_assets)
            {
                batch.Draw(SCREEN_MANAGER.SplashScreen,
                    new Rectangle(0, 0, SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height), Color.White);

                batch.Draw(SCREEN_MANAGER.white,
                    new Rectangle(0, SCREEN_MANAGER.graphics.GraphicsDevice.Viewport.Height - 54,
                    SCREEN_MANAGER.Device.Viewport.Width, 32), Color.Black * 0.85f);

                if (messages[0] != null)
                {
                    var permanentMessagePosition = new Vector2(
                        SCREEN_MANAGER.graphics.GraphicsDevice.Viewport.Width / 2 - SCREEN_MANAGER.FF14.MeasureString(messages[0]).X / 2,
                        SCREEN_MANAGER.graphics.GraphicsDevice.Viewport.Height - 50);

                    batch.DrawString(SCREEN_MANAGER.FF14, messages[0], permanentMessagePosition, CONFIG.textBrightColor);
                }

                // Error lines start 2 px right and 8 px down from homespot and step 20 px per
                // non-null entry, so gaps from null slots do not leave blank rows.
                press.X += 2;
                press.Y += 8;
                for (int i = 0; i < messageCount; i++)
                {
                    if (errorMessages[i] != null)
                    {
                        // Red whose alpha fades with slot index; for example, slot 5 gives 255 -
                        // 63.75 = 191.25, which becomes 191.
                        Color color = new Color((byte)255, (byte)0, (byte)0, (byte)(255.0f - 255.0f *
                                        ((float)i / (float)LoadingWorldScreen.messageCount)));
                        batch.DrawString(SCREEN_MANAGER.FF12, errorMessages[i], press, color);
                        press.Y += 20;
                    }
                }
            }
            else
            {
                Color color = Color.Orange;
                for (int i = 0; i < messageCount; i++)
                {
                    if (messages[i] != null)
                    {
                        color.A = (byte)(255.0f - 255.0f *
                                        ((float)i / (float)LoadingWorldScreen.messageCount));
                        // Lines are drawn in CONFIG.textBrightColor, 20 px apart from homespot,
                        // skipping null slots.
                        batch.DrawString(SCREEN_MANAGER.FF12, messages[i], press, CONFIG.textBrightColor);
                        press.Y += 20;
                    }
                }
            }
            batch.End();

            // Set after End, so on the next Update the waiting modes know a full loading frame has
            // been shown.
            rendered = true;
            base.Draw(gameTime, batch);
        }
    }
}
