/*
 * Holds the state and background work of the ship design screen: a design grid stored as flat
 * color, tile and top-layer arrays, the camera, tool, mouse and input-history state, render
 * targets and lookup textures, and the GUI labels, buttons and menus that show ship stats. The
 * constructor fixes the tile size and derives the tile rectangle and step vectors from it.
 * updateCostLoop is a polling loop gated by the shared alive and costCalcRequested fields. It
 * hands each cost result over through a ConcurrentQueue, a type built for a consumer on another
 * thread. The finalizer calls ShipSim_End and then drops the simulated ship and cosm references.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using QuikGraph;
using QuikGraph.Algorithms;
using QuikGraph.Algorithms.MaximumFlow;
using QuikGraph.Algorithms.Observers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using static CoOpSpRpG.ModuleBrush;
using WaywardExtensions;

namespace CoOpSpRpG
{
    public partial class ShipDesignRev4 : Screen
    {
        /// <summary>
        /// Set only once, by the constructor, from its screenType argument.
        /// </summary>
        private ShipDesignScreenType ScreenType;
        private bool isDrawingMountMenus = false;

        /// <summary>
        /// The order of assignments matters: tileWidth and tileHeight must be set before tileRect,
        /// backOne and upOne are built from them. With the 16x16 tiles set here, tileRect is (0, 0,
        /// 16, 16), backOne is (16, 0) and upOne is (0, 16).
        /// </summary>
        public ShipDesignRev4(GraphicsDevice device, string name, ShipDesignScreenType screenType) : base(device, name)
        {
            ScreenType = screenType;
            debugPos = new Vector2(500, 60);
            tileHeight = 16;
            tileWidth = 16;

            cameraPos = new Vector2();
            mousePos = new Vector2();
            oldMousePos = new Vector2();
            tileRect = new Rectangle(0, 0, tileWidth, tileHeight);

            // backOne takes its X step from tileHeight and upOne takes its Y step from tileWidth,
            // so the two vectors match the tile axes only while the tile is square.
            backOne = new Vector2(tileHeight, 0);
            upOne = new Vector2(0, tileWidth);

            // No simulation exists at construction; both references stay null until other code
            // assigns them, and the finalizer nulls them again.
            simulatedShip = null;
            simulatedCosm = null;
        }

        private bool shouldDrawConsoleConnections = false;
        private Color clearColor = new Color(8, 12, 14);
        private ToolState currentToolState;
        /// <summary>
        /// The last tool starts as ToolState.empty, while currentToolState keeps the enum default
        /// until it is assigned.
        /// </summary>
        private ToolState lastToolState = ToolState.empty;
        private KeyboardState oldState;
        private MouseState oldMouse;
        private Vector3 mouseWorldPos = Vector3.Zero;
        private Rectangle mouseWorldClick = Rectangle.Empty;
        private bool isLeftMouseHeld = false;
        private float mouseButtonHoldTime = 0.2f;
        private float leftMousePressedTime = 0f;
        private bool isPlacementBlocked = false;
        private int inputStateBufferLength = 5;
        /// <summary>
        /// The list starts empty; the count of 5 in inputStateBufferLength is kept beside it as a
        /// separate value.
        /// </summary>
        private List<InputStateRecord> inputStateBuffer = new List<InputStateRecord>();
        /// <summary>
        /// Holds module colors; recentlyPlacedModulesLength beside it is 10.
        /// </summary>
        private List<Color> recentlyPlacedModules = new List<Color>();
        private int recentlyPlacedModulesLength = 10;
        public event ModulePlacedDelegate ModulePlacedEvent;
        public event RecentlyPlacedModulesChangedDelegate RecentlyPlacedModulesChangedEvent;
        public event InspectedModuleChangedDelegate InspectedModuleChangedEvent;

        private bool isDraggingCamera = false;
        private Vector2 dragStartWorldPos;
        private int damageRTupscale = 2;

        private Color transparentBlue = new Color(0, 0, 255, 0);
        private Color transparentBlack = new Color(0, 0, 0, 0);

        /// <summary>
        /// new Point(-1) sets both X and Y to -1, a position outside any non-negative tile
        /// coordinate. current, oneBehind and twoBehind therefore start at that off-grid point with
        /// a trail length of zero.
        /// </summary>
        Point oneBehind = new Point(-1);
        Point twoBehind = new Point(-1);
        Point current = new Point(-1);
        int trailLen = 0;
        bool freshConduit = false;

        /// <summary>
        /// This is a second, independent trail with the same fields and the same starting values as
        /// the first.
        /// </summary>
        Point oneBehind2 = new Point(-1);
        Point twoBehind2 = new Point(-1);
        Point current2 = new Point(-1);
        int trailLen2 = 0;
        bool freshConduit2 = false;

        ConduitPathingRequest conduitPathingRequest;

        WidgetCodex widgetCodex = null;

        Ship simulatedShip;
        MicroCosm simulatedCosm;
        /// <summary>
        /// These fields are only declared here; none of the render targets is created in this part
        /// of the class.
        /// </summary>
        RenderTarget2D topRT, tempRT, occlusionRT, occlusionRTa, occlusionRTb, damageRTa, damageRTb, underRT, minimapRT, lightRT, lightRTa, lightRTb, emissionRT;
        Matrix globalView, globalProjection;

        Texture2D uvLUTmap;
        Texture2D uvSheetmap;
        Texture2D uvHeatmap;
        /// <summary>
        /// bitmapArray, sheetArray and heatArray are declared beside the three uv textures; none of
        /// them is allocated here.
        /// </summary>
        Vector2[] bitmapArray;
        Vector4[] sheetArray;
        float[] heatArray;

        float[][] lightKernel;

        Vector2 screenCenter;
        float zpos, aspectRatio; 

        private float highLightPhase = 0f;
        private float highLightPhaseDuration = 0.5f;
        private List<GuiElement> baseCanvas, worldCanvas;

        LineBatch lineBatch;

        private int topMenuWidth = 540;
        private int topMenuHeight = 40;
        private int toolMenuWidth = 320;
        private int toolMenuHeight = 46;

        private int fileMenuWidth = 160;
        private int fileMenuHeight = 174;

        private int statsMenuWidth = 200;
        private int statsMenuHeight = 400;

        private List<int> contextOffsetListFirst = new List<int>();
        private List<int> contextOffsetListSecond = new List<int>();

        private Vector2 contextRenderingPosFirst;
        private Vector2 contextRenderingPosSecond;

        private float arcDuration = 0.5f;
        private Vector2 historyOffest = Vector2.Zero;
        private float arcPhase = 0f;

        public TextField textField;

        private Rectangle baseTile = new Rectangle(0, 0, 16, 16);

        private float backgroundTimer = 0;

        ArcBatch arcBatch;

        private GuiElement mirrorButton;

        private Rectangle cursorNormalSrc,
           cursorInspectSrc,
            cursorSelectSrc,
            cursorEyedropperSrc,
            cursorUnlockSrc;

        private Vector2 cursorNormalOrg,
            cursorInspectOrg,
            cursorSelectOrg,
            cursorEyedropperOrg,
            cursorUnlockOrg;

        private GuiElement stat_gen_can;
        private ScrollCanvas statsMenu;
        private GuiElement stat_reactor_can;
        private GuiElement stat_shield_can;
        private GuiElement stat_engines_can;
        private GuiElement stat_sensors_can;

        private Label pageLabel;
        private Label lab_price;
        private Label lab_inertia;
        private Label lab_integrity;
        private Label lab_mass;
        private Label lab_crew;
        private Label lab_cargospace;

        private Label lab_reactors;
        private Label lab_opower;
        private Label lab_oheat;
        private Label lab_maxvent;
        private Label lab_shieldtiles;
        private Label lab_shieldregen;

        private Label lab_maxSpeed;
        private Label lab_acceleration;
        private Label lab_rotationRate;
        private Label lab_travelSpeed;
        private Label lab_travelDriveChargeTime;
        private Label lab_warpDriveSpeed;
        private Label lab_sensorRange;
        private Label lab_visualRange;

        private List<string> contextControlsFirst = new List<string>();
        private List<string> contextControlsSecond = new List<string>();

        private Vector2 mousePos,
            oldMousePos,
            cameraPos,
            drawLocation,
            drawOffset,
            selectedPos,
            debugPos,
            crewCountText,
            backOne,
            upOne,
            pagePos,
            pageTextPos,
            pageTextOrigin;

        /// <summary>
        /// The page text starts at "1", as the first page.
        /// </summary>
        private string pageText = "1";

        private bool canPlace = false,
            wasButtonClicked = false,
            wasButtonHovered = false,
            outOfBounds = false,
            altPlace = false;

        float noInput = 0;

        List<Clickable> buttons;
        AnimatedButton saveButton, exitButton, clearButton, unlockButton, symmetryMode, pOverlayToggle;
        ImageButton walls, conduits, structure, mods, engines, power, rooms, previousPage, nextPage, weapons, plus, minus;
        PowerConnectTracker[] powerOverlay;
        List<ModSelector> historyPreviews = new List<ModSelector>();

        MouseState currentMouse, lastMouse;

        ModuleBrush currentModuleBrush = null,
            mirrorModuleBrush = null;

        Color brushColor, mirrorColor;
        Module brushMod, mirrorMod;

        bool areBrushesOverlapping = false;

        List<ModuleBrush> tileBrushes = new List<ModuleBrush>();

        /// <summary>
        /// design, tiles and top are one-dimensional arrays, with designWidth and designHeight kept
        /// as separate fields next to them.
        /// </summary>
        internal int designWidth, designHeight;
        internal Color[] design;
        internal ModTile[] tiles;
        internal Color[] top;

        HashSet<Module> modules = new HashSet<Module>();
        List<MetaNode> metaData = new List<MetaNode>();
        Color[] rotations;
        HashSet<Module> connectedModules = new HashSet<Module>();
        /// <summary>
        /// Modules are grouped by their runtime Type, so a lookup with a given Type returns the set
        /// of modules of exactly that Type.
        /// </summary>
        Dictionary<Type, HashSet<Module>> moduleTypeMap = new Dictionary<Type, HashSet<Module>>();
        internal ConsoleConnectionsManager consoleConnectionsManager;
        internal TurretArcsManager turretArcsManager;
        internal PowerManager powerManager;
        internal HighlightingManager highlightingManager;

        List<Color> allUnlockedMod = new List<Color>();
        HashSet<Color> allUnlockedSet = new HashSet<Color>();
        /// <summary>
        /// The lookup has two levels: an outer string key, then an inner string key, which leads to
        /// a list of ModSelector entries.
        /// </summary>
        Dictionary<string, Dictionary<string, List<ModSelector>>> categories = new Dictionary<string, Dictionary<string, List<ModSelector>>>();

        string startHash;

        StatManager statManager;

        float inertia;
        int numTiles,
            screenWidth,
            screenHeight,
            mouseIndex,
            altIndex,
            reflectionPoint,
            altX,
            currentRotation;

        public int tileWidth, tileHeight;

        private Rectangle tileRect;
        private Rectangle sideBar;

        DropDown activeMenu;



        MetaNode menuCallback;

        int numCrew;
        bool redraw = false, resetPower = false;
        string currentCategory;
        ModMenuList modMenu;

        Queue<ModSelector> loadQueue = new Queue<ModSelector>();
        ModSelector selected;

        DesignStatItem struxStat,
            inertiaStat,
            crewStat;
 
        DesignStatBar statBar;

        bool isRectangleSelectionActive = false;
        Vector2 selectionStart = Vector2.Zero;
        Vector2 selectionEnd = Vector2.Zero;
        Vector2 selectionPivot = Vector2.Zero;

        /// <summary>
        /// Selection is stored as integer indices in a HashSet, so selecting the same index twice
        /// keeps a single entry.
        /// </summary>
        HashSet<int> selectedIndices = new HashSet<int>();
        ModuleBrush cachedSelection = null;

        /// <summary>
        /// undoSteps is a jagged array, so each undo step is its own Color array. undoIndex and
        /// undoDepth start at zero, while undoFrameCounter starts at 60.
        /// </summary>
        Color[][] undoSteps;
        int undoIndex, undoDepth, undoFrameCounter = 60;

        bool undoThisFrame;

        int
            screenXSize,
            screenYSize,
            drawXStart,
            drawYStart,
            drawXEnd,
            drawYEnd;

        Texture2D designTexture;
        bool isDesignTextureUpToDate = false;
        Color[] colorArray;

        float
            multiplier = 1;

        bool // camera phases
            zoomingOut,
            zoomingIn;
        float
            zoomOutFactor = 1;

        bool lightsOn = false;
        /// <summary>
        /// The lights phase starts at 1 while lightsOn is false.
        /// </summary>
        float lightsPhase = 1f;

        bool mirrorOn = false;
        float originZpos;

        bool arcOn = false;
        bool energyOverlayOn = false;

        Label lab_beamDamage,
            lab_beamCost,
            lab_beamRange,
            lab_beamRealigment,
            lab_beamCharge,
            lab_beamIntensity,
            lab_beamEffectA;
        TextBoxStatic tex_beamEffectA;
        Label lab_beamEffectB;
        TextBoxStatic tex_beamEffectB;

        Label[] beamTypesLabs;
        IconAnimated[] beamTypesIcos;

        GuiElement beamCanvas, beamWrapCanvas;
        GuiElement reactorCanvas, reactorWrapCanvas;

        Label lab_reactorMaximumOutput,
            lab_reactorOptimalOutput,
            lab_reactorMaximumHeatOutput,
            lab_reactorOptimalHeatOutput,
            lab_reactorThermalCap,
            lab_reactorOutputs,
            lab_reactorConnectedHeatDissipation,
            lab_reactorConnectedCapacity;
        GuiElement toolMenu;

        Label lab_coreNodes;

        GuiElement inspectButton,
            multiselectButton,
            eyedropperButton,
            moduleUnlockButton;

        /// <summary>
        /// These three collections start empty. The module list allows duplicates, while the
        /// tile-index and circuit sets do not.
        /// </summary>
        private List<Module> inspectedModules = new List<Module>();
        private HashSet<int> inspectedModuleTileIndices = new HashSet<int>();
        private HashSet<PowerCircuit> inspectedCircuits = new HashSet<PowerCircuit>();

        float currentTime;
        Rectangle currentMouseSrc;
        Vector2 currentMouseOrg;
        GuiElement topMenu;
        GuiElement fileMenu;
        GuiElement pagginationMenu;

        int contextHelpScreenOff;

        bool isAudioEnabled = true;

        GuiElement stat_resource_can;

        bool alive;
        /// <summary>
        /// costCalcRequested is the flag that updateCostLoop polls. newCostData is where that loop
        /// puts each finished cost table.
        /// </summary>
        bool costCalcRequested;
        float costCalcTimer;
        ConcurrentQueue<Dictionary<InventoryItemType, float>> newCostData = new ConcurrentQueue<Dictionary<InventoryItemType, float>>();

        /// <summary>
        /// Runs until alive is false; if alive is false when the method is entered, it returns at
        /// once. While a request is pending, one cost table is computed per pass. Otherwise the
        /// loop sleeps for 1000 ms, so a request set during the sleep is seen about a second later
        /// at most.
        /// </summary>
        private void updateCostLoop()
        {
            while (alive)
            {
                // The empty catch swallows any exception from the cost calculation or the sleep,
                // so one failed pass does not end the loop. A failed request is not retried; its
                // flag has already been cleared.
                try
                {
                    if (costCalcRequested)
                    {
                        // The flag is cleared before the cost is computed, not after. A request
                        // raised while designFloatCost is running therefore sets the flag again
                        // and causes one more pass, rather than being overwritten by a late reset.
                        costCalcRequested = false;
                        // The design array is read at the moment of the call. Each result is a new
                        // dictionary added to the end of the queue, so a reader can drain the
                        // results in order and treat the last one as the newest.
                        newCostData.Enqueue(TILEBAG.designFloatCost(design));
                    }
                    else
                    {
                        Thread.Sleep(1000);
                    }
                }
                catch {}
            }
        }

        /// <summary>
        /// Maps each InventoryItemType to a ResourceLogisticEntry; the dictionary is not created in
        /// this part of the class.
        /// </summary>
        Dictionary<InventoryItemType, ResourceLogisticEntry> guiResourceDic;

        /// <summary>
        /// The finalizer runs on the garbage collector's finalizer thread, at a time the collector
        /// chooses. It calls ShipSim_End first and only then clears the two simulation references.
        /// </summary>
        ~ShipDesignRev4()
        {
            ShipSim_End();

            simulatedShip = null;
            simulatedCosm = null;
        }
    }
}
