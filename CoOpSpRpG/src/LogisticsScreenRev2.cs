/*
 * Shows the space around the player's ship and lets the player manage nearby friendly or wrecked
 * ships and spawn new ones from stored designs. Each frame, Update advances the world and session
 * and reads input through updateInput. That method moves a top-down camera, picks a world point
 * under the mouse, and turns clicks into ship drop-down actions (doRightClick), turret mount menus
 * (setMountMenu, applyTurrets) or spawn-panel actions (updateButtons). Draw renders a deferred
 * pipeline: a G-buffer into seven render targets, lighting, combining and reflections, then sprite
 * layers and screen-space UI. Init must run before Update or Draw, because positionThings, which
 * it calls, creates the buttons, the text box and the render targets that both use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
    /// <summary>
    /// The fields are shared state between the input methods and the Draw passes: selected and
    /// hover ships, the metaData mount menus, the open drop-down and the spawn-panel selection
    /// indices.
    /// </summary>
    public class LogisticsScreenRev2 : Screen
    {
        /// <summary>
        /// Sets only fixed layout and tuning values. The buttons and render targets do not exist
        /// until Init calls positionThings, so buttons is still null after construction, which
        /// resize checks for.
        /// </summary>
        public LogisticsScreenRev2(GraphicsDevice device, string name)
            : base(device, name)
        {
            // The box is assembled from three entries of the shared ScaleBoxes table;
            // positionThings places it above the bottom edge under the capacity text.
            budgetBox = new ScaleBox(SCREEN_MANAGER.ScaleBoxes[3], SCREEN_MANAGER.ScaleBoxes[4], SCREEN_MANAGER.ScaleBoxes[5]);
            budgetBox.width = 224;

            turretBarColor = new Color(206, 253, 255, 255);
            turretStatusOrigin = new Vector2(23, 15);
            // The bar source rectangle takes its width from the turretBarWidth constant (12),
            // giving a 12 by 3 strip.
            turretBarSource = new Rectangle(0, 0, turretBarWidth, 3);
            turretBarOrigin = new Vector2(20, 12);
            // A 2 by 1600 strip whose origin is its bottom centre (1, 1600), so any rotation
            // pivots around that base point.
            turretAimArc = new Rectangle(0, 0, 2, 1600);
            turretAimArcOrig = new Vector2(1, 1600);
            turretAimColor = new Color(255, 255, 255, 45);
            mouseOrigin = new Vector2(4, 4);
            mouseSource = new Rectangle(0, 0, 24, 27);
            cameraPos = new Vector3(0f, 0f, 10f);
            mousePos = new Vector2(0f, 0f);
            debugPos = new Vector2(300, 0);
            // Placed 300 pixels left of the right edge of the viewport read at construction;
            // resize recomputes it.
            latencyPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width - 300,0);

            // Holds 800 world points that Init scatters in a disk around the player's ship.
            junk = new Vector2[800];

            // The camera height cameraPos.Z is clamped to 500..5000. The scroll factor is applied
            // per wheel unit and scaled by the current height: one 120-unit notch at Z = 1500
            // lowers Z by 120 × 0.0005 × 1500 = 90, to 1410.
            maxScale = 5000;
            minScale = 500;
            scrollFactor = 0.0005f;
            junkCounter = 0;
            viewableArea = new Rectangle();

            rocks = new List<SpaceTerrain>();

            // Attenuation passed to LIGHTBAG.bid for the glow that Draw places on the selected
            // ship.
            selectAtten = new Vector2(2.9f,90);
            unSelectAtten = new Vector2(1.2f,130);

            // Every spawn-panel position in positionThings is screenCenter plus a multiple of
            // these two 200-pixel offsets.
            arrowOffset = new Vector2(200, 0);
            vertOffset = new Vector2(0, 200);
        }

        /// <summary>
        /// Runs on each entry to the screen. It resets per-visit flags, hooks text input, loads the
        /// unlocked hull list, rebuilds the layout, scatters the junk points and centres the camera
        /// on the player's ship.
        /// </summary>
        public override bool Init()
        {
            changedTurrets = false;

            // With a software cursor the OS pointer is hidden and Draw paints its own cursor at
            // mouse; Shutdown makes the OS pointer visible again.
            if (!CONFIG.hardwareCursor)
            {
                SCREEN_MANAGER.game.IsMouseVisible = false;
            }

            // Shutdown removes this handler with a matching -=, so these two calls form a pair.
            SCREEN_MANAGER.game.winForm.TextInput += Window_TextInput;

            gunCount = CHARACTER_DATA.turretCount();

            selectedHull = 0;
            // When no ship is unlocked yet, one hull is unlocked here, so the list fetched on the
            // next line is read after that unlock.
            if (CHARACTER_DATA.shipsUnlocked() == 0)
            {
                CHARACTER_DATA.unlockHull(47);
            }
            hulls = CHARACTER_DATA.unlockedHulls();
            selectedDesign = 0;

            activeMenu = null;
            selected = null;
            pause = false;
            drawSpawn = false;
            selectingSpawn = false;
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;
            // The plane through the origin spanned by the X and Y axes, which is z = 0.
            // updateInput intersects mouse rays with it to find the world point under the cursor.
            shipPlane = new Microsoft.Xna.Framework.Plane(new Vector3(0f, 0f, 0f), new Vector3(1f, 0f, 0f), new Vector3(0f, 1f, 0f));
            cameraPos.Z = 1500f;
            // positionThings creates the buttons array, so it must run before the visibility lines
            // that follow. Those lines hide every spawn-panel control and leave Spawn, quit and
            // save; Draw then sets quit and save from pause each frame.
            positionThings();
            buttons[2].visible = false;
            buttons[3].visible = false;
            buttons[4].visible = false;
            buttons[5].visible = false;
            buttons[7].visible = false;
            buttons[8].visible = false;
            buttons[9].visible = false;
            buttons[10].visible = false;
            cloneName.visible = false;

            metaData = new List<MetaNode>();
            damageGlowPulse = 0;

            PLAYER.goInside = false;
            returnToMenu = false;

            // Each junk point is a random offset of up to 9000 on each axis. The while loop
            // redraws any point that lands farther than 9000 from the ship, which turns the square
            // into a disk by rejecting its corners.
            if (PLAYER.currentShip != null)
            {
                PLAYER.currentShip.toggleDocking(false);
                for (int i = 0; i < junk.Count(); i++)
                {
                    junk[i] = new Vector2(PLAYER.currentShip.position.X + RANDOM.Next(-9000, 9000), PLAYER.currentShip.position.Y + RANDOM.Next(-9000, 9000));
                    while (Vector2.Distance(junk[i], PLAYER.currentShip.position) > 9000)
                    {
                        junk[i] = new Vector2(PLAYER.currentShip.position.X + RANDOM.Next(-9000, 9000), PLAYER.currentShip.position.Y + RANDOM.Next(-9000, 9000));
                    }
                }
            }
            // A 200 by 60 panel just above the screen centre, plus an inner panel inset 2 pixels
            // on every side (196 by 56). On a 1920 by 1080 screen the outer panel starts at (860,
            // 506) and the inner at (862, 508).
            quitBackground = new Rectangle(screenWidth / 2 - 100, screenHeight / 2 - 34, 200, 60);
            quitBackground2 = new Rectangle(screenWidth / 2 - 98, screenHeight / 2 - 32, 196, 56);
            screenRect = new Rectangle(0, 0, screenWidth, screenHeight);
            cameraPos.X = PLAYER.currentShip.position.X;
            cameraPos.Y = PLAYER.currentShip.position.Y;

            // The previous-frame input is seeded with the current state. A key or button already
            // held when the screen opens therefore produces no release edge on the first
            // updateInput.
            var state = Keyboard.GetState();
            MouseState ms = Mouse.GetState();
            oldState = state;
            oldMouse = ms;

            return base.Init();
        }

        /// <summary>
        /// Forwards characters from the window's text-input event into keyboardCharacterEntered.
        /// </summary>
        private void Window_TextInput(object sender, TextInputEventArgs e)
        {
            keyboardCharacterEntered(e.Character);
        }

        /// <summary>
        /// Characters reach the clone-name box only while it is shown and focused; otherwise they
        /// are dropped.
        /// </summary>
        private void keyboardCharacterEntered(char character)
        {
            if (cloneName.visible && cloneName.hasFocus)
            {
                cloneName.CharacterEntered(character);
            }
        }

        /// <summary>
        /// Builds every screen-space position from screenWidth and screenHeight, so callers must
        /// set those first. It creates a fresh buttons array, replaces the text box while keeping
        /// its state, pushes the viewport size to the shaders and reallocates all render targets at
        /// the current size.
        /// </summary>
        private void positionThings()
        {
            // Integer division runs before the cast, so odd sizes round down: a width of 1365
            // gives a centre X of 682.
            screenCenter = new Vector2((float)(screenWidth / 2), (float)(screenHeight / 2));
            budgetPos = new Vector2(screenCenter.X - 280, SCREEN_MANAGER.Device.Viewport.Height - 35);
            budgetBox.position = new Vector2(screenCenter.X - 285, SCREEN_MANAGER.Device.Viewport.Height - 38);
            save = new AnimatedButton("Save game", Vector2.Zero, 0, false);
            save.width = 80;
            // Save sits 43 pixels above the centre and quit 7 below it, 50 pixels apart, both
            // centred horizontally on their own width.
            save.position = new Vector2(screenCenter.X - save.region.Width / 2, screenCenter.Y - 18 - 25);
            quit = new AnimatedButton("Save + exit", Vector2.Zero, 0, true);
            quit.width = 80;
            quit.position = new Vector2(screenCenter.X - quit.region.Width / 2, screenCenter.Y - 18 + 25);
            // The third constructor argument is the action code that updateButtons switches on.
            // For indices 1 to 5 and 7 to 10 it equals the array index, so the index names used
            // elsewhere match the switch cases.
            buttons = new Clickable[11];
            buttons[0] = quit;
            buttons[1] = new AnimatedButton("Spawn ship", new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2 - 60, 55), 1, false);
            // The hull arrows sit 200 pixels either side of the centre. The left arrow is shifted
            // by the right arrow's width, so its right edge lands 200 to the left.
            buttons[2] = new ButtonRev2(">", screenCenter + arrowOffset, 2);
            buttons[3] = new ButtonRev2("<", screenCenter - arrowOffset - new Vector2(buttons[2].region.Width, 0), 3);
            // Cancel sits 240 pixels below the centre and Select 200 below; both are nudged 50
            // pixels left (0.25 × 200).
            buttons[4] = new AnimatedButton("Cancel", screenCenter + vertOffset * 1.2f - arrowOffset * 0.25f, 4, false);
            buttons[5] = new AnimatedButton("Select", screenCenter + vertOffset - arrowOffset * 0.25f, 5, false);
            buttons[6] = save;
            // A second arrow pair 60 pixels lower; in updateButtons it steps through designs
            // instead of hulls.
            buttons[7] = new ButtonRev2(">", screenCenter + arrowOffset + new Vector2(0, 60), 7);
            buttons[8] = new ButtonRev2("<", screenCenter - arrowOffset - new Vector2(buttons[2].region.Width, 0) + new Vector2(0, 60), 8);
            buttons[9] = new AnimatedButton("Edit design", screenCenter + vertOffset - arrowOffset + new Vector2(-60, 0), 9, false);
            buttons[10] = new AnimatedButton("Clone design", screenCenter + vertOffset + arrowOffset + new Vector2(-60, 0), 10, false);
            // The tip line goes 300 pixels below the centre and 220 to the left.
            tipTextPos = screenCenter + vertOffset * 1.5f;
            tipTextPos.X -= 220;
            // A new text box is built for the new layout and takes over focus, text and visibility
            // from the previous one, so a resize while typing loses nothing. On the first call
            // cloneName is null and the defaults stay.
            TextInput ti = new TextInput(screenCenter + vertOffset + arrowOffset + new Vector2(130, 0), 100);
            if (cloneName != null)
            {
                ti.hasFocus = cloneName.hasFocus;
                ti.text = cloneName.text;
                ti.visible = cloneName.visible;
            }
            cloneName = ti;
            dnamePos = screenCenter + new Vector2(-20, 60);

            // Used for the projection matrix and for the width of viewableArea in updateInput.
            aspectRatio = (float)SCREEN_MANAGER.Device.Viewport.Width / (float)SCREEN_MANAGER.Device.Viewport.Height;
            Vector2 viewportSize = new Vector2(screenWidth, screenHeight);
            // Five effects receive the same viewport size and must be updated together whenever
            // the screen size changes.
            SCREEN_MANAGER.lights.Parameters["viewport"].SetValue(viewportSize);
            SCREEN_MANAGER.depthTest.Parameters["viewport"].SetValue(viewportSize);
            SCREEN_MANAGER.shields.Parameters["viewport"].SetValue(viewportSize);
            SCREEN_MANAGER.arcShader.Parameters["viewport"].SetValue(viewportSize);
            SCREEN_MANAGER.reflections.Parameters["viewport"].SetValue(viewportSize);

            PresentationParameters pp = SCREEN_MANAGER.Device.PresentationParameters;
            // Diffuse, emission, light and shield targets use half-float RGBA, normals and arcs
            // use 8-bit Color, and depth uses full-float Vector4.
            SurfaceFormat format = SurfaceFormat.HalfVector4;

            // The previous targets are freed before new ones are allocated, so a resize does not
            // keep old GPU textures alive.
            disposeTargets();

            // Only diffuseRT uses PreserveContents, so it keeps its pixels when another target is
            // bound. The other six use DiscardContents.
            diffuseRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.PreserveContents);
            normalRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
            emissionRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
            depthRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Vector4, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
            lightRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
            shieldsRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
            arcsRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
        }

        /// <summary>
        /// Checks diffuseRT alone, because positionThings allocates all seven targets together. The
        /// fields are not nulled here; positionThings reassigns them right after its call.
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
        /// Undoes what Init set up: it unhooks text input, makes the OS cursor visible, clears the
        /// shared debug string and frees the render targets.
        /// </summary>
        public override void Shutdown()
        {
            changedTurrets = false;
            SCREEN_MANAGER.game.winForm.TextInput -= Window_TextInput;
            SCREEN_MANAGER.debug1 = "";
            SCREEN_MANAGER.game.IsMouseVisible = true;
            disposeTargets();
        }

        /// <summary>
        /// A 1 by 1 source texel taken from the white texture; drawn with dim (black at alpha 128),
        /// it darkens the whole screen behind the spawn panel.
        /// </summary>
        private static Rectangle quitBackSource = new Rectangle(5, 5, 1, 1);
        private static Color dim = new Color(0, 0, 0, 128);
        private Vector2 mouse;
        private Vector2 quitOffset = new Vector2(-55, -15);

        private Vector2 travelReadSpot = new Vector2(160, 10);

        private Color backgroundClear = new Color(0, 0, 0, 0);
        private static Color colorzero = new Color(0, 0, 0, 0);
        private Color selectGlow = Color.White;
        private Color hoverGlow = Color.Green;
        private Color unSelectGlow = Color.Red;

        private Point grid;
        private Vector2 mouseOrigin;
        private Rectangle mouseSource;
        /// <summary>
        /// Limits keyboard panning: the camera may step further on an axis only while it is within
        /// 400 units of the player's ship on that axis.
        /// </summary>
        private const int influenceRange = 400;

        /// <summary>
        /// When the session is gone or ending, or returnToMenu is set, it leaves for the menu.
        /// Otherwise it advances world and session, reads input, keeps the repair quest in step
        /// with the design cost, updates menus and the light direction, handles the request to go
        /// inside, and finally updates the buttons.
        /// </summary>
        public override void Update(float elapsed)
        {
            if (PLAYER.currentSession == null || returnToMenu || PLAYER.sessionEnding)
            {
                // Before leaving, the avatar's id is queued as a crew failure when a microcosm is
                // active.
                if (PROCESS_REGISTER.currentCosm != null)
                {
                    PROCESS_REGISTER.currentCosm.crewFailures.Enqueue(PLAYER.avatar.id);
                }
                SCREEN_MANAGER.goto_screen("menu");
            }
            else
            {
                PLAYER.currentWorld.update(elapsed);
                PLAYER.currentSession.update(elapsed);

                // Input and the glow timer run only while the game window is active; input is also
                // skipped while a dialogue is open. In those frames view and project keep their
                // last values, and Draw uses them.
                if (Game1.instance.IsActive)
                {
                    if (SCREEN_MANAGER.dialogue == null)
                    {
                        updateInput(elapsed);
                    }
                    // Advances by 200 per second and wraps to 0 past 90000, which is every 450
                    // seconds of active time. drawPasses passes the value to the shaders as
                    // baseTime.
                    damageGlowPulse += elapsed * 200;
                    if (damageGlowPulse > 90000f)
                    {
                        damageGlowPulse = 0;
                    }
                }
                SOUND.placeEar(cameraPos);
                // Runs every frame while the last selected design costs more than the station
                // capacity. selectedCost is not reset when the spawn panel closes, so the check
                // keeps using the last design viewed. With a cost of 1200 and a capacity of 1000,
                // an existing quest named stationrepair gets energyTarget 1200.
                if (PLAYER.currentGame != null && selectedCost > CHARACTER_DATA.capacity)
                {
                    bool addRepairQuest = true;
                    if (PLAYER.currentGame.activeQuests != null && PLAYER.currentGame.activeQuests.Count > 0)
                    {
                        foreach (var trig in PLAYER.currentGame.activeQuests)
                        {
                            if (trig.name == "stationrepair")
                            {
                                addRepairQuest = false;
                                (trig as StationRepairQuest).energyTarget = selectedCost;
                            }
                        }
                    }
                    // No quest named stationrepair was found, so one is added carrying the current
                    // cost. The quest list is created first if it is null.
                    if (addRepairQuest)
                    {
                        if (PLAYER.currentGame.activeQuests == null)
                        {
                            PLAYER.currentGame.activeQuests = new List<TriggerEvent>();
                        }
                        StationRepairQuest q = new StationRepairQuest();
                        q.energyTarget = selectedCost;
                        PLAYER.currentGame.activeQuests.Add(q);
                    }
                }
                // Recomputed every frame, overriding refreshSelection. Select shows only while a
                // spawn is being chosen and the cost is above 0 and at most the capacity; debug
                // mode skips the cost test. A cost of 0 hides it outside debug mode.
                buttons[5].visible = selectingSpawn && ((selectedCost > 0 && selectedCost <= CHARACTER_DATA.capacity) || PLAYER.debugMode);

                // Mount menus and the text box are updated every frame, whether or not input was
                // processed.
                foreach (var m in metaData)
                {
                    m.update(elapsed);
                }

                if (cloneName != null)
                {
                    cloneName.update(elapsed);
                }

                // The light points from the current grid cell towards the nearest star's cell. A
                // star one cell east in the same row gives (200000, 0, 100000), which normalises
                // to about (0.894, 0, 0.447); a star in the same cell gives (0, 0, 1).
                lightDirection = Vector3.Normalize(new Vector3((float)((PLAYER.currentSession.nearStarX - PLAYER.currentSession.grid.X) * 200000), (float)((PLAYER.currentSession.nearStarY - PLAYER.currentSession.grid.Y) * 200000), 100000));

                BACKDROP.reportPosition(cameraPos, PLAYER.currentSession.grid);
                // The flag is set by the key binding in updateInput. In a BattleSessionSC the flag
                // is cleared and the session handles the request. Otherwise the avatar's goal is
                // failed when a microcosm exists, the screen pops to Ship Navigation, and the
                // return skips the button updates; the flag itself is reset by the next Init.
                if (PLAYER.goInside)
                {
                    if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
                    {
                        PLAYER.goInside = false;
                        (PLAYER.currentSession as BattleSessionSC).goInside();
                    }
                    else
                    {
                        if (PROCESS_REGISTER.currentCosm != null)
                        {
                            PLAYER.avatar.goalFailed();
                        }
                        SCREEN_MANAGER.pop_screen("Ship Navigation");
                        return;
                    }
                }

                // Buttons update last, after input has changed their visibility for this frame.
                foreach (var c in buttons)
                {
                    c.update(elapsed);
                }
                base.Update(elapsed);
            }
        }

        /// <summary>
        /// Previous-frame input used to detect release edges. oldKeys is first assigned at the end
        /// of updateInput, because Init seeds only the keyboard and mouse states.
        /// </summary>
        KeyboardState oldState;
        MouseState oldMouse;
        Keys[] oldKeys;
        Vector2 mousePos;
        Vector2 screenCenter;
        Vector2 debugPos;
        Vector2 latencyPos;
        /// <summary>
        /// Public world-space data: the junk points scattered in Init, a counter, and the culling
        /// rectangle recomputed by each updateInput.
        /// </summary>
        public Vector2[] junk;
        public uint junkCounter;
        public Rectangle viewableArea;
        public Rectangle screenRect;
        /// <summary>
        /// Filled by BACKDROP.draw through an out parameter each frame and read by combinePasses.
        /// </summary>
        RenderTarget2D backdrop;
        RenderTarget2D occlusion;
        bool returnToMenu;
        bool pause;
        int screenHeight;
        int screenWidth;
        AnimatedButton quit;
        AnimatedButton save;
        private Rectangle quitBackground;
        private Rectangle quitBackground2;

        private List<SpaceTerrain> rocks;

        private float minScale;
        private float maxScale;
        private float scrollFactor;

        /// <summary>
        /// X and Y are the world point the camera looks down on; Z is its height above the ship
        /// plane, which sets the zoom. view and project are rebuilt from it in updateInput and
        /// consumed in Draw.
        /// </summary>
        private Vector3 cameraPos;
        private Vector3 cameraTarget;
        private Matrix view;
        private Matrix project;
        private float aspectRatio;
        private Microsoft.Xna.Framework.Plane shipPlane;
        private Vector3 lightDirection;
        private RenderTarget2D diffuseRT;
        private RenderTarget2D normalRT;
        private RenderTarget2D emissionRT;
        private RenderTarget2D depthRT;
        private RenderTarget2D lightRT;
        private RenderTarget2D shieldsRT;
        private RenderTarget2D arcsRT;
        private float damageGlowPulse;
        private bool testGlow;

        /// <summary>
        /// Steps, in order: button hover, fullscreen toggle, zoom, the go-inside binding, Escape,
        /// mouse wheel, panning, camera matrices, the world point under the mouse, the culling
        /// area, button clicks, then ship hover and menu clicks. The old input states are saved
        /// last, so the next call compares against this frame.
        /// </summary>
        public void updateInput(float elapsed)
        {
            KeyboardState newState = Keyboard.GetState();
            MouseState newMouse = Mouse.GetState();
            Rectangle clickPos = new Rectangle(newMouse.X, newMouse.Y, 1, 1);
            Keys[] newKeys = newState.GetPressedKeys();

            foreach (var button in buttons)
            {
                button.hover(clickPos);
            }

            // Alt+Enter acts on release. It toggles fullscreen in the first frame where Enter plus
            // an Alt key is no longer fully held after being held in the previous frame, so
            // letting go of Alt first also triggers it.
            if (!(newState.IsKeyDown(Keys.Enter) && (newState.IsKeyDown(Keys.LeftAlt) || newState.IsKeyDown(Keys.RightAlt))))
            {
                if (oldState.IsKeyDown(Keys.Enter) && (oldState.IsKeyDown(Keys.LeftAlt) || oldState.IsKeyDown(Keys.RightAlt)))
                {
                    CONFIG.toggleFullScreen();
                }
            }

            // Zoom by key changes Z in proportion to itself. At Z = 1500 and 1/60 s per frame,
            // PageUp adds 20, giving 1520; PageUp raises the camera and PageDown lowers it.
            if (newState.IsKeyDown(Keys.PageUp))
            {
                cameraPos.Z += 0.8f * cameraPos.Z * elapsed;
                cameraPos.Z = MathHelper.Clamp(cameraPos.Z, minScale, maxScale);
            }

            if (newState.IsKeyDown(Keys.PageDown))
            {
                cameraPos.Z -= 0.8f * cameraPos.Z * elapsed;
                cameraPos.Z = MathHelper.Clamp(cameraPos.Z, minScale, maxScale);
            }

            // The go-inside binding fires on release and is ignored while the clone-name box has
            // focus, so typing into it does not trigger it.
            if (!cloneName.hasFocus && CONFIG.keyBindings[29].wasJustReleased(oldKeys, newKeys, oldMouse, newMouse))
            {
                PLAYER.goInside = true;
            }

            // Escape acts on release. The first press leaves the text box when it has focus;
            // otherwise it pushes the pause screen.
            if (!newState.IsKeyDown(Keys.Escape))
            {
                if (oldState.IsKeyDown(Keys.Escape))
                {
                    if (cloneName.hasFocus)
                    {
                        cloneName.hasFocus = false;
                    }
                    else
                    {
                        SCREEN_MANAGER.push_screen("pause");
                    }
                }
            }

            // A positive wheel delta lowers Z and zooms in, scaled by the current height, so each
            // notch changes the view by the same proportion.
            if (newMouse.ScrollWheelValue != oldMouse.ScrollWheelValue)
            {
                cameraPos.Z -= (newMouse.ScrollWheelValue - oldMouse.ScrollWheelValue) * scrollFactor * cameraPos.Z;
                cameraPos.Z = MathHelper.Clamp(cameraPos.Z, minScale, maxScale);
                
            }

            // Screen-space mouse position, used for the software cursor and the tooltip.
            mouse = new Vector2(newMouse.X, newMouse.Y);

            // Keyboard panning moves 600 units per second, rounded to whole units: about 10 per
            // frame at 60 fps. The range test runs before the step, so the camera can end up one
            // step past influenceRange.
            if (!cloneName.hasFocus)
            {
                if (newState.IsKeyDown(Keys.D) || newState.IsKeyDown(Keys.Right))
                {
                    if (cameraPos.X < PLAYER.currentShip.position.X + influenceRange)
                    {
                        cameraPos.X += (float)Math.Round(600 * elapsed);
                    }
                }

                if (newState.IsKeyDown(Keys.A) || newState.IsKeyDown(Keys.Left))
                {
                    if (cameraPos.X > PLAYER.currentShip.position.X - influenceRange)
                    {
                        cameraPos.X -= (float)Math.Round(600 * elapsed);
                    }
                }

                if (newState.IsKeyDown(Keys.S) || newState.IsKeyDown(Keys.Down))
                {
                    if (cameraPos.Y < PLAYER.currentShip.position.Y + influenceRange)
                    {
                        cameraPos.Y += (float)Math.Round(600 * elapsed);
                    }
                }

                if (newState.IsKeyDown(Keys.W) || newState.IsKeyDown(Keys.Up))
                {
                    if (cameraPos.Y > PLAYER.currentShip.position.Y - influenceRange)
                    {
                        cameraPos.Y -= (float)Math.Round(600 * elapsed);
                    }
                }
            }

            // While the spawn panel is open, the camera is locked onto the player's ship and
            // panning has no lasting effect.
            if (drawSpawn)
            {
                cameraPos.X = PLAYER.currentShip.position.X;
                cameraPos.Y = PLAYER.currentShip.position.Y;
            }

            // The camera looks straight down at z = 0 below itself, with a 45° field of view and a
            // depth range of 1 to 1,000,000.
            cameraTarget = cameraPos;
            cameraTarget.Z = 0;
            view = Matrix.CreateLookAt(cameraPos, cameraTarget, Vector3.Up);
            project = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, 1, 1000000);
            // Mirrors the screen Y before unprojecting: a mouse at Y = 100 on a 1080-pixel screen
            // becomes 980.
            float mouseY = -(newMouse.Y - screenHeight);
            // Unprojecting at depths 0 and 1 gives the near and far points under the cursor; the
            // ray between them is intersected with the ship plane. If there is no hit, the world
            // point falls back to the origin.
            Vector3 nearPoint = SCREEN_MANAGER.Device.Viewport.Unproject(new Vector3(newMouse.X, mouseY, 0), project, view, Matrix.Identity);
            Vector3 farPoint = SCREEN_MANAGER.Device.Viewport.Unproject(new Vector3(newMouse.X, mouseY, 1), project, view, Matrix.Identity);

            Ray pickRay = new Ray(nearPoint, Vector3.Normalize(farPoint - nearPoint));

            float? intersect = pickRay.Intersects(shipPlane);

            Vector3 position = intersect != null ? pickRay.Position + pickRay.Direction * (float)intersect : Vector3.Zero;
            mousePos = new Vector2(position.X, position.Y);

            // tan(π/4) is 1, so the height is 2 × Z. At Z = 1500 that is 3000, with a width of
            // about 5333 at 16:9, centred on the camera; Draw and the G-buffer pass use it to
            // cull.
            viewableArea.Height = (int)(2f * cameraPos.Z * Math.Tan(MathHelper.PiOver4));
            viewableArea.Width = (int)(viewableArea.Height * aspectRatio);
            viewableArea.X = (int)(cameraPos.X - viewableArea.Width / 2);
            viewableArea.Y = (int)(cameraPos.Y - viewableArea.Height / 2);
            // A 1 by 1 world rectangle at the cursor, used for every world-space hit test below.
            Rectangle hover2World = new Rectangle((int)mousePos.X, (int)mousePos.Y, 1, 1);

            // Button clicks run before the world handling. A click that opens the spawn panel sets
            // drawSpawn, so the world block below is skipped in that same frame.
            updateButtons(newMouse, clickPos);
            // With the spawn panel closed, text focus is cleared every frame and hover is searched
            // again from scratch.
            if (!drawSpawn)
            {
                cloneName.hasFocus = false;
                hover = null;
                // hover becomes the first ship, in dictionary order, that is under the cursor,
                // belongs to the player's faction or the dead-ship faction, and lies within 400 of
                // the player's ship.
                foreach (var s in PLAYER.currentSession.allShips.Values)
                {
                    if (hover2World.Intersects(s.bBox) && (s.faction == PLAYER.avatar.faction || s.faction == CONFIG.deadShipFaction) && Vector2.Distance(s.position,PLAYER.currentShip.position) < 400)
                    {
                        hover = s;
                        break;
                    }
                }
                if (activeMenu != null)
                {
                    activeMenu.hover(hover2World);
                }
                else
                {
                    // With no drop-down open, the tooltip shows the turret selected in the mount
                    // menu under the cursor. The loop does not break, so with overlapping menus
                    // the last one in the list wins.
                    TurretType tip = TurretType.none;
                    foreach (var m in metaData)
                    {
                        if (hover2World.Intersects(m.region) && m.type == MetaNodeType.MountMenu)
                        {
                            tip = (m as MountMenu).selected;
                        }
                    }
                    setTip(tip);
                }
                if (SCREEN_MANAGER.toolTip != null)
                {
                    SCREEN_MANAGER.toolTip.position = mouse;
                }

                // Right-button release. If a drop-down is open, its result goes to the mount menu
                // that opened it, which also re-applies turrets, or else to doRightClick. The
                // drop-down then closes even if the click missed every option.
                if (!pause && newMouse.RightButton == ButtonState.Released && oldMouse.RightButton == ButtonState.Pressed)
                {
                    if (activeMenu != null)
                    {
                        string opt = activeMenu.processClick(hover2World);
                        if (opt != null && menuCallback != null)
                        {
                            
                            if (menuCallback.type == MetaNodeType.MountMenu)
                            {
                                (menuCallback as MountMenu).select(opt);
                                applyTurrets();
                            }
                        }
                        else if (opt != null)
                        {
                            doRightClick(opt);
                        }
                        activeMenu = null;
                        menuCallback = null;
                    }
                    else if (hover != null)
                    {
                        // The drop-down opens at the world point under the cursor, and its option
                        // strings must match the comparisons in doRightClick exactly. Docked ships
                        // get scrap, repair and, unless a reload is already pending, restock.
                        // Other ships get the tractor option only while the player's ship has a
                        // free dock spot.
                        activeMenu = new DropDown(mousePos);
                        if (PLAYER.currentShip.docked.Contains(hover))
                        {
                            activeMenu.addOption("Scrap and research", null);
                            activeMenu.addOption("Repair", null);
                            if (hover.data == null || !hover.data.reload)
                            {
                                activeMenu.addOption("Restock Ammo", null);
                            }
                        }
                        else if (PLAYER.currentShip.docked.Count < PLAYER.currentShip.docking.Count)
                        {
                            activeMenu.addOption("Tractor to dock", null);
                        }
                        selected = hover;
                        setMountMenu();
                    }
                }

                // Left-button release. An open drop-down is resolved as for the right button.
                // Otherwise a click on a mount menu opens that menu's drop-down; if several
                // overlap, the last one wins. A click elsewhere selects the hovered ship, or
                // clears the selection when nothing is hovered, and mount menus are rebuilt only
                // when the selection changes.
                if (!pause && newMouse.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed)
                {
                    if (activeMenu != null)
                    {
                        string opt = activeMenu.processClick(hover2World);
                        if (opt != null && menuCallback != null)
                        {
                            
                            if (menuCallback.type == MetaNodeType.MountMenu)
                            {
                                (menuCallback as MountMenu).select(opt);
                                applyTurrets();
                            }
                        }
                        else if (opt != null)
                        {
                            doRightClick(opt);
                        }
                        activeMenu = null;
                        menuCallback = null;
                    }
                    else
                    {
                        bool foundmeta = false;
                        foreach (var m in metaData)
                        {
                            if (hover2World.Intersects(m.region) && m.type == MetaNodeType.MountMenu)
                            {
                                var me = m as MountMenu;
                                activeMenu = me.getMenu(m.position);
                                menuCallback = me;
                                foundmeta = true;
                            }
                        }
                        if (!foundmeta && selected != hover)
                        {
                            selected = hover;
                            setMountMenu();
                        }
                    }
                }
            }

            // Saved at the end, so every edge test in the next call compares against this frame.
            oldKeys = newKeys;
            oldState = newState;
            oldMouse = newMouse;
        }

        /// <summary>
        /// Clears the tooltip for none, and fetches a new one only when the type differs from the
        /// last one. After a none, the next hovered type is fetched again.
        /// </summary>
        private void setTip(TurretType type)
        {
            if (type == TurretType.none)
            {
                SCREEN_MANAGER.toolTip = null;
            }
            else if (tipType != type)
            {
                SCREEN_MANAGER.toolTip = TURRET_BAG.getTip(type);
            }
            tipType = type;
        }

        /// <summary>
        /// Re-reads the viewport and rebuilds the layout. Button visibility is copied index by
        /// index from the old array, which has the same 11 entries; oldButtons is null if resize
        /// runs before Init.
        /// </summary>
        public override void resize()
        {
            latencyPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width - 300, 0);
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;
            Clickable[] oldButtons = buttons;
            positionThings();
            if (oldButtons != null)
            {
                for (int i = 0; i < buttons.Length; i++)
                {
                    buttons[i].visible = oldButtons[i].visible;
                }
            }
            quitBackground = new Rectangle(screenWidth / 2 - 100, screenHeight / 2 - 34, 200, 60);
            quitBackground2 = new Rectangle(screenWidth / 2 - 98, screenHeight / 2 - 32, 196, 56);
            screenRect = new Rectangle(0, 0, screenWidth, screenHeight);
            base.resize();
        }

        /// <summary>
        /// Runs on a left-button release while not paused. A click inside the visible text box
        /// gives it focus, and any other click takes focus away.
        /// </summary>
        private void updateButtons(MouseState newMouse, Rectangle clickPos)
        {
            if (newMouse.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed && !pause)
            {
                if (cloneName.visible && clickPos.Intersects(cloneName.region))
                {
                    cloneName.hasFocus = true;
                }
                else
                {
                    cloneName.hasFocus = false;
                }

                // Every visible button whose region contains the click runs its action, so
                // overlapping buttons would all fire in index order.
                foreach (var c in buttons)
                {
                    if (c.visible && clickPos.Intersects(c.region))
                    {
                        switch (c.action)
                        {
                            // Opens the spawn panel at design 0 of the current hull; selectedHull
                            // keeps its last value. Edit stays hidden because design 0 cannot be
                            // edited. With no hulls the panel opens, but selectingSpawn stays
                            // false and no preview is loaded.
                            case 1:
                                {
                                    selectedDesign = 0;
                                    selected = null;
                                    drawSpawn = true;
                                    buttons[1].visible = false;
                                    buttons[2].visible = true;
                                    buttons[3].visible = true;
                                    buttons[4].visible = true;
                                    buttons[7].visible = true;
                                    buttons[8].visible = true;
                                    buttons[10].visible = true;
                                    cloneName.visible = true;
                                    if (hulls.Count > 0)
                                    {
                                        selectedDesigns = CHARACTER_DATA.storedDesigns(hulls[selectedHull]);
                                        selectingSpawn = true;
                                        refreshSelection();
                                        loadPreview(CHARACTER_DATA.getTop(hulls[selectedHull]));
                                    }
                                    break;
                                }
                            // Next hull, wrapping to the start: with 3 hulls, index 2 goes to 0.
                            // Design selection restarts at 0 and the preview shows the hull's top
                            // layer.
                            case 2:
                                {
                                    if (hulls.Count == 0)
                                    {
                                        break;
                                    }
                                    selectedDesign = 0;
                                    selectedHull++;
                                    if (selectedHull >= hulls.Count)
                                    {
                                        selectedHull = 0;
                                    }
                                    selectedDesigns = CHARACTER_DATA.storedDesigns(hulls[selectedHull]);
                                    refreshSelection();
                                    loadPreview(CHARACTER_DATA.getTop(hulls[selectedHull]));
                                    break;
                                }
                            // Previous hull, wrapping to the end: with 3 hulls, index 0 goes to 2.
                            case 3:
                                {
                                    if (hulls.Count == 0)
                                    {
                                        break;
                                    }
                                    selectedDesign = 0;
                                    selectedHull--;
                                    if (selectedHull < 0)
                                    {
                                        selectedHull = hulls.Count - 1;
                                    }
                                    selectedDesigns = CHARACTER_DATA.storedDesigns(hulls[selectedHull]);
                                    refreshSelection();
                                    loadPreview(CHARACTER_DATA.getTop(hulls[selectedHull]));
                                    break;
                                }
                            case 4:
                                closeSpawnMenu();
                                break;
                            // Spawning needs at least one free dock spot on the player's ship;
                            // only whether one exists matters here. It also needs a cost within
                            // capacity, unless debug mode is on.
                            case 5:
                                {
                                    if (hulls.Count == 0)
                                    {
                                        break;
                                    }
                                    DockSpot openSpot = null;
                                    foreach (var ds in PLAYER.currentShip.docking)
                                    {
                                        if (ds.docked == null)
                                        {
                                            openSpot = ds;
                                        }
                                    }
                                    if (openSpot == null)
                                    {
                                        SCREEN_MANAGER.alerts.Enqueue("There are no open spots");
                                        break;
                                    }
                                    if (PLAYER.debugMode || selectedCost <= CHARACTER_DATA.capacity)
                                    {
                                        // The panel is closed before spawning. hulls and
                                        // selectedDesigns are not cleared by closeSpawnMenu, so
                                        // the indices used next are still valid.
                                        closeSpawnMenu();
                                        WorldActor actor = CHARACTER_DATA.spawnDesign(hulls[selectedHull], selectedDesigns[selectedDesign]);
                                        // A BattleSessionSC spawns through its own request.
                                        // Otherwise the ship is built locally with a new id and
                                        // the player faction, placed 200 right and 300 down from
                                        // the player's ship, added to the session, and given a
                                        // construction animation.
                                        if (PLAYER.currentSession != null && PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
                                        {
                                            (PLAYER.currentSession as BattleSessionSC).requestSpawn(actor);
                                        }
                                        else
                                        {
                                            Ship ship = actor.getShip(0);
                                            ship.setID(IDBAG.getUID());
                                            ship.setFaction(CONFIG.playerFaction);
                                            ship.grid = PLAYER.currentSession.grid;
                                            ship.position = PLAYER.currentShip.position;
                                            ship.position.X += 200;
                                            ship.position.Y += 300;
                                            PLAYER.currentSession.addLocalShip(ship, SessionEntry.preexisting);
                                            ship.constructionAnim = new ShipConstructionAnimation(ship, 8, PLAYER.currentSession, PLAYER.currentShip.id);
                                        }
                                    }
                                    else
                                    {
                                        SCREEN_MANAGER.alerts.Enqueue("Insufficient Credits");
                                    }
                                    break;
                                }
                            case 6:
                                applyTurrets();
                                break;
                            // Next design, wrapping to 0. Edit is shown for every design except
                            // index 0. Unlike a hull change, the preview uses the design's bottom
                            // layer. With 3 designs, index 2 wraps to 0 and hides Edit.
                            case 7:
                                {
                                    if (hulls.Count == 0)
                                    {
                                        break;
                                    }
                                    buttons[9].visible = false;
                                    selectedDesign++;
                                    if (selectedDesign >= selectedDesigns.Count)
                                    {
                                        selectedDesign = 0;
                                    }
                                    if (selectedDesign != 0)
                                    {
                                        buttons[9].visible = true;
                                    }
                                    refreshSelection();
                                    loadPreview(CHARACTER_DATA.getBot(hulls[selectedHull], selectedDesigns[selectedDesign]));
                                    break;
                                }
                            // Previous design, wrapping to the last. From index 0 with 3 designs
                            // it goes to 2 and shows Edit.
                            case 8:
                                {
                                    if (hulls.Count == 0)
                                    {
                                        break;
                                    }
                                    buttons[9].visible = false;
                                    selectedDesign--;
                                    if (selectedDesign < 0)
                                    {
                                        selectedDesign = selectedDesigns.Count - 1;
                                    }
                                    if (selectedDesign != 0)
                                    {
                                        buttons[9].visible = true;
                                    }
                                    refreshSelection();
                                    loadPreview(CHARACTER_DATA.getBot(hulls[selectedHull], selectedDesigns[selectedDesign]));
                                    break;
                                }
                            // Hands the selected hull and design to the design screen through
                            // PLAYER fields, then switches screens.
                            case 9:
                                {
                                    if (hulls.Count == 0)
                                    {
                                        break;
                                    }
                                    closeSpawnMenu();
                                    PLAYER.currentlyEditing = hulls[selectedHull];
                                    PLAYER.currentlyEditingDesign = selectedDesigns[selectedDesign];
                                    SCREEN_MANAGER.goto_screen("sdesign");
                                    break;
                                }
                            // Cloning needs a name that this hull does not already use; an empty
                            // box is checked the same way as any other name. On success the copy
                            // opens in the design screen; otherwise an alert asks for a unique
                            // name.
                            case 10:
                                {
                                    if (hulls.Count == 0)
                                    {
                                        break;
                                    }
                                    PLAYER.currentlyEditing = hulls[selectedHull];
                                    if (!CHARACTER_DATA.hasDesignName(PLAYER.currentlyEditing, cloneName.text))
                                    {
                                        CHARACTER_DATA.cloneDesign(PLAYER.currentlyEditing, selectedDesigns[selectedDesign], cloneName.text);
                                        PLAYER.currentlyEditingDesign = cloneName.text;
                                        closeSpawnMenu();
                                        SCREEN_MANAGER.goto_screen("sdesign");
                                    }
                                    else
                                    {
                                        SCREEN_MANAGER.alerts.Enqueue("enter a unique name for your design");
                                    }
                                    break;
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads cost and name for the current hull and design. It builds the cost label and
        /// centres it 160 pixels below the screen centre. If measuring the text throws, the label
        /// is placed uncentred, and the position is then snapped to whole pixels. A cost of 1500
        /// gives the label $1500, centred on its measured width.
        /// </summary>
        private void refreshSelection()
        {
            selectedCost = CHARACTER_DATA.designCost(hulls[selectedHull], selectedDesigns[selectedDesign]);
            selectedName = selectedDesigns[selectedDesign];
            if (selectedCost <= CHARACTER_DATA.capacity)
            {
                buttons[5].visible = true;
            }
            costText = "$" + selectedCost.ToString();
            try
            {
                costPos = screenCenter + vertOffset * 0.8f - SCREEN_MANAGER.Font1.MeasureString(costText) / 2f;
            }
            catch
            {
                costPos = screenCenter + vertOffset * 0.8f;
            }
            costPos.X = (int)costPos.X;
            costPos.Y = (int)costPos.Y;
        }

        /// <summary>
        /// Builds a hull-sized texture from the given pixels, with its origin at the integer-halved
        /// centre: a 33 by 20 hull gets origin (16, 10). The previous preview is freed first.
        /// </summary>
        private void loadPreview(Color[] pixels)
        {
            int width = CHARACTER_DATA.hullWidth(hulls[selectedHull]);
            int height = CHARACTER_DATA.hullHeight(hulls[selectedHull]);
            selectedOrigin = new Vector2((float)(width / 2), (float)(height / 2));
            if (preview != null)
            {
                preview.Dispose();
            }
            preview = new Texture2D(SCREEN_MANAGER.Device, width, height);
            preview.SetData(pixels);
        }

        /// <summary>
        /// drawSpawn means the spawn panel is shown; selectingSpawn is set only when it opened with
        /// at least one hull, and it gates Select in Update.
        /// </summary>
        bool selectingSpawn;
        Ship selected;
        Ship hover;
        Clickable[] buttons;
        Vector2 arrowOffset;
        Vector2 vertOffset;
        int selectedHull;
        int selectedDesign;
        /// <summary>
        /// hulls holds the names of unlocked hulls. selectedDesigns holds the stored design names
        /// for hulls[selectedHull]; the two indices select from these lists.
        /// </summary>
        List<string> hulls;
        List<string> selectedDesigns;
        bool drawSpawn;
        Vector2 selectedOrigin;
        string selectedName;
        ulong selectedCost;
        Texture2D preview;
        Vector2 costPos;
        string costText;

        Vector2 selectAtten;
        Vector2 unSelectAtten;

        /// <summary>
        /// activeMenu is the open drop-down. menuCallback is the mount menu that opened it, or null
        /// when the drop-down came from a ship right-click.
        /// </summary>
        DropDown activeMenu;
        /// <summary>
        /// The MountMenu nodes for the selected ship, built in mount order by setMountMenu.
        /// </summary>
        List<MetaNode> metaData;
        MetaNode menuCallback;

        private Vector2 tipTextPos;

        private int gunCount;

        const int turretBarWidth = 12;

        private Vector2 dnamePos;

        private TextInput cloneName;

        Vector2 turretAimArcOrig;
        Rectangle turretAimArc;
        Color turretAimColor;
        Vector2 turretStatusOrigin;
        Vector2 turretBarOrigin;
        Rectangle turretBarSource;
        Color turretBarColor;
        private ScaleBox budgetBox;
        private Vector2 budgetPos;

        private bool changedTurrets;
        private TurretType tipType;
        /// <summary>
        /// Frees the preview texture and returns every panel control to its closed state. The hull,
        /// design and cost selection are left as they were.
        /// </summary>
        private void closeSpawnMenu()
        {
            if (preview != null)
            {
                preview.Dispose();
                preview = null;
            }
            selectingSpawn = false;
            drawSpawn = false;
            buttons[1].visible = true;
            buttons[2].visible = false;
            buttons[3].visible = false;
            buttons[4].visible = false;
            buttons[5].visible = false;
            buttons[7].visible = false;
            buttons[8].visible = false;
            buttons[9].visible = false;
            buttons[10].visible = false;
            cloneName.visible = false;
            cloneName.text = "";
        }

        /// <summary>
        /// Dispatches on the exact option text from the drop-down and acts on selected. Afterwards
        /// the selection and drop-down are cleared and the mount menus rebuilt, which leaves them
        /// empty.
        /// </summary>
        private void doRightClick(string opt)
        {
            if (opt == "Scrap")
            {
                selected.performUndock(PLAYER.currentSession);
                PLAYER.currentSession.despawnShip(selected);
            }
            // Researches the ship's hull, dumps its cargo, then undocks and removes it. Each
            // storage is drained by taking its first item repeatedly until none is returned or no
            // current microcosm exists. Ships with a microcosm are drained through their cargo
            // bays, others through their stored metadata.
            if (opt == "Scrap and research")
            {
                CHARACTER_DATA.unlockHull(selected);
                if (selected.cosm != null)
                {
                    if (selected.cosm.cargoBays.Count > 0)
                    {
                        foreach (var b in selected.cosm.cargoBays)
                        {
                            if (b.storage != null)
                            {
                                InventoryItem item = b.storage.getFirstItem();
                                while (item != null && PROCESS_REGISTER.currentCosm != null)
                                {
                                    PROCESS_REGISTER.currentCosm.threadDumpCargo(item);
                                    item = b.storage.getFirstItem();
                                }
                            }
                        }
                    }
                }
                else if (selected.data != null && selected.data.storage != null)
                {
                    foreach (var s in selected.data.storage)
                    {
                        InventoryItem item = s.getFirstItem();
                        while (item != null && PROCESS_REGISTER.currentCosm != null)
                        {
                            PROCESS_REGISTER.currentCosm.threadDumpCargo(item);
                            item = s.getFirstItem();
                        }
                    }
                }

                selected.performUndock(PLAYER.currentSession);
                PLAYER.currentSession.despawnShip(selected);
            }
            // Restores alpha to 255 on every tile whose bottom-layer colour is not black, for both
            // layers. Each change is recorded with its index, a layer flag (true for top, false
            // for bottom) and the amount restored: an alpha of 200 records 55.
            if (opt == "Repair")
            {
                SpriteUpdate data = SpriteUpdate.newPooled();
                bool dataChanged = false;
                for (int i = 0; i < selected.topD.Length; i++)
                {
                    if (selected.botD[i].R != 0 || selected.botD[i].G != 0 || selected.botD[i].B != 0)
                    {
                        if (selected.topD[i].A < 255)
                        {
                            dataChanged = true;
                            data.add(i, true, false, (byte)(255 - selected.topD[i].A));
                            selected.dataChangedT = true;
                            selected.topD[i].A = 255;
                        }
                    }
                    if (selected.botD[i].R != 0 || selected.botD[i].G != 0 || selected.botD[i].B != 0)
                    {
                        if (selected.botD[i].A < 255)
                        {
                            dataChanged = true;
                            data.add(i, false, false, (byte)(255 - selected.botD[i].A));
                            selected.dataChangedB = true;
                            selected.botD[i].A = 255;
                        }
                    }
                }
                // A pooled update is published only when at least one tile changed; the
                // dataChanged flags mark which layer textures need refreshing.
                if (dataChanged)
                {
                    selected.publisher.publishClient(data);
                }
            }
            // A ship with a live microcosm is told to rearm. A ship without one gets metadata,
            // created if missing, with reload set, which also hides this option in the next
            // drop-down.
            if (opt == "Restock Ammo")
            {
                if (selected.cosm != null)
                {
                    if (selected.cosm.alive)
                    {
                        selected.cosm.rearm = true;
                    }
                }
                else
                {
                    if (selected.data == null)
                    {
                        selected.data = new CosmMetaData();
                    }

                    selected.data.reload = true;
                }
            }
            // Docks the ship to the first free spot on the player's ship, linking that spot's
            // pivot tile to the pivot of the ship's first dock spot. If there is no free spot, or
            // the ship has no dock spots, nothing happens.
            if (opt == "Tractor to dock")
            {
                DockSpot def = null;
                foreach (var ds in PLAYER.currentShip.docking)
                {
                    if (ds.docked == null)
                    {
                        def = ds;
                        break;
                    }
                }
                if (def != null)
                {
                    if (selected.docking != null && selected.docking.Count > 0)
                    {
                        PLAYER.currentShip.connectShips(selected, def.pivotTile, selected.docking.First().pivotTile);
                    }
                }
            }

            activeMenu = null;
            selected = null;
            setMountMenu();
        }

        /// <summary>
        /// Collects the chosen turret of each mount menu, in the order given by the list's own
        /// sort, so element k belongs to mount k. The list is stored with the ship's layout when a
        /// game exists. Then it is either sent through the battle session or used to rebuild the
        /// turrets and the microcosm locally.
        /// </summary>
        private void applyTurrets()
        {
            metaData.Sort();
            Queue<TurretType> turrets = new Queue<TurretType>();
            TurretType[] tosend;
            foreach (var m in metaData)
            {
                if (m.type == MetaNodeType.MountMenu)
                {
                    var me = m as MountMenu;
                    turrets.Enqueue(me.selected);
                }
            }
            tosend = new TurretType[turrets.Count];
            for (int i = 0; i < tosend.Count(); i++)
            {
                tosend[i] = turrets.Dequeue();
            }

            if (PLAYER.currentGame != null)
            {
                // Stores the turret list together with the ship's bottom-layer data and marks the
                // turrets as changed.
                PLAYER.currentGame.storeLastTurrets(selected.botD, tosend);
                changedTurrets = true;
            }

            if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
            {
                (PLAYER.currentSession as BattleSessionSC).sendTurrets(selected.id,tosend);
            }
            else
            {
                // Local path: new turret objects are created from the type list and each non-null
                // one is tied to the ship and its id.
                selected.turrets = TURRET_BAG.makeTurrets(tosend);
                foreach (var t in selected.turrets)
                {
                    if (t != null)
                    {
                        t.ship = selected;
                        t.source = selected.id;
                    }
                }

                // Living crew are counted in a byte, which wraps to 0 past 255. The old microcosm
                // is marked not alive and replaced by a new one built from the ship's layers and
                // that crew count, then initialised.
                byte i = 0;
                if (selected.cosm != null)
                {
                    foreach (Crew c in selected.cosm.crew.Values)
                    {
                        if (c.state != CrewState.dead)
                        {
                            i++;
                        }
                    }
                    selected.cosm.alive = false;
                }
                selected.cosm = new MicroCosm(selected, selected.topD, selected.botD, i);
                selected.cosm.init();
            }
        }

        /// <summary>
        /// Rebuilds one mount menu per powered turret mount tile of the selected ship. Menu k
        /// corresponds to turret slot k, and each menu offers every unlocked turret whose name
        /// contains the mount type's name.
        /// </summary>
        private void setMountMenu()
        {
            metaData.Clear();
            if (selected != null)
            {
                Matrix rotMatrix = Matrix.CreateRotationZ(selected.rotationAngle);
                int count = 0;
                for (int i = 0; i < selected.botD.Length; i++)
                {
                    Module module = TILEBAG.getModule(selected.botD[i]);

                    if (module != null && module.type == ModuleType.powered_mount)
                    {
                        PoweredTurretMount mount = module as PoweredTurretMount;
                        // A tile index becomes grid coordinates, which are shifted by the mount
                        // offset and made relative to the art origin. They are then rotated with
                        // the ship and moved to its position: on a 64-wide layer, index 130 is
                        // tile (2, 2).
                        float xPos = i % selected.bot.Width;
                        float yPos = i / selected.bot.Width;
                        xPos += mount.offset.X;
                        yPos += mount.offset.Y;
                        xPos -= selected.artOrigin.X;
                        yPos -= selected.artOrigin.Y;
                        MountMenu mm = new MountMenu(Vector2.Transform(new Vector2(xPos, yPos), rotMatrix) + selected.position, count);
                        mm.order = count;
                        {

                            string mounttype = mount.mountType.ToString();
                            foreach (var possible in CHARACTER_DATA.unlockedTurrets())
                            {
                                if (possible.ToString().Contains(mounttype))
                                {
                                    mm.addTurret(possible);
                                }
                            }
                            // When the ship has fewer turret slots than mounts, the array grows to
                            // count + 1, copying the existing turrets. The new slot is null, so
                            // its menu starts on none.
                            if (count >= selected.turrets.Length)
                            {
                                Turret[] temp = new Turret[count + 1];
                                for (int j = 0; j < selected.turrets.Length; j++)
                                {
                                    temp[j] = selected.turrets[j];
                                }
                                selected.turrets = temp;
                                mm.select("none");
                            }
                            // Where a turret exists in this slot, the menu preselects it by the
                            // turret type's display name.
                            if (selected.turrets[count] != null)
                            {
                                mm.select(TURRET_BAG.turNames[selected.turrets[count].type]);
                            }

                            count++;
                            metaData.Add(mm);
                        }
                    }
                }
                // Menus on adjacent mounts can overlap, so they are pushed apart before being
                // drawn or hit-tested.
                fixOverlaps();
            }
        }

        /// <summary>
        /// For each ordered pair, menu j moves one pixel at a time away from menu i, along the axis
        /// with the larger gap, until they no longer intersect; region and position move together.
        /// If i is at X 100 and j at 110 with Y 3 apart, j steps right. Exactly coincident regions
        /// push j right.
        /// </summary>
        private void fixOverlaps()
        {
            for (int i = 0; i < metaData.Count; i++)
            {
                for (int j = 0; j < metaData.Count; j++)
                {
                    if (j != i)
                    {
                        while (metaData[i].region.Intersects(metaData[j].region))
                        {
                            int diffY = Math.Abs(metaData[i].region.Y - metaData[j].region.Y);
                            if (Math.Abs(metaData[i].region.X - metaData[j].region.X) >= diffY)
                            {
                                if (metaData[i].region.X <= metaData[j].region.X)
                                {
                                    metaData[j].region.X++;
                                    metaData[j].position.X++;
                                }
                                else
                                {
                                    metaData[j].region.X--;
                                    metaData[j].position.X--;
                                }
                            }
                            else
                            {
                                if (metaData[i].region.Y <= metaData[j].region.Y)
                                {
                                    metaData[j].region.Y++;
                                    metaData[j].position.Y++;
                                }
                                else
                                {
                                    metaData[j].region.Y--;
                                    metaData[j].position.Y--;
                                }
                            }
                        }
                    }
                }
            }

            // A second identical pass settles overlaps that moves in the first pass created with
            // menus already checked. Overlaps created during this pass are not revisited.
            for(int i = 0; i < metaData.Count; i++)
            {
                for (int j = 0; j < metaData.Count; j++)
                {
                    if (j != i)
                    {
                        while (metaData[i].region.Intersects(metaData[j].region))
                        {
                            int diffY = Math.Abs(metaData[i].region.Y - metaData[j].region.Y);
                            if (Math.Abs(metaData[i].region.X - metaData[j].region.X) >= diffY)
                            {
                                if (metaData[i].region.X <= metaData[j].region.X)
                                {
                                    metaData[j].region.X ++;
                                    metaData[j].position.X++;
                                }
                                else
                                {
                                    metaData[j].region.X --;
                                    metaData[j].position.X--;
                                }
                            }
                            else
                            {
                                if (metaData[i].region.Y <= metaData[j].region.Y)
                                {
                                    metaData[j].region.Y++;
                                    metaData[j].position.Y++;
                                }
                                else
                                {
                                    metaData[j].region.Y--;
                                    metaData[j].position.Y--;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lights from animations and the selected ship are queued before drawPasses, because
        /// drawLightMap reads them; LIGHTBAG is reset only after post-processing. World sprites are
        /// then drawn with the camera effect in three blend passes. After that come mount menus,
        /// far-zoom icons and finally screen-space UI.
        /// </summary>
        public override void Draw(GameTime gameTime, SpriteBatch batch)
        {
            SCREEN_MANAGER.spriteBasic.Parameters["View"].SetValue(view);
            SCREEN_MANAGER.spriteBasic.Parameters["Projection"].SetValue(project);
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicPixelNO;
            SCREEN_MANAGER.spriteBasicIntensity.SetValue(1.0f);

            grid = PLAYER.currentShip.grid;

            foreach (var a in PLAYER.currentSession.animations)
            {
                a.bid();
            }

            if (testGlow)
            {
                LIGHTBAG.bid(mousePos, Color.White, new Vector2(1f, 200));
            }

            Vector4 flaresettings = Vector4.Zero;

            // Renders the starfield background into backdrop, which combinePasses reads later in
            // this frame.
            BACKDROP.draw(out backdrop, diffuseRT, depthRT, lightRT, shieldsRT, batch,
                PLAYER.currentSession.lightColor, PLAYER.currentSession.ambLightColor, PLAYER.currentSession.lightIntensity, lightDirection, ref flaresettings);

            if (selected != null)
            {
                LIGHTBAG.bid(selected.position, selectGlow, selectAtten);
            }

            drawPasses(batch);

            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;

            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic, null);

            // Shards are culled by grid and view area. Cargo pods below are drawn at half scale
            // without culling.
            foreach (var shard in PLAYER.currentSession.shards)
            {
                if (shard.grid == grid && shard.bBox.Intersects(viewableArea))
                {
                    batch.Draw(shard.top, shard.position, null, Color.White, shard.rotationAngle, shard.artOrigin, 1f, SpriteEffects.None, 0.4f);
                }
            }

            foreach (var c in PLAYER.currentSession.cargo)
            {
                batch.Draw(SCREEN_MANAGER.GameArt[101], c.position, null, Color.White, 0, CargoPod.origin, 0.5f, SpriteEffects.None, 0.6f);
            }

            foreach (var b in PLAYER.currentSession.myBullets)
            {
                // Only bullets without an animation are drawn as plain sprites here.
                if (b.anim == null && b.grid == grid)
                {
                    batch.Draw(b.art, b.position, null, Color.White, b.rotationAngle, b.artOrigin, b.scale, SpriteEffects.None, 0.0f);
                }
            }

            foreach (var m in PLAYER.currentSession.allMissiles)
            {
                if (m.grid == grid)
                {
                    // Missiles are drawn as simple sprites when they have no controller or their
                    // controller asks for simple rendering, tinted to 80% of the session light
                    // colour.
                    if (m.controller == null || m.controller.simpleRendering)
                    {
                        batch.Draw(m.art, m.position, null, PLAYER.currentSession.lightColor*0.8f, m.rotationAngle, m.artOrigin, m.scale, SpriteEffects.None, 0.0f);
                    }
                }
            }

            foreach (var a in PLAYER.currentSession.animations)
            {
                a.drawUnder(batch);
            }

            batch.End();

            batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic, null);

            foreach (var a in PLAYER.currentSession.animations)
            {
                a.drawAdd(batch);
            }

            batch.End();

            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic, null);

            foreach (var a in PLAYER.currentSession.animations)
            {
                a.draw(batch);
            }

            batch.End();

            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicPixel;

            // Post-processing takes the lit scene and shield layers that applyToScreen wrote into
            // lightRT and shieldsRT.
            SCREEN_MANAGER.postProcessing.Draw(lightRT, shieldsRT, null);

            LIGHTBAG.reset();

            // Mount menus and the drop-down use the camera effect because their positions are
            // world coordinates from setMountMenu and updateInput.
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);

            foreach (var m in metaData)
            {
                m.draw(batch);
            }
            if (activeMenu != null)
            {
                activeMenu.draw(batch);
            }

            batch.End();

            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic, null);

            // Once zoomed out past a height of 4000, ships and stations in view get icons at 10x
            // scale. The player's own ship gets no icon, and dead-faction ships use a different
            // one.
            if (cameraPos.Z > 4000)
            {
                foreach (var s in PLAYER.currentSession.allShips.Values)
                {
                    if (s.grid == grid && s.bBox.Intersects(viewableArea))
                    {
                        if (s.faction != CONFIG.deadShipFaction)
                        {
                            if (s != PLAYER.currentShip)
                            {
                                batch.Draw(SCREEN_MANAGER.GameArt[53], s.position, null, Color.White, s.rotationAngle, UNavigation.iconOffset, 10f, SpriteEffects.None, 0.3f);
                            }
                        }
                        else
                        {
                            batch.Draw(SCREEN_MANAGER.GameArt[96], s.position, null, Color.White, s.rotationAngle, MiniMap.neutralIconOffset, 10f, SpriteEffects.None, 0.3f);
                        }
                    }
                }

                foreach (var s in PLAYER.currentSession.stations)
                {
                    if (s.grid == grid && s.bBox.Intersects(viewableArea))
                    {
                        batch.Draw(SCREEN_MANAGER.GameArt[7], s.position, null, Color.White, s.rotationAngle, UNavigation.icon2Offset, 10f, SpriteEffects.None, 0.3f);
                    }
                }
            }

            batch.End();

            // Screen-space batch with no effect: first a full-screen fog tint, then the panel and
            // UI in pixel coordinates.
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, null);

            batch.Draw(SCREEN_MANAGER.white, screenRect, PLAYER.currentSession.fogColor);

            // The spawn panel darkens everything behind it; the preview, cost, name and tip are
            // drawn only once a preview exists.
            if (drawSpawn)
            {
                batch.Draw(SCREEN_MANAGER.white, screenRect, quitBackSource, dim);
                cloneName.Draw(batch);

                if (preview != null)
                {
                    batch.Draw(preview, screenCenter, null, Color.White, 0, selectedOrigin, 1.0f, SpriteEffects.None, 0.0f);
                    batch.DrawString(SCREEN_MANAGER.Font1, costText, costPos, Color.Yellow);
                    batch.DrawString(SCREEN_MANAGER.Font1, selectedName, dnamePos, Color.Yellow);
                    batch.DrawString(SCREEN_MANAGER.Font1, "Tip: Capture ships and reverse engineer them to unlock new designs", tipTextPos, Color.Yellow);
                }
            }

            if (SCREEN_MANAGER.showUI)
            {
                try
                {
                    // Drawing the debug text can throw, for example on a character the font lacks;
                    // in that case the text is cleared so later frames do not fail again.
                    batch.DrawString(SCREEN_MANAGER.Font1, SCREEN_MANAGER.debug1, debugPos, CONFIG.textColor, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                }
                catch
                {
                    SCREEN_MANAGER.debug1 = "";
                }
                if (PLAYER.currentGame != null)
                {
                    budgetBox.draw(batch, Color.White);
                    batch.DrawString(SCREEN_MANAGER.LCDFont, "STATION CAPACITY:  " + CHARACTER_DATA.capacity.ToString(), budgetPos, turretBarColor, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                }

                // The paused menu restarts the batch with default settings so it draws over
                // everything before it.
                if (pause)
                {
                    batch.End();
                    batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null);
                    batch.Draw(SCREEN_MANAGER.white, screenRect, dim);
                    batch.Draw(SCREEN_MANAGER.MenuArt[89], screenCenter - SCREEN_MANAGER.pauseMenuOrigin, Color.White);
                    if (PLAYER.currentGame != null)
                    {
                        save.Draw(batch);
                    }
                    quit.Draw(batch);
                }
                // Quit and save are made visible only while paused; updateButtons sees this in the
                // next frame.
                quit.visible = pause;
                save.visible = pause;

                foreach (var c in buttons)
                {
                    c.Draw(batch);
                }
            }

            //get the gosh dang cursor in there.
            if (!CONFIG.hardwareCursor)
            {
                // Software cursor: drawn last so it is on top, shifted by the (4, 4) hotspot
                // offset, from a 24 by 27 source area.
                batch.Draw(SCREEN_MANAGER.AnimSheets[14], mouse - mouseOrigin, mouseSource, Color.White);
            }

            batch.End();
            base.Draw(gameTime, batch);
        }

        /// <summary>
        /// Gives every effect the current camera matrices and the glow timer, sets point sampling
        /// on slots 0 to 5, and runs the G-buffer, light, combine and reflection passes in that
        /// order. Slots 1 to 5 are then unbound, so no render target stays attached as a texture
        /// when it is next set as a target.
        /// </summary>
        private void drawPasses(SpriteBatch batch)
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
            combinePasses(batch);
            applyToScreen(batch);

            SCREEN_MANAGER.Device.Textures[1] = null;
            SCREEN_MANAGER.Device.Textures[2] = null;
            SCREEN_MANAGER.Device.Textures[3] = null;
            SCREEN_MANAGER.Device.Textures[4] = null;
            SCREEN_MANAGER.Device.Textures[5] = null;
        }

        /// <summary>
        /// Writes depth, diffuse, normal and emission in one pass through four simultaneous
        /// targets, in the order the Solid technique outputs them. Rocks, stations with their
        /// turrets, and ships with their turrets are drawn; a second pass draws ship shields into
        /// shieldsRT.
        /// </summary>
        private void drawBumpyStuff(SpriteBatch batch)
        {
            // Unbinds all targets before binding the group of four, so none of them is still bound
            // elsewhere.
            SCREEN_MANAGER.Device.SetRenderTargets(null);
            SCREEN_MANAGER.Device.SetRenderTargets(depthRT, diffuseRT, normalRT, emissionRT);
            SCREEN_MANAGER.Device.Clear(backgroundClear);

            SCREEN_MANAGER.baseMat.CurrentTechnique = SCREEN_MANAGER.baseMat.Techniques["Solid"];

            // Immediate mode applies the effect at each Draw call, so the per-sprite texture and
            // rotation parameters set before each draw take effect for that sprite.
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null, SCREEN_MANAGER.baseMat);
            SCREEN_MANAGER.baseMat.Parameters["DamageTexture"].SetValue(SCREEN_MANAGER.damageTexture);
            // Rocks and stations write order 1; each ship writes its own id. applyToScreen sets
            // depthOrder the same way.
            SCREEN_MANAGER.baseOrder.SetValue(1);
            // Fills the reused rocks list with the terrain pieces inside the view area.
            PLAYER.currentSession.terrain.GetItems(viewableArea, ref rocks);
            foreach (var rock in rocks)
            {
                SCREEN_MANAGER.baseMat.Parameters["BotTexture"].SetValue(rock.top);
                SCREEN_MANAGER.baseMat.Parameters["NormalTexture"].SetValue(rock.bump);
                SCREEN_MANAGER.baseMat.Parameters["SpecTexture"].SetValue(rock.spec);
                SCREEN_MANAGER.baseMat.Parameters["EmissTexture"].SetValue(rock.emit);
                SCREEN_MANAGER.baseRotation.SetValue(rock.rotationAngle);
                batch.Draw(rock.top, rock.position, null, Color.White, rock.rotationAngle, rock.artOrigin, 1f, SpriteEffects.None, 1f);
            }
            foreach (var s in PLAYER.currentSession.stations)
            {
                if (s.grid == grid && s.bump != null && s.bBox.Intersects(viewableArea))
                {
                    SCREEN_MANAGER.baseMat.Parameters["BotTexture"].SetValue(s.bot);
                    SCREEN_MANAGER.baseMat.Parameters["NormalTexture"].SetValue(s.bump);
                    SCREEN_MANAGER.baseMat.Parameters["SpecTexture"].SetValue(s.spec);
                    SCREEN_MANAGER.baseMat.Parameters["EmissTexture"].SetValue(s.emit);
                    SCREEN_MANAGER.baseRotation.SetValue(s.rotationAngle);
                    batch.Draw(s.top, s.position, null, Color.White, s.rotationAngle, s.artOrigin, 1f, SpriteEffects.None, 1f);

                    if (s.turrets != null)
                    {
                        foreach (var t in s.turrets)
                        {
                            if (t != null && t.visible && t.art != null)
                            {
                                SCREEN_MANAGER.baseMat.Parameters["BotTexture"].SetValue(t.art);
                                SCREEN_MANAGER.baseMat.Parameters["NormalTexture"].SetValue(t.bump);
                                SCREEN_MANAGER.baseMat.Parameters["SpecTexture"].SetValue(t.spec);
                                SCREEN_MANAGER.baseMat.Parameters["EmissTexture"].SetValue(t.emit);
                                SCREEN_MANAGER.baseRotation.SetValue(t.rotationAngle);
                                batch.Draw(t.art, t.position, null, Color.White, t.rotationAngle, t.origin, 1f, SpriteEffects.None, 1f);
                            }
                        }
                    }
                }
            }
            foreach (var s in PLAYER.currentSession.allShips.Values)
            {
                if (s.grid == grid && s.bump != null && s.bBox.Intersects(viewableArea))
                {
                    SCREEN_MANAGER.baseMat.Parameters["BotTexture"].SetValue(s.bot);
                    SCREEN_MANAGER.baseMat.Parameters["NormalTexture"].SetValue(s.bump);
                    SCREEN_MANAGER.baseMat.Parameters["SpecTexture"].SetValue(s.spec);
                    SCREEN_MANAGER.baseMat.Parameters["EmissTexture"].SetValue(s.emit);
                    SCREEN_MANAGER.baseRotation.SetValue(s.rotationAngle);
                    SCREEN_MANAGER.baseOrder.SetValue((int)s.id);
                    SCREEN_MANAGER.baseSize.SetValue(new Vector2(s.bot.Width, s.bot.Height));
                    batch.Draw(s.top, s.position, null, Color.White, s.rotationAngle, s.artOrigin, 1f, SpriteEffects.None, 1f);

                    if (s.turrets != null)
                    {
                        foreach (var t in s.turrets)
                        {
                            if (t != null && t.visible && t.art != null)
                            {
                                SCREEN_MANAGER.baseMat.Parameters["BotTexture"].SetValue(t.art);
                                SCREEN_MANAGER.baseMat.Parameters["NormalTexture"].SetValue(t.bump);
                                SCREEN_MANAGER.baseMat.Parameters["SpecTexture"].SetValue(t.spec);
                                SCREEN_MANAGER.baseMat.Parameters["EmissTexture"].SetValue(t.emit);
                                SCREEN_MANAGER.baseRotation.SetValue(t.rotationAngle);
                                batch.Draw(t.art, t.position, null, Color.White, t.rotationAngle, t.origin, 1f, SpriteEffects.None, 1f);
                            }
                        }
                    }
                }
            }

            batch.End();

            // The shield pass changes no parameters between sprites, so a deferred batch is
            // enough. It draws each visible ship's bottom layer with the Shield technique on a
            // black target.
            SCREEN_MANAGER.Device.SetRenderTargets(shieldsRT);
            SCREEN_MANAGER.Device.Clear(Color.Black);
            SCREEN_MANAGER.baseMat.CurrentTechnique = SCREEN_MANAGER.baseMat.Techniques["Shield"];

            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null, SCREEN_MANAGER.baseMat);
            foreach (Ship s in PLAYER.currentSession.allShips.Values)
            {
                if (s.grid == grid && s.bump != null && s.bBox.Intersects(viewableArea))
                {
                    batch.Draw(s.bot, s.position, null, Color.White, s.rotationAngle, s.artOrigin, 1f, SpriteEffects.None, 1f);
                }
            }

            batch.End();
        }

        /// <summary>
        /// Builds the light buffer additively from normalRT. One full-screen draw applies the
        /// session's dominant light and ambient colour. Point lights follow in groups of four per
        /// draw, and a final partial group is padded with zero-intensity entries. Six lights give
        /// two draws, the second with two real and two empty slots; zero lights give no point-light
        /// draws.
        /// </summary>
        private void drawLightMap(SpriteBatch batch)
        {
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
            float[] falloffs = new float[4];
            Vector3[] positions = new Vector3[4];

            int z = 0;
            int i = 0;
            while (z < LIGHTBAG.lights.Count)
            {
                colors[i] = LIGHTBAG.lights[z].color;
                intensities[i] = LIGHTBAG.lights[z].intensity;
                falloffs[i] = LIGHTBAG.lights[z].attenuation;
                positions[i] = LIGHTBAG.lights[z].position;
                z++;
                i++;
                if (i == 4)
                {
                    SCREEN_MANAGER.lightColor.SetValue(colors);
                    SCREEN_MANAGER.lightIntense.SetValue(intensities);
                    SCREEN_MANAGER.lightDecay.SetValue(falloffs);
                    SCREEN_MANAGER.lightPos.SetValue(positions);
                    batch.Draw(normalRT, Vector2.Zero, Color.White);
                    i = 0;
                }
            }
            if (i > 0)
            {
                while (i < 4)
                {
                    colors[i] = Vector3.Zero;
                    intensities[i] = 0;
                    falloffs[i] = 0;
                    positions[i] = Vector3.Zero;
                    i++;
                }
                SCREEN_MANAGER.lightColor.SetValue(colors);
                SCREEN_MANAGER.lightIntense.SetValue(intensities);
                SCREEN_MANAGER.lightDecay.SetValue(falloffs);
                SCREEN_MANAGER.lightPos.SetValue(positions);
                batch.Draw(normalRT, Vector2.Zero, Color.White);
            }

            batch.End();
        }

        private void combinePasses(SpriteBatch batch)
        {
            //Time to combine diffuse, light and the background render targets...

            SCREEN_MANAGER.Device.SetRenderTarget(diffuseRT);
            // diffuseRT is overwritten with the combined image. This is safe only because
            // drawLightMap has already read its G-buffer contents.
            SCREEN_MANAGER.Device.Clear(Color.Black);
            SCREEN_MANAGER.combine.Parameters["DepthTexture"].SetValue(depthRT);
            SCREEN_MANAGER.combine.Parameters["EmissTexture"].SetValue(emissionRT);
            SCREEN_MANAGER.combine.Parameters["ShieldTexture"].SetValue(shieldsRT);
            SCREEN_MANAGER.combine.Parameters["BackgroundTexture"].SetValue(backdrop);
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null, SCREEN_MANAGER.combine);
            batch.Draw(lightRT, Vector2.Zero, Color.White);
            batch.End();

        }

        /// <summary>
        /// Runs reflections over the combined image and writes to lightRT and shieldsRT at once.
        /// Engine and jet effects are then added with depth testing, along with dock spot markers
        /// while the player's docking is active. Draw sends the two targets to post-processing.
        /// </summary>
        private void applyToScreen(SpriteBatch batch)
        {

            // Texture slots 1 and 2 are cleared before lightRT and shieldsRT are bound as targets,
            // since they may still be attached from the combine pass.
            SCREEN_MANAGER.Device.Textures[1] = null;
            SCREEN_MANAGER.Device.Textures[2] = null;

            SCREEN_MANAGER.Device.SetRenderTargets(lightRT, shieldsRT);
            SCREEN_MANAGER.Device.Clear(Color.Black);
            SCREEN_MANAGER.reflections.Parameters["NormalTexture"].SetValue(normalRT);
            SCREEN_MANAGER.reflections.Parameters["ReflectivityTexture"].SetValue(emissionRT);
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null, SCREEN_MANAGER.reflections);
            batch.Draw(diffuseRT, Vector2.Zero, screenRect, Color.White);
            batch.End();

            SCREEN_MANAGER.depthTest.Parameters["DepthTexture"].SetValue(depthRT);

            batch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.PointClamp, null, null, SCREEN_MANAGER.depthTest);
            // Stations test against order 1 and ships against their own id, matching what the
            // G-buffer pass wrote.
            SCREEN_MANAGER.depthOrder.SetValue(1);
            foreach (var s in PLAYER.currentSession.stations)
            {
                if (s.grid == grid && s.bBox.Intersects(viewableArea))
                {
                    if (PLAYER.currentShip.dockingActive)
                    {
                        foreach (var d in s.docking)
                        {
                            d.draw(batch);
                        }
                    }
                }
            }
            foreach (var s in PLAYER.currentSession.allShips.Values)
            {
                if (s.grid == grid && s.bBox.Intersects(viewableArea))
                {
                    SCREEN_MANAGER.depthOrder.SetValue((int)s.id);
                    foreach (var b in s.engineAnims)
                    {
                        b.drawAdd(batch);
                    }
                    foreach (var b in s.allJets)
                    {
                        b.drawAdd(batch);
                    }
                    if (PLAYER.currentShip.dockingActive)
                    {
                        foreach (var d in s.docking)
                        {
                            d.draw(batch);
                        }
                    }
                }
            }

            batch.End();
        }
    }
}
