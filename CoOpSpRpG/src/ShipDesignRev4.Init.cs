/*
 * Builds the ship design screen and sorts the player's unlocked modules into menu categories. Init
 * loads the design from character data in single player, or from the profile's bot and top
 * textures otherwise, then creates render targets, managers, stat items and UI in a fixed order:
 * the managers exist before refreshDesign resets and rebuilds them, and InitUnlockedModules then
 * InitCategories fill the category table before the module menu is built from it. After stats are
 * seeded, Init subscribes the stat and inspection handlers and starts a background thread running
 * updateCostLoop. InitCategories puts each unlocked color into category and subcategory lists,
 * removes rotated variants, and then adds the shield and T1 armor tile colors back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WaywardExtensions;
namespace CoOpSpRpG
{
    public partial class ShipDesignRev4 : Screen
    {
        #region init
        /// <summary>
        /// Runs the whole setup with isAudioEnabled false and sets it true only just before
        /// returning. The base Init result is returned unchanged.
        /// </summary>
        public override bool Init()
        {
            isAudioEnabled = false;
            //initalize all collections
            guiResourceDic = new Dictionary<InventoryItemType, ResourceLogisticEntry>();
            inputStateBuffer = new List<InputStateRecord>();
            recentlyPlacedModules = new List<Color>();
            conduitPathingRequest = new ConduitPathingRequest(this);
            widgetCodex = new WidgetCodex();

            // Current and last tool state both start empty, so no tool is active when the screen
            // opens.
            currentToolState = ToolState.empty;
            lastToolState = ToolState.empty;
            
            // When the hardware cursor is off, the OS pointer is hidden, and the drawn cursor uses
            // the sprite regions set by initCursorResources.
            if(!CONFIG.hardwareCursor) SCREEN_MANAGER.game.IsMouseVisible = false;
            arcBatch = new ArcBatch(SCREEN_MANAGER.Device);

            initCursorResources();

            contextOffsetListFirst = new List<int>();
            contextOffsetListSecond = new List<int>();

            mirrorOn = false;
            lightsOn = false;
            arcOn = false;
            energyOverlayOn = false;



            // The undo counters start at zero. undoSteps, created in each branch below, is an
            // array of CONFIG.undoSteps null slots, one color array per saved state.
            undoIndex = 0;
            undoDepth = 0;
            if (ScreenType == ShipDesignScreenType.SinglePlayer)
            {
                // Single player: the hull size comes from the edited character's data. design
                // holds the bottom-layer colors, top holds the top layer, and startHash records
                // the hash of the design as it was loaded.
                designWidth = CHARACTER_DATA.hullWidth(PLAYER.currentlyEditing);
                designHeight = CHARACTER_DATA.hullHeight(PLAYER.currentlyEditing);
                numTiles = designWidth * designHeight;
                design = CHARACTER_DATA.getBot(PLAYER.currentlyEditing, PLAYER.currentlyEditingDesign);
                top = CHARACTER_DATA.getTop(PLAYER.currentlyEditing);
                undoSteps = new Color[CONFIG.undoSteps][];
                startHash = Hull.makeDesignHash(design);

                // powerOverlay has one entry per tile, indexed like design, and is only allocated
                // here.
                powerOverlay = new PowerConnectTracker[numTiles];

                screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
                screenHeight = SCREEN_MANAGER.Device.Viewport.Height;

                // Centers the camera on the hull. Tiles are 16 px and the division is integer: a
                // 101-wide hull on a 1280 px screen gives (101/2)*16 - 640 = 800 - 640 = 160.
                cameraPos.X = (designWidth / 2) * 16 - screenWidth / 2;
                cameraPos.Y = (designHeight / 2) * 16 - screenHeight / 2;

                isDrawingMountMenus = false;



            }
            else
            {
                // Other modes read the hull from the profile's bot texture. Both arrays are sized
                // to Width*Height, so GetData fills them with the full texture.
                designWidth = PLAYER.profile.bot.Width;
                designHeight = PLAYER.profile.bot.Height;
                numTiles = PLAYER.profile.bot.Width * PLAYER.profile.bot.Height;

                design = new Color[numTiles];
                PLAYER.profile.bot.GetData<Color>(design);

                top = new Color[numTiles];
                PLAYER.profile.top.GetData<Color>(top);

                undoSteps = new Color[CONFIG.undoSteps][];
                // No design hash is taken in this mode, so startHash is an empty string.
                startHash = "";

                powerOverlay = new PowerConnectTracker[numTiles];

                screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
                screenHeight = SCREEN_MANAGER.Device.Viewport.Height;

                cameraPos.X = (PLAYER.profile.bot.Width / 2) * 16 - screenWidth / 2;
                cameraPos.Y = (PLAYER.profile.bot.Height / 2) * 16 - screenHeight / 2;
                // Mount menus are drawn only outside single player.
                isDrawingMountMenus = true;


            }
            currentModuleBrush = null;
            mirrorModuleBrush = null;
            
            shouldDrawConsoleConnections = true;

            //history prepare
            historyPreviews = new List<ModSelector>();

            // Sets the sprite shader's viewport scale to half size, corrected by aspect ratio,
            // with Y negated.
            SCREEN_MANAGER.spriteBasicViewportscale.SetValue(new Vector2(0.5f / SCREEN_MANAGER.Device.Viewport.AspectRatio, -0.5f));

            lineBatch = new LineBatch(SCREEN_MANAGER.Device);
            // A 1x1 rectangle for the mouse position in world space.
            mouseWorldClick = new Rectangle(0, 0, 1, 1);

            // Sets the skeletal, under and top multipliers on the UV lookup effect.
            SCREEN_MANAGER.UVlut.Parameters["multSkeletal"].SetValue(2.0f);
            SCREEN_MANAGER.UVlut.Parameters["multUnder"].SetValue(2.5f);
            SCREEN_MANAGER.UVlut.Parameters["multTop"].SetValue(5.0f);


            // The minimap target is a fixed 258x258 (16*16+2) half-float surface, independent of
            // screen size.
            minimapRT = new RenderTarget2D(
                SCREEN_MANAGER.Device,
                16 * 16 + 2, 16 * 16 + 2, false, SurfaceFormat.HalfVector4, DepthFormat.None,
                SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount,
                RenderTargetUsage.DiscardContents);

            // Top, emission, light and temp targets are full screen size with no depth buffer, and
            // their contents are discarded when set.
            topRT = new RenderTarget2D(
                SCREEN_MANAGER.Device,
                screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None,
                SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount,
                RenderTargetUsage.DiscardContents);

            emissionRT = new RenderTarget2D(
                SCREEN_MANAGER.Device,
                screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None,
                SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount,
                RenderTargetUsage.DiscardContents);

            lightRT = new RenderTarget2D(
                SCREEN_MANAGER.Device,
                screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None,
                SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount,
                RenderTargetUsage.DiscardContents);


            //set the light render target size to either an eighth or half scale based on the soft light setting
            int lightScale;
            // Off and normal give the same result. Only high uses half scale and the high kernel.
            // On 1920x1080, scale 8 gives 240x135 light targets and scale 2 gives 960x540.
            switch (CONFIG.interiorLight)
            {
                case InteriorQuality.high:
                    lightScale = 2;
                    lightKernel = INTERIOR_RENDER.lightKernelHigh;
                    break;

                case InteriorQuality.off:
                    lightScale = 8;
                    lightKernel = INTERIOR_RENDER.lightKernel;
                    break;

                case InteriorQuality.normal:
                default:
                    lightScale = 8;
                    lightKernel = INTERIOR_RENDER.lightKernel;
                    break;
            }


            //set up the positions that elements for context buttons will be drawn at
            contextRenderingPosFirst = new Vector2(0, screenHeight - 80);
            // The two context button rows sit 80 px and 40 px above the bottom edge. The history
            // previews start 400 px in and 70 px up.
            contextRenderingPosSecond = new Vector2(0, screenHeight - 40);

            historyOffest = new Vector2(400, screenHeight - 70);


            // lightRTa and lightRTb have equal size, reduced by the lightScale chosen above.
            lightRTa = new RenderTarget2D(
                SCREEN_MANAGER.Device,
                screenWidth / lightScale, screenHeight / lightScale, false, SurfaceFormat.Color, DepthFormat.None,
                SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount,
                RenderTargetUsage.DiscardContents);

            lightRTb = new RenderTarget2D(
                SCREEN_MANAGER.Device,
                screenWidth / lightScale, screenHeight / lightScale, false, SurfaceFormat.Color, DepthFormat.None,
                SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount,
                RenderTargetUsage.DiscardContents);



            tempRT = new RenderTarget2D(
                SCREEN_MANAGER.Device,
                screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None,
                SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount,
                RenderTargetUsage.DiscardContents);



            //UVlut screenMap - needed for emitter into lightmap
            SCREEN_MANAGER.UVlut.Parameters["viewport"].SetValue(new Vector2(screenWidth, screenHeight));

            //viewport needed for other rendering, short and long lasers


            SCREEN_MANAGER.spriteBasicViewport.SetValue(new Vector2(screenWidth, screenHeight));




            underRT = new RenderTarget2D(
                SCREEN_MANAGER.Device,
                screenWidth, screenHeight, false, SurfaceFormat.HalfVector4, DepthFormat.None,
                SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount,
                RenderTargetUsage.DiscardContents);

            occlusionRT = new RenderTarget2D(
                SCREEN_MANAGER.Device,
                screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None,
                SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount,
                RenderTargetUsage.DiscardContents);

            // Occlusion work uses half-size targets: on 1920x1080, occlusionRTa and occlusionRTb
            // are 960x540, while occlusionRT stays full size.
            int occlusionScale = 2;

            occlusionRTa = new RenderTarget2D(
                SCREEN_MANAGER.Device,
                screenWidth / occlusionScale, screenHeight / occlusionScale, false, SurfaceFormat.Color, DepthFormat.None,
                SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount,
                RenderTargetUsage.DiscardContents);

            occlusionRTb = new RenderTarget2D(
                SCREEN_MANAGER.Device,
                screenWidth / occlusionScale, screenHeight / occlusionScale, false, SurfaceFormat.Color, DepthFormat.None,
                SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount,
                RenderTargetUsage.DiscardContents);



            // Counts the 16 px tiles that fit on screen, plus a margin of 4: 1280/16 + 4 = 84
            // columns.
            screenXSize = screenWidth / 16 + 4;
            screenYSize = screenHeight / 16 + 4;

            screenCenter = new Vector2(screenWidth / 2, screenHeight / 2);

            // Each grid manager receives designWidth, the row length of the flat per-tile arrays.
            consoleConnectionsManager = new ConsoleConnectionsManager(designWidth);
            turretArcsManager = new TurretArcsManager(designWidth);

            //initialize power manager
            powerManager = new PowerManager(designWidth);
            // Performance settings are on while the design loads and are switched off again after
            // refreshDesign below.
            powerManager.setPerformanceSettings(true);

            //statManager holds calculations of miscellaneous design stats (not connectivity based)
            statManager = new StatManager(this);
            // The highlighting manager works on the same powerManager instance the screen uses.
            highlightingManager = new HighlightingManager(powerManager);

            //structure / stat bar items
            struxStat = new DesignStatItem();
            struxStat.name = "Integrity";
            struxStat.amount = "0";

            inertiaStat = new DesignStatItem();
            inertiaStat.name = "Inertia";
            inertiaStat.amount = "0";

            // The "Stat Bar" default is always replaced: the title is the design name in single
            // player and the profile name otherwise.
            string statBarName = "Stat Bar";

            if (ScreenType == ShipDesignScreenType.SinglePlayer)
            {
                statBarName = PLAYER.currentlyEditingDesign;
            }
            else
            {
                statBarName = PLAYER.profile.name;
            }

            statBar = new DesignStatBar(statBarName);
            // The stat bar is anchored at the right screen edge, at the top.
            statBar.position = new Vector2(screenWidth, 0);
            statBar.addStat(struxStat);
            statBar.addStat(inertiaStat);

            // The crew stat is added only outside single player. A negative profile crew count is
            // clamped to 0 and shown against a fixed 128, e.g. 12 gives "12/128".
            if (ScreenType != ShipDesignScreenType.SinglePlayer)
            {
                crewStat = new DesignStatItem();
                crewStat.name = "Crew";
                crewStat.amount = "0";
                statBar.addStat(crewStat);

                numCrew = PLAYER.profile.crew;
                if (numCrew < 0) numCrew = 0;
                crewStat.amount = numCrew.ToString() + "/" + "128";
            }

            //set up visual size and placement of inspection window
            selectedPos = new Vector2(screenWidth - 100, 70);
            // The mirror axis is half the design width, using integer division: a width of 25
            // gives column 12.
            reflectionPoint = designWidth / 2;

            // positionUIElements runs after the screen sizes and the stat bar exist, since these
            // are all set above.
            positionUIElements();

            drawOffset = Vector2.Zero;
            currentCategory = "Utility";
            //initialize the rotations dictionary
            rotations = null;

            //design legality is cached until the design changes (based on this annotation value)
            metaData = new List<MetaNode>();

            //initialize the array of design nodes (which togther represent the play-area)
            tiles = new ModTile[numTiles];
            // These collections start empty, and the tile array starts with numTiles default
            // entries. refreshDesign below resets the managers and rebuilds tile state.
            modules = new HashSet<Module>();
            moduleTypeMap = new Dictionary<System.Type, HashSet<Module>>();
            connectedModules = new HashSet<Module>();


            // Clears any drag selection and drops the cached selection, so none carries over from
            // an earlier visit to the screen.
            resetDragSelection(true);
            cachedSelection = null;




            // Repeats the earlier calculation with the same screen sizes, so the values do not
            // change.
            screenXSize = screenWidth / 16 + 4;
            screenYSize = screenHeight / 16 + 4;

            // Must run before modMenu.buildCategory, which reads categories[currentCategory];
            // InitCategories in turn reads allUnlockedMod.
            InitUnlockedModules();//a list of all modules the player has unlocked
            InitCategories();//subsets of the unlocked modules orginized into categorical groups

            tileBrushes = new List<ModuleBrush>();
            brushColor = Color.Transparent;
            // refreshDesign uses the stat, power, turret arc and console managers created above,
            // so it cannot move earlier.
            refreshDesign();

            powerManager.setPerformanceSettings(false);

            // loadQueue is handed to buildCategory together with the "Utility" category's
            // selectors.
            loadQueue = new Queue<ModSelector>();

            modMenu = new ModMenuList(false);
            modMenu.buildCategory(screenHeight, currentCategory, categories[currentCategory], loadQueue);

            // Page text is one-based: page index 0 of 3 pages shows "1/3".
            pageText = (modMenu.pageNumber + 1).ToString() + "/" + modMenu.pages.Count.ToString();

            // If MeasureString throws, a fixed origin of (10, 5) is used instead of half the text
            // size.
            try
            {
                pageTextOrigin = SCREEN_MANAGER.LCDFont.MeasureString(pageText) / 2;
            }
            catch
            {
                pageTextOrigin = new Vector2(10, 5);
            }

            // Marks the design texture stale before caching it. The textField setup below reads
            // designTexture's size, and pageLabel and inspectButton are used after createElements,
            // so these calls come first.
            isDesignTextureUpToDate = false;
            cacheBotTexture();
            buildUV2();
            createElements();
            pageLabel.setText(pageText);
            ToolToInspect(null);
            inspectButton.state = true;



            // Nine stat entries, indexed 0 to 8, are placed at z = -400, which the trailing
            // comment calls just offscreen. Index 2 ("Cost: ") gets no prevValues entry and keeps
            // the array default of 0.
            int textureElements = 9;
            textField.position = ToolBox.GenerateField(textureElements, designTexture.Width * 16, designTexture.Height * 16, 1000, new Vector3(0, 0, -400), RANDOM.random.Value);//just offscreen

            textField.color = new Color[textureElements];
            // Each entry gets a random color whose green channel is kept between 0.2 and 1, while
            // red, blue and alpha range from 0 to 1.
            for (int i = 0; i < textureElements; i++) textField.color[i] =  new Color((float)RANDOM.getRandomNumber(0,1), (float)RANDOM.getRandomNumber(0.2f,1), (float)RANDOM.getRandomNumber(0,1),(float)RANDOM.getRandomNumber(0,1));
            SCREEN_MANAGER.spriteBasic.Parameters["cycleDuration"].SetValue(24f);
            SCREEN_MANAGER.spriteBasic.Parameters["phaseDuration"].SetValue(7f);
            textField.prevValues = new float[textureElements];
            textField.names = new string[textureElements];
            textField.prevValues[0] = statManager.mass;
            textField.names[0] = "Mass: ";

            textField.prevValues[1] = statManager.cargoSpaceSlots;
            textField.names[1] = "Cargo space: ";

            textField.names[2] = "Cost: ";

            textField.prevValues[3] = statManager.maxSpeed;
            textField.names[3] = "Max speed: ";

            textField.prevValues[4] = statManager.ReactorCount;
            textField.names[4] = "Reactor count: ";

            textField.prevValues[5] = statManager.sensorRange;
            textField.names[5] = "Sensor range: ";

            textField.prevValues[6] = statManager.turningRate;
            textField.names[6] = "Turning rate: ";

            textField.prevValues[7] = statManager.OptimalPowerOutputPotential;
            textField.names[7] = "Optimal power output: ";

            textField.prevValues[8] = statManager.visualRange;
            textField.names[8] = "Visual range: ";

            // The three stat handlers subscribe only after prevValues is seeded, so any event they
            // receive already finds the field arrays in place.
            statManager.StatsUpdatedEvent += new StatsUpdatedDelegate(updateTextField);
            statManager.StatsUpdatedEvent += new StatsUpdatedDelegate(setBeamStats);
            statManager.StatsUpdatedEvent += new StatsUpdatedDelegate(setReactorStats);

            InspectedModuleChangedEvent += new InspectedModuleChangedDelegate(inspectionChangeGUI);
            RecentlyPlacedModulesChangedEvent += new RecentlyPlacedModulesChangedDelegate(UpdateHistory);

            // Runs updateTextField once for each StatsType from 0 to 8, so the field shows values
            // now instead of waiting for the next stats event.
            for (byte i = 0; i != 9; i++) updateTextField((StatsType)i);

            // alive is set before the cost thread starts, and costCalcRequested is set after it
            // starts, asking for a first cost calculation.
            alive = true;
            System.Threading.Thread budgetWatcher = new System.Threading.Thread(new System.Threading.ThreadStart(updateCostLoop));
            budgetWatcher.Start();

            costCalcRequested = true;

            isAudioEnabled = true;

            UpdateResourceGUI();
            return base.Init();
        }

        /// <summary>
        /// The cursor sheet is one row of 50x50 frames at x = 0, 50, 100, 150 and 200. Each Org
        /// vector is that frame's hotspot within the frame.
        /// </summary>
        private void initCursorResources()
        {
            //cursor resource coordinates
            cursorNormalSrc = new Rectangle(0, 0, 50, 50);
            cursorInspectSrc = new Rectangle(50, 0, 50, 50);
            cursorSelectSrc = new Rectangle(100, 0, 50, 50);
            cursorEyedropperSrc = new Rectangle(150, 0, 50, 50);
            cursorUnlockSrc = new Rectangle(200, 0, 50, 50);

            cursorNormalOrg = new Vector2(21, 16);
            cursorInspectOrg = new Vector2(21, 16);
            cursorSelectOrg = new Vector2(15, 16);
            cursorEyedropperOrg = new Vector2(37, 36);
            cursorUnlockOrg = new Vector2(21, 16);
        }
        /// <summary>
        /// Rebuilds all derived design state. It resets every manager and clears the selection,
        /// then prepares and sets tiles, annotates, and recomputes turret prices, inertia, mass and
        /// engine stats. It sets redraw and always ends with performance settings off, whatever
        /// they were before.
        /// </summary>
        private void refreshDesign()
        {
            statManager.reset();
            powerManager.reset();
            powerManager.setPerformanceSettings(true);
            turretArcsManager.reset();
            consoleConnectionsManager.reset();
            selectedIndices.Clear();
            resetInspectedModules(true);
            prepareCleanTiles();
            setTiles();
            annotate();
            calculateTurretPrices();
            calculateInertiaAndMass();
            statManager.recalculateStats_Engines();
            redraw = true;
            powerManager.setPerformanceSettings(false);
        }

        /// <summary>
        /// Same order as Init, because InitCategories sorts whatever InitUnlockedModules left in
        /// allUnlockedMod.
        /// </summary>
        private void refreshModulesAndCategories()
        {
            InitUnlockedModules();
            InitCategories();
        }
        /// <summary>
        /// Single player copies the character's unlocked colors into a new list. Other modes assign
        /// the list returned by TILEBAG.allMods() directly.
        /// </summary>
        private void InitUnlockedModules()
        {
            allUnlockedMod = new List<Color>();
            allUnlockedSet = new HashSet<Color>();

            if (ScreenType == ShipDesignScreenType.SinglePlayer)
            {
                foreach (Color c in CHARACTER_DATA.unlockedModules())
                {
                    allUnlockedMod.Add(c);
                }
            }
            else
            {
                allUnlockedMod = TILEBAG.allMods();
            }
            // List.Remove drops only the first matching entry. The empty and transparent colors
            // are removed before allUnlockedSet is filled, so the set excludes them too.
            allUnlockedMod.Remove(TILEBAG.getEmptyTileColor());
            allUnlockedMod.Remove(Color.Transparent);
            //move them to a list to sort by category NOTE:(the list may be empty of course)

            allUnlockedSet.UnionWith(allUnlockedMod);
        }

        /// <summary>
        /// Builds the table category -&gt; subcategory -&gt; selectors. Shield tile and T1 armor
        /// colors are taken out of allUnlockedMod while sorting, and both are added back at the
        /// end.
        /// </summary>
        private void InitCategories()
        {
            //nested dictionary containing lists - I hope I don't need this in any other context
            categories = new Dictionary<string, Dictionary<string, List<ModSelector>>>();

            categories["Utility"] = new Dictionary<string, List<ModSelector>>();
            categories["Defense"] = new Dictionary<string, List<ModSelector>>();
            categories["Structure"] = new Dictionary<string, List<ModSelector>>();
            categories["Weapons"] = new Dictionary<string, List<ModSelector>>();
            categories["Engines"] = new Dictionary<string, List<ModSelector>>();
            categories["Power"] = new Dictionary<string, List<ModSelector>>();
            categories["Rooms"] = new Dictionary<string, List<ModSelector>>();

            ///initalzed the dictionary for each section in each category
            categories["Defense"] = new Dictionary<string, List<ModSelector>>();
            categories["Defense"]["Shields"] = new List<ModSelector>();
            // The shield tile color is removed from the list here. It appears in Shields only as
            // the header entry added in the loop, when a shield module is found.
            Color StileColor = TILEBAG.getShieldTileColor();
            allUnlockedMod.Remove(StileColor);//if you find this color in the net list of everything, remove it, else it will be drawn twice

            categories["Defense"]["Armor"] = new List<ModSelector>();
            // T1 armor is always the first Armor entry and is removed from the list so the loop
            // does not add it again.
            Color aColor = TILEBAG.getT1ArmorTileColor();
            categories["Defense"]["Armor"].Add(new ModSelector(aColor));

            allUnlockedMod.Remove(aColor);//if you find this color in the net list of everything, remove it, else it will be drawn twice

            //"Utility"
            categories["Utility"] = new Dictionary<string, List<ModSelector>>();
            categories["Utility"]["Life Support"] = new List<ModSelector>();
            categories["Utility"]["Airlock"] = new List<ModSelector>();
            categories["Utility"]["Wiring"] = new List<ModSelector>();
            categories["Utility"]["Uncategorized"] = new List<ModSelector>();

            categories["Defense"]["Emitters"] = new List<ModSelector>();

            ////"Structure"
            categories["Structure"]["Structure"] = new List<ModSelector>();

            ////"Weapons"
            categories["Weapons"]["Mounts"] = new List<ModSelector>();
            categories["Weapons"]["Missiles"] = new List<ModSelector>();
            categories["Weapons"]["Beams"] = new List<ModSelector>();

            ////"Engines"
            categories["Engines"]["Engines"] = new List<ModSelector>();
            categories["Engines"]["Thrusters"] = new List<ModSelector>();
            categories["Engines"]["Utility"] = new List<ModSelector>();


            categories["Power"]["Draw Conduit"] = new List<ModSelector>();
            categories["Power"]["Conduits"] = new List<ModSelector>();
            categories["Power"]["Reactors"] = new List<ModSelector>();
            categories["Power"]["Capacitors"] = new List<ModSelector>();
            categories["Power"]["Radiators"] = new List<ModSelector>();

            ////"Rooms"
            categories["Rooms"]["Corridors"] = new List<ModSelector>();
            categories["Rooms"]["Doors"] = new List<ModSelector>();
            categories["Rooms"]["Bridge"] = new List<ModSelector>();
            categories["Rooms"]["Dormatory"] = new List<ModSelector>();
            categories["Rooms"]["Cargo"] = new List<ModSelector>();
            categories["Rooms"]["Other"] = new List<ModSelector>();

            bool hasShieldEmitters = false;

            // Sorts by the first matching rule. Most branches end with continue. Anything that
            // matches no rule lands in Utility/Uncategorized.
            foreach (Color c in allUnlockedMod)
            {
                Module m = TILEBAG.getModule(c);

                //populate each list

                ///<summary>
                ///Shields
                ///</summary>
                if (m.type == ModuleType.shield_emitter || (m.type == ModuleType.energy_use_activated && m.tip.tip.ToLower().Contains("shield")))
                {
                    // The first shield-type module found also adds the shield tile selector, so it
                    // sits ahead of the individual shield modules.
                    if (!hasShieldEmitters)
                    {
                        Color sc = TILEBAG.getShieldTileColor();
                        categories["Defense"]["Shields"].Add(new ModSelector(sc));
                        hasShieldEmitters = true;
                    }
                    // There is no continue here. A shield_emitter also reaches the Emitters check
                    // further down, and an energy_use_activated module whose tip mentions "shield"
                    // falls through to Uncategorized.
                    categories["Defense"]["Shields"].Add(new ModSelector(c));
                }

                // The check takes its color by ref, and a foreach variable cannot be passed by
                // ref, so a copy is passed instead.
                Color armorCheck = c;
                if (TILEBAG.isT2ArmorTileColor(ref armorCheck))
                {
                    categories["Defense"]["Armor"].Add(new ModSelector(c));
                    continue;
                }


                ///<summary>
                ///Rooms
                ///</summary>
                if (m.type == ModuleType.walls)
                {
                    categories["Rooms"]["Corridors"].Add(new ModSelector(c));
                    continue;
                }
                if (m.type == ModuleType.door)
                {
                    categories["Rooms"]["Doors"].Add(new ModSelector(c));
                    continue;
                }

                ///<summary>
                ///Structure
                ///</summary>
                if (m.type == ModuleType.structure)
                {
                    categories["Structure"]["Structure"].Add(new ModSelector(c));
                    continue;
                }

                ///<summary>
                ///Power
                ///</summary>
                if (m.type == ModuleType.conduit)
                {
                    // Multi-tile conduits go to Conduits. Single-tile ones go to Draw Conduit when
                    // G == 4, or when G == 0 and B == 25, since && binds tighter than ||. For
                    // example, G=0 with B=25 matches, while G=0 with B=24 is dropped from every
                    // list.
                    if (m.tiles.Length > 1)
                    {
                        categories["Power"]["Conduits"].Add(new ModSelector(c));
                    }
                    else if (c.G == 4 || c.G == 0 && c.B == 25)
                    {
                        categories["Power"]["Draw Conduit"].Add(new ModSelector(c));
                    }
                    continue;
                }

                if (m.type == ModuleType.powered_mount || m.type == ModuleType.Turret_Track)
                {
                    categories["Weapons"]["Mounts"].Add(new ModSelector(c));
                    continue;
                }
                if (m.type == ModuleType.loader || m.type == ModuleType.launcher || m.type == ModuleType.missile_magazine || m.type == ModuleType.missile_factory)
                {
                    categories["Weapons"]["Missiles"].Add(new ModSelector(c));
                    continue;
                }
                if (m.type == ModuleType.beam_controller || m.type == ModuleType.beam_emitter)
                {
                    categories["Weapons"]["Beams"].Add(new ModSelector(c));
                    continue;
                }

                if (m.type == ModuleType.Engine)
                {
                    categories["Engines"]["Engines"].Add(new ModSelector(c));
                    continue;
                }

                if (m.type == ModuleType.thruster)
                {
                    categories["Engines"]["Thrusters"].Add(new ModSelector(c));
                    continue;
                }
                if (m.type == ModuleType.warp_coil)
                {
                    categories["Engines"]["Utility"].Add(new ModSelector(c));
                    continue;
                }




                if (m.type == ModuleType.reactor)
                {
                    categories["Power"]["Reactors"].Add(new ModSelector(c));
                    continue;
                }

                if (m.type == ModuleType.capacitor)
                {
                    categories["Power"]["Capacitors"].Add(new ModSelector(c));
                    continue;
                }



                if (m.type == ModuleType.radiator)
                {
                    categories["Power"]["Radiators"].Add(new ModSelector(c));
                    continue;
                }




                if (m.type == ModuleType.cargo_bay)
                {
                    categories["Rooms"]["Cargo"].Add(new ModSelector(c));
                    continue;
                }

                if (m.type == ModuleType.Console_Access)
                {
                    categories["Rooms"]["Bridge"].Add(new ModSelector(c));
                    continue;
                }

                if (m.type == ModuleType.bedroom)
                {
                    categories["Rooms"]["Dormatory"].Add(new ModSelector(c));
                    continue;
                }

                if (m.type == ModuleType.screen_access)
                {
                    categories["Rooms"]["Other"].Add(new ModSelector(c));
                    continue;
                }

                ///<summary>
                ///Utility modules in Utility category
                ///</summary>
                ///

                if (m.type == ModuleType.Life_Support)
                {
                    categories["Utility"]["Life Support"].Add(new ModSelector(c));
                    continue;
                }

                if (m.type == ModuleType.airlock)
                {
                    categories["Utility"]["Airlock"].Add(new ModSelector(c));
                    continue;
                }

                // Shield emitters already went into Shields above and are added here a second
                // time.
                if (m.type == ModuleType.shield_emitter)
                {
                    categories["Defense"]["Emitters"].Add(new ModSelector(c));
                    continue;
                }

                if (m.type == ModuleType.Console_Connect)
                {
                    categories["Utility"]["Wiring"].Add(new ModSelector(c));
                    continue;
                }

                categories["Utility"]["Uncategorized"].Add(new ModSelector(c));
            }

                //axially symettricxal modules couldn't be registered because only one rotation could be placed indivually.
                //We clean them up from the library to avoid confusion
                foreach (Color c in allUnlockedMod)
                {
                    //if this module is a rotated version of another module
                    if (TILEBAG.rotationGroups.ContainsKey(c))
                    {
                        //remove all the rotations except the original itself from the elements of the list.
                        foreach (Color rot in TILEBAG.rotationGroups[c])
                        {
                            // The original color and Transparent are kept. Every other rotation in
                            // the group is removed from every subcategory.
                            if (rot != c && rot != Color.Transparent)
                            {
                                foreach (string catNames in categories.Keys)
                                {
                                    foreach (string subCatList in categories[catNames].Keys)
                                    {
                                        foreach (ModSelector ms in categories[catNames][subCatList])
                                        {
                                            if (ms.color == rot)
                                            {
                                                // The break is required because removing from a list
                                                // during its foreach would break the enumerator. As
                                                // a result, only the first matching selector per
                                                // subcategory is removed.
                                                categories[catNames][subCatList].Remove(ms);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            // The shield tile color is restored only if at least one shield module was found. It
            // goes into both the list and the set.
            if (hasShieldEmitters)
            {
                allUnlockedMod.Add(TILEBAG.getShieldTileColor());
                allUnlockedSet.Add(TILEBAG.getShieldTileColor());
            }

            // T1 armor is restored in every case. It was never removed from allUnlockedSet, so
            // that Add changes nothing.
            allUnlockedMod.Add(TILEBAG.getT1ArmorTileColor());
            allUnlockedSet.Add(TILEBAG.getT1ArmorTileColor());
        }
        #endregion



    }

}
