/*
 * Runs the zoomable galaxy map screen: it pans and zooms a perspective camera over a plane of
 * 256-unit grid cells, picks the cell under the mouse, and draws biome art, ships, gates,
 * waypoints and a trade panel. Cell regions are built through two concurrent queues: the main
 * thread enqueues them in toGenerate, asyncUpdate prepares them, and finishAsync moves them into
 * syncRegions and turns waiting cells into biome icons. Each icon batch is loaded once through
 * iconsToLoad. Init must run before Update and Draw, because it creates every list and queue.
 * Sector-space positions are divided by 781.25 to become map units, so one 256-unit cell spans
 * 200000 sector units.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using WaywardExtensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Concurrent;
using System.Linq;

namespace CoOpSpRpG
{
    public class UNavigationRev2 : Screen
    {
        /// <summary>
        /// Upper limit for the zoom target scrollSpot when the wheel zooms out.
        /// </summary>
        const float maxmaxZoom = 1280000f;
        /// <summary>
        /// Boundary between the two map modes: at or below this height the map is built cell by
        /// cell and sprites are drawn; above it whole regions are drawn as render targets and the
        /// sprite layer is skipped.
        /// </summary>
        const float maxZoom = 64000f;
        /// <summary>
        /// Nearest camera height, used as the starting height and as the lower clamp for
        /// scrollSpot.
        /// </summary>
        const float minZoom = 700f;
        /// <summary>
        /// Wheel sensitivity. It is multiplied by (scrollSpot + 500), so each wheel step moves the
        /// zoom target by an amount proportional to the current height.
        /// </summary>
        const float scrollFactor = .00065f;

        /// <summary>
        /// Static sprite origins, in pixels of the icon sheet, that center the various map icons on
        /// their world positions.
        /// </summary>
        public static Vector2 iconOffset = new Vector2(12.5f, 21.5f);
        public static Vector2 icon2Offset = new Vector2(28f, 28f);
        public static Vector2 icon3Offset = new Vector2(28f, 28f);
        public static Vector2 cargoOffset = new Vector2(21f, 21f);
        public static Vector2 iconHomeffset = new Vector2(17f, 17f);
        public static Vector2 iconEconOffset = new Vector2(32f, 32f);
        KeyboardState oldState;
        RenderTarget2D baseRT;
        RenderTarget2D occlusionRT;
        Keys[] oldKeys;
        MouseState oldMouse;
        /// <summary>
        /// Sprite scale that follows the camera height, so map icons keep a steady size on screen
        /// while zooming in. It stops growing at 1.2.
        /// </summary>
        float constantScale;
        /// <summary>
        /// A second height-based scale used for signature pings. It grows until it reaches 16.
        /// </summary>
        float constantScale2;
        List<Point> garbagep;
        bool tooltipsReady;
        /// <summary>
        /// Main-thread-to-worker handoff: regions waiting for prepare(). asyncUpdate drains it.
        /// </summary>
        ConcurrentQueue<GridRegion> toGenerate;
        /// <summary>
        /// Worker-to-main-thread handoff: prepared regions that finishAsync has not yet moved into
        /// syncRegions.
        /// </summary>
        ConcurrentQueue<GridRegion> generated;
        /// <summary>
        /// Prepared regions owned by the main thread, which can be queried for biome keys. When
        /// zoomed far out they are moved to drawableRegions, and moved back on the return to near
        /// zoom.
        /// </summary>
        List<GridRegion> syncRegions;
        /// <summary>
        /// Regions created and queued but not yet prepared. requestGrid checks this list so that a
        /// region is never queued twice while pending.
        /// </summary>
        List<GridRegion> asyncRegions;
        /// <summary>
        /// Regions that were converted with makeDrawable for the far-zoom pass, where each one is
        /// drawn as a single 256-unit quad.
        /// </summary>
        List<GridRegion> drawableRegions;
        /// <summary>
        /// Region locations already present or requested in far-zoom mode, which stops the same
        /// region from being created again on each frame.
        /// </summary>
        List<Point> regionDrawList;
        /// <summary>
        /// Cells whose region is already prepared. insertIcons turns them into biome icons after
        /// the pan logic has run.
        /// </summary>
        Queue<Point> neededGrids;
        /// <summary>
        /// Cells whose region is still being prepared. finishAsync clears them out as their region
        /// arrives.
        /// </summary>
        List<Point> waitingGrids;
        /// <summary>
        /// Icon batches waiting for asyncUpdate to load their content. Each batch is enqueued only
        /// once, when insertKey first registers it.
        /// </summary>
        ConcurrentQueue<WaywardExtensions.IconBatch> iconsToLoad;
        /// <summary>
        /// Every icon batch that has received drawables. The three lists below split the same
        /// batches by the techniques they declare, and a batch can sit in more than one of them.
        /// </summary>
        List<WaywardExtensions.IconBatch> iconBatches;
        List<WaywardExtensions.IconBatch> maskedTiled;
        List<WaywardExtensions.IconBatch> scaleFit;
        List<WaywardExtensions.IconBatch> drawnSimple;
        Color textColor= new Color(157, 208, 213, 255);
        Color biomeKey;
        bool cameraLerpd;
        Vector3 lerpStart;
        Vector3 lerpEnd;
        /// <summary>
        /// Length and progress, in seconds, of a scripted camera glide from lerpStart to lerpEnd.
        /// </summary>
        float lerpDuration = 0f;
        float lerpPhase = 0f;
        Vector2 mouseOrigin;
        Rectangle mouseSource;
        public bool alive;
        Vector3 cameraPos;
        Vector3 cameraTarget;
        Vector3 mouse3pos;
        Matrix view;
        Matrix project;
        Matrix localView;
        Matrix localProject;
        Vector2 mouseSectorPos;
        Vector2 mouseScreenPos;
        Vector2 mousePos;
        Point hoverGrid;
        /// <summary>
        /// Target height that the camera eases toward. scrollRate is the constant speed set at the
        /// moment the target changes.
        /// </summary>
        float scrollSpot;
        float scrollRate;
        /// <summary>
        /// The block of cells currently requested, in cell coordinates. At near zoom it has a fixed
        /// size and slides with the camera; at far zoom it grows with the camera height.
        /// </summary>
        Rectangle viewableArea;
        float aspectRatio;
        QuadBatch quadBatch;
        SectorBatch sectorBatch;
        int screenHeight;
        int screenWidth;
        MouseAction mouseClickState;
        Rectangle clickPos;
        /// <summary>
        /// The z = 0 plane that the mouse ray is intersected with to find the map point under the
        /// cursor.
        /// </summary>
        Plane shipPlane;
        EconomyNode hoverNode;
        EconomyNode selectNode;
        /// <summary>
        /// Cell under the cursor found by rounding. It is used for biome tooltips, annotations and
        /// openMP gate checks. hoverGrid uses an offset floor instead.
        /// </summary>
        Point hoverNoise = Point.Zero;

        List<GuiElement> baseCanvas;

        // hover tooltip
        bool warpHover;
        Vector2 warpSpot;
        bool nearGateHint;
        Vector2 nearGateHintSpot;
        Vector2 hoverListStartOffset = new Vector2(0f, 22f);
        Vector2 hoverListStepDistance = new Vector2(0f, 20f);
        Vector2 hoverListTextSpot = new Vector2(8f, 0f);
        Vector2 hoverListBarSpot = new Vector2(6f, 20f);
        Vector2 hoverNameTextSpot = new Vector2(10f, -10f);
        Rectangle hoverBarSource;
        Rectangle hoverBackgroundSource;
        Vector2 hoverBackgroundStart;
        int hoverBaseHeight = 24;
        int hoverHeightAdd = 20;

        //highlights
        Rectangle artSourceHL = Rectangle.Empty;
        bool highlight;
        /// <summary>
        /// Brightness values for legend highlighting: matching icons rise toward 2.55 and all
        /// others fall toward 0.8. Both start at the neutral 1.85.
        /// </summary>
        float highlightPosPhase = 1.85f;
        float highlightNegPhase = 1.85f;

        /// <summary>
        /// Mouse-over callback for the legend buttons. It stores the hovered button's icon sheet
        /// rectangle so Draw can compare it with each point-of-interest icon's artSource.
        /// updateInput clears highlight on every frame before the GUI check, so the flag stays on
        /// only while a button is hovered.
        /// </summary>
        void setHighlight(AdvancedButton sender)
        {
            this.artSourceHL = sender.imageSource;
            this.highlight = true;
        }

        /// <summary>
        /// Moves both brightness values toward their highlight limits or back to neutral. Both take
        /// 0.35 s for the full swing: (2.55 - 1.85) / 2 and (1.85 - 0.8) / 3. Matching icons
        /// brighten and the rest dim in step.
        /// </summary>
        void updateHighlight(float elapsed)
        {
            if(highlight)
            {
                highlightPosPhase += elapsed * 2f;
                highlightNegPhase -= elapsed * 3f;
            }
            else
            {
                highlightPosPhase -= elapsed * 2f;
                highlightNegPhase += elapsed * 3f;
            }

            highlightPosPhase = MathHelper.Clamp(highlightPosPhase, 1.85f, 2.55f);
            highlightNegPhase = MathHelper.Clamp(highlightNegPhase, .8000001f, 1.85f);
        }

        //trade
        Vector2 selectedWidgetSpot;
        Vector2 selectedNameTextSpot = new Vector2(20f, -5f);
        Vector2 selectedIDTextSpot = new Vector2(20f, 35f);
        Vector2 selectedSellListStart = new Vector2(25f, 138f);
        Vector2 selectedBuyListStart = new Vector2(25f, 513f);
        /// <summary>
        /// Row height in the trade lists. Draw stops a list once the summed height passes 320, so
        /// 13 rows fit (13 × 24 = 312). This matches the 13 used when clamping the scroll offsets.
        /// </summary>
        int selectedItemHeightStep = 24;
        Vector2 selectedListItemName = new Vector2(0, -5f);
        Vector2 selectedListItemBar = new Vector2(138f, 0f);
        Vector2 selectedListItemQuantity = new Vector2(155f, -5);
        Vector2 selectedListItemPrice = new Vector2(245f, -5f);
        Rectangle selectedBarSource;

        Rectangle buyCollide;
        Rectangle sellCollide;
        /// <summary>
        /// Index of the first row shown in the sell and buy lists. They are changed by the mouse
        /// wheel over sellCollide and buyCollide.
        /// </summary>
        int sellListOffset;
        int buyListOffset;

        /// <summary>
        /// Flag of the gate hovered most recently. A gate fires EVENTS.hoveredOverGate on the first
        /// frame it is hovered and becomes warpable only on the frames after that.
        /// </summary>
        string lastHover;

        //icons
        Rectangle farmIcon;
        Rectangle shipyardIcon;
        Rectangle mineIcon;
        Rectangle tradeIcon;
        Rectangle refineryIcon;
        Rectangle factoryIcon;
        Rectangle homeIcon;
        Rectangle greenArrowIcon;
        List<Vector2> warpGates;
        List<POEIcon> otherIcons;

        int legendWidth = 200;
        int legendHeight = 568;

        /// <summary>
        /// Sets up icon sources, batches and the cursor sprite, then builds the legend. The screen
        /// size read here is read again in positionThings when Init runs.
        /// </summary>
        public UNavigationRev2(GraphicsDevice device, string name) : base(device, name)
        {
            factoryIcon = new Rectangle(0, 0, 64, 64);
            refineryIcon = new Rectangle(64, 0, 64, 64);
            tradeIcon = new Rectangle(128, 0, 64, 64);
            mineIcon = new Rectangle(192, 0, 64, 64);
            shipyardIcon = new Rectangle(256, 0, 64, 64);
            farmIcon = new Rectangle(320, 0, 64, 64);
            homeIcon = new Rectangle(384, 0, 64, 64);
            greenArrowIcon = new Rectangle(448, 0, 64, 64);

            viewableArea = new Rectangle();
            quadBatch = new QuadBatch(device);
            sectorBatch = new SectorBatch(device);

            mouseOrigin = new Vector2(34f, 17f);
            mouseSource = new Rectangle(0, 0, 68, 34);

            baseCanvas = new List<GuiElement>();

            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;

            CreateElements();
        }

        /// <summary>
        /// Builds the legend as the first canvas in baseCanvas, anchored 20 pixels from the
        /// bottom-left corner. resizeGui depends on it staying at index 0. Each button's source
        /// rectangle is the same icon rectangle the map uses, which is what lets setHighlight match
        /// legend entries to drawn icons.
        /// </summary>
        void CreateElements()
        {
            this.baseCanvas.Add(new Canvas("underlay", SCREEN_MANAGER.white, 20, screenHeight - legendHeight - 20, 0, 0, legendWidth, legendHeight, SortType.vertical));
            GuiElement state = this.baseCanvas.Last();

            state.AddAdvancedButton("Factory", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[225], new Rectangle(0, 0, 64, 64), 0, 0, this.legendWidth, 40, new AdvancedButton.MouseOverEvent(setHighlight), SCREEN_MANAGER.FF12);
            state.AddAdvancedButton("Processing", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[225], new Rectangle(64, 0, 64, 64), 0, 4, this.legendWidth, 40, new AdvancedButton.MouseOverEvent(setHighlight), SCREEN_MANAGER.FF12);
            state.AddAdvancedButton("Trade hub", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[225], new Rectangle(128, 0, 64, 64), 0, 4, this.legendWidth, 40, new AdvancedButton.MouseOverEvent(setHighlight), SCREEN_MANAGER.FF12);
            state.AddAdvancedButton("Mining", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[225], new Rectangle(192, 0, 64, 64), 0, 4, this.legendWidth, 40, new AdvancedButton.MouseOverEvent(setHighlight), SCREEN_MANAGER.FF12);
            state.AddAdvancedButton("Shipyard", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[225], new Rectangle(256, 0, 64, 64), 0, 4, this.legendWidth, 40, new AdvancedButton.MouseOverEvent(setHighlight), SCREEN_MANAGER.FF12);
            state.AddAdvancedButton("Farm", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[225], new Rectangle(320, 0, 64, 64), 0, 4, this.legendWidth, 40, new AdvancedButton.MouseOverEvent(setHighlight), SCREEN_MANAGER.FF12);
            state.AddAdvancedButton("Repair station", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[225], new Rectangle(832, 0, 64, 64), 0, 4, this.legendWidth, 40, new AdvancedButton.MouseOverEvent(setHighlight), SCREEN_MANAGER.FF12);
            state.AddAdvancedButton("Abandoned station", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[225], new Rectangle(704, 0, 64, 64), 0, 4, this.legendWidth, 40, new AdvancedButton.MouseOverEvent(setHighlight), SCREEN_MANAGER.FF12);
            state.AddAdvancedButton("Deactivated gate", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[225], new Rectangle(576, 0, 64, 64), 0, 4, this.legendWidth, 40, new AdvancedButton.MouseOverEvent(setHighlight), SCREEN_MANAGER.FF12);
            state.AddAdvancedButton("Active gate", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[225], new Rectangle(640, 0, 64, 64), 0, 4, this.legendWidth, 40, new AdvancedButton.MouseOverEvent(setHighlight), SCREEN_MANAGER.FF12);
            state.AddAdvancedButton("Home station", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[225], new Rectangle(384, 0, 64, 64), 0, 4, this.legendWidth, 40, new AdvancedButton.MouseOverEvent(setHighlight), SCREEN_MANAGER.FF12);
            state.AddAdvancedButton("Waypoint (right click)", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[225], new Rectangle(448, 0, 64, 64), 0, 4, this.legendWidth, 40, new AdvancedButton.MouseOverEvent(setHighlight), SCREEN_MANAGER.FF12);
            state.AddAdvancedButton("Point of interest", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[225], new Rectangle(768, 0, 64, 64), 0, 4, this.legendWidth, 40, new AdvancedButton.MouseOverEvent(setHighlight), SCREEN_MANAGER.FF12);
        }

        /// <summary>
        /// Resets all per-session state and creates the region and icon queues. Then it centres the
        /// camera on the player's cell at the nearest zoom and requests the starting area. It must
        /// run before Update or Draw.
        /// </summary>
        public override bool Init()
        {
            shipPlane = new Plane(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0));
            hoverNode = null;
            selectNode = null;
            iconsToLoad = new ConcurrentQueue<WaywardExtensions.IconBatch>();
            iconBatches = new List<WaywardExtensions.IconBatch>();
            maskedTiled = new List<WaywardExtensions.IconBatch>();
            scaleFit = new List<WaywardExtensions.IconBatch>();
            drawnSimple = new List<WaywardExtensions.IconBatch>();

            // Biome tooltips are built once for the lifetime of this object, even across repeated
            // Init calls.
            if(!tooltipsReady)
                BACKDROP.MakeBiomeTooltips();
            tooltipsReady = true;

            toGenerate = new ConcurrentQueue<GridRegion>();
            generated = new ConcurrentQueue<GridRegion>();
            syncRegions = new List<GridRegion>();
            asyncRegions = new List<GridRegion>();
            drawableRegions = new List<GridRegion>();
            regionDrawList = new List<Point>();
            garbagep = new List<Point>(256);
            neededGrids = new Queue<Point>(2048);
            waitingGrids = new List<Point>(2048);

            alive = true;

            // Cells are 256 map units wide, so the camera starts over the player's cell.
            cameraPos.X = PLAYER.currentShip.grid.X * 256;
            cameraPos.Y = PLAYER.currentShip.grid.Y * 256;
            cameraPos.Z = minZoom;
            scrollSpot = minZoom;
            // scrollSpot equals cameraPos.Z here, so the zoom rate starts at zero and the camera
            // does not drift.
            scrollRate = (scrollSpot - cameraPos.Z) * 2f;

            positionThings();

            // Stores this screen in PROCESS_REGISTER.mapScreen. asyncUpdate touches only
            // concurrent queues, so it can be driven from outside the Update/Draw path.
            PROCESS_REGISTER.mapScreen = this;

            //warp gates
            if(PLAYER.currentSession != null && PLAYER.currentSession.GetType() != typeof(BattleSessionSC))
                warpGates = CHARACTER_DATA.unlockedGates(1);
            else
            {
                warpGates = CHARACTER_DATA.unlockedGates(2);
                otherIcons = CHARACTER_DATA.getIcons();
            }

            // Offers a possible-gate hint when the player's cell lies within half a cell region of
            // the computed gate position. The hint is switched off again if an unlocked gate
            // already sits within 66 map units of that spot.
            if(PLAYER.currentSession != null && PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
            {
                nearGateHint = true;
                BattleSessionSC s = PLAYER.currentSession as BattleSessionSC;
                Point p = GridRegion.gatePosition(s.grid, .5f);
                if(Vector2.Distance(new Vector2(p.X, p.Y), new Vector2(s.grid.X, s.grid.Y)) < (GridRegion.cellSize / 2))
                {
                    Vector2 n = new Vector2(p.X * 256, p.Y * 256);
                    nearGateHintSpot = n;
                    foreach(Vector2 g in warpGates)
                    {
                        if(Vector2.Distance(g, n) < 66f)
                        {
                            nearGateHint = false;
                            break;
                        }
                    }
                }
            }

            return base.Init();
        }

        /// <summary>
        /// Recomputes everything that depends on the viewport: GUI placement, trade panel hit
        /// boxes, shader viewport values and the two render targets. It then requests every cell of
        /// the near-zoom view around cameraPos, so cameraPos must be set before it is called.
        /// </summary>
        void positionThings()
        {
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;

            resizeGui();
            // The trade panel hugs the right screen edge. The sell list hit box is 80 pixels below
            // its top, and the buy list box follows 20 pixels under the sell box.
            selectedWidgetSpot = new Vector2(screenWidth - SCREEN_MANAGER.MenuArt[221].Width, 40f);
            sellCollide = new Rectangle((int)selectedWidgetSpot.X + 2, (int)selectedWidgetSpot.Y + 80, 360, 375);
            buyCollide = new Rectangle((int)selectedWidgetSpot.X + 2,  sellCollide.Y + sellCollide.Height + 20, 360, 375);
            // These source rectangles start with zero width or height. Draw fills in the missing
            // size on each row to crop bars and stretch the tooltip background.
            hoverBarSource = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[217].Height);
            hoverBackgroundSource = new Rectangle(0, 0, SCREEN_MANAGER.MenuArt[219].Width, 0);
            hoverBackgroundStart = new Vector2(0, SCREEN_MANAGER.MenuArt[220].Height);
            selectedBarSource = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[222].Height);

            SCREEN_MANAGER.spriteBasic.Parameters["maskTex"].SetValue(SCREEN_MANAGER.GameArt[118]);
            SCREEN_MANAGER.mapEffects.Parameters["maskTex"].SetValue(SCREEN_MANAGER.GameArt[118]);

            // Draw binds these two screen-sized targets together: colour goes into a half-float
            // RGBA target and occlusion into a single half-float channel.
            baseRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.HalfVector4, DepthFormat.None);
            occlusionRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.HalfSingle, DepthFormat.None);
            Vector2 viewportV2 = new Vector2(screenWidth, screenHeight);
            SCREEN_MANAGER.spriteBasicViewport.SetValue(viewportV2);
            SCREEN_MANAGER.mapEffectViewport.SetValue(viewportV2);

            // With a zero-sized viewport the previous aspect ratio is kept. Before any valid size
            // it stays 0, which makes the view width only 2 cells.
            if(screenWidth > 0 && screenHeight > 0)
                aspectRatio = (float)screenWidth / (float)screenHeight;

            // The near-zoom view is sized for the maxZoom height with a 45° field: about 64000 /
            // 256 = 250 cells tall plus a margin of 2. The width is that height times the aspect
            // ratio plus 2, centred on the camera cell.
            viewableArea.Height = (int)(maxZoom * Math.Tan(((Math.PI / 4.0))) / (double)256) + 2;
            viewableArea.Width = (int)(viewableArea.Height * aspectRatio) + 2;
            viewableArea.X = (int)(cameraPos.X / 256 - viewableArea.Width / 2);
            viewableArea.Y = (int)(cameraPos.Y / 256 - viewableArea.Height / 2);

            //request starting area
            for(int dx = 0; dx < viewableArea.Height; dx++)
            {
                for(int dy = 0; dy < viewableArea.Width; dy++)
                {
                    Point p = new Point(dy + viewableArea.X, dx + viewableArea.Y);
                    requestGrid(p);
                }
            }
        }

        /// <summary>
        /// Stops icon loading and discards pending loads, then waits 100 ms so that work already
        /// running in asyncUpdate can finish. After that it disposes queued, prepared and drawable
        /// regions and unloads loaded icon batches. drawableRegions is set to null, so Init must
        /// run again before Update or Draw.
        /// </summary>
        public override void Shutdown()
        {
            SCREEN_MANAGER.debug1 = "";
            alive = false;
            WaywardExtensions.IconBatch batch;
            while(iconsToLoad.TryDequeue(out batch)) { }
            Thread.Sleep(100);

            GridRegion g;
            while(toGenerate.TryDequeue(out g))
                g.Dispose();
            while(generated.TryDequeue(out g))
                g.Dispose();
            foreach(GridRegion gr in drawableRegions)
                gr.Dispose();

            drawableRegions = null;
            foreach(WaywardExtensions.IconBatch i in iconBatches)
            {
                if(i.loaded)
                    i.unload();
            }
        }

        /// <summary>
        /// Does at most one region preparation and one icon-batch load per call, moving data only
        /// through the concurrent queues. Icon loading stops once alive is false, but queued
        /// regions are still prepared.
        /// </summary>
        public void asyncUpdate()
        {
            GridRegion g;
            if(toGenerate.TryDequeue(out g))
            {
                g.prepare();
                generated.Enqueue(g);
            }

            WaywardExtensions.IconBatch batch;
            if(alive && iconsToLoad.TryDequeue(out batch))
                batch.load(SCREEN_MANAGER.game.Services);
        }

        /// <summary>
        /// Takes every region prepared since the last frame and moves it from the pending list to
        /// syncRegions. Any waiting cell that falls in that region becomes a biome icon. Matched
        /// cells are collected in garbagep and removed after the loop, because waitingGrids cannot
        /// change while it is being enumerated.
        /// </summary>
        void finishAsync()
        {
            GridRegion g;
            while(generated.TryDequeue(out g))
            {
                asyncRegions.Remove(g);
                syncRegions.Add(g);

                foreach(Point p in waitingGrids)
                {
                    Point po = GridRegion.getRegionPoint(p);
                    if(g.location == po)
                    {
                        insertKey(g, p);
                        garbagep.Add(p);
                    }
                }

                foreach(Point p in garbagep)
                    waitingGrids.Remove(p);
                garbagep.Clear();
            }
        }

        /// <summary>
        /// Looks up the biome colour of cell p and the icon batch for that biome. If there is a
        /// batch, it adds one icon placed at the cell's map position. A hash-based value r gives
        /// the rotation, and its fractional part gives the depth: frac × -250 + 50, in the range
        /// (-200, 50]. For example, a fractional part of 0.4 puts the icon at z = -50. Cells with
        /// no batch for their biome get nothing.
        /// </summary>
        void insertKey(GridRegion g, Point p)
        {
            //determine biome
            Color key = g.getKey(p);
            WaywardExtensions.IconBatch batch = BACKDROP.getIcon(key);
            if(batch != null)
            {
                string technique = BACKDROP.getTechnique(key);
                WaywardExtensions.MapIcon icon = new WaywardExtensions.MapIcon();
                icon.techniqueName = technique;
                icon.region = new Rectangle(p.X, p.Y, 1, 1);

                float r = WaywardExtensions.NOISE.GetHashSudoRand(p);
                icon.position = new Vector3(p.X * 256, p.Y * 256, (r - (float)Math.Floor(r)) * -250f + 50f);
                icon.rotation = r;

                batch.addDrawable(icon);

                // The first time a not-yet-loaded batch appears, it is registered in each
                // technique list it supports and queued for asynchronous loading. Later cells only
                // add drawables to it.
                if(!batch.loaded && !iconBatches.Contains(batch))
                {
                    iconBatches.Add(batch);

                    if(batch.techniques.ContainsKey(WaywardExtensions.TechniqueType.tiled_masked))
                        maskedTiled.Add(batch);
                    if(batch.techniques.ContainsKey(WaywardExtensions.TechniqueType.draw_scaled_to_fit))
                        scaleFit.Add(batch);
                    if(batch.techniques.ContainsKey(WaywardExtensions.TechniqueType.draw_centered))
                        drawnSimple.Add(batch);

                    iconsToLoad.Enqueue(batch);
                }
            }
        }

        void neglectRegions()
        {
            foreach(GridRegion gr in syncRegions)
            {
                gr.neglect++;
                if(gr.neglect > 600)
                {
                    syncRegions.Remove(gr);
                    return;
                }
            }
        }

        /// <summary>
        /// Handles input only while the window is active and no dialogue is open. It steps the
        /// world and session when a session exists, and absorbs finished regions each frame. The
        /// screen closes itself once PLAYER.goInside is set by a key or a warp.
        /// </summary>
        public override void Update(float elapsed)
        {
            if(Game1.instance.IsActive && SCREEN_MANAGER.dialogue == null)
                updateInput(elapsed);
            if(PLAYER.currentSession != null)
            {
                PLAYER.currentWorld.update(elapsed);
                PLAYER.currentSession.update(elapsed);
            }

            finishAsync();

            if(PLAYER.goInside)
                SCREEN_MANAGER.pop_screen("Ship Navigation");
        }

        /// <summary>
        /// Keeps the legend 20 pixels above the bottom edge. It assumes the legend is the first
        /// canvas.
        /// </summary>
        void resizeGui()
        {
            this.baseCanvas.ElementAt(0).reposition(20, screenHeight - legendHeight - 20, false);
        }

        /// <summary>
        /// Classifies the mouse into one action stored in the mouseClickState field. Later checks
        /// override earlier ones: a right-button action beats any left-button state, and LeftShift
        /// turns a left click into shiftLeftClick. For example, left held and right just released
        /// gives rightClick.
        /// </summary>
        void updateMouseAction(MouseState currentMouse, MouseState lastMouse)
        {
            mouseClickState = MouseAction.none;

            if(currentMouse.LeftButton == ButtonState.Released)
                mouseClickState = MouseAction.leftRelease;
            if(currentMouse.LeftButton == ButtonState.Released &&
               lastMouse.LeftButton == ButtonState.Pressed)
                mouseClickState = MouseAction.leftClick;
            if(currentMouse.LeftButton == ButtonState.Pressed &&
               lastMouse.LeftButton == ButtonState.Pressed)
                mouseClickState = MouseAction.leftDrag;

            if(currentMouse.RightButton == ButtonState.Pressed &&
               lastMouse.RightButton == ButtonState.Pressed)
                mouseClickState = MouseAction.rightDrag;
            if(currentMouse.RightButton == ButtonState.Released &&
               lastMouse.RightButton == ButtonState.Pressed)
                mouseClickState = MouseAction.rightClick;

            if(currentMouse.LeftButton == ButtonState.Released &&
               lastMouse.LeftButton == ButtonState.Pressed)
            {
                KeyboardState keyState = Keyboard.GetState();

                if(keyState.IsKeyDown(Keys.LeftShift))
                    mouseClickState = MouseAction.shiftLeftClick;
            }
        }

        /// <summary>
        /// Runs once per active frame. The order is: GUI and legend highlight, keyboard panning and
        /// hotkeys, zoom easing, cell requests for the current zoom mode, camera matrices, mouse
        /// picking, hover and tooltip detection, then clicks. Previous key and mouse states are
        /// saved last, so every edge check in between compares against the prior frame.
        /// </summary>
        public void updateInput(float elapsed)
        {
            KeyboardState state = Keyboard.GetState();
            MouseState mouse = Mouse.GetState();
            clickPos = new Rectangle(mouse.X, mouse.Y, 1, 1);
            Keys[] pressed = state.GetPressedKeys();
            Rectangle mouseRec = new Rectangle(mouse.X, mouse.Y, 1, 1);
            updateMouseAction(mouse, oldMouse);

            highlight = false;

            mouseScreenPos.X = mouse.X;
            mouseScreenPos.Y = mouse.Y;

            // update mouseclick action
            MouseAction mouseClickState = MouseAction.none;

            if(mouse.LeftButton == ButtonState.Released)
                mouseClickState = MouseAction.leftRelease;
            if(mouse.LeftButton == ButtonState.Released &&
               oldMouse.LeftButton == ButtonState.Pressed)
                mouseClickState = MouseAction.leftClick;
            if(mouse.LeftButton == ButtonState.Pressed &&
               oldMouse.LeftButton == ButtonState.Pressed)
                mouseClickState = MouseAction.leftDrag;

            if(mouse.RightButton == ButtonState.Pressed &&
               oldMouse.RightButton == ButtonState.Pressed)
                mouseClickState = MouseAction.rightDrag;
            if(mouse.RightButton == ButtonState.Released &&
               oldMouse.RightButton == ButtonState.Pressed)
                mouseClickState = MouseAction.rightClick;

            if(mouse.LeftButton == ButtonState.Released &&
                oldMouse.LeftButton == ButtonState.Pressed)
            {
                KeyboardState keyState = Keyboard.GetState();

                if(keyState.IsKeyDown(Keys.LeftShift))
                    mouseClickState = MouseAction.shiftLeftClick;
            }

            // mouse events
            foreach(GuiElement e in this.baseCanvas)
            {
                if(Game1.instance.IsActive)
                    e.mouseCheck(mouseRec, mouseClickState);
                e.update(elapsed, mouseRec, mouseClickState);
            }

            this.updateHighlight(elapsed);

            // update view matrix

            int dX = 0, dY = 0;
            // Pan speed scales with height, so the view moves at a similar on-screen rate. At near
            // zoom it is capped at 120 map units per frame: at Z = 700 and 1/60 s it is about
            // 11.7.
            float panSpeed = elapsed * cameraPos.Z;
            if(cameraPos.Z <= maxZoom)
                panSpeed = Math.Min(120f, panSpeed);
            if(CONFIG.keyBindings[2].isPressed(pressed, mouse) || state.IsKeyDown(Keys.Right))
            {
                cameraPos.X += panSpeed;
            }
            if(CONFIG.keyBindings[1].isPressed(pressed, mouse) || state.IsKeyDown(Keys.Left))
            {
                cameraPos.X -= panSpeed;
            }
            if(CONFIG.keyBindings[3].isPressed(pressed, mouse) || state.IsKeyDown(Keys.Down))
            {
                cameraPos.Y += panSpeed;
            }
            if(CONFIG.keyBindings[0].isPressed(pressed, mouse) || state.IsKeyDown(Keys.Up))
            {
                cameraPos.Y -= panSpeed;
            }

            // Alt+Enter acts on release: the toggle fires on the first frame after the key
            // combination stops being held.
            if(!((state.IsKeyDown(Keys.Enter) &&
                 (state.IsKeyDown(Keys.LeftAlt) || state.IsKeyDown(Keys.RightAlt)))))
            {
                if(oldState.IsKeyDown(Keys.Enter) && 
                    (oldState.IsKeyDown(Keys.LeftAlt) || oldState.IsKeyDown(Keys.RightAlt)))
                {
                    CONFIG.toggleFullScreen();
                }
            }

            if(!state.IsKeyDown(Keys.Escape) && oldState.IsKeyDown(Keys.Escape))
                SCREEN_MANAGER.push_screen("pause");

            if(CONFIG.keyBindings[29].wasJustReleased(oldKeys, pressed, oldMouse, mouse))
                PLAYER.goInside = true;

            if(CONFIG.keyBindings[33].wasJustReleased(oldKeys, pressed, oldMouse, mouse))
                SCREEN_MANAGER.showUI = !SCREEN_MANAGER.showUI;

            if(CONFIG.keyBindings[20].wasJustReleased(oldKeys, pressed, oldMouse, mouse))
                PLAYER.goInside = true;

            // Inside a BattleSessionSC session the sector progress widget shows loot progress and
            // goal divided by 10. Affixes and the nearest-star coordinates are pushed only when
            // the session flags them as new.
            if(PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
            {
                BattleSessionSC s = PLAYER.currentSession as BattleSessionSC;
                SCREEN_MANAGER.widgetSectorProgress.progressBar.currentValue = s.lootProgress / 10;
                SCREEN_MANAGER.widgetSectorProgress.progressBar.maxValue = s.lootGoal / 10;
                SCREEN_MANAGER.widgetSectorProgress.Update(elapsed, this.mouseClickState, clickPos);

                if(s.newAffixes)
                {
                    SCREEN_MANAGER.widgetSectorProgress.SetAffixes(s.affixes);
                    SCREEN_MANAGER.widgetSectorProgress.SetCoords("X:" + s.nearStarX.ToString() + " Y:" + s.nearStarY.ToString());
                    s.newAffixes = false;
                }
            }

            Rectangle scrollRec = new Rectangle(mouse.X, mouse.Y, 1, 1);
            // A wheel change scrolls the buy list or the sell list when the cursor is over it and
            // a node is selected. Otherwise it zooms. List offsets move by the raw wheel delta and
            // are clamped between 0 and the entry count minus 13.
            if(mouse.ScrollWheelValue != oldMouse.ScrollWheelValue)
            {
                if(this.selectNode != null && scrollRec.Intersects(this.buyCollide))
                {
                    int delta = mouse.ScrollWheelValue - oldMouse.ScrollWheelValue;
                    if(mouse.ScrollWheelValue > oldMouse.ScrollWheelValue)
                    {
                        if(this.buyListOffset + delta < this.selectNode.offerPrices.Count - 13)
                            this.buyListOffset += delta;
                        else
                            this.buyListOffset = this.selectNode.offerPrices.Count - 13;
                    }
                    else
                    {
                        if(this.buyListOffset + delta > 0)
                            this.buyListOffset += delta;
                        else
                            this.buyListOffset = 0;
                    }
                }
                else if(this.selectNode != null && scrollRec.Intersects(this.sellCollide))
                {
                    int delta = mouse.ScrollWheelValue - oldMouse.ScrollWheelValue;
                    if(mouse.ScrollWheelValue > oldMouse.ScrollWheelValue)
                    {
                        if(this.sellListOffset + delta < this.selectNode.salesPrices.Count - 13)
                            this.sellListOffset += delta;
                        else
                            this.sellListOffset = this.selectNode.salesPrices.Count - 13;
                    }
                    else
                    {
                        if(this.sellListOffset + delta > 0)
                            this.sellListOffset += delta;
                        else
                            this.sellListOffset = 0;
                    }
                }
                else
                {
                    // The zoom target moves in proportion to its own height. Example: at
                    // scrollSpot 700 a delta of -120 adds 120 × 0.00065 × 1200 = 93.6, giving
                    // 793.6. The rate is then (793.6 - 700) × 2 = 187.2 per second, so the camera
                    // arrives in about half a second.
                    scrollSpot -= (mouse.ScrollWheelValue - oldMouse.ScrollWheelValue) * scrollFactor * (scrollSpot + 500);
                    scrollSpot = MathHelper.Clamp(scrollSpot, minZoom, maxmaxZoom);

                    if(scrollSpot < minZoom)
                        scrollSpot = minZoom;

                    scrollRate = (scrollSpot - cameraPos.Z) * 2.0f;
                }
            }

            // Records whether the camera was in far-zoom mode before this frame's zoom step. It is
            // combined with the new height below to detect the frame the camera drops back to
            // maxZoom or lower.
            bool mapFlip = cameraPos.Z > maxZoom;

            if(scrollSpot != cameraPos.Z)
            {
                float diff = scrollRate * elapsed;
                // Steps toward the target at the fixed rate, and snaps to it when the remaining
                // gap is smaller than one step, so the camera never overshoots.
                if(Math.Abs(scrollSpot - cameraPos.Z) > Math.Abs(diff))
                    cameraPos.Z += diff;
                else
                    cameraPos.Z = scrollSpot;
            }

            //asynchronous request grids per direction we are moving
            mapFlip = cameraPos.Z <= maxZoom && mapFlip;
            // On the frame the camera returns to near zoom, the far-zoom regions go back to
            // syncRegions, the far-zoom bookkeeping is cleared, and the whole near view is
            // requested again around the camera.
            if(mapFlip)
            {
                viewableArea.Height = (int)(maxZoom * Math.Tan(((Math.PI / 4.0))) / (double)256) + 2;
                viewableArea.Width = (int)(viewableArea.Height * aspectRatio) + 2;
                viewableArea.X = (int)(cameraPos.X / 256 - viewableArea.Width / 2);
                viewableArea.Y = (int)(cameraPos.Y / 256 - viewableArea.Height / 2);

                foreach(GridRegion g in drawableRegions)
                {
                    syncRegions.Add(g);
                }

                drawableRegions.Clear();
                regionDrawList.Clear();
                for(int dx = 0; dx < viewableArea.Height; dx++)
                {
                    for(int dy = 0; dy < viewableArea.Width; dy++)
                    {
                        Point p = new Point(dy + viewableArea.X, dx + viewableArea.Y);
                        requestGrid(p); //instantly returns
                    }
                }
            }
            else if(cameraPos.Z > maxZoom)
            {
                viewableArea.Height = (int)(cameraPos.Z * Math.Tan(((Math.PI / 4.0))) / (double)256);
                viewableArea.Width = (int)(viewableArea.Height * aspectRatio);
                viewableArea.X = (int)(cameraPos.X / 256 - viewableArea.Width / 2);
                viewableArea.Y = (int)(cameraPos.Y / 256 - viewableArea.Height / 2);

                foreach(GridRegion g in syncRegions)
                {
                    g.makeDrawable();
                    drawableRegions.Add(g);
                    if(!regionDrawList.Contains(g.location))
                        regionDrawList.Add(g.location);
                }
                syncRegions.Clear();
                for(int dx = 0; dx < viewableArea.Height; dx+=256)
                {
                    for(int dy = 0; dy < viewableArea.Width; dy+=256)
                    {
                        Point p = new Point(dy + viewableArea.X, dx + viewableArea.Y);
                        Point pr = GridRegion.getRegionPoint(p);
                        if(!regionDrawList.Contains(pr))
                        {
                            if(PLAYER.currentWorld != null)
                            {
                                GridRegion g = new GridRegion(pr, PLAYER.currentWorld.seed);
                                asyncRegions.Add(g);
                                toGenerate.Enqueue(g);
                            }
                            else
                            {
                                GridRegion g = new GridRegion(pr, .5f);
                                asyncRegions.Add(g);
                                toGenerate.Enqueue(g);
                            }
                            regionDrawList.Add(pr);
                        }
                    }
                }
            }
            else if(!float.IsNaN(cameraPos.X) && !float.IsNaN(cameraPos.Y))
            {
                int ax = (int)(cameraPos.X / 256 - viewableArea.Width / 2);
                //check for changes
                if(viewableArea.X < ax) //view shortened
                {
                    viewableArea.X = ax;
                    dX++;
                }
                if(viewableArea.X > ax) //view lengthened 
                {
                    viewableArea.X = ax;
                    dX--;
                }

                ax = (int)(cameraPos.Y / 256 - viewableArea.Height / 2);
                //check for changes
                if(viewableArea.Y < ax) //view shortened
                {
                    viewableArea.Y = ax;
                    dY++;
                }
                if(viewableArea.Y > ax) //view lengthened 
                {
                    viewableArea.Y = ax;
                    dY--;
                }

                // Frees at most one icon batch per frame: the first batch left with no drawables
                // inside the view is unloaded and removed from all lists. The loop stops there
                // because the lists were just changed.
                foreach(WaywardExtensions.IconBatch i in iconBatches)
                {
                    if(i.removeDrawables(viewableArea))
                    {
                        i.unload();
                        iconBatches.Remove(i);
                        maskedTiled.Remove(i);
                        scaleFit.Remove(i);
                        drawnSimple.Remove(i);
                        break;
                    }
                }

                if(dX > 0)
                {
                    int dy = 0;
                    int runY = viewableArea.Height;
                    // When moving right and down together, the last cell of the new right column
                    // is left out because the bottom-row pass requests it.
                    if(dY > 0)
                        runY -= 1;
                    ax = viewableArea.X + viewableArea.Width - 1;
                    for(int dx = dy; dx < runY; dx++)
                    {
                        //iterate through newly visible grids
                        Point ap = new Point(ax, viewableArea.Y + dx);
                        requestGrid(ap);
                    }
                }
                if(dX < 0)
                {
                    int dy = 0;
                    int runY = viewableArea.Height;
                    // When moving left and up together, the first cell of the new left column is
                    // left out because the top-row pass requests it.
                    if(dY < 0)
                        dy = 1;
                    ax = viewableArea.X;
                    for(int dx = dy; dx < runY; dx++)
                    {
                        //iterate through newly visible grids
                        Point ap = new Point(ax, viewableArea.Y + dx);
                        requestGrid(ap);
                    }
                }
                if(dY > 0)
                {
                    int dx = 0;
                    int runX = viewableArea.Width;
                    ax = viewableArea.Y + viewableArea.Height - 1;
                    for(int dy = dx; dy < runX; dy++)
                    {
                        //iterate through newly visible grids
                        Point ap = new Point(viewableArea.X + dy, ax);
                        requestGrid(ap);
                    }
                }
                if(dY < 0)
                {
                    int dx = 0;
                    int runX = viewableArea.Width;
                    ax = viewableArea.Y;
                    for(int dy = dx; dy < runX; dy++)
                    {
                        //iterate through newly visible grids
                        Point ap = new Point(viewableArea.X + dy, ax);
                        requestGrid(ap);
                    }
                }

                // Cells queued by requestGrid whose region was already prepared get their icons
                // now, after the edge requests above.
                insertIcons();

                //tag the camera pan
                if(cameraLerpd)
                {
                    // Once the glide's time has run out, the phase is clamped so this final frame
                    // lands exactly on lerpEnd.
                    if(lerpPhase >= lerpDuration)
                    {
                        cameraLerpd = false;
                        lerpPhase = lerpDuration;
                    }

                    cameraPos = Vector3.Lerp(lerpStart, lerpEnd, lerpPhase / lerpDuration);
                    lerpPhase += elapsed;
                }

                // A nonzero PLAYER.panCamDuration with panMap set starts a glide. A positive
                // duration sets a new start, end and length; a negative one only switches gliding
                // on with the previous values. The request is consumed by resetting the duration
                // to 0.
                if(PLAYER.panCamDuration != 0f && PLAYER.panMap)
                {
                    cameraLerpd = true;
                    if(PLAYER.panCamDuration > 0)
                    {
                        lerpDuration = PLAYER.panCamDuration;
                        lerpStart = cameraPos;
                        lerpEnd = PLAYER.panCamSpot;
                        lerpPhase = 0f;
                    }
                    PLAYER.panCamDuration = 0f;
                }
            }

            cameraTarget = cameraPos;
            cameraTarget.Z = 0;

            // This first view sits at the origin so the mouse ray is computed relative to the
            // camera. The camera's X and Y are added back to give mousePos, and the real view at
            // cameraPos is built afterwards.
            view =  Matrix.CreateLookAt(new Vector3(0.0f, 0.0f, cameraPos.Z),
                Vector3.Zero, Vector3.Up);

            localView = Matrix.CreateLookAt(new Vector3(0.0f, 0.0f, cameraPos.Z),
                Vector3.Zero, Vector3.Up);

            float nearClip = 1;
            // The far clip is 2000 beyond the camera height, so the z = 0 map plane and the icon
            // depths stay inside the frustum.
            float farClip = cameraPos.Z + 2000f;
            
            // Both scales equal Z / 1250 × 0.8 and are continuous at their caps. At the minimum
            // height of 700 this gives 0.448; it reaches 1.2 at Z = 1875 and 16 at Z = 25000.
            if(cameraPos.Z < 1875f)
                constantScale = (cameraPos.Z / 1250f * .8f);
            else
                constantScale = 1.2f;
            if(cameraPos.Z < 25000f)
                constantScale2 = (cameraPos.Z / 1250f * .8f);
            else
                constantScale2 = 16;

            project = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, nearClip, farClip);

            //perspective math
            //mouse to 3D
            float mouseAdjustment = -(mouse.Y - screenHeight);
            Vector3 nearPos = SCREEN_MANAGER.Device.Viewport.Unproject(new Vector3(mouse.X, mouseAdjustment,0),
                project,
                view,
                Matrix.Identity);
            Vector3 farPos = SCREEN_MANAGER.Device.Viewport.Unproject(new Vector3(mouse.X, mouseAdjustment,1),
                project,
                view,
                Matrix.Identity);
            // Create a ray from the near clip plane to the far clip plane.
            Ray pickRay = new Ray(nearPos, Vector3.Normalize(farPos - nearPos));

            float? distance = pickRay.Intersects(shipPlane);
            // If the ray misses the plane, the point falls back to the origin, so mousePos becomes
            // the camera's X and Y.
            mouse3pos = distance != null ? pickRay.Position + pickRay.Direction * (float)distance : Vector3.Zero;
            mousePos = new Vector2(mouse3pos.X + cameraPos.X, mouse3pos.Y + cameraPos.Y);
            
            view = Matrix.CreateLookAt(cameraPos, cameraTarget, Vector3.Up);

            SCREEN_MANAGER.spriteBasic.Parameters["View"].SetValue(view);
            SCREEN_MANAGER.spriteBasic.Parameters["Projection"].SetValue(project);
            SCREEN_MANAGER.mapEffectView.SetValue(view);
            SCREEN_MANAGER.mapEffectProjection.SetValue(project);
            SCREEN_MANAGER.mapEffectUnproject.SetValue(Matrix.Invert(Matrix.Multiply(Matrix.Multiply(Matrix.Identity, localView), project)));
            SCREEN_MANAGER.mapEffectCameraPos.SetValue(cameraPos);
            // The grid overlay fades as the camera rises: full strength up to Z = 6000, then
            // linear down to zero at about Z = 7333.
            SCREEN_MANAGER.mapEffects.Parameters["gridIntensity"].SetValue(MathHelper.Clamp(1f - (cameraPos.Z - 6000f) / 1000f * .75f, 0f, 1f));

            // Converts the cursor's offset within its cell into sector units: ((x + 128) mod 256 -
            // 128) × 781.25. For example, x = 300 gives (428 mod 256) - 128 = 44, which is 34375
            // sector units.
            mouseSectorPos.X = (((mousePos.X + 128f) % 256f) - 128f) * 781.25f;
            mouseSectorPos.Y = (((mousePos.Y + 128f) % 256f) + 128f) * 781.25f;

            // Button test - teleports player-ship to mouse
            if(!state.IsKeyDown(Keys.E) && oldState.IsKeyDown(Keys.E) && PLAYER.debugMode &&  PLAYER.currentShip != null)
            {
                PLAYER.currentShip.position = mouseSectorPos;
                PLAYER.currentSession.allShips.Remove(PLAYER.currentShip.id);
                PLAYER.currentShip.grid.X = (int)((mousePos.X + 128f) / 256f);
                PLAYER.currentShip.grid.Y = (int)((mousePos.Y - 128f) / 256f);
                PLAYER.currentSession = PLAYER.currentWorld.getSession(PLAYER.currentShip.grid);
                PLAYER.currentSession.addLocalShip(PLAYER.currentShip, SessionEntry.flyin);
            }

            // POE hover tooltip (only POE icons for now)
            this.hoverNode = null;
            warpHover = false;
            SCREEN_MANAGER.toolTip = null;

            if(!float.IsNaN(mousePos.X) && !float.IsNaN(mousePos.Y))
            {
                // hoverGrid uses offset floors, (x + 128) / 256 and (y - 128) / 256, truncated
                // toward zero. For example, x = 300 gives column 1.
                hoverGrid.X = (int)((mousePos.X + 128f) / 256f);
                hoverGrid.Y = (int)((mousePos.Y - 128f) / 256f);
            }

            if(!float.IsNaN(mousePos.X) && !float.IsNaN(mousePos.Y))
            {
                hoverNoise.X = (int)Math.Round(mousePos.X / 256f);
                hoverNoise.Y = (int)Math.Round((mousePos.Y) / 256f);
            }

            // The biome tooltip comes from whichever prepared region contains the rounded cursor
            // cell. It is pinned to the top-left corner of the screen.
            foreach(GridRegion g in syncRegions)
            {
                if(g.region.Intersects(new Rectangle(hoverNoise.X, hoverNoise.Y,1, 1)))
                {
                    Color c = g.getKey(hoverNoise);
                    biomeKey = c;
                    SCREEN_MANAGER.toolTip = BACKDROP.getTip(c);
                    if(SCREEN_MANAGER.toolTip != null)
                        SCREEN_MANAGER.toolTip.position = new Vector2(0, 0);
                }
            }

            if(PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
            {
                foreach(MapAnnotation m in (PLAYER.currentSession as BattleSessionSC).mapAnnotations)
                {
                    // A map annotation within one cell of the cursor on both axes replaces the
                    // biome tooltip with its own, shown at the cursor.
                    if(Math.Abs(m.grid.X - hoverNoise.X) < 2 && Math.Abs(m.grid.Y - hoverNoise.Y) < 2)
                    {
                        if(m.tip != null)
                        {
                            SCREEN_MANAGER.toolTip = m.tip;
                            SCREEN_MANAGER.toolTip.position = mouseScreenPos;
                        }
                    }
                }
            }

            if(PLAYER.currentWorld != null)
            {
                List<POEIcon> icons = PLAYER.currentWorld.getIcons(hoverGrid);
                List<EconomyNode> nodes;

                // Picks the first economy node in the hovered cell that is within 15000 sector
                // units of the cursor and has a seen (or debug-visible) point-of-interest icon
                // within 100 units. That node feeds the hover tooltip and the trade comparisons.
                if(PLAYER.currentWorld.economy != null && PLAYER.currentWorld.economy.nodeMap.TryGetValue(hoverGrid, out nodes))
                {
                    foreach(EconomyNode n in nodes)
                    {
                        if(Vector2.Distance(n.position, mouseSectorPos) < 15000f)
                        {
                            bool br = false;
                            if(icons != null)
                            {
                                foreach(POEIcon i in icons)
                                {
                                    if(i.seen || CONFIG.debugMap)
                                    {
                                        if(Vector2.Distance(n.position, i.position) < 100)
                                        {
                                            hoverNode = n;
                                            br = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            if(br)
                                break;
                        }
                    }
                }
                
                warpSpot = Vector2.Zero;
                //check for gate hover
                if(PLAYER.currentShip.GetType() != typeof(Station) && PLAYER.nearWarp != null && hoverGrid != PLAYER.currentSession.grid && PLAYER.nearWarp.Contains("_active"))
                {
                    if(icons != null)
                    {
                        foreach(POEIcon i in icons)
                        {
                            if(i.globallyVisible || i.seen)
                            {
                                if(Vector2.Distance(i.position, mouseSectorPos) < 15000f && i.flag.Contains("gate") && i.flag.Contains("_active"))
                                {
                                    // Any exception while handling a gate just ends the scan for
                                    // this frame.
                                    try
                                    {
                                        if(i.flag != this.lastHover)
                                        {
                                            this.lastHover = i.flag;
                                            EVENTS.hoveredOverGate(this.lastHover);
                                        }
                                        else
                                        {
                                            warpHover = true;
                                            warpSpot = i.position;
                                        }
                                        break;
                                    }
                                    catch
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if(warpGates != null)
                    {
                        foreach(Vector2 w in warpGates)
                        {
                            // Unlocked gates are matched in map units: a cursor within 33 units
                            // arms the warp.
                            if(Vector2.Distance(w, mousePos) < 33f)
                            {
                                warpHover = true;
                                break;
                            }
                        }
                    }
                }
            }

            // In openMP mode, hovering any gate cell while the current session is itself on a gate
            // cell arms the warp.
            if(CONFIG.openMP && (hoverNoise == GridRegion.gatePosition(hoverNoise, .5f)) && PLAYER.currentSession.grid == GridRegion.gatePosition(PLAYER.currentSession.grid, .5f))
            {
                warpHover = true;
            }

            foreach(GreenArrow g in PLAYER.greenArrows.Values)
            {
                GreenArrow gr = g;
                Vector2 p = new Vector2(gr.grid.X * 256, gr.grid.Y * 256);
                // Waypoint arrows store sector positions, so they are divided by 781.25 and offset
                // by their cell. The hit radius of 32 × constantScale follows the on-screen icon
                // size.
                if(Vector2.Distance(gr.position / 781.25f + p, mousePos) < 32f * this.constantScale && gr.source != null)
                {
                    TriggerEvent t = gr.source;
                    if(t.tip != null)
                    {
                        SCREEN_MANAGER.toolTip = t.tip;
                        SCREEN_MANAGER.toolTip.position = mouseScreenPos;
                    }
                }
            }

            // eval mouse
            if(mouse.LeftButton == ButtonState.Released &&
                oldMouse.LeftButton == ButtonState.Pressed)
            {
                // A left click on an armed warp either asks a BattleSessionSC session to teleport
                // to the rounded cell, or moves the ship directly. In the direct case the ship
                // undocks, is placed at warpSpot in the hovered cell, is moved to that cell's
                // session, and goInside is set so Update closes the map. A left click anywhere
                // else selects the hovered economy node, or clears the selection when none is
                // hovered.
                if(warpHover && SCREEN_MANAGER.dialogue == null)
                {
                    if(PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
                        (PLAYER.currentSession as BattleSessionSC).requestTeleport(hoverNoise);
                    else
                    {
                        PLAYER.currentShip.performUndock(PLAYER.currentSession);

                        PLAYER.currentShip.position = warpSpot;
                        PLAYER.currentShip.grid = hoverGrid;
                        PLAYER.currentSession.removeShip(PLAYER.currentShip);
                        PLAYER.currentSession = PLAYER.currentWorld.getSession(hoverGrid);
                        PLAYER.currentSession.addLocalShip(PLAYER.currentShip, SessionEntry.flyin);
                        PLAYER.nearWarp = null;
                        this.warpHover = false;
                        PLAYER.goInside = true;
                        
                        if(CONFIG.sound)
                            SCREEN_MANAGER.GameSounds[25].play();
                    }
                }
                else
                    this.selectNode = this.hoverNode;
            }
            //Set the user waypoint on right click
            if(mouse.RightButton == ButtonState.Released &&
                oldMouse.RightButton == ButtonState.Pressed)
            {
                // A right click toggles the single player-assigned waypoint: it removes the
                // waypoint if one exists, otherwise places it at the hovered cell and sector
                // position.
                if(PLAYER.greenArrows.ContainsKey("player_assigned"))
                    PLAYER.removeGreenArrow("player_assigned");
                else
                    PLAYER.addGreenArrow("player_assigned", this.hoverGrid, this.mouseSectorPos, null);
            }

            //bank key states
            this.oldKeys = pressed;
            oldState = state;
            oldMouse = mouse;
        }

        /// <summary>
        /// If a prepared region already covers cell p, the cell is queued for insertIcons.
        /// Otherwise it is parked in waitingGrids, and a new region is created and queued only if
        /// none is already pending for that location. Without a world, regions use the seed 0.5.
        /// </summary>
        void requestGrid(Point p)
        {
            Point r = GridRegion.getRegionPoint(p);
            bool available = true;
            foreach(GridRegion g in syncRegions)
            {
                if(g.location == r)
                {
                    neededGrids.Enqueue(p);
                    available = false;
                }
            }
            if(available)
            {
                waitingGrids.Add(p);
                foreach(GridRegion g in asyncRegions)
                {
                    if(g.location == r)
                    {
                        available = false;
                        break;
                    }
                }
            }

            if(available)
            {
                if(PLAYER.currentWorld != null)
                {
                    GridRegion g = new GridRegion(r, PLAYER.currentWorld.seed);
                    asyncRegions.Add(g);
                    toGenerate.Enqueue(g);
                }
                else
                {
                    GridRegion g = new GridRegion(r, .5f);
                    asyncRegions.Add(g);
                    toGenerate.Enqueue(g);
                }
            }
        }

        /// <summary>
        /// Drains neededGrids completely, adding each cell's biome icon from the prepared region
        /// that covers it.
        /// </summary>
        void insertIcons()
        {
            while(neededGrids.Count > 0)
            {
                Point p = neededGrids.Dequeue();

                Point r = GridRegion.getRegionPoint(p);
                foreach(GridRegion g in syncRegions)
                {
                    if(g.location == r)
                        insertKey(g, p);
                }
            }
        }

        /// <summary>
        /// Renders in layers: region textures and biome art into the colour and occlusion targets,
        /// then near-zoom sprites, then post processing and two full-screen shader quads.
        /// Screen-space overlays come last: the trade panel, tooltips, coordinate read-outs and the
        /// legend.
        /// </summary>
        public override void Draw(GameTime gameTime, SpriteBatch batch)
        {
            #region base render target
            SCREEN_MANAGER.Device.SetRenderTargets(baseRT, occlusionRT);
            SCREEN_MANAGER.Device.Clear(Color.Black);
            #region background grid
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicPixelNO;
            SCREEN_MANAGER.spriteBasicIntensity.SetValue(1f);
            quadBatch.Begin(SCREEN_MANAGER.spriteBasic);

            // drawableRegions is filled only in far-zoom mode. Each region is one 256-unit quad of
            // its pre-rendered segment.
            foreach(GridRegion g in drawableRegions)
            {
                quadBatch.Draw(g.segmentRT, g.drawSpot, Color.White, 0, 256f);
            }

            foreach(WaywardExtensions.IconBatch b in scaleFit)
            {
                if(b.loaded)
                {
                    List<WaywardExtensions.IconTechnique> techniques = b.getDrawables(WaywardExtensions.TechniqueType.draw_scaled_to_fit);
                    if(techniques != null)
                    {
                        foreach(WaywardExtensions.IconTechnique t in techniques)
                        {
                            if(t.icons != null && t.icons.Count > 0)
                            {
                                foreach(WaywardExtensions.MapIcon i in t.icons)
                                {
                                }
                            }
                        }
                    }
                }
            }
            foreach(WaywardExtensions.IconBatch b in drawnSimple)
            {
                if(b.loaded)
                {
                    List<WaywardExtensions.IconTechnique> techniques = b.getDrawables(WaywardExtensions.TechniqueType.draw_centered);
                    if(techniques != null)
                    {
                        foreach(WaywardExtensions.IconTechnique t in techniques)
                        {
                            if(t.icons != null && t.icons.Count > 0)
                            {
                                foreach(WaywardExtensions.MapIcon i in t.icons)
                                {
                                    quadBatch.Draw(b.sheet, i.position, Color.White, i.rotation, 1f);
                                }
                            }
                        }
                    }
                }
            }
            quadBatch.End();
            #endregion

            SCREEN_MANAGER.Device.BlendState = BlendState.Additive;

            SCREEN_MANAGER.mapEffects.CurrentTechnique = SCREEN_MANAGER.mapEffectStars;
            sectorBatch.Begin(SCREEN_MANAGER.mapEffects);

            // Scale-to-fit art is drawn additively. Each icon's fractional rotation sets its scale
            // (0.5 + frac) and a last parameter lerped from 3000 to 8500, so icons placed from
            // different cells vary.
            foreach(WaywardExtensions.IconBatch b in scaleFit)
            {
                if(b.loaded)
                {
                    List<WaywardExtensions.IconTechnique> techniques = b.getDrawables(WaywardExtensions.TechniqueType.draw_scaled_to_fit);
                    if(techniques != null)
                    {
                        foreach(WaywardExtensions.IconTechnique t in techniques)
                        {
                            if(t.icons != null && t.icons.Count > 0)
                            {
                                foreach(WaywardExtensions.MapIcon i in t.icons)
                                {
                                    sectorBatch.Draw(b.sheet, i.position, i.rotation, .5f + i.rotation - (float)Math.Floor(i.rotation), 256f, 256f,
                                        MathHelper.Lerp(3000f, 8500f, (i.rotation - (float)Math.Floor(i.rotation))));
                                }
                            }
                        }
                    }
                }
            }
            
            sectorBatch.End();

            SCREEN_MANAGER.Device.BlendState = BlendState.Additive;

            SCREEN_MANAGER.mapEffects.CurrentTechnique = SCREEN_MANAGER.mapEffectSectors;
            sectorBatch.Begin(SCREEN_MANAGER.mapEffects);

            // Tiled masked art passes 2, 3 or 4 source rectangles from the technique's data. With
            // 4 the icon is drawn unrotated at scale 1. Other data lengths draw nothing.
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.PointClamp;
            foreach(WaywardExtensions.IconBatch b in maskedTiled)
            {
                if(b.loaded)
                {
                    List<WaywardExtensions.IconTechnique> techniques = b.getDrawables(WaywardExtensions.TechniqueType.tiled_masked);
                    if(techniques != null)
                    {
                        foreach(WaywardExtensions.IconTechnique t in techniques)
                        {
                            if(t.icons != null && t.icons.Count > 0)
                            {
                                int n = t.data.Length;
                                foreach(WaywardExtensions.MapIcon i in t.icons)
                                {
                                    switch(n)
                                    {
                                        case 2:
                                            sectorBatch.Draw(b.sheet, i.position, i.rotation, 1f + i.rotation - (float)Math.Floor(i.rotation), 512f, 512f,
                                                t.data[0], t.data[1], Rectangle.Empty, Rectangle.Empty);
                                            break;
                                        case 3:
                                            sectorBatch.Draw(b.sheet, i.position, i.rotation, 1f + i.rotation - (float)Math.Floor(i.rotation), 512f, 512f,
                                                t.data[0], t.data[1], t.data[2], Rectangle.Empty);
                                            break;
                                        case 4:
                                            sectorBatch.Draw(b.sheet, i.position, 0f, 1f, 512f, 512f,
                                                t.data[0], t.data[1], t.data[2], t.data[3]);
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            sectorBatch.End();
            #endregion
            // Ships, gates, waypoints and points of interest are drawn only at near zoom.
            if(cameraPos.Z <= maxZoom)
            {
                #region world/galaxy map rendering
                SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicPixelNO;
                SCREEN_MANAGER.spriteBasicIntensity.SetValue(1.85f);
                batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise,
                    SCREEN_MANAGER.spriteBasic);
                if(PLAYER.currentWorld != null)
                {
                    Vector2 gridO = new Vector2(PLAYER.currentSession.grid.X * 256, PLAYER.currentSession.grid.Y * 256);

                    // Ship positions are sector units inside their session's cell, so they are
                    // divided by 781.25 and offset by the cell's map origin. Other ships appear
                    // only within the player's scan range; the player's own ship also gets a scan
                    // circle sized by that range.
                    foreach(Ship s in PLAYER.currentSession.allShips.Values)
                    {
                        Vector2 shipV = gridO;
                        shipV.X += s.position.X / 781.25f;
                        shipV.Y += s.position.Y / 781.25f;

                        if(s == PLAYER.currentShip)
                        {
                            batch.Draw(SCREEN_MANAGER.ShipIcons[0], shipV, new Rectangle?(SCREEN_MANAGER.ShipIconRec[0]), Color.White, s.rotationAngle, SCREEN_MANAGER.ShipIconOrigins[0],
                                constantScale * 0.85f, SpriteEffects.None, 0f);
                            batch.Draw(SCREEN_MANAGER.GameArt[155], new Rectangle((int)shipV.X - (int)(PLAYER.currentShip.scanRange / 781.25f),
                                (int)shipV.Y - (int)(PLAYER.currentShip.scanRange / 781.25f),
                                (int)((PLAYER.currentShip.scanRange * 2f) / 781.25f),
                                (int)((PLAYER.currentShip.scanRange * 2f) / 781.25f)), Color.White);
                        }
                        else if(s.faction != CONFIG.deadShipFaction)
                        {
                            Vector2 d = s.position - PLAYER.currentShip.position;
                            if(d.Length() < PLAYER.currentShip.scanRange)
                                batch.Draw(SCREEN_MANAGER.ShipIcons[0], shipV, new Rectangle?(SCREEN_MANAGER.ShipIconRec[0]), CONFIG.iconRed, s.rotationAngle, SCREEN_MANAGER.ShipIconOrigins[0],
                                    constantScale * 0.5f, SpriteEffects.None, 0.3f);
                        }
                    }
                    // For neighbour sessions, the range test adds that neighbour's offset from
                    // neighborOffsets, so distances are measured relative to the player's session.
                    for(int n = 0; n < PLAYER.currentSession.neighbors.Length; n++)
                    {
                        if(PLAYER.currentSession.neighbors[n] != null)
                        {
                            BattleSession s = PLAYER.currentSession.neighbors[n];
                            Vector2 dO = BattleSession.neighborOffsets[n];
                            gridO = new Vector2(s.grid.X * 256, s.grid.Y * 256);
                            foreach(Ship h in s.allShips.Values)
                            {
                                Vector2 shipV = gridO;
                                shipV.X += h.position.X / 781.25f;
                                shipV.Y += h.position.Y / 781.25f;

                                if(h.faction != CONFIG.deadShipFaction)
                                {
                                    Vector2 d = h.position + dO - PLAYER.currentShip.position;
                                    if(d.Length() < PLAYER.currentShip.scanRange)
                                        batch.Draw(SCREEN_MANAGER.ShipIcons[0], shipV, new Rectangle?(SCREEN_MANAGER.ShipIconRec[0]), CONFIG.iconRed, h.rotationAngle, SCREEN_MANAGER.ShipIconOrigins[0],
                                            constantScale * 0.5f, SpriteEffects.None, 0.3f);
                                }
                            }
                        }
                    }
                    // This second pass over the neighbours also draws the player's ship and scan
                    // circle when the ship is listed in a neighbouring session.
                    foreach(BattleSession s in PLAYER.currentSession.neighbors)
                    {
                        if(s != null)
                        {
                            gridO = new Vector2(s.grid.X * 256, s.grid.Y * 256);
                            foreach(Ship h in s.allShips.Values)
                            {
                                Vector2 shipV = gridO;
                                shipV.X += h.position.X / 781.25f;
                                shipV.Y += h.position.Y / 781.25f;
                                if(h == PLAYER.currentShip)
                                {
                                    batch.Draw(SCREEN_MANAGER.ShipIcons[0], shipV, new Rectangle?(SCREEN_MANAGER.ShipIconRec[0]), Color.White, h.rotationAngle, SCREEN_MANAGER.ShipIconOrigins[0],
                                        constantScale * 0.85f, SpriteEffects.None, 0f);
                                    batch.Draw(SCREEN_MANAGER.GameArt[155], new Rectangle((int)shipV.X - (int)(PLAYER.currentShip.scanRange / 781.25f),
                                        (int)shipV.Y - (int)(PLAYER.currentShip.scanRange / 781.25f),
                                        (int)((PLAYER.currentShip.scanRange * 2f) / 781.25f),
                                        (int)((PLAYER.currentShip.scanRange * 2f) / 781.25f)), Color.White);
                                }
                                else if(h.faction != CONFIG.deadShipFaction)
                                {
                                    Vector2 d = h.position - PLAYER.currentShip.position;
                                    if(d.Length() < PLAYER.currentShip.scanRange)
                                        batch.Draw(SCREEN_MANAGER.ShipIcons[0], shipV, new Rectangle?(SCREEN_MANAGER.ShipIconRec[0]), CONFIG.iconRed, h.rotationAngle, SCREEN_MANAGER.ShipIconOrigins[0],
                                            constantScale * 0.5f, SpriteEffects.None, 0.3f);
                                }
                            }
                        }
                    }
                    if(PLAYER.currentGame != null)
                    {
                        Vector2 v = new Vector2(80896f, -46848f);

                        v.X -= 51.2f;
                        v.Y += 51.2f;
                        batch.Draw(SCREEN_MANAGER.MenuArt[225], v, new Rectangle?(this.homeIcon), Color.White, 0f, UNavigationRev2.iconHomeffset,
                            constantScale, SpriteEffects.None, 0f);
                    }

                    foreach(GreenArrow g in PLAYER.greenArrows.Values)
                    {
                        GreenArrow gr = g;

                        gridO.X = gr.grid.X * 256;
                        gridO.Y = gr.grid.Y * 256;

                        batch.Draw(SCREEN_MANAGER.MenuArt[225], gridO + gr.position / 781.25f, new Rectangle?(this.greenArrowIcon), Color.White, 0f, UNavigationRev2.iconEconOffset,
                            constantScale, SpriteEffects.None, 0f);
                    }

                    if(PLAYER.currentWorld.GetType() == typeof(WorldRev3) && PLAYER.currentShip != null)
                    {
                        Vector2 p = new Vector2(PLAYER.currentSession.grid.X * 256, PLAYER.currentSession.grid.Y * 256);
                        p.X += PLAYER.currentShip.position.X / 781.25f;
                        p.Y += PLAYER.currentShip.position.Y / 781.25f;

                        WorldRev3 w = (WorldRev3)PLAYER.currentWorld;
                        foreach(Puppet pupu in w.puppetUpdateList)
                        {
                            Vector2 pu = new Vector2(pupu.grid.X * 256, pupu.grid.Y * 256);
                            pu.X += pupu.position.X / 781.25f;
                            pu.Y += pupu.position.Y / 781.25f;

                            // Outside debugMap, a puppet is drawn only when it lies within the
                            // scan range converted to map units.
                            if(!CONFIG.debugMap)
                            {
                                Vector2 D = pu - p;
                                if(!(D.Length() < (PLAYER.currentShip.scanRange / 781.25f)))
                                    continue;
                            }
                            batch.Draw(SCREEN_MANAGER.ShipIcons[0], pu, new Rectangle?(SCREEN_MANAGER.ShipIconRec[0]), CONFIG.iconRed, pupu.rotation, SCREEN_MANAGER.ShipIconOrigins[0], constantScale * .5f, SpriteEffects.None, 0.3f);
                        }

                        foreach(Point t in w.icons.Keys)
                        {
                            gridO.X = t.X * 256;
                            gridO.Y = t.Y * 256;

                            foreach(POEIcon o in w.getIcons(t))
                            {
                                POEIcon poeicon = o;
                                Vector2 p2 = gridO;
                                p2.X += poeicon.position.X / 781.25f;
                                p2.Y += poeicon.position.Y / 781.25f;

                                // Icons are visible if global, seen or in debugMap. Icons whose
                                // art matches the hovered legend entry use the rising brightness
                                // and all others the falling one, so hovering a legend entry picks
                                // out that icon type.
                                if(poeicon.globallyVisible || poeicon.seen || CONFIG.debugMap)
                                {
                                    if(poeicon.artSource == artSourceHL)
                                        SCREEN_MANAGER.spriteBasicIntensity.SetValue(highlightPosPhase);
                                    else
                                        SCREEN_MANAGER.spriteBasicIntensity.SetValue(highlightNegPhase);
                                    batch.Draw(SCREEN_MANAGER.MenuArt[225], p2, new Rectangle?(poeicon.artSource), Color.White, 0f, iconEconOffset, constantScale, SpriteEffects.None, 0f);
                                }
                            }
                        }
                        if(w.gauntlet != null)
                        {
                            SCREEN_MANAGER.spriteBasicIntensity.SetValue(highlightNegPhase);
                            foreach(Point t in w.gauntlet.dungeonGrids)
                            {
                                gridO.X = t.X * 256;
                                gridO.Y = t.Y * 256;

                                batch.Draw(SCREEN_MANAGER.MenuArt[225], gridO, new Rectangle?(w.gauntlet.iconArtSource), Color.White, 0f, iconEconOffset, constantScale, SpriteEffects.None, 0f);
                            }
                        }

                        SCREEN_MANAGER.spriteBasicIntensity.SetValue(1.85f);
                    }


                    if(PLAYER.currentSession.GetType() == typeof(BattleSessionSC) && PLAYER.currentShip != null)
                    {
                        BattleSessionSC h = PLAYER.currentSession as BattleSessionSC;
                        for(int n = 0; n < h.signatures.Count; n++)
                        {
                            gridO.X = h.signatures[n].grid.X * 256;
                            gridO.Y = h.signatures[n].grid.Y * 256;
                            Vector2 v = gridO;
                            v.X += h.signatures[n].spot.X / 781.25f;
                            v.Y += h.signatures[n].spot.Y / 781.25f;
                            // phase runs from 0 to 1 over a signature's life. The ping fades with
                            // (1 - phase) and grows by up to 0.15 in scale.
                            float phase = h.signaturesTimers[n] / h.signatureDuration;

                            batch.Draw(SCREEN_MANAGER.ShipIcons[9], v, new Rectangle?(SCREEN_MANAGER.ShipIconRec[9]), h.signatures[n].color * (1f - phase),
                                0f, SCREEN_MANAGER.ShipIconOrigins[9], constantScale2 * 0.75f + (phase * .15f), SpriteEffects.None, 0.3f);
                        }
                    }

                    Rectangle warpSrc = new Rectangle(640, 0, 64, 64);//active gate
                    if(PLAYER.currentSession.GetType() == typeof(BattleSessionSC) && PLAYER.currentShip != null)
                    {
                        SCREEN_MANAGER.spriteBasicIntensity.SetValue(highlightNegPhase);
                        // Checks a 4 × 4 block of gate cells around the ship, from -2 to +1
                        // cellSize on each axis. A computed gate spot is skipped when an
                        // active-gate icon in otherIcons lies within 300 map units of it.
                        int x = PLAYER.currentShip.grid.X - GridRegion.cellSize * 2;
                        int y = PLAYER.currentShip.grid.Y - GridRegion.cellSize * 2;
                        int w = PLAYER.currentShip.grid.X + GridRegion.cellSize * 2;
                        int z = PLAYER.currentShip.grid.Y + GridRegion.cellSize * 2;
                        for(int i = x; i < w; i += GridRegion.cellSize)
                        {
                            for(int j = y; j < z; j += GridRegion.cellSize)
                            {
                                Point p = GridRegion.gatePosition(new Point(i, j), .5f);
                                gridO.X = p.X * 256;
                                gridO.Y = p.Y * 256;
                                Vector2 v = gridO;
                                bool b = true;
                                foreach(POEIcon icon in otherIcons)
                                {
                                    if(Vector2.Distance(icon.position, gridO) < 300 && icon.artSource == warpSrc)
                                    {
                                        b = false;
                                        break;
                                    }
                                }
                                if(b)
                                {
                                    batch.Draw(SCREEN_MANAGER.MenuArt[225], v, new Rectangle?(warpSrc), Color.White, 0f, iconEconOffset, constantScale, SpriteEffects.None, 0f);//ACTIVE GATE
                                }
                            }
                        }
                    }
                    else if(warpGates != null)
                    {
                        foreach(Vector2 w in warpGates)
                        {
                            batch.Draw(SCREEN_MANAGER.MenuArt[225], w, new Rectangle?(warpSrc), Color.White, 0f, iconEconOffset, constantScale, SpriteEffects.None, 0f);//ACTIVE GATE
                        }

                        // The possible-gate hint uses the neighbouring icon at x = 512 on the
                        // sheet.
                        if(this.nearGateHint)
                        {
                            warpSrc = new Rectangle(512, 0, 64, 64);
                            batch.Draw(SCREEN_MANAGER.MenuArt[225], this.nearGateHintSpot, new Rectangle?(warpSrc), Color.White, 0f, iconEconOffset, constantScale, SpriteEffects.None, 0f);//MAYBE GATE
                        }
                    }

                    if(otherIcons != null)
                    {
                        foreach(POEIcon o in otherIcons)
                        {
                            batch.Draw(SCREEN_MANAGER.MenuArt[225], o.position, new Rectangle?(o.artSource), Color.White, 0f, iconEconOffset, constantScale, SpriteEffects.None, 0f);
                        }
                    }

                    if(PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
                    {
                        SCREEN_MANAGER.spriteBasicIntensity.SetValue(highlightNegPhase);
                        foreach(MapAnnotation m in (PLAYER.currentSession as BattleSessionSC).mapAnnotations)
                        {
                            gridO.X = m.grid.X * 256;
                            gridO.Y = m.grid.Y * 256;
                            Vector2 p = gridO;
                            p.X += m.position.X / 781.25f;
                            p.Y += m.position.Y / 781.25f;

                            batch.Draw(SCREEN_MANAGER.GameArt[178], p, new Rectangle?(m.artSource), Color.White, 0f, new Vector2(128f, 128f),
                               constantScale * 2f, SpriteEffects.None, 0f);
                        }

                        if(SCREEN_MANAGER.widgetSectorProgress != null)
                            SCREEN_MANAGER.widgetSectorProgress.Draw(batch);
                    }
                }
                #endregion

                batch.End();
            }
            // Debug text is drawn in its own batch; any exception from DrawString is swallowed.
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            try
            {
                batch.DrawString(SCREEN_MANAGER.Font1, SCREEN_MANAGER.debug1, Vector2.Zero, CONFIG.textColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, .5f);
            }
            catch
            { }
            batch.End();

            // Post processing receives the colour target. The occlusion target then masks the
            // first full-screen grid quad at full intensity; the second quad below is drawn with
            // occlusion turned off.
            SCREEN_MANAGER.postProcessing.DrawMap(baseRT, null);
            SCREEN_MANAGER.mapEffects.Parameters["occlusionTex"].SetValue(occlusionRT);
            SCREEN_MANAGER.mapEffects.Parameters["occlusionIntensity"].SetValue(1f);
            SCREEN_MANAGER.Device.BlendState = BlendState.NonPremultiplied;
            SCREEN_MANAGER.mapEffects.CurrentTechnique = SCREEN_MANAGER.mapEffectGrid;
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearWrap;
            quadBatch.Begin(SCREEN_MANAGER.mapEffects);
            quadBatch.Draw(SCREEN_MANAGER.GameArt[116], new Vector3(SCREEN_MANAGER.Device.Viewport.Width / 2, SCREEN_MANAGER.Device.Viewport.Height / 2, -90f),
                Color.White, 0f, 1f, SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height);

            quadBatch.End();
            #region gameworld rendering
            SCREEN_MANAGER.mapEffects.Parameters["occlusionIntensity"].SetValue(0f);
            SCREEN_MANAGER.Device.BlendState = BlendState.NonPremultiplied;
            SCREEN_MANAGER.mapEffects.CurrentTechnique = SCREEN_MANAGER.mapEffectGrid;
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearWrap;
            quadBatch.Begin(SCREEN_MANAGER.mapEffects);
            quadBatch.Draw(SCREEN_MANAGER.GameArt[117], new Vector3(SCREEN_MANAGER.Device.Viewport.Width / 2, SCREEN_MANAGER.Device.Viewport.Height / 2, 0f),
                Color.White, 0f, 1f, SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height); // gameworld

            quadBatch.End();
            #endregion

            #region trade menu
            if(selectNode != null)
            {
                batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null);
                batch.Draw(SCREEN_MANAGER.MenuArt[221], selectedWidgetSpot, Color.White);

                batch.DrawString(SCREEN_MANAGER.FFLarge, selectNode.type.ToString().ToUpper(), selectedWidgetSpot + selectedNameTextSpot, textColor);
                batch.DrawString(SCREEN_MANAGER.FFMed, selectNode.id.ToString(), selectedWidgetSpot + selectedIDTextSpot, textColor);

                Vector2 v = selectedWidgetSpot + selectedSellListStart;
                
                int listCount = 0;
                int i = 0;
                // Rows before sellListOffset are skipped and at most 13 rows are drawn. While
                // another node is hovered, the price column shows the per-slot gain of buying here
                // and selling there: (hovered offer - selected sale price) × stack size. For
                // example, 12 - 10 with a stack of 50 shows 100/slot in green.
                foreach(InventoryItemType t in selectNode.salesPrices.Keys)
                {
                    if(i < sellListOffset)
                        i++;
                    else
                    {
                        listCount += selectedItemHeightStep;
                        if(listCount > 320)
                            break;

                        batch.DrawString(SCREEN_MANAGER.FFSmall, t.ToString(), v + selectedListItemName, textColor);
                        
                        // The fill bar is cropped to storage over capacity of the bar texture's
                        // width.
                        float p = selectNode.storage[t] / selectNode.capacity[t];
                        this.selectedBarSource.Width = (int)(p * SCREEN_MANAGER.MenuArt[223].Width);
                        batch.Draw(SCREEN_MANAGER.MenuArt[222], v + selectedListItemBar, Color.White);
                        batch.Draw(SCREEN_MANAGER.MenuArt[223], v + selectedListItemBar, new Rectangle?(selectedBarSource), Color.White);

                        batch.DrawString(SCREEN_MANAGER.FFSmall, selectNode.storage[t].ToString(), v + selectedListItemQuantity, textColor);
                        if(hoverNode != null && hoverNode.offerPrices.ContainsKey(t))
                        {
                            float diff = hoverNode.offerPrices[t];
                            float q = selectNode.salesPrices[t];
                            float d = diff - q;
                            uint u = ITEMBAG.getStackSize(t);
                            string text = Math.Round(d * u).ToString() + "/slot";
                            if(d > 0)
                                batch.DrawString(SCREEN_MANAGER.FFSmall, text, v + selectedListItemPrice, Color.Green);
                            else
                                batch.DrawString(SCREEN_MANAGER.FFSmall, text, v + selectedListItemPrice, Color.Red);
                        }
                        else
                            batch.DrawString(SCREEN_MANAGER.FFSmall, selectNode.salesPrices[t].ToString(), v + selectedListItemPrice, textColor);

                        v.Y += selectedItemHeightStep;
                    }
                }

                v = selectedWidgetSpot + selectedBuyListStart;
                
                listCount = 0;
                i = 0;
                foreach(InventoryItemType t in selectNode.offerPrices.Keys)
                {
                    if(i < buyListOffset)
                        i++;
                    else
                    {
                        listCount += selectedItemHeightStep;
                        if(listCount > 320)
                            break;

                        batch.DrawString(SCREEN_MANAGER.FFSmall, t.ToString(), v + selectedListItemName, textColor);

                        float p = selectNode.storage[t] / selectNode.capacity[t];
                        this.selectedBarSource.Width = (int)(p * SCREEN_MANAGER.MenuArt[223].Width);
                        batch.Draw(SCREEN_MANAGER.MenuArt[222], v + selectedListItemBar, Color.White);
                        batch.Draw(SCREEN_MANAGER.MenuArt[223], v + selectedListItemBar, new Rectangle?(selectedBarSource), Color.White);

                        batch.DrawString(SCREEN_MANAGER.FFSmall, selectNode.storage[t].ToString(), v + selectedListItemQuantity, textColor);
                        // In the buy list the comparison is reversed: (selected offer - hovered
                        // sale price) × stack size. It is green when selling here beats buying at
                        // the hovered node.
                        if(hoverNode != null && hoverNode.salesPrices.ContainsKey(t))
                        {
                            float diff = selectNode.offerPrices[t];
                            float q = hoverNode.salesPrices[t];
                            float d = diff - q;
                            uint u = ITEMBAG.getStackSize(t);
                            string text = Math.Round(d * u).ToString() + "/slot";
                            if(d > 0)
                                batch.DrawString(SCREEN_MANAGER.FFSmall, text, v + selectedListItemPrice, Color.Green);
                            else
                                batch.DrawString(SCREEN_MANAGER.FFSmall, text, v + selectedListItemPrice, Color.Red);
                        }
                        else
                            batch.DrawString(SCREEN_MANAGER.FFSmall, selectNode.offerPrices[t].ToString(), v + selectedListItemPrice, textColor);

                        v.Y += selectedItemHeightStep;
                    }
                }

                batch.End();
            }
            #endregion

            #region tooltips
            if(hoverNode != null)
            {
                batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null);
                Vector2 offsetDrawSpot = mouseScreenPos;
                // When another tooltip is showing, the node tooltip moves left by its panel width
                // plus 4 pixels so the two sit side by side.
                if(SCREEN_MANAGER.toolTip != null)
                    offsetDrawSpot.X -= SCREEN_MANAGER.MenuArt[220].Width + 4;
                batch.Draw(SCREEN_MANAGER.MenuArt[220], offsetDrawSpot, Color.White);
                batch.DrawString(SCREEN_MANAGER.FFMed, hoverNode.type.ToString(), offsetDrawSpot + hoverNameTextSpot, textColor);


                int h = hoverNode.capacity.Count;
                // The background stretches by 20 pixels per capacity entry on a 24-pixel base.
                // Three goods give 84 pixels.
                this.hoverBackgroundSource.Height = hoverBaseHeight + h * hoverHeightAdd;
                batch.Draw(SCREEN_MANAGER.MenuArt[219], offsetDrawSpot + hoverBackgroundStart, new Rectangle?(hoverBackgroundSource), Color.White);

                offsetDrawSpot += hoverListStartOffset;
                
                foreach(InventoryItemType t in hoverNode.storage.Keys)
                {
                    batch.DrawString(SCREEN_MANAGER.FFSmall, t.ToString(), offsetDrawSpot + hoverListTextSpot, textColor);

                    float p = hoverNode.storage[t] / hoverNode.capacity[t];
                    batch.Draw(SCREEN_MANAGER.MenuArt[217], offsetDrawSpot + hoverListBarSpot, Color.White);
                    
                    this.hoverBarSource.Width = (int)(p * SCREEN_MANAGER.MenuArt[218].Width);
                    batch.Draw(SCREEN_MANAGER.MenuArt[218], offsetDrawSpot + hoverListBarSpot, new Rectangle?(hoverBarSource), Color.White);
                    
                    offsetDrawSpot += hoverListStepDistance;
                }

                batch.End();
            }

            if(warpHover)
            {
                batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null);
                Vector2 offsetDrawSpot = mouseScreenPos;
                batch.Draw(SCREEN_MANAGER.MenuArt[248], offsetDrawSpot, Color.White);

                batch.DrawString(SCREEN_MANAGER.FFMed, "Warp to location", offsetDrawSpot + hoverNameTextSpot, textColor);

                batch.End();
            }
            #endregion

            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null);
            // Cursor position in cells, the last biome key seen, and (in debug or openMP) the
            // rounded cursor cell, followed by the legend.
            batch.DrawString(SCREEN_MANAGER.FF12, "x= " + (mousePos.X / 256).ToString() + "\ny=" + (mousePos.Y / 256).ToString(),
                new Vector2(5, 5), textColor);

            batch.DrawString(SCREEN_MANAGER.FF12, "Biome ID: " + biomeKey.ToString(), new Vector2(500, 5), textColor);

            if(PLAYER.debugMode || CONFIG.openMP)
            {
                batch.DrawString(SCREEN_MANAGER.FF12, "x= " + hoverNoise.X.ToString() + "\ny=" + hoverNoise.Y.ToString(),
                    new Vector2(5, 50), textColor);
            }

            foreach(Canvas c in this.baseCanvas)
            {
                c.Draw(batch);
            }

            batch.End();

            base.Draw(gameTime, batch);
        }
    }
}
