/*
 * Holds the navigation screen's state and sets it up: keyboard and mouse snapshots, HUD layout
 * positions, graph buffers, camera and lerp values, render targets and overlay widgets. The
 * constructor runs once per instance; it builds batches, widgets, tooltip stats and the
 * placeholder clouds, and seeds the capacitor graph with zeros. Init runs each time the screen is
 * entered. It resets per-visit flags and timers, reads the viewport size before calling
 * positionThings, clamps the minimap scale and picks an engine reader. It then scatters the junk
 * points around the ship and subscribes to sector changes. It ends by updating the console once
 * and returning base.Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WaywardExtensions;

namespace CoOpSpRpG
{
    public partial class VNavigationRev3 : Screen
    {
        #region DATA

		#region inputFields

		private String travelRead = "";
		private String travelLabel = "";
		private Vector2 travelReadSpot = new Vector2(160, 10);

        KeyboardState oldState;    // the previous frame's keyboard state
        MouseState oldMouse;    // the previous frame's mouse state
        Keys[] oldKeys;
        Vector2 mousePos;
        Vector2 mouse;
        Vector2 screenCenter;
        Point grid;
        Vector2 debugPos;
        Vector2 latencyPos;
        Rectangle clickPos;
        private const float sensorFreq = 0.000813f;
        float targetTT;
        Vector2 targetTTpos;
		Vector2 debuffBracket = Vector2.Zero;
		Vector2 buffBracket = Vector2.Zero;
		Vector2 buffsStart;
		Vector2 debuffsStart;
		#endregion

		#region visualData

		Vector2 quitOffset = new Vector2(-55, -15);          // the quit text offset
		Vector2 questShipOrigin = new Vector2(41, 41);
		Rectangle quitBackground;
		Rectangle quitBackground2;

        private float mouseBAlpha = 0f;
        private float mouseMAlpha = 0f;
		private Vector2 mouseBOffset = new Vector2(27f, 12f);
		private Vector2 mouseMOffset = new Vector2(10f, 17f);
		private Vector2 mouseMSOffset = new Vector2(27f, 26f);
		private float MouseBTimer = 0f;
        private float opacityGain = 0.05f;
		private int readyLaunchers = 0;
        private float turnAngle = 0f;
		private Color autoTurnOpacity = CONFIG.BaseColor;
        private Vector2 turnVector = new Vector2(0, -100);
        private bool autoTurn = false;
        private bool MPicons = false;
        /// <summary>
        /// Float constructor with every channel at 0, so this is fully transparent black.
        /// </summary>
        private Color backgroundClear = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        private Color coneActiveColor = new Color(0.737f, 0.976f, 1f, 1f);
        /// <summary>
        /// Byte constructor, so the alpha of 60 is out of 255.
        /// </summary>
        private Color col_integrity = new Color(255, 228, 122, 60);
        private Vector4 cloudsColor = Vector4.Zero;
        private float gateWayTimer = 0;
        private float gateWayTickTimer = 0;
        private Color gateWayLightColor = new Color(255, 105, 15, 255); 
        private Vector2 gatewayTTpos;
        private float[] beamArcArrayAlpha;
        private float sunSpotTimer;
        private float speedLSFade;
        private int testInt;

        private List<Field> placeholderClouds = new List<Field>();
        private TooltipMO[] tooltipArray = new TooltipMO[7];
        private int tooltipDrawIndex;

        public TargetOverlay targetBox = new TargetOverlay();
        public RedBracketOverlay redtargetBox = new RedBracketOverlay();

        private Color overlayColor = new Color(220,220,220,0);
        private float updateGraphDelta = 0.2f;
        private int updateHistogram = 4;

        private int reactorsCount;
        private int reactorsCurrentCount;
        //Reactors Box Regions                                  R   G   B   A
        Vector4 heatGraphCurrent;
        Vector4 heatGraphPrevious;//Looks up old value
        Vector4 heatGraphNext;//looks up next frame.
        Vector2 heatCdotOrigin;
        Vector2 capacityDotOrigin;

                                                        //Cat 1->5 Current Power 
        Vector4 capacityCatNext;//Target value
        Vector4 capacityCatPrev;//Last frame value
        Vector4 capacityCatCurrent;//Fired this round value
        float reactorCountPrev  = 0.0f;
        float reactorCountNext  = 0.0f;
        float reactorCountCurrent = 0.0f;

        Color capacityGraphC = new Color(23, 31, 31, 40);
        Color capacityGraphB = new Color(47, 62, 63, 80);
		Color capacityGraphR = new Color(212, 0, 0, 80);

		Vector2 shipScreenPos = Vector2.Zero;
		Vector2 shipMouseDir = Vector2.Zero;
		//Private Variables
		private int capacityGraphPoints = 13;
		float[] capacitorsArrayCurrent = new float[13];
		/// <summary>
		/// The constructor pushes capacityGraphPoints + 1 zeros here (14 with the current value),
		/// one more than capacitorsArrayCurrent holds.
		/// </summary>
		LinkedList<float> capacitorsListNext = new LinkedList<float>();
		/// <summary>
		/// Two vertices per graph point, 26 in all; the constructor places pair i at x = i * 10.
		/// </summary>
		VertexPositionColor[] capacitorsVertexArray = new VertexPositionColor[2 * 13];

		/// <summary>
		/// Built in a field initializer from SCREEN_MANAGER.Device, so the device must exist before
		/// this screen is constructed; it is write-only and sized for 24 vertices.
		/// </summary>
		DynamicVertexBuffer capacitorVertexBuffer = new DynamicVertexBuffer(SCREEN_MANAGER.Device, VertexPositionColor.VertexDeclaration, 24, BufferUsage.WriteOnly);

        private byte updateCycle;
        private float updateGraphTimer = 0;
        private float updateHistogramTimer = 0;
		#endregion

        private float velVectorLength = 0;
        private float maxVelVectorLength = 463;

        private float sensorRangeVisual = 0;
        private float speedMulti;

        public Rectangle screenRect;

        public Rectangle sensorReach;
        
        
        private bool leftClickDown;
        private bool cameraTargetLock;  // tells me if the camera is locked to moving relative to the player's movement
        bool returnToMenu;              // we want to move out of this screen
        bool pause;                     // hit escape, look like windows...
        

        private int screenHeight;
        private int screenWidth;
		private Vector2 heatUnderPos;
		private Vector2 capacityUnderPos;
		private Vector2 capacityUnderLeft;

        private Vector2 speedUnderPos;
        private Vector2 shittyShieldBarPos;
        private Vector2 scoopGlowPos;
        private Vector2 travelGlowPos;
        private Vector2 dockingGlowPos;

        Vector2 speedTextPos;
        Vector2 speedLabelPos;

        private float missileHeldTimer = 0;  // Timer for detecting a held right click
		private bool fireAll = false;	//fire all weapons 
        Ship spawned;        // a ship to spawn
		Ship spawned2;        // a ship to spawn

        Actor tracked;              // the enemy we are tracking
        float opacityStrafeLeft, opacityStrafeRight, OpacityMouseVector;
		private Vector2 mouseOrigin;
		private Rectangle mouseSource;


        //leadIndicators
        public Vector4[] junk;     //junk to carry around
        public uint junkCounter;   //Literally how many whatnots

        #region WORLD_PRIMITIVES

		List<SpaceTerrain> rocks;
        List<BattleSession.CloudCollider> clouds;

        /// <summary>
        /// Static, yet the constructor replaces both lists, so building a second instance swaps out
        /// the lists any earlier instance was using.
        /// </summary>
        public static List<Primitive> complexWorldGui;
        public static List<Primitive> staticComplexWorldGui;

		#endregion

		#region INPUT_TARGETTING
		private FireModeWidget fireModeWidget;
		private bool selectingSpawn = false;
		private bool selectingSpawnClicked = false;
		private int spawnSelectIndex = 0;
		private bool spawnAsStation = false;
		private Vector2 spawnSelectOrigin;
        #endregion

		#region LEAD_AND_HELPERS
		private Vector2 desiredLead;            // this is where we WOULD aim
        private Vector2 currentLead;             // this is where we ARE aiming
        private Vector2 leadOrigin; // this tells  the location to draw the lead target
        private float avgBulletSpeed;
		private bool checkedVelocity = false;
        private float maxShotRange; //effective distance to draw to
        #endregion

		#region TURRET_WIDGET

		private Rectangle turretAimArc;
		private Vector2 turretAimArcOrig;
		private Color turretAimColor;
		private Color turretBarColor;
		private Color turretBarColorReload;
		private Vector2 turretStatusOrigin;
		private Vector2 turretBarOrigin;
		private Vector2 turretMagOrigin;
		private const int turretBarWidth = 12;
		private Rectangle turretBarSource;
		private Rectangle turretMagSource;

		private float constantScale;

		private LineBatch lineBatch;
        #endregion
		
		#region OVERLAY_VALUES
		//where to show distance from the player or target
		private Vector2 distBoxTextOffset;
		private Vector2 budgetPos;
		private Vector2 speedPos;
		
		private int debuffCount;
		private int buffCount;

		//Distance Box
		ScaleBox distanceBox;
		ScaleBox budgetBox;
		ScaleBox speedBox;
		Vector2 arrowUnderOffset;

		Boolean displayToolOver;
		ToolTip debugTip;

		TipStatSmall factionTip;
		TipStatSmall cosmTip;
		TipStatSmall crewTip;
		TipStatSmall crewCountTip;
		TipStatSmall aliveTip;
		TipStatSmall watchedTip;
		TipStatSmall consoleGoalTip;
		TipStatSmall stateTip;
		TipStatSmall throttleTip;

		bool boostCharging = false;

		#endregion

		#region RADIALWIDGET
		private Vector2 radialMenuOldMouse = new Vector2(0,0);
        private bool radialState = false;
        private Actor lingeringHit;           // last entity to be hit with a bullet
		private MouseAction mouseClickState;  // are we using a follow or do we need an engage?
		private WidgetRoutes widget_routes;   //displays routes on the upper left
		private WidgetRadialMenu widgetRadialMenu; // radial Menu of Movement
		private float scrollSpot;
		private float scrollRate = 0;
		#endregion

		#region CAMERA

        /// <summary>
        /// The constructor sets maxScale to 80000 and minScale to at least 400; Init recomputes
        /// minScale so a changed CONFIG.minCameraDist applies on each entry (250 gives 400, 900
        /// gives 900).
        /// </summary>
        private float minScale;
        private float maxScale;
        private bool isNavConsole;
        private float scrollFactor;        // how fast/slow to scroll with mouse wheel
        private bool cameraResetting = false;
        private bool cineCamMod;
        private bool cineCamFreeze;
        private int zoomDir;
        private Vector2 magicSpot;

        /// <summary>
        /// Init copies only the ship's X and Y into this; Z keeps whatever value it already held.
        /// </summary>
        private Vector3 cameraCurrentPos = Vector3.Zero;
        private Vector3 cameraPos;          // camera position
        private Vector3 cameraTarget;       // where ithe camera is pointed
        private Matrix view;                // view matrix
        private Matrix project;             // project matrix
		private float aspectRatio;				// aspect ratio
		Plane shipPlane;						// plane for flying ship.
		private Vector2 lightDirPlane;			// direction of light relative to camera.
		private Vector3 lightDirection;         // direction of light remains static

		// Here is where some of the more complex processing plots happen.
		private RenderTarget2D backdrop;
		private RenderTarget2D occlusion;
		private RenderTarget2D diffuseRT;
		private RenderTarget2D normalRT;
		private RenderTarget2D emissionRT;
		private RenderTarget2D depthRT;
		private RenderTarget2D lightRT;
		private RenderTarget2D shieldsRT;
		private RenderTarget2D arcsRT;
		private RenderTarget2D cloudsRT;
		private float damageGlowPulse = 0;

		private float readerElapsed = 0;
		//Batchserinos.
		private ArcBatch arcBatch;				// arcbatch for drawing effects
        private QuadBatch quadBatch;            // quads for shooting and stuffs
        private WaywardExtensions.QuadBatch quadBatch2;           // polygon of lineartube.

		//MetaCameraController
		private bool cameraLerpd;
		private bool overlayBlurSupress;
		private float lerpTime;
		private float lerpDuration;
		private Vector3 lerpStart;
		private Vector3 lerpEnd;
		#endregion

		#region BOOSTERDATA

		Vector2 boostGagePos;
		Vector2 boostBarPos;
		Rectangle boostBarScaler;
        #endregion
        private float sensorPer;
        private float sensorTimer;

		//Speedo Attributes

		BendySpeedBar speedo;
		BendyEngineBar engineBar;
		EngineEnergyReader engineReader;

		String dockString;
		String undockString;
		Vector2 dockStringOffset;
		Vector2 dockTTpos;
		float dockTTalpha; //phase the dock tooltip out

		Clickable docking;
		Clickable travel;
		Clickable scoopClicker;

		ShipSpellWidget[] hotBar;

		//Buff Bar
		List<Rectangle> status;
		List<float> statusPhase;

		//Console Art
		Vector2 systemBracket1;
		Vector2 systemBracket2;
        float mapScale;
		/// <summary>
		/// Upper bound for mapScale in Init, so a stored lastMinimapScale of 0.06 comes back as
		/// 0.04.
		/// </summary>
		private const float maxMapScale = 0.04f;
        MiniMap minimap;

		//routes relevant
		private List<Rectangle> routesButtons;

		//phaser
		float uiAlphaPhase = 0;
		/// <summary>
		/// Init sets this alpha to 0 on every entry.
		/// </summary>
		Color uiAlpha = new Color(255, 255, 255, 255);

        //control things
		float animationTimer;
        #endregion

        /// <summary>
        /// Fills the placeholder clouds first, then resets the static GUI lists, builds the three
        /// ScaleBoxes, turret, mouse and lead geometry, the tooltip stats and the draw batches, and
        /// finally seeds the capacitor graph.
        /// </summary>
        public VNavigationRev3(GraphicsDevice device, String name)
            : base(device, name)
        {
			InitPlaceholder();

			complexWorldGui = new List<Primitive>();
			staticComplexWorldGui = new List<Primitive>();

            // The budget and speed boxes share ScaleBoxes 3 to 5 and have fixed widths, while the
            // distance box uses 0 to 2 and gets its width later in Init.
            budgetBox = new ScaleBox(SCREEN_MANAGER.ScaleBoxes[3], SCREEN_MANAGER.ScaleBoxes[4], SCREEN_MANAGER.ScaleBoxes[5]);
            budgetBox.width = 224;

			speedBox = new ScaleBox(SCREEN_MANAGER.ScaleBoxes[3], SCREEN_MANAGER.ScaleBoxes[4], SCREEN_MANAGER.ScaleBoxes[5]);
            speedBox.width = 120;

			distBoxTextOffset = new Vector2(-23, -11);
			arrowUnderOffset = new Vector2(65, 30);
			distanceBox = new ScaleBox(SCREEN_MANAGER.ScaleBoxes[0], SCREEN_MANAGER.ScaleBoxes[1], SCREEN_MANAGER.ScaleBoxes[2]);


			turretBarColor = new Color(206, 253, 255, 255);
			turretBarColorReload = Color.Red;
			turretStatusOrigin = new Vector2(23, 15);
			turretBarSource = new Rectangle(0, 0, turretBarWidth, 3);
			turretMagSource = new Rectangle(0, 0, 2, 3);
			turretBarOrigin = new Vector2(20, 12);
			turretMagOrigin = new Vector2(23, 12);

			// The arc is 2 pixels wide and 1600 tall, and its origin (1, 1600) is the bottom
			// centre, so a rotated draw pivots at its base.
			turretAimArc = new Rectangle(0, 0, 2, 1600);
			turretAimArcOrig = new Vector2(1, 1600);
			turretAimColor = new Color(255, 255, 255, 45);

			mouseOrigin = new Vector2(30, 26);
			mouseSource = new Rectangle(0, 0, 60, 52);
			mouseBOffset = new Vector2(27f, 12f);
			mouseMOffset = new Vector2(10f, 17f);
			mouseMSOffset = new Vector2(27f, 26f);

			leadOrigin = new Vector2(24, 24);

            // Camera starts 1500 units up; Init copies this Z into scrollSpot so the scroll target
            // begins at the camera's height.
            cameraPos           = new Vector3(0, 0, 1500);
            mousePos            = new Vector2(0, 0);
			debugPos            = new Vector2(300, 0);
            // Placed 300 pixels from the right edge of the viewport as it is at construction; Init
            // does not recompute it.
            latencyPos          = new Vector2(SCREEN_MANAGER.Device.Viewport.Width - 300, 0);
			// 500 points, each filled in Init when a current ship exists.
			junk                = new Vector4[500];
			maxScale            = 80000;
            minScale            = Math.Max(400, CONFIG.minCameraDist);
			scrollFactor        = 0.00065f;
			junkCounter      = 0;

			rocks               = new List<SpaceTerrain>();
			clouds              = new List<BattleSession.CloudCollider>();

			debugTip = new ToolTip();
			// Each stat is cast with as, so a stat of another type would leave its field null;
			// every value starts as the text "null".
			factionTip = debugTip.addStat("Faction", "null", false) as TipStatSmall;
			cosmTip = debugTip.addStat("Cosm", "null", false) as TipStatSmall;
			crewTip = debugTip.addStat("Crew", "null", false) as TipStatSmall;
			crewCountTip = debugTip.addStat("Living Crew", "null", false) as TipStatSmall;
			aliveTip = debugTip.addStat("Alive", "null", false) as TipStatSmall;
			watchedTip = debugTip.addStat("Watched", "null", false) as TipStatSmall;
			consoleGoalTip = debugTip.addStat("ConsoleGoal", "null", false) as TipStatSmall;
			stateTip = debugTip.addStat("State", "null", false) as TipStatSmall;
			throttleTip = debugTip.addStat("Throttle", "null", false) as TipStatSmall;


            arcBatch = new ArcBatch(device);
            quadBatch = new QuadBatch(device);
            quadBatch2 = new WaywardExtensions.QuadBatch(device);
			lineBatch = new LineBatch(device);

			speedo = new BendySpeedBar();
			engineBar = new BendyEngineBar();

			
			// Five hotbar slots, each given its own widget.
			hotBar = new ShipSpellWidget[5];
			for (int i = 0; i < 5; i++)
				hotBar[i] = new ShipSpellWidget();

			status = new List<Rectangle>();
			statusPhase = new List<float>();

			//the graph
			for (int i = 0; i < capacityGraphPoints + 1; i++)
				capacitorsListNext.AddFirst(0.0f);
			// Both vertices of a pair start at y = 0 in capacityGraphC, so the graph starts flat;
			// for i = 3 vertices 6 and 7 sit at x = 30.
			for (int i = 0; i < capacityGraphPoints; i++)
			{
				capacitorsVertexArray[i * 2] = new VertexPositionColor
					(new Vector3(i * 10, 0, 0), capacityGraphC);
				capacitorsVertexArray[i * 2 + 1] = new VertexPositionColor
					(new Vector3(i * 10, 0, 0), capacityGraphC);
			}
        }

		/// <summary>
		/// Adds five fields at fixed positions; the list starts empty for each instance, so these
		/// are not duplicated across instances.
		/// </summary>
		private void InitPlaceholder()
		{
			placeholderClouds.Add(new Field(new Vector3(0,0,-20), 0, 2));

			placeholderClouds.Add(new Field(new Vector3(-700, 450, 250), 1, 4));

			placeholderClouds.Add(new Field(new Vector3(-1100, -450, 80), 2.1f, 8));

			placeholderClouds.Add(new Field(new Vector3(-1800, 0, 0), -0.25f, 4));
			
			placeholderClouds.Add(new Field(new Vector3(-800, -350, 115), -0.25f, 0));
		}

		#region INITIALIZATION
		/// <summary>
		/// Runs on each entry to the screen, so every value it assigns is reset per visit while
		/// constructor-built objects persist.
		/// </summary>
		public override bool Init()
        {
			//Measures hudwidth for distance box
			distanceBox.width = (int)SCREEN_MANAGER.LCDFont.MeasureString("20000 M").X;

			// The system pointer is hidden only when the hardware cursor is off; nothing here
			// makes it visible again when the setting is on.
			if (!CONFIG.hardwareCursor)
				SCREEN_MANAGER.game.IsMouseVisible = false;

			readyLaunchers = 0;
			uiAlpha.A = 0;

			// A fresh array each entry, so all eight beam arc alphas restart at 0.
			beamArcArrayAlpha = new float[8];
			checkedVelocity = false;
			gateWayTimer = 0;
			gateWayTickTimer = 0;

			pause        = false;
            screenWidth  = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;
			// Set after reading the viewport so the shader gets the current size, not the one from
			// construction time.
			SCREEN_MANAGER.baseMat.Parameters["viewport"].SetValue(new Vector2(screenWidth, screenHeight));


			// Width 0 with the height of MenuArt[88], so the boost bar starts empty.
			boostBarScaler = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[88].Height);

			
			shipPlane = new Plane(new Vector3(0f, 0f, 0f), new Vector3(1f, 0f, 0f), new Vector3(0f, 1f, 0f));

			fireModeWidget		= new FireModeWidget();

            minScale = Math.Max(400, CONFIG.minCameraDist);

            // The scanRange > 0 check keeps the lower bound's division from dividing by zero;
            // without a ship or range the lower bound falls back to 0.001.
            if (PLAYER.currentShip != null && PLAYER.currentShip.scanRange > 0)
                mapScale = MathHelper.Clamp(CONFIG.lastMinimapScale, 116 / PLAYER.currentShip.scanRange / 4, maxMapScale);
            else
                mapScale = MathHelper.Clamp(CONFIG.lastMinimapScale, 0.001f, maxMapScale);

			// Scroll zoom starts from the camera's current height, 1500 on a first entry.
			scrollSpot = cameraPos.Z;
			spawned    = null;
            spawned2   = null;
            selectingSpawnClicked = false;
            selectingSpawn        = false;
			spawnAsStation        = false;

			SCREEN_MANAGER.baseMat.Parameters["texture7"].SetValue(SCREEN_MANAGER.GameArt[187]);

			//Sets all the overlay values per the aforementioned changes.
			positionThings();

			damageGlowPulse = 0;
			PLAYER.goInside = false;
			returnToMenu = false;

            // Every block that reads the ship is guarded by this null check, but the session
            // checks further down are not, so PLAYER.currentSession must be set even without a
            // ship.
            if (PLAYER.currentShip != null)
            {
                // In this branch the session is cast with as and then dereferenced, so it must be
                // a BattleSessionSC or the read of engineReader throws.
                if (PROCESS_REGISTER.multi_cosm != null)
                {
                    BattleSessionSC session = PLAYER.currentSession as BattleSessionSC;
                    engineReader = session.engineReader;
                }
                else if (PLAYER.currentShip.cosm != null)
                {
                    engineReader = PLAYER.currentShip.cosm.addHandle(new EngineEnergyReader()) as EngineEnergyReader;
                }
                
                PLAYER.currentShip.toggleDocking(false);

                // Each point gets a random Z between -400 and 400 and a W of (NextDouble * 0.7 +
                // 0.3) * 70; a draw of 0.5 gives 0.65 * 70 = 45.5. X and Y are a point from
                // getCircleSurfacePoint2 with radius 9000, shifted by the ship's position.
                for (int i = 0; i < junk.Count(); i++)
                {
                    junk[i] = new Vector4(0, 0, RANDOM.Next(-400, 400), (float)(RANDOM.NextDouble() * 0.7f + 0.3f) * 70f);

                    Vector2 t = (RANDOM.getCircleSurfacePoint2(9000f) + PLAYER.currentShip.position);
                    junk[i].X = t.X;
                    junk[i].Y = t.Y;
                }
                
            }
			// Exact type comparison, so a subclass of BattleSessionSC does not take this branch.
			if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
			{
				BattleSessionSC session = PLAYER.currentSession as BattleSessionSC;
				
				SCREEN_MANAGER.widgetSectorProgress.SetAffixes(session.affixes);
				SCREEN_MANAGER.widgetSectorProgress.SetCoords
					("X:" + session.nearStarX + " Y:" + session.nearStarY);
			}

			// Both rectangles are centred on the screen, and the second sits 2 pixels inside the
			// first on every side.
			quitBackground = new Rectangle(screenWidth / 2 - 100, screenHeight / 2 - 34, 200, 60);
			quitBackground2 = new Rectangle(screenWidth / 2 - 98, screenHeight / 2 - 32, 196, 56);
			screenRect = new Rectangle(0, 0, screenWidth, screenHeight);
			
			// Console group 0 counts as the nav console.
			isNavConsole = PLAYER.currentConsole.group == 0;
			if (PLAYER.currentShip != null)
			{
				cameraCurrentPos.X = PLAYER.currentShip.position.X;
				cameraCurrentPos.Y = PLAYER.currentShip.position.Y;
			}
			// Seeding the previous states with this frame's input makes the first update see no
			// change, so a key or button already held on entry does not count as a new press.
			KeyboardState a = Keyboard.GetState();                       // grab the initial keyboard state for this frame
			MouseState m = Mouse.GetState();                             // grab the initial mouse state for this frame
			oldState = a;
			oldMouse = m;

			// Each call to Init adds the handler again; += does not check for an existing
			// subscription.
			EVENTS.sectorChange += sectorChange;
			// One update with zero elapsed time, so the console's state is current before the
			// first frame.
			PLAYER.currentConsole.update(0.0f, PLAYER.currentSession);

			// Returns whatever base.Init reports, after all the setup above.
			return base.Init();
        }
		#endregion
	}
}
