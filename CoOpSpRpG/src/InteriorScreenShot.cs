/*
 * Renders the whole interior of the player's current ship into offscreen targets sized to the full
 * tile map at 16 pixels per tile. Whenever drawHere exists, it saves the result as a numbered PNG
 * under a Dumps folder in the working directory and then leaves the screen. Init and resize call
 * positionThings, which sizes every render target from the map. Each Update rebuilds the per-tile
 * lookup textures and damage targets through loadAnimations and buildUV2, pushes camera matrices
 * to the shared effects, and refreshes the lookup data with updateUV2. Draw chains the passes:
 * minimap, blurred damage field, tile and animation layers, occlusion and light blurs, the lit
 * underlay composite, additive effects, and finally post-processing into drawHere. If target setup
 * throws, the message goes to the alert queue, the screen is popped, and abort makes Update and
 * the minimap pass return early.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using Steamworks;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    /// <summary>
    /// screen for viewing the inside of ships
    /// </summary>
    public class InteriorScreenShot : Screen
    {
        private Vector2 playerOrigin = new Vector2(12f, 12f);
        private Rectangle baseTile = new Rectangle(0, 0, 16, 16);
        /// <summary>
        /// Scratch rectangle reused by spawnFire to hold each tile's pixel position; only its X and
        /// Y are changed.
        /// </summary>
        private Rectangle loopTile = new Rectangle(0, 0, 16, 16);
        private Rectangle playerCollide = new Rectangle(0, 0, 20, 20);
        private Rectangle tileCollide = new Rectangle(0, 0, 16, 16);
        /// <summary>
        /// Tile size in pixels, set to 16 by the constructor; map pixel sizes, slot boxes and row
        /// strides below are all multiples of these.
        /// </summary>
        private int tileWidth;
        private int tileHeight;
        /// <summary>
        /// Offset of the camera from the map centre; positionThings resets it to zero, so Update's
        /// view then looks at the centre of the whole ship.
        /// </summary>
        private Vector2 cameraPos;
        /// <summary>
        /// Pixel size of the whole ship map (tiles times 16), not of the window; every full-size
        /// render target and the saved PNG use it.
        /// </summary>
        private int screenWidth;
        private int screenHeight;
        private Vector2 drawLocation;
        private Vector2 bgOrigin;
        private Vector2 bgLoc;
        private Vector2 screenCenter;
        private Color chColor = new Color(187, 249, 255, 255);
        private Color chColorEmpty = new Color(200, 50, 50, 255);
        private Color chColorCurrent;
        /// <summary>
        /// Current crosshair corners after blending between the rest shape and the aimed shape.
        /// </summary>
        private Vector3 pos1, pos2, pos3, pos4;
        /// <summary>
        /// Aimed crosshair corners that updateCrosshair derives from the mouse direction and gun
        /// spread.
        /// </summary>
        private Vector3 pos1b, pos2b, pos3b, pos4b;
        /// <summary>
        /// Rest-shape crosshair corners, used when crosshairPhase is 0.
        /// </summary>
        private Vector3 pos1a = Vector3.Zero, pos2a = Vector3.Zero, pos3a = new Vector3(0f, 20f, 0f), pos4a = new Vector3(12f, 15f, 0f);
        /// <summary>
        /// Blend factor for updateCrosshair: 0 gives the rest shape and pointer colour, 1 the aimed
        /// shape and cross colour; Lerp does not clamp it.
        /// </summary>
        private float crosshairPhase = 0f;
        /// <summary>
        /// Four-vertex GPU buffer created in the field initializer, so SCREEN_MANAGER.Device must
        /// already exist when this screen is constructed; updateCrosshair rewrites all four
        /// vertices each time it runs.
        /// </summary>
        private DynamicVertexBuffer chVertexBuffer = new DynamicVertexBuffer(SCREEN_MANAGER.Device, VertexPositionColorTexture.VertexDeclaration, 4, BufferUsage.WriteOnly);
        /// <summary>
        /// CPU copy of the crosshair quad; Init fixes the texture corners, and updateCrosshair
        /// fills positions and colours.
        /// </summary>
        private VertexPositionColorTexture[] chVertexArray = new VertexPositionColorTexture[4];
        /// <summary>
        /// Six indices forming two triangles over the four crosshair vertices; filled in Init.
        /// </summary>
        private short[] indexArray = new short[6];
        private IndexBuffer indexBuffer;
        public bool goOutside = false;
        public bool returnToMenu = false;
        private Clickable inventoryButton;
        /// <summary>
        /// Recreated empty by every Init, so fire state never carries over between visits to the
        /// screen.
        /// </summary>
        private Dictionary<int, InternalFire> fires;
        private Rectangle quitBackground;
        private Rectangle quitBackground2;
        private List<ModuleAnimation> animations;

        /// <summary>
        /// Reset to zero in Init and handed to the damage-apply shader as its time value in Draw.
        /// </summary>
        private float currentTime;
        /// <summary>
        /// Two Vector2 entries per tile (a corner pair of the tile's art), sized by buildUV2 for
        /// the whole map; updateUV2 reuses it from index 0 for any smaller region.
        /// </summary>
        private Vector2[] bitmapArray;
        /// <summary>
        /// One Vector4 per tile: sheet id, air or blocking value, module level, and a constant 1.
        /// </summary>
        private Vector4[] sheetArray;

        private Vector2 mouseOrigin;
        private Vector2 mousePos;
        private Rectangle mouseSource;
        private Rectangle reloadSource;
        private Rectangle energySource;

        //status icons
        Rectangle slot1, slot2, slot3, slot4;

        bool safeMode = false;
        string safeText = "";

        StationInfoRollout stationInfo;
        Crew selected = null;

        float rotationAnim = 0f;
        float clickCooldown = 0f;

        bool mapfinished = false;

        /// <summary>
        /// One-texel source rectangle, so drawing with it stretches a single pixel over any
        /// destination box.
        /// </summary>
        static Rectangle quitBackSource = new Rectangle(5, 5, 1, 1);

        /// <summary>
        /// Tile counts across and down the map plus four spare tiles, set in positionThings.
        /// </summary>
        int screenXSize;
        int screenYSize;
        /// <summary>
        /// Tile range that spawnFire walks, start inclusive and end exclusive, for both rows and
        /// columns.
        /// </summary>
        int drawXStart;
        int drawYStart;
        int drawXEnd;
        int drawYEnd;
        Rectangle heldRect;
        ScreenOverlay inventoryOverlay;

        FancyRectangle characterBox;
        Vector2 playerImageSpot;

        /// <summary>
        /// Black at alpha 192, about 75 percent opaque.
        /// </summary>
        static readonly Color dim = new Color(0,0,0, 192);

        Vector2 helpPos;
        Vector2 helpBoxLeft;
        Vector2 helpBoxMid;
        Vector2 helpBoxRight;

        Rectangle helpBoxMidSource;

        string helpMessage = "";
        Color helpTextColor = new Color(192, 226, 222, 255);

        Color HolosightOn = new Color(187, 249, 255, 0);
        Color HolosightOff = new Color(187, 249, 255, 200);
        Color CursorLines = new Color(187, 249, 255, 255);
        Color pointerColor = new Color(187, 249, 255, 150);
        Color crossColor = new Color(187, 249, 255, 50);
        Color crossColorEmpty = new Color(200, 50, 50, 50);

        /// <summary>
        /// Centre of a 9-by-9 map icon, so scaled icons stay centred on each crew position.
        /// </summary>
        Vector2 mapIconOrigin = new Vector2(4.5f, 4.5f);
        /// <summary>
        /// Three 9-pixel cells side by side in one icon sheet: the player, crew of the player's
        /// faction, and everyone else.
        /// </summary>
        Rectangle mapIconPlayer = new Rectangle(0, 0, 9, 9);
        Rectangle mapIconCrew = new Rectangle(9, 0, 9, 9);
        Rectangle mapIconOthers = new Rectangle(18, 0, 9, 9);

        bool freeCam = false;

        /// <summary>
        /// Divides the minimap view; at 2 the visible span is 258 / 2 = 129 tiles and the camera
        /// height factor is 32 / 2 = 16.
        /// </summary>
        int mapZoomLevel = 2;

        static readonly Rectangle repairIcon = new Rectangle(288, 32, 16, 16);
        
        float hullBrokenTimer = 0f;
        /// <summary>
        /// Accumulates elapsed time between spark spawns; see Update.
        /// </summary>
        float fireSpawnTimer = 0f;
        /// <summary>
        /// Distinct negative sheet ids other than -2 found on the current map, rebuilt by
        /// loadAnimations.
        /// </summary>
        List<int> tiledTextures = new List<int>();

        /// <summary>
        /// Only fixed sprite-sheet rectangles and the tile size are set here; render targets and
        /// lookup textures wait for Init and Update because they depend on the current map.
        /// </summary>
        public InteriorScreenShot(GraphicsDevice device, string name)
            : base(device, name)
        {
            mouseOrigin = new Vector2(4f, 4f);
            mouseSource = new Rectangle(0, 0, 24, 27);
            reloadSource = new Rectangle(320, 64, 64, 64);
            energySource = new Rectangle(384, 64, 64, 64);

            // Four 16-by-16 source cells; the first three are adjacent in one row and the fourth
            // comes from another row.
            damage = new Rectangle[4];
            damage[0] = new Rectangle(96, 80, 16, 16);
            damage[1] = new Rectangle(112, 80, 16, 16);
            damage[2] = new Rectangle(128, 80, 16, 16);
            damage[3] = new Rectangle(176, 48, 16, 16);
            tileWidth = 16;
            tileHeight = 16;
            cameraPos = new Vector2();
        }
        /// <summary>
        /// set up vertices, <br></br>
        /// clear module animations list, <br></br>
        /// reset time, <br></br>
        /// mark player as not going in and remove from consoles, <br></br>
        /// nullify player velocity, <br></br>
        /// build internal fire array, <br></br>
        /// mark return flags false, <br></br>
        /// shader constants and render target setup. <br></br>
        /// </summary>
        /// <returns></returns>
        public override bool Init()
        {
            // Hides the system cursor for this screen; Shutdown shows it again.
            SCREEN_MANAGER.game.IsMouseVisible = false;
            animations = new List<ModuleAnimation>();

            // Texture corners are (0,0), (0,1), (1,0) and (1,1) in vertex order, which together
            // with the 0-1-2 and 3-1-2 index order maps the full texture onto the quad; positions
            // start at zero until updateCrosshair runs.
            chVertexArray[0] = new VertexPositionColorTexture(Vector3.Zero, Color.White, new Vector2(0f, 0f));
            chVertexArray[1] = new VertexPositionColorTexture(Vector3.Zero, Color.White, new Vector2(0f, 1f));
            chVertexArray[2] = new VertexPositionColorTexture(Vector3.Zero, Color.White, new Vector2(1f, 0f));
            chVertexArray[3] = new VertexPositionColorTexture(Vector3.Zero, Color.White, new Vector2(1f, 1f));

            currentTime = 0f;

            // Clears the player's pending entry and console link so no console input acts while
            // this screen is shown.
            PLAYER.goInside = false;
            PLAYER.currentConsole = null;

            playerVelocity = Vector2.Zero;
            goOutside = false;
            returnToMenu = false;
            // Fresh fire map every Init.
            fires = new Dictionary<int, InternalFire>();

            bgOrigin = Vector2.Zero;
            bgLoc = Vector2.Zero;

            //damage proc
            hullBrokenTimer = 15 + RANDOM.Next(4);

            //static buffer setup
            indexArray[0] = 0;
            indexArray[1] = 1;
            indexArray[2] = 2;
            indexArray[3] = 3;
            indexArray[4] = 1;
            indexArray[5] = 2;
            // Triangles 0-1-2 and 3-1-2 share the 1-2 edge, so the four crosshair vertices make
            // one quad; the index buffer is created and filled on every Init.
            indexBuffer = new IndexBuffer(SCREEN_MANAGER.Device, typeof(short), indexArray.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData(indexArray);

            // Fixed multipliers for the tile lookup shader, set once per Init rather than every
            // frame.
            SCREEN_MANAGER.UVlut.Parameters["multSkeletal"].SetValue(2f);
            SCREEN_MANAGER.UVlut.Parameters["multUnder"].SetValue(2.5f);
            SCREEN_MANAGER.UVlut.Parameters["multTop"].SetValue(5f);

            //minimap renders
            SCREEN_MANAGER.minimapEffect.Parameters["underlayTex"].SetValue(SCREEN_MANAGER.MenuArt[181]);
            // The minimap shader gets its underlay and line textures here; Draw only changes its
            // other inputs.
            SCREEN_MANAGER.minimapEffect.Parameters["lineTex"].SetValue(SCREEN_MANAGER.MenuArt[183]);

            // Cleared before positionThings so that a failure there can set it again and stop
            // Update.
            abort = false;

            // positionThings reads PROCESS_REGISTER.currentCosm's width and height, so a current
            // map must exist before Init; base.Init runs after all sizing.
            positionThings();
            return base.Init();
        }
        /// <summary>
        /// Refreshes currentCosm from the register, then rebuilds the lookup textures and damage
        /// targets, recollects module animations, and recollects the tiled texture ids. Update
        /// calls it first every frame, so all of this is rebuilt each frame. With no current map,
        /// the animation list ends empty and the other data keep their previous values.
        /// </summary>
        private void loadAnimations()
        {
            animations.Clear();
            currentCosm = PROCESS_REGISTER.currentCosm;
            if (currentCosm != null)
            {
                buildUV2();
                foreach (Module mod in currentCosm.modules)
                {
                    // getAnim gets the map width; a null result means that module contributes no
                    // animation, and each kept animation is linked back to this map.
                    ModuleAnimation anim = mod.getAnim(currentCosm.width); if (anim != null)
                    {
                        anim.cosm = currentCosm;
                        animations.Add(anim);
                    }
                }
                //tiling support
                tiledTextures.Clear();
                // Only negative sheet ids except -2 are kept, and Contains keeps each once: tiles
                // with ids -1, -3, -1, -2 give the list [-1, -3].
                foreach (ModTile m in currentCosm.tiles)
                {
                    if (m.tileSheet < 0 && m.tileSheet != -2 && !tiledTextures.Contains(m.tileSheet))
                    {
                        tiledTextures.Add(m.tileSheet);
                    }
                }
            }
        }
        /// <summary>
        /// clears animations list, <br></br>
        /// drops the selection, <br></br>
        /// restores the mouse, <br></br>
        /// disposes render targets and lookup textures. <br></br>
        /// </summary>
        public override void Shutdown()
        {
            // Releases what this screen created and restores the cursor. Each null check below
            // guards a pair, because both members of the pair are created together in buildUV2.
            // base.Shutdown runs last.
            animations.Clear();
            animations = null;
            selected = null;
            SCREEN_MANAGER.game.IsMouseVisible = true;
            disposeRT();
            currentCosm = null;
            // uvLUTmap and uvSheetmap are always created together in buildUV2, so one null check
            // covers both.
            if (uvLUTmap != null)
            {
                uvLUTmap.Dispose();
                uvSheetmap.Dispose();
            }
            // damageRTa and damageRTb are created together in buildUV2, so one check covers the
            // pair.
            if (damageRTa != null)
            {
                damageRTa.Dispose();
                damageRTb.Dispose();
            }
            base.Shutdown();

        }
        /// <summary>
        /// dispose of ship renders 
        /// </summary>
        private void disposeRT()
        {
            // Each check tests one member and disposes its whole group, relying on positionThings
            // creating each group together. drawHere is not handled here; Draw disposes it after
            // saving.
            if (topRT != null)
            {
                topRT.Dispose();
                underRT.Dispose();
                tempRT.Dispose();
            }
            if (occlusionRTa != null)
            {
                occlusionRTa.Dispose();
                occlusionRTb.Dispose();
                occlusionRT.Dispose();
            }
            if (minimapRT != null)
            {
                minimapRT.Dispose();
            }
            if (lightRT != null)
            {
                lightRT.Dispose();
                lightRTa.Dispose();
                lightRTb.Dispose();
                emissionRT.Dispose();
            }
        }
        /// <summary>
        /// cache ship draw info, <br></br>
        /// (re)create render targets, <br></br>
        /// player info updates based on cosm tile map dimensions
        /// </summary>
        private void positionThings()
        {
            // Sizes everything to the whole ship map rather than the window: a 40-by-25-tile ship
            // gives 640-by-400 targets and a centre of (320, 200). Integer division means odd
            // pixel sizes round the centre down.
            screenWidth = PROCESS_REGISTER.currentCosm.width * 16;
            screenHeight = PROCESS_REGISTER.currentCosm.height * 16;
            screenRect = new Rectangle(0, 0, screenWidth, screenHeight);
            screenCenter = new Vector2(screenWidth / 2, screenHeight / 2);

            // Releases the previous set before new targets replace the references, since resize
            // runs this method again.
            disposeRT();

            try
            {
                // The minimap target is a fixed 258 by 258 in half-float format whatever the ship
                // size; the minimap camera in Update decides how much of the ship fits in it.
                minimapRT = new RenderTarget2D(SCREEN_MANAGER.Device, 258, 258, false, SurfaceFormat.HalfVector4, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);

                // Final output target for the saved image; Draw saves and disposes it, so
                // recreating it here on a resize allows one more save.
                drawHere = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);

                // topRT, emissionRT and lightRT are bound together as three outputs in Draw, so
                // they must share one size.
                topRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
                emissionRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
                lightRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
                // The light blur targets are one eighth of the map size: 640 by 400 gives 80 by
                // 50, with integer division truncating.
                lightRTa = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth / 8, screenHeight / 8, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
                lightRTb = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth / 8, screenHeight / 8, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
                tempRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);


                // Both sprite and lookup shaders receive the map pixel size as their viewport.
                SCREEN_MANAGER.UVlut.Parameters["viewport"].SetValue(new Vector2(screenWidth, screenHeight));
                SCREEN_MANAGER.spriteBasicViewport.SetValue(new Vector2(screenWidth, screenHeight));

                // Half-float composite target that Draw clears, fills through drawUnderlay and
                // passes to post-processing.
                underRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.HalfVector4, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
                occlusionRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);

                //blur settings
                int downScale = 2;

                // The occlusion blur runs at half size: 640 by 400 gives 320 by 200.
                occlusionRTa = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth / downScale, screenHeight / downScale, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
                occlusionRTb = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth / downScale, screenHeight / downScale, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);

                // Post-processing is told the map size so its own buffers match these targets.
                SCREEN_MANAGER.postProcessing.fakeResize(screenWidth, screenHeight);

                stationInfo = new StationInfoRollout();
                // The station rollout is right-aligned: its left edge sits 270 pixels plus the
                // art's width in from the right edge, 5 pixels from the top.
                Vector2 newPos = new Vector2(screenWidth - SCREEN_MANAGER.MenuArt[116].Width - 270, 5);
                stationInfo.position = newPos;
                cameraPos = Vector2.Zero;


                mousePos = new Vector2();

                // A 200-by-60 box centred horizontally and starting 34 pixels above centre; the
                // inner box is inset 2 pixels on every side.
                quitBackground = new Rectangle(screenWidth / 2 - 100, screenHeight / 2 - 34, 200, 60);
                quitBackground2 = new Rectangle(screenWidth / 2 - 98, screenHeight / 2 - 32, 196, 56);

                // Example: 640 / 16 + 4 = 44 tiles across.
                screenXSize = screenWidth / tileWidth + 4;
                screenYSize = screenHeight / tileHeight + 4;

                // A 390-by-330 box whose left edge is 400 pixels left of centre; the player image
                // spot sits 12 pixels in and 34 pixels down from its corner.
                characterBox = new FancyRectangle(screenWidth / 2 - 400, screenHeight / 2 - 200, 390, 330);
                playerImageSpot = new Vector2(screenWidth / 2 - 400 + 12, screenHeight / 2 - 200 + 34);
                if (PLAYER.currentGame != null)
                {
                    // The team panel is placed at the map's right edge, 300 pixels down, only
                    // while a game is running.
                    PLAYER.currentGame.team.position = new Vector2(screenWidth, 300f);
                }

                // The button label ends with the tooltip text of key binding 8.
                inventoryButton = new InventoryButton("INVENTORY" + CONFIG.keyBindings[8].tip, new Vector2(20f, 10f), 4, 107);

                // Held-item box of 64 by 64 pixels, 80 in from the right and 82 up from the
                // bottom.
                heldRect = new Rectangle(screenWidth - 80, screenHeight - 82, tileWidth * 4, tileHeight * 4);

                //status icons
                slot4 = new Rectangle(screenWidth - 80, screenHeight - 82, tileWidth * 3, tileHeight * 3);
                // Slots are 48-pixel squares: slot4 starts 64 pixels left of the held box and 16
                // lower, and each earlier slot sits 56 pixels further left. On a 640-wide map that
                // puts slot4, slot3, slot2 and slot1 at X 496, 440, 384 and 328.
                slot4.X -= tileWidth * 4;
                slot4.Y += tileHeight;

                slot3 = slot4;
                slot3.X -= (int)((tileWidth * 3.5));
                slot2 = slot3;
                slot2.X -= (int)((tileWidth * 3.5));
                slot1 = slot2;
                slot1.X -= (int)((tileWidth * 3.5));


                //helping dialogues
                helpPos = screenCenter;
                // The help box anchor is 55 left of and 80 below the centre. The left cap ends
                // where the middle piece starts, the middle piece is 140 wide, and the right cap
                // starts 140 further right, all 10 pixels higher than the text.
                helpPos.X -= 55f;
                helpPos.Y += 80f;
                helpBoxLeft = helpPos;
                helpBoxLeft.X -= SCREEN_MANAGER.MenuArt[91].Width;
                helpBoxLeft.Y -= 10f;
                helpBoxMid = helpPos;
                helpBoxMid.Y -= 10f;
                helpBoxRight = helpPos;
                helpBoxRight.Y -= 10f;
                helpBoxRight.X += 140f;

                helpBoxMidSource = new Rectangle(0, 0, 140, SCREEN_MANAGER.MenuArt[92].Height);

                // Applied after the boxes are placed, so only the text shifts 30 pixels left.
                helpPos.X -= 30f; 
            }
            catch (Exception e)
            { 
                // Any failure while creating targets ends the screen: the message is queued as an
                // alert, the screen is popped, and abort stops later Update and minimap work.
                SCREEN_MANAGER.alerts.Enqueue(e.Message);
                SCREEN_MANAGER.pop_screen("Ship Navigation");
                abort = true;
            }
        }
        public override void resize()
        {
            // Rebuilds every map-sized target, including drawHere, then lets an open inventory
            // overlay reposition itself.
            positionThings();

            if (inventoryOverlay != null)
            {
                inventoryOverlay.resize();
            }

            base.resize();
        }
        /// <summary>
        /// reload and update all animations in ship, <br></br>
        /// update stationinfo rollout, <br></br>
        /// build camera matrices for the view and the mini map, <br></br>
        /// refresh the visible part of the tile lookup maps, <br></br>
        /// spawn fire sparks while not paused, <br></br>
        /// base screen update.
        /// </summary>
        /// <param name="elapsed"></param>
        public override void Update(float elapsed)
        {
            // Set when positionThings failed; the targets may be missing, so nothing is updated.
            if (abort) { return; }

            // Rebuilds lookup textures, damage targets and the animation list every frame before
            // the animations advance.
            loadAnimations();
            foreach (ModuleAnimation anim in animations)
            {
                anim.update(elapsed);
            }
            stationInfo.update();

            //camera updates
            float zFar = (1 / (float)Math.Tan(45.0 / 180d * Math.PI / 2)) * (screenHeight / 2);
            // zFar, computed just above, is cot(22.5°), about 2.414, times half the map height. At
            // that distance a 45° vertical field of view spans exactly screenHeight, so a
            // 400-pixel map gives about 483. The camera sits that far above cameraPos plus
            // screenCenter and looks straight down, which makes one world unit one target pixel.
            Vector3 at = new Vector3(cameraPos.X + screenCenter.X, cameraPos.Y + screenCenter.Y, 0);
            Matrix matView = Matrix.CreateLookAt(new Vector3(at.X, at.Y, zFar), at, Vector3.Up);
            // The aspect ratio comes from the map, not the window, matching the map-sized targets.
            float screenRatio = (float)screenWidth / (float)screenHeight;
            Matrix proj = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45f),//fov 45 in radians
                screenRatio,//aspect ratio
                1f,//near clip                    
                40000);//far clip;

            //stat cam
            float zFarMinimap = (1 / (float)Math.Tan(45.0 / 180d * Math.PI / 2)) * 129 * (32/mapZoomLevel);
            // The minimap height above is 2.414 × 129 × (32 / mapZoomLevel), about 4983 at zoom 2,
            // and the view covers 258 / zoom tiles. Both use integer division, so zoom 3 gives
            // factors 10 and 86.
            int viewXY = 258/mapZoomLevel;
            Matrix matViewMinimap;
            Matrix projMinimap;
            // A ship narrower and shorter than the view is centred: bot 60 by 40 gives a target of
            // (480, 320). Otherwise the minimap reuses the main view's target point.
            if (PLAYER.currentShip.bot.Width < viewXY && PLAYER.currentShip.bot.Height < viewXY)
            {
                at = new Vector3((PLAYER.currentShip.bot.Width / 2) * tileWidth, (PLAYER.currentShip.bot.Height / 2) * tileHeight, 0);
                matViewMinimap = Matrix.CreateLookAt(new Vector3(at.X, at.Y, zFarMinimap), at, Vector3.Up);
                projMinimap = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45f),//fov 45 in radians
                1f,//aspect ratio
                1f,//near clip
                40000);//far clip
            }
            else
            {
                matViewMinimap = Matrix.CreateLookAt(new Vector3(at.X, at.Y, zFarMinimap), at, Vector3.Up);
                projMinimap = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45f),//fov 45 in radians
                1f,//aspect ratio
                1f,//near clip
                40000);//far clip
            }

            // The same minimap matrices go to both the lookup effect and the sprite effect, so
            // tiles and crew icons line up.
            SCREEN_MANAGER.UVlut.Parameters["ViewMinimap"].SetValue(matViewMinimap);
            SCREEN_MANAGER.UVlut.Parameters["ProjectionMinimap"].SetValue(projMinimap);

            SCREEN_MANAGER.spriteBasicView.SetValue(matView);
            SCREEN_MANAGER.spriteBasicProjection.SetValue(proj);
            SCREEN_MANAGER.spriteBasicViewMinimap.SetValue(matViewMinimap);
            SCREEN_MANAGER.spriteBasicProjectionMinimap.SetValue(projMinimap);

            // This simplifies to screenHeight, so the tile counts below are the map's tile counts
            // plus one. A 40-by-25 map requests 41 by 26, which updateUV2 clamps back to 40 by 25
            // and so refreshes the whole map.
            float vWidth = (zFar * 2) / ((2 / (float)Math.Tan(45.0 / 180d * Math.PI / 2))) * 2;

            int screenXTileSize = (int)Math.Ceiling((vWidth * screenRatio) / 16) + 1;
            int screenYTileSize = (int)Math.Ceiling(vWidth / 16) + 1;
            // Floor of the camera offset in tiles; negative offsets are clamped to 0 inside
            // updateUV2.
            int xStart = (int)Math.Floor(cameraPos.X / 16);
            int yStart = (int)Math.Floor(cameraPos.Y / 16);

            updateUV2(xStart, yStart, screenXTileSize, screenYTileSize);

            // Particles use the same view as the tiles so sparks land on the right tiles.
            PARTICLE.setCamera(matView);

            SCREEN_MANAGER.UVlut.Parameters["View"].SetValue(matView);
            SCREEN_MANAGER.UVlut.Parameters["Projection"].SetValue(proj);

            SCREEN_MANAGER.minimapEffect.Parameters["Ypos"].SetValue(0f);

            // Sparks stop while the session is paused. Once the timer passes 0.06 it resets to
            // zero and spawns one batch, discarding any remainder, so at most one batch runs per
            // Update.
            if (!PLAYER.currentSession.paused)
            {
                fireSpawnTimer += elapsed;
                if (fireSpawnTimer > 0.06)
                {
                    fireSpawnTimer = 0f;
                    spawnFire();    
                }
            }

            // Base update runs after all camera and lookup work.
            base.Update(elapsed);
        }

        /// <summary>
        /// generate sparks in internal fires
        /// </summary>
        private void spawnFire()
        {
            // Walks the tile range from drawXStart/drawYStart up to drawXEnd/drawYEnd and emits
            // sparks from burning tiles. xN counts burning tiles and fires on every third one,
            // starting from a random phase: with a start of 1, the third burning tile is the first
            // to emit. The whole pass ends at the first out-of-range index.
            int xN = RANDOM.Next(3);
            for (int y = drawYStart; y < drawYEnd; y++)
            {
                // Row-major index of the row's first tile; a negative value ends the whole pass
                // rather than skipping the row.
                int i = drawXStart + y * currentCosm.width;
                if (i < 0)
                {
                    return;
                }
                // The pixel row of the tile minus the camera offset, plus a random vertical jitter
                // shared by the row; cameraPos is added back at spawn, so particles get map
                // coordinates.
                loopTile.Y = y * tileHeight;
                drawLocation.Y = loopTile.Y;
                drawLocation.Y -= cameraPos.Y;
                int yRan = RANDOM.Next(tileHeight);
                drawLocation.Y += yRan;
                for (int x = drawXStart; x < drawXEnd; x++)
                {
                    loopTile.X = x * tileWidth;
                    drawLocation.X = loopTile.X;
                    drawLocation.X -= cameraPos.X;
                    // Horizontal jitter is drawn from tileHeight, which equals tileWidth at 16.
                    int xRan = RANDOM.Next(tileHeight);
                    drawLocation.X += xRan;
                    // Reaching the end of the tile array ends the pass.
                    if (i >= currentCosm.tiles.Length)
                    {
                        return;
                    }
                    ModTile m = currentCosm.tiles[i];
                    // Only tiles with a positive A value that are burning count toward the
                    // every-third rule.
                    if (m.A > 0 && m.burning > 0)
                    {
                        if (xN <= 0) //3: 1 in 3 chance; 
                        {
                            // Velocity is (jitter − 8) × 0.4 on each axis plus 1.8 on Z: a jitter
                            // of 3 gives −2.0 and 12 gives 1.6, so sparks scatter both ways from
                            // inside the tile.
                            PARTICLE.systems[8].addParticle(new Vector3(drawLocation.X + cameraPos.X, drawLocation.Y + cameraPos.Y, 0f), new Vector3((xRan - 8) * .4f, (yRan - 8) * .4f, 1.8f), 6000f, 2f);
                        }
                        xN++;
                        if (xN > 2)
                        {
                            xN = 0;
                        }
                    }
                    // Advances along the row; the next row recomputes its start index, so no
                    // offset carries over.
                    i++;
                }
            }

        }
        /// <summary>
        /// variable aim/hit detection crosshair
        /// </summary>
        private void updateCrosshair()
        {
            // Builds the crosshair quad from the direction between screen centre and mouse. It
            // returns early when the mouse is exactly at the centre, because normalising a zero
            // vector would divide by a zero length.
            if (mousePos == screenCenter)
            {
                return;
            }
            Gun gun = null;
            // An exact type match, so items whose type derives from Gun get no spread.
            if (PLAYER.avatar.heldItem != null && PLAYER.avatar.heldItem.GetType() == typeof(Gun))
            {
                gun = PLAYER.avatar.heldItem as Gun;
            }
            // ray is the unit aim direction and perp is ray turned a quarter turn.
            Vector2 ray = Vector2.Normalize(mousePos - screenCenter);
            Vector2 perp = new Vector2(ray.Y, -ray.X);
            Vector2 perpAdjust = Vector2.Zero;
            if (gun != null)
            {
                // Spread is perp scaled by twice the gun's current angle; with no gun it stays
                // zero and the quad collapses onto the ray.
                perpAdjust = perp * (gun.currentAngle * 2f);
            }
            // Example: mouse to the right gives ray (1,0) and perp (0,−1); an angle of 0.1 makes
            // perpAdjust (0,−0.2), so the corners are (−10,4), (−10,−4), (10,4) and (10,−4).
            pos1b = new Vector3((-20 * perpAdjust) + (-10 * ray), 0);
            pos2b = new Vector3((20 * perpAdjust) + (-10 * ray), 0);
            pos3b = new Vector3((-20 * perpAdjust) + (10 * ray), 0);
            pos4b = new Vector3((20 * perpAdjust) + (10 * ray), 0);

            // Each corner moves from its rest position toward the aimed one by crosshairPhase.
            pos1 = Vector3.Lerp(pos1a, pos1b, crosshairPhase);
            pos2 = Vector3.Lerp(pos2a, pos2b, crosshairPhase);
            pos3 = Vector3.Lerp(pos3a, pos3b, crosshairPhase);
            pos4 = Vector3.Lerp(pos4a, pos4b, crosshairPhase);

            chVertexArray[0].Position = pos1;
            chVertexArray[1].Position = pos2;
            chVertexArray[2].Position = pos3;
            chVertexArray[3].Position = pos4;

            // Colour follows the same blend, from the pointer colour to the fainter cross colour.
            Color customLook = Color.Lerp(pointerColor, crossColor, crosshairPhase);

            chVertexArray[0].Color = customLook;
            chVertexArray[1].Color = customLook;
            chVertexArray[2].Color = customLook;
            chVertexArray[3].Color = customLook;

            // Uploads all four vertices at once; the index buffer from Init turns them into two
            // triangles.
            chVertexBuffer.SetData(chVertexArray, 0, 4);
        }
        public void updateUV2(int startX, int startY, int width, int height)
        {
            // Refreshes the lookup data for a tile region. Start values are clamped into the map
            // and sizes are cut at its edges: startX −3 becomes 0, and startX 38 with width 10 on
            // a 40-wide map becomes width 2. Data are packed densely with the clipped width as the
            // row stride, so only the start of each array is used.
            startX = MathHelper.Clamp(startX, 0, PROCESS_REGISTER.currentCosm.width);
            startY = MathHelper.Clamp(startY, 0, PROCESS_REGISTER.currentCosm.height);
            width = Math.Min(PROCESS_REGISTER.currentCosm.width - startX, width);
            height = Math.Min(PROCESS_REGISTER.currentCosm.height - startY, height);

            // X is the outer loop, but the index formulas depend only on x and y, so the fill
            // order does not change the packed layout.
            for (int x = startX; x < width + startX; x++)
            {
                for (int y = startY; y < height + startY; y++)
                {
                    ModTile m = PROCESS_REGISTER.currentCosm.tiles[y * PROCESS_REGISTER.currentCosm.width + x];
                    // Ids of 0 and up take corner UVs from the art source; negative ids get zero
                    // UVs in the else branch.
                    if (m.tileSheet >= 0)
                    {
                        // Each of the eight rotations stores a corner pair in 2048-pixel atlas
                        // units, moved half a texel. Rotation 0 with Left 32, Top 64, Right 48 and
                        // Bottom 80 stores (32.5, 64.5)/2048 and (48.5, 80.5)/2048.
                        if (m.rotation == 0)
                        {
                            bitmapArray[(x - startX) * 2 + (y - startY) * width * 2] = new Vector2((m.artSource.Left + .5f) / 2048f, (m.artSource.Top + .5f) / 2048f);
                            bitmapArray[(x - startX) * 2 + 1 + (y - startY) * width * 2] = new Vector2((m.artSource.Right + .5f) / 2048f, (m.artSource.Bottom + .5f) / 2048f);
                        }
                        else if (m.rotation == 1)
                        {
                            // Rotations 1, 3, 6 and 7 store negated Y values; the sign is carried
                            // into the float texture for the shader.
                            bitmapArray[(x - startX) * 2 + (y - startY) * width * 2] = new Vector2((m.artSource.Left + .5f) / 2048f, -(m.artSource.Bottom - .5f) / 2048f);
                            bitmapArray[(x - startX) * 2 + 1 + (y - startY) * width * 2] = new Vector2((m.artSource.Right + .5f) / 2048f, -(m.artSource.Top - .5f) / 2048f);
                        }
                        else if (m.rotation == 2)
                        {
                            // Rotation 2 swaps the corners: the same source gives (47.5,
                            // 79.5)/2048 first, then (31.5, 63.5)/2048.
                            bitmapArray[(x - startX) * 2 + (y - startY) * width * 2] = new Vector2((m.artSource.Right - .5f) / 2048f, (m.artSource.Bottom - .5f) / 2048f);
                            bitmapArray[(x - startX) * 2 + 1 + (y - startY) * width * 2] = new Vector2((m.artSource.Left - .5f) / 2048f, (m.artSource.Top - .5f) / 2048f);

                        }
                        else if (m.rotation == 3)
                        {
                            bitmapArray[(x - startX) * 2 + (y - startY) * width * 2] = new Vector2((m.artSource.Right - .5f) / 2048f, -(m.artSource.Top + .5f) / 2048f);
                            bitmapArray[(x - startX) * 2 + 1 + (y - startY) * width * 2] = new Vector2((m.artSource.Left - .5f) / 2048f, -(m.artSource.Bottom + .5f) / 2048f);
                        }
                        else if (m.rotation == 4)
                        {
                            bitmapArray[(x - startX) * 2 + (y - startY) * width * 2] = new Vector2((m.artSource.Right - .5f) / 2048f, (m.artSource.Top + .5f) / 2048f);
                            bitmapArray[(x - startX) * 2 + 1 + (y - startY) * width * 2] = new Vector2((m.artSource.Left - .5f) / 2048f, (m.artSource.Bottom + .5f) / 2048f);

                        }
                        else if (m.rotation == 5)
                        {
                            bitmapArray[(x - startX) * 2 + (y - startY) * width * 2] = new Vector2((m.artSource.Left + .5f) / 2048f, (m.artSource.Bottom - .5f) / 2048f);
                            bitmapArray[(x - startX) * 2 + 1 + (y - startY) * width * 2] = new Vector2((m.artSource.Right + .5f) / 2048f, (m.artSource.Top - .5f) / 2048f);

                        }
                        else if (m.rotation == 6)
                        {
                            bitmapArray[(x - startX) * 2 + (y - startY) * width * 2] = new Vector2((m.artSource.Left + .5f) / 2048f, -(m.artSource.Top + .5f) / 2048f);
                            bitmapArray[(x - startX) * 2 + 1 + (y - startY) * width * 2] = new Vector2((m.artSource.Right + .5f) / 2048f, -(m.artSource.Bottom + .5f) / 2048f);

                        }
                        else if (m.rotation == 7)
                        {
                            bitmapArray[(x - startX) * 2 + (y - startY) * width * 2] = new Vector2((m.artSource.Right - .5f) / 2048f, -(m.artSource.Bottom - .5f) / 2048f);
                            bitmapArray[(x - startX) * 2 + 1 + (y - startY) * width * 2] = new Vector2((m.artSource.Left - .5f) / 2048f, -(m.artSource.Top - .5f) / 2048f);
                        }
                        // Tiles that block both movement and air get 1 in the second component;
                        // the third depends on the owning module.
                        if (m.blocking && m.airBlocking)
                        {
                            if (m.owner != null && m.owner.type == ModuleType.conduit)
                            {
                                // Conduits store (transferred / rate + 0.2) × 1.6, so a ratio of
                                // 0.5 gives 1.12 and a ratio of 0 still gives 0.32.
                                sheetArray[(x - startX) + (y - startY) * width] = new Vector4(m.tileSheet, 1, ((m.owner as Powered).transferred / (m.owner as Powered).rate + .2f) * .8f * 2f, 1f);//blocking
                            }
                            else if (m.owner != null && m.owner.type == ModuleType.capacitor)
                            {
                                Powered pwrd = m.owner as Powered;
                                // Capacitors store currentPower divided by capacity as the third
                                // component.
                                sheetArray[(x - startX) + (y - startY) * width] = new Vector4(m.tileSheet, 1, pwrd.currentPower / pwrd.capacity, 1f);//blocking
                            }
                            else
                            {
                                sheetArray[(x - startX) + (y - startY) * width] = new Vector4(m.tileSheet, 1, 1f, 1f);//blocking
                            }
                        }
                        else
                        {
                            // Open tiles store air / 255 in the second component: 255 gives 1 and
                            // 128 about 0.5.
                            sheetArray[(x - startX) + (y - startY) * width] = new Vector4(m.tileSheet, m.air / 255f, 1f, 1f);//open space
                        }
                    }
                    else
                    {
                        // Non-atlas tiles keep their negative sheet id with zero UVs and
                        // blocking-style values.
                        bitmapArray[(x - startX) * 2 + (y - startY) * width * 2] = new Vector2(0f, 0f);
                        bitmapArray[(x - startX) * 2 + 1 + (y - startY) * width * 2] = new Vector2(0f, 0f);
                        sheetArray[(x - startX) + (y - startY) * width] = new Vector4(m.tileSheet, 1, 1f, 1f);//blocking
                    }
                }
            }

            // The UV texture holds two texels per tile, so the region's X and width double: a
            // 40-by-25 full update writes an 80-by-25 rectangle of 2000 elements, and the sheet
            // texture gets 40 by 25 from 1000 elements.
            uvLUTmap.SetData(0, new Rectangle(startX * 2, startY, width * 2, height), bitmapArray, 0, width * height * 2);
            uvSheetmap.SetData(0, new Rectangle(startX, startY, width, height), sheetArray, 0, width * height);
        }
        public void buildUV2()
        {
            // The damage targets are recreated at map size times damageRTupscale: 40 by 25 tiles
            // gives 80 by 50.
            if (damageRTa != null)
            {
                damageRTa.Dispose();
                damageRTb.Dispose();
            }
            damageRTa = new RenderTarget2D(SCREEN_MANAGER.Device, currentCosm.width * damageRTupscale, currentCosm.height * damageRTupscale, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            damageRTb = new RenderTarget2D(SCREEN_MANAGER.Device, currentCosm.width * damageRTupscale, currentCosm.height * damageRTupscale, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);

            // Same look-down formula as Update, over the damage-target area, so one world unit is
            // one damage texel for the signature camera.
            float zFar = (1 / (float)Math.Tan(45.0 / 180d * Math.PI / 2)) * (currentCosm.height * damageRTupscale / 2);
            Vector3 at = new Vector3((currentCosm.width * damageRTupscale / 2), (currentCosm.height * damageRTupscale / 2), 0);
            Matrix matView = Matrix.CreateLookAt(new Vector3(at.X, at.Y, zFar), at, Vector3.Up);
            float screenRatio = (float)(currentCosm.width * damageRTupscale) / (float)(currentCosm.height * damageRTupscale);
            Matrix proj = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45f),//fov 45 in radians
                screenRatio,//aspect ratio
                1f,//near clip                    
                40000);//far clip;

            PARTICLE.setSigCamera(matView, proj);

            // Lookup textures are recreated each call. The Vector2 and Vector4 float formats keep
            // the negative and fractional values written by the rotation table and updateUV2.
            if (uvLUTmap != null)
            {
                uvLUTmap.Dispose();
            }
            if (uvSheetmap != null)
            {
                uvSheetmap.Dispose();
            }
            uvLUTmap = new Texture2D(SCREEN_MANAGER.Device, PROCESS_REGISTER.currentCosm.width * 2, PROCESS_REGISTER.currentCosm.height, false, SurfaceFormat.Vector2);//will resize to viewport when drawn
            uvSheetmap = new Texture2D(SCREEN_MANAGER.Device, PROCESS_REGISTER.currentCosm.width, PROCESS_REGISTER.currentCosm.height, false, SurfaceFormat.Vector4);//will resize to viewport when drawn (3/4)

            // Arrays are sized for the whole map so that any updateUV2 region fits.
            bitmapArray = new Vector2[PROCESS_REGISTER.currentCosm.width * PROCESS_REGISTER.currentCosm.height * 2];
            sheetArray = new Vector4[PROCESS_REGISTER.currentCosm.width * PROCESS_REGISTER.currentCosm.height];

            // i equals y × width + x, the same row-major layout updateUV2 writes when its region
            // covers the whole map.
            for (int i = 0; i < PROCESS_REGISTER.currentCosm.width * PROCESS_REGISTER.currentCosm.height; i++)
            {
                ModTile m = PROCESS_REGISTER.currentCosm.tiles[i];
                if (m.tileSheet >= 0)
                {
                    if (m.rotation == 0)
                    {
                        bitmapArray[i * 2] = new Vector2((m.artSource.Left + .5f) / 2048f, (m.artSource.Top + .5f) / 2048f);
                        bitmapArray[i * 2 + 1] = new Vector2((m.artSource.Right + .5f) / 2048f, (m.artSource.Bottom + .5f) / 2048f);
                    }
                    else if (m.rotation == 1)
                    {
                        bitmapArray[i * 2] = new Vector2((m.artSource.Left + .5f) / 2048f, -(m.artSource.Bottom - .5f) / 2048f);
                        bitmapArray[i * 2 + 1] = new Vector2((m.artSource.Right + .5f) / 2048f, -(m.artSource.Top - .5f) / 2048f);
                    }
                    else if (m.rotation == 2)
                    {
                        bitmapArray[i * 2] = new Vector2((m.artSource.Right - .5f) / 2048f, (m.artSource.Bottom - .5f) / 2048f);
                        bitmapArray[i * 2 + 1] = new Vector2((m.artSource.Left - .5f) / 2048f, (m.artSource.Top - .5f) / 2048f);

                    }
                    else if (m.rotation == 3)
                    {
                        bitmapArray[i * 2] = new Vector2((m.artSource.Right - .5f) / 2048f, -(m.artSource.Top + .5f) / 2048f);
                        bitmapArray[i * 2 + 1] = new Vector2((m.artSource.Left - .5f) / 2048f, -(m.artSource.Bottom + .5f) / 2048f);
                    }
                    else if (m.rotation == 4)
                    {
                        bitmapArray[i * 2] = new Vector2((m.artSource.Right - .5f) / 2048f, (m.artSource.Top + .5f) / 2048f);
                        bitmapArray[i * 2 + 1] = new Vector2((m.artSource.Left - .5f) / 2048f, (m.artSource.Bottom + .5f) / 2048f);

                    }
                    else if (m.rotation == 5)
                    {
                        bitmapArray[i * 2] = new Vector2((m.artSource.Left + .5f) / 2048f, (m.artSource.Bottom - .5f) / 2048f);
                        bitmapArray[i * 2 + 1] = new Vector2((m.artSource.Right + .5f) / 2048f, (m.artSource.Top - .5f) / 2048f);

                    }
                    else if (m.rotation == 6)
                    {
                        bitmapArray[i * 2] = new Vector2((m.artSource.Left + .5f) / 2048f, -(m.artSource.Top + .5f) / 2048f);
                        bitmapArray[i * 2 + 1] = new Vector2((m.artSource.Right + .5f) / 2048f, -(m.artSource.Bottom + .5f) / 2048f);

                    }
                    else if (m.rotation == 7)
                    {
                        bitmapArray[i * 2] = new Vector2((m.artSource.Right - .5f) / 2048f, -(m.artSource.Bottom - .5f) / 2048f);
                        bitmapArray[i * 2 + 1] = new Vector2((m.artSource.Left - .5f) / 2048f, -(m.artSource.Top - .5f) / 2048f);
                    }
                    // Every atlas tile starts as (sheet, 1, 1, 1); air and module levels come only
                    // from updateUV2.
                    sheetArray[i] = new Vector4(m.tileSheet, 1, 1f, 1f);//blocking
                }
                else
                {
                    bitmapArray[i * 2] = new Vector2(0f, 0f);
                    bitmapArray[i * 2 + 1] = new Vector2(0f, 0f);
                    sheetArray[i] = new Vector4(m.tileSheet, 1, 1f, 1f);//blocking
                }
            }

            // Uploads the whole map; Update then rewrites the visible region with live values.
            uvLUTmap.SetData(bitmapArray);
            uvSheetmap.SetData(sheetArray);
        }
        /// <summary>
        /// small underlay block of light diffuser grid.
        /// </summary>
        /// <param name="batch"></param>
        private void drawUnderlay(SpriteBatch batch)
        {
            // Draws two passes into whatever target is bound (underRT in Draw), both over
            // map-sized rectangles: the UV texture width × 8 equals tiles × 16, so 80 texels
            // become 640 pixels. The first pass lays an art texture through the underlay technique
            // using the damage field, ship bot texture and blurred light. The second composites
            // tempRT with blurred occlusion, damage, light and emission.
            SCREEN_MANAGER.UVlut.CurrentTechnique = SCREEN_MANAGER.uvLUTMapUnderlay;

            SCREEN_MANAGER.uvlutTex2.SetValue(damageRTb);
            SCREEN_MANAGER.uvlutTex3.SetValue(PLAYER.currentShip.bot);
            SCREEN_MANAGER.uvlutTex4.SetValue(SCREEN_MANAGER.GameArt[111]);
            SCREEN_MANAGER.uvlutTex5.SetValue(SCREEN_MANAGER.GameArt[112]);
            SCREEN_MANAGER.uvlutTex6.SetValue(lightRTa);

            // Extra sampler slots are set on the device directly, because the sampler argument of
            // Begin only covers slot 0.
            SCREEN_MANAGER.Device.SamplerStates[1] = SamplerState.LinearClamp;
            SCREEN_MANAGER.Device.SamplerStates[2] = SamplerState.PointClamp;
            SCREEN_MANAGER.Device.SamplerStates[4] = SamplerState.LinearWrap;
            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointWrap, null, null, SCREEN_MANAGER.UVlut);
            batch.Draw(SCREEN_MANAGER.TextureTiles[1], new Rectangle(0, 0, uvLUTmap.Width * 8, uvLUTmap.Height * 16), Color.White);
            batch.End();

            SCREEN_MANAGER.UVlut.CurrentTechnique = SCREEN_MANAGER.uvLUTCombineInterior;
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearWrap;
            SCREEN_MANAGER.Device.SamplerStates[1] = SamplerState.LinearClamp;
            SCREEN_MANAGER.Device.SamplerStates[2] = SamplerState.LinearWrap;
            SCREEN_MANAGER.uvlutTex2.SetValue(occlusionRTb);
            SCREEN_MANAGER.uvlutTex3.SetValue(SCREEN_MANAGER.GameArt[113]);
            SCREEN_MANAGER.uvlutTex4.SetValue(damageRTb);
            SCREEN_MANAGER.uvlutTex5.SetValue(SCREEN_MANAGER.GameArt[114]);
            SCREEN_MANAGER.uvlutTex6.SetValue(lightRTa);
            SCREEN_MANAGER.uvlutTex7.SetValue(emissionRT);
            SCREEN_MANAGER.uvlutTex8.SetValue(lightRT);


            // Alarm state 1 (self-destruct or klaxon) takes precedence over state 2 (flicker or
            // camera momentum longer than 1); momentum (0.8, 0.8), length about 1.13, gives 2.
            if (currentCosm.selfDestructTimer > 0f || currentCosm.klaxonOverride)
            {
                SCREEN_MANAGER.uvlutState.SetValue(1f);
            }
            else if (currentCosm.flickerOverride || cameraMomentum.Length() > 1f)
        {
        SCREEN_MANAGER.uvlutState.SetValue(2f);
    }
            else
            {
                SCREEN_MANAGER.uvlutState.SetValue(0f);
            }

            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.LinearClamp, null, null, SCREEN_MANAGER.UVlut);
            batch.Draw(tempRT, new Rectangle(0, 0, uvLUTmap.Width * 8, uvLUTmap.Height * 16), Color.White);
            batch.End();
        }
        /// <summary>
        /// draws the main blocks of tile contents
        /// </summary>
        /// <param name="batch"></param>
        private void drawUVLut(SpriteBatch batch)
        {
            // Target size in pixels: 40 tiles give an 80-texel UV map and 80 × 8 = 640.
            SCREEN_MANAGER.uvlutTargetWidth.SetValue(uvLUTmap.Width * 8);
            SCREEN_MANAGER.uvlutTargetHeight.SetValue(uvLUTmap.Height * 16);

            SCREEN_MANAGER.UVlut.CurrentTechnique = SCREEN_MANAGER.uvLUTMapInterior;
            // Two vectors of sheet ids, negative ones included, are handed to the interior
            // technique beside the tile art and texture tile slots; each tile's id arrives through
            // sheetArray's first component.
            SCREEN_MANAGER.uvlutSheetID1.SetValue(new Vector4(0, 1, 2, -1));
            SCREEN_MANAGER.uvlutSheetID2.SetValue(new Vector4(-3, -4, -5, 0));
            SCREEN_MANAGER.uvlutUvTex.SetValue(uvLUTmap);
            SCREEN_MANAGER.uvlutTex2.SetValue(SCREEN_MANAGER.TileArt[0]);
            SCREEN_MANAGER.uvlutTex3.SetValue(SCREEN_MANAGER.TileArt[1]);
            SCREEN_MANAGER.uvlutTex4.SetValue(SCREEN_MANAGER.TileArt[2]);
            SCREEN_MANAGER.uvlutTex5.SetValue(SCREEN_MANAGER.TextureTiles[0]);
            SCREEN_MANAGER.uvlutTex6.SetValue(SCREEN_MANAGER.TextureTiles[2]);
            SCREEN_MANAGER.uvlutTex7.SetValue(SCREEN_MANAGER.TextureTiles[3]);
            SCREEN_MANAGER.uvlutTex8.SetValue(SCREEN_MANAGER.TextureTiles[4]);
            SCREEN_MANAGER.uvlutTex9.SetValue(PLAYER.currentShip.bot);
            SCREEN_MANAGER.uvlutTex10.SetValue(SCREEN_MANAGER.TileArt[3]);
            SCREEN_MANAGER.uvlutTex11.SetValue(SCREEN_MANAGER.TileArt[4]);

            SCREEN_MANAGER.Device.SamplerStates[1] = SamplerState.LinearClamp;
            SCREEN_MANAGER.Device.SamplerStates[2] = SamplerState.LinearClamp;
            SCREEN_MANAGER.Device.SamplerStates[3] = SamplerState.LinearWrap;
            SCREEN_MANAGER.Device.SamplerStates[4] = SamplerState.LinearWrap;
            SCREEN_MANAGER.Device.SamplerStates[7] = SamplerState.LinearWrap;

            // The sheet map is stretched over the map area with point sampling on slot 0, so each
            // tile's Vector4 reaches the shader unblended with its neighbours.
            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null, SCREEN_MANAGER.UVlut);
            batch.Draw(uvSheetmap, new Rectangle(0, 0, uvLUTmap.Width * 8, uvLUTmap.Height * 16), Color.White);
            batch.End();

        }
        Color transparentBlue = new Color(0, 0, 255, 0);
        Color transparentBlack = new Color(0, 0, 0, 0);
        /// <summary>
        /// draw minimap render lut and overlay of crew locations
        /// </summary>
        /// <param name="batch"></param>
        private void drawMiniMap(SpriteBatch batch)
        {
            // Renders the minimap into its own target: first the tiles through the minimap
            // technique, which uses the sheet map, ship bot texture and damage field, then crew
            // icons additively with the minimap camera from Update. Draw calls it before this
            // frame's damage field pass.
            if (abort) { return; }

            SCREEN_MANAGER.Device.SetRenderTarget(minimapRT);
            SCREEN_MANAGER.Device.Clear(transparentBlack);
            SCREEN_MANAGER.Device.SamplerStates[1] = SamplerState.PointClamp;
            SCREEN_MANAGER.Device.SamplerStates[2] = SamplerState.PointClamp;
            SCREEN_MANAGER.Device.SamplerStates[3] = SamplerState.LinearClamp;

            SCREEN_MANAGER.uvlutTex2.SetValue(uvSheetmap);
            SCREEN_MANAGER.uvlutTex3.SetValue(PLAYER.currentShip.bot);
            SCREEN_MANAGER.uvlutTex4.SetValue(damageRTb);
            SCREEN_MANAGER.UVlut.CurrentTechnique = SCREEN_MANAGER.uvLUTminimap;
            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, SCREEN_MANAGER.UVlut);
            batch.Draw(uvLUTmap, new Rectangle(0, 0, uvLUTmap.Width * 8, uvLUTmap.Height * 16), Color.White);
            batch.End();

            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicMinimap;
            batch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.LinearClamp, null, null, SCREEN_MANAGER.spriteBasic);
            foreach (Crew c in currentCosm.crew.Values)
            {
                if (c == PLAYER.avatar)
                {
                    // Icons are scaled 16 times around their centre, so a 9-pixel cell covers 144
                    // world units, one tile width per icon pixel.
                    batch.Draw(SCREEN_MANAGER.MenuArt[182], c.position, mapIconPlayer, Color.White, 0f, mapIconOrigin, 16f, SpriteEffects.None, 1f);
                }
                else if (c.faction == PLAYER.avatar.faction)
                {
                    batch.Draw(SCREEN_MANAGER.MenuArt[182], c.position, mapIconCrew, Color.White, 0f, mapIconOrigin, 16f, SpriteEffects.None, 1f);
                }
                else
                {
                    batch.Draw(SCREEN_MANAGER.MenuArt[182], c.position, mapIconOthers, Color.White, 0f, mapIconOrigin, 16f, SpriteEffects.None, 1f);
                }
            }
            // The render target is left set to minimapRT; Draw switches to the damage targets
            // next.
            batch.End();
        }
        /// <summary>
        /// occlusion RT needs pingponging for horizontal/vertical pass
        /// </summary>
        /// <param name="target"></param>
        /// <param name="weights"></param>
        /// <param name="batch"></param>
        public void blurRTalpha(RenderTarget2D target, float[][] weights, SpriteBatch batch)
        {
            // Separable blur ping-ponging between occlusionRTb and occlusionRTa. The source is
            // first drawn scaled down into occlusionRTb (640 by 400 becomes 320 by 200), then the
            // horizontal pass goes into occlusionRTa and the vertical pass back into occlusionRTb,
            // which holds the result. weights[0] supplies the weights and weights[1] the offsets,
            // and the sample count is the length of weights[0].
            SCREEN_MANAGER.Device.SetRenderTargets(occlusionRTb);
            SCREEN_MANAGER.Device.Clear(transparentBlue);

            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, null);
            batch.Draw(target, new Rectangle(0, 0, occlusionRTa.Width, occlusionRTa.Height), Color.White);
            batch.End();

            SCREEN_MANAGER.gaussWeights.SetValue(weights[0]);
            SCREEN_MANAGER.gaussOffsets.SetValue(weights[1]);
            SCREEN_MANAGER.gaussSampleCount.SetValue(weights[0].Length);
            SCREEN_MANAGER.gaussViewport.SetValue(new Vector2(occlusionRTa.Width, occlusionRTa.Height));
            SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.gaussHorizontalPass;

            SCREEN_MANAGER.Device.SetRenderTargets(occlusionRTa);
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
            // Opaque blending makes each pass replace the target instead of adding to it.
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, SCREEN_MANAGER.linearGauss);
            batch.Draw(occlusionRTb, new Rectangle(0, 0, occlusionRTa.Width, occlusionRTa.Height), Color.White);
            batch.End();

            SCREEN_MANAGER.Device.SetRenderTargets(occlusionRTb);
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
            SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.gaussVerticalPass;
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, SCREEN_MANAGER.linearGauss);
            batch.Draw(occlusionRTa, new Rectangle(0, 0, occlusionRTb.Width, occlusionRTb.Height), Color.White);
            batch.End();
        }
        public void blurLight(float[][] weights, SpriteBatch batch)
        {
            // Same two-pass blur for light at one eighth size: lightRT goes into lightRTa (640 by
            // 400 becomes 80 by 50), horizontal into lightRTb, vertical back into lightRTa, which
            // drawUnderlay then reads.
            SCREEN_MANAGER.Device.SetRenderTargets(lightRTa);
            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, null);
            batch.Draw(lightRT, new Rectangle(0, 0, lightRTa.Width, lightRTa.Height), Color.White);
            batch.End();

            SCREEN_MANAGER.gaussWeights.SetValue(weights[0]);
            SCREEN_MANAGER.gaussOffsets.SetValue(weights[1]);
            SCREEN_MANAGER.gaussSampleCount.SetValue(weights[0].Length);
            SCREEN_MANAGER.gaussViewport.SetValue(new Vector2(lightRTb.Width, lightRTb.Height));
            SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.gaussHorizontal4cPass;

            SCREEN_MANAGER.Device.SetRenderTargets(lightRTb);
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, SCREEN_MANAGER.linearGauss);
            batch.Draw(lightRTa, new Rectangle(0, 0, lightRTb.Width, lightRTb.Height), Color.White);
            batch.End();

            SCREEN_MANAGER.Device.SetRenderTargets(lightRTa);
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
            SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.gaussVertical4cPass;
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, SCREEN_MANAGER.linearGauss);
            batch.Draw(lightRTb, new Rectangle(0, 0, lightRTa.Width, lightRTa.Height), Color.White);
            batch.End();
        }
        /// <summary>
        /// draw rendergroups of bullets, effects, internal animations
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="batch"></param>
        public override void Draw(GameTime gameTime, SpriteBatch batch)
        {
            // Runs the interior passes in dependency order, and without a current map nothing is
            // drawn. The minimap comes first. The damage field is built in damageRTb. Tiles and
            // animations go into topRT, lightRT and emissionRT. Damage is applied into tempRT and
            // occlusionRT with actors on top. Then come both blurs, the underlay composite and
            // additive layers in underRT, and finally the save.
            if (PROCESS_REGISTER.currentCosm == null) { return; }

            drawMiniMap(batch);

            // Kernel for the damage-field blur; its sample count is the length of the weights
            // array.
            SCREEN_MANAGER.gaussWeights.SetValue(INTERIOR_RENDER.prepassKernel[0]);
            SCREEN_MANAGER.gaussOffsets.SetValue(INTERIOR_RENDER.prepassKernel[1]);
            SCREEN_MANAGER.gaussSampleCount.SetValue(INTERIOR_RENDER.prepassKernel[0].Length);
            SCREEN_MANAGER.gaussViewport.SetValue(new Vector2(damageRTa.Width, damageRTa.Height));

            // The ship bot texture is run through the shield prepass into damageRTb, then blurred
            // horizontally into damageRTa and vertically back into damageRTb, which later passes
            // read.
            SCREEN_MANAGER.Device.SetRenderTargets(damageRTb);
            SCREEN_MANAGER.Device.Clear(transparentBlack);
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.PointClamp;
            SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.prepassShields;
            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, SCREEN_MANAGER.linearGauss);
            batch.Draw(PLAYER.currentShip.bot, new Rectangle(0, 0, damageRTa.Width, damageRTa.Height), Color.White);
            batch.End();
            //damage field
            SCREEN_MANAGER.Device.SetRenderTargets(damageRTa);
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
            SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.gaussHorizontalPass;
            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, SCREEN_MANAGER.linearGauss);
            batch.Draw(damageRTb, new Rectangle(0, 0, damageRTa.Width, damageRTa.Height), Color.White);
            batch.End();
            SCREEN_MANAGER.Device.SetRenderTargets(damageRTb);
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
            SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.gaussVerticalPass;
            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, SCREEN_MANAGER.linearGauss);
            batch.Draw(damageRTa, new Rectangle(0, 0, damageRTb.Width, damageRTb.Height), Color.White);
            batch.End();

            //draw sigs and clean old
            PARTICLE.drawSig();

            // Three targets are bound at once, so one shader pass writes colour, light and
            // emission together, and Clear empties all three.
            SCREEN_MANAGER.Device.SetRenderTargets(topRT, lightRT, emissionRT);
            SCREEN_MANAGER.Device.Clear(transparentBlack);
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicPixelNO;
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.Default, RasterizerState.CullNone, SCREEN_MANAGER.spriteBasic);
            foreach (ModuleAnimation anim in animations)
            {
                anim.drawWayUnder(batch);
            }
            batch.End();

            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.Default, RasterizerState.CullNone, SCREEN_MANAGER.spriteBasic);
            drawLocation = Vector2.Zero;

            drawLocation = Vector2.Zero;
            drawLocation.Y -= tileHeight;
            batch.End();

            // Tiles are drawn between the deepest animation layer and the under layer, so each set
            // of animations sits on its side of the tiles.
            drawUVLut(batch);

            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.Default, RasterizerState.CullNone, SCREEN_MANAGER.spriteBasic);
            foreach (ModuleAnimation anim in animations)
            {
                anim.drawUnder(batch);
            }
            batch.End();

            // Damage is applied to the tile layer from topRT, using the damage field, sheet map
            // and time, while occlusionRT is filled as a second output.
            SCREEN_MANAGER.Device.SetRenderTargets(tempRT, occlusionRT);
            SCREEN_MANAGER.Device.Clear(new Color(0, 0, 0, 0));
            SCREEN_MANAGER.UVlut.CurrentTechnique = SCREEN_MANAGER.uvLUTApplyDamage;
            SCREEN_MANAGER.Device.SamplerStates[1] = SamplerState.LinearWrap;//tex4
            SCREEN_MANAGER.Device.SamplerStates[2] = SamplerState.PointClamp;
            SCREEN_MANAGER.Device.SamplerStates[3] = SamplerState.LinearClamp;
            SCREEN_MANAGER.Device.SamplerStates[4] = SamplerState.PointClamp;//tex5
            SCREEN_MANAGER.uvlutTex2.SetValue(SCREEN_MANAGER.GameArt[111]);
            SCREEN_MANAGER.uvlutTex3.SetValue(PLAYER.currentShip.bot);
            SCREEN_MANAGER.uvlutTex4.SetValue(damageRTb);
            SCREEN_MANAGER.uvlutTex5.SetValue(uvSheetmap);
            SCREEN_MANAGER.uvlutTime.SetValue(currentTime);
            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, SCREEN_MANAGER.UVlut);
            batch.Draw(topRT, new Rectangle(0, 0, uvLUTmap.Width * 8, uvLUTmap.Height * 16), Color.White);
            batch.End();

            // Crew, monsters, crystals and over-layer animations are drawn on top of the damaged
            // tiles in this order, without depth testing.
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearWrap, DepthStencilState.None, RasterizerState.CullNone, SCREEN_MANAGER.spriteBasic);
            foreach (Crew c in currentCosm.crew.Values)
            {
                c.draw(batch);
            }
            foreach(Monster m in currentCosm.monsters)
            {
                m.draw(batch);
            }
            foreach (CrystalMonster c in currentCosm.crystals)
            {
                c.draw(batch);
            }
            foreach (ModuleAnimation anim in animations)
            {
                anim.drawOver(batch);
            }
            batch.End();
            
            // Both blurs run only after all occluders and lights for this frame have been drawn.
            blurRTalpha(occlusionRT, INTERIOR_RENDER.occlusionKernel, batch);
            blurLight(INTERIOR_RENDER.lightKernel, batch);

            //lightings
            SCREEN_MANAGER.Device.SetRenderTarget(lightRT);
            // Particle set 3 is drawn into lightRT after the light blur, so it reaches the
            // composite only through the full-size lightRT input.
            PARTICLE.drawSet(3);

            //tilemap and glowers
            SCREEN_MANAGER.Device.SetRenderTarget(underRT);
            // underRT starts from a dark grey before the underlay composite.
            SCREEN_MANAGER.Device.Clear(new Color(10, 12, 12));
            drawUnderlay(batch);

            batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.PointWrap, DepthStencilState.Default, RasterizerState.CullNone, SCREEN_MANAGER.spriteBasic);
            foreach (ModuleAnimation anim in animations)
            {
                anim.drawUnderAdd(batch);
            }
            batch.End();

            //bullet art
            batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.PointWrap, DepthStencilState.Default, RasterizerState.CullNone, SCREEN_MANAGER.spriteBasic);
            // Bullets are drawn additively at half scale.
            foreach (ShipShot bullet in currentCosm.bullets)
            {
                batch.Draw(bullet.art, bullet.position, null, bullet.color, bullet.rotationAngle, bullet.artOrigin, .5f, SpriteEffects.None, 0f);
            }
            batch.End();

            //dock portals
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.Default, RasterizerState.CullNone, SCREEN_MANAGER.spriteBasic);
            // A failure while drawing portals is only recorded in the debug text; the batch is
            // still ended below.
            try
            {
                foreach (InsideDockSpot spot in currentCosm.portals)
                {
                    if (spot.visible)
                    {
                        batch.Draw(SCREEN_MANAGER.TileArt[0], spot.drawLoc, spot.artSource, Color.White, spot.rotationAngle, spot.drawOrigin, 1f, SpriteEffects.None, 0f);
                    }
                }
            }
            catch (Exception e)
            {
                SCREEN_MANAGER.debug1 = e.Message;
            }
            batch.End();

            PARTICLE.drawSet(2);

            // Save step: post-processing renders underRT into drawHere, which is written out once
            // and then released.
            if(drawHere != null)
            {
                //draw complete texture
                SCREEN_MANAGER.postProcessing.DrawInterior(underRT, drawHere);
                // Files go into a Dumps folder under the working directory; the loop takes the
                // first free number, so with shot1.png and shot2.png present it writes shot3.png.
                string path = Directory.GetCurrentDirectory() + "/Dumps/";
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                int i = 1;
                string name = path + "shot" + i.ToString() + ".png";
                while (File.Exists(name))
                {
                    i++;
                    name = path + "shot" + i.ToString() + ".png";
                }

                // FileMode.Create opens the new file, and the image is written at the full map
                // size.
                using (var stream = new FileStream(name, FileMode.Create))
                {
                    drawHere.SaveAsPng(stream, screenWidth, screenHeight);
                }
                // Disposed and nulled, so later Draw calls skip saving until positionThings
                // creates a new target.
                drawHere.Dispose();
                drawHere = null;
                SCREEN_MANAGER.alerts.Enqueue("Ship interior render saved.");
                // After saving, the screen closes itself by name.
                SCREEN_MANAGER.pop_screen("Ship Navigation");
            }

            // Restores the back buffer as the render target for whatever draws next.
            SCREEN_MANAGER.Device.SetRenderTarget(null);
        }

        /// <summary>
        /// Four damage sprite cells set in the constructor.
        /// </summary>
        private Rectangle[] damage;
        private Rectangle screenRect;
        /// <summary>
        /// Zeroed by Init.
        /// </summary>
        private Vector2 playerVelocity;
        private Vector2 shake, shake2;
        /// <summary>
        /// cameraMomentum's length switches the underlay to alarm state 2 once it exceeds 1.
        /// </summary>
        private Vector2 cameraMomentum, cameraMomentum2;

        private Microsoft.Xna.Framework.Vector2 miniMapSpot;

        private Microsoft.Xna.Framework.Rectangle mapZoomPlus;
        private Microsoft.Xna.Framework.Rectangle mapZoomMinus;

        /// <summary>
        /// Copy of the register's map refreshed by loadAnimations each Update; positionThings,
        /// updateUV2 and buildUV2's LUT code read the register directly.
        /// </summary>
        private MicroCosm currentCosm;
        /// <summary>
        /// Float texture with two texels per tile holding the corner UV pairs; its width × 8 gives
        /// the map's pixel width.
        /// </summary>
        private Texture2D uvLUTmap;
        /// <summary>
        /// Float texture with one texel per tile holding sheet id, air or blocking value, and
        /// module level.
        /// </summary>
        private Texture2D uvSheetmap;
        private RenderTarget2D topRT;
        private RenderTarget2D tempRT;
        private RenderTarget2D occlusionRT;
        private RenderTarget2D occlusionRTa;
        private RenderTarget2D occlusionRTb;
        /// <summary>
        /// damageRTa is the scratch target of the damage blur, and damageRTb holds the finished
        /// field read by later passes.
        /// </summary>
        private RenderTarget2D damageRTa;
        private RenderTarget2D damageRTb;
        private RenderTarget2D underRT;
        private RenderTarget2D minimapRT;
        private RenderTarget2D lightRT;
        private RenderTarget2D lightRTa;
        private RenderTarget2D lightRTb;
        private RenderTarget2D emissionRT;
        /// <summary>
        /// Output of the last pass; non-null means a save is still pending.
        /// </summary>
        private RenderTarget2D drawHere;
        /// <summary>
        /// Set when target setup fails; checked by Update and drawMiniMap.
        /// </summary>
        private bool abort;
        private Vector2 reticuleOrigin = new Vector2(16f, 16f);
        /// <summary>
        /// Damage targets are this many texels per tile in each direction: at 2, a 40-by-25 map
        /// gives 80 by 50.
        /// </summary>
        private int damageRTupscale = 2;
    }
}
