/*
 * Drives the screen where the player's avatar floats free outside any ship, simulating and
 * rendering the surrounding session each frame. Update advances the world and session, reads input
 * through updateInput (suit thrusters that burn the suit's armor fuel, zoom, boarding, debug
 * spawning) and finds a ship the avatar can board. updateInput also rebuilds the view and
 * projection matrices and the mouse's world position, which Draw and every shader pass then reuse.
 * Draw runs an offscreen pipeline (G-buffer, lights, arcs, combine, reflections) and then layers
 * sprites, icons and UI on top. Init must run first, because positionThings creates the render
 * targets and station rollout that Update and Draw use; resize rebuilds them and Shutdown frees
 * them.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;

namespace CoOpSpRpG
{
    /// <summary>
    /// Navigation mode for EVA movement. 
    /// </summary>
    public class EVANavigation : Screen
    {

        #region members
        /// <summary>
        /// Keyboard snapshot from the previous frame; release checks (key down then, up now)
        /// compare against it, for example Escape, Home, End and the bracket keys.
        /// </summary>
        private KeyboardState oldState;
        /// <summary>
        /// Mouse snapshot from the previous frame; the scroll-wheel delta and the left-button
        /// release on the research hotspot are measured against it.
        /// </summary>
        private MouseState oldMouse;
        /// <summary>
        /// Keys pressed in the previous frame, handed with the current keys to wasJustReleased;
        /// Init does not set it, so it stays null until the end of the first updateInput.
        /// </summary>
        private Keys[] oldKeys;

        /// <summary>
        /// World-space rectangle under the camera, recomputed every updateInput from the camera
        /// height and aspect ratio; draws use it to cull shards, terrain, ships and stations.
        /// </summary>
        public Rectangle viewableArea;
        Vector2 quitOffset = new Vector2(-55, -15);
        /// <summary>
        /// Mouse cursor projected onto the z = 0 world plane; it aims the avatar and places debug
        /// spawns, bullets and team destinations.
        /// </summary>
        Vector2 mousePos;
        /// <summary>
        /// Pixel centre of the screen, set in positionThings; it anchors the boarding help box and
        /// the green-arrow distance boxes in drawUI.
        /// </summary>
        private Vector2 screenCenter;

        /// <summary>
        /// Phase offset to allow fade in and out on UI.
        /// </summary>
        public float uiAlphaPhase = 1;

        /// <summary>
        /// Pixel position where SCREEN_MANAGER.debug1 is printed by drawUI.
        /// </summary>
        Vector2 debugPos;
        /// <summary>
        /// Placed 300 pixels in from the right edge of the viewport, and recomputed in resize so it
        /// follows window size changes.
        /// </summary>
        Vector2 latencyPos;

        // Optics
        RenderTarget2D backdrop, occlusion;
        /// <summary>
        /// Fully transparent black, used to clear the G-buffer and arc targets so untouched pixels
        /// carry zero alpha into later passes.
        /// </summary>
        Color backgroundClear = new Color(0f, 0f, 0f, 0f);
        /// <summary>
        /// Whole-screen rectangle in pixels; Draw fills it with the fog tint, and applyToScreen
        /// uses it as the source rectangle for diffuseRT.
        /// </summary>
        public Rectangle screenRect;

        public Rectangle sensorReach;
        /// <summary>
        /// Per-emitter alpha for beam arcs in drawArcs, allocated with eight entries in Init;
        /// drawArcs indexes it by emitter index, so the console's emitter count must not exceed
        /// eight.
        /// </summary>
        float[] beamArcArrayAlpha = null;

        // Flags
        private bool returnToMenu = false, pause = false;

        /// <summary>
        /// Tint for turret fire cones in drawArcs; its alpha is overwritten with uiAlpha's alpha
        /// every Update so the cones fade with the UI.
        /// </summary>
        Color coneActiveColor = new Color(188, 249, 255, 255);

        /// <summary>
        /// Save known from resizing.
        /// </summary>
        private int screenHeight, screenWidth;

        /// <summary>
        /// Debris points scattered around the avatar: X and Y are world coordinates and Z is a
        /// depth between -400 and 400. The constructor allocates 800; Init scatters them and
        /// updateJunk recycles them.
        /// </summary>
        public Vector3[] junk; // Junk in space
        public uint junkCounter;

        // Booting
        Rectangle quitBackground, quitBackground2;

        // Input
        Vector2 mouse;
        /// <summary>
        /// Grid cached at the start of Draw; shards, missiles, bullets, ships and stations are only
        /// drawn when their grid equals it.
        /// </summary>
        Point grid;

        /// <summary>
        /// Ship created by the debug function keys; kept while any of F2 to F11 is held and turned
        /// toward the mouse each frame, and set back to null once none of them is held.
        /// </summary>
        private Ship spawned;
        /// <summary>
        /// Ship or station placed in debug spawn-selection mode; created on the first mouse press,
        /// moved or turned while a button stays down, and finalized and cleared on release.
        /// </summary>
        private Ship spawned2;

        /// <summary>
        /// Cursor hot spot: exactly half of the 60 by 52 cursor frame, so subtracting it from the
        /// mouse position centres the frame on the pointer.
        /// </summary>
        Vector2 mouseOrigin;
        Rectangle mouseSource;

        /// <summary>
        /// Reused list that terrain.GetItems fills by reference with the rocks inside viewableArea
        /// on each drawBumpyStuff call.
        /// </summary>
        List<SpaceTerrain> rocks = new List<SpaceTerrain>();

        /// <summary>
        /// True while debug spawn placement is active; the Delete key toggles it, and while it is
        /// set the scroll wheel picks a ship profile instead of zooming.
        /// </summary>
        bool selectingSpawn = false;
        /// <summary>
        /// Set on the first frame a mouse button is down in placement mode, so that the following
        /// release knows it must finalize spawned2.
        /// </summary>
        bool selectingSpawnClicked = false;
        /// <summary>
        /// Index into PROGRESS.ShipProfiles, cycled by the scroll wheel with wrap-around at both
        /// ends.
        /// </summary>
        int spawnSelectIndex = 0;
        /// <summary>
        /// When true, placement builds a station through makeStation and adds it to the station
        /// list instead of making a ship.
        /// </summary>
        bool spawnAsStation = false;
        /// <summary>
        /// Centre of the selected profile's top texture; used as the draw origin of the placement
        /// preview so the preview sits centred on the mouse.
        /// </summary>
        Vector2 spawnSelectOrigin;

        // Turret bars
        Rectangle turretAimArc;
        /// <summary>
        /// With the 2 by 1600 source rectangle above, this origin of (1, 1600) puts the pivot at
        /// the bottom centre of the aim line.
        /// </summary>
        Vector2 turretAimArcOrig;

        /// <summary>
        /// Faint white (alpha 45 of 255) at construction; Update replaces its alpha with the UI
        /// fade alpha every frame.
        /// </summary>
        Color turretAimColor;
        Vector2 turretStatusOrigin;

        Vector2 turretBarOrigin;
        Rectangle turretBarSource;
        /// <summary>
        /// helpTextColor tints the boarding help text; uiAlpha is white, and only its alpha channel
        /// changes, serving as the fade level handed to UI draw calls.
        /// </summary>
        Color turretBarColor, helpTextColor = new Color(192, 226, 222, 255), uiAlpha = new Color(255, 255, 255, 255);
        /// <summary>
        /// Camera height divided by 1600, recomputed at the end of updateInput; for example Z 1500
        /// gives 0.9375. Icons, dock ports and corpse drawings scale by it so their size on screen
        /// stays roughly the same as the camera zooms.
        /// </summary>
        float constantScale;
        /// <summary>
        /// Pixel width of the turret bar source rectangle set in the constructor.
        /// </summary>
        const int turretBarWidth = 12;
        const float sensorFreq = 0.000813f;

        // Distance ScaleBox
        ScaleBox distanceBox;
        /// <summary>
        /// Offset of the distance text from the top-left corner of the distance ScaleBox.
        /// </summary>
        Vector2 distBoxTextOffset;

        // Budget box stuff.
        ScaleBox budgetBox, speedBox;
        /// <summary>
        /// Text anchors for the budget and speed boxes, set 5 pixels right of and 3 pixels below
        /// their box positions in positionThings.
        /// </summary>
        Vector2 budgetPos;
        Vector2 speedPos;

        // Used for debugging stuff
        ToolTip debugTip;
        /// <summary>
        /// Rows of debugTip, captured at construction so the debug hover in updateInput can rewrite
        /// their values in place.
        /// </summary>
        TipStatSmall factionTip, cosmTip, crewTip, crewCountTip, aliveTip, watchedTip;

        // Camera
        float scrollSpot;
        /// <summary>
        /// Signed speed at which camera Z moves toward scrollSpot; the wheel sets it to twice the
        /// remaining gap, so the gap closes once elapsed adds up to 0.5 since the last wheel turn.
        /// </summary>
        float scrollRate;
        /// <summary>
        /// Bounds for camera height (220 to 120000) used by both wheel and keyboard zoom.
        /// </summary>
        float minScale, maxScale;
        /// <summary>
        /// Zoom step per scroll-wheel unit, scaled by the current target height; see the zoom
        /// region of updateInput for a worked step.
        /// </summary>
        float scrollFactor;

        /// <summary>
        /// The camera sits above the avatar at height Z; the target has the same X and Y at Z 0, so
        /// the view always looks straight down onto the plane.
        /// </summary>
        Vector3 cameraPos, cameraTarget;
        /// <summary>
        /// Built in updateInput and reused by Draw and every shader pass; when updateInput is
        /// skipped (inactive window or open dialogue) the last matrices stay in use.
        /// </summary>
        Matrix view, project;
        /// <summary>
        /// Viewport width over height, set in positionThings; used by the projection and by the
        /// width of viewableArea.
        /// </summary>
        float aspectRatio;
        /// <summary>
        /// The z = 0 plane that the mouse pick ray is intersected with to get mousePos.
        /// </summary>
        Plane shipPlane;
        /// <summary>
        /// Normalized dominant light direction, recomputed every Update from the nearest star's
        /// grid offset and fed to the backdrop and the light pass.
        /// </summary>
        Vector3 lightDirection;

        // Optics
        RenderTarget2D diffuseRT, normalRT, emissionRT, depthRT, lightRT, shieldsRT, arcsRT;
        /// <summary>
        /// Timer fed to the base material as baseTime; it grows by elapsed times 200 while the
        /// window is active and wraps to 0 once it passes 90000.
        /// </summary>
        float damageGlowPulse;
        /// <summary>
        /// Batches created on the device in the constructor; arcBatch draws turret cones and beam
        /// arcs, quadBatch draws the junk points.
        /// </summary>
        ArcBatch arcBatch;
        QuadBatch quadBatch;

        // The StationInfo Box.
        StationInfoRollout stationInfo;

        // Board ship help stuff.
        string helpMessage;
        /// <summary>
        /// Ship the avatar can board this frame, found in Update as the first ship in allShips
        /// whose bounding box and checkBoarding accept the avatar position; null when none does.
        /// </summary>
        Ship canBoard;
        /// <summary>
        /// Boarding spot returned by checkBoarding and passed to PLAYER.jumpToShip together with
        /// canBoard.
        /// </summary>
        int boardSpot;
        /// <summary>
        /// Pieces of the boarding help box: left cap, stretched middle, right cap and the text
        /// position, all laid out in positionThings around screenCenter.
        /// </summary>
        Vector2 helpBoxLeft, helpBoxMid, helpBoxRight, helpPos;
        /// <summary>
        /// Source rectangle that stretches the middle art to 140 pixels wide at its native height.
        /// </summary>
        Rectangle helpBoxMidSource;

        // Held rec in inventory.
        Rectangle heldRect;

        ScreenOverlay inventoryOverlay;

        private static Rectangle quitBackSource = new Rectangle(5, 5, 1, 1);
        private static Color dim = new Color(0, 0, 0, 128);
        private static Color colorzero = new Color(0, 0, 0, 0);
        #endregion

        #region constructors
        /// <summary>
        /// Builds only the size-independent parts: ScaleBoxes, colours, sprite rectangles, camera
        /// start height, zoom limits, debug tooltip rows and draw batches. Everything that depends
        /// on the screen size waits for Init and positionThings.
        /// </summary>
        public EVANavigation(GraphicsDevice device, string name) : base(device, name)
        {
            // Budget and speed boxes share ScaleBox parts 3 to 5, while the distance box below
            // uses parts 0 to 2; only their widths differ.
            budgetBox = new ScaleBox(SCREEN_MANAGER.ScaleBoxes[3], SCREEN_MANAGER.ScaleBoxes[4], SCREEN_MANAGER.ScaleBoxes[5]);
            budgetBox.width = 224;
            speedBox = new ScaleBox(SCREEN_MANAGER.ScaleBoxes[3], SCREEN_MANAGER.ScaleBoxes[4], SCREEN_MANAGER.ScaleBoxes[5]);
            speedBox.width = 120;

            distBoxTextOffset = new Vector2(7, 0);
            distanceBox = new ScaleBox(SCREEN_MANAGER.ScaleBoxes[0], SCREEN_MANAGER.ScaleBoxes[1], SCREEN_MANAGER.ScaleBoxes[2]);

            // Turret bar and aim line look: a 12 by 3 bar with its origin at (20, 12), and a 2 by
            // 1600 aim line pivoting at its bottom centre.
            turretBarColor = new Color(206, 253, 255, 255);
            turretStatusOrigin = new Vector2(23, 15);
            turretBarSource = new Rectangle(0, 0, turretBarWidth, 3);
            turretBarOrigin = new Vector2(20, 12);
            turretAimArc = new Rectangle(0, 0, 2, 1600);
            turretAimArcOrig = new Vector2(1, 1600);
            turretAimColor = new Color(255, 255, 255, 45);

            mouseOrigin = new Vector2(30, 26);
            mouseSource = new Rectangle(0, 0, 60, 52);
            // The camera starts 1500 units above the plane; Init copies this into scrollSpot so no
            // zoom animation is pending on entry.
            cameraPos = new Vector3(0, 0, 1500);

            mousePos = new Vector2(0, 0);
            debugPos = new Vector2(300, 0);
            // Uses the viewport width at construction time; resize recomputes it later.
            latencyPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width - 300, 0);

            // 800 debris points, all at the origin until Init scatters them around the avatar.
            junk = new Vector3[800];
            // Camera height is clamped to 220 to 120000; scrollFactor sets the wheel step, as
            // worked in updateInput's zoom region.
            maxScale = 120000f;
            minScale = 220f;
            scrollFactor = 0.00065f;
            junkCounter = 0;
            viewableArea = new Rectangle();

            // Each addStat result is cast with as, so a row whose type is not TipStatSmall would
            // be stored as null; all six rows start with the text "null" until a ship is hovered.
            debugTip = new ToolTip();
            factionTip = debugTip.addStat("Faction", "null", false) as TipStatSmall;
            cosmTip = debugTip.addStat("Cosm", "null", false) as TipStatSmall;
            crewTip = debugTip.addStat("Crew", "null", false) as TipStatSmall;
            crewCountTip = debugTip.addStat("Living Crew", "null", false) as TipStatSmall;
            aliveTip = debugTip.addStat("Alive", "null", false) as TipStatSmall;
            watchedTip = debugTip.addStat("Watched", "null", false) as TipStatSmall;

            // Both batches are tied to the device passed to this constructor.
            arcBatch = new ArcBatch(device);
            quadBatch = new QuadBatch(device);
        }
        #endregion

        #region methods

        /// <summary>
        /// Resets this screen to a clean EVA state each time it is entered. It detaches the player
        /// from any console, ship and cosm, hides the UI so it can fade in, reads the viewport
        /// size, lays out the UI and render targets, scatters junk around the avatar and seeds the
        /// previous input states. It returns base.Init's result.
        /// </summary>
        public override bool Init()
        {
            // Sizes the distance box to the pixel width of "20000 M" in the LCD font, so distance
            // strings up to that length fit inside it.
            distanceBox.width = (int)SCREEN_MANAGER.LCDFont.MeasureString("20000 M").X;
            // One alpha slot per beam emitter; drawArcs reads these by emitter index.
            beamArcArrayAlpha = new float[8];
            // When the hardware cursor is off, the OS cursor is hidden and Draw paints
            // AnimSheets[13] at the mouse instead.
            if (!CONFIG.hardwareCursor)
            {
                SCREEN_MANAGER.game.IsMouseVisible = false;
            }

            // Play sound.
            SCREEN_MANAGER.GameSounds[16].play();

            // With no console or ship the player is outside every vessel; drawArcs then only
            // clears arcsRT, and the gold own-ship icon matches nothing.
            PLAYER.currentConsole = null;
            PLAYER.currentShip = null;
            PROCESS_REGISTER.currentCosm = null;
            PROCESS_REGISTER.multi_cosm = null;
            // Make the UI invisible.
            uiAlpha.A = 0;

            pause = false;

            // Always try at boot. We want defaults set.
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            // The size must be read before positionThings, which does nothing when either
            // dimension is zero.
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;

            // Three points on the X and Y axes define the plane z = 0 with its normal along Z.
            shipPlane = new Plane(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0));
            // Matching the zoom target to the current height leaves the camera easing block in
            // Update idle.
            scrollSpot = cameraPos.Z;

            spawned = null;
            spawned2 = null;
            selectingSpawnClicked = false;
            selectingSpawn = false;
            spawnAsStation = false;

            // Creates stationInfo and every render target; Update and Draw use them, so this call
            // has to come before either runs.
            positionThings();

            // damageGlowPulse restarts from 0, so the glow timer fed to the shaders begins again
            // each time the screen is entered.
            damageGlowPulse = 0;

            // Reset goInside flag.
            PLAYER.goInside = false;
            // returnToMenu is cleared so a stale request does not bounce the screen straight back
            // to the menu.
            returnToMenu = false;

            // Without an avatar the junk keeps its previous positions (all at the origin on the
            // first entry).
            if (PLAYER.avatar != null)
            {
                for (int i = 0; i < junk.Count(); i++)
                {
                    // The random square offset of ±9000 sets a first position, but X and Y are
                    // overwritten just below; only the random depth from -400 to 400 survives this
                    // assignment.
                    junk[i] = new Vector3(PLAYER.avatar.position.X + RANDOM.Next(-9000, 9000),
                        PLAYER.avatar.position.Y + RANDOM.Next(-9000, 9000),
                        (float)RANDOM.Next(-400, 400));

                    // Move it closer using radius.
                    Vector2 posNew = RANDOM.getCircleSurfacePoint2(9000f) + PLAYER.avatar.position;
                    // Set junk to position.
                    junk[i].X = posNew.X;
                    // Each point ends at getCircleSurfacePoint2(9000) offset from the avatar,
                    // within the same 9000 radius that updateJunk keeps debris inside.
                    junk[i].Y = posNew.Y;
                }
            }

            // Check if it's boarding ship time.
            helpMessage = CONFIG.keyBindings[4].tip + "Enter ship";

            // A 200 by 60 box centred horizontally, spanning from 34 pixels above to 26 below the
            // vertical centre; the second box is 196 by 56, inset 2 pixels on every side.
            quitBackground = new Rectangle(screenWidth / 2 - 100, screenHeight / 2 - 34, 100 * 2, 30 * 2);
            quitBackground2 = new Rectangle(screenWidth / 2 - 98, screenHeight / 2 - 32, 98 * 2, 28 * 2);

            // screenRect always matches the current viewport; resize rebuilds it the same way.
            screenRect = new Rectangle(0, 0, screenWidth, screenHeight);

            KeyboardState ks = Keyboard.GetState();
            // Seeding the previous states with the current ones means keys or buttons already held
            // when the screen opens don't register as releases on the first update.
            oldState = ks;

            MouseState m = Mouse.GetState();
            oldMouse = m;


            // The result of base.Init is returned unchanged.
            return base.Init();
        }

        /// <summary>
        /// Moves data storage boxes and stuff around. Automatically done at menu init, but after any resize.
        /// </summary>
        private void positionThings()
        {

            // A zero width or height (for example a minimized window) skips all layout and leaves
            // the existing render targets in place.
            if (screenWidth > 0 && screenHeight > 0)
            {
                #region menu stuff things
                // Integer division, so an odd width such as 1365 gives a centre X of 682.
                screenCenter = new Vector2(screenWidth / 2, screenHeight / 2);

                // Ask about fps
                budgetPos = new Vector2(screenCenter.X - 280, SCREEN_MANAGER.Device.Viewport.Height - 35);
                // The box sits 5 pixels left of and 3 pixels above its text; the speed box below
                // uses the same offsets to the right of centre.
                budgetBox.position = new Vector2(screenCenter.X - 285, SCREEN_MANAGER.Device.Viewport.Height - 38);

                // Ask about speed.
                speedPos = new Vector2(screenCenter.X + 61, SCREEN_MANAGER.Device.Viewport.Height - 35);
                speedBox.position = new Vector2(screenCenter.X + 56, SCREEN_MANAGER.Device.Viewport.Height - 38);

                // The rollout is recreated on every layout pass, so any state it held is reset by
                // a resize.
                stationInfo = new StationInfoRollout();
                stationInfo.position = new Vector2(screenWidth - 300, 7);

                // Help layout from centre (cx, cy): the text base is (cx - 55, cy + 80); the left
                // cap ends at that X, the middle spans 140 pixels from it, the right cap starts
                // 140 pixels further on, all 10 pixels higher; the text itself is finally moved 30
                // pixels further left.
                helpPos = screenCenter;
                helpPos.X -= 55;
                helpPos.Y += 80;

                helpBoxLeft = helpPos;
                helpBoxLeft.X -= SCREEN_MANAGER.MenuArt[91].Width;
                helpBoxLeft.Y -= 10;

                helpBoxMid = helpPos;
                helpBoxMid.Y -= 10;

                helpBoxRight = helpPos;
                helpBoxRight.Y -= 10;
                helpBoxRight.X += 140;
                helpBoxMidSource = new Rectangle(0, 0, 140, SCREEN_MANAGER.MenuArt[92].Height);

                helpPos.X -= 30;

                // Just in case, update any faction stuff too.
                if (PLAYER.currentGame != null)
                {
                    // Anchors the team panel at the right edge, 300 pixels down, whenever a game
                    // is loaded.
                    PLAYER.currentGame.team.position = new Vector2(screenWidth, 300);
                }
                #endregion

                // Aspect ratio for the projection and for the width of viewableArea.
                aspectRatio = (float)SCREEN_MANAGER.Device.Viewport.Width / (float)SCREEN_MANAGER.Device.Viewport.Height;

                // Every shader that maps between pixels and texture coordinates gets the same
                // screen size, so they stay in step after a resize.
                Vector2 view = new Vector2(screenWidth, screenHeight);
                SCREEN_MANAGER.lights.Parameters["viewport"].SetValue(view);
                SCREEN_MANAGER.depthTest.Parameters["viewport"].SetValue(view);
                SCREEN_MANAGER.shields.Parameters["viewport"].SetValue(view);
                SCREEN_MANAGER.arcShader.Parameters["viewport"].SetValue(view);
                SCREEN_MANAGER.reflections.Parameters["viewport"].SetValue(view);
                SCREEN_MANAGER.spriteBasicViewport.SetValue(view);

                PresentationParameters pp = SCREEN_MANAGER.Device.PresentationParameters;
                SurfaceFormat format = pp.BackBufferFormat;
                // Diffuse, emission, light and shield targets are created in HalfSingle; normals
                // and arcs use Color, and depth uses Single.
                format = SurfaceFormat.HalfSingle;


                // Old targets are released before new ones are allocated, so a resize does not
                // keep the previous set in GPU memory.
                disposeTargets();
                diffuseRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth,
                screenHeight, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
                normalRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth,
                    screenHeight, false, SurfaceFormat.Color, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
                emissionRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth,
                screenHeight, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
                depthRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth,
                screenHeight, false, SurfaceFormat.Single, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
                lightRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth,
                screenHeight, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
                shieldsRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth,
                screenHeight, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
                arcsRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth,
                screenHeight, false, SurfaceFormat.Color, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
            }
        }

        /// <summary>
        /// Releases all seven render targets; only diffuseRT is checked because positionThings
        /// always creates the seven together.
        /// </summary>
        private void disposeTargets()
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
        /// Optional code for when screen changes. Useful for freeing up memory.
        /// </summary>
        public override void Shutdown()
        {
            // Clears the shared debug text, brings back the OS cursor and frees the render
            // targets; Init recreates them when the screen is shown again.
            SCREEN_MANAGER.debug1 = "";
            SCREEN_MANAGER.game.IsMouseVisible = true;
            disposeTargets();
        }

        /// <summary>
        /// Main logic.
        /// </summary>
        /// <param name="elapsed"></param>
        public override void Update(float elapsed)
        {
            // With no session, a pending return request or a session that is ending, the screen
            // switches to the menu before touching the world or session.
            if (PLAYER.currentSession == null || returnToMenu || PLAYER.sessionEnding)
            {
                SCREEN_MANAGER.goto_screen("menu");
                return;
            }

            // Update current world.
            PLAYER.currentWorld.update(elapsed);
            PLAYER.currentSession.update(elapsed);

            if (Game1.instance.IsActive)
            {
                if (SCREEN_MANAGER.dialogue == null)
                {
                    // Input is skipped while a dialogue is open, so view, project and mousePos
                    // keep their last values during dialogues.
                    updateInput(elapsed);
                }
                // Particles use the view matrix built by the previous updateInput call.
                PARTICLE.setCamera(view);

                damageGlowPulse += elapsed * 200;
                // The glow timer wraps to 0 after passing 90000, which keeps the float from
                // growing without bound.
                if (damageGlowPulse > 90000f)
                {
                    damageGlowPulse = 0f;
                }
            }

            // Camera
            if (scrollSpot != cameraPos.Z)
            {
                float test = scrollRate * elapsed;
                if (Math.Abs(scrollSpot - cameraPos.Z) > Math.Abs(test))
                {
                    cameraPos.Z += test;
                }
                else
                {
                    cameraPos.Z = scrollSpot;
                }
            }

            // Check if boarding possible.
            canBoard = null;
            // A 2 by 2 rectangle around the avatar gives a cheap bounding-box test before the
            // fuller checkBoarding call.
            Rectangle avatarRect = new Rectangle((int)PLAYER.avatar.position.X - 1, (int)PLAYER.avatar.position.Y - 1, 2, 2);
            foreach (Ship ship in PLAYER.currentSession.allShips.Values)
            {
                // The first ship in dictionary order that passes both tests wins, and boardSpot is
                // filled by checkBoarding as a side effect.
                if (ship.bBox.Intersects(avatarRect) && ship.checkBoarding(PLAYER.avatar.position, out boardSpot, PLAYER.currentSession))
                {
                    canBoard = ship;
                    break;
                }
            }
            
            // The sound listener follows the camera, including its height.
            SOUND.placeEar(cameraPos);


            // Hiding the UI takes effect at once, while showing it fades in 8 alpha steps per
            // frame.
            if (!SCREEN_MANAGER.showUI)
            {
                uiAlpha.A = 0;
            }
            else
            {
                if (uiAlpha.A < 248)
                {
                    uiAlpha.A += 8;
                }
                else
                {
                    uiAlpha.A = 255;
                }
            }

            // Reflect alpha change on turret bars.
            turretBarColor.A = uiAlpha.A;
            turretAimColor.A = uiAlpha.A;
            coneActiveColor.A = uiAlpha.A;

            // The station rollout is refreshed every frame, including frames where the UI is
            // hidden.
            stationInfo.update();

            // The light comes from the nearest star's grid offset times 200000 with a fixed 100000
            // height. A star one grid east gives (200000, 0, 100000), which normalizes to about
            // (0.894, 0, 0.447); a star in the same grid gives straight down (0, 0, 1).
            lightDirection = Vector3.Normalize(new Vector3((PLAYER.currentSession.nearStarX - PLAYER.currentSession.grid.X) * 200000,
                (PLAYER.currentSession.nearStarY - PLAYER.currentSession.grid.Y) * 200000, 100000));

            updateJunk();
            // The backdrop is told the camera position and current grid before Draw asks it to
            // render.
            BACKDROP.reportPosition(cameraPos, PLAYER.currentSession.grid);

            // If PLAYER is intending to go inside the ship, switch to ship navigation.
            if (PLAYER.goInside)
            {
                if (PROCESS_REGISTER.currentCosm != null)
                {
                    SCREEN_MANAGER.goto_screen("Ship Navigation");
                }
                return;
            }
            
            base.Update(elapsed);
            
        }

        /// <summary>
        /// Keeps every debris point within 9000 units of the avatar: any point farther away is
        /// moved onto the 9000 circle at a random angle, keeping its depth. Example: avatar at (0,
        /// 0) and a point at (9500, 0), so it jumps to (9000·cos a, 9000·sin a). As the avatar
        /// moves, debris keeps appearing at the edge of that circle.
        /// </summary>
        public void updateJunk()
        {
            // Update junk.
            for (int i = 0; i < junk.Length; i++)
            {
                if (Vector2.Distance(new Vector2(junk[i].X, junk[i].Y),
                    PLAYER.avatar.position) > 9000)
                {
                    double ang = RANDOM.NextDouble() * MathHelper.TwoPi;
                    junk[i].X = PLAYER.avatar.position.X + (float)Math.Cos(ang) * 9000;
                    junk[i].Y = PLAYER.avatar.position.Y + (float)Math.Sin(ang) * 9000;
                }
            }
        }

        /// <summary>
        /// Reads keyboard and mouse once, then handles fullscreen, suit thrust, keyboard zoom,
        /// pause, boarding, wheel zoom, camera and mouse picking, shortcuts and debug tools in that
        /// order. It ends by storing the current states, so every release check in a frame compares
        /// against the previous frame.
        /// </summary>
        public void updateInput(float elapsed)
        {

            // Update inputs.
            KeyboardState k = Keyboard.GetState();
            MouseState m = Mouse.GetState();
            // Pixel-space 1 by 1 rectangle at the mouse for hotspot hit tests; the debug hover
            // later replaces it with a world-space one.
            Rectangle mRec = new Rectangle(m.X, m.Y, 1, 1);
            Keys[] pressedKeys = k.GetPressedKeys();

            #region fullscreen
            
            // Toggle fullscreen Mode when Alt+Enter is released.
            if (!k.IsKeyDown(Keys.Enter) || !(k.IsKeyDown(Keys.LeftAlt) || k.IsKeyDown(Keys.RightAlt)))
            {
                if (oldState.IsKeyDown(Keys.Enter))
                {
                    if (oldState.IsKeyDown(Keys.LeftAlt) || oldState.IsKeyDown(Keys.RightAlt))
                    {
                        CONFIG.toggleFullScreen();
                    }
                }
            }
            #endregion
            
            #region movement
            // Thrusters
            if (CONFIG.keyBindings[0].isPressed(pressedKeys, m) && !pause && PLAYER.avatar.heldArmor != null
                && PLAYER.avatar.heldArmor.fuel > 0)
            {
                Vector2 increment = new Vector2();
                // Forward thrust is scaled by 0.062, while the reverse and sideways thrusters
                // below use 0.022.
                increment.X += (float)Math.Sin(PLAYER.avatar.rotation) * (PLAYER.avatar.speed * elapsed) * 0.062f;
                increment.Y += (float)-Math.Cos(PLAYER.avatar.rotation) * (PLAYER.avatar.speed * elapsed) * 0.062f;
                PLAYER.avatar.velocity += increment;

                PLAYER.avatar.heldArmor.fuel -= elapsed;
            }

            // Strafeys
            if (CONFIG.keyBindings[3].isPressed(pressedKeys, m) && !pause && PLAYER.avatar.heldArmor != null
                && PLAYER.avatar.heldArmor.fuel > 0)
            {
                Vector2 increment = new Vector2();
                increment.X -= (float)Math.Sin(PLAYER.avatar.rotation) * (PLAYER.avatar.speed * elapsed) * 0.022f;
                increment.Y -= (float)-Math.Cos(PLAYER.avatar.rotation) * (PLAYER.avatar.speed * elapsed) * 0.022f;
                PLAYER.avatar.velocity += increment;

                PLAYER.avatar.heldArmor.fuel -= elapsed;
            }

            // Turning the facing by minus a quarter turn pushes to the avatar's left; at rotation
            // 0 the push direction is (-1, 0).
            if (CONFIG.keyBindings[1].isPressed(pressedKeys, m) && !pause && PLAYER.avatar.heldArmor != null
                && PLAYER.avatar.heldArmor.fuel > 0)
            {
                Vector2 increment = new Vector2();
                increment.X += (float)Math.Sin(PLAYER.avatar.rotation - MathHelper.PiOver2) * (PLAYER.avatar.speed * elapsed) * 0.022f;
                increment.Y += (float)-Math.Cos(PLAYER.avatar.rotation - MathHelper.PiOver2) * (PLAYER.avatar.speed * elapsed) * 0.022f;
                PLAYER.avatar.velocity += increment;

                PLAYER.avatar.heldArmor.fuel -= elapsed;
            }

            // Plus a quarter turn pushes to the right; at rotation 0 the push direction is (1, 0).
            if (CONFIG.keyBindings[2].isPressed(pressedKeys, m) && !pause && PLAYER.avatar.heldArmor != null
                && PLAYER.avatar.heldArmor.fuel > 0)
            {
                Vector2 increment = new Vector2();
                increment.X += (float)Math.Sin(PLAYER.avatar.rotation + MathHelper.PiOver2) * (PLAYER.avatar.speed * elapsed) * 0.022f;
                increment.Y += (float)-Math.Cos(PLAYER.avatar.rotation + MathHelper.PiOver2) * (PLAYER.avatar.speed * elapsed) * 0.022f;
                PLAYER.avatar.velocity += increment;

                PLAYER.avatar.heldArmor.fuel -= elapsed;
            }
            #endregion

            #region camera
            // Camera zooming with keyboard.
            if (CONFIG.keyBindings[21].isPressed(pressedKeys, m))
            {
                cameraPos.Z = cameraPos.Z + (0.8f * (cameraPos.Z * elapsed));
                cameraPos.Z = MathHelper.Clamp(cameraPos.Z, minScale, maxScale);
                scrollSpot = cameraPos.Z;
            }

            if (CONFIG.keyBindings[22].isPressed(pressedKeys, m))
            {
                cameraPos.Z = cameraPos.Z - (0.8f * (cameraPos.Z * elapsed));
                cameraPos.Z = MathHelper.Clamp(cameraPos.Z, minScale, maxScale);
                scrollSpot = cameraPos.Z;
            }
            #endregion
            
            #region HUD
            
            

            // Check for PAUSE.
            if (!k.IsKeyDown(Keys.Escape) && oldState.IsKeyDown(Keys.Escape))
            {
                SCREEN_MANAGER.push_screen("pause");
            }
            #endregion

            #region boarding ship
            // Check boarding ship.
            if (canBoard != null && PLAYER.avatar != null && CONFIG.keyBindings[29].wasJustReleased(oldKeys, pressedKeys, oldMouse, m))
            {
                // On a successful jump the avatar is taken out of the session's corpse list; an
                // exception from that removal is swallowed.
                if (PLAYER.jumpToShip(canBoard, boardSpot))
                {
                    // Check if you can lose corpse.
                    try
                    {
                        PLAYER.currentSession.corpses.Remove(PLAYER.avatar);
                    }
                    catch { }
                }
                // Always reset before exiting.
                canBoard = null;
            }
            #endregion
            
            #region zoom
            // Camera zoom
            if (m.ScrollWheelValue != oldMouse.ScrollWheelValue && !selectingSpawn)
            {
                scrollSpot -= (m.ScrollWheelValue - oldMouse.ScrollWheelValue) * scrollFactor * (scrollSpot + 500);
                scrollSpot = MathHelper.Clamp(scrollSpot, minScale, maxScale);
                // The rate is twice the gap, so Update's easing covers the gap once elapsed adds
                // up to 0.5.
                scrollRate = (scrollSpot - cameraPos.Z) * 2;
            }
            #endregion

            #region update camera io

            // Reset tooltip.
            SCREEN_MANAGER.toolTip = null;

            // Shitty code for moving camera center to body.
            cameraPos.X = PLAYER.avatar.position.X;
            cameraPos.Y = PLAYER.avatar.position.Y;


            cameraTarget = cameraPos;
            cameraTarget.Z = 0;            

            // Up on screen is world +Y; the projection uses a 45 degree field of view with near
            // and far planes at 1 and 1000000.
            view = Matrix.CreateLookAt(cameraPos, cameraTarget, Vector3.Up);
            project = Matrix.CreatePerspectiveFieldOfView(MathHelper.Pi / 4, aspectRatio, 1f, 1000000f);

            // Update mouse.
            mouse = new Vector2(m.X, m.Y);

            // The mouse Y is measured from the bottom of the screen (height minus Y) before both
            // depth points are unprojected.
            float temp = -(m.Y - screenHeight);
            Vector3 nearsource = new Vector3(m.X, temp, 0f);
            Vector3 farsource = new Vector3(m.X, temp, 1f);

            Vector3 nearPoint = SCREEN_MANAGER.Device.Viewport.Unproject(nearsource,
                project, view, Matrix.Identity);

            Vector3 farPoint = SCREEN_MANAGER.Device.Viewport.Unproject(farsource,
                project, view, Matrix.Identity);

            // A ray through the near and far points meets the z = 0 plane; when it misses, the
            // world origin is used instead.
            Ray pickRay = new Ray(nearPoint, Vector3.Normalize(farPoint - nearPoint));
            float? distance = pickRay.Intersects(shipPlane);
            Vector3 result = distance.HasValue ?
                    pickRay.Position + (pickRay.Direction * distance.Value) :
                     Vector3.Zero;

            mousePos = new Vector2(result.X, result.Y);

            // Save view width so we know what integer stars should be shown.
            viewableArea.Height = (int)(2f * cameraPos.Z * Math.Tan(MathHelper.PiOver4));
            viewableArea.Width = (int)(viewableArea.Height * aspectRatio);
            viewableArea.X = (int)(cameraPos.X - viewableArea.Width / 2);
            viewableArea.Y = (int)(cameraPos.Y - viewableArea.Height / 2);

            // A degenerate unprojection can yield NaN; the mouse position then falls back to the
            // origin so the rotation and spawns below stay finite.
            if (float.IsNaN(mousePos.X) || float.IsNaN(mousePos.Y))
            {
                mousePos.X = 0;
                mousePos.Y = 0;
            }

            // Move there.
            if (CONFIG.keyBindings[7].isPressed(pressedKeys, m) ||
                (m.LeftButton == ButtonState.Pressed && CONFIG.keyBindings[6].isPressed(pressedKeys, m)))
            {
                if (k.IsKeyDown(Keys.LeftAlt))
                {
                    PLAYER.currentTeam.destinationGrid = PLAYER.currentSession.grid;
                    PLAYER.currentTeam.destination = mousePos;
                    PLAYER.currentTeam.goalType = ConsoleGoalType.reach_destination;
                }
            }

            // Rotate avatar.
            PLAYER.avatar.rotation = SCREEN_MANAGER.VectorToAngle(mousePos - PLAYER.avatar.position);
            #endregion

            #region shortcuts
            // Toggle UI.
            if (CONFIG.keyBindings[33].wasJustReleased(oldKeys, pressedKeys, oldMouse, m))
            {
                SCREEN_MANAGER.showUI = !SCREEN_MANAGER.showUI;
            }

            // Go to research.
            if (CONFIG.keyBindings[30].wasJustReleased(oldKeys, pressedKeys, oldMouse, m) && PLAYER.currentGame != null)
            {
                SCREEN_MANAGER.push_screen("research");
            }

            // Research
            if (oldMouse.LeftButton == ButtonState.Pressed &&
                m.LeftButton == ButtonState.Released &&
                mRec.Intersects(stationInfo.researchHotspot) &&
                stationInfo.visible && PLAYER.currentGame != null)
            {
                SCREEN_MANAGER.push_screen("research");
            }

            // Debug tools, active only in debug mode.
            if (PLAYER.debugMode)
            {
                // While Insert is held, one bullet is fired from the mouse every frame. Rotation 0
                // gives velocity (0, cos π · speed) = (0, -speed).
                if (k.IsKeyDown(Keys.Insert))
                {
                    Bullet test = BULLETBAG.makeBullet(TurretType.m_b_380mmautocannon);

                    test.position = mousePos;
                    test.rotationAngle = 0f;
                    test.velocity = new Vector2();
                    test.velocity.X = (float)Math.Sin(test.rotationAngle) * test.speed;
                    test.velocity.Y = (float)Math.Cos(test.rotationAngle + Math.PI) * test.speed;
                    test.sourceFaction = 500;
                    test.grid = PLAYER.currentSession.grid;

                    PLAYER.currentSession.localFireShot(test);
                }

                // Home and End act on release, adding a shockwave (with a random first argument)
                // or an explosion at the mouse.
                if (!k.IsKeyDown(Keys.Home) && oldState.IsKeyDown(Keys.Home))
                {
                    ShockWaveAnim wap = new ShockWaveAnim((float)RANDOM.NextDouble(),
                        mousePos, PLAYER.currentSession.grid, true);
                    PLAYER.currentSession.animations.Add(wap);
                }

                if (!k.IsKeyDown(Keys.End) && oldState.IsKeyDown(Keys.End))
                {
                    ExplosionRev3 exp = new ExplosionRev3(ExplosionType.blood_death, mousePos, Vector2.Zero, PLAYER.currentSession.grid);
                    PLAYER.currentSession.animations.Add(exp);
                }

                // Stuff that uses function keys
                bool anyNum = false;

                // Test spawn turrets/drone control.
                if (k.IsKeyDown(Keys.F2))
                {
                    // Spawn some, if null. Then, if player doesn't move mouse for a bit, remove.
                    anyNum = true;
                    if (spawned == null)
                    {
                        spawned = PLAYER.currentSession.netAiSpawn(61, 4UL);
                        spawned.position = mousePos;
                        // A jitter in [0, 1) is added to X and Y, so successive spawns at one
                        // mouse spot don't land on exactly the same point.
                        spawned.position.X += (float)RANDOM.NextDouble();
                        spawned.position.Y += (float)RANDOM.NextDouble();
                    }
                    else
                    {
                        spawned.rotationAngle = SCREEN_MANAGER.VectorToAngle(mousePos - spawned.position);

                    }
                }

                if (k.IsKeyDown(Keys.F3))
                {
                    anyNum = true;
                    if (spawned == null)
                    {
                        spawned = PLAYER.currentSession.netAiSpawn(62, 4UL);
                        spawned.position = mousePos;
                        spawned.position.X += (float)RANDOM.NextDouble();
                        spawned.position.Y += (float)RANDOM.NextDouble();
                    }
                    else
                    {
                        spawned.rotationAngle = SCREEN_MANAGER.VectorToAngle(mousePos - spawned.position);

                    }
                }

                if (k.IsKeyDown(Keys.F4))
                {
                    anyNum = true;
                    if (spawned == null)
                    {
                        spawned = PLAYER.currentSession.netAiSpawn(63, 4UL);
                        spawned.position = mousePos;
                        spawned.position.X += (float)RANDOM.NextDouble();
                        spawned.position.Y += (float)RANDOM.NextDouble();
                    }
                    else
                    {
                        spawned.rotationAngle = SCREEN_MANAGER.VectorToAngle(mousePos - spawned.position);

                    }
                }

                if (k.IsKeyDown(Keys.F5))
                {
                    anyNum = true;
                    if (spawned == null)
                    {
                        spawned = PLAYER.currentSession.netAiSpawn(25, 2UL);
                        spawned.position = mousePos;
                        spawned.position.X += (float)RANDOM.NextDouble();
                        spawned.position.Y += (float)RANDOM.NextDouble();
                    }
                    else
                    {
                        spawned.rotationAngle = SCREEN_MANAGER.VectorToAngle(mousePos - spawned.position);

                    }
                }

                if (k.IsKeyDown(Keys.F6))
                {
                    anyNum = true;
                    if (spawned == null)
                    {
                        spawned = PLAYER.currentSession.netAiSpawn(27, 50UL);
                        spawned.position = mousePos;
                        spawned.position.X += (float)RANDOM.NextDouble();
                        spawned.position.Y += (float)RANDOM.NextDouble();
                    }
                    else
                    {
                        spawned.rotationAngle = SCREEN_MANAGER.VectorToAngle(mousePos - spawned.position);

                    }
                }

                if (k.IsKeyDown(Keys.F7))
                {
                    anyNum = true;
                    if (spawned == null)
                    {
                        spawned = PLAYER.currentSession.netAiSpawn(28, 52UL);
                        spawned.position = mousePos;
                        spawned.position.X += (float)RANDOM.NextDouble();
                        spawned.position.Y += (float)RANDOM.NextDouble();
                    }
                    else
                    {
                        spawned.rotationAngle = SCREEN_MANAGER.VectorToAngle(mousePos - spawned.position);

                    }
                }

                if (k.IsKeyDown(Keys.F8))
                {
                    anyNum = true;
                    if (spawned == null)
                    {
                        spawned = PLAYER.currentSession.netAiSpawn(29, 52UL);
                        spawned.position = mousePos;
                        spawned.position.X += (float)RANDOM.NextDouble();
                        spawned.position.Y += (float)RANDOM.NextDouble();
                    }
                    else
                    {
                        spawned.rotationAngle = SCREEN_MANAGER.VectorToAngle(mousePos - spawned.position);

                    }
                }

                if (k.IsKeyDown(Keys.F9))
                {
                    anyNum = true;
                    if (spawned == null)
                    {
                        spawned = PLAYER.currentSession.netAiSpawn(30, 52UL);
                        spawned.position = mousePos;
                        spawned.position.X += (float)RANDOM.NextDouble();
                        spawned.position.Y += (float)RANDOM.NextDouble();
                    }
                    else
                    {
                        spawned.rotationAngle = SCREEN_MANAGER.VectorToAngle(mousePos - spawned.position);

                    }
                }

                if (k.IsKeyDown(Keys.F10))
                {
                    anyNum = true;
                    if (spawned == null)
                    {
                        spawned = PLAYER.currentSession.netAiSpawn(31, 52UL);
                        spawned.position = mousePos;
                        spawned.position.X += (float)RANDOM.NextDouble();
                        spawned.position.Y += (float)RANDOM.NextDouble();
                    }
                    else
                    {
                        spawned.rotationAngle = SCREEN_MANAGER.VectorToAngle(mousePos - spawned.position);

                    }
                }

                if (k.IsKeyDown(Keys.F11))
                {
                    anyNum = true;
                    if (spawned == null)
                    {
                        // F11 spawns in the avatar's own faction instead of a fixed number.
                        spawned = PLAYER.currentSession.netAiSpawn(32, PLAYER.avatar.faction);
                        spawned.position = mousePos;
                        spawned.position.X += (float)RANDOM.NextDouble();
                        spawned.position.Y += (float)RANDOM.NextDouble();
                    }
                    else
                    {
                        spawned.rotationAngle = SCREEN_MANAGER.VectorToAngle(mousePos - spawned.position);

                    }
                }

                // If not anyNum, remove.
                if (!anyNum)
                {
                    spawned = null;
                }


                // Debug tips.
                if (PLAYER.debugMode && k.IsKeyDown(Keys.LeftAlt))
                {
                    mRec = new Rectangle((int)mousePos.X, (int)mousePos.Y, 1, 1);

                    // Search for a ship to show, in this lobby only.
                    Ship ship = null;
                    foreach (Ship candid in PLAYER.currentSession.allShips.Values)
                    {
                        if (candid.grid == PLAYER.currentSession.grid && mRec.Intersects(candid.bBox))
                        {
                            ship = candid;
                            break;
                        }
                    }

                    // If found, setup tip and show it.
                    if (ship != null)
                    {
                        debugTip.tip = ship.id.ToString();
                        try
                        {
                            // Any exception while building the description replaces the
                            // description with the exception's message.
                            debugTip.description = "The faction for dead ships is " + CONFIG.deadShipFaction.ToString() +
                            "\nThe player's faction is " + PLAYER.avatar.faction.ToString() + "\nThe player isn't in a ship.";
                        }
                        catch (Exception e)
                        {
                            debugTip.description = e.Message;
                        }
                        // The faction row shows "Dead" for the dead-ship faction and the faction
                        // number otherwise.
                        if (ship.faction == CONFIG.deadShipFaction)
                        {
                            factionTip.updateStat("Dead");
                        }
                        else
                        {
                            factionTip.updateStat(ship.faction.ToString());
                        }

                        // Ships without a cosm show "null" in every crew-related row.
                        if (ship.cosm == null)
                        {
                            cosmTip.updateStat("null");
                            crewTip.updateStat("null");
                            crewCountTip.updateStat("null");
                            aliveTip.updateStat("null");
                            watchedTip.updateStat("null");
                        }
                        else
                        {
                            cosmTip.updateStat("cosm");
                            crewTip.updateStat(ship.cosm.crew.Count.ToString());
                            // Counts crew members whose state is anything but dead; crewTip shows
                            // the total crew and crewCountTip this count.
                            int crewCount = 0;
                            foreach (Crew member in ship.cosm.crew.Values)
                            {
                                if (member.state != CrewState.dead)
                                {
                                    crewCount++;
                                }
                            }
                            crewCountTip.updateStat(crewCount.ToString());
                            aliveTip.updateStat(ship.cosm.alive.ToString());
                        }

                        // The tooltip is placed at the pixel mouse position, not the world one.
                        debugTip.position = new Vector2(m.X, m.Y);
                        SCREEN_MANAGER.toolTip = debugTip;
                    }
                    else if (SCREEN_MANAGER.toolTip == debugTip)
                    {
                        SCREEN_MANAGER.toolTip = null;
                    }
                }
                else if (SCREEN_MANAGER.toolTip == debugTip)
                {
                    SCREEN_MANAGER.toolTip = null;
                }

                // Change bullet time.
                if (!k.IsKeyDown(Keys.OemOpenBrackets) && oldState.IsKeyDown(Keys.OemOpenBrackets))
                {
                    SCREEN_MANAGER.bulletTime *= 1.2f;
                }

                if (!k.IsKeyDown(Keys.OemCloseBrackets) && oldState.IsKeyDown(Keys.OemCloseBrackets))
                {
                    SCREEN_MANAGER.bulletTime /= 1.2f;
                }

                if (!k.IsKeyDown(Keys.OemPipe) && oldState.IsKeyDown(Keys.OemPipe))
                {
                    SCREEN_MANAGER.bulletTime = 1f;
                }

                // Delete toggles placement mode only when ship profiles exist; entering it
                // recentres the preview on the current profile and resets station mode.
                if (!k.IsKeyDown(Keys.Delete) && oldState.IsKeyDown(Keys.Delete))
                {
                    if (PROGRESS.ShipProfiles != null && PROGRESS.ShipProfiles.Length > 0)
                    {
                        selectingSpawn = !selectingSpawn;
                        if (selectingSpawn)
                        {
                            spawnSelectOrigin = new Vector2(PROGRESS.ShipProfiles[spawnSelectIndex].top.Width / 2,
                                PROGRESS.ShipProfiles[spawnSelectIndex].top.Height / 2);
                            spawnAsStation = false;
                        }
                    }
                }

                // The wheel steps through profiles with wrap-around: with five profiles, index 4
                // plus one gives 0 and index 0 minus one gives 4.
                if (selectingSpawn)
                {
                    if (m.ScrollWheelValue > oldMouse.ScrollWheelValue)
                    {
                        spawnSelectIndex++;
                        if (spawnSelectIndex >= PROGRESS.ShipProfiles.Length)
                        {
                            spawnSelectIndex = 0;
                        }

                        spawnSelectOrigin = new Vector2(PROGRESS.ShipProfiles[spawnSelectIndex].top.Width / 2,
                                PROGRESS.ShipProfiles[spawnSelectIndex].top.Height / 2);
                    }

                    if (m.ScrollWheelValue < oldMouse.ScrollWheelValue)
                    {
                        spawnSelectIndex--;
                        if (spawnSelectIndex < 0)
                        {
                            spawnSelectIndex = PROGRESS.ShipProfiles.Length - 1;
                        }

                        spawnSelectOrigin = new Vector2(PROGRESS.ShipProfiles[spawnSelectIndex].top.Width / 2,
                                PROGRESS.ShipProfiles[spawnSelectIndex].top.Height / 2);
                    }

                    // The first frame with a button down creates the object (ships get a new UID,
                    // faction 900 and are added as preexisting; stations get a new UID and join
                    // the station list). After that, left drag moves it and resets its rotation,
                    // and right drag turns it toward the mouse.
                    if (m.LeftButton == ButtonState.Pressed || m.RightButton == ButtonState.Pressed)
                    {
                        selectingSpawnClicked = true;

                        if (spawned2 == null)
                        {
                            if (!spawnAsStation)
                            {
                                spawned2 = SHIPBAG.makeShip(PROGRESS.ShipProfiles[spawnSelectIndex]);
                                spawned2.setID(PLAYER.currentWorld.getUID());
                                spawned2.setFaction(900);
                                PLAYER.currentSession.addLocalShip(spawned2, SessionEntry.preexisting);
                                spawned2.position = mousePos;
                            }
                            else
                            {
                                spawned2 = SHIPBAG.makeStation(PROGRESS.ShipProfiles[spawnSelectIndex]);
                                spawned2.setID(PLAYER.currentWorld.getUID());
                                PLAYER.currentSession.stations.Add(spawned2 as Station);
                                spawned2.position = mousePos;
                            }
                            
                        }
                        else if (m.LeftButton == ButtonState.Pressed)
                        {
                            spawned2.rotationAngle = 0f;
                            spawned2.position = mousePos;
                        }
                        else if (m.RightButton == ButtonState.Pressed)
                        {
                            spawned2.rotationAngle = SCREEN_MANAGER.VectorToAngle(mousePos - spawned2.position);
                        }
                    }
                    else
                    {
                        // On the release after a click the object is finalized: with RightShift
                        // held every crew member is killed and the player jumps in at the first
                        // dock spot, then the cosm is initialized and all placement state is
                        // reset.
                        if (selectingSpawnClicked)
                        {
                            if (k.IsKeyDown(Keys.RightShift))
                            {
                                foreach (Crew crew in spawned2.cosm.crew.Values)
                                {
                                    crew.kill();
                                }
                                PLAYER.jumpToShip(spawned2, spawned2.docking.First());
                            }

                            spawned2.cosm.init();
                            spawned2 = null;
                            selectingSpawnClicked = false;
                            selectingSpawn = false;
                            spawnAsStation = false;
                        }
                    }
                }
            }
            #endregion
            
            // Update constant scale (used to scale UI to camera zoom).
            constantScale = cameraPos.Z / 1600;

            // Save old key state.
            oldKeys = pressedKeys;
            oldState = k;
            oldMouse = m;
            
        }

        /// <summary>
        /// Re-reads the viewport size and rebuilds everything that depends on it: the latency
        /// anchor, layout and render targets (through positionThings), the quit boxes and
        /// screenRect.
        /// </summary>
        public override void resize()
        {
            // Update Latency.
            latencyPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width - 300, 0);

            // Update viewport width incase window was resized.
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;

            positionThings();
            quitBackground = new Rectangle(screenWidth / 2 - 100, screenHeight / 2 - 34, 100 * 2, 30 * 2);
            quitBackground2 = new Rectangle(screenWidth / 2 - 98, screenHeight / 2 - 32, 98 * 2, 28 * 2);


            screenRect = new Rectangle(0, 0, screenWidth, screenHeight);

            base.resize();
        }

        /// <summary>
        /// Draws UI
        /// </summary>
        public override void Draw(GameTime gameTime, SpriteBatch batch)
        {
            // Update view and project for this drawcall, cause it seems some other screens render incorrectly if i don't.
            SCREEN_MANAGER.spriteBasic.Parameters["View"].SetValue(view);
            // Draws one frame. The backdrop is rendered first because combinePasses reads it.
            // drawPasses then builds the lit scene offscreen, and the sprite layers, particles,
            // post-processing, icons and UI follow in a fixed order.
            SCREEN_MANAGER.spriteBasic.Parameters["Projection"].SetValue(project);

            // Save ship grid so we don't have to get it a bunch of times.
            grid = PLAYER.currentSession.grid;
            // Starts at zero and is passed by reference into BACKDROP.draw.
            Vector4 targetLocation = Vector4.Zero;

            // backdrop comes back as an out render target and is later bound as BackgroundTexture
            // in combinePasses.
            BACKDROP.draw(out backdrop, diffuseRT, depthRT, lightRT, shieldsRT, batch, PLAYER.currentSession.lightColor,
                 PLAYER.currentSession.ambLightColor, PLAYER.currentSession.lightIntensity, lightDirection, ref targetLocation);

            // Animations start that need to go down.
            foreach (Animation anim in PLAYER.currentSession.animations)
            {
                // Every animation gets its bid call before any of the draw passes below.
                anim.bid();
            }

            #region offscreen optical passes
            // drawPasses ends with lightRT and shieldsRT bound as render targets; this method
            // binds no other target before handing both to postProcessing.Draw.
            drawPasses(batch);
            #endregion

            #region junk

            // Junk uses linear sampling, the pixel technique and intensity 1; every point is drawn
            // with the same texture and a white tint.
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicPixelNO;
            SCREEN_MANAGER.spriteBasicIntensity.SetValue(1f);

            quadBatch.Begin(SCREEN_MANAGER.spriteBasic);
            foreach (Vector3 here in junk)
            {
                quadBatch.Draw(SCREEN_MANAGER.GameArt[9], here,
                    Color.White, 0f, 0.4f);
            }
            quadBatch.End();
            #endregion

            #region sprites under
            // Under-layer sprites go through the world-space basic effect; shards in the current
            // grid and view fade by their fadeOut alpha.
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp,
                DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);

            Color col = Color.White;
            foreach (Shard shard in PLAYER.currentSession.shards)
            {
                if (shard.grid == grid && shard.bBox.Intersects(viewableArea))
                {
                    col.A = shard.fadeOut;
                    batch.Draw(shard.top, shard.position, null, col, shard.rotationAngle, shard.artOrigin, 1, 0, 0.4f);
                }
            }

            // Missiles without a controller are drawn here at quarter scale.
            foreach (Missile mine in PLAYER.currentSession.allMissiles)
            {
                // Fully rendered and under a ship.
                if (mine.grid == grid && mine.controller == null)
                {
                    batch.Draw(mine.art, mine.position, null, Color.White, mine.rotationAngle, mine.artOrigin,
                        0.25f, SpriteEffects.None, 0f);
                }
            }

            // Render animations under ships, mostly explosions.
            foreach (Animation anim in PLAYER.currentSession.animations)
            {
                anim.drawUnder(batch);
            }

            // Draw spawn thing.
            if (selectingSpawn && spawned2 == null)
            {
                batch.Draw(PROGRESS.ShipProfiles[spawnSelectIndex].top,
                    mousePos, null, Color.White, 0, spawnSelectOrigin, 1, SpriteEffects.None, 0f);
            }

            // Draw UI Indicators
            SCREEN_MANAGER.spriteBasicIntensity.SetValue(2.6f);
            foreach (Bullet bullet in PLAYER.currentSession.myBullets)
            {
                if (bullet.anim == null && bullet.grid == grid)
                {
                    batch.Draw(bullet.art, bullet.position, null, Color.White, bullet.rotationAngle,
                        bullet.artOrigin, bullet.scale, SpriteEffects.None, 0f);
                }
                else if (bullet.anim != null)
                {
                    if (bullet.anim.showBullet)
                    {
                        batch.Draw(bullet.art, bullet.position, null, Color.White, bullet.rotationAngle,
                            bullet.artOrigin, bullet.scale, SpriteEffects.None, 0f);
                    }
                }
            }
            batch.End();
            #endregion

            #region additive primitives
            // Basic view should be set.
            SCREEN_MANAGER.spriteBasicIntensity.SetValue(1.4f);
            batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp,
                DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);
            // Draw animations in that order.
            foreach (Animation anim in PLAYER.currentSession.animations)
            {
                anim.drawAdd(batch);
            }
            batch.End();
            #endregion

            #region primitives
            // Regular layer: animations, then corpses scaled by constantScale so their size on
            // screen stays steady with zoom.
            SCREEN_MANAGER.spriteBasicIntensity.SetValue(1f);
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp,
                DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);
            // Draw animations in that order.
            foreach (Animation anim in PLAYER.currentSession.animations)
            {
                anim.draw(batch);
            }

            // Redraw old crew.
            foreach (Crew redraw in PLAYER.currentSession.corpses)
            {
                redraw.drawExternal(batch, constantScale);
            }
            batch.End();

            // Masked textures tho
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicMaskedBar;
            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.LinearClamp,
                DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);
            foreach (Crew crew in PLAYER.currentSession.corpses)
            {
                crew.drawExternalBars(batch, constantScale);
            }
            batch.End();
            
            #endregion

            // Draw ships.
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicPixel;
            // Draw particles

            PARTICLE.drawSet(1);


            // Combine all layers.
            SCREEN_MANAGER.postProcessing.Draw(lightRT, shieldsRT, null);

            // Destructively reset light buffer now that we're done rendering lights. This MUST occur after
            // shields and shields must be drawn before light buffer is cleared. We Clear() light buffer most
            // of the time, so this is efficient and only occurs once, rather than constantly Clear() light
            // buffer.
            LIGHTBAG.reset();

            #region sprites over
            // Over-layer: cargo pod icons at half constantScale, then, only when the camera is
            // above 4000, ship, station and green-arrow icons.
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp,
                DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);

            // Cargo pods drawn behind ships.
            foreach (CargoPod box in PLAYER.currentSession.cargo)
            {
                batch.Draw(SCREEN_MANAGER.GameArt[106], box.position, null, Color.White, 0, UNavigation.cargoOffset,
                    constantScale / 2, SpriteEffects.None, 0.3f);
            }

            // Draw each ship type icon.
            if (cameraPos.Z > 4000)
            {
                foreach (Ship ship in PLAYER.currentSession.allShips.Values)
                {
                    // Check if in range.
                    if (ship.grid == grid && ship.bBox.Intersects(viewableArea) && Vector2.Distance(ship.position, PLAYER.avatar.position) <= 5000)
                    {
                        if (ship.faction != CONFIG.deadShipFaction)
                        {
                            // Determine class from mass.
                            int shipSize = 0;

                            if (ship.checkMassFast() > 700)
                            {
                                shipSize = 1;
                            }

                            if (ship.checkMassFast() > 2400)
                            {
                                shipSize = 2;
                            }

                            if (ship.checkMassFast() > 9000)
                            {
                                shipSize = 3;
                            }

                            if (ship.checkMassFast() > 20000)
                            {
                                shipSize = 4;
                            }

                            if (ship.checkMassFast() > 40000)
                            {
                                shipSize = 5;
                            }

                            if (ship.checkMassFast() > 70000)
                            {
                                shipSize = 6;
                            }

                            if (ship.checkMassFast() > 100000)
                            {
                                shipSize = 7;
                            }

                            if (ship.checkMassFast() > 140000)
                            {
                                shipSize = 8;
                            }


                            // Color the enemies red.

                            // Possessed ship is gold.
                            if (ship == PLAYER.currentShip)
                            {
                                batch.Draw(SCREEN_MANAGER.ShipIcons[0], ship.position, SCREEN_MANAGER.ShipIconRec[shipSize],
                                    CONFIG.iconGold, ship.rotationAngle,
                                        SCREEN_MANAGER.ShipIconOrigins[0], constantScale, SpriteEffects.None, 0.3f);
                            }
                            // Dead ship white.
                            else if (ship.faction == CONFIG.deadShipFaction)
                            {
                                batch.Draw(SCREEN_MANAGER.ShipIcons[0], ship.position, SCREEN_MANAGER.ShipIconRec[shipSize],
                                    CONFIG.iconGrey, ship.rotationAngle,
                                        SCREEN_MANAGER.ShipIconOrigins[0], constantScale, SpriteEffects.None, 0.3f);
                            }
                            // Any ship that threatens player is red.
                            else if (ship.consoles != null && ship.consoles.ContainsKey(0) &&
                                ship.consoles[0].crew != null && ship.consoles[0].crew.team.threats.Contains(2UL))
                            {
                                batch.Draw(SCREEN_MANAGER.ShipIcons[0], ship.position, SCREEN_MANAGER.ShipIconRec[shipSize],
                                    CONFIG.iconRed, ship.rotationAngle,
                                        SCREEN_MANAGER.ShipIconOrigins[0], constantScale, SpriteEffects.None, 0.3f);
                            }
                            // Cyan neutral ships.
                            else
                            {
                                batch.Draw(SCREEN_MANAGER.ShipIcons[0], ship.position, SCREEN_MANAGER.ShipIconRec[shipSize],
                                    CONFIG.icoCyanNeutral, ship.rotationAngle,
                                        SCREEN_MANAGER.ShipIconOrigins[0], constantScale, SpriteEffects.None, 0.3f);
                            }
                        }
                        else
                        {
                            // This is a dead ship
                            batch.Draw(SCREEN_MANAGER.GameArt[96], ship.position,
                                null, Color.White, ship.rotationAngle, MiniMap.neutralIconOffset,
                                constantScale, SpriteEffects.None, 0.3f);
                        }
                    }
                }

                foreach (Station station in PLAYER.currentSession.stations)
                {
                    // The home base icon is drawn whenever the station overlaps the view, whatever
                    // its grid or distance; other stations also need the current grid and a
                    // distance of at most 5000, and are drawn at half scale.
                    if (station.bBox.Intersects(viewableArea))
                    {
                        if (PLAYER.currentGame != null && station.id == PLAYER.currentGame.homeBaseId)
                        {
                            batch.Draw(SCREEN_MANAGER.GameArt[32], station.position,
                                null, Color.White, 0, UNavigation.iconHomeffset,
                                constantScale, SpriteEffects.None, 0.3f);
                        }
                        else if (station.grid == grid && station.bBox.Intersects(viewableArea) && Vector2.Distance(station.position, PLAYER.avatar.position) <= 5000)
                        {
                            batch.Draw(SCREEN_MANAGER.GameArt[7], station.position,
                                null, Color.White, 0, UNavigation.icon2Offset,
                                constantScale * 0.5f, SpriteEffects.None, 0.3f);
                        }
                    }
                }

                // Green arrows in the current grid reuse the home-base icon tinted light green.
                if (PLAYER.greenArrows.Count > 0)
                {
                    foreach (GreenArrow arrow in PLAYER.greenArrows.Values)
                    {
                        if (arrow.grid == PLAYER.currentSession.grid)
                        {
                            batch.Draw(SCREEN_MANAGER.GameArt[32], arrow.position,
                            null, Color.LightGreen, 0, UNavigation.iconHomeffset,
                            constantScale, SpriteEffects.None, 0.3f);
                        }
                    }
                }
            }

            batch.End();
            #endregion

            #region post-process

            // Second batch for scaled.
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp,
                DepthStencilState.None, RasterizerState.CullCounterClockwise, null);

            // Color target the current screen.
            batch.Draw(SCREEN_MANAGER.white, screenRect, PLAYER.currentSession.fogColor);

            // Draw UI if enabled.
            if (SCREEN_MANAGER.showUI)
            {
                drawUI(batch);
            }
            #endregion

            // Render custom mouse.
            if (!CONFIG.hardwareCursor)
            {
                // The custom cursor is drawn last, above everything, with its frame centred on the
                // pointer by mouseOrigin.
                batch.Draw(SCREEN_MANAGER.AnimSheets[13], mouse - mouseOrigin, mouseSource, Color.White);
            }

            batch.End();
            // base.Draw runs after this batch has ended.
            base.Draw(gameTime, batch);
        }

        /// <summary>
        /// Draws just UI elements.
        /// </summary>
        /// <param name="batch"></param>
        private void drawUI(SpriteBatch batch)
        {
            // If player has greenArrows, color UI.
            if (PLAYER.greenArrows.Count > 0)
            {
                // Each green arrow in the current grid gets a distance box on a circle around
                // screen centre, pointing toward it. For a 1080-pixel-high screen and an arrow due
                // east, the box sits 525 pixels right of centre.
                foreach (GreenArrow arrow in PLAYER.greenArrows.Values)
                {
                    // Check if arrow is in this sector, and active (not null)
                    if (arrow.grid == PLAYER.currentSession.grid)
                    {
                        // Get distance to arrow.
                        string dist = SCREEN_MANAGER.formatDistanceString(Vector2.Distance(PLAYER.avatar.position, 
                            arrow.position));

                        // Display as a ScaleBox.
                        // Delayed init means we cannot init in initializer. Move out screen height / 2, - ScaleBox height.
                        Vector2 position = screenCenter +
                            (Vector2.Normalize(arrow.position - PLAYER.avatar.position) * (screenHeight / 2 - 15));

                        distanceBox.position = position;
                        // The distance box is drawn in white and its text in light green, offset
                        // by distBoxTextOffset.
                        distanceBox.draw(batch, Color.White);

                        batch.DrawString(SCREEN_MANAGER.LCDFont, dist, 
                            distanceBox.position + distBoxTextOffset, Color.LightGreen,
                            0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
                    }
                }
            }

            // Draw any preexisting crew, eg the PLAYER.
            if (PLAYER.currentGame != null)
            {
                // The team panel and station rollout take uiAlpha so they fade in with the rest of
                // the UI.
                PLAYER.currentGame.team.draw(batch, uiAlpha);
            }

            stationInfo.draw(batch, uiAlpha);

            // Draw help text if near ship and not called pause.
            if (canBoard != null)
            {
                batch.Draw(SCREEN_MANAGER.MenuArt[91], helpBoxLeft, Color.White);
                batch.Draw(SCREEN_MANAGER.MenuArt[92], helpBoxMid, helpBoxMidSource, Color.White);
                batch.Draw(SCREEN_MANAGER.MenuArt[93], helpBoxRight, Color.White);

                batch.DrawString(SCREEN_MANAGER.Font1, helpMessage, helpPos, helpTextColor);
            }

            // Print debug.
            try
            {
                // If drawing the debug text throws (for example on a character the font lacks),
                // the text is cleared so the failure does not repeat every frame.
                batch.DrawString(SCREEN_MANAGER.Font1, SCREEN_MANAGER.debug1,
                    debugPos, CONFIG.textColor, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
            }
            catch
            {
                SCREEN_MANAGER.debug1 = "";
            }
        }

        /// <summary>
        /// Draws any render targets and effects before any screen elements are drawn.
        /// </summary>
        /// <param name="batch">Sprite batch to draw UI using.</param>
        private void drawPasses(SpriteBatch batch)
        {
            // Set view and project for each shader.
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


            // drawArcs runs before combinePasses, so any diffuseRT it samples still holds the
            // G-buffer diffuse rather than the combined image.
            drawBumpyStuff(batch);
            drawLightMap(batch);
            drawArcs();
            combinePasses(batch);
            applyToScreen(batch);

            // Clear target.
            SCREEN_MANAGER.Device.Textures[1] = null;
            SCREEN_MANAGER.Device.Textures[2] = null;
            SCREEN_MANAGER.Device.Textures[3] = null;
            SCREEN_MANAGER.Device.Textures[4] = null;
            SCREEN_MANAGER.Device.Textures[5] = null;
        }

        /// <summary>
        /// Renders out drawing information to G-Buffer.
        /// </summary>
        /// <param name="batch"></param>
        private void drawBumpyStuff(SpriteBatch batch)
        {
            // Fills the G-buffer (depth, diffuse, normal and emission in that order of targets)
            // with terrain, stations, cargo, ships and turrets, then draws the shield mask into
            // shieldsRT. Immediate sort is used so shader parameters set between Draw calls apply
            // to each sprite.
            SCREEN_MANAGER.Device.SetRenderTargets(null);
            SCREEN_MANAGER.Device.SetRenderTargets(depthRT, diffuseRT, normalRT, emissionRT);
            // Cleared to transparent black, so empty pixels have zero alpha in every G-buffer
            // target.
            SCREEN_MANAGER.Device.Clear(backgroundClear);

            // Setup render state for boarding action bits.
            SCREEN_MANAGER.baseMat.CurrentTechnique = SCREEN_MANAGER.baseMat.Techniques["Boarding"];
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null, SCREEN_MANAGER.baseMat);
            SCREEN_MANAGER.baseMat.Parameters["DamageTexture"].SetValue(SCREEN_MANAGER.damageTexture);
            // Terrain, stations and cargo are drawn with order value 1; ships replace it with
            // their own id.
            SCREEN_MANAGER.baseOrder.SetValue(1);

            #region terrain
            // Rocks are drawn per batch index: the first drawn rock of a batch sets the four
            // textures, and the rest of that batch reuse them. Only rocks within 15000 of the
            // avatar are drawn, unless debug mode is on.
            PLAYER.currentSession.terrain.GetItems(viewableArea, ref rocks);

            // Draw all rocks not in batch.
            int rocksDrawn = 0;
            for (int i = 0; i < PLAYER.currentSession.terrainBatches; i++)
            {
                bool textured = true;
                foreach (SpaceTerrain rock in rocks)
                {
                    if (rock.batch == i)
                    {
                        if (Vector2.Distance(rock.position, PLAYER.avatar.position) <= 15000 || PLAYER.debugMode)
                        {
                            if (textured)
                            {
                                SCREEN_MANAGER.baseBot.SetValue(rock.top);
                                SCREEN_MANAGER.baseNorm.SetValue(rock.bump);
                                SCREEN_MANAGER.baseSpec.SetValue(rock.spec);
                                SCREEN_MANAGER.baseEmit.SetValue(rock.emit);
                                textured = false;
                            }

                            SCREEN_MANAGER.baseRotation.SetValue(rock.rotationAngle);
                            batch.Draw(rock.top, rock.position, null, Color.White, rock.rotationAngle,
                                    rock.artOrigin, 1f, SpriteEffects.None, 1f);

                            rocksDrawn++;
                        }
                    }
                }
            }
            

            // Draw non batched rocks.
            if (rocksDrawn < rocks.Count)
            {
                foreach (SpaceTerrain rock in rocks)
                {
                    if (rock.batch == -1)
                    {
                        if (Vector2.Distance(rock.position, PLAYER.avatar.position) <= 15000 || PLAYER.debugMode)
                        {
                            SCREEN_MANAGER.baseBot.SetValue(rock.top);
                            SCREEN_MANAGER.baseNorm.SetValue(rock.bump);
                            SCREEN_MANAGER.baseSpec.SetValue(rock.spec);
                            SCREEN_MANAGER.baseEmit.SetValue(rock.emit);

                            SCREEN_MANAGER.baseRotation.SetValue(rock.rotationAngle);
                            batch.Draw(rock.top, rock.position, null, Color.White, rock.rotationAngle,
                                    rock.artOrigin, 1f, SpriteEffects.None, 1f);
                        }
                    }
                }
            }
            #endregion

            // All stations and ships will be textured the same way, for now.
            #region stations
            foreach (Station stn in PLAYER.currentSession.stations)
            {
                // Stations need the current grid, a bump texture and overlap with the view, plus
                // the 15000 distance limit outside debug mode. The station's bot texture is bound
                // as the base while the top texture is drawn, and turrets follow with their own
                // textures.
                if (stn.grid == grid && stn.bump != null && stn.bBox.Intersects(viewableArea))
                {
                    if (Vector2.Distance(stn.position, PLAYER.avatar.position) <= 15000 || PLAYER.debugMode)
                    {
                        SCREEN_MANAGER.baseBot.SetValue(stn.bot);
                        SCREEN_MANAGER.baseNorm.SetValue(stn.bump);
                        SCREEN_MANAGER.baseSpec.SetValue(stn.spec);
                        SCREEN_MANAGER.baseEmit.SetValue(stn.emit);

                        SCREEN_MANAGER.baseRotation.SetValue(stn.rotationAngle);
                        batch.Draw(stn.top, stn.position, null, Color.White, stn.rotationAngle,
                                    stn.artOrigin, 1, SpriteEffects.None, 1f);

                        // Draw station turrets.
                        if (stn.turrets != null)
                        {
                            foreach (Turret gun in stn.turrets)
                            {
                                if (gun != null && gun.visible && gun.art != null)
                                {
                                    SCREEN_MANAGER.baseBot.SetValue(gun.art);
                                    SCREEN_MANAGER.baseNorm.SetValue(gun.bump);
                                    SCREEN_MANAGER.baseSpec.SetValue(gun.spec);
                                    SCREEN_MANAGER.baseEmit.SetValue(gun.emit);

                                    SCREEN_MANAGER.baseRotation.SetValue(gun.rotationAngle);
                                    batch.Draw(gun.art, gun.position, null, Color.White, gun.rotationAngle,
                                        gun.origin, 1, SpriteEffects.None, 1f);
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            #region draw cargo
            // Every cargo pod shares the same four textures, bound once, and pods are drawn with
            // no grid or view test.
            SCREEN_MANAGER.baseBot.SetValue(SCREEN_MANAGER.GameArt[101]);
            SCREEN_MANAGER.baseNorm.SetValue(SCREEN_MANAGER.GameArt[103]);
            SCREEN_MANAGER.baseSpec.SetValue(SCREEN_MANAGER.GameArt[104]);
            SCREEN_MANAGER.baseEmit.SetValue(SCREEN_MANAGER.GameArt[102]);

            foreach (CargoPod box in PLAYER.currentSession.cargo)
            {
                SCREEN_MANAGER.baseRotation.SetValue(box.rotationAngle);
                batch.Draw(SCREEN_MANAGER.GameArt[101], box.position, null, Color.White, box.rotationAngle,
                    CargoPod.origin, 1, SpriteEffects.None, 0.6f);
            }
            #endregion

            // Draw ships.
            #region ships
            foreach (Ship ship in PLAYER.currentSession.allShips.Values)
            {
                if (ship.grid == grid && ship.bump != null && ship.bBox.Intersects(viewableArea))
                {
                    if (Vector2.Distance(ship.position, PLAYER.avatar.position) <= 15000 || PLAYER.debugMode)
                    {
                        SCREEN_MANAGER.baseBot.SetValue(ship.bot);
                        SCREEN_MANAGER.baseNorm.SetValue(ship.bump);
                        SCREEN_MANAGER.baseSpec.SetValue(ship.spec);
                        SCREEN_MANAGER.baseEmit.SetValue(ship.emit);
                        // Ships without a boarding mask get transparent black. After the hull is
                        // drawn the slot is set to plain black, so turrets and later ships never
                        // inherit this ship's mask.
                        if (ship.boardingMask != null)
                        {
                            SCREEN_MANAGER.baseMat.Parameters["BoardingTexture"].SetValue(ship.boardingMask);
                        }
                        else
                        {
                            SCREEN_MANAGER.baseMat.Parameters["BoardingTexture"].SetValue(SCREEN_MANAGER.transparentBlack);
                        }

                        SCREEN_MANAGER.baseRotation.SetValue(ship.rotationAngle);
                        // The ship id, cast to int, is written as the draw order and the bot size
                        // as the sprite size; turrets drawn after keep the same order value.
                        SCREEN_MANAGER.baseOrder.SetValue((int)ship.id);
                        SCREEN_MANAGER.baseSize.SetValue(new Vector2(ship.bot.Width, ship.bot.Height));
                        batch.Draw(ship.top, ship.position, null, Color.White, ship.rotationAngle,
                                    ship.artOrigin, 1, SpriteEffects.None, 1f);
                        SCREEN_MANAGER.baseMat.Parameters["BoardingTexture"].SetValue(SCREEN_MANAGER.black);

                        // Draw turrets.
                        if (ship.turrets != null)
                        {
                            foreach (Turret gun in ship.turrets)
                            {
                                if (gun != null && gun.visible && gun.art != null)
                                {
                                    SCREEN_MANAGER.baseBot.SetValue(gun.art);
                                    SCREEN_MANAGER.baseNorm.SetValue(gun.bump);
                                    SCREEN_MANAGER.baseSpec.SetValue(gun.spec);
                                    SCREEN_MANAGER.baseEmit.SetValue(gun.emit);

                                    SCREEN_MANAGER.baseRotation.SetValue(gun.rotationAngle);
                                    batch.Draw(gun.art, gun.position, null, Color.White, gun.rotationAngle,
                                        gun.origin, 1, SpriteEffects.None, 1f);
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            // The G-buffer batch ends here; the shield pass below switches targets and technique.
            batch.End();

            #region shield drawing
            // Draw shield textures.
            SCREEN_MANAGER.cloakValue.SetValue(1f);

            // Create a mask - a black render target to start with. This will be retargeted as the shields RT.
            SCREEN_MANAGER.Device.SetRenderTargets(shieldsRT);
            // shieldsRT starts black, and each visible ship's bot texture is drawn into it with
            // the Shield technique in a deferred batch, so parameter values at End apply to all of
            // them.
            SCREEN_MANAGER.Device.Clear(Color.Black);

            // Set shader technique.
            SCREEN_MANAGER.baseMat.CurrentTechnique = SCREEN_MANAGER.baseMat.Techniques["Shield"];
            // Destructive begin. Used by slaves.
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null, SCREEN_MANAGER.baseMat);

            // Draw all shields, using non-technique method for stencil mask.
            foreach (Ship ship in PLAYER.currentSession.allShips.Values)
            {
                if (ship.grid == grid && ship.bump != null && ship.bBox.Intersects(viewableArea))
                {
                    // Draw OUTSIDE ring.
                    batch.Draw(ship.bot, ship.position, null, Color.White, ship.rotationAngle,
                        ship.artOrigin, 1.0f, SpriteEffects.None, 1f);
                }
            }

            batch.End();
            #endregion
        }

        /// <summary>
        /// Draws world lighting masked by textures rendered in gbuffer.
        /// </summary>
        /// <param name="batch">Sprite batch to use for drawing.</param>
        private void drawLightMap(SpriteBatch batch)
        {
            // Builds lightRT by additive blending over a black clear: one full-screen draw for the
            // dominant light, then point lights four at a time. With 10 lights the draws cover
            // lights 0–3 and 4–7, then 8–9 with the two spare slots zeroed so they add nothing;
            // with no lights only the dominant pass runs.
            SCREEN_MANAGER.Device.SetRenderTarget(lightRT);
            SCREEN_MANAGER.Device.Clear(Color.Black);

            SCREEN_MANAGER.lights.Parameters["DepthTexture"].SetValue(depthRT);
            SCREEN_MANAGER.lights.Parameters["DiffuseTexture"].SetValue(diffuseRT);

            batch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.PointClamp, 
                null, null, SCREEN_MANAGER.lights);

            SCREEN_MANAGER.lights.CurrentTechnique = SCREEN_MANAGER.lights.Techniques["DominantLight"];
            SCREEN_MANAGER.lightDomIntense.SetValue(PLAYER.currentSession.lightIntensity);
            SCREEN_MANAGER.lightDomColor.SetValue(PLAYER.currentSession.lightColor.ToVector4());
            SCREEN_MANAGER.lightDomDir.SetValue(lightDirection);
            SCREEN_MANAGER.lightAmbColor.SetValue(PLAYER.currentSession.ambLightColor.ToVector3());

            // The dominant light is a single full-screen draw of normalRT, using the sun values
            // set just above.
            batch.Draw(normalRT, Vector2.Zero, Color.White);

            SCREEN_MANAGER.lights.CurrentTechnique = SCREEN_MANAGER.lights.Techniques["PointLight"];

            // Create 4 intermediate arrays, one per light property, drawn in groups of four lights.
            Vector3[] color = new Vector3[4];
            float[] intensity = new float[4];
            float[] attenuation = new float[4];
            Vector3[] position = new Vector3[4];

            int index = 0;
            for (int i = 0; i < LIGHTBAG.lights.Count; i++)
            {
                color[index] = LIGHTBAG.lights[i].color;
                intensity[index] = LIGHTBAG.lights[i].intensity;
                attenuation[index] = LIGHTBAG.lights[i].attenuation;
                position[index] = LIGHTBAG.lights[i].position;

                index++;

                // A full group of four is uploaded and drawn, and the same arrays are then
                // refilled for the next group.
                if (index >= 4)
                {
                    SCREEN_MANAGER.lightColor.SetValue(color);
                    SCREEN_MANAGER.lightIntense.SetValue(intensity);
                    SCREEN_MANAGER.lightDecay.SetValue(attenuation);
                    SCREEN_MANAGER.lightPos.SetValue(position);
                    batch.Draw(normalRT, Vector2.Zero, Color.White);

                    // Reset index.
                    index = 0;
                }
            }

            // Draw any remainder.
            if (index > 0)
            {
                // Unused slots of the last group are zeroed in intensity, colour, decay and
                // position.
                for (; index < 4; index ++)
                {
                    color[index] = Vector3.Zero;
                    intensity[index] = 0f;
                    attenuation[index] = 0f;
                    position[index] = Vector3.Zero;
                }

                SCREEN_MANAGER.lightColor.SetValue(color);
                SCREEN_MANAGER.lightIntense.SetValue(intensity);
                SCREEN_MANAGER.lightDecay.SetValue(attenuation);
                SCREEN_MANAGER.lightPos.SetValue(position);
                batch.Draw(normalRT, Vector2.Zero, Color.White);
            }

            batch.End();
        }

        /// <summary>
        /// Combines drawPasses outputs and saves back to diffuse texture.
        /// </summary>
        /// <param name="batch"></param>
        private void combinePasses(SpriteBatch batch)
        {
            // Generate occlusion texture and undo scale for the other mini shaders.
            SCREEN_MANAGER.postProcessing.occludeLightShafts(depthRT, occlusion);

            // Draw background above with objects in a combined pass to create
            // final scene for post-processing later.
            SCREEN_MANAGER.Device.SetRenderTarget(diffuseRT);
            // Overwrites diffuseRT with the combined scene: lightRT is the drawn sprite, while
            // depth, emission, arcs, shields and the backdrop are sampled as parameters. The
            // G-buffer diffuse has already been consumed by drawLightMap and drawArcs.
            SCREEN_MANAGER.Device.Clear(Color.Black);

            SCREEN_MANAGER.combine.Parameters["DepthTexture"].SetValue(depthRT);
            SCREEN_MANAGER.combine.Parameters["EmissTexture"].SetValue(emissionRT);
            SCREEN_MANAGER.combine.Parameters["ArcsTexture"].SetValue(arcsRT);
            SCREEN_MANAGER.combine.Parameters["ShieldTexture"].SetValue(shieldsRT);
            SCREEN_MANAGER.combine.Parameters["BackgroundTexture"].SetValue(backdrop);
            // Combine rendered textures with background texture: lightRT and shadows.
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null, SCREEN_MANAGER.combine);
            batch.Draw(lightRT, Vector2.Zero, Color.White);
            batch.End();
        }

        /// <summary>
        /// Applies lighting and reflection overlay.
        /// </summary>
        /// <param name="batch">The sprite batch to use for drawing.</param>
        private void applyToScreen(SpriteBatch batch)
        {
            // Empties texture slots 1 and 2 so textures sampled by earlier passes are released
            // before the targets below are rebound.
            SCREEN_MANAGER.Device.Textures[1] = null;
            SCREEN_MANAGER.Device.Textures[2] = null;
            
            // The reflections shader writes to lightRT and shieldsRT at once, reading the combined
            // diffuseRT with the normal and emission targets; their earlier contents were already
            // used by combinePasses.
            SCREEN_MANAGER.Device.SetRenderTargets(lightRT, shieldsRT);
            SCREEN_MANAGER.Device.Clear(Color.Black);

            SCREEN_MANAGER.reflections.Parameters["NormalTexture"].SetValue(normalRT);
            SCREEN_MANAGER.reflections.Parameters["ReflectivityTexture"].SetValue(emissionRT);
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null, SCREEN_MANAGER.reflections);
            batch.Draw(diffuseRT, Vector2.Zero, screenRect, Color.White);
            batch.End();
            
            // Dock ports and engine effects are added depth-tested against depthRT. Station ports
            // use order value 1; for each ship, engine burns and jets use the ship's id and its
            // dock ports use int.MaxValue. Only objects within 15000 of the avatar are drawn.
            SCREEN_MANAGER.depthTest.Parameters["DepthTexture"].SetValue(depthRT);

            // Draw dockports and engine effects additively, depth tested against the scene.
            batch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.LinearClamp, null, null,
                SCREEN_MANAGER.depthTest);
            SCREEN_MANAGER.depthOrder.SetValue(1);

            // Draw dockports.
            foreach (Station stn in PLAYER.currentSession.stations)
            {
                if (stn.grid == grid && stn.bBox.Intersects(viewableArea) && Vector2.Distance(stn.position, PLAYER.avatar.position) <= 15000)
                {
                    foreach (DockSpot port in stn.docking)
                    {
                        port.draw(batch, constantScale);
                    }
                }
            }
            
            // Draw engine stuff.
            foreach (Ship ship in PLAYER.currentSession.allShips.Values)
            {
                if (ship.grid == grid && ship.bBox.Intersects(viewableArea) && Vector2.Distance(ship.position, PLAYER.avatar.position) <= 15000)
                {
                    SCREEN_MANAGER.depthOrder.SetValue((int)ship.id);

                    foreach (EngineBurn burn in ship.engineAnims)
                    {
                        burn.drawAdd(batch);
                    }
                    foreach (ThrusterJet jet in ship.allJets)
                    {
                        jet.drawAdd(batch);
                    }

                    SCREEN_MANAGER.depthOrder.SetValue(int.MaxValue);
                    // Draw dockports.
                    foreach (DockSpot port in ship.docking)
                    {
                        port.draw(batch, constantScale);
                    }
                }
            }
            batch.End();
        }

        /// <summary>
        /// Draw PLAYER targets.
        /// </summary>
        private void drawArcs()
        {
            // Draws the player's turret cones and beam arcs into arcsRT, or just clears it when
            // the fade phase is zero or there is no console, so combinePasses always reads a valid
            // arc layer.
            if (uiAlphaPhase > 0 && PLAYER.currentConsole != null)
            {
                SCREEN_MANAGER.arcShader.CurrentTechnique = SCREEN_MANAGER.arcShader.Techniques[0];
                SCREEN_MANAGER.Device.SetRenderTarget(arcsRT);
                SCREEN_MANAGER.Device.Clear(backgroundClear);
                // depthRT goes into texture slot 1 for the arc shader, and the device blend state
                // is set before the batch begins.
                SCREEN_MANAGER.Device.Textures[1] = depthRT;

                SCREEN_MANAGER.Device.BlendState = SCREEN_MANAGER.lightenBlend;
                arcBatch.Begin(SCREEN_MANAGER.arcShader);
                if (PLAYER.currentConsole != null && PLAYER.currentConsole.turrets != null)
                {
                    foreach (Turret gun in PLAYER.currentConsole.turrets)
                    {
                        // Only visible turrets with energy for a shot get a cone; beams narrower
                        // than 0.01 are drawn at a fixed width of 0.01.
                        if (gun != null && gun.visible && gun.energy >= gun.shotCost)
                        {
                            if (gun.isBeam && gun.inaccuracy < 0.01f)
                            {
                                arcBatch.Draw(SCREEN_MANAGER.GameArt[98],
                                      new Vector3(gun.position, 0f), 
                                      coneActiveColor, gun.rotationAngle,
                                      0.01f, gun.range, 1f);
                            }
                            else
                            {
                                arcBatch.Draw(SCREEN_MANAGER.GameArt[98],
                                      new Vector3(gun.position, 0f), 
                                      coneActiveColor, gun.rotationAngle,
                                      gun.inaccuracy, gun.range, 1f);
                            }
                        }
                    }
                }
                // The cones are flushed with technique 0 before technique 1 is selected for the
                // beam arcs.
                arcBatch.Flush();
                // Draw beam arcs.
                SCREEN_MANAGER.arcShader.CurrentTechnique = SCREEN_MANAGER.arcShader.Techniques[1];
                SCREEN_MANAGER.arcCameraScale.SetValue(constantScale);
                if (PLAYER.currentConsole != null && PLAYER.currentConsole != null)
                {
                    // The arc radius is the diagonal of 90% of the current ship's bot texture: 200
                    // by 100 gives about 201.2. This reads PLAYER.currentShip, so a console must
                    // come with a ship.
                    float radius = WaywardExtensions.ToolBox.Gethypotenuse(PLAYER.currentShip.bot.Width * 0.9f, PLAYER.currentShip.bot.Height * 0.9f);
                    if (PLAYER.currentConsole.activeBeam != null)
                    {
                        // Draw all the cached beam arcs. Use beamArcArray.
                        for (int i = 0; i < PLAYER.currentConsole.emitterStorage.Length; i++)
                        {
                            if (PLAYER.currentConsole.emitterStorage[i] > 0)
                            {
                                // Red carries uiAlphaPhase and alpha comes from this emitter's
                                // beamArcArrayAlpha slot; only emitters with stored charge greater
                                // than zero are drawn.
                                Color test = new Color(uiAlphaPhase, 1f, 1f, beamArcArrayAlpha[i]);

                                arcBatch.Draw(diffuseRT, new Vector3(PLAYER.currentShip.position, 0f), 
                                    test, PLAYER.currentConsole.getArcFromIndex(i),
                                    MathHelper.PiOver4, radius, PLAYER.currentConsole.emitterStorage[i],
                                    PLAYER.currentConsole.emitterEnergy[i], PLAYER.currentConsole.shipMaxEmitterStorage,
                                        PLAYER.currentConsole.emitterNeighbor[i].X, PLAYER.currentConsole.emitterNeighbor[i].Y, 1f);
                            }
                        }
                    }
                }
                arcBatch.End();
            }
            else
            {
                // No console or a zero fade phase still clears arcsRT, so arcs from an earlier
                // frame don't persist into combinePasses.
                SCREEN_MANAGER.Device.SetRenderTarget(arcsRT);
                SCREEN_MANAGER.Device.Clear(backgroundClear);
            }
        }
        #endregion
    }
}
