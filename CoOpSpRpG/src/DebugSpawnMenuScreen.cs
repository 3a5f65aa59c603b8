/*
 * A debug screen that pauses the running session so ships can be spawned, dragged, rotated,
 * deleted, and gathered into a flotilla that is exported to disk or loaded back. Init resets the
 * widgets and pauses the session. positionThings builds every widget, the thumbnail grid and the
 * render targets, and resize calls it again. Each Update runs updateInput, which turns mouse and
 * keyboard edges into camera moves, spawns and drops, and then calls cameraLogic. Draw runs a
 * deferred pipeline (drawBumpyStuff, drawLightMap, combinePasses, applyToScreen), then sprite
 * layers and the UI. Widget glow flags are the shared selection state that spawning and exporting
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Windows.Forms;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;
using System.Threading;
using System.Collections.Concurrent;
using WaywardExtensions;

namespace CoOpSpRpG
{
    /// <summary>
    /// Glow flags on its buttons and check boxes are the selected options. Spawning reads them for
    /// faction and threats, and export reads them for the file format.
    /// </summary>
    public class DebugSpawnMenuScreen : Screen
    {
        /// <summary>
        /// Previous frame's keyboard, mouse and pressed keys. They are stored at the end of
        /// updateInput, and release edges are found by comparing "up now" with "down in this
        /// snapshot".
        /// </summary>
        KeyboardState oldState;
        MouseState oldMouse;
        Keys[] oldKeys;
        /// <summary>
        /// Found each frame by casting the mouse ray onto shipPlane and adding the camera offset.
        /// It is forced to zero if the ray produces NaN.
        /// </summary>
        Vector2 mousePos;//INTERNAL POS (of mouse)
        Vector2 mouse;//_DISPLAY_ POS (of mouse)
        /// <summary>
        /// Half the viewport in pixels. It is the reference point for mouse-driven camera panning.
        /// </summary>
        Vector2 screenCenter;

        Vector2 debugPos;
        Vector2 latencyPos;
        Rectangle clickPos;



        /// <summary>
        /// Copied from the player's current ship at the start of Draw. Ships, stations, shards and
        /// non-animated bullets outside this grid are skipped.
        /// </summary>
        Point grid;



        int screenHeight;
        int screenWidth;

        /// <summary>
        /// Z is the camera's height above the z = 0 ship plane and acts as the zoom. It is kept
        /// between minScale and maxScale by every zoom path.
        /// </summary>
        Vector3 cameraPos;
        Vector3 cameraTarget;
        Matrix view;
        Matrix project;
        float aspectRatio;
        /// <summary>
        /// World offset set to the player ship's position in Init. In the non-cinematic modes the
        /// camera and mousePos are built relative to it.
        /// </summary>
        Vector2 cameraAnchor;

        /// <summary>
        /// Filled through an out parameter by BACKDROP.draw and later fed to the combine shader.
        /// The other targets are created in positionThings at viewport size.
        /// </summary>
        RenderTarget2D backdrop;
        RenderTarget2D occlusion;
        RenderTarget2D diffuseRT;
        RenderTarget2D normalRT;
        RenderTarget2D emissionRT;
        RenderTarget2D depthRT;
        RenderTarget2D lightRT;
        RenderTarget2D shieldsRT;
        RenderTarget2D arcsRT;
        public Rectangle screenRect;
        public Rectangle sensorReach;
        /// <summary>
        /// Fully transparent black, used to clear the four-target pass.
        /// </summary>
        Color backgroundClear = new Color(0f, 0f, 0f, 0f);
        Vector3 lightDirection;
        /// <summary>
        /// The z = 0 plane, spanned by the origin and the X and Y unit points. Mouse rays are
        /// intersected with it to get world coordinates.
        /// </summary>
        Plane shipPlane;
        /// <summary>
        /// Grows by 200 per second while the window is active and wraps to 0 past 90000. It is
        /// passed to the base material as its time value.
        /// </summary>
        float damageGlowPulse = 0;
        /// <summary>
        /// Oscillates between about 0.95 and 1.05 at a rate of 0.25 per second. It scales the
        /// player ship's sprite in the bump pass.
        /// </summary>
        float scalePulse = 1;
        bool pulseReverse = false;

        ArcBatch arcBatch;
        QuadBatch quadBatch;
        Vector2 quitOffset = new Vector2(-55, -15);

        Color coneActiveColor = new Color(0.737f, 0.976f, 1f, 1);
        
        /// <summary>
        /// When set, updateInput pans by accumulating the mouse offset into magicSpot and uses the
        /// Ctrl keys to freeze that panning.
        /// </summary>
        bool cineCamMod = false;
        bool cineCamFreeze = false;
        /// <summary>
        /// cameraPos.Z / 1600 with a floor of 0.5, so icons grow as the camera rises. For example,
        /// Z = 3200 gives 2, and Z = 400 gives 0.25, which is raised to 0.5.
        /// </summary>
        float constantScale;
        int zoomDir = 0;
        Vector2 magicSpot = new Vector2();

        Vector2 mouseOrigin;
        Rectangle mouseSource;

        Vector2 shipScreenPos = Vector2.Zero;
        Vector2 shipMouseDir = Vector2.Zero;

        /// <summary>
        /// Flotilla file name field. It takes typed characters only while visible and focused.
        /// </summary>
        TextInput flotillaName;

        /// <summary>
        /// Left-edge drop zone spanning x -50 to 50. Releasing a dragged ship over it despawns that
        /// ship.
        /// </summary>
        FancyRectangle2 deleteBox;
        /// <summary>
        /// Profile picker panel. While it is visible, ships in the world cannot be picked.
        /// </summary>
        FancyRectangle2 selectBox;
        FancyRectangle2 settingBox;

        /// <summary>
        /// Bottom strip that collects ships for export. It is shown by createFlotilla and hidden by
        /// the Delete key.
        /// </summary>
        FancyRectangle2 flotillaBox;

        /// <summary>
        /// Reused list that the terrain query fills with rocks in view each frame.
        /// </summary>
        List<SpaceTerrain> rocks;


        /// <summary>
        /// Every widget in creation order. resize restores glow flags by index, so positionThings
        /// must keep adding them in the same order.
        /// </summary>
        List<Clickable> screenItems = new List<Clickable>();

        /// <summary>
        /// Faction buttons that behave as a radio group: clicking one clears the others, and
        /// clicking the lit one keeps it lit.
        /// </summary>
        AnimatedButton isplayer;
        AnimatedButton ispirate;
        AnimatedButton isssc;
        AnimatedButton isfreelance;
        AnimatedButton isderelict;

        AnimatedButton makeFlotilla;

        AnimatedButton export;


        /// <summary>
        /// Threat check boxes. Each lit box adds its faction number to the spawned crew team's
        /// threats.
        /// </summary>
        CheckBox attacksplayer;
        CheckBox attackspirate;
        CheckBox attacksssc;
        CheckBox attacksfreelance;
        CheckBox attacksderelict;

        /// <summary>
        /// If lit when a ship spawns and the ship has docking spots, the player jumps aboard. It is
        /// switched off after each spawn.
        /// </summary>
        CheckBox enterShip;
        
        /// <summary>
        /// Export mode pair. Clicking one lights it and darkens the other, and the lit one decides
        /// between the .flt and .stn writers.
        /// </summary>
        CheckBox asFlotilla;
        CheckBox asStation;

        ImageButton crewUp;
        ImageButton crewDown;
        Vector2 crewCountTextSpot;

        Vector2 dragShipSpot;
        /// <summary>
        /// Target camera height for eased wheel zoom. scrollRate is the units per second that
        /// cameraLogic moves Z toward it.
        /// </summary>
        float scrollSpot;
        float scrollRate;
        float minScale;
        float maxScale;
        float scrollFactor;

        /// <summary>
        /// Filled in positionThings by exact runtime type. Subclasses are left out, and the text
        /// field lands in neither list.
        /// </summary>
        List<Clickable> buttons = new List<Clickable>();
        List<CheckBox> checkBoxes = new List<CheckBox>();
        /// <summary>
        /// Screen rectangle of each profile thumbnail mapped to its profile. Clicks are hit-tested
        /// by walking the keys.
        /// </summary>
        Dictionary<Rectangle, Profile> selectionOptions = new Dictionary<Rectangle, Profile>();
        /// <summary>
        /// Thumbnails of ships dropped into the flotilla box, keyed by screen rectangle. A ship
        /// laid out at an existing rectangle replaces the entry there.
        /// </summary>
        Dictionary<Rectangle, Ship> flotillaShips = new Dictionary<Rectangle, Ship>();
        /// <summary>
        /// Rectangles of profiles whose hull was unlocked with Ctrl+Alt+click.
        /// </summary>
        List<Rectangle> converted = new List<Rectangle>();
        /// <summary>
        /// Toolstrip width minus 100. A thumbnail row wraps once its x offset passes this value.
        /// </summary>
        int allowedWide;
        int shipGap;
        Rectangle dragBox;

        static Color dim = new Color(0, 0, 0, 128);
        static Color colorzero = new Color(0, 0, 0, 0);

        Vector2 turretStatusOrigin;
        Vector2 turretBarOrigin;
        Vector2 turretMagOrigin;
        Rectangle turretBarSource;
        Rectangle turretMagSource;
        Color turretBarColor;
        Color turretBarColorReload;

        /// <summary>
        /// Null until createFlotilla runs. Both save methods write through it, so export is only
        /// reachable after the flotilla panel has been opened.
        /// </summary>
        FlotillaCache flotilla;

        /// <summary>
        /// Ship following the mouse: moved while the left button is held and rotated while the
        /// right button is held. It is cleared when both buttons are up.
        /// </summary>
        Ship dragged;

        /// <summary>
        /// Sets fixed defaults only. Widgets and render targets wait for positionThings, because
        /// they depend on the viewport size known at Init.
        /// </summary>
        public DebugSpawnMenuScreen(GraphicsDevice device, string name) : base(device, name)
        {
            flotillaName = new TextInput(Vector2.Zero, 200);
            turretBarColor = new Color(206, 253, 255, 255);
            turretBarColorReload = Color.Red;
            turretStatusOrigin = new Vector2(23, 15);
            turretBarSource = new Rectangle(0, 0, 12, 3);
            turretMagSource = new Rectangle(0, 0, 2, 3);
            turretBarOrigin = new Vector2(20, 12);
            turretMagOrigin = new Vector2(23, 12);
            mouseOrigin = new Vector2(34, 17);
            mouseSource = new Rectangle(0, 0, 68, 34);
            // The camera starts 1500 units above the plane. Zoom is later clamped to the range 400
            // to 120000.
            cameraPos = new Vector3(0, 0, 1500);
            mousePos = new Vector2(0, 0);
            debugPos = new Vector2(300, 0);
            latencyPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width - 300, 0);
            deleteBox = new FancyRectangle2(0, 0, 0, 0);
            selectBox = new FancyRectangle2(0, 0, 0, 0);
            settingBox = new FancyRectangle2(0, 0, 0, 0);
            flotillaBox = new FancyRectangle2(0, 0, 0, 0);
            maxScale = 120000;
            minScale = 400;
            scrollFactor = 0.00065f;
            shipGap = 10;
            rocks = new List<SpaceTerrain>();
            arcBatch = new ArcBatch(device);
            quadBatch = new QuadBatch(device);
        }

        /// <summary>
        /// Prepares the screen each time it is shown. Shutdown reverses the cursor change, the
        /// session pause and the event subscription.
        /// </summary>
        public override bool Init()
        {
            // With a software cursor the OS pointer is hidden, and Draw renders a cursor sprite
            // instead.
            if (!CONFIG.hardwareCursor)
            {
                SCREEN_MANAGER.game.IsMouseVisible = false;
            }

            if (PLAYER.currentSession != null)
            {
                PLAYER.currentSession.pause();
            }

            dragged = null;

            // Cleared so a cache from an earlier visit is not reused. Export stays hidden until
            // createFlotilla makes a new one.
            flotilla = null;
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;

            shipPlane = new Plane(new Vector3(0f, 0f, 0f), new Vector3(1f, 0f, 0f), new Vector3(0f, 1f, 0f));

            // Matching scrollSpot to Z stops cameraLogic from easing toward a stale zoom target.
            scrollSpot = cameraPos.Z;
            flotillaBox.visible = false;
            selectBox.visible = true;


            // The lists are cleared first because positionThings only appends to them.
            screenItems.Clear();
            buttons.Clear();
            checkBoxes.Clear();
            flotillaShips.Clear();
            flotillaName.visible = false;
            flotillaName.text = "";
            positionThings();

            // All glows are reset, then the defaults are applied: player faction with
            // attackspirate and attacksssc lit, flotilla export mode.
            foreach (Clickable b in screenItems)
            {
                b.glow = false;
            }

            isplayer.glow = true;
            attacksplayer.glow = false;
            attacksderelict.glow = false;
            attackspirate.glow = true;
            attacksssc.glow = true;
            attacksfreelance.glow = false;

            asFlotilla.glow = true;
            damageGlowPulse = 0;

            // Requires PLAYER.currentShip to exist. The camera and mouse coordinates are offset
            // from this point.
            cameraAnchor.X = PLAYER.currentShip.position.X;
            cameraAnchor.Y = PLAYER.currentShip.position.Y;

            screenRect = new Rectangle(0, 0, screenWidth, screenHeight);
            KeyboardState k = Keyboard.GetState();
            MouseState m = Mouse.GetState();
            // Seeding the previous states with the current input keeps a key or button already
            // held on entry from being read as a release on the first frame.
            oldState = k;
            oldMouse = m;

            // Pairs with the removal in Shutdown. Each Init without a matching Shutdown adds
            // another handler.
            SCREEN_MANAGER.game.winForm.TextInput += Window_TextInput;
            return base.Init();
        }

        /// <summary>
        /// Lays out the panels, widgets and profile grid, and rebuilds the GPU targets. It does
        /// nothing when the viewport has zero width or height.
        /// </summary>
        private void positionThings()
        {
            if (screenWidth > 0 && screenHeight > 0)
            {
                screenCenter = new Vector2(screenWidth / 2, screenHeight / 2);
                if (PLAYER.currentGame != null)
                { PLAYER.currentGame.team.position = new Vector2(screenWidth, 300); }

                deleteBox.region = new Rectangle(-50, 100, 100, screenHeight - 200);
                deleteBox.makeEdges();
                // Example for a width of 1920: toolstrip is 1470, selectBox spans x 150 to 1620,
                // settingBox spans 1720 to 1920, and allowedWide is 1370.
                int toolstrip = screenWidth - 450;

                selectBox.region = new Rectangle(screenWidth - 300 - toolstrip, 100, toolstrip, screenHeight - 200);
                selectBox.makeEdges();

                flotillaBox.region = new Rectangle(screenWidth - 300 - toolstrip, screenHeight - 200, toolstrip, 150);
                flotillaBox.makeEdges();
                
                allowedWide = toolstrip - 100;


                settingBox.region = new Rectangle(screenWidth - 200, 100, 200, screenHeight - 200);
                settingBox.makeEdges();

                // Fresh widget objects are created on every call. Old references are dropped,
                // which is why callers clear the widget lists beforehand.
                makeFlotilla = new AnimatedButton(
                    "Create Flotilla",
                    new Vector2(screenWidth/2 - 30, screenHeight - 50),
                    0,
                    false);
                screenItems.Add(makeFlotilla);

                export = new AnimatedButton(
                    "Export to disk",
                    new Vector2(screenWidth / 2 - 50, screenHeight - 270),
                    0,
                    false);
                screenItems.Add(export);
                // Export controls start with the same visibility as the flotilla panel.
                export.visible = flotillaBox.visible;

                flotillaName.position = new Vector2(screenWidth / 2 - 300, screenHeight - 250);
                screenItems.Add(flotillaName);

                asFlotilla = new CheckBox(
                    "Export as flotilla",
                    new Vector2(screenWidth / 2 - 250, screenHeight - 350),
                    0,
                    true);
                screenItems.Add(asFlotilla);
                asFlotilla.visible = flotillaBox.visible;

                asStation = new CheckBox(
                    "Export as station",
                    new Vector2(screenWidth / 2 - 250, screenHeight - 310),
                    0,
                    false);
                screenItems.Add(asStation);
                asStation.visible = flotillaBox.visible;

                // Settings column laid out from (width - 170, 100). Labels sit 34 px right of the
                // row point, check boxes 18 px below it, and rows are 40 px apart.
                int checkBoxGap = 40;
                Vector2 checkePoddy = new Vector2(screenWidth-170, 100);
                Vector2 textOff = new Vector2(34, 0);
                Vector2 checkOff = new Vector2(0, 18);

                isplayer = new AnimatedButton(
                    "Player",
                    checkePoddy + textOff,
                    20,
                    false);
                screenItems.Add(isplayer);

                attacksplayer = new CheckBox();
                attacksplayer.position = checkePoddy + checkOff;
                screenItems.Add(attacksplayer);
                
                checkePoddy.Y += checkBoxGap;

                ispirate = new AnimatedButton(
                    "Pirate",
                    checkePoddy + textOff,
                    20,
                    false);
                screenItems.Add(ispirate);

                attackspirate = new CheckBox();
                attackspirate.position = checkePoddy + checkOff;
                screenItems.Add(attackspirate);

                checkePoddy.Y += checkBoxGap;

                isssc = new AnimatedButton(
                    "SSC",
                    checkePoddy + textOff,
                    20,
                    false);
                screenItems.Add(isssc);

                attacksssc = new CheckBox();
                attacksssc.position = checkePoddy + checkOff;
                screenItems.Add(attacksssc);

                checkePoddy.Y += checkBoxGap;

                isfreelance = new AnimatedButton(
                    "Freelance",
                    checkePoddy + textOff,
                    20,
                    false);
                screenItems.Add(isfreelance);

                attacksfreelance = new CheckBox();
                attacksfreelance.position = checkePoddy + checkOff;
                screenItems.Add(attacksfreelance);

                checkePoddy.Y += checkBoxGap;

                isderelict = new AnimatedButton(
                    "Derelict",
                    checkePoddy + textOff,
                    20,
                    false);
                screenItems.Add(isderelict);

                attacksderelict = new CheckBox();
                attacksderelict.position = checkePoddy + checkOff;
                screenItems.Add(attacksderelict);

                checkePoddy.Y += checkBoxGap;

                // The crew count text takes one row slot below the faction rows.
                crewCountTextSpot = new Vector2(checkePoddy.X + 40, checkePoddy.Y);

                checkePoddy.Y += checkBoxGap;

                enterShip = new CheckBox(false, "Enter ship");
                enterShip.position = checkePoddy + checkOff;
                screenItems.Add(enterShip);

                checkePoddy.Y += checkBoxGap;

                dragShipSpot = checkePoddy;
                dragShipSpot.X = screenWidth - 100;
                dragShipSpot.Y += 150;

                dragBox = new Rectangle(screenWidth - 200, (int)checkePoddy.Y, 200, 300);

                // buttons receives every plain AnimatedButton, including makeFlotilla and export,
                // so the radio rule in updateInput covers those as well.
                foreach (Clickable b in screenItems)
                {
                    if (b.GetType() == typeof(AnimatedButton))
                    {
                        buttons.Add(b);
                    }

                    if (b.GetType() == typeof(CheckBox))
                    {
                        checkBoxes.Add(b as CheckBox);
                    }
                }
                // Thumbnails are 100 px wide, with height = 100 × top height / top width, placed
                // 110 px apart. With allowedWide 1370, the wrap fires after the item at offset
                // 1320, giving 13 per row. The next row starts lower by the tallest height in the
                // row plus 10.
                selectionOptions.Clear();
                int startX = screenWidth - 300 - toolstrip;
                int adjX = 0;
                int adjY = 100;
                int highest = 0;
                foreach (Profile i in PROGRESS.ShipProfiles)
                {
                    // Null profile slots are skipped and leave no gap.
                    if (i != null)
                    {
                        float ratio = (float)i.top.Height / (float)i.top.Width;
                        Rectangle itemsRegion = new Rectangle(startX + adjX, adjY, 100, (int)(ratio * 100));
                        if (itemsRegion.Height > highest)
                        {
                            highest = itemsRegion.Height;
                        }
                        selectionOptions[itemsRegion] = i;
                        adjX += 110;
                        if (adjX > allowedWide)
                        {
                            adjX = 0;
                            highest += 10;
                            adjY += highest;
                            highest = 0;
                        }
                    }
                }

                // All viewport-dependent shader parameters are pushed here so they follow every
                // resize.
                aspectRatio = (float)SCREEN_MANAGER.Device.Viewport.Width / (float)SCREEN_MANAGER.Device.Viewport.Height;
                Vector2 res = new Vector2(screenWidth, screenHeight);
                SCREEN_MANAGER.lights.Parameters["viewport"].SetValue(res);
                SCREEN_MANAGER.depthTest.Parameters["viewport"].SetValue(res);
                SCREEN_MANAGER.shields.Parameters["viewport"].SetValue(res);
                SCREEN_MANAGER.arcShader.Parameters["viewport"].SetValue(res);
                SCREEN_MANAGER.reflections.Parameters["viewport"].SetValue(res);
                SCREEN_MANAGER.spriteBasicViewport.SetValue(res);
                // The sprite shader gets 0.5 / aspect horizontally and -0.5 vertically. For 16:9
                // that is about (0.281, -0.5).
                SCREEN_MANAGER.spriteBasicViewportscale.SetValue(new Vector2(0.5f / SCREEN_MANAGER.Device.Viewport.AspectRatio, -0.5f));
                PresentationParameters pp = SCREEN_MANAGER.Device.PresentationParameters;
                SurfaceFormat format = pp.BackBufferFormat;
                // The back-buffer format is overridden. Every target built with `format` is
                // half-float RGBA whatever the display uses.
                format = SurfaceFormat.HalfVector4;
                // Releases the old targets before new ones are allocated at the new size.
                disposeTargets();
                // Only diffuseRT keeps its contents when unbound. Combine writes into it, and the
                // reflection pass later reads it. The other targets are cleared and redrawn by
                // each pass before use.
                diffuseRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.PreserveContents);
                normalRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
                emissionRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
                depthRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Vector4, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
                lightRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
                shieldsRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
                arcsRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
            }
        }

        /// <summary>
        /// All seven targets are created together, so one null check on diffuseRT stands for the
        /// whole set.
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
        /// Leaves the screen. It shows the OS cursor, stops text input, frees the GPU targets and
        /// resumes the session paused in Init.
        /// </summary>
        public override void Shutdown()
        {
            SCREEN_MANAGER.game.IsMouseVisible = true;
            SCREEN_MANAGER.game.winForm.TextInput -= Window_TextInput;
            disposeTargets();

            if (PLAYER.currentSession != null)
            {
                PLAYER.currentSession.unpause();
            }
        }

        /// <summary>
        /// Input and the glow pulse advance only while the game window has focus. Sound, lighting,
        /// the backdrop and widget animations update every frame.
        /// </summary>
        public override void Update(float elapsed)
        {
            if (Game1.instance.IsActive)
            {
                updateInput(elapsed);
                PARTICLE.setCamera(view);
                // At 200 per second the value wraps past 90000 after 450 seconds.
                damageGlowPulse += elapsed * 200;
                if (damageGlowPulse > 90000)
                {
                    damageGlowPulse = 0;
                }
            }
            // Each half-cycle takes about 0.4 seconds, because 0.1 of travel at 0.25 per second.
            if (pulseReverse)
            {
                scalePulse -= elapsed / 4;
                if (scalePulse < 0.95f)
                {
                    pulseReverse = !pulseReverse;
                }
            }
            else
            {
                scalePulse += elapsed / 4;
                if (scalePulse > 1.05f)
                {
                    pulseReverse = !pulseReverse;
                }
            }

            SOUND.placeEar(cameraPos);
            // The direction points from the current grid cell toward the nearest star. XY is
            // scaled by 200000 and Z is fixed at 100000. A star one cell right gives (200000, 0,
            // 100000), which normalizes to about (0.894, 0, 0.447).
            lightDirection = Vector3.Normalize(new Vector3((PLAYER.currentSession.nearStarX - PLAYER.currentSession.grid.X) * 200000, (PLAYER.currentSession.nearStarY - PLAYER.currentSession.grid.Y) * 200000, 100000f));
            BACKDROP.reportPosition(cameraPos, PLAYER.currentSession.grid);
            foreach (Clickable c in screenItems)
            {
                c.update(elapsed);
            }
            base.Update(elapsed);
        }

        /// <summary>
        /// Eases Z toward scrollSpot at the fixed scrollRate and snaps once the remaining gap is
        /// smaller than one step. It then rebuilds a straight-down view.
        /// </summary>
        private void cameraLogic(float elapsed)
        {
            if (scrollSpot != cameraPos.Z)
            {
                // scrollRate was set to twice the gap when the wheel moved. For example, going
                // from 1500 to 2000 gives a rate of 1000 per second, so Z arrives in about 0.5
                // seconds.
                float r = scrollRate * elapsed;
                if (Math.Abs(scrollSpot - cameraPos.Z) > Math.Abs(r))
                {
                    cameraPos.Z += r;
                }
                else
                {
                    cameraPos.Z = scrollSpot;
                }
            }
            // The target sits directly below the camera on the plane, with +Y as up, giving a
            // top-down view.
            cameraTarget = cameraPos;
            cameraTarget.Z = 0f;
            view = Matrix.CreateLookAt(cameraPos, cameraTarget, Vector3.Up);
        }

        /// <summary>
        /// Runs on the STA thread started by flotillaFromFile. It spawns the chosen .flt file on
        /// that thread while the game thread waits.
        /// </summary>
        private void fileSelectDialogueBox()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.Filter = "Flotilla files|*.flt";
            openFileDialog.Title = "Select a flotilla";
            openFileDialog.Multiselect = false;
            openFileDialog.InitialDirectory = Directory.GetCurrentDirectory();

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                spawnFlotilla(openFileDialog.FileName);
            }

        }

        /// <summary>
        /// WinForms dialogs need a single-threaded apartment, so the dialog runs on its own thread.
        /// The game loop blocks, polling every 100 ms, until the dialog closes.
        /// </summary>
        public void flotillaFromFile()
        {
            var staThread = new Thread(fileSelectDialogueBox);
            staThread.SetApartmentState(ApartmentState.STA);
            staThread.Start();
            while (staThread.IsAlive)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Loads a flotilla file and adds every actor's first ship to the session near the last
        /// known mouse world position. Nothing is added if the load fails.
        /// </summary>
        public void spawnFlotilla(string file)
        {
            FlotillaCache newest = new FlotillaCache(file);


            if (newest.load())
            {
                foreach (WorldActor w in newest.actors)
                {
                    // Each loaded actor gets a fresh world UID so it cannot collide with ids
                    // already in the session.
                    w.id = PLAYER.currentWorld.getUID();
                    Ship s = w.getShip(0);
                    s.position = mousePos;
                    // Ships are scattered by a random offset from RANDOM.squareVector(500) so they
                    // do not all land on one point.
                    s.position += RANDOM.squareVector(500);
                    PLAYER.currentSession.addLocalShip(s, SessionEntry.flyin);
                    // The interior is initialized only after the ship has joined the session.
                    s.cosm.init();
                }
            }
        }

        /// <summary>
        /// Swaps the profile picker for the flotilla panel and starts an empty cache. Ships already
        /// in flotillaShips stay; they are cleared only in Init.
        /// </summary>
        private void createFlotilla()
        {
            makeFlotilla.visible = false;
            export.visible = true;
            asStation.visible = true;
            asFlotilla.visible = true;

            // A blank name gets the first free flotN in the Dumps folder, checked against .flt
            // files. If flot1.flt and flot2.flt exist, it becomes flot3.
            if (flotillaName.text == null || flotillaName.text == "")
            {
                string path;
                string flotDir = Path.Combine(Directory.GetCurrentDirectory(), "Dumps") + Path.DirectorySeparatorChar;
                if (!Directory.Exists(flotDir))
                {
                    Directory.CreateDirectory(flotDir);
                }
                int iterator = 1;
                path = flotDir + "flot" + iterator + ".flt";
                while(File.Exists(path))
                {
                    iterator++;
                    path = flotDir + "flot" + iterator + ".flt";
                }
                flotillaName.text = "flot" + iterator;
            }

            flotillaName.visible = true;

            flotilla = new FlotillaCache();
            flotillaBox.visible = true;
            selectBox.visible = false;
        }

        /// <summary>
        /// Writes the first enumerated ship in flotillaShips as a station file
        /// Dumps/&lt;name&gt;.stn. It stops with an alert when the name is empty, and silently when
        /// no ship was added.
        /// </summary>
        private void saveStationFlotilla()
        {
            if (flotillaName.text == null || flotillaName.text == "")
            {

                SCREEN_MANAGER.alerts.Enqueue("Needs a valid file name");
                return;
            }
            string path = Path.Combine(Directory.GetCurrentDirectory(), "Dumps", flotillaName.text + ".stn");
            flotilla.file = path;

            if (flotillaShips.Count == 0)
            {
                return;
            }
            Ship s = flotillaShips.First().Value;
            if (s.cosm != null)
            {
                // The player's avatar is taken out of the crew so it is not written into the file.
                foreach (Crew c in s.cosm.crew.Values)
                {
                    if (c == PLAYER.avatar)
                    {
                        Crew pl;
                        s.cosm.crew.TryRemove(c.id, out pl);
                    }
                }

                // With pause lifted, the interior and the ship are advanced five times by a
                // 1-second step, and the interior is paused again before export.
                s.cosm.pause = false;
                s.cosm.update(1f);
                s.cosm.updateTiles(1f);
                s.mandatoryUpdate(1f, PLAYER.currentSession);
                s.cosm.update(1f);
                s.cosm.updateTiles(1f);
                s.mandatoryUpdate(1f, PLAYER.currentSession);
                s.cosm.update(1f);
                s.cosm.updateTiles(1f);
                s.mandatoryUpdate(1f, PLAYER.currentSession);
                s.cosm.update(1f);
                s.cosm.updateTiles(1f);
                s.mandatoryUpdate(1f, PLAYER.currentSession);
                s.cosm.update(1f);
                s.cosm.updateTiles(1f);
                s.mandatoryUpdate(1f, PLAYER.currentSession);
                s.cosm.pause = true;
            }
            try
            {
                // An existing file is never overwritten. CreateNew also throws if the file appears
                // after this check, and any exception is shown as an alert.
                if (File.Exists(path))
                {
                    SCREEN_MANAGER.alerts.Enqueue("File already exists, please choose a unique name");
                    return;
                }
                using (FileStream File = new FileStream(path, FileMode.CreateNew))
                {
                    using (BinaryWriter writer = new BinaryWriter(File))
                    {
                        WorldActor.exportStationFlotilla(s, writer);
                    }
                }
            }
            catch (Exception e)
            {
                SCREEN_MANAGER.alerts.Enqueue(e.Message);
            }

        }

        /// <summary>
        /// Writes all non-null ships in flotillaShips to Dumps/&lt;name&gt;.flt. Each interior is
        /// advanced first, and referenced log files are copied beside the export.
        /// </summary>
        private void saveFlotilla()
        {
            if (flotillaName.text == null || flotillaName.text == "")
            {
                
                SCREEN_MANAGER.alerts.Enqueue("Needs a valid file name");
                return;
            }
            string path = Path.Combine(Directory.GetCurrentDirectory(), "Dumps", flotillaName.text + ".flt");
            flotilla.file = path;
            List<Ship> actors = new List<Ship>();
            foreach (Ship s in flotillaShips.Values)
            {
                if (s != null)
                {
                    actors.Add(s);
                }
            }
            Ship[] ships = actors.ToArray();
            foreach (Ship s in ships)
            {
                // Same five 1-second advances as the station export, run per ship with pause
                // lifted.
                if (s.cosm != null)
                {
                    s.cosm.pause = false;
                    s.cosm.update(1f);
                    s.cosm.updateTiles(1f);
                    s.mandatoryUpdate(1f, PLAYER.currentSession);
                    s.cosm.update(1f);
                    s.cosm.updateTiles(1f);
                    s.mandatoryUpdate(1f, PLAYER.currentSession);
                    s.cosm.update(1f);
                    s.cosm.updateTiles(1f);
                    s.mandatoryUpdate(1f, PLAYER.currentSession);
                    s.cosm.update(1f);
                    s.cosm.updateTiles(1f);
                    s.mandatoryUpdate(1f, PLAYER.currentSession);
                    s.cosm.update(1f);
                    s.cosm.updateTiles(1f);
                    s.mandatoryUpdate(1f, PLAYER.currentSession);
                    s.cosm.pause = true;
                    // Errors while scanning cargo are swallowed, so a bad bay only skips the log
                    // copying for that ship.
                    try
                    {
                        foreach (CargoBay bay in s.cosm.cargoBays)
                        {
                            if (bay.storage != null)
                            {
                                foreach (InventoryItem item in bay.storage.inventory)
                                {
                                    if (item != null)
                                    {
                                        // Every log_entry_2 item maps to Data/LOGENG<name>.tdb. It
                                        // is copied into Dumps only when the source exists and no
                                        // copy is there yet.
                                        if (item.type == InventoryItemType.log_entry_2)
                                        {
                                            LogEntryRev2 log = item as LogEntryRev2;
                                            string logLocal = Path.Combine(Directory.GetCurrentDirectory(), "Data", "LOGENG" + log.name + ".tdb");
                                            string logRemote = Path.Combine(Directory.GetCurrentDirectory(), "Dumps", "LOGENG" + log.name + ".tdb");
                                            logLocal = Path.GetFullPath(logLocal);
                                            logRemote = Path.GetFullPath(logRemote);


                                            if (File.Exists(logLocal))
                                            {
                                                if (!File.Exists(logRemote))
                                                {
                                                    File.Copy(logLocal, logRemote);
                                                    SCREEN_MANAGER.alerts.Enqueue(log.name + " exported to dump folder.");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    { }
                }
            }


            // Dropping a ship into the flotilla box removed it from allShips. A successful save
            // puts every exported ship back under its id.
            if (flotilla.save(ships))
            {
                foreach (Ship s in ships)
                {
                    PLAYER.currentSession.allShips[s.id] = s;
                }
            }
            
            
        }

        /// <summary>
        /// Adds a ship thumbnail to the flotilla strip. startX always works out to 150. Existing
        /// entries are counted to find the next 110 px slot on the row starting at height - 190.
        /// With three ships stored, the new one goes at x = 480.
        /// </summary>
        private void storeFlotillaActor(Ship ship)
        {
            int startX = screenWidth - 300 - (screenWidth - 450);
            int adjX = 0;
            int adjY = screenHeight - 190;
            int highest = 0;
            foreach (Ship i in flotillaShips.Values)
            {
                if (i != null)
                {
                    adjX += 110;
                    if (adjX > allowedWide)
                    {
                        adjX = 0;
                        highest += 10;
                        adjY += highest;
                        highest = 0;
                    }
                }
            }
            // Height follows the hull art's aspect ratio, as in the profile grid.
            float ratio = (float)ship.top.Height / (float)ship.top.Width;
            Rectangle itemsRegion = new Rectangle(startX + adjX, adjY, 100, (int)(ratio * 100));
            if (itemsRegion.Height > highest)
            {
                highest = itemsRegion.Height;
            }
            flotillaShips[itemsRegion] = ship;
        }

        /// <summary>
        /// Receives characters from the window's text-input event subscribed in Init.
        /// </summary>
        void Window_TextInput(
            object sender,
            TextInputEventArgs e)
        {
            keyboardCharacterEntered(e.Character);
        }

        void keyboardCharacterEntered(char character)
        {
            // Character 27, the escape control character, pops to the "menu" screen. updateInput
            // separately reacts to releasing the Escape key.
            if (character == (char)27)
            {
                SCREEN_MANAGER.pop_screen("menu");
                return;
            }

            // Carriage returns are dropped. Other characters reach the name field only while it is
            // shown and focused.
            if (character != '\r')
            {
                if (flotillaName.visible && flotillaName.hasFocus)
                {
                    flotillaName.CharacterEntered(character);
                }
            }
        }

        /// <summary>
        /// Reads input once per active frame. It handles hotkeys and zoom, places the camera,
        /// converts the mouse to world coordinates, then handles clicks and drags. The input
        /// snapshots are saved last.
        /// </summary>
        public void updateInput(float elapsed)
        {
            KeyboardState k = Keyboard.GetState();
            MouseState m = Mouse.GetState();
            // A 1×1 rectangle at the cursor in screen pixels, used for all widget hit tests.
            clickPos = new Rectangle(m.X, m.Y, 1, 1);

            Keys[] a = k.GetPressedKeys();


            foreach(Clickable c in screenItems)
            {
                c.hover(clickPos);
            }

            
            // Alt+Enter toggles fullscreen on the frame the combination is released: both were
            // down last frame, but not both now.
            if (!(k.IsKeyDown(Keys.Enter) && (k.IsKeyDown(Keys.LeftAlt) || k.IsKeyDown(Keys.RightAlt))))
            {
                if (oldState.IsKeyDown(Keys.Enter))
                {
                    if (oldState.IsKeyDown(Keys.LeftAlt) || oldState.IsKeyDown(Keys.RightAlt))
                    {
                        CONFIG.toggleFullScreen();
                    }
                }
            }
            // Key bindings 21 and 22 zoom continuously, with Z multiplied by (1 ± 0.8 × elapsed).
            // At Z = 1000 and 60 fps each frame adds or removes about 13. scrollSpot follows so
            // cameraLogic does not pull back.
            if (CONFIG.keyBindings[21].isPressed(a, m))
            {
                cameraPos.Z += 0.8f * cameraPos.Z * elapsed;
                cameraPos.Z = MathHelper.Clamp(cameraPos.Z, minScale, maxScale);
                scrollSpot = cameraPos.Z;
            }

            if (CONFIG.keyBindings[22].isPressed(a, m))
            {
                cameraPos.Z -= 0.8f * cameraPos.Z * elapsed;
                cameraPos.Z = MathHelper.Clamp(cameraPos.Z, minScale, maxScale);
                scrollSpot = cameraPos.Z;
            }



            if (k.IsKeyUp(Keys.Escape) && oldState.IsKeyDown(Keys.Escape))
            {
                SCREEN_MANAGER.pop_screen("Ship Navigation");
            }

            // Releasing Delete closes the flotilla panel and reopens the picker. The stored ships
            // and the cache are kept.
            if (k.IsKeyUp(Keys.Delete) && oldState.IsKeyDown(Keys.Delete))
            {
                selectBox.visible = true;
                asStation.visible = false;
                asFlotilla.visible = false;
                flotillaBox.visible = false;
                export.visible = false;
                flotillaName.visible = false;
                flotillaName.hasFocus = false;
            }

            // Releasing Insert opens the load dialog. The game loop blocks until it closes.
            if (k.IsKeyUp(Keys.Insert) && oldState.IsKeyDown(Keys.Insert))
            {
                flotillaFromFile();
            }

            // The wheel step is proportional to height plus 500. At scrollSpot 1500, one 120 notch
            // moves it by 120 × 0.00065 × 2000 = 156, down to 1344. The rate is set so the easing
            // finishes in about half a second.
            if (m.ScrollWheelValue != oldMouse.ScrollWheelValue)
            {
                scrollSpot -= (m.ScrollWheelValue - oldMouse.ScrollWheelValue) * scrollFactor * (scrollSpot + 500);
                scrollSpot = MathHelper.Clamp(scrollSpot, minScale, maxScale);
                scrollRate = (scrollSpot - cameraPos.Z) * 2;
            }

            if (cineCamMod)
            {
                cameraPos.Z += 0.2f * zoomDir * cameraPos.Z * elapsed;
                cameraPos.Z = MathHelper.Clamp(cameraPos.Z, minScale, maxScale);

                
                if (k.IsKeyUp(Keys.LeftControl) && oldState.IsKeyDown(Keys.LeftControl))
                {
                    cineCamFreeze = !cineCamFreeze;
                }
                if (k.IsKeyUp(Keys.RightControl) && oldState.IsKeyDown(Keys.RightControl))
                {
                    cineCamFreeze = !cineCamFreeze;
                }
            }

            mouse = new Vector2(m.X, m.Y);
            // Cinematic mode builds the view at the origin first, so the plane hit is relative to
            // the camera. Adding magicSpot then gives world coordinates, and cameraLogic rebuilds
            // the view at the real position.
            if (cineCamMod)
            {
                if (!cineCamFreeze)
                {
                    // The pan speed grows with the cursor's distance from the centre and with
                    // height. 100 px off-centre at Z 1000 moves 100 units per second.
                    magicSpot.X += (m.X - screenCenter.X) * elapsed * (cameraPos.Z * 0.001f);
                    magicSpot.Y += (m.Y - screenCenter.Y) * elapsed * (cameraPos.Z * 0.001f);
                }
                cameraPos.X = 0;
                cameraPos.Y = 0;
                cameraTarget = Vector3.Zero;
                view = Matrix.CreateLookAt(cameraPos, cameraTarget, Vector3.Up);
                // 45-degree field of view with near and far planes at 1 and 1000000.
                project = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, 1f, 1000000f);

                // The Y coordinate is flipped before unprojecting, so on a 1080 px screen the top
                // row (0) becomes 1080.
                float mouseY = -(m.Y - screenHeight);
                Vector3 near = SCREEN_MANAGER.Device.Viewport.Unproject(new Vector3(m.X, mouseY, 0), project, view, Matrix.Identity);
                Vector3 far = SCREEN_MANAGER.Device.Viewport.Unproject(new Vector3(m.X, mouseY, 1f), project, view, Matrix.Identity);

                Ray mouseRay = new Ray(near, Vector3.Normalize(far - near));

                float? dist = mouseRay.Intersects(shipPlane);

                // If the ray misses the plane, the hit falls back to the origin.
                Vector3 planehit = dist.HasValue ? mouseRay.Position + mouseRay.Direction * dist.Value : Vector3.Zero;

                mousePos = new Vector2(planehit.X + magicSpot.X, planehit.Y + magicSpot.Y);
                cameraPos.X = magicSpot.X;
                cameraPos.Y = magicSpot.Y;
                cameraLogic(elapsed);
            }
            else if (CONFIG.lockViewCam)
            {
                cameraPos.X = 0;
                cameraPos.Y = 0;
                cameraTarget = Vector3.Zero;
                view = Matrix.CreateLookAt(cameraPos, cameraTarget, Vector3.Up);
                project = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, 1f, 1000000f);

                float mouseY = -(m.Y - screenHeight);
                Vector3 near = SCREEN_MANAGER.Device.Viewport.Unproject(new Vector3(m.X, mouseY, 0), project, view, Matrix.Identity);
                Vector3 far = SCREEN_MANAGER.Device.Viewport.Unproject(new Vector3(m.X, mouseY, 1f), project, view, Matrix.Identity);

                Ray mouseRay = new Ray(near, Vector3.Normalize(far - near));

                float? dist = mouseRay.Intersects(shipPlane);

                Vector3 planehit = dist.HasValue ? mouseRay.Position + mouseRay.Direction * dist.Value : Vector3.Zero;

                mousePos = new Vector2(planehit.X + cameraAnchor.X, planehit.Y + cameraAnchor.Y);
                cameraPos.X = cameraAnchor.X;
                cameraPos.Y = cameraAnchor.Y;
                cameraLogic(elapsed);
            }
            else
            {
                // Default mode leans the camera toward the cursor by half its pixel offset from
                // centre, times Z / 1000. 200 px right at Z 2000 shifts the camera 200 units right
                // of the anchor.
                Vector2 chunk = (mouse - screenCenter) / 2;
                float mapScale = cameraPos.Z / 1000;
                chunk *= mapScale;
                cameraPos.X = chunk.X;
                cameraPos.Y = chunk.Y;

                cameraTarget = cameraPos;
                cameraTarget.Z = 0f;
                // The view uses the offset alone, before the anchor is added, so the plane hit is
                // anchor-relative and adding the anchor yields world coordinates.
                view = Matrix.CreateLookAt(cameraPos, cameraTarget, Vector3.Up);
                project = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, 1f, 1000000f);

                float mouseY = -(m.Y - screenHeight);
                Vector3 near = SCREEN_MANAGER.Device.Viewport.Unproject(new Vector3(m.X, mouseY, 0), project, view, Matrix.Identity);
                Vector3 far = SCREEN_MANAGER.Device.Viewport.Unproject(new Vector3(m.X, mouseY, 1f), project, view, Matrix.Identity);

                Ray mouseRay = new Ray(near, Vector3.Normalize(far - near));

                float? dist = mouseRay.Intersects(shipPlane);

                Vector3 planehit = dist.HasValue ? mouseRay.Position + mouseRay.Direction * dist.Value : Vector3.Zero;

                mousePos = new Vector2(planehit.X + cameraAnchor.X, planehit.Y + cameraAnchor.Y);
                cameraPos.X += cameraAnchor.X;
                cameraPos.Y += cameraAnchor.Y;
                cameraLogic(elapsed);
            }
            // tan(PiOver4) is 1, so the area is 2Z tall, and 2Z × aspect wide, centred on the
            // camera. At Z 1500 and 16:9 that is 3000 by about 5333.
            PLAYER.viewableArea.Height = (int)(2 * cameraPos.Z * Math.Tan(MathHelper.PiOver4));
            PLAYER.viewableArea.Width = (int)(PLAYER.viewableArea.Height * aspectRatio);
            PLAYER.viewableArea.X = (int)(cameraPos.X - (PLAYER.viewableArea.Width / 2));
            PLAYER.viewableArea.Y = (int)(cameraPos.Y - (PLAYER.viewableArea.Height / 2));
            if (float.IsNaN(mousePos.X) || float.IsNaN(mousePos.Y))
            {
                mousePos.X = 0;
                mousePos.Y = 0;
            }
            Rectangle mousePoint = new Rectangle((int)mousePos.X, (int)mousePos.Y, 1, 1);
            Ship found = null;
            // The hitbox is refreshed before testing. The first ship in enumeration order whose
            // box holds the point wins.
            foreach (Ship s in PLAYER.currentSession.allShips.Values)
            {
                s.findHitbox();
                if (mousePoint.Intersects(s.bBox))
                {
                    found = s;
                    break;
                }
            }

            // While the picker is open, clicks go to thumbnails instead of world ships.
            if (selectBox.visible)
            {
                found = null;
            }

            constantScale = cameraPos.Z / 1600;
            if (constantScale < 0.5f)
            {
                constantScale = 0.5f;
            }


            // Left-release branch. Without a dragged ship it handles UI clicks; with one it
            // handles where the ship is dropped.
            if (m.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed)
            {
                // Any release outside the picker and settings panels closes the picker, including
                // the release that ends a drag.
                if (!clickPos.Intersects(selectBox.region) && !clickPos.Intersects(settingBox.region))
                {
                    selectBox.visible = false;
                }

                if (makeFlotilla.visible && clickPos.Intersects(makeFlotilla.region))
                {
                    createFlotilla();
                }

                if (dragged == null)
                {

                    if (asFlotilla.visible && clickPos.Intersects(asFlotilla.region))
                    {
                        asFlotilla.glow = true;
                        asStation.glow = false;
                    }

                    if (asStation.visible && clickPos.Intersects(asStation.region))
                    {
                        asStation.glow = true;
                        asFlotilla.glow = false;
                    }




                    // The lit export mode picks the writer. The two modes are mutually exclusive
                    // through the clicks above.
                    if (export.visible && clickPos.Intersects(export.region))
                    {
                        if (asFlotilla.glow)
                        {
                            saveFlotilla();
                        }
                        if (asStation.glow)
                        {
                            saveStationFlotilla();
                        }
                    }

                    // While the flotilla panel is open, a click only moves focus into or out of
                    // the name field, and faction widgets ignore clicks.
                    if (flotillaBox.visible)
                    {
                        if (clickPos.Intersects(flotillaName.region))
                        {
                            if (!flotillaName.hasFocus)
                            {
                                flotillaName.hasFocus = true;
                            }
                        }
                        else
                        {
                            flotillaName.hasFocus = false;
                        }
                    }
                    else
                    {
                        foreach (Clickable s in screenItems)
                        {
                            if (s.region.Intersects(clickPos))
                            {
                                // A click flips the glow of the widget under it. Check boxes
                                // simply toggle.
                                s.glow = !s.glow;

                                if (buttons.Contains(s))
                                {
                                    // A button that lights up darkens every other button and loads
                                    // that faction's threat preset. A lit button clicked again is
                                    // forced back on, so one stays selected.
                                    if (s.glow)
                                    {
                                        foreach (Clickable d in buttons)
                                        {
                                            if (d != s)
                                            {
                                                d.glow = false;
                                            }
                                        }
                                        // Presets: isplayer lights pirate and ssc, isssc lights
                                        // pirate and player, isfreelance lights none, ispirate
                                        // lights freelance, ssc and player, isderelict lights
                                        // pirate, freelance, player and ssc.
                                        if (isplayer.glow)
                                        {
                                            attacksplayer.glow = false;
                                            attacksderelict.glow = false;
                                            attackspirate.glow = true;
                                            attacksssc.glow = true;
                                            attacksfreelance.glow = false;
                                        }
                                        if (isssc.glow)
                                        {
                                            attacksssc.glow = false;
                                            attacksderelict.glow = false;
                                            attackspirate.glow = true;
                                            attacksplayer.glow = true;
                                            attacksfreelance.glow = false;
                                        }
                                        if (isfreelance.glow)
                                        {
                                            attacksfreelance.glow = false;
                                            attacksplayer.glow = false;
                                            attacksssc.glow = false;
                                            attacksderelict.glow = false;
                                            attackspirate.glow = false;
                                        }
                                        if (ispirate.glow)
                                        {
                                            attackspirate.glow = false;
                                            attacksfreelance.glow = true;
                                            attacksssc.glow = true;
                                            attacksplayer.glow = true;
                                            attacksderelict.glow = false;
                                        }
                                        if (isderelict.glow)
                                        {
                                            attacksderelict.glow = false;
                                            attackspirate.glow = true;
                                            attacksfreelance.glow = true;
                                            attacksplayer.glow = true;
                                            attacksssc.glow = true;
                                        }
                                    }
                                    else
                                    {
                                        s.glow = true;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {

                    // Dropping over the left edge zone removes the ship from the session.
                    if (clickPos.Intersects(deleteBox.region))
                    {
                        PLAYER.currentSession.despawnShip(dragged);
                    }

                    if (flotillaBox.visible && clickPos.Intersects(flotillaBox.region))
                    {
                        // The box accepts any ship when empty, but a second one only in flotilla
                        // mode, so station export holds a single ship. Accepted ships leave
                        // allShips until a flotilla save restores them.
                        if(flotillaShips.Count < 1 || asFlotilla.glow)
                        {
                            storeFlotillaActor(dragged);
                            PLAYER.currentSession.allShips.Remove(dragged.id);
                        }
                    }
                    dragged = null;
                }
                
            }
            else if (m.LeftButton == ButtonState.Pressed && oldMouse.LeftButton == ButtonState.Released)
            {
                if (selectBox.visible)
                {
                    foreach(Rectangle r in selectionOptions.Keys)
                    {
                        if (clickPos.Intersects(r))
                        {
                            // Ctrl+Alt+click unlocks the hull in character data and records the
                            // thumbnail. Flow then continues to the spawn below, so the click also
                            // spawns a ship.
                            if (a.Contains(Keys.LeftControl) || a.Contains(Keys.RightControl))
                            {
                                if (a.Contains(Keys.LeftAlt) || a.Contains(Keys.RightAlt))
                                {
                                    if (!converted.Contains(r))
                                    {
                                        converted.Add(r);
                                    }
                                    dragged = SHIPBAG.makeShip(selectionOptions[r]);
                                    CHARACTER_DATA.unlockHull(dragged);
                                    dragged = null;
                                    SCREEN_MANAGER.alerts.Enqueue("Ship added to current profile");
                                }

                            }
                            // The new ship gets a fresh world UID so it cannot clash with existing
                            // ids.
                            dragged = SHIPBAG.makeShip(selectionOptions[r]);
                            dragged.setID(PLAYER.currentWorld.getUID());
                            // Faction comes from the lit button, and the same number ties each
                            // button to its threat check box. With no button lit, the profile's
                            // faction is kept.
                            if (isplayer.glow)
                            {
                                dragged.setFaction(2);
                            }
                            else if (isssc.glow)
                            {
                                dragged.setFaction(3);
                            }
                            else if (ispirate.glow)
                            {
                                dragged.setFaction(4);
                            }
                            else if (isfreelance.glow)
                            {
                                dragged.setFaction(5);
                            }
                            else if (isderelict.glow)
                            {
                                dragged.setFaction(7);
                            }
                            // A new crew team owned by this ship collects the faction numbers of
                            // every lit threat box.
                            CrewTeam tempTeam = new CrewTeam();
                            tempTeam.ownedShip = dragged.id;
                            if (attacksplayer.glow)
                            {
                                tempTeam.threats.Add(2);
                            }
                            if (attacksssc.glow)
                            {
                                tempTeam.threats.Add(3);
                            }
                            if (attackspirate.glow)
                            {
                                tempTeam.threats.Add(4);
                            }
                            if (attacksfreelance.glow)
                            {
                                tempTeam.threats.Add(5);
                            }
                            if (attacksderelict.glow)
                            {
                                tempTeam.threats.Add(7);
                            }

                            // Player-faction ships escort the player's current ship. If
                            // attacksplayer were lit, the goal assigned after this turns into
                            // kill_enemies.
                            if (isplayer.glow)
                            {
                                tempTeam.focus = PLAYER.currentShip.id;
                                tempTeam.destination = new Vector2();
                                tempTeam.goalType = ConsoleGoalType.escort;
                            }
                            if (attacksplayer.glow)
                            {
                                tempTeam.goalType = ConsoleGoalType.kill_enemies;
                            }
                            if (dragged.cosm != null)
                            {
                                if (!dragged.cosm.crew.IsEmpty)
                                {
                                    foreach (Crew c in dragged.cosm.crew.Values)
                                    {
                                        c.team = tempTeam;
                                    }
                                }
                            }
                            // After joining the session, dragged stays set. The new ship follows
                            // the cursor while the button is held, and its release runs the drop
                            // checks.
                            PLAYER.currentSession.addLocalShip(dragged, SessionEntry.preexisting);
                            selectBox.visible = false;
                            // Jumps aboard through the first docking spot only when the ship has
                            // one.
                            if (enterShip.glow && dragged.docking.Count != 0)
                            {
                                PLAYER.jumpToShip(dragged, dragged.docking.First());
                            }
                            enterShip.glow = false;
                            // The interior is flagged to rearm and initialized after the ship is
                            // in the session.
                            dragged.cosm.rearm = true;
                            dragged.cosm.init();
                        }
                    }
                }
                else if (found != null)
                {
                    bool jumped = false;
                    // Shift-click jumps into any ship other than the current one. Errors from the
                    // jump are swallowed, and it still counts as jumped, so the ship is not
                    // grabbed.
                    if (k.IsKeyDown(Keys.LeftShift) || k.IsKeyDown(Keys.RightShift))
                    {
                        if (found != PLAYER.currentShip)
                        {
                            try
                            {
                                PLAYER.jumpToShip(found, found.docking.First());
                            }
                            catch
                            {
                            }
                            jumped = true;
                        }
                    }
                    if (!jumped)
                    {
                        dragged = found;
                    }
                }
            }
            else if (m.LeftButton == ButtonState.Pressed && dragged != null)
            {
                dragged.position = mousePos;
            }
            if (m.RightButton == ButtonState.Pressed && oldMouse.RightButton == ButtonState.Released)
            {
                if (found != null)
                {
                    dragged = found;
                }
            }
            else if (m.RightButton == ButtonState.Pressed && dragged != null)
            {
                // While right is held, the ship turns to face the cursor. The check avoids a zero
                // direction vector when the cursor is on its centre.
                if (mousePos != dragged.position)
                {
                    dragged.rotationAngle = SCREEN_MANAGER.VectorToAngle((mousePos - dragged.position));
                }
            }

            // The drag ends only when both buttons are up.
            if (m.LeftButton == ButtonState.Released && m.RightButton == ButtonState.Released)
            {
                dragged = null;
            }

            // Runs every frame so the selected faction can never be listed as its own threat.
            if (isplayer.glow)
                attacksplayer.glow = false;
            if (isssc.glow)
                attacksssc.glow = false;
            if (isfreelance.glow)
                attacksfreelance.glow = false;
            if (ispirate.glow)
                attackspirate.glow = false;
            if (isderelict.glow)
                attacksderelict.glow = false;

            // Saved last so the next frame's edge tests compare against this frame.
            oldKeys = a;
            oldState = k;
            oldMouse = m;
        }

        /// <summary>
        /// Rebuilds the layout for the new viewport. Glow flags are carried over by list index,
        /// which relies on positionThings adding widgets in a fixed order. A zero-size viewport
        /// skips the rebuild.
        /// </summary>
        public override void resize()
        {                                             
            latencyPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width - 300, 0);
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;
            if (screenWidth > 0 && screenHeight > 0)
            {
                bool[] glows = screenItems.Select(c => c.glow).ToArray();
                screenItems.Clear();
                buttons.Clear();
                checkBoxes.Clear();
                positionThings();
                for (int i = 0; i < glows.Length && i < screenItems.Count; i++)
                {
                    screenItems[i].glow = glows[i];
                }
            }
            screenRect = new Rectangle(0, 0, screenWidth, screenHeight);
            base.resize();
        }

        /// <summary>
        /// Renders the lit scene through drawPasses, then projectiles, animations and corpses in
        /// world space. Icons appear when zoomed out, then screen-space panels and the software
        /// cursor.
        /// </summary>
        public override void Draw(GameTime gameTime, SpriteBatch batch)
        {

            SCREEN_MANAGER.spriteBasic.Parameters["View"].SetValue(view);
            SCREEN_MANAGER.spriteBasic.Parameters["Projection"].SetValue(project);
            Vector4 skew = Vector4.Zero;
            // BACKDROP.draw receives the render targets and hands back the backdrop texture that
            // combinePasses samples.
            BACKDROP.draw(out backdrop, diffuseRT, emissionRT, lightRT, shieldsRT, batch, PLAYER.currentSession.lightColor, PLAYER.currentSession.ambLightColor, PLAYER.currentSession.lightIntensity, lightDirection, ref skew);

            grid = PLAYER.currentShip.grid;


            foreach(Animation a in PLAYER.currentSession.animations)
            {
                a.bid();
            }
            // Produces the lit scene. Its last pass leaves output in lightRT and shieldsRT for
            // postProcessing below.
            drawPasses(batch);
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicPoint;
            SCREEN_MANAGER.spriteBasicIntensity.SetValue(1f);
            SCREEN_MANAGER.cloakValue.SetValue(1f);
            SCREEN_MANAGER.spriteBasicRotation.SetValue(-PLAYER.currentShip.rotationAngle);
            // The velocity stretch is 1 below 1000 speed and 1 + (v/1000)^3 above, capped at 280.
            // Speed 2000 gives 9.
            float velMag = PLAYER.currentShip.velocity.Length();
            float maxVel = 1000;
            if (velMag < maxVel)
            {
                SCREEN_MANAGER.spriteBasicVelocity.SetValue(1f);
            }
            else
            {
                SCREEN_MANAGER.spriteBasicVelocity.SetValue(MathHelper.Min(1f + (float)Math.Pow((velMag/maxVel), 3), 280f));
            }
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicPixelNO;
            // Shards fade by their own alpha. Missiles without a controller draw at quarter scale,
            // and bullets draw with intensity raised to 2.6.
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);
            Color colorFade  = Color.White;
            foreach (Shard s in PLAYER.currentSession.shards)
            {
                if(s.grid == grid && s.bBox.Intersects(PLAYER.viewableArea))
                {
                    colorFade.A = s.fadeOut;
                    batch.Draw(s.top, s.position, null, colorFade, s.rotationAngle, s.artOrigin, 1f, SpriteEffects.None, 0.4f);
                }
            }
            foreach (Missile m in PLAYER.currentSession.allMissiles)
            {
                if (m.grid == grid && m.controller == null)
                {
                    batch.Draw(m.art, m.position, null, Color.White, m.rotationAngle, m.artOrigin, 0.25f, SpriteEffects.None, 0f);
                }
            }
            foreach (Animation a in PLAYER.currentSession.animations)
            {
                a.drawUnder(batch);
            }
            SCREEN_MANAGER.spriteBasicIntensity.SetValue(2.6f);
            // Bullets without an animation must share the current grid. Animated ones are drawn
            // whenever their animation says the bullet is visible, whatever the grid.
            foreach (Bullet b in PLAYER.currentSession.myBullets)
            {
                if(b.anim == null && b.grid == grid)
                {
                    batch.Draw(b.art, b.position, null, Color.White, b.rotationAngle, b.artOrigin, b.scale, SpriteEffects.None, 0f);
                }
                else if(b.anim != null)
                {
                    if(b.anim.showBullet)
                    {
                        batch.Draw(b.art, b.position, null, Color.White, b.rotationAngle, b.artOrigin, b.scale, SpriteEffects.None, 0f);
                    }
                }
            }
            batch.End();
            SCREEN_MANAGER.spriteBasicIntensity.SetValue(1.4f);

            // Additive pass for animation glow, drawn at intensity 1.4.
            batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);

            foreach (Animation a in PLAYER.currentSession.animations)
            {
                a.drawAdd(batch);
            }

            batch.End(); 
            SCREEN_MANAGER.spriteBasicIntensity.SetValue(1f);
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);
            foreach (Animation a in PLAYER.currentSession.animations)
            {
                a.draw(batch);
            }
            foreach (Crew c in PLAYER.currentSession.corpses)
            {
                c.drawExternalNeutral(batch, constantScale);
            }

            batch.End();
            

            PARTICLE.drawSet(1);
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicMaskedBar;
            // Immediate mode so the masked-bar technique set just before applies to these bar
            // draws.
            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);
            foreach (Crew c in PLAYER.currentSession.corpses)
            {
                c.drawExternalNeutralBars(batch, constantScale);
            }
            batch.End();
            // Post-processing consumes the two targets written by applyToScreen.
            SCREEN_MANAGER.postProcessing.Draw(lightRT, shieldsRT, null);
            // The lights were consumed in drawLightMap. The bag is emptied here, so lights must be
            // added again before the next Draw.
            LIGHTBAG.reset();
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicPixel;

            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);
            
            foreach (CargoPod c in PLAYER.currentSession.cargo)
            {
                batch.Draw(SCREEN_MANAGER.GameArt[106], c.position, null, Color.White, 0, UNavigation.cargoOffset, constantScale / 2, SpriteEffects.None, 0.3f);
            }
            // Above height 4000, ships within the player's scan range get mass-class icons, and
            // stations get markers.
            if (cameraPos.Z > 4000f)
            {
                foreach (Ship s in PLAYER.currentSession.allShips.Values)
                {
                    if (s.grid == grid && s.bBox.Intersects(PLAYER.viewableArea))
                    {
                        if(Vector2.Distance(s.position, PLAYER.currentShip.position) <= PLAYER.currentShip.scanRange)
                        {
                            int index = 0;
                            // Each passed threshold overrides the last, so the index ends at the
                            // highest one passed. Mass 25000 passes 700, 2400, 9000 and 20000 and
                            // gets index 4; above 140000 gives 8.
                            if (s.checkMassFast() > 700)
                            {
                                index = 1;
                            }
                            if (s.checkMassFast() > 2400)
                            {
                                index = 2;
                            }
                            if (s.checkMassFast() > 9000)
                            {
                                index = 3;
                            }
                            if (s.checkMassFast() > 20000)
                            {
                                index = 4;
                            }
                            if (s.checkMassFast() > 40000)
                            {
                                index = 5;
                            }
                            if (s.checkMassFast() > 70000)
                            {
                                index = 6;
                            }
                            if (s.checkMassFast() > 100000)
                            {
                                index = 7;
                            }
                            if (s.checkMassFast() > 140000)
                            {
                                index = 8;
                            }
                            // The player's ship is gold, ships of the dead-ship faction are grey,
                            // and all others are red.
                            if (s == PLAYER.currentShip)
                            {
                                batch.Draw(SCREEN_MANAGER.ShipIcons[0], s.position, SCREEN_MANAGER.ShipIconRec[index], CONFIG.iconGold, s.rotationAngle, SCREEN_MANAGER.ShipIconOrigins[0], constantScale, SpriteEffects.None, 0.3f);
                            }
                            else if (s.faction == CONFIG.deadShipFaction)
                            {
                                batch.Draw(SCREEN_MANAGER.ShipIcons[0], s.position, SCREEN_MANAGER.ShipIconRec[index], CONFIG.iconGrey, s.rotationAngle, SCREEN_MANAGER.ShipIconOrigins[0], constantScale, SpriteEffects.None, 0.3f);
                            }
                            else
                            {
                                batch.Draw(SCREEN_MANAGER.ShipIcons[0], s.position, SCREEN_MANAGER.ShipIconRec[index], CONFIG.iconRed, s.rotationAngle, SCREEN_MANAGER.ShipIconOrigins[0], constantScale, SpriteEffects.None, 0.3f);
                            }
                            
                        }
                    }
                }

                foreach (Station s in PLAYER.currentSession.stations)
                {
                    if (s.bBox.Intersects(PLAYER.viewableArea))
                    {
                        // The home base marker shows whenever it is in view, regardless of grid or
                        // scan range.
                        if (s.id == PLAYER.currentGame.homeBaseId)
                        {
                            batch.Draw(SCREEN_MANAGER.GameArt[32], s.position, null, Color.White, 0, UNavigation.iconHomeffset, constantScale, SpriteEffects.None, 0.3f);
                        }
                        else if (s.grid == grid && s.bBox.Intersects(PLAYER.viewableArea) && Vector2.Distance(s.position, PLAYER.currentShip.position) <= PLAYER.currentShip.scanRange)
                        {
                            batch.Draw(SCREEN_MANAGER.GameArt[7], s.position, null, Color.White, 0, UNavigation.icon2Offset, constantScale / 2, SpriteEffects.None, 0.3f);
                        }
                    }
                }
            }

            batch.End();
            // Screen-space UI pass with no custom shader, so panels draw in pixels.
            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise);

            deleteBox.Draw(batch);
            selectBox.Draw(batch);
            makeFlotilla.Draw(batch);
            // Widgets and profile thumbnails show only while the picker is open, with each profile
            // name drawn under its image.
            if (selectBox.visible)
            {
                settingBox.Draw(batch);
                foreach (Clickable b in screenItems)
                {
                    b.Draw(batch);
                }
                foreach (Rectangle r in selectionOptions.Keys)
                {
                    Profile s = selectionOptions[r];

                    batch.Draw(s.top, r, Color.White);
                    batch.DrawString(SCREEN_MANAGER.FFTiny, s.name, new Vector2(r.X, r.Y + r.Height), CONFIG.textColor);
                }
            }
            // Flotilla controls and collected ship thumbnails show only while the flotilla panel
            // is open.
            if (flotillaBox.visible)
            {
                flotillaBox.Draw(batch);
                export.Draw(batch);
                asFlotilla.Draw(batch);
                asStation.Draw(batch);
                flotillaName.Draw(batch);
                foreach (Rectangle r in flotillaShips.Keys)
                {
                    Ship s = flotillaShips[r];

                    batch.Draw(s.top, r, Color.White);
                }
            }
            batch.End();
            
            if (!CONFIG.hardwareCursor)
            {
                batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);
                SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicScreen;
                // The cursor sprite is centred on the pointer, since mouseOrigin is half of its
                // 68×34 source rectangle.
                batch.Draw(SCREEN_MANAGER.AnimSheets[13], mouse - mouseOrigin, mouseSource, Color.White);
                batch.End();
            }

            base.Draw(gameTime, batch);
        }

        

        /// <summary>
        /// Shares the camera matrices with every shader, then runs the geometry, light, combine and
        /// reflection passes in that order. Each later pass reads targets written earlier.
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

            // Six texture slots use point sampling so screen-sized targets are read texel for
            // texel.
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

            // Targets are unbound from sampler slots so they can be bound as render outputs again
            // on the next frame.
            SCREEN_MANAGER.Device.Textures[1] = null;
            SCREEN_MANAGER.Device.Textures[2] = null;
            SCREEN_MANAGER.Device.Textures[3] = null;
            SCREEN_MANAGER.Device.Textures[4] = null;
            SCREEN_MANAGER.Device.Textures[5] = null;
        }

        /// <summary>
        /// Writes depth, diffuse, normal and emission in one multi-target pass, in that slot order,
        /// then writes ship shields to their own target. Immediate mode makes each per-sprite
        /// shader parameter take effect before its draw.
        /// </summary>
        private void drawBumpyStuff(SpriteBatch batch)
        {
            // The targets are unbound before the four-target set is bound.
            SCREEN_MANAGER.Device.SetRenderTargets(null);
            SCREEN_MANAGER.Device.SetRenderTargets(depthRT, diffuseRT, normalRT, emissionRT);
            SCREEN_MANAGER.Device.Clear(backgroundClear);

            SCREEN_MANAGER.baseMat.CurrentTechnique = SCREEN_MANAGER.baseMat.Techniques["Solid"];
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null, SCREEN_MANAGER.baseMat);
            SCREEN_MANAGER.baseMat.Parameters["DamageTexture"].SetValue(SCREEN_MANAGER.damageTexture);
            // Terrain, stations and cargo use order value 1. Ships later use their own id, which
            // the depth test in applyToScreen compares against.
            SCREEN_MANAGER.baseOrder.SetValue(1);

            PLAYER.currentSession.terrain.GetItems(PLAYER.viewableArea, ref rocks);
            int rocksDrawn = 0;
            // Rocks in a shared terrain batch take their textures from the first drawn rock of
            // that batch, so they must share art. Only the rotation changes per rock.
            for (int terrainBatch = 0; terrainBatch < PLAYER.currentSession.terrainBatches; terrainBatch++)
            {
                bool firstOfBatch = true;
                foreach (SpaceTerrain rock in rocks)
                {
                    if (rock.batch == terrainBatch)
                    {
                        // Rocks within the console's view range are drawn; debug mode lifts that
                        // limit.
                        if (Vector2.Distance(rock.position, PLAYER.currentShip.position) <= PLAYER.currentConsole.viewRange || PLAYER.debugMode)
                        {
                            if (firstOfBatch)
                            {
                                SCREEN_MANAGER.baseBot.SetValue(rock.top);
                                SCREEN_MANAGER.baseNorm.SetValue(rock.bump);
                                SCREEN_MANAGER.baseSpec.SetValue(rock.spec);
                                SCREEN_MANAGER.baseEmit.SetValue(rock.emit);
                                firstOfBatch = false;
                            }
                            SCREEN_MANAGER.baseRotation.SetValue(rock.rotationAngle);
                            batch.Draw(rock.top, rock.position, null, Color.White, rock.rotationAngle, rock.artOrigin, 1f, SpriteEffects.None, 1f);
                            rocksDrawn++;
                        }
                    }
                }
            }
            // Rocks with batch -1 set their own textures. The loop runs only when fewer rocks were
            // drawn through batches than the query returned.
            if (rocksDrawn < rocks.Count)
            {
                foreach (SpaceTerrain rock in rocks)
                {
                    if (rock.batch == -1)
                    {
                        if (Vector2.Distance(rock.position, PLAYER.currentShip.position) <= PLAYER.currentConsole.viewRange || PLAYER.debugMode)
                        {
                            SCREEN_MANAGER.baseBot.SetValue(rock.top);
                            SCREEN_MANAGER.baseNorm.SetValue(rock.bump);
                            SCREEN_MANAGER.baseSpec.SetValue(rock.spec);
                            SCREEN_MANAGER.baseEmit.SetValue(rock.emit);
                            SCREEN_MANAGER.baseRotation.SetValue(rock.rotationAngle);
                            batch.Draw(rock.top, rock.position, null, Color.White, rock.rotationAngle, rock.artOrigin, 1f, SpriteEffects.None, 1f);
                        }
                    }
                }
            }

            foreach (Station s in PLAYER.currentSession.stations)
            {
                if (s.grid == grid && s.bump != null && s.bBox.Intersects(PLAYER.viewableArea))
                {
                    if (Vector2.Distance(s.position, PLAYER.currentShip.position) <= PLAYER.currentConsole.viewRange || PLAYER.debugMode)
                    {
                        SCREEN_MANAGER.baseBot.SetValue(s.bot);
                        SCREEN_MANAGER.baseNorm.SetValue(s.bump);
                        SCREEN_MANAGER.baseSpec.SetValue(s.spec);
                        SCREEN_MANAGER.baseEmit.SetValue(s.emit);
                        SCREEN_MANAGER.baseRotation.SetValue(s.rotationAngle);
                        batch.Draw(s.top, s.position, null, Color.White, s.rotationAngle, s.artOrigin, 1f, SpriteEffects.None, 1f);
                        if (s.turrets != null)
                        {
                            foreach (Turret t in s.turrets)
                            {
                                if (t != null && t.visible && t.art != null)
                                {
                                    SCREEN_MANAGER.baseBot.SetValue(t.art);
                                    SCREEN_MANAGER.baseNorm.SetValue(t.bump);
                                    SCREEN_MANAGER.baseSpec.SetValue(t.spec);
                                    SCREEN_MANAGER.baseEmit.SetValue(t.emit);
                                    SCREEN_MANAGER.baseRotation.SetValue(t.rotationAngle);
                                    batch.Draw(t.art, t.position, null, Color.White, t.rotationAngle, t.origin, 1f, SpriteEffects.None, 1f);
                                }
                            }
                        }
                    }
                }
            }

            // All cargo pods share one fixed art set, bound once before the loop.
            SCREEN_MANAGER.baseBot.SetValue(SCREEN_MANAGER.GameArt[101]);
            SCREEN_MANAGER.baseNorm.SetValue(SCREEN_MANAGER.GameArt[103]);
            SCREEN_MANAGER.baseSpec.SetValue(SCREEN_MANAGER.GameArt[104]);
            SCREEN_MANAGER.baseEmit.SetValue(SCREEN_MANAGER.GameArt[102]);
            foreach (CargoPod c in PLAYER.currentSession.cargo)
            {
                SCREEN_MANAGER.baseRotation.SetValue(c.rotationAngle);
                batch.Draw(SCREEN_MANAGER.GameArt[101], c.position, null, Color.White, c.rotationAngle, CargoPod.origin, 1f, SpriteEffects.None, 0.6f);
            }

            foreach (Ship s in PLAYER.currentSession.allShips.Values)
            {
                if (s.grid == grid && s.bump != null && s.bBox.Intersects(PLAYER.viewableArea))
                {
                    if (Vector2.Distance(s.position, PLAYER.currentShip.position) <= PLAYER.currentConsole.viewRange || PLAYER.debugMode)
                    {
                        SCREEN_MANAGER.baseBot.SetValue(s.bot);
                        SCREEN_MANAGER.baseNorm.SetValue(s.bump);
                        SCREEN_MANAGER.baseSpec.SetValue(s.spec);
                        SCREEN_MANAGER.baseEmit.SetValue(s.emit);
                        SCREEN_MANAGER.baseRotation.SetValue(s.rotationAngle);
                        SCREEN_MANAGER.baseOrder.SetValue((int)s.id);
                        SCREEN_MANAGER.baseSize.SetValue(new Vector2(s.bot.Width, s.bot.Height));
                        // The player's ship is tinted green and drawn at the pulsing scale; others
                        // draw at scale 1.
                        if (s == PLAYER.currentShip)
                        {
                            batch.Draw(s.top, s.position, null, Color.Green, s.rotationAngle, s.artOrigin, scalePulse, SpriteEffects.None, 1f);
                        }
                        else
                        {
                            batch.Draw(s.top, s.position, null, Color.White, s.rotationAngle, s.artOrigin, 1f, SpriteEffects.None, 1f);
                        }
                    }
                }
            }
            batch.End();

            // Shield pass into its own cleared target using each ship's bot texture. Unlike the
            // pass above, it has no view-range limit.
            SCREEN_MANAGER.Device.SetRenderTargets(shieldsRT);
            SCREEN_MANAGER.Device.Clear(Color.Black);
            SCREEN_MANAGER.baseMat.CurrentTechnique = SCREEN_MANAGER.baseMat.Techniques["Shield"];
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null, SCREEN_MANAGER.baseMat);
            foreach (Ship s in PLAYER.currentSession.allShips.Values)
            {
                if (s.grid == grid && s.bump != null && s.bBox.Intersects(PLAYER.viewableArea))
                {
                    batch.Draw(s.bot, s.position, null, Color.White, s.rotationAngle, s.artOrigin, 1f, SpriteEffects.None, 1f);
                }
            }
            batch.End();
        }

        /// <summary>
        /// Accumulates light additively into lightRT: one full-screen draw for the dominant light,
        /// then point lights in groups of four per draw.
        /// </summary>
        private void drawLightMap(SpriteBatch batch)
        {
            // The multi-target set is released before lightRT is bound on its own, so the G-buffer
            // targets can be read as textures.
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
            int iterator = 0;
            int intoBatch = 0;
            
            Vector3[] colorSpares = new Vector3[4];
            float[] intensitySpares = new float[4];
            float[] decaySpares = new float[4];
            Vector3[] posSpares = new Vector3[4];

            // Ten lights give two full draws plus a third with two real lights. No lights means no
            // point-light draw.
            while (iterator < LIGHTBAG.lights.Count)
            {
                colorSpares[intoBatch] = LIGHTBAG.lights[iterator].color;
                intensitySpares[intoBatch] = LIGHTBAG.lights[iterator].intensity;
                decaySpares[intoBatch] = LIGHTBAG.lights[iterator].attenuation;
                posSpares[intoBatch] = LIGHTBAG.lights[iterator].position;
                iterator++;
                intoBatch++;
                if(intoBatch == 4)
                {
                    SCREEN_MANAGER.lightColor.SetValue(colorSpares);
                    SCREEN_MANAGER.lightIntense.SetValue(intensitySpares);
                    SCREEN_MANAGER.lightDecay.SetValue(decaySpares);
                    SCREEN_MANAGER.lightPos.SetValue(posSpares);
                    batch.Draw(normalRT, Vector2.Zero, Color.White);
                    intoBatch = 0;
                }
            }
            if(intoBatch > 0)
            {
                // Unused slots in the last group are zeroed so they add no light.
                while(intoBatch < 4)
                {
                    colorSpares[intoBatch] = Vector3.Zero;
                    intensitySpares[intoBatch] = 0f;
                    decaySpares[intoBatch] = 0f;
                    posSpares[intoBatch] = Vector3.Zero;
                    intoBatch++;
                }
                SCREEN_MANAGER.lightColor.SetValue(colorSpares);
                SCREEN_MANAGER.lightIntense.SetValue(intensitySpares);
                SCREEN_MANAGER.lightDecay.SetValue(decaySpares);
                SCREEN_MANAGER.lightPos.SetValue(posSpares);
                batch.Draw(normalRT, Vector2.Zero, Color.White);
            }
            batch.End();
        }

        /// <summary>
        /// Merges the light map with depth, emission, arcs, shields and the backdrop into
        /// diffuseRT, overwriting the diffuse data the lighting pass already used.
        /// </summary>
        private void combinePasses(SpriteBatch batch)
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
        /// Runs the reflection shader over the combined image into lightRT and shieldsRT. It then
        /// adds engine burns, thruster jets and dock spots, depth-tested against depthRT.
        /// </summary>
        private void applyToScreen(SpriteBatch batch)
        {
            // Slots 1 and 2 may still hold textures from earlier passes. They are cleared before
            // those targets are bound as outputs.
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
            batch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.LinearClamp, null, null, SCREEN_MANAGER.depthTest);
            SCREEN_MANAGER.depthOrder.SetValue(1);
            foreach (Station s in PLAYER.currentSession.stations)
            {
                // Station dock spots show only while the player's docking mode is active and the
                // station is within view range.
                if (s.grid == grid && s.bBox.Intersects(PLAYER.viewableArea) && Vector2.Distance(s.position, PLAYER.currentShip.position) <= PLAYER.currentConsole.viewRange)
                {
                    if (PLAYER.currentShip.dockingActive)
                    {
                        foreach (DockSpot d in s.docking)
                        {
                            d.draw(batch, constantScale);
                        }
                    }
                }
            }
            foreach (Ship s in PLAYER.currentSession.allShips.Values)
            {
                if (s.grid == grid && s.bBox.Intersects(PLAYER.viewableArea))
                {
                    if (Vector2.Distance(s.position, PLAYER.currentShip.position) <= PLAYER.currentConsole.viewRange)
                    {
                        // The depth-test order matches the ship id written by the bump pass, so a
                        // ship's flames are tested against its own hull order.
                        SCREEN_MANAGER.depthOrder.SetValue((int)s.id);
                        foreach (EngineBurn b in s.engineAnims)
                        {
                            b.drawAdd(batch);
                        }
                        foreach (ThrusterJet j in s.allJets)
                        {
                            j.drawAdd(batch);
                        }
                        if(PLAYER.currentShip.dockingActive)
                        {
                            // Dock spots use the maximum order value for the depth test.
                            SCREEN_MANAGER.depthOrder.SetValue(int.MaxValue);
                            foreach (DockSpot d in s.docking)
                            {
                                d.draw(batch, constantScale);
                            }
                        }
                    }
                }
            }
            batch.End();
        }
    }
}
