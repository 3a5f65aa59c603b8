/*
 * Shows the player's ship interior and lets the player assign its powered modules to power routes
 * as sources, destinations or disabled entries, one route at a time. Init fails and flags a return
 * to ship navigation when the ship has no routes; otherwise it builds the UI, loads route 1
 * through getRoute and builds the tile lookup textures with buildUV2. Each Update handles input.
 * Clicks on modules move them between the three working lists, and setRoutes then writes those
 * lists back into the owning engineering room as points relative to the room. Update also
 * refreshes the visible part of the lookup textures. Draw renders the interior through a chain of
 * render targets and overlays the route colours, selectors and buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

///<summary>
///The screen for adjusting power delivery in ships.
///</summary>
namespace CoOpSpRpG
{
    /// <summary>
    /// A screen that edits per-room power routes. It shares the current ship (PLAYER.currentShip)
    /// and the current cosm (PROCESS_REGISTER.currentCosm) with the rest of the game, and it writes
    /// route data straight into their engineering rooms.
    /// </summary>
    public class EngineeringScreen : Screen
    {

        /// <summary>
        /// Keyboard state from the previous frame, compared with the current one so that the
        /// Alt+Enter toggle fires only on release.
        /// </summary>
        private KeyboardState oldState;
        /// <summary>
        /// Mouse state from the previous frame. Clicks count on the frame the button is released,
        /// which is found by comparing this state with the current one.
        /// </summary>
        private MouseState oldMouse;
        private Keys[] oldKeys;
        /// <summary>
        /// World pixel position shown at the top-left of the screen. Init centres it on the design,
        /// panning moves it, and every overlay subtracts it to reach screen space.
        /// </summary>
        private Vector2 cameraPos = new Vector2();

        private Vector2 drawLocation;
        private Vector2 drawOffset;

        private Vector2 mousePos = new Vector2();
        private Vector2 selectedPos;
        private Vector2 debugPos;

        private Vector2 backOne;
        private Vector2 upOne;

        /// <summary>
        /// Holds the Save and Exit buttons. positionThings rebuilds it, so it must run before the
        /// first Update or Draw.
        /// </summary>
        private List<Clickable> buttons;
        private AnimatedButton exit;
        private AnimatedButton save;

        /// <summary>
        /// Design size in tiles, taken from the ship's bot texture. It bounds mouse picking and the
        /// overlay's tile-to-pixel conversion.
        /// </summary>
        private int designWidth;
        private int designHeight;
        private int numTiles;

        /// <summary>
        /// Tile size in pixels. It is used to convert between screen pixels and tile coordinates in
        /// both directions.
        /// </summary>
        private int tileWidth = 16;
        private int tileHeight = 16;
        private int screenWidth;
        private int screenHeight;

        /// <summary>
        /// Linear index of the design tile under the mouse, computed as x + y * designWidth. It is
        /// -1 when the cursor is off the design.
        /// </summary>
        private int mouseIndex;

        private int reflectionPoint;

        private Rectangle tileRect;
        private Vector2 screenCenter;

        private DesignStatItem struxStat;
        private DesignStatItem inertiaStat;
        private DesignStatBar statBar;

        private Rectangle screenRect;

        private float noInput;

        private int screenXSize;
        private int screenYSize;
        private int drawXStart;
        private int drawYStart;
        private int drawXEnd;
        private int drawYEnd;

        /// <summary>
        /// Working copies of the selected route's module lists. getRoute fills them from the room
        /// and setRoutes writes them back. A module should sit in at most one of them, and the
        /// click cycling in updateInput keeps it that way.
        /// </summary>
        private List<Module> sources;
        private List<Module> destinations;
        private List<Module> disabled;

        /// <summary>
        /// One-based number of the selected route, counted across all engineering rooms in order.
        /// Shutdown resets it to 0, which matches no route.
        /// </summary>
        private int selectedRoute;
        private ToolTip saveTip;

        private int routeCount = 1;
        /// <summary>
        /// Clickable squares for each route. Entry i selects route i + 1.
        /// </summary>
        private List<Rectangle> routeSelectors;

        private Vector2 explainPos;
        private Vector2 keyGreen;
        private Vector2 keyBlue;
        private Vector2 keyRed;

        /// <summary>
        /// Clear colour of the damage target for stations, before the cave filter is drawn into it.
        /// </summary>
        private Color clearColor = new Color(8, 12, 14);

        /// <summary>
        /// Seconds the screen has spent active. Update adds to it only while the game window is
        /// active, and Draw sends it to the damage shader.
        /// </summary>
        private float currentTime = 0;

        private Rectangle baseTile = new Rectangle(0, 0, 16, 16);

        /// <summary>
        /// Eight 32x32 source frames arranged in two columns. Draw indexes it by route, so at most
        /// eight route selectors are drawn.
        /// </summary>
        private static Rectangle[] selectorSource = new Rectangle[] { new Rectangle(0,96,32,32),
        new Rectangle(0,64,32,32),
        new Rectangle(0,32,32,32),
        new Rectangle(0,0,32,32),
        new Rectangle(32,96,32,32),
        new Rectangle(32,64,32,32),
        new Rectangle(32,32,32,32),
        new Rectangle(32,0,32,32)};

        /// <summary>
        /// CPU staging for the lookup textures. bitmapArray holds two UV corners per tile and
        /// sheetArray (below) holds one Vector4 per tile. buildUV2 sizes both for the whole cosm,
        /// so the smaller windows that updateUV2 packs into them always fit.
        /// </summary>
        private Vector2[] bitmapArray;

        //for drawing the uvLUT
        private Vector4[] sheetArray;
        /// <summary>
        /// uvLUTmap is twice the cosm width because each tile takes two texels, one per UV corner.
        /// uvSheetmap has one texel per tile.
        /// </summary>
        private Texture2D uvLUTmap;
        private Texture2D uvSheetmap;
        /// <summary>
        /// Full-screen targets. The tile pass writes topRT, lightRT and emissionRT together. The
        /// damage pass writes tempRT and occlusionRT. underRT receives the final underlay.
        /// </summary>
        private RenderTarget2D topRT;
        private RenderTarget2D tempRT;
        /// <summary>
        /// occlusionRT is full size. occlusionRTa and occlusionRTb are half-size ping-pong buffers
        /// for its blur, and the result ends up in occlusionRTb.
        /// </summary>
        private RenderTarget2D occlusionRT;
        private RenderTarget2D occlusionRTa;
        private RenderTarget2D occlusionRTb;
        /// <summary>
        /// Ping-pong targets at cosm size times damageRTupscale, used for the ship-wide damage
        /// prepass and its blur. damageRTb holds the result that later passes sample.
        /// </summary>
        private RenderTarget2D damageRTa;
        private RenderTarget2D damageRTb;
        private RenderTarget2D underRT;
        /// <summary>
        /// lightRT is full size. lightRTa and lightRTb are one-eighth-size buffers for its blur,
        /// and the result ends up in lightRTa.
        /// </summary>
        private RenderTarget2D lightRT;
        private RenderTarget2D lightRTa;
        private RenderTarget2D lightRTb;
        private RenderTarget2D emissionRT;

        private Color transparentBlue = new Color(0, 0, 255, 0);
        private Color transparentBlack = new Color(0, 0, 0, 0);

        /// <summary>
        /// Pixels per tile in the damage targets. For example, a 64x40 cosm gives 128x80 targets.
        /// </summary>
        private int damageRTupscale = 2;
        private Vector3 pos1a = Vector3.Zero;
        private Vector3 pos2a = Vector3.Zero;
        private Vector3 pos3a = new Vector3(0, 20, 0);
        private Vector3 pos4a = new Vector3(12, 15, 0);

        private DynamicVertexBuffer chVertexBuffer = new DynamicVertexBuffer(SCREEN_MANAGER.Device, VertexPositionColorTexture.VertexDeclaration, 4, BufferUsage.WriteOnly);
        private VertexPositionColorTexture[] chVertexArray = new VertexPositionColorTexture[4];
        private short[] indexArray = new short[6];

        /// <summary>
        /// Only sets up fields that need neither the ship nor the device viewport. Everything that
        /// depends on them waits for Init.
        /// </summary>
        public EngineeringScreen(GraphicsDevice device, string name) : base(device, name)
		{
            // Tooltip that updateInput shows while the cursor is over the Save button.
            saveTip = new ToolTip();
        saveTip.tip = "Store all route info";
        saveTip.description = "The game will remember how your power routes are currently configured for this ship design and automatically apply the same routes if you spawn this design again from your logistics screen. This applies to all power routes from all engineering rooms in the current ship.";

            debugPos = new Vector2(500,0);

            tileHeight = 16;
            tileWidth = 16;

            tileRect = new Rectangle(0, 0, tileWidth, tileHeight);
            backOne = new Vector2(16, 0);
            upOne = new Vector2(0, 16);
        }

        /// <summary>
        /// Loads route number dex into the three working lists. Routes are numbered from 1 across
        /// rooms in the order of engineeringRooms: if the first room has 2 routes and the second
        /// has 3, route 3 is the second room's first route. moduleLists[i] holds three lists, [0]
        /// sources, [1] destinations and [2] disabled, and their contents are copied, so edits
        /// change only the working lists until setRoutes runs.
        /// </summary>
        private void getRoute(int dex)
        {
            selectedRoute = dex;
            // The lists are replaced before the search, so if no route matches, or the room has no
            // module data for it, the screen shows an empty route.
            sources = new List<Module>();
            destinations = new List<Module>();
            disabled = new List<Module>();

            // Global route counter. It is incremented once per route slot of every room and
            // compared against dex.
            int cnt = 0;
            foreach (EngineeringRoom eng in PROCESS_REGISTER.currentCosm.engineeringRooms)
            {
                for (int i = 0; i < eng.routeCount; ++i)
                {
                    ++cnt;
                    if (cnt == dex)
                    {

                        // A room without module data for this slot leaves the lists empty. The
                        // break ends only the inner loop, but cnt has already passed dex, so no
                        // later room can match.
                        if (eng.moduleLists == null || eng.moduleLists.Count <= i || eng.moduleLists[i][0] == null)
                            break;

                        foreach (Module m in eng.moduleLists[i][0])
                        {
                            sources.Add(m);
                        }
                        foreach (Module m in eng.moduleLists[i][1])
                        {
                            destinations.Add(m);
                        }
                        foreach (Module m in eng.moduleLists[i][2])
                        {
                            disabled.Add(m);
                        }

                        break;

                    }
                }
            }
        }

        /// <summary>
        /// Writes the working lists back into the engineering room that owns selectedRoute. Each
        /// module is stored as the position of its first tile relative to the room's first tile.
        /// For example, with a cosm width of 50, a room tile at index 260 sits at (10,5) and a
        /// module tile at 312 at (12,6), so the stored point is (2,1). The room is flagged for a
        /// rebuild and all routes are then saved as the design's defaults.
        /// </summary>
        private void setRoutes()
        {
            int cnt = 0;
            foreach (EngineeringRoom eng in PROCESS_REGISTER.currentCosm.engineeringRooms)
            {
                for (int i = 0; i < eng.routeCount; ++i)
                {
                    ++cnt;
                    if (cnt == selectedRoute)
                    {


                        //define the 0,0 point of the engineering room
                        Point refPoint = new Point(eng.tiles[0].X % eng.cosm.width, eng.tiles[0].X / eng.cosm.width);

                        //prepare the lists to store the route right in the engineering room
                        if (eng.pointLists == null)
                            eng.pointLists = new List<List<Point>[]>();

                        // Adds empty three-slot arrays until slot i exists, so that writing the
                        // route at index i cannot go out of range when earlier routes were never
                        // edited.
                        while (eng.pointLists.Count < i + 1)
                        {
                            eng.pointLists.Add(new List<Point>[3]);
                        }


                        // Replaces slot i as a whole. Lists from a previous edit of this route are
                        // dropped rather than merged.
                        eng.pointLists[i] = new List<Point>[3];

                        List<Point> p = new List<Point>();
                        foreach (Module m in sources)
                        {
                            //relative to 0,0 in the engineering room
                            p.Add(new Point(m.tiles[0].X % eng.cosm.width, m.tiles[0].X / eng.cosm.width) - refPoint);
                        }
                        // The order of the three slots (0 sources, 1 destinations, 2 disabled)
                        // matches the layout that getRoute reads from moduleLists.
                        eng.pointLists[i][0] = p;
                        p = new List<Point>();
                        foreach (Module m in destinations)
                        {
                            //relative to 0,0 in the engineering room
                            p.Add(new Point(m.tiles[0].X % eng.cosm.width, m.tiles[0].X / eng.cosm.width) - refPoint);
                        }
                        eng.pointLists[i][1] = p;

                        p = new List<Point>();
                        foreach (Module m in disabled)
                        {
                            //relative to 0,0 in the engineering room
                            p.Add(new Point(m.tiles[0].X % eng.cosm.width, m.tiles[0].X / eng.cosm.width) - refPoint);
                        }
                        eng.pointLists[i][2] = p;

                        //flag for the generation of the routes upon next update
                        eng.refreshNeeded = true;
                        // Every module change saves the whole ship's routes at once, in addition
                        // to the explicit Save button.
                        saveLastRouteInfo();
                        return;
                    }
                }
            }
        }

		/// <summary>
		/// Sets up the screen for the current ship. It returns false and sets PLAYER.goInside when
		/// the ship has no routes or when the effect setup throws, and Update then switches back to
		/// ship navigation. The order matters: routes and lists come first, then the camera and
		/// stats, then the render targets inside the try, and the lookup textures last.
		/// </summary>
		public override bool Init ()
		{
            if (PROCESS_REGISTER.currentCosm.routes < 1)
            {
                PLAYER.goInside = true;
                return false;
            }

            // routeCount is the ship-wide total, so the selectors below cover every room's routes.
            routeCount = PROCESS_REGISTER.currentCosm.routes;

            routeSelectors = new List<Rectangle>(routeCount);

            // Selectors start at x = 200 and step 100 pixels, giving 200, 300, 400 and so on along
            // y = 50. The legend labels sit along y = 10 at x = 200, 400, 600 and 780.
            int startX = 200;
            int startY = 50;

            explainPos = new Vector2(startX, 10);
            keyGreen = new Vector2(startX + 200, 10);
            keyBlue = new Vector2(startX + 400, 10);
            keyRed = new Vector2(startX + 580, 10);

            for (int i = 0; i < routeCount; i++)
            {
                routeSelectors.Add(new Rectangle(startX, startY, 32, 32));
                startX += 100;
            }

            sources = new List<Module>();
            destinations = new List<Module>();
            disabled = new List<Module>();

            // Opens on route 1, the first route of the first engineering room.
            getRoute(1);

            designWidth = PLAYER.currentShip.bot.Width;
            designHeight = PLAYER.currentShip.bot.Height;

            numTiles = PLAYER.currentShip.bot.Width * PLAYER.currentShip.bot.Height;

            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;

            // Centres the camera on the design. The halves use integer division before scaling by
            // 16. For example, a 64-tile-wide design on a 1280-pixel screen gives 32 * 16 - 640 =
            // -128.
            cameraPos.X = ((PLAYER.currentShip.bot.Width / 2) * 16) - (screenWidth / 2);
            cameraPos.Y = ((PLAYER.currentShip.bot.Height / 2) * 16) - (screenHeight / 2);

            struxStat = new DesignStatItem();
            struxStat.name = "Integrity";
            struxStat.amount = "0";

            inertiaStat = new DesignStatItem();
            inertiaStat.name = "Inertia";
            inertiaStat.amount = "0";

            statBar = new DesignStatBar("Ship stats");
            statBar.position = new Vector2(screenWidth, 0);
            statBar.addStat(struxStat);
            statBar.addStat(inertiaStat);

            selectedPos = new Vector2(screenWidth - 100, 70);

            // Middle column of the design, from integer division (a 63-wide design gives 31).
            reflectionPoint = (designWidth / 2);

            SCREEN_MANAGER.uvlutState.SetValue(0f);

            chVertexArray[0] = new VertexPositionColorTexture(Vector3.Zero, Color.White, new Vector2(0, 0));
            chVertexArray[1] = new VertexPositionColorTexture(Vector3.Zero, Color.White, new Vector2(0, 1));
            chVertexArray[2] = new VertexPositionColorTexture(Vector3.Zero, Color.White, new Vector2(1, 0));
            chVertexArray[3] = new VertexPositionColorTexture(Vector3.Zero, Color.White, new Vector2(1, 1));

            currentTime = 0;

            indexArray[0] = 0;
            indexArray[1] = 1;
            indexArray[2] = 2;
            indexArray[3] = 3;
            indexArray[4] = 1;
            indexArray[5] = 2;

            // Any exception while setting effect parameters or creating targets and buttons aborts
            // entry to the screen instead of leaving it half built.
            try
            {

                SCREEN_MANAGER.UVlut.Parameters["multSkeletal"].SetValue(2f);
                SCREEN_MANAGER.UVlut.Parameters["multUnder"].SetValue(2.5f);
                SCREEN_MANAGER.UVlut.Parameters["multTop"].SetValue(5f);
                SCREEN_MANAGER.minimapEffect.Parameters["underlayTex"].SetValue(SCREEN_MANAGER.MenuArt[181]);
                SCREEN_MANAGER.minimapEffect.Parameters["lineTex"].SetValue(SCREEN_MANAGER.MenuArt[183]);

                // Creates the render targets and buttons. Update and Draw depend on them, so this
                // has to succeed before the screen can run.
                positionThings();

            }
            catch
            {
                //couldn't enter this screen
                PLAYER.goInside = true;
                // Returning false here leaves goInside set, so the next Update switches back to
                // ship navigation.
                return false;
            }

            drawOffset = Vector2.Zero;

            // Tiles visible across and down, plus a margin of 4. For example, 1280/16 + 4 = 84.
            screenXSize = (screenWidth / tileWidth) + 4;
            screenYSize = (screenHeight / tileHeight) + 4;

            // Builds the full lookup textures and damage targets for the whole cosm. updateUV2
            // later rewrites only the visible part, so it needs these to exist first.
            buildUV2();

            return (base.Init());


        }

        /// <summary>
        /// Rebuilds everything that depends on the viewport size: the screen rectangle and centre,
        /// all full-size and reduced render targets, the shader viewport values and the
        /// bottom-right buttons. Init and resize both call it.
        /// </summary>
        private void positionThings()
        {
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;

            screenRect = new Rectangle(0, 0, screenWidth, screenHeight);

            screenCenter = new Vector2(screenWidth / 2, screenHeight / 2);

            // Frees the old targets before new ones replace them, so repeated resizes do not keep
            // discarded GPU buffers alive.
            disposeRT();

            topRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            emissionRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            lightRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            // The light blur runs at one eighth of the screen size (160x90 for a 1280x720 screen)
            // to keep the wide blur cheap.
            lightRTa = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth / 8, screenHeight / 8, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            lightRTb = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth / 8, screenHeight / 8, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            tempRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);

            SCREEN_MANAGER.UVlut.Parameters["viewport"].SetValue(new Vector2(screenWidth, screenHeight));
            SCREEN_MANAGER.spriteBasicViewport.SetValue(new Vector2(screenWidth, screenHeight));
            // underRT uses a half-float format, unlike the other colour targets.
            underRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.HalfVector4, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            occlusionRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            // Divisor for the occlusion blur buffers, which come out at half of the screen size
            // (640x360 for 1280x720).
            int i = 2;
            occlusionRTa = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth / i, screenHeight / i, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            occlusionRTb = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth / i, screenHeight / i, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);

        //post processing
        SCREEN_MANAGER.postProcessing.resize();

            statBar.position = new Vector2(screenWidth, 0);

            buttons = new List<Clickable>();
            // Both buttons sit 160 pixels from the right edge, Save 95 and Exit 45 pixels above
            // the bottom. Their last-but-one arguments, 0 and 1, are the actions that updateInput
            // switches on.
            save = new AnimatedButton("Store Routes", new Vector2(screenWidth - 160, screenHeight - 95), 0, true);
            save.width = 80;
            exit = new AnimatedButton("Exit", new Vector2(screenWidth - 160, screenHeight - 45), 1, true);
            exit.width = 80;
            buttons.Add(save);
            buttons.Add(exit);
        }

        /// <summary>
        /// Targets are disposed in three groups, each guarded by one member. positionThings always
        /// creates each group together, so one null check covers the whole group.
        /// </summary>
        private void disposeRT()
        {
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
            if (lightRT != null)
            {
                lightRT.Dispose();
                lightRTa.Dispose();
                lightRTb.Dispose();
                emissionRT.Dispose();
            }
        }

		/// <summary>
		/// Refreshes the viewport-dependent layout after a size change. positionThings reads the
		/// viewport again itself, and the tile counts are recomputed afterwards with the same +4
		/// margin as Init.
		/// </summary>
		public override void resize ()
		{

            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;


            selectedPos = new Vector2(screenWidth - 100, 70);
            positionThings();

            screenXSize = (screenWidth / tileWidth) + 4;
            screenYSize = (screenHeight / tileHeight) + 4;

            base.resize();
		}

        /// <summary>
        /// Blurs target into occlusionRTb in three passes: a linear downsample into occlusionRTb, a
        /// horizontal Gaussian pass into occlusionRTa, and a vertical pass back into occlusionRTb.
        /// weights[0] holds the sample weights and weights[1] their offsets. The sample count is
        /// taken from the length of weights[0], so both arrays are expected to be the same length.
        /// </summary>
        public void blurRTalpha(RenderTarget2D target, float[][] weights, SpriteBatch batch)
        {
            // Clearing to transparent blue sets the starting value of any pixels the downsample
            // leaves uncovered.
            SCREEN_MANAGER.Device.SetRenderTargets(occlusionRTb);
            SCREEN_MANAGER.Device.Clear(transparentBlue);

            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, null);
            batch.Draw(target, new Rectangle(0, 0, occlusionRTa.Width, occlusionRTa.Height), Color.White);
            batch.End();



            SCREEN_MANAGER.gaussWeights.SetValue(weights[0]);
            SCREEN_MANAGER.gaussOffsets.SetValue(weights[1]);
            SCREEN_MANAGER.gaussSampleCount.SetValue(weights[0].Length);
            // The blur shader gets the buffer size so that it can turn pixel offsets into
            // texture-coordinate steps. Both ping-pong buffers have the same size.
            SCREEN_MANAGER.gaussViewport.SetValue(new Vector2(occlusionRTa.Width, occlusionRTa.Height));

            SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.gaussHorizontalPass;
            SCREEN_MANAGER.Device.SetRenderTargets(occlusionRTa);
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;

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

        /// <summary>
        /// Blurs lightRT the same way as blurRTalpha, using the one-eighth-size buffers and the
        /// four-channel pass variants. The result ends in lightRTa, which drawUnderlay samples.
        /// </summary>
        public void blurLight(float[][] weights, SpriteBatch batch)
        {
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
		/// Per-frame step. It leaves for ship navigation as soon as goInside is set, handles input
		/// only while the game window is active, updates the buttons, rebuilds the view and
		/// projection matrices from cameraPos, and refreshes the lookup textures for the tiles in
		/// view.
		/// </summary>
		public override void Update (float elapsed)
		{
            // Checked first, so a frame in which Exit was clicked or Init failed does no further
            // work here.
            if (PLAYER.goInside)
            {
                SCREEN_MANAGER.goto_screen("Ship Navigation");
                return;
            }

            // While the window is inactive, neither input nor currentTime advances, so the damage
            // shader's time value pauses as well.
            if (Game1.instance.IsActive)
            {
                currentTime += elapsed;
                updateInput(elapsed);
            }

            //update buttons
            foreach (Clickable c in buttons)
            {
                c.update(elapsed);
            }

            //calculate the perspective matrix

            float fungus = ((float)(1.0 / System.Math.Tan(Math.PI/8.0))) * ((screenHeight / 2));

            // The camera height computed above, screenHeight / 2 divided by tan(pi/8), is the
            // distance at which a 45-degree vertical field of view spans exactly screenHeight
            // world units on the z = 0 plane, so one world unit is one screen pixel. For a
            // 720-pixel screen it is about 360 / 0.4142 = 869. The camera looks straight down at
            // the world point under the screen centre.
            Vector3 mouseCenterPos = new Vector3(cameraPos.X + screenCenter.X, cameraPos.Y + screenCenter.Y, 0);

            Matrix lookat = Matrix.CreateLookAt(new Vector3(mouseCenterPos.X, mouseCenterPos.Y, fungus), mouseCenterPos, Vector3.Up);

            float aspectRatio = (float)SCREEN_MANAGER.Device.Viewport.Width / (float)SCREEN_MANAGER.Device.Viewport.Height;

            Matrix perspec = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45), aspectRatio, 1.0f, 40000.0f);

            SCREEN_MANAGER.spriteBasicView.SetValue(lookat);
            SCREEN_MANAGER.spriteBasicProjection.SetValue(perspec);

            //here's something cool: these two lines let you calculate how large the plane appears at a normalized depth (zero)
            //in this case the perspective is close to the center, however when it's further from the center it works out fine as well

            float zoom = (float)(fungus * 2f / (2 / Math.Tan(Math.PI / 8.0))) * 2;

            // The zoom computed above reduces to fungus * tan(pi/8) * 2, which is screenHeight.
            // For 1280x720 this gives ceil(720 / 16) + 1 = 46 tiles down and ceil(1280 / 16) + 1 =
            // 81 tiles across.
            int tilesAcross = (int)Math.Ceiling(zoom*aspectRatio / tileWidth)+1;
            int tilesDown = (int)Math.Ceiling(zoom/tileHeight)+1;

            // First tile column and row under the screen's top-left corner. They can be negative,
            // and updateUV2 clamps them.
            int firstX = (int)Math.Floor(cameraPos.X / tileWidth) ;
            int firstY = (int)Math.Floor(cameraPos.Y / tileHeight) ;

            updateUV2(firstX, firstY, tilesAcross, tilesDown);

            // The particle system gets the same view matrix, so particles line up with the tiles.
            PARTICLE.setCamera(lookat);

            SCREEN_MANAGER.UVlut.Parameters["View"].SetValue(lookat);
            SCREEN_MANAGER.UVlut.Parameters["Projection"].SetValue(perspec);


            //this is link to the ship design, it's not crucial for the current engineering screen
            struxStat.amount = PROCESS_REGISTER.currentCosm.integrity.ToString();
            // The integrity stat turns red when the cosm's moment exceeds its integrity.
            struxStat.red = (PROCESS_REGISTER.currentCosm.moment > PROCESS_REGISTER.currentCosm.integrity);
            inertiaStat.amount = ((ulong)PROCESS_REGISTER.currentCosm.moment).ToString();

            base.Update(elapsed);

		}

        /// <summary>
        /// Reads input for one frame. It handles the Alt+Enter fullscreen toggle, tooltips, button
        /// and route-selector clicks, camera panning and module assignment, and it ends by storing
        /// this frame's states for edge detection next frame.
        /// </summary>
        private void updateInput(float elapsed)
        {
            KeyboardState state = Keyboard.GetState();
            MouseState mouse = Mouse.GetState();
            Keys[] keyList = state.GetPressedKeys();
            noInput += elapsed;

            // The toggle fires on the first frame in which Alt+Enter is no longer held after being
            // held, so it happens once per press.
            if(!(state.IsKeyDown(Keys.Enter) && (state.IsKeyDown(Keys.LeftAlt) || state.IsKeyDown(Keys.RightAlt))))
            {
                //must be the frame that the enter key was actually released, clicking alt tab does not count
                if (oldState.IsKeyDown(Keys.Enter) && (oldState.IsKeyDown(Keys.LeftAlt) || oldState.IsKeyDown(Keys.RightAlt)))
                {
                    CONFIG.toggleFullScreen();
                }
            }

            mousePos.X = mouse.X;
            mousePos.Y = mouse.Y;

            Rectangle mouseRect = new Rectangle(mouse.X, mouse.Y, 1, 1);

            // Cleared every frame and set again only while hovering the Save button, so the
            // tooltip disappears as soon as the cursor leaves it.
            SCREEN_MANAGER.toolTip = null;

            foreach (Clickable c in buttons)
            {
                c.hover(mouseRect);
            }

            if(mouseRect.Intersects(save.region))
            {
                SCREEN_MANAGER.toolTip = saveTip;
                saveTip.position = mousePos;
            }

            // Becomes false when this release lands on a button or selector, so the same click
            // does not also change a module under the cursor.
            bool mapAccess = true;

            // Buttons and selectors react on the frame the left button is released, not when it is
            // pressed.
            if (mouse.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed)
            {

                //button clicks will be handled by box intersection tests
                foreach (Clickable c in buttons)
                {
                    if (c.visible && mouseRect.Intersects(c.region))
                    {
                        mapAccess = false;
                        // Action 0 is Save, which stores every room's routes as the design's
                        // defaults. Action 1 is Exit, which sets goInside so the next Update
                        // leaves the screen.
                        switch (c.action)
                        {
                            case 0:
                                SCREEN_MANAGER.GameSounds[1].play();
                                saveLastRouteInfo();
                                break;
                            case 1:
                                SCREEN_MANAGER.GameSounds[1].play();
                                PLAYER.goInside = true;
                                break;
                            default:
                                break;
                        }
                    }
                }

                //this is clunky, but it wasn't getting covered by the above
                for (int i = 0; i < routeCount; ++i)
                {
                    // Selector i selects route i + 1. The route that is already selected is
                    // skipped, so clicking it does not reload it and discard unsaved working-list
                    // state.
                    if (i != selectedRoute - 1 && mouseRect.Intersects(routeSelectors[i]))
                    {
                        mapAccess = false;
                        getRoute(i + 1);
                    }
                }
            }

            if (SCREEN_MANAGER.toolTip != null)
            {
                SCREEN_MANAGER.toolTip.position = mousePos;
            }

            // Panning moves 1600 pixels per second, rounded to whole pixels so the camera stays on
            // integer positions. For example, 0.016 s gives 25.6, rounded to 26. WASD and the
            // arrow keys both add, so holding D and Right together pans twice as fast.
            if (state.IsKeyDown(Keys.D))
            {
                cameraPos.X += (float)Math.Round((double)(1600f * elapsed));
            }
            if (state.IsKeyDown(Keys.A))
            {
                cameraPos.X -= (float)Math.Round((double)(1600f * elapsed));

            }
            if (state.IsKeyDown(Keys.S))
            {
                cameraPos.Y += (float)Math.Round((double)(1600f * elapsed));

            }
            if (state.IsKeyDown(Keys.W))
            {
                cameraPos.Y -= (float)Math.Round((double)(1600f * elapsed));
            }

            if (state.IsKeyDown(Keys.Right))
            {
                cameraPos.X += (float)Math.Round((double)(1600f * elapsed));
            }
            if (state.IsKeyDown(Keys.Left))
            {
                cameraPos.X -= (float)Math.Round((double)(1600f * elapsed));
            }
            if (state.IsKeyDown(Keys.Down))
            {
                cameraPos.Y += (float)Math.Round((double)(1600f * elapsed));
            }
            if (state.IsKeyDown(Keys.Up))
            {
                cameraPos.Y -= (float)Math.Round((double)(1600f * elapsed));
            }

            // Visible tile window with a 2-tile margin on the top and left, clamped to the design
            // bounds.
            drawXStart = (int)(cameraPos.X / tileWidth) - 2;
            drawYStart = (int)(cameraPos.Y / tileHeight) - 2;
            drawXEnd = drawXStart + screenXSize;
            drawYEnd = drawYStart + screenYSize;

            if (drawXStart < 0)
                drawXStart = 0;
            if (drawYStart < 0)
                drawYStart = 0;

            if (drawXEnd > designWidth)
                drawXEnd = designWidth;
            if (drawYEnd > designHeight)
                drawYEnd = designHeight;

            //mouse intersection selection of tiles

            int mouseTileX = (int)((mouse.X + cameraPos.X) / tileWidth);
            // Tile under the cursor. The row is shifted up by one. For example, mouse.Y = 40 with
            // cameraPos.Y = 0 gives 40 / 16 = 2, so row 1.
            int mouseTileY = (int)((mouse.Y + cameraPos.Y) / tileHeight) - 1;
            // The cursor must fall inside the design on both axes. Outside it, mouseIndex is -1
            // and no module can be picked.
            bool onDesign = mouseTileX < designWidth && mouseTileY < designHeight && mouseTileY >= 0 && mouseTileX >= 0;

            if (onDesign)
                mouseIndex = mouseTileX + mouseTileY * designWidth;
            else
                mouseIndex = -1;

            // Assumes the design and the cosm share the same width, since mouseIndex indexes the
            // cosm's tile array directly.
            if (mapAccess && onDesign)
            {

                Module closestMod = null;
                if (PROCESS_REGISTER.currentCosm.tiles[mouseIndex] != null)
                {
                    if (PROCESS_REGISTER.currentCosm.tiles[mouseIndex].owner != null)
                    {
                        // Accepts the tile's owner only if it is Powered or a subclass of it.
                        // Unpowered modules cannot join a route.
                        if (PROCESS_REGISTER.currentCosm.tiles[mouseIndex].owner.GetType() == typeof(Powered) || PROCESS_REGISTER.currentCosm.tiles[mouseIndex].owner.GetType().IsSubclassOf(typeof(Powered)))
                        {
                            closestMod = PROCESS_REGISTER.currentCosm.tiles[mouseIndex].owner;
                        }
                    }


                }

                if (closestMod != null)
                {
                    // Reactors and radiators are powered but are kept out of route editing.
                    if (closestMod.type == ModuleType.reactor ||
                       closestMod.type == ModuleType.radiator)
                    {
                        closestMod = null;
                    }
                }

                if (closestMod != null)
                {
                    // Only PowerUser modules (or subclasses) can be assigned. Other powered
                    // modules are ignored.
                    if (closestMod.GetType() == typeof(PowerUser) || closestMod.GetType().IsSubclassOf(typeof(PowerUser)))
                    {
                        //left button released
                        if (oldMouse.LeftButton == ButtonState.Pressed && mouse.LeftButton != ButtonState.Pressed)
                        {
                            // A left release cycles a module through unassigned, destination,
                            // source, disabled and back to unassigned. Each step removes it from
                            // one list before adding it to the next, so it is never in two lists
                            // at once.
                            if (destinations.Contains(closestMod))
                            {
                                destinations.Remove(closestMod);
                                sources.Add(closestMod);
                            }
                            else if (sources.Contains(closestMod))
                            {
                                sources.Remove(closestMod);
                                disabled.Add(closestMod);
                            }
                            else if (disabled.Contains(closestMod))
                            {
                                disabled.Remove(closestMod);
                            }
                            else
                            {
                                destinations.Add(closestMod);
                            }
                            // Each change is written back to the room at once, which also saves
                            // the ship's defaults.
                            setRoutes();
                        }
                        else if (oldMouse.RightButton == ButtonState.Pressed && mouse.RightButton != ButtonState.Pressed)
                        {
                            // A right release cycles in the opposite direction: unassigned,
                            // disabled, source, destination and back to unassigned.
                            if (disabled.Contains(closestMod))
                            {
                                disabled.Remove(closestMod);
                                sources.Add(closestMod);
                            }
                            else if (sources.Contains(closestMod))
                            {
                                sources.Remove(closestMod);
                                destinations.Add(closestMod);
                            }
                            else if (destinations.Contains(closestMod))
                            {
                                destinations.Remove(closestMod);
                            }
                            else
                            {
                                disabled.Add(closestMod);
                            }
                            setRoutes();
                        }
                    }
                }

            }

            // These become next frame's previous states. Without this, the release checks above
            // could never fire.
            oldKeys = keyList;
            oldState = state;
            oldMouse = mouse;
        }


        /// <summary>
        /// Refreshes the lookup-texture texels for a w x h window of tiles starting at (startX,
        /// startY), with the window clamped to the cosm. Values are packed tightly into the start
        /// of bitmapArray and sheetArray with a row stride of resx, then uploaded into the matching
        /// sub-rectangle of each texture. Unlike buildUV2, it also encodes conduit glow, capacitor
        /// charge and air level in the sheet texels.
        /// </summary>
        public void updateUV2(int startX, int startY, int w, int h)
        {

            //check for bad sector indices, then adjust happily
            startX = MathHelper.Clamp(startX, 0, PROCESS_REGISTER.currentCosm.width - 1);
            // With the start clamped inside the cosm, the window can only be shortened at the far
            // edge.
            startY = MathHelper.Clamp(startY, 0, PROCESS_REGISTER.currentCosm.height - 1);

            // Shortens the window at the far edge. For example, a cosm width of 100 with startX =
            // 95 and w = 20 gives resx = 5.
            int resx = Math.Min(PROCESS_REGISTER.currentCosm.width - startX, w);
            int resy = Math.Min(PROCESS_REGISTER.currentCosm.height - startY, h);



            // i runs over columns and j over rows, and tiles are stored row-major in the cosm.
            for (int i = startX; i < resx + startX; ++i)
            {
                for (int j = startY; j < resy + startY; ++j)
                {
                    // Packed slot of this tile: (i - startX) + (j - startY) * resx, doubled for
                    // the two UV corners. For example, with resx = 10, a tile 2 columns and 2 rows
                    // into the window goes to bitmapArray[44] and [45] and to sheetArray[22].
                    ModTile tile = PROCESS_REGISTER.currentCosm.tiles[j * PROCESS_REGISTER.currentCosm.width + i];

                    // A negative tileSheet writes zero UVs but still stores the sheet number.
                    if (tile.tileSheet >= 0)
                    {
                        //rotate the uv coordinates here
                        if (tile.blocking && tile.airBlocking)
                        {
                            // Eight rotation cases choose which corner of artSource comes first,
                            // together with a half-pixel shift. Cases 1, 3, 6 and 7 also store V
                            // negated. Dividing by 2048 turns pixel positions into texture
                            // coordinates for a 2048-pixel sheet.
                            switch (tile.rotation)
                            {
                                case (0):
                                    {
                                        bitmapArray[(i - startX) * 2 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Left+0.5f) / 2048f, (tile.artSource.Top + 0.5f) / 2048f);
                                        bitmapArray[(i - startX) * 2 + 1 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Right + 0.5f) / 2048f, (tile.artSource.Bottom + 0.5f) / 2048f);
                                        break;
                                    }
                                case (1):
                                    {
                                        bitmapArray[(i - startX) * 2 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Left + 0.5f) / 2048f, -(tile.artSource.Bottom - 0.5f) / 2048f);
                                        bitmapArray[(i - startX) * 2 + 1 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Right + 0.5f) / 2048f, -(tile.artSource.Top - 0.5f) / 2048f);
                                        break;
                                    }
                                case (2):
                                    {
                                        bitmapArray[(i - startX) * 2 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Right - 0.5f) / 2048f, (tile.artSource.Bottom - 0.5f) / 2048f);
                                        bitmapArray[(i - startX) * 2 + 1 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Left - 0.5f) / 2048f, (tile.artSource.Top - 0.5f) / 2048f);
                                        break;
                                    }
                                case (3):
                                    {
                                        bitmapArray[(i - startX) * 2 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Right - 0.5f) / 2048f, -(tile.artSource.Top + 0.5f) / 2048f);
                                        bitmapArray[(i - startX) * 2 + 1 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Left - 0.5f) / 2048f, -(tile.artSource.Bottom + 0.5f) / 2048f);
                                        break;
                                    }
                                case (4):
                                    {
                                        bitmapArray[(i - startX) * 2 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Right - 0.5f) / 2048f, (tile.artSource.Top + 0.5f) / 2048f);
                                        bitmapArray[(i - startX) * 2 + 1 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Left - 0.5f) / 2048f, (tile.artSource.Bottom + 0.5f) / 2048f);
                                        break;
                                    }
                                case (5):
                                    {
                                        bitmapArray[(i - startX) * 2 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Left + 0.5f) / 2048f, (tile.artSource.Bottom - 0.5f) / 2048f);
                                        bitmapArray[(i - startX) * 2 + 1 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Right + 0.5f) / 2048f, (tile.artSource.Top - 0.5f) / 2048f);
                                        break;
                                    }
                                case (6):
                                    {
                                        bitmapArray[(i - startX) * 2 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Left + 0.5f) / 2048f, -(tile.artSource.Top + 0.5f) / 2048f);
                                        bitmapArray[(i - startX) * 2 + 1 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Right + 0.5f) / 2048f, -(tile.artSource.Bottom + 0.5f) / 2048f);
                                        break;
                                    }
                                case (7):
                                    {
                                        bitmapArray[(i - startX) * 2 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Right - 0.5f) / 2048f, -(tile.artSource.Bottom - 0.5f) / 2048f);
                                        bitmapArray[(i - startX) * 2 + 1 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Left - 0.5f) / 2048f, -(tile.artSource.Top - 0.5f) / 2048f);
                                        break;
                                    }
                            }
                            // Blocking, air-blocking tiles owned by a conduit store 2 * (glow +
                            // 0.2) * 0.8 in z. For example, a glow of 0 gives 0.32 and a glow of 1
                            // gives 1.92.
                            if (tile.owner != null && tile.owner.type == ModuleType.conduit)
                            {

                                Conduit cond = tile.owner as Conduit;
                                sheetArray[(i - startX) + (j - startY) * resx] = new Vector4(tile.tileSheet, 1, (2*(cond.glow+0.2f)*0.8f), 1);
                            }
                            else if(tile.owner != null && tile.owner.type == ModuleType.capacitor)
                            {
                                Powered cond = tile.owner as Powered;
                                // Capacitor tiles store their charge fraction, currentPower /
                                // capacity, in z.
                                sheetArray[(i - startX) + (j - startY) * resx] = new Vector4(tile.tileSheet, 1, cond.currentPower/cond.capacity, 1);
                            }
                            else
                            {
                                sheetArray[(i - startX) + (j - startY) * resx] = new Vector4(tile.tileSheet, 1, 1, 1);
                            }

                        }
                        else
                        {
                            // Tiles that do not block both movement and air use the same eight UV
                            // cases, but store the tile's air level, scaled from 0-255 down to
                            // 0-1, in y.
                            switch (tile.rotation)
                            {
                                case (0):
                                    {
                                        bitmapArray[(i - startX) * 2 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Left + 0.5f) / 2048f, (tile.artSource.Top + 0.5f) / 2048f);
                                        bitmapArray[(i - startX) * 2 + 1 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Right + 0.5f) / 2048f, (tile.artSource.Bottom + 0.5f) / 2048f);
                                        break;
                                    }
                                case (1):
                                    {
                                        bitmapArray[(i - startX) * 2 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Left + 0.5f) / 2048f, -(tile.artSource.Bottom - 0.5f) / 2048f);
                                        bitmapArray[(i - startX) * 2 + 1 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Right + 0.5f) / 2048f, -(tile.artSource.Top - 0.5f) / 2048f);
                                        break;
                                    }
                                case (2):
                                    {
                                        bitmapArray[(i - startX) * 2 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Right - 0.5f) / 2048f, (tile.artSource.Bottom - 0.5f) / 2048f);
                                        bitmapArray[(i - startX) * 2 + 1 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Left - 0.5f) / 2048f, (tile.artSource.Top - 0.5f) / 2048f);
                                        break;
                                    }
                                case (3):
                                    {
                                        bitmapArray[(i - startX) * 2 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Right - 0.5f) / 2048f, -(tile.artSource.Top + 0.5f) / 2048f);
                                        bitmapArray[(i - startX) * 2 + 1 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Left - 0.5f) / 2048f, -(tile.artSource.Bottom + 0.5f) / 2048f);
                                        break;
                                    }
                                case (4):
                                    {
                                        bitmapArray[(i - startX) * 2 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Right - 0.5f) / 2048f, (tile.artSource.Top + 0.5f) / 2048f);
                                        bitmapArray[(i - startX) * 2 + 1 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Left - 0.5f) / 2048f, (tile.artSource.Bottom + 0.5f) / 2048f);
                                        break;
                                    }
                                case (5):
                                    {
                                        bitmapArray[(i - startX) * 2 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Left + 0.5f) / 2048f, (tile.artSource.Bottom - 0.5f) / 2048f);
                                        bitmapArray[(i - startX) * 2 + 1 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Right + 0.5f) / 2048f, (tile.artSource.Top - 0.5f) / 2048f);
                                        break;
                                    }
                                case (6):
                                    {
                                        bitmapArray[(i - startX) * 2 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Left + 0.5f) / 2048f, -(tile.artSource.Top + 0.5f) / 2048f);
                                        bitmapArray[(i - startX) * 2 + 1 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Right + 0.5f) / 2048f, -(tile.artSource.Bottom + 0.5f) / 2048f);
                                        break;
                                    }
                                case (7):
                                    {
                                        bitmapArray[(i - startX) * 2 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Right - 0.5f) / 2048f, -(tile.artSource.Bottom - 0.5f) / 2048f);
                                        bitmapArray[(i - startX) * 2 + 1 + (j - startY) * resx * 2] = new Vector2((tile.artSource.Left - 0.5f) / 2048f, -(tile.artSource.Top - 0.5f) / 2048f);
                                        break;
                                    }
                            }
                            sheetArray[(i - startX) + (j - startY) * resx] = new Vector4(tile.tileSheet, tile.air / 255f, 1, 1);
                        }
                    }
                    else
                    {
                        // Tiles with no sheet get zero UVs.
                        bitmapArray[(i - startX) * 2 + (j - startY) * resx * 2] = new Vector2(0, 0);
                        bitmapArray[(i - startX) * 2 + 1 + (j - startY) * resx * 2] = new Vector2(0, 0);
                        sheetArray[(i - startX) + (j - startY) * resx] = new Vector4(tile.tileSheet, 1, 1, 1);
                    }
                }
            }
            // Uploads only resx * 2 by resy texels at (startX * 2, startY), matching the packed
            // layout above, so tiles outside the view keep their previous values.
            uvLUTmap.SetData<Vector2>(0, new Rectangle(startX * 2, startY, resx * 2, resy), bitmapArray, 0, resx * resy * 2);
            uvSheetmap.SetData<Vector4>(0, new Rectangle(startX, startY, resx, resy), sheetArray, 0, resx * resy);

        }

        /// <summary>
        /// Recreates everything sized to the cosm and fills both lookup textures for every tile. It
        /// creates the damage targets and points the particle system's signature camera at them,
        /// then writes two UV corners and a plain (tileSheet, 1, 1, 1) texel per tile. Init calls
        /// it before the first Update, which updateUV2 relies on.
        /// </summary>
        public void buildUV2()
        {
            //damage RenderTargets
            if (damageRTa != null)
            {
                // The damage targets are always created as a pair, so one null check covers both.
                damageRTa.Dispose();
                damageRTb.Dispose();
            }

            damageRTa = new RenderTarget2D(SCREEN_MANAGER.Device, PROCESS_REGISTER.currentCosm.width * damageRTupscale, PROCESS_REGISTER.currentCosm.height * damageRTupscale, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            damageRTb = new RenderTarget2D(SCREEN_MANAGER.Device, PROCESS_REGISTER.currentCosm.width * damageRTupscale, PROCESS_REGISTER.currentCosm.height * damageRTupscale, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);

            // The same camera-height formula as in Update, applied to the damage target's height,
            // so the whole upscaled cosm fills the signature camera's view.
            float fungus = ((float)(1.0 / System.Math.Tan(Math.PI/8.0)))*((PROCESS_REGISTER.currentCosm.height * damageRTupscale / 2));
            Vector3 mouseCenterPos = new Vector3(PROCESS_REGISTER.currentCosm.width * damageRTupscale / 2, PROCESS_REGISTER.currentCosm.height * damageRTupscale / 2, 0);

            Matrix lookat = Matrix.CreateLookAt(new Vector3(mouseCenterPos.X, mouseCenterPos.Y, fungus), mouseCenterPos, Vector3.Up);

            float aspectRatio = (float)(PROCESS_REGISTER.currentCosm.width * damageRTupscale) / (float)(PROCESS_REGISTER.currentCosm.height * damageRTupscale);
            Matrix perspec = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45), aspectRatio, 1.0f, 40000.0f);
            // The signature particles drawn by PARTICLE.drawSig in Draw use this camera, which is
            // fixed to the damage target rather than to the screen.
            PARTICLE.setSigCamera(lookat, perspec);

            // Old lookup textures are freed before new ones replace them.
            if (uvLUTmap != null)
            {
                uvLUTmap.Dispose();
            }
            if (uvSheetmap != null)
            {
                uvSheetmap.Dispose();
            }

            // Vector2 and Vector4 float formats keep the UVs and sheet numbers unquantised.
            uvLUTmap = new Texture2D(SCREEN_MANAGER.Device, PROCESS_REGISTER.currentCosm.width * 2, PROCESS_REGISTER.currentCosm.height, false, SurfaceFormat.Vector2);
            uvSheetmap = new Texture2D(SCREEN_MANAGER.Device, PROCESS_REGISTER.currentCosm.width, PROCESS_REGISTER.currentCosm.height, false, SurfaceFormat.Vector4);

            // The arrays are sized for the full cosm so that they also serve as staging for
            // updateUV2's smaller windows.
            bitmapArray = new Vector2[PROCESS_REGISTER.currentCosm.width * PROCESS_REGISTER.currentCosm.height * 2];
            sheetArray = new Vector4[PROCESS_REGISTER.currentCosm.width * PROCESS_REGISTER.currentCosm.height];

            // j is the linear tile index, so tile j's UVs go to bitmapArray[2j] and [2j + 1],
            // matching the texture's row-major layout.
            for (int j = 0; j < PROCESS_REGISTER.currentCosm.width * PROCESS_REGISTER.currentCosm.height; ++j)
            {
                ModTile tile = PROCESS_REGISTER.currentCosm.tiles[j];

                if (tile.tileSheet >= 0)
                {
                    // Uses the same eight-case UV encoding as updateUV2, so the full build and the
                    // partial refresh produce identical values for unchanged tiles.
                    switch (tile.rotation)
                    {
                        case (0):
                            {
                                bitmapArray[j * 2] = new Vector2((tile.artSource.Left + 0.5f) / 2048f, (tile.artSource.Top + 0.5f) / 2048f);
                                bitmapArray[j * 2 + 1] = new Vector2((tile.artSource.Right + 0.5f) / 2048f, (tile.artSource.Bottom + 0.5f) / 2048f);
                                break;
                            }
                        case (1):
                            {
                                bitmapArray[j * 2] = new Vector2((tile.artSource.Left + 0.5f) / 2048f, -(tile.artSource.Bottom - 0.5f) / 2048f);
                                bitmapArray[j * 2 + 1] = new Vector2((tile.artSource.Right + 0.5f) / 2048f, -(tile.artSource.Top - 0.5f) / 2048f);
                                break;
                            }
                        case (2):
                            {
                                bitmapArray[j * 2] = new Vector2((tile.artSource.Right - 0.5f) / 2048f, (tile.artSource.Bottom - 0.5f) / 2048f);
                                bitmapArray[j * 2 + 1] = new Vector2((tile.artSource.Left - 0.5f) / 2048f, (tile.artSource.Top - 0.5f) / 2048f);
                                break;
                            }
                        case (3):
                            {
                                bitmapArray[j * 2] = new Vector2((tile.artSource.Right - 0.5f) / 2048f, -(tile.artSource.Top + 0.5f) / 2048f);
                                bitmapArray[j * 2 + 1] = new Vector2((tile.artSource.Left - 0.5f) / 2048f, -(tile.artSource.Bottom + 0.5f) / 2048f);
                                break;
                            }
                        case (4):
                            {
                                bitmapArray[j * 2] = new Vector2((tile.artSource.Right - 0.5f) / 2048f, (tile.artSource.Top + 0.5f) / 2048f);
                                bitmapArray[j * 2 + 1] = new Vector2((tile.artSource.Left - 0.5f) / 2048f, (tile.artSource.Bottom + 0.5f) / 2048f);
                                break;
                            }
                        case (5):
                            {
                                bitmapArray[j * 2] = new Vector2((tile.artSource.Left + 0.5f) / 2048f, (tile.artSource.Bottom - 0.5f) / 2048f);
                                bitmapArray[j * 2 + 1] = new Vector2((tile.artSource.Right + 0.5f) / 2048f, (tile.artSource.Top - 0.5f) / 2048f);
                                break;
                            }
                        case (6):
                            {
                                bitmapArray[j * 2] = new Vector2((tile.artSource.Left + 0.5f) / 2048f, -(tile.artSource.Top + 0.5f) / 2048f);
                                bitmapArray[j * 2 + 1] = new Vector2((tile.artSource.Right + 0.5f) / 2048f, -(tile.artSource.Bottom + 0.5f) / 2048f);
                                break;
                            }
                        case (7):
                            {
                                bitmapArray[j * 2] = new Vector2((tile.artSource.Right - 0.5f) / 2048f, -(tile.artSource.Bottom - 0.5f) / 2048f);
                                bitmapArray[j * 2 + 1] = new Vector2((tile.artSource.Left - 0.5f) / 2048f, -(tile.artSource.Top - 0.5f) / 2048f);
                                break;
                            }
                    }
                    // The full build leaves y and z at 1. Glow, charge and air values appear only
                    // after updateUV2 has refreshed a tile.
                    sheetArray[j] = new Vector4(tile.tileSheet, 1, 1, 1);
                }
                else
                {
                    // Tiles with no sheet get zero UVs, as in updateUV2.
                    bitmapArray[j * 2] = new Vector2(0, 0);
                    bitmapArray[j * 2 + 1] = new Vector2(0, 0);
                    sheetArray[j] = new Vector4(tile.tileSheet, 1, 1, 1);
                }
            }

            // Full uploads. The array lengths equal the texture sizes in texels.
            uvLUTmap.SetData<Vector2>(bitmapArray);
            uvSheetmap.SetData<Vector4>(sheetArray);
        }

        /// <summary>
        /// Composites the underlay into the current render target (underRT when called from Draw).
        /// It runs an underlay pass, then an extra caves pass for stations, then the interior
        /// combine pass. The combine pass reads the blurred occlusion (occlusionRTb), the damage
        /// result (damageRTb), the blurred and full light targets and the emission target, so Draw
        /// must have filled all of them first.
        /// </summary>
        private void drawUnderlay(SpriteBatch batch)
        {
            // Every pass draws a rectangle of uvLUTmap.Width * 8 by uvLUTmap.Height * 16, which is
            // 16 pixels per tile on both axes.
            SCREEN_MANAGER.UVlut.CurrentTechnique = SCREEN_MANAGER.uvLUTMapUnderlay;

            SCREEN_MANAGER.uvlutTex2.SetValue(damageRTb);
            SCREEN_MANAGER.uvlutTex3.SetValue(PLAYER.currentShip.bot); //dunno a good general tilesheet just yet, use the bot
            SCREEN_MANAGER.uvlutTex4.SetValue(SCREEN_MANAGER.GameArt[111]); //sig color map
            SCREEN_MANAGER.uvlutTex5.SetValue(SCREEN_MANAGER.GameArt[112]); //displacement map
            SCREEN_MANAGER.uvlutTex6.SetValue(lightRTa);

            // Sampler slots are set separately for each pass, because each technique reads its
            // textures from different slots.
            SCREEN_MANAGER.Device.SamplerStates[1] = SamplerState.LinearClamp;
            SCREEN_MANAGER.Device.SamplerStates[2] = SamplerState.PointClamp;
            SCREEN_MANAGER.Device.SamplerStates[4] = SamplerState.LinearWrap;


            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, null, SCREEN_MANAGER.UVlut);
            batch.Draw(SCREEN_MANAGER.TextureTiles[1], new Rectangle(0, 0, uvLUTmap.Width * 8, uvLUTmap.Height * 16), Color.White);
            batch.End();

            // Stations run the caves technique over the damage result before combining, and use
            // the station variant of the combine technique.
            if (PROCESS_REGISTER.currentCosm.isStation)
            {
                SCREEN_MANAGER.UVlut.CurrentTechnique = SCREEN_MANAGER.uvLUTCaves;
                SCREEN_MANAGER.uvlutTex2.SetValue(damageRTb);
                SCREEN_MANAGER.uvlutTex3.SetValue(SCREEN_MANAGER.TextureTiles[0]);
                SCREEN_MANAGER.uvlutTex4.SetValue(SCREEN_MANAGER.TextureTiles[3]);
                SCREEN_MANAGER.uvlutTex5.SetValue(lightRTa);
                SCREEN_MANAGER.uvlutTex6.SetValue(lightRT);
                
                
                SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearWrap;
                SCREEN_MANAGER.Device.SamplerStates[1] = SamplerState.LinearWrap;
                SCREEN_MANAGER.Device.SamplerStates[2] = SamplerState.LinearWrap;
                SCREEN_MANAGER.Device.SamplerStates[3] = SamplerState.LinearWrap;
                

                batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.LinearWrap, DepthStencilState.None, null, SCREEN_MANAGER.UVlut);
                batch.Draw(damageRTa, new Rectangle(0, 0, uvLUTmap.Width * 8, uvLUTmap.Height * 16), Color.White);
                batch.End();
                SCREEN_MANAGER.UVlut.CurrentTechnique = SCREEN_MANAGER.uvLUTCombineStationInterior;
            }
            else
            {
                SCREEN_MANAGER.UVlut.CurrentTechnique = SCREEN_MANAGER.uvLUTCombineInterior;
            }
            // Slots 0 to 2 are reset here because the station branch above changes them.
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

            // tempRT, which holds the damage-applied tile image from Draw, is the texture fed to
            // the combine pass.
            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, null, SCREEN_MANAGER.UVlut);
            batch.Draw(tempRT, new Rectangle(0, 0, uvLUTmap.Width * 8, uvLUTmap.Height * 16), Color.White);
            batch.End();
        }

        /// <summary>
        /// Renders the tile map through the lookup shader. The shader reads each tile's UV corners
        /// from uvLUTmap and its sheet data from the uvSheetmap being drawn, and picks art from the
        /// bound tile sheets. Draw calls it with topRT, lightRT and emissionRT bound together, so
        /// one draw fills all three.
        /// </summary>
        private void drawUVLut(SpriteBatch batch)
        {
            //to account for the drawing of the canvas into a larger one
            SCREEN_MANAGER.uvlutTargetWidth.SetValue(uvLUTmap.Width * 8);
            SCREEN_MANAGER.uvlutTargetHeight.SetValue(uvLUTmap.Height * 16);

            // The target size is sent so the shader can map the stretched output back onto texels.
            // For a 64x40 cosm, uvLUTmap is 128x40 and the output is 1024x640.
            SCREEN_MANAGER.UVlut.CurrentTechnique = SCREEN_MANAGER.uvLUTMapInterior;

            SCREEN_MANAGER.uvlutSheetID1.SetValue(new Vector4(0, 1, 2, -1));
            SCREEN_MANAGER.uvlutSheetID2.SetValue(new Vector4(-3, -4, -5, 0));

            // The UV lookup goes in its own parameter, separate from the numbered texture slots.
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

            // Point sampling keeps each tile's sheet texel from blending with its neighbours when
            // stretched 16 times.
            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, null, SCREEN_MANAGER.UVlut);
            batch.Draw(uvSheetmap, new Rectangle(0, 0, uvLUTmap.Width * 8, uvLUTmap.Height * 16), Color.White);
            batch.End();

        }

        private bool isinBounds(int i)
        {
            if (i < 0 || i > PLAYER.currentShip.botD.Length - 1)
            {
                return false; 
            }
            return true;
        }

        /// <summary>
        /// Saves every room's route points as the default routes for the current design (botD), and
        /// does nothing without a current game. Rooms are flattened in engineeringRooms order into
        /// one list, the same order in which getRoute and setRoutes number routes.
        /// </summary>
        private void saveLastRouteInfo()
        {
            if (PLAYER.currentGame != null)
            {
                List<List<Point>[]> newList = new List<List<Point>[]>();
                foreach (EngineeringRoom eng in PROCESS_REGISTER.currentCosm.engineeringRooms)
                {
                    // A room whose routes were never edited keeps its routeCount slots, empty, so
                    // the reader, which takes routeCount entries per room, gives later rooms their own.
                    if (eng.pointLists == null)
                    {
                        for (int k = 0; k < eng.routeCount; k++)
                            newList.Add(new List<Point>[3] { new List<Point>(), new List<Point>(), new List<Point>() });
                        continue;
                    }
                    // Edited rooms add whatever slots their pointLists holds, including the empty
                    // placeholders that setRoutes added for earlier unedited routes.
                    foreach (List<Point>[] store in eng.pointLists)
                    {
                        newList.Add(store);
                    }
                }
                PLAYER.currentGame.storeLastRoutes(PLAYER.currentShip.botD, newList);
                SCREEN_MANAGER.alerts.Enqueue("Default power routes saved");
            }
        }

        /// <summary>
        /// Clears the route state so that the next Init starts from route 1 with fresh lists,
        /// rather than from stale references to the last ship's modules.
        /// </summary>
        public override void Shutdown()
        {
            routeCount = 1;
            selectedRoute = 0;
            sources = null;
            destinations = null;
            disabled = null;

            base.Shutdown();
        }

        /// <summary>
        /// Renders one frame. The order of passes is fixed. First the damage prepass and its blur,
        /// plus a normal pass for stations. Then signature particles, the tile pass into three
        /// targets, the damage-application pass into tempRT and occlusionRT, and the occlusion and
        /// light blurs. Then light particles, the underlay composite into underRT and
        /// post-processing to the screen. Last come the route overlays, legend, selectors and
        /// buttons in screen space.
        /// </summary>
        public override void Draw (GameTime gameTime, SpriteBatch batch)
		{

            // Kernel values set here are read by the prepass techniques below, and the B set
            // differs for stations and ships.
            SCREEN_MANAGER.gaussWeights.SetValue(INTERIOR_RENDER.prepassKernel[0]);
            SCREEN_MANAGER.gaussOffsets.SetValue(INTERIOR_RENDER.prepassKernel[1]);
            SCREEN_MANAGER.gaussSampleCount.SetValue(INTERIOR_RENDER.prepassKernel[0].Length);
            SCREEN_MANAGER.gaussViewport.SetValue(new Vector2(damageRTa.Width, damageRTa.Height)); //read: difference between pixel and UV space


            // Stations filter the ship bitmap through the cave filter. Ships use the shield
            // prepass technique. Both write damageRTb at the damage resolution.
            if (PROCESS_REGISTER.currentCosm.isStation)
            {
                SCREEN_MANAGER.gaussWeightsB.SetValue(INTERIOR_RENDER.caveKernel[0]);
                SCREEN_MANAGER.gaussOffsetsB.SetValue(INTERIOR_RENDER.caveKernel[1]);
                SCREEN_MANAGER.gaussSampleCountB.SetValue(INTERIOR_RENDER.caveKernel[0].Length);

                SCREEN_MANAGER.Device.SetRenderTarget(damageRTb);
                SCREEN_MANAGER.Device.Clear(clearColor);
                SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.PointClamp;
                batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, DepthStencilState.None, null, SCREEN_MANAGER.caveFilter);
                batch.Draw(PLAYER.currentShip.bot, new Rectangle(0, 0, damageRTa.Width, damageRTa.Height), Color.White);
                batch.End();
            }
            else
            {
                SCREEN_MANAGER.gaussWeightsB.SetValue(INTERIOR_RENDER.prepassKernelB[0]);
                SCREEN_MANAGER.gaussOffsetsB.SetValue(INTERIOR_RENDER.prepassKernelB[1]);
                SCREEN_MANAGER.gaussSampleCountB.SetValue(INTERIOR_RENDER.prepassKernelB[0].Length);

                SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.prepassShields;

                SCREEN_MANAGER.Device.SetRenderTarget(damageRTb);
                SCREEN_MANAGER.Device.Clear(transparentBlack);
                SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.PointClamp;
                batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, DepthStencilState.None, null, SCREEN_MANAGER.linearGauss);
                batch.Draw(PLAYER.currentShip.bot, new Rectangle(0, 0, damageRTa.Width, damageRTa.Height), Color.White);
                batch.End();
            }

            // Separable blur of the prepass: horizontal from damageRTb into damageRTa, then
            // vertical back into damageRTb, leaving the result where later passes read it.
            SCREEN_MANAGER.Device.SetRenderTarget(damageRTa);
            SCREEN_MANAGER.Device.Clear(transparentBlack);
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
            SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.gaussHorizontalPass;
            
            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, SCREEN_MANAGER.linearGauss);
            batch.Draw(damageRTb, new Rectangle(0, 0, damageRTa.Width, damageRTa.Height), Color.White);
            batch.End();

            SCREEN_MANAGER.Device.SetRenderTarget(damageRTb);
            SCREEN_MANAGER.Device.Clear(transparentBlack);
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
            SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.gaussVerticalPass;

            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, SCREEN_MANAGER.linearGauss);
            batch.Draw(damageRTa, new Rectangle(0, 0, damageRTb.Width, damageRTb.Height), Color.White);
            batch.End();
            // Stations derive an extra pass from the blurred result into damageRTa, using the
            // target size to step between pixels.
            if (PROCESS_REGISTER.currentCosm.isStation)
            {
                SCREEN_MANAGER.Device.SetRenderTarget(damageRTa);
                SCREEN_MANAGER.Device.Clear(transparentBlack);
                SCREEN_MANAGER.linearGauss.Parameters["size"].SetValue(new Vector2(damageRTb.Width, damageRTb.Height));
                SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
                SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.normalPass;

                batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, SCREEN_MANAGER.linearGauss);
                batch.Draw(damageRTb, new Rectangle(0, 0, damageRTb.Width, damageRTb.Height), Color.White);
                batch.End();
            }

            PARTICLE.drawSig();
            // These three targets are bound together so that drawUVLut writes colour, light and
            // emission in one pass. Clearing them once clears all three.
            SCREEN_MANAGER.Device.SetRenderTargets(topRT, lightRT, emissionRT);
            SCREEN_MANAGER.Device.Clear(transparentBlack);

            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicPixelNO;
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.Default, RasterizerState.CullNone, SCREEN_MANAGER.spriteBasic);
            //Draw Nothing
            drawLocation = Vector2.Zero;
            drawLocation = Vector2.Zero;

            drawLocation.Y -= tileHeight;

            batch.End();

            drawUVLut(batch);

            // The damage pass reads topRT and writes the damaged image into tempRT and the
            // occlusion mask into occlusionRT in one draw.
            SCREEN_MANAGER.Device.SetRenderTargets(tempRT, occlusionRT);
            SCREEN_MANAGER.Device.Clear(new Color(0f, 0f, 0f, 0f));

            //damage calc
            SCREEN_MANAGER.UVlut.CurrentTechnique = SCREEN_MANAGER.uvLUTApplyDamage;

            SCREEN_MANAGER.Device.SamplerStates[1] = SamplerState.LinearWrap;
            SCREEN_MANAGER.Device.SamplerStates[2] = SamplerState.PointClamp;
            SCREEN_MANAGER.Device.SamplerStates[3] = SamplerState.LinearClamp;
            SCREEN_MANAGER.Device.SamplerStates[4] = SamplerState.PointClamp;

            SCREEN_MANAGER.uvlutTex2.SetValue(SCREEN_MANAGER.GameArt[111]);
            SCREEN_MANAGER.uvlutTex3.SetValue(PLAYER.currentShip.bot);
            SCREEN_MANAGER.uvlutTex4.SetValue(damageRTb);
            SCREEN_MANAGER.uvlutTex5.SetValue(uvSheetmap);
            SCREEN_MANAGER.uvlutTime.SetValue(currentTime);

            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, null, SCREEN_MANAGER.UVlut);
            batch.Draw(topRT, new Rectangle(0, 0, uvLUTmap.Width * 8, uvLUTmap.Height * 16), Color.White);
            batch.End();

            // Both blurs must finish before drawUnderlay, which samples occlusionRTb and lightRTa.
            blurRTalpha(occlusionRT, INTERIOR_RENDER.occlusionKernel, batch);
            blurLight( INTERIOR_RENDER.lightKernel, batch);

            // Particles from set 3 are added to the full-size lightRT after its blurred copy has
            // been made, so they appear only in the unblurred light.
            SCREEN_MANAGER.Device.SetRenderTarget(lightRT);
            PARTICLE.drawSet(3);

            // underRT is cleared to a dark grey before the underlay is composited into it.
            SCREEN_MANAGER.Device.SetRenderTarget(underRT);
            SCREEN_MANAGER.Device.Clear(new Color(10,12,12));

            drawUnderlay(batch);

            SCREEN_MANAGER.spriteBasicIntensity.SetValue(1f);
            // Post-processing presents underRT. The overlays below are drawn afterwards, so they
            // are not affected by the interior effects.
            SCREEN_MANAGER.postProcessing.DrawInterior(underRT, null);


            // A plain sprite batch in screen pixels. The route overlays, stat bar, legend,
            // selectors and buttons all share it.
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullCounterClockwise, null);

            // Each tile of each module in a list gets one 16x16 square at alpha 64: blue for
            // sources, then green for destinations, then red for disabled.
            Rectangle fullTile = new Rectangle(0, 0, 16, 16);
            Color overlayColor = new Color(0,0,255,64);
            foreach (Module m in sources)
            {
                foreach (ModTile tile in m.tiles)
                {
                    // ModTile.X holds the tile's linear index, which is split into column and row
                    // by the design width. For example, with width 64, index 130 becomes (2, 2),
                    // then pixel (32, 32), and subtracting cameraPos gives its screen position.
                    drawLocation.X = (tile.X % designWidth);
                    drawLocation.Y = (tile.X / designWidth);
                    drawLocation *= 16;
                    drawLocation -= cameraPos;
                    batch.Draw(SCREEN_MANAGER.white, drawLocation, fullTile, overlayColor);
                }
            }

            overlayColor = new Color(0, 255, 0, 64);
            foreach (Module m in destinations)
            {
                foreach (ModTile tile in m.tiles)
                {
                    drawLocation.X = (tile.X % designWidth);
                    drawLocation.Y = (tile.X / designWidth);
                    drawLocation *= 16;
                    drawLocation -= cameraPos;
                    batch.Draw(SCREEN_MANAGER.white, drawLocation, fullTile, overlayColor);
                }
            }
            overlayColor = new Color(255, 0, 0, 64);
            foreach (Module m in disabled)
            {
                foreach (ModTile tile in m.tiles)
                {
                    drawLocation.X = (tile.X % designWidth);
                    drawLocation.Y = (tile.X / designWidth);
                    drawLocation *= 16;
                    drawLocation -= cameraPos;
                    batch.Draw(SCREEN_MANAGER.white, drawLocation, fullTile, overlayColor);
                }
            }
            statBar.draw(batch);
            

            //route display
            batch.DrawString(SCREEN_MANAGER.MedFont, "Select your route", explainPos, CONFIG.textColorBlue);
            // The legend colours match the overlay colours used above.
            batch.DrawString(SCREEN_MANAGER.MedFont, "Green=Destination", keyGreen, Color.Green);
            batch.DrawString(SCREEN_MANAGER.MedFont, "Blue=Source", keyBlue, Color.Blue);
            batch.DrawString(SCREEN_MANAGER.MedFont, "Red=Disabled", keyRed, Color.Red);

            // The cap of 8 matches the eight frames in selectorSource, so routes beyond the eighth
            // have no selector drawn.
            for (int i = 0; i < routeCount && i < 8; ++i)
            {
                // Each selector is drawn as a dark backing square first, then its frame from
                // MenuArt[258] on top.
                batch.Draw(SCREEN_MANAGER.white, routeSelectors[i], selectorSource[i], new Color(20,20,20,255));
                // selectedRoute is one-based, so the selected route's selector is index
                // selectedRoute - 1 and is drawn at full brightness. The others are greyed.
                if (i + 1 == selectedRoute)
                {
                    batch.Draw(SCREEN_MANAGER.MenuArt[258], routeSelectors[i], selectorSource[i], Color.White);
                }
                else
                {
                    batch.Draw(SCREEN_MANAGER.MenuArt[258], routeSelectors[i], selectorSource[i], Color.Gray);
                }
            }
            // The buttons are drawn last so they sit on top of the overlays.
            foreach (Clickable c in buttons)
            {
                c.Draw(batch);
            }


            batch.End();
            base.Draw (gameTime, batch);
		}


    }
}
