/*
 * Runs an automated combat view over the live session. Each update advances the world and the
 * session, picks a random AI ship type on a timer or on demand, places it near the cursor and
 * makes it PLAYER.currentShip, and points a top-down camera at the ship the mouse last hovered, or
 * at the world origin. Init, resize and positionThings lay out the HUD and allocate screen-sized
 * render targets, which Shutdown and each reallocation dispose. updateInput builds the view and
 * projection matrices and the world-space viewableArea that Draw and every render pass read. Draw
 * renders the backdrop, runs the deferred passes in drawPasses, then adds world sprites, map icons
 * and fog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Lidgren.Network;

namespace CoOpSpRpG
{
    /// <summary>
    /// Screen whose Update keeps the session simulating and respawns ships, and whose Draw chains
    /// several render-target passes. The fields below are shared between Update, updateInput and
    /// the drawing methods.
    /// </summary>
    public class CombatDebugScreen : Screen
    {
        private static Rectangle quitBackSource = new Rectangle(5, 5, 1, 1);
        /// <summary>
        /// Input from the previous frame. Most actions compare it with the new state and fire on
        /// release, when a key was down last frame and is up now.
        /// </summary>
        KeyboardState oldState;
        MouseState oldMouse;
        Keys[] oldKeys;
        static Color dim = new Color(0, 0, 0, 128);
        static Color colorzero = new Color(0, 0, 0, 0);
        //members//
        Vector2 mousePos = new Vector2(0, 0);
        /// <summary>
        /// Set in positionThings from integer halves of the screen size. For example, a 1366 by 768
        /// screen gives (683, 384).
        /// </summary>
        Vector2 screenCenter;
        Vector2 debugPos = new Vector2(300, 0);
        Vector2 quitOffset = new Vector2(-55, -15);
        Vector2 latencyPos;
        Vector2 travelReadSpot = new Vector2(160, 10);
        const float sensorFreq = 0.000813f;
        /// <summary>
        /// Radius in world units of the sensor ring drawn while sensorPer is non-zero. Its label
        /// divides it by 2000 and appends "km".
        /// </summary>
        float sensorRangeVisual = 0;
        /// <summary>
        /// World-space rectangle the camera sees, rebuilt on every input update from the camera
        /// height and aspect ratio. Shards, ships, stations and terrain are culled against it.
        /// </summary>
        public Rectangle viewableArea;
        /// <summary>
        /// Full-screen rectangle in pixels, used to lay the fog colour over the whole frame at the
        /// end of Draw.
        /// </summary>
        public Rectangle screenRect;
        Rectangle quitBackground;
        Rectangle quitBackground2;
        public Rectangle sensorReach;
        /// <summary>
        /// Update checks this flag and switches to the menu screen while it is true. Init clears it
        /// so a re-entered screen runs again.
        /// </summary>
        bool returnToMenu = false;
        /// <summary>
        /// Defaults that Init and resize overwrite from the viewport before any layout uses them.
        /// </summary>
        int screenHeight = 600;
        int screenWidth = 800;
        /// <summary>
        /// Background debris points in world space, 800 of them, each with a Z depth between -400
        /// and 400. Init scatters them within 9000 units of the current ship, and updateJunk keeps
        /// them inside that radius as the ship moves.
        /// </summary>
        public Vector3[] junk = new Vector3[800];
        public uint junkCounter;
        AnimatedButton quit;
        AnimatedButton save;
        Color backgroundClear = new Color(0, 0, 0, 0);
        Vector2 mouse;
        Point grid;
        bool cineCamMod = false;
        bool cineCamFreeze = false;
        int zoomDir = 0;
        /// <summary>
        /// XY point the camera sits over. It is the tracked actor's position, or the origin when
        /// nothing is tracked.
        /// </summary>
        Vector2 magicSpot = new Vector2();
        /// <summary>
        /// Temporary holder in spawnSelectRandom, cleared again before that method returns.
        /// spawned2 gates the spawn preview in Draw.
        /// </summary>
        Ship spawned = null;
        Ship spawned2 = null;
        /// <summary>
        /// Actor the camera follows. updateInput sets it to the first ship under the moving cursor
        /// and clears it when the cursor enters the top-right corner.
        /// </summary>
        Actor tracked;
        Vector2 mouseOrigin;
        Rectangle mouseSource;
        /// <summary>
        /// Reused every frame as the output list of terrain.GetItems, so terrain queries do not
        /// allocate a new list.
        /// </summary>
        List<SpaceTerrain> rocks = new List<SpaceTerrain>();
        Color coneActiveColor = new Color(0.737f, 0.976f, 0.0f, 1.0f);
        string travelRead = "";
        string travelLabel = "";
        /// <summary>
        /// When selectingSpawn is true and spawned2 is null, Draw previews the ship profile at
        /// spawnSelectIndex under the cursor, centred on spawnSelectOrigin.
        /// </summary>
        bool selectingSpawn = false;
        bool selectingSpawnClicked = false;
        int spawnSelectIndex = 0;
        bool spawnAsStation = false;
        Vector2 spawnSelectOrigin;
        /// <summary>
        /// Positions of lead markers drawn by Draw while the UI is shown. Init creates the list and
        /// Shutdown drops it, so Draw needs Init to have run first.
        /// </summary>
        List<Vector2> leads;
        Vector2 leadOrigin;
        float avgBulletSpeed;
        float maxShotRange;
        float mapScale = 3.0f / 1000.0f;
        /// <summary>
        /// spawnTimer accumulates elapsed time. When it passes nextSpawn, simulateCombat resets it
        /// to 0 and spawns a new ship, so any overshoot is discarded rather than carried over.
        /// </summary>
        float spawnTimer = 60;
        float nextSpawn = 60;
        /// <summary>
        /// Values passed to netAiSpawn. Each spawn picks one uniformly; the 23 entries are
        /// distinct, so each has a 1 in 23 chance.
        /// </summary>
        int[] spawnPool = new int[]{33,34,38,39,52,44,64,60,63,62,61,35,36,37,54,55,53,65,45,46,47,48,66};
        FireType selectedMode = FireType.none;
        //turret code//
        Rectangle turretAimArc;
        /// <summary>
        /// Origin at the bottom centre of the 2 by 1600 aim line, so a rotated line pivots around
        /// its base.
        /// </summary>
        Vector2 turretAimArcOrig;
        Color turretAimColor; 
        Vector2 turretStatusOrigin;
        Vector2 turretBarOrigin;
        Rectangle turretBarSource;
        const int turretBarWidth = 12;
        Color turretBarColor;
        /// <summary>
        /// Scale applied to map icons, cargo pods, dock spots, corpses and the sensor label in the
        /// world-space batches of Draw.
        /// </summary>
        float constantScale;
        ScaleBox distanceBox;
        Vector2 distBoxTextOffset;
        /// <summary>
        /// The budget and speed boxes sit 5 px left of and 3 px above their text positions, as set
        /// in positionThings.
        /// </summary>
        ScaleBox budgetBox;
        ScaleBox speedBox;
        Vector2 budgetPos;
        Vector2 speedPos;
        //target icons//
        Vector2 debuffBracket = Vector2.Zero;
        Vector2 buffBracket = Vector2.Zero;
        /// <summary>
        /// Tooltip holding six small stats added in the constructor. Each field keeps a typed
        /// reference to its stat so its text can be changed without looking it up.
        /// </summary>
        ToolTip debugTip;
        TipStatSmall factionTip;
        TipStatSmall cosmTip;
        TipStatSmall crewTip;
        TipStatSmall crewCountTip;
        TipStatSmall aliveTip;
        TipStatSmall watchedTip;
        //Dash bar.

        bool boostCharging;
        Vector2 boostGagePos;
        Vector2 boostBarPos;
        Rectangle boostBarScaler;
        //zoom
        float scrollSpot;
        float scrollRate = 0;
        bool isNavConsole;
        /// <summary>
        /// Camera height limits. The bottom-strip zoom in updateInput spans minScale to maxScale /
        /// 5, which is 500 to 24000.
        /// </summary>
        float minScale, maxScale, scrollFactor;
        /// <summary>
        /// The camera looks straight down -Z at cameraTarget, which shares its XY and has Z set to
        /// 0.
        /// </summary>
        Vector3 cameraPos, cameraTarget;
        Matrix view, project;
        float aspectRatio;
        /// <summary>
        /// The Z = 0 plane that ships live on. The cursor ray is intersected with it to find the
        /// mouse's world position.
        /// </summary>
        Plane shipPlane;
        //lighting
        Vector3 lightDirection;

        /// <summary>
        /// Screen-sized targets made in positionThings. Their roles shift during drawPasses:
        /// diffuseRT first holds albedo and then the combined image, and lightRT first holds light
        /// and then the final image. backdrop is filled by BACKDROP.draw rather than created here.
        /// </summary>
        RenderTarget2D diffuseRT;
        RenderTarget2D normalRT;
        RenderTarget2D emissionRT;
        RenderTarget2D depthRT;
        RenderTarget2D lightRT;
        RenderTarget2D shieldsRT;
        RenderTarget2D arcsRT;
        RenderTarget2D backdrop;
        RenderTarget2D occlusion;
        /// <summary>
        /// Time value passed to the base material. It grows by 200 per unit of elapsed time while
        /// the window is active and wraps to 0 past 90000, about every 450 units.
        /// </summary>
        float damageGlowPulse;

        ArcBatch arcBatch;
        QuadBatch quadBatch;

        //Core UI bits.
        Vector2 speedUnderPos;
        Vector2 scoopGlowPos;
        Vector2 travelGlowPos;
        Vector2 dockingGlowPos;
        Vector2 speedTextPos;
        Vector2 speedLabelPos;
        Vector2 buffsStart;
        Vector2 debuffsStart;
        BendySpeedBar speedo;
        BendyEngineBar engineBar;
        EngineEnergyReader engineReader;
        Clickable dockNow;
        Clickable undock;
        Clickable docking;
        Clickable travel;
        Clickable scoopClicker;
        /// <summary>
        /// Five hotbar widgets built in the constructor. drawUI shows one or two system brackets
        /// depending on how many are visible.
        /// </summary>
        ShipSpellWidget[] hotBar;
        /// <summary>
        /// One rectangle per entry of PLAYER.currentShip.status, in the same order. drawUI indexes
        /// it in step with that list, so placeStatusIcons must rebuild it whenever the list
        /// changes.
        /// </summary>
        List<Rectangle> status;

        Vector2 systemBracket1;
        Vector2 systemBracket2;

        /// <summary>
        /// Rebuilt by positionThings and resize. stationInfo is placed at this minimap's
        /// dropDownSpot.
        /// </summary>
        MiniMap minimap;
        StationInfoRollout stationInfo;

        /// <summary>
        /// Opacity factor for the sensor overlay in Draw. At 0 the overlay and its label are
        /// skipped entirely.
        /// </summary>
        float sensorPer = 0;
        float sensorTimer = 0;
        bool sensorAnim = false;
        /// <summary>
        /// When true, Draw bids an orange point light into LIGHTBAG at the world mouse position, 25
        /// units above the plane.
        /// </summary>
        bool testGlow = false;
        /// <summary>
        /// Sizes of the current debuff and buff rows, counted by placeStatusIcons. drawUI draws
        /// each row's bracket only when its count is above zero.
        /// </summary>
        int debuffCount;
        int buffCount;
        //methods
        public CombatDebugScreen(GraphicsDevice device, String name)
            : base(device, name)
        {
            // The budget and speed boxes share ScaleBoxes pieces 3 to 5, while the distance box
            // uses pieces 0 to 2. Widths are in pixels.
            budgetBox = new ScaleBox(SCREEN_MANAGER.ScaleBoxes[3],SCREEN_MANAGER.ScaleBoxes[4],SCREEN_MANAGER.ScaleBoxes[5]);
            budgetBox.width = 224;
            speedBox = new ScaleBox(SCREEN_MANAGER.ScaleBoxes[3], SCREEN_MANAGER.ScaleBoxes[4], SCREEN_MANAGER.ScaleBoxes[5]);
            speedBox.width = 120;
            distBoxTextOffset = new Vector2(7,0);
            distanceBox = new ScaleBox(SCREEN_MANAGER.ScaleBoxes[0],SCREEN_MANAGER.ScaleBoxes[1],SCREEN_MANAGER.ScaleBoxes[2]);
            turretBarColor = new Color(206, 253, 255, 255);
            turretStatusOrigin = new Vector2(23, 15);
            // The turret status bar is a 12 by 3 strip. Its origin and the status origin are pixel
            // offsets within the turret icon.
            turretBarSource = new Rectangle(0, 0, turretBarWidth, 3);
            turretBarOrigin = new Vector2(20, 12);
            turretAimArc = new Rectangle(0, 0, 2, 1600);
            turretAimArcOrig = new Vector2(1, 1600);
            turretAimColor = new Color(255, 255, 255, 45);
            // The cursor sprite is 68 by 34, and its origin (34, 17) is its centre.
            mouseOrigin = new Vector2(34, 17);
            mouseSource = new Rectangle(0, 0, 68, 34);
            leadOrigin = new Vector2(11.5f, 11.5f);
            cameraPos = new Vector3(0, 0, 250);
            // Latency text is anchored 300 px from the right edge. resize recomputes it.
            latencyPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width - 300, 0);
            minScale = 500;
            maxScale = 120000;
            scrollFactor = 0.00065f;
            junkCounter = 0;
            viewableArea = new Rectangle();

            // Each stat starts with the placeholder text "null" until a value is written into it.
            debugTip = new ToolTip();
            factionTip = debugTip.addStat("Faction", "null", false) as TipStatSmall;
            cosmTip = debugTip.addStat("Cosm", "null", false) as TipStatSmall;
            crewTip = debugTip.addStat("Crew", "null", false) as TipStatSmall;
            crewCountTip = debugTip.addStat("Living Crew", "null", false) as TipStatSmall;
            aliveTip = debugTip.addStat("Alive", "null", false) as TipStatSmall;
            watchedTip = debugTip.addStat("Watched", "null", false) as TipStatSmall;


            arcBatch = new ArcBatch(device);
            quadBatch = new QuadBatch(device);
            speedo = new BendySpeedBar();
            engineBar = new BendyEngineBar();
            // The hotbar has five slots. Each widget is created here and only positioned or shown
            // later.
            hotBar = new ShipSpellWidget[5];
            for(int i = 0;i < 5;i++)
            {
                hotBar[i] = new ShipSpellWidget();
            }
            status = new List<Rectangle>();
             
        }
        /// <summary>
        /// Resets the spawn timers, creates a first ship, builds the layout and render targets
        /// through positionThings, scatters debris, and snapshots input. The order matters: the
        /// spawn needs PLAYER.currentSession, and the debris needs the ship the spawn assigns.
        /// </summary>
        public override bool Init()
        {
            spawnTimer = 60;
            nextSpawn = 60;
            // Sets PLAYER.currentShip before anything reads it. It dereferences the session's
            // spawn result, so a session must already exist.
            spawnSelectRandom();

            //store the largest value this box is likely to internal.. for string building
            distanceBox.width = (int)SCREEN_MANAGER.LCDFont.MeasureString("20000 M").X;
            // Recreated on every Init because Shutdown sets it to null and Draw iterates it.
            leads = new List<Vector2>();
            selectedMode = FireType.none;

            // Must be read before positionThings, which does nothing unless both sizes are
            // positive.
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;

            // Zero width with the full height of the bar art, so the boost bar starts fully
            // clipped.
            boostBarScaler = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[88].Height);
            //save the viewpoint and make the camera
            shipPlane = new Plane(new Vector3(0,0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0));
            cameraPos.Z = 1500;
            // Matching scrollSpot to the camera height means the zoom easing in Update starts
            // idle.
            scrollSpot = cameraPos.Z;
            // A fresh console in group 0. drawArcs only renders while a console exists.
            PLAYER.currentConsole = new Console();
            PLAYER.currentConsole.group = 0;
            positionThings();
            damageGlowPulse = 0.0f;
            // undock is created inside positionThings, so it can only be hidden after that call.
            undock.visible = false;
            returnToMenu = false;
            if (PLAYER.currentShip != null)
            {
                // Rejection sampling: draw inside a square of ±9000 around the ship and retry
                // until the point is within the 9000 radius. Each try succeeds about 78.5% of the
                // time (π/4).
                for (int i = 0; i < junk.Count(); i++)
                {
                    junk[i] = new Vector3(PLAYER.currentShip.position.X + RANDOM.Next(-9000, 9000), PLAYER.currentShip.position.Y + RANDOM.Next(-9000, 9000), RANDOM.Next(-400, 400));
                    while (Vector2.Distance(new Vector2(junk[i].X, junk[i].Y), PLAYER.currentShip.position) > 9000)
                    {
                        junk[i] = new Vector3(PLAYER.currentShip.position.X + RANDOM.Next(-9000, 9000), PLAYER.currentShip.position.Y + RANDOM.Next(-9000, 9000), RANDOM.Next(-400, 400));
                    }
                }
            }
            // Centred 200 by 60 panel with a border inset by 2 px. On an 800 by 600 screen this
            // gives (300, 266, 200, 60) and (302, 268, 196, 56).
            quitBackground = new Rectangle(screenWidth / 2 - 100, screenHeight / 2 - 34, 200, 60);
            quitBackground2 = new Rectangle(screenWidth / 2 - 98, screenHeight / 2 - 32, 196, 56);

            screenRect = new Rectangle(0, 0, screenWidth, screenHeight);
            // Snapshotting input here keeps the first updateInput from seeing a key held before
            // Init as a fresh release.
            oldState = Keyboard.GetState();
            oldMouse = Mouse.GetState();
            return base.Init();
        }
        /// <summary>
        /// Lays out the HUD from screenWidth and screenHeight, rebuilds the minimap, buttons and
        /// clickables, pushes the screen size to the shaders, and reallocates every render target
        /// at that size. It runs from Init and resize, and it skips everything when either
        /// dimension is zero.
        /// </summary>
        void positionThings()
        {

            if (screenWidth > 0 && screenHeight > 0)
            {
                screenCenter = new Vector2(screenWidth / 2, screenHeight / 2);

                budgetPos = new Vector2(screenCenter.X - 280, SCREEN_MANAGER.Device.Viewport.Height - 35);
                budgetBox.position = new Vector2(screenCenter.X - 285, SCREEN_MANAGER.Device.Viewport.Height - 38);

                speedPos = new Vector2(screenCenter.X + 61, SCREEN_MANAGER.Device.Viewport.Height - 35);
                speedBox.position = new Vector2(screenCenter.X + 56, SCREEN_MANAGER.Device.Viewport.Height - 38);

                boostGagePos = screenCenter;
                // Integer division places the gauge three eighths of the height below centre. At
                // 600 high that is 75 × 3 = 225 px, so Y = 525, and X is shifted left by half the
                // gauge art.
                boostGagePos.Y += 3 * (screenHeight / 8);
                boostGagePos.X -= SCREEN_MANAGER.MenuArt[87].Width / 2;
                boostBarPos = boostGagePos;
                // New instances on each layout pass, so any state held by the old minimap or
                // station rollout is lost on resize.
                minimap = new MiniMap();
                stationInfo = new StationInfoRollout();
                stationInfo.position = minimap.dropDownSpot;

                // Anchors the speed panel art to the bottom-right corner. The glow, label and text
                // positions below are fixed offsets from it.
                speedUnderPos = new Vector2(screenWidth - SCREEN_MANAGER.MenuArt[99].Width,screenHeight - SCREEN_MANAGER.MenuArt[99].Height);
                scoopGlowPos = speedUnderPos;
                scoopGlowPos.X += 79;
                scoopGlowPos.Y += 3;
                travelGlowPos = speedUnderPos;
                travelGlowPos.X -= 5;
                travelGlowPos.Y += 14;
                dockingGlowPos = speedUnderPos;
                dockingGlowPos.X -= 5;
                dockingGlowPos.Y += 36;
                speedLabelPos = speedUnderPos;
                speedLabelPos.X += 120;
                speedLabelPos.Y += 28;
                speedTextPos = speedUnderPos;
                speedTextPos.X += 100;
                speedTextPos.Y += 32;

                // The speedometer sits 5 px in from the right and 17 px up from the bottom,
                // measured against the size of MenuArt[100].
                speedo.position = new Vector2(screenWidth - SCREEN_MANAGER.MenuArt[100].Width - 5, screenHeight - SCREEN_MANAGER.MenuArt[100].Height - 17);

                engineBar.position = speedUnderPos;
                engineBar.position.X += 10;
                engineBar.position.Y += 9;

                docking = new Clickable();
                // The region starts 5 px right and 4 px down from the glow: speedUnderPos + (-5,
                // 36) + (5, 4), which is speedUnderPos + (0, 40). travel works out to
                // speedUnderPos + (0, 18).
                docking.region = new Rectangle((int)dockingGlowPos.X + 5, (int)dockingGlowPos.Y + 4, 80, 21);

                travel = new Clickable();
                travel.region = new Rectangle((int)travelGlowPos.X + 5, (int)travelGlowPos.Y + 4, 80, 21);

                scoopClicker = new Clickable();
                // The scoop click area has the same top-left as the scoop glow and a fixed 58 by
                // 22 size.
                scoopClicker.region = new Rectangle((int)scoopGlowPos.X, (int)scoopGlowPos.Y, 58, 22);

                if (PLAYER.currentGame != null)
                {
                    // The team panel is pinned to the right edge at Y = 300 when a game is loaded.
                    PLAYER.currentGame.team.position = new Vector2(screenWidth, 300);
                }

                save = new AnimatedButton("Save game", Vector2.Zero, 0, false);
                save.width = 80;
                // Save sits 43 px above the screen centre and quit 7 px below it. Each is centred
                // with its region width, read after the width has been set.
                save.position = new Vector2(screenCenter.X - save.region.Width / 2, screenCenter.Y - 18 - 25);
                quit = new AnimatedButton("Save + exit", Vector2.Zero, 0, true);
                quit.width = 80;
                quit.position = new Vector2(screenCenter.X - quit.region.Width / 2, screenCenter.Y - 18 + 25);

                // DOCK and UNDOCK share one spot, 53 px left of centre and 72 px above the bottom.
                // Each appends the tip text of its key binding, and Init hides undock.
                dockNow = new ButtonRev2("DOCK" + CONFIG.keyBindings[18].tip, new Vector2(screenCenter.X - 53, screenHeight - 72), (Byte)1, 61);
                undock = new ButtonRev2("UNDOCK" + CONFIG.keyBindings[17].tip, new Vector2(screenCenter.X - 53, screenHeight - 72), (Byte)2, 61);
                //position the icons/spells
                int lastIndex = -1;
                // The icon anchor is 2.5 hotbar-icon widths left of centre and 24 px above the
                // bottom edge.
                Vector2 spot = screenCenter;
                spot.X -= (int)(SCREEN_MANAGER.MenuArt[108].Width * 2.5f);
                spot.Y = screenHeight - 24;
                // The first system bracket sits half an icon width plus 3 px left of the anchor
                // and half an icon height plus 10 px above it.
                systemBracket1 = spot;
                systemBracket1.X -= SCREEN_MANAGER.MenuArt[108].Width / 2;
                systemBracket1.X -= 3;
                systemBracket1.Y -= SCREEN_MANAGER.MenuArt[108].Height / 2;
                systemBracket1.Y -= 10;
                if (lastIndex == -1)
                {
                    // The debuff row begins half an icon width plus 5 px left of the anchor and
                    // grows leftward. The buff row begins half a width plus 7 px right and grows
                    // rightward. Both sit 4 px lower than the anchor.
                    debuffsStart = spot;
                    buffsStart = spot;
                    debuffsStart.X -= SCREEN_MANAGER.MenuArt[108].Width / 2;
                    debuffsStart.X -= 5;
                    debuffsStart.Y += 4;
                    buffsStart.X += SCREEN_MANAGER.MenuArt[108].Width / 2;
                    buffsStart.X += 7;
                    buffsStart.Y += 4;
                }
                else
                {
                    debuffsStart = hotBar[0].position;
                    buffsStart = hotBar[lastIndex].position;
                    debuffsStart.X -= SCREEN_MANAGER.MenuArt[108].Width / 2;
                    debuffsStart.X -= 5;
                    debuffsStart.Y += 4;
                    buffsStart.X += SCREEN_MANAGER.MenuArt[108].Width / 2;
                    buffsStart.X += 7;
                    buffsStart.Y += 4;

                    systemBracket2 = hotBar[lastIndex].position;
                    systemBracket2.X += SCREEN_MANAGER.MenuArt[108].Width / 2;
                    systemBracket2.X -= SCREEN_MANAGER.MenuArt[106].Width;
                    systemBracket2.X += 3;
                    systemBracket2.Y -= SCREEN_MANAGER.MenuArt[108].Height / 2;
                    systemBracket2.Y -= 10;
                }

                // Used by the projection matrix and by the width of viewableArea.
                aspectRatio = (float)SCREEN_MANAGER.Device.Viewport.Width / SCREEN_MANAGER.Device.Viewport.Height;
                // The full screen size, in pixels, goes into the viewport parameter of each effect
                // here, so they must be updated whenever the size changes.
                Vector2 vecHalf = new Vector2(screenWidth, screenHeight);
                SCREEN_MANAGER.lights.Parameters["viewport"].SetValue(vecHalf);
                SCREEN_MANAGER.depthTest.Parameters["viewport"].SetValue(vecHalf);
                SCREEN_MANAGER.shields.Parameters["viewport"].SetValue(vecHalf);
                SCREEN_MANAGER.arcShader.Parameters["viewport"].SetValue(vecHalf);
                SCREEN_MANAGER.reflections.Parameters["viewport"].SetValue(vecHalf);
                SCREEN_MANAGER.spriteBasicViewport.SetValue(vecHalf);
                //RENDERTARGET SET
                PresentationParameters pp = SCREEN_MANAGER.Device.PresentationParameters;
                // The back-buffer format is read and then replaced with HalfVector4 for the
                // diffuse, emission, light and shield targets. Normals and arcs use Color, and
                // depth uses Vector4.
                SurfaceFormat sformat = pp.BackBufferFormat;
                sformat = SurfaceFormat.HalfVector4;

                // Old targets are released before new ones are allocated, since this method runs
                // again on every resize.
                disposeTargets();

                // Only diffuseRT uses PreserveContents, so its contents survive being unbound. The
                // other targets may come back undefined each time they are set again, which is why
                // every pass clears them first.
                diffuseRT = new RenderTarget2D(
                    SCREEN_MANAGER.Device, screenWidth, screenHeight, false,
                    sformat, DepthFormat.None, pp.MultiSampleCount,
                    RenderTargetUsage.PreserveContents);
                normalRT = new RenderTarget2D(
                    SCREEN_MANAGER.Device, screenWidth, screenHeight, false,
                    SurfaceFormat.Color, DepthFormat.None, pp.MultiSampleCount,
                    RenderTargetUsage.DiscardContents);
                emissionRT = new RenderTarget2D(
                    SCREEN_MANAGER.Device, screenWidth, screenHeight, false,
                    sformat, DepthFormat.None, pp.MultiSampleCount,
                    RenderTargetUsage.DiscardContents);
                depthRT = new RenderTarget2D(
                    SCREEN_MANAGER.Device, screenWidth, screenHeight, false,
                    SurfaceFormat.Vector4, DepthFormat.None, pp.MultiSampleCount,
                    RenderTargetUsage.DiscardContents);
                lightRT = new RenderTarget2D(
                    SCREEN_MANAGER.Device, screenWidth, screenHeight, false,
                    sformat, DepthFormat.None, pp.MultiSampleCount,
                    RenderTargetUsage.DiscardContents);
                shieldsRT = new RenderTarget2D(
                    SCREEN_MANAGER.Device, screenWidth, screenHeight, false,
                    sformat, DepthFormat.None, pp.MultiSampleCount,
                    RenderTargetUsage.DiscardContents);
                arcsRT = new RenderTarget2D(
                    SCREEN_MANAGER.Device, screenWidth, screenHeight, false,
                    SurfaceFormat.Color, DepthFormat.None, pp.MultiSampleCount,
                    RenderTargetUsage.DiscardContents);
            }
        }
        /// <summary>
        /// Rebuilds the status rectangles in the ship's status order, using 13 px icons on a 15 px
        /// pitch. A debuff is counted before it is offset, so the first one lands 15 px left of
        /// debuffsStart; a buff is offset before it is counted, so the first lands exactly at
        /// buffsStart. With debuffsStart.X = 400, two debuffs land at X 385 and 370, and the
        /// bracket at 367.
        /// </summary>
        void placeStatusIcons() 
        {
            status.Clear();
            debuffCount = 0;
            buffCount = 0;
            foreach (StatusEffect se in PLAYER.currentShip.status)
            {
                if (se.isDebuff)
                {
                    debuffCount++;
                    Vector2 spot = debuffsStart;
                    spot.X -= 15*debuffCount;
                    Rectangle reg = new Rectangle((int)spot.X,(int)spot.Y,13,13);
                    status.Add(reg);

                    // Each pass overwrites the bracket, so it ends up beside the last icon in the
                    // row.
                    debuffBracket = spot;
                    debuffBracket.X -= 3;
                    debuffBracket.Y -= 3;
                }
                else
                {
                    Vector2 spot = buffsStart;
                    spot.X += 15 * buffCount;
                    Rectangle reg = new Rectangle((int)spot.X, (int)spot.Y, 13, 13);
                    status.Add(reg);
                    buffCount++;

                    buffBracket = spot;
                    buffBracket.X += 11;
                    buffBracket.Y -= 3;
                }
            }
        }
        /// <summary>
        /// All seven targets are created together in positionThings, so checking diffuseRT alone
        /// shows whether the set exists.
        /// </summary>
        void disposeTargets()
        {
            if (diffuseRT != null)
            {
                diffuseRT.Dispose();
                normalRT.Dispose();
                emissionRT.Dispose();
                depthRT.Dispose();
                lightRT.Dispose();
                shieldsRT.Dispose();
                arcsRT.Dispose();
            }
        }
        /// <summary>
        /// Clears the debug text, shows the mouse again, and releases the lead list and render
        /// targets. Draw depends on both, so the screen must go through Init before it draws again.
        /// </summary>
        public override void Shutdown()
        {
            SCREEN_MANAGER.debug1 = "";
            SCREEN_MANAGER.game.IsMouseVisible = true;
            leads = null;
            disposeTargets();

        }
        /// <summary>
        /// Leaves for the menu when there is no session, when the session is ending, or when
        /// returnToMenu is set, and then does nothing else that frame. Otherwise the simulation
        /// runs first, then input and camera, zoom easing, lighting and debris.
        /// </summary>
        public override void Update(float elapsed)
        {
            if (PLAYER.currentSession == null || returnToMenu || PLAYER.sessionEnding)
            {
                SCREEN_MANAGER.goto_screen("menu");
            }
            else
            {
                PLAYER.currentWorld.update(elapsed);
                PLAYER.currentSession.update(elapsed);
                simulateCombat(elapsed);

                // Input, and with it the view matrix, is only refreshed while the window has focus
                // and no dialogue is open. Otherwise the camera keeps its last matrices.
                if (Game1.instance.IsActive == true)
                {
                    if (SCREEN_MANAGER.dialogue == null)
                    {
                        updateInput(elapsed);
                    }
                    PARTICLE.setCamera(view);
                    damageGlowPulse += (elapsed*200);
                    if (damageGlowPulse > 90000)
                    {
                        damageGlowPulse = 0;
                    }
                }
                // Moves the camera by one step of scrollRate × elapsed, snapping to scrollSpot
                // once the remaining gap is no larger than a step. For example, a gap of 1500 at
                // rate 2000 with elapsed 0.5 moves 1000, then snaps. With scrollRate at 0 the step
                // is zero, so a height set directly by the bottom-strip zoom stays put.
                if (scrollSpot != cameraPos.Z)
                {
                    float increment = scrollRate * elapsed;
                    if (Math.Abs(scrollSpot - cameraPos.Z) > Math.Abs(increment))
                    {
                        cameraPos.Z += increment;
                    }
                    else
                    {
                        cameraPos.Z = scrollSpot;
                    }
                }
                SOUND.placeEar(cameraPos);
                quit.update(elapsed);
                save.update(elapsed);
                // The light points along the grid offset to the nearest star, scaled by 200000,
                // with a fixed Z of 100000. A star one cell east gives (200000, 0, 100000), which
                // normalises to about (0.894, 0, 0.447).
                lightDirection = Vector3.Normalize(new Vector3((PLAYER.currentSession.nearStarX - PLAYER.currentSession.grid.X) * 200000, (PLAYER.currentSession.nearStarY - PLAYER.currentSession.grid.Y) * 200000, 100000));

                updateJunk();

                // The backdrop is told the camera position and grid after the camera has moved,
                // ready for this frame's BACKDROP.draw.
                BACKDROP.reportPosition(cameraPos, PLAYER.currentSession.grid);

                base.Update(elapsed);
            }

        }
        /// <summary>
        /// Spawns a new ship once spawnTimer passes nextSpawn, then restarts the count at 0.
        /// </summary>
        void simulateCombat(float elapsed)
        {
            spawnTimer += elapsed;
            if (spawnTimer > nextSpawn)
            {
                spawnTimer = 0;
                spawnSelectRandom();
            }
        }
        /// <summary>
        /// Spawns one random pool entry through the session, passing a random value below 60000 as
        /// the second argument. It offsets the ship up to ±1500 on each axis from the last world
        /// mouse position and hands it to PLAYER.currentShip. The result is dereferenced directly,
        /// so netAiSpawn must return a ship.
        /// </summary>
        void spawnSelectRandom()
        {
            int choice = spawnPool[RANDOM.Next(spawnPool.Length)];
            spawned = PLAYER.currentSession.netAiSpawn(choice, (ulong)RANDOM.Next(60000));
            spawned.position = mousePos;
            spawned.position.X += (float)(RANDOM.NextDouble() * 3000) - 1500.0f;
            spawned.position.Y += (float)(RANDOM.NextDouble() * 3000) - 1500.0f;
            // The new ship replaces the previous current ship. The debris, icons and scan-range
            // checks then centre on it.
            PLAYER.currentShip = spawned;
            spawned = null;
        }
        /// <summary>
        /// Moves any debris point more than 9000 units from the current ship onto the 9000 circle
        /// around the ship at a random angle, keeping its Z. For example, a ship at the origin and
        /// an angle of π/2 give (0, 9000). This keeps the debris field a disc that travels with the
        /// ship.
        /// </summary>
        public void updateJunk()
        {
            for (int i = 0; i < junk.Length; i++)
            {
                    if (Vector2.Distance(new Vector2(junk[i].X, junk[i].Y), PLAYER.currentShip.position) > 9000)
                    {
                        double rads = RANDOM.NextDouble() * MathHelper.TwoPi;
                        junk[i].X = PLAYER.currentShip.position.X + (float)Math.Cos(rads) * 9000;
                        junk[i].Y = PLAYER.currentShip.position.Y + (float)Math.Sin(rads) * 9000;
                    }
                }
        }
        /// <summary>
        /// Reads keyboard and mouse, fires actions on release edges and on mouse hot corners,
        /// rebuilds the camera matrices and viewableArea, finds the cursor's world position on the
        /// Z = 0 plane, and picks the hovered ship to track. It stores this frame's input last.
        /// </summary>
        public void updateInput(float elapsed)
        {
            KeyboardState newState = Keyboard.GetState();
            MouseState newMouse = Mouse.GetState();
            Rectangle mouseRect = new Rectangle(newMouse.X, newMouse.Y, 1, 1);
            Keys[] coolKeys = newState.GetPressedKeys();
            // Alt+Enter toggles full screen when the combination is released, meaning Enter with
            // Alt was down last frame and is not down together now.
            if ((newState.IsKeyDown(Keys.Enter) && (newState.IsKeyDown(Keys.LeftAlt) || newState.IsKeyDown(Keys.RightAlt))) == false)
            {
                if (oldState.IsKeyDown(Keys.Enter))
                {
                    if (oldState.IsKeyDown(Keys.LeftAlt) || oldState.IsKeyDown(Keys.RightAlt))
                    {
                        CONFIG.toggleFullScreen();
                    }
                }

            }
            if (newState.IsKeyDown(Keys.Escape) == false)
            {
                if (oldState.IsKeyDown(Keys.Escape) == true)
                {
                    SCREEN_MANAGER.push_screen("pause");
                }
            }
            if (newState.IsKeyDown(Keys.S) == false)
            {
                if (oldState.IsKeyDown(Keys.S) == true)
                {
                    // Releasing S sets the sound volume to 0.0001 rather than 0.
                    SOUND.setVolume(0.0001f);
                }
            }
            if(newState.IsKeyDown(Keys.Space) == false && oldState.IsKeyDown(Keys.Space))
            {
                spawnSelectRandom();
            }
            // The mouse hot corners are checked every frame rather than on an edge. The top-left
            // 50 px square leaves for the menu.
            if (newMouse.Position.X < 50 && newMouse.Position.Y < 50)
            {
                SCREEN_MANAGER.goto_screen("menu");
            }
            if (newMouse.Position.X > SCREEN_MANAGER.Device.Viewport.Width - 50)
            {
                if (newMouse.Position.Y > SCREEN_MANAGER.Device.Viewport.Height - 50)
                {
                    // Hovering the bottom-right corner spawns a ship and recentres the cursor, so
                    // the spawn does not repeat on the next frame.
                    spawnSelectRandom();
                    Mouse.SetPosition(SCREEN_MANAGER.Device.Viewport.Width / 2, SCREEN_MANAGER.Device.Viewport.Height / 2);
                }
            }
            if (newMouse.Position.X > SCREEN_MANAGER.Device.Viewport.Width - 50 && newMouse.Position.Y < 50)
            {
                // Hovering the top-right corner stops tracking, which sends the camera back to the
                // origin, and recentres the cursor.
                tracked = null;
                Mouse.SetPosition(SCREEN_MANAGER.Device.Viewport.Width / 2, SCREEN_MANAGER.Device.Viewport.Height / 2);
            }
            if (newMouse.Position.Y > SCREEN_MANAGER.Device.Viewport.Height - 50)
            {
                //cinemachine!  Don't zoom out too far.
                float percent = (float)(newMouse.Position.X) / SCREEN_MANAGER.Device.Viewport.Width;
                // The cursor's X in the bottom 50 px strip maps linearly to camera height from 500
                // to 24000. On an 800 px wide screen, X = 400 gives a height of 12250, and
                // Update's easing leaves that value alone while scrollRate is 0.
                cameraPos.Z = MathHelper.Lerp(minScale, (maxScale / 5), percent);
            }

            if (tracked != null)
            {
                magicSpot = tracked.position;
            }
            else
            {
                magicSpot = Vector2.Zero;
            }
           
            cameraPos.X = magicSpot.X;
            cameraPos.Y = magicSpot.Y;

            cameraPos.X = magicSpot.X;
            cameraPos.Y = magicSpot.Y;

            // The target is straight below the camera, and Vector3.Up is (0, 1, 0), so world +Y
            // appears as screen up.
            cameraTarget = cameraPos;
            cameraTarget.Z = 0;
            view = Matrix.CreateLookAt((cameraPos), cameraTarget, Vector3.Up);
            // 45 degree vertical field of view, with near and far planes at 1 and 1000000 to cover
            // the 500 to 120000 height range.
            project = Matrix.CreatePerspectiveFieldOfView(

                MathHelper.ToRadians(45),
                aspectRatio,
                1,
                1000000);

            //gets ship coordinates

            float rev = -(newMouse.Y - screenHeight);
            // rev flips the cursor Y as screenHeight − Y, so Y = 100 on a 600 px screen becomes
            // 500. Unprojecting at depth 0 and depth 1 gives two points on the ray through the
            // cursor.
            Vector3 nearsourcepos = new Vector3(newMouse.X, rev, 0.0f);
            Vector3 farsourcepos = new Vector3(newMouse.X, rev, 1.0f);
            Vector3 nearpoint = SCREEN_MANAGER.Device.Viewport.Unproject(nearsourcepos, project, view, Matrix.Identity);
            Vector3 farpoint = SCREEN_MANAGER.Device.Viewport.Unproject(farsourcepos, project, view, Matrix.Identity);
            Vector3 cameradirection = Vector3.Normalize(farpoint - nearpoint);
            Ray cameraRay = new Ray(nearpoint, cameradirection);
            // A null intersection, with the ray parallel to or pointing away from the plane, puts
            // the mouse at the origin.
            float? distance = cameraRay.Intersects(shipPlane);
            Vector3 checkVect = distance != null ? (cameraRay.Position + cameraRay.Direction * (float)distance) : Vector3.Zero;

            mousePos = new Vector2(checkVect.X, checkVect.Y);
            // Math.Tan(PiOver4) is 1, so the height is 2 × Z. At Z = 1500 that is 3000 units high
            // and 4000 wide at 4:3, centred on the camera's XY.
            viewableArea.Height = (int)(2.0f * cameraPos.Z * Math.Tan(MathHelper.PiOver4));
            viewableArea.Width = (int)(viewableArea.Height * (aspectRatio));
            viewableArea.X = (int)(cameraPos.X - (viewableArea.Width / 2));
            viewableArea.Y = (int)(cameraPos.Y - (viewableArea.Height / 2));

            // A degenerate ray can produce NaN coordinates. These are reset to the origin before
            // they reach the integer rectangle below.
            if(float.IsNaN(mousePos.X) || float.IsNaN(mousePos.Y))
            {
                mousePos.X = 0;
                mousePos.Y = 0;
            }
            // Hover picking runs only when the cursor is above the zoom strip and has moved since
            // last frame. The first ship in dictionary order whose box contains the 1 by 1 mouse
            // box becomes tracked, so a still cursor keeps the current choice.
            Rectangle mouseBox = new Rectangle((int)mousePos.X, (int)mousePos.Y, 1, 1);
            if (newMouse.Position.Y < SCREEN_MANAGER.Device.Viewport.Height - 50 &&
                newMouse.Position != oldMouse.Position)
            {
                foreach(Ship ship in PLAYER.currentSession.allShips.Values)
                {
                    if(mouseBox.Intersects(ship.bBox))
                    {
                        tracked = ship;
                        break;
                    }
                }
            }
            //store old values
            oldKeys = coolKeys;
            oldState = newState;
            oldMouse = newMouse;
        }
        /// <summary>
        /// Takes the new viewport size and reruns the layout, which also reallocates the render
        /// targets at the new size. It then rebuilds the quit panel and the screen rectangle as
        /// Init does.
        /// </summary>
        public override void resize()
        {
            latencyPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width - 300, 0);

            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;
            minimap = new MiniMap();
            positionThings();
            quitBackground = new Rectangle(screenWidth / 2 - 100, screenHeight / 2 - 34, 200, 60);
            quitBackground2 = new Rectangle(screenWidth / 2 - 98, screenHeight / 2 - 32, 196, 56);

            screenRect = new Rectangle(0, 0, screenWidth, screenHeight);
            base.resize();
        }
        /// <summary>
        /// Renders the backdrop, the deferred passes and the sprite layers in world space through
        /// spriteBasic, then post-processes lightRT and lays fog over the screen. The View and
        /// Projection set first come from the last updateInput, so the world-space batches follow
        /// the camera.
        /// </summary>
        public override void Draw(GameTime gameTime, SpriteBatch batch)
        {
            SCREEN_MANAGER.spriteBasic.Parameters["View"].SetValue(view);
            SCREEN_MANAGER.spriteBasic.Parameters["Projection"].SetValue(project);
            Vector4 glow = Vector4.Zero;
            // Fills backdrop as an out parameter. combinePasses later reads it as the background
            // texture.
            BACKDROP.draw(out backdrop,
                diffuseRT, depthRT, lightRT, shieldsRT, batch,
                PLAYER.currentSession.lightColor, PLAYER.currentSession.ambLightColor,
                PLAYER.currentSession.lightIntensity, lightDirection, ref glow);
            // Objects are drawn only when they share the current ship's grid cell.
            grid = PLAYER.currentShip.grid;
            foreach (Animation ani in PLAYER.currentSession.animations)
            {
                ani.bid();
            }
            // The test glow is bid before drawPasses so the point-light loop in drawLightMap can
            // see it. LIGHTBAG is reset later in this method, after that pass.
            if (testGlow)
            {
                LIGHTBAG.bid(new Vector3(mousePos, 25), new Color(255, 106, 25), new Vector2(2, 200));
            }
            drawPasses(batch);
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;

            SCREEN_MANAGER.spriteBasicIntensity.SetValue(1.0f);

            quadBatch.Begin(SCREEN_MANAGER.spriteBasic);
            // Debris is skipped while the current ship moves at speed 10000 or more.
            if (PLAYER.currentShip.velocity.Length() < 10000)
            {
                foreach (Vector3 vec in junk)
                {
                    quadBatch.Draw(SCREEN_MANAGER.GameArt[9], vec, Color.White, 0, 0.4f);
                }
            }
            quadBatch.End();

            // World-space sprites through spriteBasic with non-premultiplied alpha. Shards use
            // their fadeOut as alpha and are culled by grid and view.
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);
            Color shardColor = Color.White;

            foreach (Shard sh in PLAYER.currentSession.shards)
            {
                if (sh.grid == grid && sh.bBox.Intersects(viewableArea))
                {
                    shardColor.A = sh.fadeOut;
                    batch.Draw(sh.top, sh.position, null, shardColor, sh.rotationAngle, sh.artOrigin, 1, SpriteEffects.None, 0.4f);

                }
            }

            // Only missiles without a controller are drawn here, at quarter scale.
            foreach (Missile nile in PLAYER.currentSession.allMissiles)
            {
                if (nile.grid == grid && nile.controller == null)
                {
                    batch.Draw(nile.art, nile.position, null, Color.White, nile.rotationAngle, nile.artOrigin, 0.25f, SpriteEffects.None, 0f);
                }
            }
            foreach (Animation ani in PLAYER.currentSession.animations)
            {
                ani.drawUnder(batch);
            }

            if (selectingSpawn == true && spawned2 == null)
            {
                batch.Draw(PROGRESS.ShipProfiles[spawnSelectIndex].top, mousePos, null, Color.White, 0, spawnSelectOrigin, 1, SpriteEffects.None, 0f);
            }
            //main batch
            SCREEN_MANAGER.spriteBasicIntensity.SetValue(2.6f);
            // Bullets without an animation are drawn only on the current grid. Animated bullets
            // are drawn whenever their animation asks for it, with no grid check, at 2.6
            // intensity.
            foreach (Bullet bull in PLAYER.currentSession.myBullets)
            {
                if (bull.anim == null && bull.grid == grid)
                {
                    batch.Draw(bull.art, bull.position, null, Color.White, bull.rotationAngle, bull.artOrigin, bull.scale, SpriteEffects.None, 0f);
                }
                else
                {
                    if (bull.anim != null && bull.anim.showBullet == true)
                    {
                        batch.Draw(bull.art, bull.position, null, Color.White, bull.rotationAngle, bull.artOrigin, bull.scale, SpriteEffects.None, 0f);
                    }
                }
            }

            batch.End();

            SCREEN_MANAGER.spriteBasicIntensity.SetValue(1.4f);
            // Second layer: additive animation effects at 1.4 intensity. The normal blend layer
            // follows it at intensity 1.
            batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);
            //additive animation blend
            foreach (Animation ani in PLAYER.currentSession.animations)
            {
                ani.drawAdd(batch);
            }
            batch.End();
            SCREEN_MANAGER.spriteBasicIntensity.SetValue(1.0f);
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);

            foreach (Animation ani in PLAYER.currentSession.animations)
            {
                ani.draw(batch);
            }

            foreach (Crew human in PLAYER.currentSession.corpses)
            {
                human.drawExternal(batch, constantScale);
            }
            batch.End();

            // The sensor overlay stretches depthRT, using the sensor technique, over two squares
            // centred on the ship. The sensorRangeVisual square is drawn at 4 × sensorPer and the
            // scanRange square at 0.4 × sensorPer. The label sits at the ring's right edge.
            if (sensorPer != 0)
            {
                batch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, SCREEN_MANAGER.spriteBasic);
                batch.DrawString(SCREEN_MANAGER.FFMed, (sensorRangeVisual / 2000) + "km", new Vector2(PLAYER.currentShip.position.X + sensorRangeVisual, PLAYER.currentShip.position.Y), new Color(110, 125, 130) * sensorPer, 0.0f, Vector2.Zero, constantScale, SpriteEffects.None, 0.5f);
                batch.End();

                batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, SCREEN_MANAGER.spriteBasic);
                SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicSensor;
                sensorReach = new Rectangle((int)(PLAYER.currentShip.position.X - sensorRangeVisual), (int)(PLAYER.currentShip.position.Y - sensorRangeVisual), (int)sensorRangeVisual * 2, (int)sensorRangeVisual * 2);
                batch.Draw(depthRT, sensorReach, null, Color.White * sensorPer * 4, 0.0f, Vector2.Zero, SpriteEffects.None, 0f);
                sensorReach = new Rectangle((int)(PLAYER.currentShip.position.X - PLAYER.currentShip.scanRange), (int)(PLAYER.currentShip.position.Y - PLAYER.currentShip.scanRange), (int)PLAYER.currentShip.scanRange * 2, (int)PLAYER.currentShip.scanRange * 2);
                batch.Draw(depthRT, sensorReach, null, Color.White * sensorPer * .4f, 0.0f, Vector2.Zero, SpriteEffects.None, 0f);
                batch.End();
            }

            //foreground stuff goes here.

            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicPixel;
            // The technique goes back to pixel before the particles. postProcessing then presents
            // lightRT, which applyToScreen left holding the finished lit image.
            PARTICLE.drawSet(1);
            SCREEN_MANAGER.postProcessing.Draw(lightRT, null);

            //UI is here.
            LIGHTBAG.reset();
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);
            // Lead markers appear only while the UI is shown. Cargo pods are drawn at half of
            // constantScale either way.
            if (SCREEN_MANAGER.showUI)
            {
                foreach (Vector2 lead in leads)
                {
                    batch.Draw(SCREEN_MANAGER.GameArt[43], lead, null, Color.White, 0, leadOrigin, 1, SpriteEffects.None, 0F);
                }
            }
            foreach (CargoPod cargo in PLAYER.currentSession.cargo)
            {
                batch.Draw(SCREEN_MANAGER.GameArt[106], cargo.position, null, Color.White, 0, UNavigation.cargoOffset,
                    constantScale / 2, SpriteEffects.None, 0.30f);
            }
            // Map icons appear only once the camera is higher than 4000, and only for ships in
            // view, on the grid and within the current ship's scan range.
            if (cameraPos.Z > 4000)
            {
                foreach (Ship ship in PLAYER.currentSession.allShips.Values)
                {
                    if (ship.grid == grid && ship.bBox.Intersects(viewableArea) && Vector2.Distance(ship.position, PLAYER.currentShip.position) <= PLAYER.currentShip.scanRange)
                    {

                        if (ship.faction != CONFIG.deadShipFaction)
                        {
                            // Mass thresholds choose the icon: up to 700 gives 0, above 700 gives
                            // 1, above 2400 (or 10000) gives 2, and above 40000 gives 3. A mass of
                            // 5000 therefore gives icon 2.
                            int iconIndex = 0;
                            if (ship.checkMassFast() > 700)
                            {
                                iconIndex = 1;
                            }
                            if(ship.checkMassFast() > 2400)
                            {
                                iconIndex = 2;
                            }
                            if (ship.checkMassFast() > 10000)
                            {
                                iconIndex = 2;
                            }
                            if (ship.checkMassFast() > 40000)
                            {
                                iconIndex = 3;
                            }
                            // The current ship uses icon 8 whatever its mass. Ships of the
                            // dead-ship faction use the neutral art instead.
                            if (ship == PLAYER.currentShip)
                            {
                                batch.Draw(SCREEN_MANAGER.ShipIcons[8], ship.position, null, Color.White, ship.rotationAngle, SCREEN_MANAGER.ShipIconOrigins[8], constantScale,
                                    SpriteEffects.None, 0.30f);
                            }
                            else
                            {
                                batch.Draw(SCREEN_MANAGER.ShipIcons[iconIndex], ship.position, null, Color.White, ship.rotationAngle, SCREEN_MANAGER.ShipIconOrigins[iconIndex], constantScale,
                                    SpriteEffects.None, 0.30f);
                            }
                        }
                        else
                        {
                            batch.Draw(SCREEN_MANAGER.GameArt[96], ship.position, null, Color.White, ship.rotationAngle, MiniMap.neutralIconOffset, constantScale,
                                    SpriteEffects.None, 0.30f);
                        }
                    }
                }
                foreach (Station station in PLAYER.currentSession.stations)
                {
                    if (station.bBox.Intersects(viewableArea))
                    {
                        // The home base icon shows whenever the station's box is in view, with no
                        // grid or range check. Other stations need the same grid, a visible box
                        // and scan range.
                        if (PLAYER.currentGame != null && station.id == PLAYER.currentGame.homeBaseId)
                        {
                            batch.Draw(SCREEN_MANAGER.GameArt[32], station.position, null, Color.White, 0, UNavigation.iconHomeffset, constantScale,
                                SpriteEffects.None, 0.30f);
                        }
                        else
                        {
                            if (station.grid == grid && station.bBox.Intersects(viewableArea) && Vector2.Distance(station.position, PLAYER.currentShip.position) <= PLAYER.currentShip.scanRange)
                            {
                                batch.Draw(SCREEN_MANAGER.GameArt[7], station.position, null, Color.White, 0, UNavigation.icon2Offset, constantScale * 0.5f,
                                SpriteEffects.None, 0.30f);
                            }
                        }
                    }
                }
            }
            batch.End();
            
            // The fog is drawn with the default sprite shader, so screenRect is in screen pixels
            // and covers the whole frame, tinted by the session's fog colour.
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise);
            batch.Draw(SCREEN_MANAGER.white, screenRect, PLAYER.currentSession.fogColor);
            batch.End();

            base.Draw(gameTime, batch);
        }
        /// <summary>
        /// Draws the screen-space HUD into an already begun batch: minimap, hotbar with brackets,
        /// status icons, team panel, station info, and the nav console parts. The status loop
        /// indexes status in step with the ship's status list.
        /// </summary>
        void drawUI(SpriteBatch batch)
        {
            minimap.draw(batch, Color.White);
            
            int hotBarCount = 0;
            foreach (ShipSpellWidget widget in hotBar)
            {
                widget.draw(batch, Color.White);
                if(widget.visible)
                {
                    hotBarCount++;
                }
            }
            // One visible widget shows the left bracket, and two or more also show the right one.
            if (hotBarCount > 0)
            {
                batch.Draw(SCREEN_MANAGER.MenuArt[105], systemBracket1, Color.White);
            }
            if (hotBarCount > 1)
            {
                batch.Draw(SCREEN_MANAGER.MenuArt[106], systemBracket2, Color.White);
            }

            // Debuffs and buffs take their icon rectangle from separate sheets. The destination
            // comes from the rectangle placeStatusIcons built for the same index.
            for(int i = 0;i < PLAYER.currentShip.status.Count;i++)
            {
                StatusEffect effect = PLAYER.currentShip.status[i];
                if (effect.isDebuff)
                {
                    batch.Draw(SCREEN_MANAGER.effectDebuffArt, status[i], effect.icon, Color.White);
                }else
                {
                    batch.Draw(SCREEN_MANAGER.effectBuffArt, status[i], effect.icon, Color.White);
                }
               
            }
            if (debuffCount > 0)
            {
                batch.Draw(SCREEN_MANAGER.MenuArt[103], debuffBracket, Color.White);
            }
            if (buffCount > 0)
            {
                batch.Draw(SCREEN_MANAGER.MenuArt[104], buffBracket, Color.White);
            }
            if (PLAYER.currentGame != null)
            {
                PLAYER.currentGame.team.draw(batch, Color.White);
            }
            stationInfo.draw(batch, Color.White);
            //battlestar mode is here.
            if (isNavConsole)
            {
                batch.Draw(SCREEN_MANAGER.MenuArt[99], speedUnderPos, Color.White);
                engineBar.draw(batch, Color.White);
                if (PLAYER.currentShip.dockingActive)
                {
                    batch.Draw(SCREEN_MANAGER.MenuArt[94],dockingGlowPos,Color.White);
                }
                if (travel.glow)
                {
                    batch.Draw(SCREEN_MANAGER.MenuArt[94], travelGlowPos, Color.White);
                }
                if (PLAYER.currentShip.scoopMode)
                {
                    batch.Draw(SCREEN_MANAGER.MenuArt[100], scoopGlowPos, Color.White);
                }
                batch.DrawString(SCREEN_MANAGER.FFMed, travelRead, speedTextPos, turretBarColor, 0.0f,
                    Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                batch.DrawString(SCREEN_MANAGER.FFTiny, travelLabel, speedLabelPos, turretBarColor, 0.0f,
                   Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                dockNow.Draw(batch);
                undock.Draw(batch);
                if (boostCharging)
                {
                    batch.Draw(SCREEN_MANAGER.MenuArt[87], boostGagePos, Color.White);
                    batch.Draw(SCREEN_MANAGER.MenuArt[88], boostBarPos, boostBarScaler, Color.White);
                }
                // The batch is ended around speedo.draw and restarted with point sampling. The
                // caller's batch is therefore open on return, but with these settings.
                batch.End();
                speedo.draw(batch, Color.White);
                batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise);
            }
            // SpriteFont.DrawString throws on characters the font lacks. The text is cleared then,
            // so the same failure does not repeat next frame.
            try
            {
                batch.DrawString(SCREEN_MANAGER.Font1, SCREEN_MANAGER.debug1, Vector2.Zero, CONFIG.textColor, 0, Vector2.Zero,
                    1, SpriteEffects.None, 0.5f);
            }
            catch
            {
                SCREEN_MANAGER.debug1 = "";
            }
          
        }
        /// <summary>
        /// Pushes the camera matrices and pulse time into every shader, sets samplers 0 to 5 to
        /// point clamp, then runs the passes in dependency order. Geometry fills depth, diffuse,
        /// normal and emission; lights read these; arcs read depth; combine writes into diffuseRT;
        /// applyToScreen writes the result into lightRT.
        /// </summary>
        void drawPasses(SpriteBatch batch)
        {
            SCREEN_MANAGER.baseView.SetValue(view);
            SCREEN_MANAGER.baseProject.SetValue(project);
            SCREEN_MANAGER.baseTime.SetValue(damageGlowPulse);

            SCREEN_MANAGER.lightView.SetValue(view);
            SCREEN_MANAGER.lightProject.SetValue(project);
            SCREEN_MANAGER.depthView.SetValue(view);
            SCREEN_MANAGER.depthProject.SetValue(project);
            SCREEN_MANAGER.arcView.SetValue(view);
            SCREEN_MANAGER.arcProject.SetValue(project);
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.PointClamp;
            SCREEN_MANAGER.Device.SamplerStates[1] = SamplerState.PointClamp;
            SCREEN_MANAGER.Device.SamplerStates[2] = SamplerState.PointClamp;
            SCREEN_MANAGER.Device.SamplerStates[3] = SamplerState.PointClamp;
            SCREEN_MANAGER.Device.SamplerStates[4] = SamplerState.PointClamp;
            SCREEN_MANAGER.Device.SamplerStates[5] = SamplerState.PointClamp;
            drawBumpyStuff(batch);
            drawLightMap(batch);
            drawArcs();
            combinePasses(batch);
            applyToScreen(batch);

            // Texture slots 1 to 5 are unbound so no target is still bound as a texture when it is
            // next set as a render target.
            SCREEN_MANAGER.Device.Textures[1] = null;
            SCREEN_MANAGER.Device.Textures[2] = null;
            SCREEN_MANAGER.Device.Textures[3] = null;
            SCREEN_MANAGER.Device.Textures[4] = null;
            SCREEN_MANAGER.Device.Textures[5] = null;
        }
        /// <summary>
        /// Geometry pass. It binds depth, diffuse, normal and emission as multiple render targets,
        /// clears them to transparent, and draws terrain, stations, cargo and ships with the base
        /// material's Solid technique. A second target, shieldsRT, then receives ship shields.
        /// </summary>
        void drawBumpyStuff(SpriteBatch batch)
        {
            //set everything to appropriate values.
            //typical lighting passes
            SCREEN_MANAGER.Device.SetRenderTargets(null);
            SCREEN_MANAGER.Device.SetRenderTargets(depthRT, diffuseRT, normalRT, emissionRT);
            SCREEN_MANAGER.Device.Clear(backgroundClear);
            SCREEN_MANAGER.baseMat.CurrentTechnique = SCREEN_MANAGER.baseMat.Techniques["Solid"];
            // Immediate mode draws each sprite as it is submitted, so the texture and rotation
            // parameters set between Draw calls apply to the sprite that follows.
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null, SCREEN_MANAGER.baseMat);
            SCREEN_MANAGER.baseMat.Parameters["DamageTexture"].SetValue(SCREEN_MANAGER.damageTexture);
            
            // Terrain and stations write order 1. Ships write their own id in the same parameter
            // further down.
            SCREEN_MANAGER.baseOrder.SetValue(1);
            PLAYER.currentSession.terrain.GetItems(viewableArea, ref rocks);
            int drew = 0;
            // Each batch pass draws every rock, with textures set once from the first rock. drew
            // ends at terrainBatches × rocks.Count, so the fallback below, which sets textures per
            // rock, runs only when terrainBatches is 0 and rocks is not empty.
            for (int i = 0; i < PLAYER.currentSession.terrainBatches; i++)
            {
                bool setOnce = true;
                foreach (SpaceTerrain rock in rocks)
                {
                    if (setOnce)
                    {
                        SCREEN_MANAGER.baseBot.SetValue(rock.top);
                        SCREEN_MANAGER.baseNorm.SetValue(rock.bump);
                        SCREEN_MANAGER.baseSpec.SetValue(rock.spec);
                        SCREEN_MANAGER.baseEmit.SetValue(rock.emit);
                        setOnce = false;
                    }
                    SCREEN_MANAGER.baseRotation.SetValue(rock.rotationAngle);
                    batch.Draw(rock.top, rock.position, null, Color.White, rock.rotationAngle, rock.artOrigin, 1, SpriteEffects.None, 1);
                    drew += 1;
                }
            }
            if (drew < rocks.Count)
            {
                foreach (SpaceTerrain rock in rocks)
                {
                    SCREEN_MANAGER.baseBot.SetValue(rock.top);
                    SCREEN_MANAGER.baseNorm.SetValue(rock.bump);
                    SCREEN_MANAGER.baseSpec.SetValue(rock.spec);
                    SCREEN_MANAGER.baseEmit.SetValue(rock.emit);
                    SCREEN_MANAGER.baseRotation.SetValue(rock.rotationAngle);
                    batch.Draw(rock.top, rock.position, null, Color.White, rock.rotationAngle, rock.artOrigin, 1, SpriteEffects.None, 1);
                }
            }

            // Stations with bump maps on the current grid are drawn with no view culling. Their
            // turrets come after the hull so they draw over it.
            foreach (Station ship in PLAYER.currentSession.stations)
            {
                if (ship.grid == grid && ship.bump != null)
                {
                    SCREEN_MANAGER.baseBot.SetValue(ship.bot);
                    SCREEN_MANAGER.baseNorm.SetValue(ship.bump);
                    SCREEN_MANAGER.baseSpec.SetValue(ship.spec);
                    SCREEN_MANAGER.baseEmit.SetValue(ship.emit);
                    SCREEN_MANAGER.baseRotation.SetValue(ship.rotationAngle);
                    
                    batch.Draw(ship.top, ship.position, null, Color.White, ship.rotationAngle, ship.artOrigin, 1, SpriteEffects.None, 1);
                    if (ship.turrets != null)
                    {
                        foreach (Turret turret in ship.turrets)
                        {
                            if (turret != null && turret.visible && turret.art != null)
                            {
                                SCREEN_MANAGER.baseBot.SetValue(turret.art);
                                SCREEN_MANAGER.baseNorm.SetValue(turret.bump);
                                SCREEN_MANAGER.baseSpec.SetValue(turret.spec);
                                SCREEN_MANAGER.baseEmit.SetValue(turret.emit);
                                SCREEN_MANAGER.baseRotation.SetValue(turret.rotationAngle);
                                batch.Draw(turret.art, turret.position, null, Color.White, turret.rotationAngle, turret.origin, 1, SpriteEffects.None, 1);
                            }
                        }
                    }
                }
            }
            // Every cargo pod shares one fixed set of textures, set once before the loop.
            SCREEN_MANAGER.baseBot.SetValue(SCREEN_MANAGER.GameArt[101]);
            SCREEN_MANAGER.baseNorm.SetValue(SCREEN_MANAGER.GameArt[103]);
            SCREEN_MANAGER.baseSpec.SetValue(SCREEN_MANAGER.GameArt[104]);
            SCREEN_MANAGER.baseEmit.SetValue(SCREEN_MANAGER.GameArt[102]);
            foreach (CargoPod pod in PLAYER.currentSession.cargo)
            {
                SCREEN_MANAGER.baseRotation.SetValue(pod.rotationAngle);
                batch.Draw(SCREEN_MANAGER.GameArt[101], pod.position, null, Color.White, pod.rotationAngle, CargoPod.origin, 1, SpriteEffects.None, 0.6f);
            }

            foreach (Ship ship in PLAYER.currentSession.allShips.Values)
            {
                if (ship.grid == grid && ship.bump != null)
                {
                    SCREEN_MANAGER.baseBot.SetValue(ship.bot);
                    SCREEN_MANAGER.baseNorm.SetValue(ship.bump);
                    SCREEN_MANAGER.baseSpec.SetValue(ship.spec);
                    SCREEN_MANAGER.baseEmit.SetValue(ship.emit);
                    SCREEN_MANAGER.baseRotation.SetValue(ship.rotationAngle);
                    // The id is cast to ushort, so ids above 65535 wrap; 65537 becomes 1, the same
                    // order value as terrain.
                    SCREEN_MANAGER.baseOrder.SetValue((ushort)ship.id);
                    // The base material receives the ship's size from its bot texture.
                    SCREEN_MANAGER.baseSize.SetValue(new Vector2(ship.bot.Width, ship.bot.Height));
                    
                    batch.Draw(ship.top, ship.position, null, Color.White, ship.rotationAngle, ship.artOrigin, 1, SpriteEffects.None, 1);
                    if (ship.turrets != null)
                    {
                        foreach (Turret turret in ship.turrets)
                        {
                            if (turret != null && turret.visible && turret.art != null)
                            {
                                SCREEN_MANAGER.baseBot.SetValue(turret.art);
                                SCREEN_MANAGER.baseNorm.SetValue(turret.bump);
                                SCREEN_MANAGER.baseSpec.SetValue(turret.spec);
                                SCREEN_MANAGER.baseEmit.SetValue(turret.emit);
                                SCREEN_MANAGER.baseRotation.SetValue(turret.rotationAngle);
                                batch.Draw(turret.art, turret.position, null, Color.White, turret.rotationAngle, turret.origin, 1, SpriteEffects.None, 1);
                            }
                        }
                    }
                }
            }
            batch.End();

            //shields
            SCREEN_MANAGER.Device.SetRenderTargets(shieldsRT);
            SCREEN_MANAGER.Device.Clear(Color.Black);
            SCREEN_MANAGER.baseMat.CurrentTechnique = SCREEN_MANAGER.baseMat.Techniques["Shield"];
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null, SCREEN_MANAGER.baseMat);
            foreach (Ship ship in PLAYER.currentSession.allShips.Values)
            {
                if (ship.grid == grid && ship.bump != null && ship.bBox.Intersects(viewableArea))
                {
                    batch.Draw(ship.bot, ship.position, null, Color.White, ship.rotationAngle, ship.artOrigin, 1, SpriteEffects.None, 1);
                }
            }
            batch.End();
        }
        /// <summary>
        /// Builds the light buffer. One full-screen draw of normalRT applies the dominant light;
        /// then point lights from LIGHTBAG go four per draw, with additive blending summing the
        /// passes. The shader reads depth and diffuse as side textures.
        /// </summary>
        void drawLightMap(SpriteBatch batch)
        {
            // Unbinding the four-target set first frees the targets to be read as textures in this
            // pass.
            SCREEN_MANAGER.Device.SetRenderTargets(null);
            SCREEN_MANAGER.Device.SetRenderTarget(lightRT);
            SCREEN_MANAGER.Device.Clear(Color.Black);
            SCREEN_MANAGER.lights.Parameters["DepthTexture"].SetValue(depthRT);
            SCREEN_MANAGER.lights.Parameters["DiffuseTexture"].SetValue(diffuseRT);
            batch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.PointClamp, null, null, SCREEN_MANAGER.lights);
            SCREEN_MANAGER.lights.CurrentTechnique = SCREEN_MANAGER.lights.Techniques["DominantLight"];

            SCREEN_MANAGER.lightDomIntense.SetValue(PLAYER.currentSession.lightIntensity);
            SCREEN_MANAGER.lightDomColor.SetValue(PLAYER.currentSession.lightColor.ToVector4());
            SCREEN_MANAGER.lightDomDir.SetValue(lightDirection);
            SCREEN_MANAGER.lightAmbColor.SetValue(PLAYER.currentSession.ambLightColor.ToVector3());

            batch.Draw(normalRT, Vector2.Zero, Color.White);

            SCREEN_MANAGER.lights.CurrentTechnique = SCREEN_MANAGER.lights.Techniques["PointLight"];
            Vector3[] colors = new Vector3[4];
            float[] intensities = new float[4];
            float[] decay = new float[4];
            Vector3[] vertex = new Vector3[4];

            // Lights are loaded into four slots and a draw is issued whenever the slots fill. Six
            // lights give one draw for lights 0 to 3 and leave setOn at 2 for the remainder. Zero
            // lights give no point-light draw.
            int count = 0;
            int setOn = 0;
            while (count < LIGHTBAG.lights.Count)
            {
                colors[setOn] = LIGHTBAG.lights[count].color;
                intensities[setOn] = LIGHTBAG.lights[count].intensity;
                decay[setOn] = (LIGHTBAG.lights[count].attenuation);
                vertex[setOn] = LIGHTBAG.lights[count].position;

                count++;
                setOn++;
                if (setOn == 4)
                {
                    SCREEN_MANAGER.lightColor.SetValue(colors);
                    SCREEN_MANAGER.lightIntense.SetValue(intensities);
                    SCREEN_MANAGER.lightDecay.SetValue(decay);
                    SCREEN_MANAGER.lightPos.SetValue(vertex);
                    batch.Draw(normalRT, Vector2.Zero, Color.White);
                    setOn = 0;
                }
            }

            if (setOn > 0)
            {
                // The unused slots of the last partial group are zeroed so values left over from
                // the previous group are not reused.
                for (count = setOn; count < 4; count++)
                {
                    colors[count] = Vector3.Zero;
                    intensities[count] = 0;
                    decay[count] = 0;
                    vertex[count] = Vector3.Zero;
                }
                SCREEN_MANAGER.lightColor.SetValue(colors);
                SCREEN_MANAGER.lightIntense.SetValue(intensities);
                SCREEN_MANAGER.lightDecay.SetValue(decay);
                SCREEN_MANAGER.lightPos.SetValue(vertex);
                batch.Draw(normalRT, Vector2.Zero, Color.White);
            }
            batch.End();
        }
        /// <summary>
        /// Draws lightRT through the combine shader into diffuseRT, mixing in depth, emission,
        /// arcs, shields and the backdrop. This overwrites the albedo, which is safe only because
        /// drawLightMap has already consumed it.
        /// </summary>
        void combinePasses(SpriteBatch batch)
        {
            SCREEN_MANAGER.Device.SetRenderTarget(diffuseRT);
            SCREEN_MANAGER.Device.Clear(Color.Black);

            SCREEN_MANAGER.combine.Parameters["DepthTexture"].SetValue(depthRT);
            SCREEN_MANAGER.combine.Parameters["EmissTexture"].SetValue(emissionRT);
            SCREEN_MANAGER.combine.Parameters["ArcsTexture"].SetValue(arcsRT);
            SCREEN_MANAGER.combine.Parameters["ShieldTexture"].SetValue(shieldsRT);
            SCREEN_MANAGER.combine.Parameters["BackgroundTexture"].SetValue(backdrop);
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null, SCREEN_MANAGER.combine);

            batch.Draw(lightRT, Vector2.Zero, Color.White);
            batch.End();
        }
        /// <summary>
        /// Final world pass into lightRT. The reflections shader redraws the combined diffuseRT
        /// using normals and emission. Then engine burns, thruster jets and dock spots are added
        /// additively, depth-tested through depthRT.
        /// </summary>
        void applyToScreen(SpriteBatch batch)
        {


            // Slots 1 and 2 are cleared before lightRT becomes the target, because the earlier
            // passes bound side textures there.
            SCREEN_MANAGER.Device.Textures[1] = null;
            SCREEN_MANAGER.Device.Textures[2] = null;
            SCREEN_MANAGER.Device.SetRenderTarget(lightRT);
            SCREEN_MANAGER.Device.Clear(Color.Black);
            SCREEN_MANAGER.reflections.Parameters["NormalTexture"].SetValue(normalRT);
            SCREEN_MANAGER.reflections.Parameters["ReflectivityTexture"].SetValue(emissionRT);
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null, SCREEN_MANAGER.reflections);
            // The source rectangle is the full screen, so the image is copied 1:1 into lightRT.
            batch.Draw(diffuseRT, Vector2.Zero, new Rectangle(0, 0, screenWidth, screenHeight), Color.White);
            batch.End();
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.PointClamp;
            SCREEN_MANAGER.Device.SamplerStates[1] = SamplerState.PointClamp;
            SCREEN_MANAGER.Device.SamplerStates[2] = SamplerState.PointClamp;
            //typical ship passes
            SCREEN_MANAGER.depthTest.Parameters["DepthTexture"].SetValue(depthRT);
            batch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.PointClamp, null, null, SCREEN_MANAGER.depthTest);
            // Each visible ship sets its own id as the depth order before its engine effects,
            // matching the order value written in the geometry pass.
            SCREEN_MANAGER.depthOrder.SetValue(1);
            foreach (Ship ship in PLAYER.currentSession.allShips.Values)
            {
                if (ship.grid == grid && ship.bBox.Intersects(viewableArea))
                {
                    SCREEN_MANAGER.depthOrder.SetValue((ushort)ship.id);
                    foreach (EngineBurn burn in ship.engineAnims)
                    {
                        burn.drawAdd(batch);
                    }
                    foreach (ThrusterJet jet in ship.allJets)
                    {
                        jet.drawAdd(batch);
                    }
                    //shuttle bay effect.
                    if (PLAYER.currentShip.dockingActive)
                    {
                        foreach (DockSpot dock in ship.docking)
                        {
                            dock.draw(batch, constantScale);
                        }
                    }
                }
            }
            batch.End();
        }
        /// <summary>
        /// Renders into arcsRT, which combinePasses reads as its arcs texture, and only while the
        /// UI is shown and a console exists. depthRT goes in texture slot 1 and the lighten blend
        /// is set on the device before arcBatch.Begin.
        /// </summary>
        void drawArcs()
        {
            if (SCREEN_MANAGER.showUI == true && PLAYER.currentConsole != null)
            {
                SCREEN_MANAGER.Device.SetRenderTarget(arcsRT);
                SCREEN_MANAGER.Device.Clear(backgroundClear);
                SCREEN_MANAGER.Device.Textures[1] = depthRT;
                SCREEN_MANAGER.Device.BlendState = SCREEN_MANAGER.lightenBlend;
                arcBatch.Begin(SCREEN_MANAGER.arcShader);
                arcBatch.End();
            }
        }
    }
}
