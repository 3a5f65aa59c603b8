/*
 * Runs the interior view of the player's current ship or station. Each Update steps the world and
 * session, then reads input through updateInput or, while the inventory overlay is open, through
 * updateInventory, as chosen by drawMode. It also moves the spring-shaken camera and pushes view
 * and projection matrices and other values into the shared shaders. When
 * PROCESS_REGISTER.currentCosm changes, loadAnimations rebuilds everything tied to the cosm once,
 * including the per-tile lookup textures from buildUV2 that the interior shader samples instead of
 * drawing tile by tile. Draw refreshes the visible window of that tile data with updateUV3 and
 * updateHeat, then runs a fixed chain of render-target passes before drawing the HUD, widgets,
 * crosshair and pause overlay. Init must run before the first Update or Draw, because it creates
 * the buffers and render targets through positionThings and falls back to a safe mode without
 * render targets if GPU setup throws; Shutdown releases them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectFrankenstein;
using WaywardExtensions;

namespace CoOpSpRpG {
    /// <summary>
    /// The screen manager drives Init, Update, Draw, resize and Shutdown. Most per-frame state
    /// lives in fields rather than arguments: updateInput writes cameraPos, mousePos and the
    /// visible tile window, Update turns them into matrices and shader values, and Draw reads both
    /// to render.
    /// </summary>
    public class ShipNavigationRev3 : Screen {
        /// <summary>
        /// Set by RequestStationWidget and consumed at the top of the next Update, which opens
        /// widgetStationMap for stationWidgetModule and then clears both fields. Because it is
        /// static, a request can be made from code that holds no reference to this screen. A second
        /// request before that Update replaces the module of the first.
        /// </summary>
        public static bool stationWidgetScheduled = false;
        private static Module stationWidgetModule = null;
        /// <summary>
        /// A 1x1 texel of TileArt[0] that Draw stretches over screenRect with the dim tint, behind
        /// the inventory overlay, when drawMode is 1.
        /// </summary>
        private static Rectangle quitBackSource = new Rectangle(5, 5, 1, 1);
        /// <summary>
        /// Black at alpha 92 of 255, about 36 percent opacity, used for that inventory backdrop.
        /// </summary>
        private static Color dim = new Color(0, 0, 0, 92);
        //reset and clear stuff
        private Rectangle baseTile = new Rectangle(0, 0, 16, 16);
        /// <summary>
        /// Scratch rectangle that spawnFire reuses for the pixel position of the tile being
        /// scanned. Only its X and Y are changed.
        /// </summary>
        private Rectangle loopTile = new Rectangle(0, 0, 16, 16);

        //game render state
        private int tileWidth = 16, tileHeight = 16, screenWidth, screenHeight;
        /// <summary>
        /// World-pixel position of the view's top-left corner. Adding screenCenter gives the point
        /// the interior camera looks at, so the player is centred when cameraPos equals the player
        /// position minus screenCenter.
        /// </summary>
        private Vector2 cameraPos = new Vector2();
        /// <summary>
        /// Two independent damped springs. shake and shake2 are offsets added to the followed
        /// camera position, and cameraMomentum and cameraMomentum2 are their velocities. kickCamera
        /// changes only the velocities, and updateCamera integrates both springs once per Update.
        /// </summary>
        private Vector2 shake, shake2, cameraMomentum, cameraMomentum2;

        //stuff for camera shake function
        private const float elasticity = 300;
        /// <summary>
        /// With the integration in updateCamera, the damping multiplier 1 - 9 * elapsed stays
        /// between 0 and 1 only while a frame is shorter than about 0.11 s. At 60 fps it is 0.85
        /// per frame.
        /// </summary>
        private const float dampening = 9;
        /// <summary>
        /// Half-width of the random velocity kick per axis for the first spring at strength 1.
        /// </summary>
        private const float shakeSize = 400;

        /// <summary>
        /// The second spring is three times stiffer than the first (900 against 300). With the pull
        /// written as -k * x, its natural rate is sqrt(900) = 30 rad/s against sqrt(300) ≈ 17
        /// rad/s, so it swings about 1.7 times faster.
        /// </summary>
        private const float elasticity2 = 900;
        /// <summary>
        /// Damping 12 gives a per-frame multiplier of 0.8 at 60 fps, so the second spring dies out
        /// sooner than the first, which uses 0.85.
        /// </summary>
        private const float dampening2 = 12;
        /// <summary>
        /// Kick half-width for the second spring. At 150 against 400, it adds a smaller, faster
        /// swing on top of the main one.
        /// </summary>
        private const float shakeSize2 = 150;
        /// <summary>
        /// Converts PLAYER.shake into the strength passed to kickCamera. Update only kicks while
        /// PLAYER.shake is above 5.
        /// </summary>
        private const float kickRatio = 0.018f;

        /// <summary>
        /// True while a camera pan is running or has finished at its target. Draw's blur-overlay
        /// test needs it false before the pause or inventory fade-in can start, although
        /// PLAYER.unfocus still brings the overlay in.
        /// </summary>
        private bool overlayBlurSupress = false;

        //temp vars
        private KeyboardState oldState;
        /// <summary>
        /// Previous-frame mouse, compared by every release test. Besides the saves at the end of
        /// updateInput and updateInventory, Init and Draw also overwrite it from the live mouse.
        /// </summary>
        private MouseState oldMouse;
        /// <summary>
        /// Previous-frame pressed keys, passed with oldMouse to the key bindings' wasJustReleased
        /// checks.
        /// </summary>
        private Keys[] oldKeys;
        /// <summary>
        /// drawLocation is scratch for spawnFire's jittered spawn point in screen terms. bgOrigin
        /// and bgLoc are zeroed in Init.
        /// </summary>
        private Vector2 drawLocation, bgOrigin;
        //eh
        private Vector2 bgLoc;
        /// <summary>
        /// Integer half of the viewport, set by positionThings. The camera offset, the aim angle,
        /// the crosshair direction and the help box are all measured from it.
        /// </summary>
        private Vector2 screenCenter;
        private Vector2 playerOrigin = new Vector2(12, 12);
        Rectangle[] damage;
        /// <summary>
        /// Full-viewport rectangle used for the inventory dim backdrop.
        /// </summary>
        Rectangle screenRect;
        //player motion vars
        private Vector2 playerVelocity;
        //minimap variables
        private Vector2 miniMapSpot;
        /// <summary>
        /// Only the alpha of this colour changes. Draw steps it by 12 per frame toward 255 or 0 and
        /// tints occlusionRT with it to make the blurred overlay. Draw also runs the
        /// post-processing overlay blur whenever the alpha is not zero, so the blur continues
        /// through the fade-out.
        /// </summary>
        private Color overlayColor = new Color(200, 200, 200, 0);
        /// <summary>
        /// Click boxes of 18x32 px each, stacked at the viewport's right edge: plus at y 4 and
        /// minus at y 36. Hovering either sets overMap, and a left release doubles or halves
        /// mapZoomLevel.
        /// </summary>
        private Rectangle mapZoomPlus, mapZoomMinus;
        /// <summary>
        /// Each kernel is a pair of arrays: index 0 holds the Gaussian weights and index 1 the
        /// sample offsets. blurLight uploads both along with the weight count. positionThings picks
        /// the set from CONFIG.interiorLight, and the zoom variant is used while extra zoom is on.
        /// </summary>
        private float[][] lightKernel, lightKernelZoom;

        //zoom vars
        float damageOverlaIntensity = 0;
        /// <summary>
        /// 0 at the closest normal zoom and 1 when fully zoomed out. Update eases it into a factor
        /// from 1 to 2, which multiplies the camera height zpos.
        /// </summary>
        float zoomOutFactor;
        /// <summary>
        /// zoomingOut and zoomingIn are one-way animations started by the scroll wheel. They clear
        /// when zoomOutFactor reaches 1 or 0. zoomMax is set on reaching 0 (and by buildUV2) and is
        /// what lets extra zoom open.
        /// </summary>
        bool zoomingOut = false, zoomMax = false, zoomingIn = false;
        /// <summary>
        /// 0 for normal lighting and 1 for full battle-stations lighting. It is passed to the
        /// combine shader as combatLightsPhase.
        /// </summary>
        float battleStationPhase = 0;
        /// <summary>
        /// Progress of the selection reticule. It is 1 while nothing is selected and runs down to 0
        /// once a crew member is selected. Draw scales the reticule's spread by it and its opacity
        /// by 1 minus it.
        /// </summary>
        float selectedPhase;

        /// <summary>
        /// 1 / factor: 1 at normal zoom and 0.5 fully zoomed out.
        /// </summary>
        float constantScale = 1;
        /// <summary>
        /// Counts up while breakExtraZoom is set. When it reaches extraResistanceDuration, both
        /// reset and normal zoom-out is allowed again.
        /// </summary>
        float extraResistanceTimer = 0;
        /// <summary>
        /// Any zoom-out scroll within 0.5 s of extra zoom closing is swallowed instead of starting
        /// a zoom-out.
        /// </summary>
        float extraResistanceDuration = 0.5f;

        // Draw mode 0 = normal, 1 = inventory

        Color chColorCurrent = new Color();
        Rectangle tileCollide = new Rectangle(0, 0, 16, 16);
        Rectangle playerCollide = new Rectangle(0, 0, 20, 20);
        /// <summary>
        /// Map icons rebuilt by loadAnimations for each cosm. mapIcons keeps module centres in
        /// interior pixels for drawMiniMap. guiMapIcons keeps tile coordinates plus the tip text
        /// for widgetStationMap.LoadData.
        /// </summary>
        List<MapIcon> mapIcons = new List<MapIcon>();
        List<GuiMapIcon> guiMapIcons = new List<GuiMapIcon>();
        /// <summary>
        /// One minimap marker. drawMiniMap picks the source cell and tint by iconId from 0 to 4,
        /// and any other id falls through its switch without drawing. iconPos is in interior
        /// pixels, the same space crew positions use.
        /// </summary>
        public struct MapIcon {
            public int iconId;
            public Vector2 iconPos;
            public MapIcon(int id, Vector2 pos) {
                iconId = id;
                iconPos = pos;
            }
        }
        /// <summary>
        /// 32x32 cells of the map icon sheet. The X offsets select shop 0, bar 32, general 64,
        /// magrail 96 and cartography 128.
        /// </summary>
        Rectangle icBarSource = new Rectangle(32, 0, 32, 32), icShopSource = new Rectangle(0, 0, 32, 32), icGeneralSource = new Rectangle(64, 0, 32, 32), icCartoSource = new Rectangle(128, 0, 32, 32), icMagSource = new Rectangle(96, 0, 32, 32);
        /// <summary>
        /// Centre of a 32 px cell, so each icon is drawn centred on its module.
        /// </summary>
        Vector2 mapIcOffset = new Vector2(16, 16);
        /// <summary>
        /// Tints for the bar icon and for id 2 on the minimap. Id 2 covers both trade depots and
        /// cargo bays.
        /// </summary>
        Color icBarColor = new Color(255, 175, 125), icGeneralColor = new Color(150,240,255);

        //widget driven interactions, hopefully
        MouseAction mouseClickState = MouseAction.none;

        //arrange some crosshair data for shaders
        //target crosshair can use transparency and a little dilation
        Vector3 pos1 = new Vector3(), pos2 = new Vector3(), pos3 = new Vector3(), pos4 = new Vector3();
        /// <summary>
        /// pos1a and pos2a both sit at the origin, so at phase 0 the quad's first edge collapses to
        /// a point. The resting cursor is then the triangle (0, 0), (0, 20), (12, 15), with one
        /// corner at the mouse position.
        /// </summary>
        Vector3 pos1a = Vector3.Zero;
        Vector3 pos2a = Vector3.Zero;
        Vector3 pos3a = new Vector3(0, 20, 0);
        Vector3 pos4a = new Vector3(12, 15, 0);
        /// <summary>
        /// Open-crosshair corners, recomputed by updateCrosshair from the aim direction and the gun
        /// spread on every input frame.
        /// </summary>
        Vector3 pos1b, pos2b, pos3b, pos4b;
        Color chColor = new Color(187, 249, 255, 255), chColorEmpty = new Color(200, 50, 50, 255);
        /// <summary>
        /// Four vertices rewritten by updateCrosshair on each input frame and drawn by Draw as the
        /// holographic crosshair. The buffer is created in the field initialiser, so
        /// SCREEN_MANAGER.Device must exist before this screen is constructed.
        /// </summary>
        DynamicVertexBuffer chVertexBuffer = new DynamicVertexBuffer(SCREEN_MANAGER.Device, VertexPositionColorTexture.VertexDeclaration, 4, BufferUsage.WriteOnly);
        /// <summary>
        /// Init fixes the texture coordinates to the unit-square corners. After that, only
        /// positions and colours change.
        /// </summary>
        VertexPositionColorTexture[] chVertexArray = new VertexPositionColorTexture[4];
        short[] indexArray = new short[6];

        //sales widget, need somewhere for it to live
        WidgetStationMap widgetStationMap;

        //station travel animation
        bool stationTravelAnimation;
        /// <summary>
        /// Seconds since TravelEvent started the magrail transfer. Update resets it to 0 when it
        /// reaches stationAnimDuration.
        /// </summary>
        float stationAnimTimer;
        /// <summary>
        /// Also the duration passed to PLAYER.lookAt, so the look pan and the teleport both finish
        /// at 1 s.
        /// </summary>
        float stationAnimDuration = 1f;
        /// <summary>
        /// Magrail destination in interior pixels. When the timer ends, the player and every crew
        /// member of the player's faction are placed here.
        /// </summary>
        Vector2 stationAnimDestination;

        //Holographics and stuff?
        private float crosshairPhase;
        private IndexBuffer indexBuffer;
        //NEW map icon constants
        Color transparentBlue = new Color(0, 0, 255, 0);
        /// <summary>
        /// transparentBlack clears the minimap and damage targets. transparentBlue, above, clears
        /// occlusionRTb before the occlusion blur, so texels that nothing draws over hold blue with
        /// zero alpha.
        /// </summary>
        Color transparentBlack = new Color(0, 0, 0, 0);
        /// <summary>
        /// 36 px cells on the minimap icon sheet for the player, same-faction crew, and everyone
        /// else (other crew and monsters). drawMiniMap draws them at scale 6, so each covers 216
        /// interior pixels.
        /// </summary>
        Rectangle mapIconPlayer = new Rectangle(0, 0, 36, 36);
        Rectangle mapIconCrew = new Rectangle(36, 0, 36, 36);
        Rectangle mapIconOthers = new Rectangle(72, 0, 36, 36);
        /// <summary>
        /// Cell for visible portals, drawn with each portal's own rotation.
        /// </summary>
        Rectangle mapIconAirlock = new Rectangle(98, 0, 36, 36);
        /// <summary>
        /// Centre of a 36 px cell, so markers sit centred on the position they mark.
        /// </summary>
        Vector2 mapIconOrigin = new Vector2(18, 18);
        float zPosMult = 2;

        //camera momentum, Camera things
        public static Matrix globalView, globalProjection, view;
        /// <summary>
        /// Camera in ship tile units. When advanced interior effects are on, Update builds it from
        /// the interior view point through PLAYER.currentShip.transform, and Draw uses it for
        /// exterior particles and animations.
        /// </summary>
        Matrix exteriorView;
        /// <summary>
        /// Height of the interior camera above the z = 0 floor, recomputed each Update from the
        /// zoom. Draw derives the visible floor area from it.
        /// </summary>
        float zpos;
        /// <summary>
        /// Viewport width over height. It is stored for Draw's visible-area maths and for the mouse
        /// position sent to the combine shader.
        /// </summary>
        float aspectRatio;
        Matrix projection;
        /// <summary>
        /// 1x1 rectangle at the floor point under the cursor, found each Update by casting a ray
        /// through the interior camera. Floor clicks, skill targets and aiming read it instead of
        /// the raw screen position.
        /// </summary>
        Rectangle mouseWorldPos;
        /// <summary>
        /// Both are reset in Init. returnToMenu sends Update to the menu screen on its next run.
        /// </summary>
        public bool goOutside = false, returnToMenu = false;
        /// <summary>
        /// Minimap zoom, held at 1, 2 or 4 by the plus and minus buttons. Update divides 258 and 32
        /// by it when building the minimap camera.
        /// </summary>
        int mapZoomLevel = 2;
        /// <summary>
        /// extraZoom pulls the camera to half the normal height (zpos multiplier 0.5) when
        /// CONFIG.extraInteriorZoom allows it. breakExtraZoom is the short lockout that follows
        /// when extra zoom is closed by scrolling out.
        /// </summary>
        bool breakExtraZoom = false, extraZoom = false;

        //heat map scanline
        int heatScanline;
        /// <summary>
        /// The heat scanline's position after projection through the minimap camera, in 0..1
        /// texture space. Only its Y feeds the minimap effect.
        /// </summary>
        Vector4 heatScanlinePos;

        //More specific Drawing Controls
        bool pause = false;
        /// <summary>
        /// Recreated by positionThings with the inventory binding's tip appended to its label. Its
        /// region counts as UI, so it blocks floor clicks and skill firing.
        /// </summary>
        Clickable inventoryButton;

        /// <summary>
        /// Looping cues fetched once by startSounds. spawnFire starts and stops fireSound and
        /// klaxon, and reactorNoise plays while the cosm has reactors. stopSounds pauses the first
        /// two so that startSounds can resume them.
        /// </summary>
        Cue fireSound, reactorNoise, klaxon;
        Dictionary<int, InternalFire> fires = new Dictionary<int, InternalFire>();
        Rectangle quitBackground;
        Rectangle quitBackground2;

        string safeText = "";
        /// <summary>
        /// Set when GPU setup in Init throws. Draw then skips every render-target pass and shows
        /// the message in safeText, and Update skips the shader uploads and fire spawning. Shutdown
        /// clears it, so the next Init tries the GPU setup again.
        /// </summary>
        private bool safeMode = false;

        /// <summary>
        /// openInventory sets it to 1, and updateInventory sets it back to 0 when the overlay
        /// closes. Update picks updateInput or updateInventory from it, and Draw hides the HUD
        /// unless it is 0.
        /// </summary>
        uint drawMode = 0;
        // 1 = inventory

        //Animation variables
        List<ModuleAnimation> animations;
        /// <summary>
        /// Seconds accumulated since Init. It is sent as the time value to the damage shader and to
        /// spriteBasic, and it keeps running while paused.
        /// </summary>
        float currentTime = 0;

        //UV lut Parameters
        Vector2[] bitmapArray;
        /// <summary>
        /// One Vector4 per tile for uvSheetmap: x is the sheet id, y the air level or 1, z a
        /// brightness or the -1 walkable marker, and w is 0. buildUV2 sizes it for the whole cosm,
        /// and the partial updaters reuse it as a packed scratch buffer for their window.
        /// </summary>
        Vector4[] sheetArray;
        /// <summary>
        /// One float per tile of a single row, uploaded by updateHeat.
        /// </summary>
        float[] heatArray;
        /// <summary>
        /// GPU copies of the per-tile data: uvLUTmap holds two UV corners per tile, uvSheetmap one
        /// Vector4 per tile, and uvHeatmap one float per tile. buildUV2 replaces the first two on
        /// each rebuild, and Shutdown disposes all three.
        /// </summary>
        Texture2D uvLUTmap, uvSheetmap, uvHeatmap;
        /// <summary>
        /// positionThings creates the screen-sized targets, so they follow the window size.
        /// buildUV2 sizes damageRTa and damageRTb to the cosm.
        /// </summary>
        RenderTarget2D topRT, tempRT, occlusionRT, occlusionRTa, occlusionRTb, damageRTa, damageRTb, underRT, minimapRT, lightRT, lightRTa, lightRTb, emissionRT;
        #region cursors redux
        Vector2 mouseOrigin = new Vector2(4, 4);
        /// <summary>
        /// reticuleOrigin, selectionOffset and the two animation offsets place the four brackets
        /// that Draw puts around the selected crew member. mousePos is the cursor in screen pixels.
        /// </summary>
        Vector2 mousePos = new Vector2(), reticuleOrigin = new Vector2(35, 36), selectionOffset = new Vector2(26, 0), animationOffset = new Vector2(10, 10), animationOffsetX = new Vector2(-10, 10);
        /// <summary>
        /// Cursor cell of the animation sheet. It is drawn at mousePos - mouseOrigin over the
        /// inventory when the hardware cursor is off.
        /// </summary>
        Rectangle mouseSource = new Rectangle(0, 0, 24, 27);
        #endregion
        /// <summary>
        /// Cells of the item icon sheet drawn over the held slot. Draw changes their Height every
        /// frame to show the reload and energy fractions, so the stored height is whatever was
        /// drawn last.
        /// </summary>
        Rectangle reloadSource = new Rectangle(320, 64, 64, 64);
        Rectangle energySource = new Rectangle(384, 64, 64, 64);
        /// <summary>
        /// Hotbar boxes laid out by setSlots from the bottom-right corner. Clicks and the overMap
        /// tests use them directly.
        /// </summary>
        Rectangle slot1 = new Rectangle(), slot2 = new Rectangle(), slot3 = new Rectangle(), slot4;
        /// <summary>
        /// The slot that setSlots last laid out for. Update re-runs setSlots whenever the avatar's
        /// held slot differs from it.
        /// </summary>
        int lastSlot;
        /// <summary>
        /// Crew member whose next floor click becomes a move order. It is cleared after the order
        /// is given, when the same name is clicked again, or when Draw finds the member dead.
        /// </summary>
        Crew selected;
        Crew prevSelected;
        /// <summary>
        /// Seconds counted toward the next hull creak check in Update.
        /// </summary>
        float hullBrokenTimer;
        /// <summary>
        /// Throttles spawnFire to roughly every 0.06 s of unpaused time.
        /// </summary>
        float fireSpawnTimer = 0;
        /// <summary>
        /// Advanced at 4 rad/s and reset to 0 after passing 2π, so it completes a turn about every
        /// 1.57 s.
        /// </summary>
        float rotationAnim = 0;
        /// <summary>
        /// Seconds before another floor click is accepted. Each accepted click sets it to 0.5.
        /// </summary>
        float clickCooldown = 0;
        bool mapfinished = false;

        /// <summary>
        /// Line renderer for beam animations, drawn when advanced interior effects are enabled.
        /// </summary>
        LineBatch lineBatch;
        /// <summary>
        /// Debug only: the crew member being dragged while C is held. It is moved to the cursor
        /// when C is released.
        /// </summary>
        Crew debugCrewDropper = null;

        //screen information
        int screenXSize;
        /// <summary>
        /// Tiles that fit across and down the screen, plus 4. With the 2-tile start offset, that
        /// leaves 2 spare tiles on each side; for example, 1920x1080 gives 124 by 71.
        /// </summary>
        int screenYSize;
        /// <summary>
        /// Visible tile window, set on each input frame from cameraPos and clamped to the cosm.
        /// spawnFire scans only these tiles.
        /// </summary>
        int drawXStart, drawYStart, drawXEnd, drawYEnd;

        int corpsenum = 0;

        /// <summary>
        /// True once a pan request has been taken from PLAYER. It stays true after a forward pan
        /// ends and is cleared only when a reset pan finishes.
        /// </summary>
        private bool cameraLerpd = false;
        /// <summary>
        /// lerpTime / lerpDuration is the 0..1 progress passed to the easing.
        /// </summary>
        private float lerpTime = 0;
        private float lerpDuration;
        private Vector2 lerpStart, lerpEnd;
        /// <summary>
        /// Chooses between panning to lerpEnd and easing back to the followed camera position.
        /// </summary>
        private bool cameraResetting = false;

        /// <summary>
        /// The current overlay while drawMode is 1. updateInventory updates it and drops it when it
        /// reports escape.
        /// </summary>
        ScreenOverlay inventoryOverlay;

        //WORLD INFORMATION
        MicroCosm currentCosm;
        /// <summary>
        /// Debug toggle, switched by releasing V in debug mode. While on, the camera stops
        /// following the player and the crosshair is not drawn.
        /// </summary>
        bool freeCam = false;

        //text renderer
        Vector2 helpPos;
        /// <summary>
        /// Pieces of the help box laid out in positionThings around helpPos: a left cap, a 140 px
        /// middle strip and a right cap.
        /// </summary>
        Vector2 helpBoxLeft;
        Vector2 helpBoxMid;
        Vector2 helpBoxRight;
        Rectangle helpBoxMidSource;
        /// <summary>
        /// Interaction prompt: the interact binding's tip followed by the trigger's tip. Draw shows
        /// it only in drawMode 0, with the UI on, and when it is not empty.
        /// </summary>
        string helpMessage = "";
        /// <summary>
        /// Top-left corner of the prompt in interior pixels, placed so the text is centred 20 px
        /// above the module.
        /// </summary>
        Vector2 helpMessagePos = Vector2.Zero;
        /// <summary>
        /// Dark box drawn behind the prompt. It extends 2 px past the text on the top and left
        /// only, because the width and height grow by the same 2 px that X and Y move back.
        /// </summary>
        Rectangle helpMessageUnderRec;
        SpriteFont helpMessageFont;
        Color helpTextColor = new Color(192, 226, 222, 255);

        //State Changer particles and sound memory
        Vector3 fireLightColor = new Vector3(0.8f, 0.09f, 0f) * 0.45f;
        /// <summary>
        /// The fire light colour works out to about (0.36, 0.04, 0) after the 0.45 scale. The heat
        /// colour is written into the damage-space signature particles at burning tiles.
        /// </summary>
        Vector3 fireHeatColor = new Vector3(0.1f, 0.1f, 0f);
        static Rectangle repairIcon = new Rectangle(288, 32, 16, 16);

        //Holographic UI Color pallate
        Color HolosightOn = new Color(187, 249, 255, 0);
        /// <summary>
        /// HolosightOn has alpha 0 and HolosightOff alpha 200. Draw lerps between them for the
        /// centre pointer.
        /// </summary>
        Color HolosightOff = new Color(187, 249, 255, 200);
        Color CursorLines = new Color(187, 249, 255, 255);
        /// <summary>
        /// Crosshair quad colour at crosshairPhase 0 (alpha 150); at phase 1 it becomes crossColor
        /// (alpha 50). updateCrosshair blends between the two.
        /// </summary>
        Color pointerColor = new Color(187, 249, 255, 150);
        Color crossColor = new Color(187, 249, 255, 50);
        Color crossColorEmpty = new Color(200, 50, 50, 50);

        /// <summary>
        /// The damage targets hold 2 texels per tile, so each damage texel covers 16 / 2 = 8
        /// interior pixels.
        /// </summary>
        int damageRTupscale = 2;
        List<int> tiledTextures = new List<int>();

        /// <summary>
        /// Builds only what depends neither on a cosm nor on the viewport. Everything else waits
        /// for Init.
        /// </summary>
        public ShipNavigationRev3(GraphicsDevice device, string name)
            : base(device, name)
        {
            damage = new Rectangle[4];
            damage[0] = new Rectangle(96, 80, 16, 16);
            damage[1] = new Rectangle(112, 80, 16, 16);
            damage[2] = new Rectangle(128, 80, 16, 16);
            damage[3] = new Rectangle(176, 48, 16, 16);
            lineBatch = new LineBatch(device);
        }

        /// <summary>
        /// Prepares a fresh visit. It resets input, pause and camera state, builds the crosshair
        /// buffers and the station widget, and creates render targets through positionThings.
        /// PLAYER.avatar must already be set, because positionThings and setSlots read it.
        /// </summary>
        public override bool Init()
        {
            if (!CONFIG.hardwareCursor) {
                SCREEN_MANAGER.game.IsMouseVisible = false;
            }
            // Sets the interior shader's lightsColor parameter to a fixed blue.
            SCREEN_MANAGER.UVlut.Parameters["lightsColor"].SetValue(new Vector4(0.1f, 0.48f, 1f, 1f));
            // Set true here and set false again in Shutdown.
            PROCESS_REGISTER.watched = true;
            helpMessageFont = SCREEN_MANAGER.FF16;
            drawMode = 0;
            animations = new List<ModuleAnimation>();
            // A new widget is made on each Init, wired to TravelEvent for magrail trips and to
            // RemoteCargoView for cargo bays.
            widgetStationMap = new WidgetStationMap(TravelEvent, RemoteCargoView);

            selectedPhase = 0;
            #region Crosshair stuffs
            // Vertex positions stay at zero here, and updateCrosshair fills them before the first
            // draw. The UV corners fix which vertex is which for the crosshair shader.
            chVertexArray[0] = new VertexPositionColorTexture(Vector3.Zero, Color.White, new Vector2(0, 0));
            chVertexArray[1] = new VertexPositionColorTexture(Vector3.Zero, Color.White, new Vector2(0, 1));
            chVertexArray[2] = new VertexPositionColorTexture(Vector3.Zero, Color.White, new Vector2(1, 0));
            chVertexArray[3] = new VertexPositionColorTexture(Vector3.Zero, Color.White, new Vector2(1, 1));
            #endregion
            // Seeds the previous mouse state, so the first updateInput compares against the
            // buttons as they are now and not against a default state.
            oldMouse = Microsoft.Xna.Framework.Input.Mouse.GetState();
            currentTime = 0;

            // Clears any pending go-inside request and detaches the player from any console.
            PLAYER.goInside = false;
            PLAYER.currentConsole = null;

            playerVelocity = Vector2.Zero;

            fires = new Dictionary<int, InternalFire>();

            pause = false;
            goOutside = false;
            returnToMenu = false;
            bgOrigin = Vector2.Zero;
            bgLoc = Vector2.Zero;

            hullBrokenTimer = 15 + RANDOM.Next(4);

            // Index order for two triangles sharing the edge 1-2 of the crosshair quad.
            indexArray[0] = 0;
            indexArray[1] = 1;
            indexArray[2] = 2;
            indexArray[3] = 3;
            indexArray[4] = 1;
            indexArray[5] = 2;
            indexBuffer = new IndexBuffer(SCREEN_MANAGER.Device, typeof(Int16), indexArray.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData<short>(indexArray);
            #region starting up the screen
            //pre-lut, static final product
            if (PROCESS_REGISTER.currentCosm != null) {
                // Starts battle lighting at its end value, so entering during battle stations
                // shows full alarm lighting at once instead of fading in over 0.25 s.
                if (PROCESS_REGISTER.currentCosm.interiorLightType == InteriorLightType.battlestations) {
                    battleStationPhase = 1;
                } else {
                    battleStationPhase = 0;
                }
            }

            // Any GPU setup failure switches to safe mode, which skips render targets and draws
            // only a message and the UI.
            try {
                // Fixed multipliers for the LUT shader's skeletal, under and top layers.
                SCREEN_MANAGER.UVlut.Parameters["multSkeletal"].SetValue(2.0f);
                SCREEN_MANAGER.UVlut.Parameters["multUnder"].SetValue(2.5f);
                SCREEN_MANAGER.UVlut.Parameters["multTop"].SetValue(5.0f);
                // Textures for the minimap shader, taken from the menu art.
                SCREEN_MANAGER.minimapEffect.Parameters["underlayTex"].SetValue(SCREEN_MANAGER.MenuArt[181]);
                SCREEN_MANAGER.minimapEffect.Parameters["lineTex"].SetValue(SCREEN_MANAGER.MenuArt[183]);

                // Render targets are created here, so a GPU failure at this point jumps to the
                // catch while safeMode is still false.
                positionThings();
                // startSounds reads currentCosm.reactors, so it needs a cosm.
                if (PROCESS_REGISTER.currentCosm != null) {
                    startSounds();
                }
            }
            catch (Exception x) {
                // Draw shows this exception text in safe mode.
                safeMode = true;
                safeText = x.Message;

                //stopping the sounds may fail as well
                try {
                    // stopSounds may touch cues that were never fetched.
                    stopSounds();
                }
                catch {
                }
                // With safeMode now true, this call skips every render target but still lays out
                // the minimap spot, hotbar, inventory button and help box, so Draw's HUD code has
                // positions to use.
                positionThings();
            }
            #endregion safe mode and fallback
            return base.Init();
        }
        /// <summary>
        /// Fetches or resumes the fire and klaxon cues, but spawnFire decides when those actually
        /// play. The reactor loop is started or resumed here when the cosm has reactors.
        /// PROCESS_REGISTER.currentCosm must not be null.
        /// </summary>
        void startSounds() {
            if (CONFIG.sound) {
                //dangerFire effects
                if (fireSound == null) {
                    fireSound = SOUND.soundBanks[0].GetCue("Fire");
                } else if (fireSound.IsPaused) {
                    fireSound.Resume();
                }
                if (klaxon == null) {
                    klaxon = SOUND.soundBanks[0].GetCue("klaxon_loop");
                } else if (klaxon.IsPaused) {
                    klaxon.Resume();
                }
            }
            // A reactor cue left stopped, for example by stopSounds, is played again, and a paused
            // one resumes.
            if (CONFIG.sound && PROCESS_REGISTER.currentCosm.reactors.Count > 0) {
                if (reactorNoise == null) {
                    reactorNoise = SOUND.soundBanks[0].GetCue("amb_reactor-loop");
                }
                if (reactorNoise.IsPaused) {
                    reactorNoise.Resume();
                } else if (reactorNoise.IsStopped) {
                    reactorNoise.Play();
                }
            }
        }
        /// <summary>
        /// Pauses fire and klaxon so startSounds can resume them, but stops the reactor loop, which
        /// startSounds restarts with Play. Any exception, such as from a cue that was never
        /// fetched, ends the block and leaves the later cues as they were.
        /// </summary>
        void stopSounds() {
            if (CONFIG.sound) {
                try {
                    fireSound.Pause();
                    klaxon.Pause();
                    if (reactorNoise != null) {
                        reactorNoise.Stop(AudioStopOptions.AsAuthored);
                    }
                } catch { }
            }
        }
        /// <summary>
        /// Static entry point, so code without a reference to this screen can ask for the station
        /// map. Update opens it on its next run.
        /// </summary>
        public static void RequestStationWidget(Module originModule) {
            ShipNavigationRev3.stationWidgetScheduled = true;
            ShipNavigationRev3.stationWidgetModule = originModule;
        }
        /// <summary>
        /// Callback from widgetStationMap for a magrail trip. It only starts the 1 s look pan and
        /// the timer; Update performs the move when the timer runs out.
        /// </summary>
        public void TravelEvent(MagrailModule originModule, MagrailModule targetModule) {
            PLAYER.lookAt(targetModule.spot, stationAnimDuration);
            stationTravelAnimation = true;
            stationAnimDestination = targetModule.spot;
        }
        /// <summary>
        /// Callback for a cargo bay chosen in the station map. Setting popupOverlay lets Update's
        /// next drawMode 0 pass hand it to openInventory, which opens the bay read-only.
        /// </summary>
        public void RemoteCargoView(CargoBay cargoBay) {
            SCREEN_MANAGER.popupOverlay = new CharacterInventory(PLAYER.avatar, cargoBay.storage, StorageAuthority.readOnly);
        }
        /// <summary>
        /// Rebuilds everything tied to the cosm; Update calls it when PROCESS_REGISTER.currentCosm
        /// changes. It rebuilds the per-tile textures through buildUV2, the module animations, the
        /// minimap and widget icons, the sounds and the tiled-texture list. Sounds are stopped
        /// first and restarted at the end. With no current ship, it only clears the animation list
        /// and records currentCosm.
        /// </summary>
        void loadAnimations() {
            animations.Clear();
            stopSounds();
            currentCosm = PROCESS_REGISTER.currentCosm;
            if (currentCosm != null && PLAYER.currentShip != null) {
                // Must run before LoadData, which receives the new uvLUTmap.
                buildUV2();
                if (mapIcons != null)
                    mapIcons.Clear();
                if (guiMapIcons != null)
                    guiMapIcons.Clear();
                // Each module may add an animation and, if it has a tip, a map icon.
                foreach (Module module in currentCosm.modules) {
                    // getAnim takes the cosm width, which is the row length of the tile array. A
                    // null result means the module has no animation and is skipped.
                    ModuleAnimation anim = module.getAnim(currentCosm.width);
                    if (anim != null) {
                        anim.cosm = currentCosm;
                        animations.Add(anim);
                    }
                    if (module.tip != null) {
                        switch (module.type) {
                            case ModuleType.specialty_shop:
                                mapIcons.Add(new MapIcon(0, module.getCenter(currentCosm.width)));
                                // The widget icon takes the centre divided by 16, which is in tile
                                // units, while the minimap icon keeps pixels. For example, a
                                // centre of (320, 160) becomes (20, 10).
                                guiMapIcons.Add(new GuiMapIcon(module.tip.tip, (module.getCenter(currentCosm.width) / 16), icShopSource, new Vector2(32, 32), Color.White));
                                break;
                            case ModuleType.trade_depot:
                                mapIcons.Add(new MapIcon(2, module.getCenter(currentCosm.width)));
                                guiMapIcons.Add(new GuiMapIcon(module.tip.tip, (module.getCenter(currentCosm.width) / 16), icGeneralSource, new Vector2(32, 32), Color.White));
                                break;
                            case ModuleType.magrail:
                                mapIcons.Add(new MapIcon(4, module.getCenter(currentCosm.width)));
                                // Magrail and cargo bay icons also carry the module and
                                // widgetStationMap.RequestAction, so the widget can act on them.
                                // The other icons are for display only.
                                guiMapIcons.Add(new GuiMapIcon(module.tip.tip, (module.getCenter(currentCosm.width) / 16), icMagSource, new Vector2(32, 32), Color.White, module, widgetStationMap.RequestAction));
                                break;
                            case ModuleType.cargo_bay:
                                // Cargo bays share id 2 with trade depots on the minimap but are
                                // tinted red in the widget.
                                mapIcons.Add(new MapIcon(2, module.getCenter(currentCosm.width)));
                                guiMapIcons.Add(new GuiMapIcon(module.tip.tip, (module.getCenter(currentCosm.width) / 16), icGeneralSource, new Vector2(32, 32), Color.Red, module, widgetStationMap.RequestAction));
                                break;
                            case ModuleType.screen_access:
                                // Screen-access modules are told apart only by their tip text,
                                // using case-sensitive Contains. Text containing "bar" or "Tavern"
                                // becomes id 1, text containing "Cartography" becomes id 3, and
                                // anything else gets no icon.
                                if (module.tip.tip != null) {
                                    if (module.tip.tip.Contains("bar") || module.tip.tip.Contains("Tavern")) {
                                        mapIcons.Add(new MapIcon(1, module.getCenter(currentCosm.width)));
                                        guiMapIcons.Add(new GuiMapIcon(module.tip.tip, (module.getCenter(currentCosm.width) / 16), icBarSource, new Vector2(32, 32), icBarColor));
                                    } else if (module.tip.tip.Contains("Cartography")) {
                                        mapIcons.Add(new MapIcon(3, module.getCenter(currentCosm.width)));
                                        guiMapIcons.Add(new GuiMapIcon(module.tip.tip, (module.getCenter(currentCosm.width) / 16), icCartoSource, new Vector2(32, 32), Color.White));
                                    }
                                }
                                break;
                        }
                    }
                }
                widgetStationMap.LoadData(guiMapIcons, uvLUTmap);
                startSounds();
                tiledTextures.Clear();
                foreach (ModTile mt in currentCosm.tiles) {
                    // Collects the distinct negative sheet ids, leaving out -2.
                    if (mt.tileSheet < 0 && mt.tileSheet != -2 && !tiledTextures.Contains(mt.tileSheet)) {
                        tiledTextures.Add(mt.tileSheet);
                    }
                }
            }
        }
        /// <summary>
        /// Undoes Init and loadAnimations. It releases animations and the selection, shows the OS
        /// cursor, stops sounds, and disposes every render target and LUT texture. animations is
        /// set to null, so neither Update nor Draw may run again before another Init.
        /// </summary>
        public override void Shutdown()
        {
            animations.Clear();
            animations = null;
            selected = null;
            SCREEN_MANAGER.game.IsMouseVisible = true;
            // The team highlight is cleared only when a game and a team both exist.
            if (PLAYER.currentGame != null && PLAYER.currentGame.team != null) {
                PLAYER.currentGame.team.clearSelect();
            }
            stopSounds();
            disposeRT();
            currentCosm = null;
            PROCESS_REGISTER.watched = false;
            safeMode = false;
            // buildUV2 creates the three LUT textures together, so one null check covers all of
            // them.
            if (uvLUTmap != null) {
                uvLUTmap.Dispose();
                uvSheetmap.Dispose();
                uvHeatmap.Dispose();
            }
            // The damage targets are built by buildUV2, not positionThings, so disposeRT does not
            // touch them and they are released here.
            if (damageRTa != null) {
                damageRTa.Dispose();
                damageRTb.Dispose();
            }
            base.Shutdown();
        }
        /// <summary>
        /// Targets are disposed in groups, matching how positionThings creates them. One null check
        /// per group relies on each group being either fully built or not built at all.
        /// </summary>
        void disposeRT() {
            if (topRT != null) {
                topRT.Dispose();
                underRT.Dispose();
                tempRT.Dispose();
            }
            if (occlusionRTa != null) {
                occlusionRTa.Dispose();
                occlusionRTb.Dispose();
                occlusionRT.Dispose();
            }
            if (minimapRT != null)
                minimapRT.Dispose();
            if (lightRT != null) {
                lightRT.Dispose();
                lightRTa.Dispose();
                lightRTb.Dispose();
                emissionRT.Dispose();
            }
        }
        #region positioningAndSizing
        /// <summary>
        /// Sizes everything to the current viewport. It recreates the screen-sized render targets
        /// (unless in safe mode), pushes the viewport size to the shaders, and lays out the
        /// minimap, hotbar, inventory button and help box. Init and resize call it, and it also
        /// recentres the camera on the player.
        /// </summary>
        void positionThings()
        {
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;
            screenRect = new Rectangle(0, 0, screenWidth, screenHeight);
            // Integer division, so an odd width such as 1365 gives a centre X of 682.
            screenCenter = new Vector2(screenWidth/2, screenHeight/2);
            Vector2 MOUSE_LOC = new Vector2(-55, -15);

            if (!CONFIG.hardwareCursor) {
                SCREEN_MANAGER.game.IsMouseVisible = false;
            } else {
                SCREEN_MANAGER.game.IsMouseVisible = true;
            }

            // The old targets are released first, so a resize does not keep the previous set
            // alive.
            disposeRT();
            if (!safeMode) {
                // The minimap target is a fixed 258x258 regardless of screen size. HalfVector4
                // keeps more precision than 8-bit colour.
                minimapRT = new RenderTarget2D(SCREEN_MANAGER.Device, 258, 258, false, SurfaceFormat.HalfVector4, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
                // Draw binds topRT, lightRT and emissionRT together as one multiple-render-target
                // set, so they must share size, format and sample count.
                topRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
                emissionRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
                lightRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
                int div = 8;
                // These defaults apply to any quality value the switch does not list, and they
                // match normal.
                lightKernel = INTERIOR_RENDER.lightKernel;
                lightKernelZoom = INTERIOR_RENDER.lightKernel_zoom;
                switch (CONFIG.interiorLight) {
                    case InteriorQuality.high:
                        div = 2;
                        lightKernel = INTERIOR_RENDER.lightKernelHigh;
                        lightKernelZoom = INTERIOR_RENDER.lightKernelHigh_zoom;
                        break;
                    case InteriorQuality.normal:
                        div = 8;
                        lightKernel = INTERIOR_RENDER.lightKernel;
                        lightKernelZoom = INTERIOR_RENDER.lightKernel_zoom;
                        break;
                }
                // High quality blurs light at 1/2 resolution with a wider kernel. Any other
                // setting uses 1/8 resolution.
                lightRTa = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth/div, screenHeight/div, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
                lightRTb = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth/div, screenHeight/div, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
                // Receives the damaged interior from topRT and then becomes the input of the final
                // combine in drawUnderlay.
                tempRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
                SCREEN_MANAGER.UVlut.Parameters["viewport"].SetValue(new Vector2(screenWidth, screenHeight));
                SCREEN_MANAGER.spriteBasicViewport.SetValue(new Vector2(screenWidth, screenHeight));
                // Target of the underlay composite and input to post-processing. HalfVector4 lets
                // it hold more than 8-bit precision.
                underRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.HalfVector4, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
                // occlusionRT is full size and is written alongside tempRT. Its half-size pair is
                // the ping-pong space for blurRTalpha.
                occlusionRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
                int littleDiv = 2;
                occlusionRTa = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth / littleDiv, screenHeight / littleDiv, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
                occlusionRTb = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth / littleDiv, screenHeight / littleDiv, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
                #region experiment
                // The post-processing chain resizes its own buffers at the same point.
                SCREEN_MANAGER.postProcessing.resize();
                #endregion
            }
            // The minimap sits 262 px from the right edge, which leaves 4 px between its 258 px
            // width and the edge. The zoom buttons sit 22 px from the edge.
            miniMapSpot = new Vector2(SCREEN_MANAGER.Device.Viewport.Width - 262, 4);
            mapZoomPlus = new Rectangle(SCREEN_MANAGER.Device.Viewport.Width - 22, 4, 18, 32);
            mapZoomMinus = new Rectangle(SCREEN_MANAGER.Device.Viewport.Width - 22, 36, 18, 32);
            Vector2 original = new Vector2(screenWidth - (SCREEN_MANAGER.MenuArt[116].Width + 270) * CONFIG.uiScale, 5);

            // Starts the camera with the player centred on screen.
            cameraPos.X = (int)PLAYER.avatar.position.X - screenWidth / 2;
            cameraPos.Y = (int)PLAYER.avatar.position.Y - screenHeight / 2;

            mousePos = new Vector2();
            quitBackground = new Rectangle(screenWidth / 2 - 100, screenHeight / 2 - 34, 200, 60);
            quitBackground2 = new Rectangle(screenWidth / 2 - 98, screenHeight / 2 - 32, 196, 56);
            screenXSize = screenWidth / 16 + 4;
            screenYSize = screenHeight / 16 + 4;

            if (PLAYER.currentGame != null) {
                PLAYER.currentGame.team.position = new Vector2(screenWidth, elasticity * CONFIG.uiScale);
            }

            //Inventory Button
            inventoryButton = new InventoryButton("INVENTORY" + CONFIG.keyBindings[8].tip, new Vector2(8, 60), (byte)4, 107);

            setSlots(PLAYER.avatar.heldSlot);

            //help text things
            helpPos = screenCenter;
            // The help anchor ends up 85 px left of and 80 px below the screen centre. Draw also
            // writes the death message there.
            helpPos.X -= 55;
            helpPos.Y += 80;
            helpBoxLeft = helpPos;
            // The left cap sits just left of the anchor, using the width of its art. All three box
            // pieces are placed 10 px above the anchor's Y.
            helpBoxLeft.X -= SCREEN_MANAGER.MenuArt[91].Width;
            helpBoxLeft.Y -= 10;
            helpBoxMid = helpPos;
            helpBoxMid.Y -= 10;
            helpBoxRight = helpPos;
            helpBoxRight.Y -= 10;
            // The right cap starts 140 px along, where helpBoxMidSource's 140 px strip ends.
            helpBoxRight.X += 140;
            helpBoxMidSource = new Rectangle(0, 0, 140, SCREEN_MANAGER.MenuArt[92].Height);
            helpPos.X -= 30;
        }
        void setSlots(int slotpick) {
            // Trace at uiScale 1 on 1920x1080: slot4 is (1840, 998, 48x48), slot3 is at X 1784,
            // slot2 at 1728 and slot1 at 1672. With slotpick 1, slot2 becomes (1712, 982, 64x64)
            // and slot1 moves to 1656, while slot3 and slot4 stay put. Values outside 0..3 leave
            // all four at the base size.
            lastSlot = slotpick;
            // A shared multiplier on every size. At 1 it has no effect.
            float val = 1;
            // Slot 4 is anchored 80 px from the right and 82 px from the bottom. The other slots
            // step left by 56 px, each 48 px square (all scaled by uiScale).
            slot4 = new Rectangle(screenWidth - (int)(80 * val * CONFIG.uiScale), screenHeight - (int)(82 * val * CONFIG.uiScale), (int)(48 * val * CONFIG.uiScale), (int)(48 * val * CONFIG.uiScale));
            slot3 = slot4;
            slot3.X -= (int)(56 * val * CONFIG.uiScale);
            slot2 = slot3;
            slot2.X -= (int)(56 * val * CONFIG.uiScale);
            slot1 = slot2;
            slot1.X -= (int)(56 * val * CONFIG.uiScale);
            // The selected slot grows by 16 px up and to the left, and every slot to its left
            // shifts a further 16 px so they do not overlap.
            if (slotpick == 3) {
                slot4.Width += (int)(16 * val * CONFIG.uiScale);
                slot4.Height += (int)(16 * val * CONFIG.uiScale);
                slot4.X -= (int)(16 * val * CONFIG.uiScale);
                slot4.Y -= (int)(16 * val * CONFIG.uiScale);
                slot3.X -= (int)(16 * val * CONFIG.uiScale);
                slot2.X -= (int)(16 * val * CONFIG.uiScale);
                slot1.X -= (int)(16 * val * CONFIG.uiScale);
            }
            if (slotpick == 2) {
                slot3.Width += (int)(16 * val * CONFIG.uiScale);
                slot3.Height += (int)(16 * val * CONFIG.uiScale);
                slot3.X -= (int)(16 * val * CONFIG.uiScale);
                slot3.Y -= (int)(16 * val * CONFIG.uiScale);
                slot2.X -= (int)(16 * val * CONFIG.uiScale);
                slot1.X -= (int)(16 * val * CONFIG.uiScale);
            }
            if (slotpick == 1) {
                slot2.Width += (int)(16 * val * CONFIG.uiScale);
                slot2.Height += (int)(16 * val * CONFIG.uiScale);
                slot2.X -= (int)(16 * val * CONFIG.uiScale);
                slot2.Y -= (int)(16 * val * CONFIG.uiScale);
                slot1.X -= (int)(16 * val * CONFIG.uiScale);
            }
            if (slotpick == 0) {
                slot1.Width += (int)(16 * val * CONFIG.uiScale);
                slot1.Height += (int)(16 * val * CONFIG.uiScale);
                slot1.X -= (int)(16 * val * CONFIG.uiScale);
                slot1.Y -= (int)(16 * val * CONFIG.uiScale);
            }
        }
        /// <summary>
        /// Called after the window changes. It rebuilds the viewport-sized targets and layout, then
        /// lets the inventory overlay and the station widget lay themselves out again.
        /// </summary>
        public override void resize()
        {
            positionThings();
            if (inventoryOverlay != null) {
                inventoryOverlay.resize();
            }
            widgetStationMap.Resize();
            base.resize();
        }
        #endregion
        #region CAMERAWORKS
        /// <summary>
        /// Integrates both camera springs with a semi-implicit step: the velocity first gets the
        /// pull back toward zero, then the damping, and the new velocity moves the offset. Trace
        /// with shake 10, momentum 0 and elapsed 1/60: momentum becomes -50, then -42.5 after
        /// damping, and shake falls to about 9.29.
        /// </summary>
        void updateCamera(float elapsed) {
            //basic camera shake
            cameraMomentum += shake * -elasticity * elapsed;
            cameraMomentum *= 1 - dampening * elapsed;
            shake += cameraMomentum * elapsed;

            //extra camera shake
            cameraMomentum2 += shake2 * -elasticity2 * elapsed;
            cameraMomentum2 *= 1 - dampening2 * elapsed;
            shake2 += cameraMomentum2 * elapsed;
        }
        /// <summary>
        /// Adds a random impulse to both springs' velocities rather than their offsets, so the
        /// camera swings and settles instead of jumping. Update calls it each frame while
        /// PLAYER.shake is above 5.
        /// </summary>
        void kickCamera(float strength) {
            // Adds a random impulse in ±shakeSize * strength on each axis. Shakes of 5 or less are
            // ignored, and PLAYER.shake = 50 gives strength 0.9, so up to ±360 on the main spring.
            cameraMomentum.X += (float)(RANDOM.NextDouble() * 2 * shakeSize * strength) - (shakeSize * strength);
            cameraMomentum.Y += (float)(RANDOM.NextDouble() * 2 * shakeSize * strength) - (shakeSize * strength);

            cameraMomentum2.X += (float)(RANDOM.NextDouble() * 2 * shakeSize2 * strength) - (shakeSize2 * strength);
            cameraMomentum2.Y += (float)(RANDOM.NextDouble() * 2 * shakeSize2 * strength) - (shakeSize2 * strength);
        }
        #endregion
        //yuge method
        public override void Update(float elapsed)
        {
            // If the player's avatar is in the session's corpse list, the game goes to the EVA
            // screen and nothing else in this Update runs.
            if (PLAYER.currentSession != null && PLAYER.currentSession.corpses.Contains(PLAYER.avatar)) {
                SCREEN_MANAGER.goto_screen("EVA");
                return;
            }
            // The go-inside request is cleared here on every frame.
            if (PLAYER.goInside) {
                PLAYER.goInside = false;
            }

            //update the game regardless
            if (PLAYER.currentSession != null) {
                // The world and session step before input and the camera, and they step even while
                // the inventory overlay is open.
                PLAYER.currentWorld.update(elapsed);
                PLAYER.currentSession.update(elapsed);
            }

            #region delta sound
            // Running clock for the shader time values. It advances even while paused.
            currentTime += elapsed;
            if (CONFIG.sound) {
                if (PLAYER.avatar != null)
                    SOUND.placeInteriorEar(PLAYER.avatar.position);
                if (PLAYER.currentShip != null)
                    SOUND.placeEar(new Vector3(PLAYER.currentShip.position, 2500));
            }
            #endregion

            // Handoff from the static RequestStationWidget, which can be called outside this
            // screen's update. The widget opens on the next update and the request is then
            // cleared.
            if (ShipNavigationRev3.stationWidgetScheduled) {
                // The request is consumed here even if the widget is already open.
                widgetStationMap.Open(ShipNavigationRev3.stationWidgetModule);
                ShipNavigationRev3.stationWidgetScheduled = false;
                ShipNavigationRev3.stationWidgetModule = null;
            }

            if (PROCESS_REGISTER.currentCosm != null && PROCESS_REGISTER.currentCosm.interiorLightType == InteriorLightType.battlestations) {
                // Battle lighting blends in and out over 0.25 s and is clamped to 0..1 for the
                // shader.
                battleStationPhase += elapsed * 4;
            } else {
                // Falls at the same rate of 4 per second, so leaving battle stations fades the
                // lights out over 0.25 s.
                battleStationPhase -= elapsed * 4;
            }
            battleStationPhase = MathHelper.Clamp(battleStationPhase, 0, 1);

            #region deal with selPhase
            // The selection reticule closes in from 1 to 0 in 0.25 s after a crew member is
            // picked, and resets to 1 when nothing is selected.
            if (selected != null) {
                selectedPhase -= elapsed * 4;
                if (selectedPhase < 0) {
                    selectedPhase = 0;
                }
            } else {
                selectedPhase = 1;
            }
            #endregion

            #region updates based on ship still intact
            //boom stuff
            if (PLAYER.currentShip != null && PLAYER.currentShip.GetType() == typeof(Ship) && CONFIG.sound) {
                //do update stuff
                if (PLAYER.avatar != null)
                    SOUND.placeInteriorEar(PLAYER.avatar.position);

                if (PLAYER.currentShip != null)
                    SOUND.placeEar(new Vector3(PLAYER.currentShip.position, 1));

                // The creak timer only counts when the ship's exact runtime type is Ship (a
                // subclass fails the GetType test) and sound is on.
                hullBrokenTimer += elapsed;
                // The first check comes 5 to 8 s after entering (the start value is 15 + 0..3).
                // After a creak plays, the timer restarts at 0..11, so the next one comes 9 to 20
                // s later. The sound only plays while integrity is below moment.
                if (hullBrokenTimer > 20) {
                    if (PROCESS_REGISTER.currentCosm.integrity < PROCESS_REGISTER.currentCosm.moment) {
                        SCREEN_MANAGER.GameSounds[43].play();
                        hullBrokenTimer = RANDOM.Next(12);
                    } else {
                        hullBrokenTimer = 0;
                    }
                }
            }
            #endregion

            // Advances at 4 rad/s. Wrapping to 0 instead of subtracting 2π drops the small
            // overshoot on each turn.
            rotationAnim += 4 * elapsed;
            if (rotationAnim >= MathHelper.TwoPi) {
                rotationAnim = 0;
            }
            // The cooldown can end slightly below 0. The click test accepts any value at or below
            // 0.
            if (clickCooldown > 0) {
                clickCooldown -= elapsed;
            }

            // The springs are stepped before input, so updateInput centres the camera using this
            // frame's shake.
            updateCamera(elapsed);

            #region handle the NEW interior interfaces
            // A new cosm (boarding, transit, respawn) rebuilds the LUT textures, animations, map
            // icons and sounds once, on the first frame it is seen.
            if (PROCESS_REGISTER.currentCosm != currentCosm && PROCESS_REGISTER.currentCosm != null) {
                loadAnimations();

                // Respawn playback is started only on the first frame of a new cosm. Every cloning
                // room found plays.
                if (PLAYER.animateRespawn) {
                    // With no cloning room in the new cosm there is nothing to play, so the
                    // respawn state is cleared at once instead of hiding the player forever.
                    bool cloner = true;
                    foreach (ModuleAnimation anim in animations) {
                        if (anim.GetType() == typeof(CloningRoomAnim)) {
                            (anim as CloningRoomAnim).play();
                            cloner = false;
                        }
                    }
                    if (cloner) {
                        PLAYER.animateRespawn = false;
                    }
                }
            }
            foreach (ModuleAnimation anim in animations) {
                anim.update(elapsed);
                
                // The respawn state ends when the cloning animation stops, which brings back the
                // player's drawing, health bars and movement.
                if (PLAYER.animateRespawn && anim.GetType() == typeof(CloningRoomAnim) && !(anim as CloningRoomAnim).running) {
                    PLAYER.animateRespawn = false;
                }
            }
            #endregion

            //keeep slots update
            if (PLAYER.avatar.heldSlot != lastSlot)
                setSlots(PLAYER.avatar.heldSlot);
            if (CONFIG.sound) {
                // With no cosm to play in, the looping sounds are stopped on every frame.
                if (currentCosm == null || PROCESS_REGISTER.currentCosm == null) {
                    stopSounds();
                }
            }

            // Clearing currentCosm here makes the next visit rebuild its textures, even if the
            // same cosm is current again.
            if (PLAYER.currentSession == null || returnToMenu || PLAYER.sessionEnding) {
                currentCosm = null;
                SCREEN_MANAGER.goto_screen("menu");
            } else {
                // Input is read only while the game window is active and no dialogue is open.
                // Otherwise the tooltip is cleared, and the camera and shader work below still
                // runs.
                if (Game1.instance.IsActive && SCREEN_MANAGER.dialogue == null) {
                    switch ((int)drawMode) {
                        // Normal mode clears the tooltip before input, so a tooltip survives only
                        // if something sets it again during this frame.
                        case 0:
                            SCREEN_MANAGER.toolTip = null;
                            // A popup overlay set elsewhere, for example by RemoteCargoView, is
                            // adopted before any input is read.
                            if (SCREEN_MANAGER.popupOverlay != null) {
                                openInventory();
                                break;
                            }
                            // During a transition the player's controls are not read, but the
                            // camera and shaders below still update.
                            if (PROCESS_REGISTER.transition != null)
                                break; //skip controls when in transition
                            updateInput(elapsed);
                            break;
                        case 1:
                            // In inventory mode, a new popup replaces the current overlay through
                            // openInventory.
                            if (SCREEN_MANAGER.popupOverlay != null) {
                                openInventory();
                                break;
                            }
                            updateInventory(elapsed);
                            break;
                    }
                } else {
                    SCREEN_MANAGER.toolTip = null;
                }

                //track the camera zoom predicate
                float factor = ToolBox.easeInEaseOut(1.0f, 2.0f, zoomOutFactor);

                //chance to break the zoom out segment if extra zoom on and max zoom active
                if (extraZoom) {
                    // 1/tan(π/8) ≈ 2.414 is the distance at which a 45° vertical FOV shows exactly
                    // screenHeight/2 above centre, so factor 1 draws world pixels 1:1. At 1080 px
                    // high that is 540 * 2.414 ≈ 1303. Factor 2 halves the detail, and extra zoom
                    // at 0.5 doubles it.
                    zpos = (float)((1 / Math.Tan(MathHelper.PiOver4 / 2)) * (screenHeight / 2) * 0.50f);
                } else {
                    // Trace at 1080 px: factor 1 gives zpos ≈ 1303.7 and factor 2 gives ≈ 2607.4.
                    zpos = (float)((1 / Math.Tan(MathHelper.PiOver4 / 2)) * (screenHeight / 2) * factor);
                }
                #region STATION ANIM SET
                if (stationTravelAnimation) {
                    stationAnimTimer += elapsed;
                    // Arrival is applied once, on the frame the timer passes the duration, and the
                    // look pan is then reset.
                    if (stationAnimTimer >= stationAnimDuration) {
                        stationAnimTimer = 0;
                        stationTravelAnimation = false;
                        // On arrival the player and every crew member of the player's faction are
                        // moved to the destination magrail together.
                        PLAYER.avatar.position = stationAnimDestination;
                        // Only crew of the player's faction move with the player; everyone else
                        // stays where they are.
                        foreach(KeyValuePair<byte, Crew> kvp in currentCosm.crew) {
                            if (kvp.Value.faction == PLAYER.avatar.faction) {
                                kvp.Value.position = stationAnimDestination;
                            }
                        }
                        PLAYER.resetLook();
                    }
                }
                #endregion
                // Inverse of the zoom factor: 1 at normal zoom and 0.5 fully zoomed out. It scales
                // screen-space sizes such as the click box and the damage overlay.
                constantScale = (1f / factor);
                //estimate a good space to draw
                if (cameraLerpd) {
                    // Runs after updateInput has already centred cameraPos on the player, so a pan
                    // overrides the follow for this frame. After a forward pan ends, cameraPos
                    // stays pinned to lerpEnd every frame until a reset pan completes. The
                    // suppression flag is raised on every frame of a pan, so the blur overlay
                    // cannot fade in during one.
                    overlayBlurSupress = true;
                    lerpTime += elapsed;
                    if (cameraResetting) {
                        if (lerpTime >= lerpDuration) {
                            cameraLerpd = false;
                            overlayBlurSupress = false;
                        } else {
                            // A reset eases from where the pan began back toward the camera's
                            // current position, which follows the player each frame.
                            cameraPos = ToolBox.easeInEaseOut(lerpStart, cameraPos, lerpTime / lerpDuration);
                        }
                    } else {
                        if (lerpTime >= lerpDuration) {
                            // A forward pan holds at its target. Only a later negative request
                            // hands the camera back.
                            cameraPos = lerpEnd;
                            overlayBlurSupress = true;
                        } else {
                            cameraPos = ToolBox.easeInEaseOut(lerpStart, lerpEnd, lerpTime / lerpDuration);
                        }
                    }
                }
                // A positive duration pans to panCamSpot. A negative duration requests a pan back
                // over |duration| seconds. Either way the request is used up by setting it to 0.
                if (PLAYER.panCamDuration != 0 && !PLAYER.panMap) {
                    // A request is ignored while PLAYER.panMap is set and stays pending until that
                    // flag clears, because it is only used up inside this branch.
                    cameraLerpd = true;
                    lerpTime = 0;
                    if (PLAYER.panCamDuration > 0) {
                        lerpDuration = PLAYER.panCamDuration;
                        // Starting from the current position means a new pan made during another
                        // one continues from wherever the camera is.
                        lerpStart = cameraPos;
                        lerpEnd = new Vector2(PLAYER.panCamSpot.X, PLAYER.panCamSpot.Y);
                        // panCamSpot is the point to centre on, and cameraPos is the top-left
                        // corner, so half the viewport is subtracted.
                        lerpEnd.X -= SCREEN_MANAGER.Device.Viewport.Width / 2;
                        lerpEnd.Y -= SCREEN_MANAGER.Device.Viewport.Height / 2;
                        cameraResetting = false;
                    } else {
                        lerpDuration = -PLAYER.panCamDuration;
                        lerpStart = cameraPos;
                        cameraResetting = true;
                    }
                    PLAYER.panCamDuration = 0;
                }

                //reposition the default camera
                Vector3 cameraPosition = new Vector3(cameraPos.X + screenCenter.X, cameraPos.Y + screenCenter.Y, 0.0f);
                // The camera sits zpos above the view's centre and looks straight down the -Z axis
                // at the floor.
                view = Matrix.CreateLookAt(new Vector3(cameraPosition.X, cameraPosition.Y, zpos), cameraPosition, Vector3.Up);

                //make an external camera
                if (CONFIG.advancedInteriorEffect) {
                    // The exterior camera works in tile units through the ship's transform, so
                    // exterior bullets and explosions line up over the interior.
                    Vector2 exteriorCamPos = new Vector2((cameraPos.X + screenCenter.X) / tileWidth, (cameraPos.Y + screenCenter.Y) / tileHeight);
                    // The ship transform maps interior tile coordinates to world space. The eye
                    // height is divided by tileWidth so that it is in tile units too.
                    exteriorCamPos = Vector2.Transform(exteriorCamPos, PLAYER.currentShip.transform);
                    Vector3 eyePos = new Vector3(exteriorCamPos.X, exteriorCamPos.Y, zpos / tileWidth);
                    Vector3 lookPos = new Vector3(exteriorCamPos.X, exteriorCamPos.Y, 0);
                    exteriorView = Matrix.CreateLookAt(eyePos, lookPos, Vector3.Up);
                }

                //prepare the data for the GPU
                aspectRatio = (float)SCREEN_MANAGER.Device.Viewport.Width / (float)SCREEN_MANAGER.Device.Viewport.Height;
                // Near plane 1 and far plane 40000 enclose every camera height used here,
                // including about 2607 for a fully zoomed-out 1080 px screen.
                projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, 1f, 40000);

                //Minimap view og
                float minimapZpos = (float)(1d / Math.Tan(MathHelper.PiOver4 / 2)) * 129f * (32 / mapZoomLevel);
                // Number of tiles the minimap spans at this zoom: 258, 129 or 64. A ship smaller
                // than this in both directions gets a camera centred on the ship instead of on the
                // player.
                int smallCosmWidth = 258 / mapZoomLevel;
                int smallCosmHeight = 258 / mapZoomLevel;
                // Trace for the minimap camera at level 2: minimapZpos ≈ 2.414 * 129 * 16 ≈ 4982,
                // and a 45° view from there spans 2 * 129 * 16 = 4128 interior pixels across the
                // 258 px target. 32 / mapZoomLevel is integer division, which gives exactly 32, 16
                // or 8 for the allowed levels.
                Matrix minimapView, minimapProjection;

                // bot's Width and Height are compared with tile counts and multiplied by
                // tileWidth, so here they serve as the cosm's size in tiles. The integer Width / 2
                // is computed before the multiply, so an odd width of 21 centres at 10 * 16 = 160
                // px.
                if(PLAYER.currentShip != null && PLAYER.currentShip.bot.Width < smallCosmWidth && PLAYER.currentShip.bot.Height < smallCosmHeight) {
                    cameraPosition = new Vector3(PLAYER.currentShip.bot.Width / 2 * tileWidth, PLAYER.currentShip.bot.Height / 2 * tileHeight, 0);
                    minimapView = Matrix.CreateLookAt(new Vector3(cameraPosition.X, cameraPosition.Y, minimapZpos), cameraPosition, Vector3.Up);
                    minimapProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1f, 1f, 40000);
                } else {
                    // Otherwise the minimap camera uses the interior camera's look point, which
                    // follows the player.
                    minimapView = Matrix.CreateLookAt(new Vector3(cameraPosition.X, cameraPosition.Y, minimapZpos), cameraPosition, Vector3.Up);
                    minimapProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1f, 1f, 40000);
                }

                // The view and projection are combined once, so the scanline point needs only a
                // single transform.
                Matrix particleView = Matrix.Multiply(minimapView, minimapProjection);

                // Projects the row currently being refreshed on the heat map through the minimap
                // camera. The divide by W and the (x+1)/2 step turn clip space into 0..1 texture
                // space for the scanline effect.
                heatScanlinePos = new Vector4(0, heatScanline * tileHeight, 0, 1);
                // Trace: with the heat row at the camera's look point, clip Y is 0, which becomes
                // 0.5 after the shift and the halving.
                heatScanlinePos = Vector4.Transform(heatScanlinePos, particleView);
                heatScanlinePos /= heatScanlinePos.W;
                heatScanlinePos += new Vector4(1, 1, 1, 1);
                heatScanlinePos /= 2;

                //calculate where the mouse ray is interacting with the ground
                MouseState mouse = Microsoft.Xna.Framework.Input.Mouse.GetState();
                // Flips the mouse Y so the ray is unprojected from a bottom-up Y, matching the
                // Vector3.Up camera used for the interior.
                float flipYaxis = -(mouse.Y - screenHeight);
                // A plane through three points with z = 0, which is the floor.
                Plane xyPlane = new Plane(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0));
                // Depths 0 and 1 give points on the near and far planes. The ray between them
                // passes through the cursor pixel.
                Vector3 nearpoint = SCREEN_MANAGER.Device.Viewport.Unproject(new Vector3(mouse.X, flipYaxis, 0f), projection, view, Matrix.Identity);
                Vector3 farpoint = SCREEN_MANAGER.Device.Viewport.Unproject(new Vector3(mouse.X, flipYaxis, 1f), projection, view, Matrix.Identity);
                Ray ray = new Ray(nearpoint, Vector3.Normalize(farpoint - nearpoint));
                // Intersection with the z = 0 floor plane where all interior sprites lie.
                float? intersectDist = ray.Intersects(xyPlane);

                // A miss, for example a ray parallel to the plane, falls back to the world origin
                // instead of leaving the mouse position stale.
                Vector3 point = intersectDist.HasValue ? ray.Position + (ray.Direction * intersectDist.Value) : Vector3.Zero;
                // Truncated to whole pixels.
                mouseWorldPos = new Rectangle((int)point.X, (int)point.Y, 1, 1);

                // Safe mode has no shader targets, so the uploads and fire spawning are skipped
                // along with them.
                if (!safeMode) {
                    //data submitting
                    SCREEN_MANAGER.UVlut.Parameters["ViewMinimap"].SetValue(minimapView);
                    SCREEN_MANAGER.UVlut.Parameters["ProjectionMinimap"].SetValue(minimapProjection);
                    // The sprite effect and the LUT effect each get the interior view and
                    // projection, plus the minimap pair for minimap drawing.
                    SCREEN_MANAGER.spriteBasicView.SetValue(view);
                    SCREEN_MANAGER.spriteBasicProjection.SetValue(projection);
                    SCREEN_MANAGER.spriteBasicViewMinimap.SetValue(minimapView);
                    SCREEN_MANAGER.spriteBasicProjectionMinimap.SetValue(minimapProjection);
                    // Particles get the interior camera here. Draw later switches them to
                    // exteriorView when advanced effects are on, and this call sets them back on
                    // each frame.
                    PARTICLE.setCamera(view);
                    SCREEN_MANAGER.UVlut.Parameters["View"].SetValue(view);
                    SCREEN_MANAGER.UVlut.Parameters["Projection"].SetValue(projection);
                    //calc and send Ypos
                    SCREEN_MANAGER.minimapEffect.Parameters["Ypos"].SetValue((-heatScanlinePos.Y * 4.84f) + 0.52f);
                    // The fire timer advances only while the session runs, so pausing freezes
                    // smoke spawning and the fire and klaxon sound checks.
                    if (!PLAYER.currentSession.paused) {
                        fireSpawnTimer += elapsed;
                        // Fire particles and the fire and klaxon sound state are refreshed about
                        // 16 times a second, not every frame.
                        if (fireSpawnTimer > 0.06) {
                            fireSpawnTimer = 0;
                            // spawnFire scans the tile window set by the latest updateInput.
                            spawnFire();
                        }
                    }
                }
                if (PLAYER.shake > 5) {
                    kickCamera(PLAYER.shake * kickRatio);
                }

                //end with an important pass
                base.Update(elapsed);
            }
        }

        /// <summary>
        /// Scans the visible tile window row by row for burning tiles. It spawns smoke, with
        /// occasional light and heat particles, and then starts or stops the fire and klaxon loops.
        /// found reflects only the visible window, so fire off screen does not keep the fire loop
        /// playing.
        /// </summary>
        void spawnFire() {
            // put cycles 0, 1, 2 across burning tiles, so smoke spawns on roughly one burning tile
            // in three, starting at a random phase.
            int put = RANDOM.Next(3);
            bool found = false;
            for (int checkY = drawYStart; checkY < drawYEnd; checkY++) {
                // Tiles are stored row-major (x + y * width). fire walks along the row and is
                // rebuilt at the start of each row.
                int fire = drawXStart + (checkY * currentCosm.width);
                // The whole scan stops as soon as it leaves the tile array, so nothing out of
                // range is read.
                if (fire < 0) {
                    return;
                }

                // Spawn point in screen terms: the tile's pixel position minus the camera, plus a
                // random jitter of 0..15 px. acc later adds cameraPos back to get world pixels.
                loopTile.Y = checkY * tileHeight;
                drawLocation.Y = loopTile.Y;
                drawLocation.Y -= cameraPos.Y;
                // One vertical jitter per row and one horizontal jitter per tile, so all tiles in
                // a row share their Y offset.
                int y = RANDOM.Next(16);
                drawLocation.Y += y;
                
                for (int checkX = drawXStart; checkX < drawXEnd; checkX++) {
                    loopTile.X = checkX * tileWidth;
                    drawLocation.X = loopTile.X;
                    drawLocation.X -= cameraPos.X;
                    int x = RANDOM.Next(16);
                    drawLocation.X += x;

                    if (fire >= currentCosm.tiles.Length) {
                        return;
                    }
                    ModTile mt = currentCosm.tiles[fire];
                    // A tile counts only if it exists, its A is above 0 and its burning is above
                    // 0.
                    if (mt != null && mt.A > 0 && mt.burning > 0) {
                        found = true;
                        if (put == 0) {
                            Vector3 acc = new Vector3(drawLocation.X + cameraPos.X, drawLocation.Y + cameraPos.Y, 0);
                            // The jitter also sets the drift: x = 0 gives -3.2 and x = 15 gives
                            // 2.8, so smoke moves away from the tile centre on the side where it
                            // spawned.
                            PARTICLE.systems[8].addParticle(acc, new Vector3((x - 8) * 0.4f, (y - 8) * 0.4f, 1.8f), 6000, 2.0f);
                            // About 30 percent of smoke spawns also add a fire light and a heat
                            // mark.
                            if (RANDOM.chance(0.3)) {
                                PARTICLE.systems[20].addParticle(acc, fireLightColor, 1.0f, 0.75f);
                                // Dividing by 16 / 2 = 8 turns interior pixels into damage-target
                                // texels, for example (160, 80) becomes (20, 10).
                                PARTICLE.sigSystems[0].addParticle(acc / (tileWidth / damageRTupscale), fireHeatColor, 0.35f, 0.2f);
                            }
                        }
                        // put advances only on burning tiles, so the one-in-three pattern counts
                        // burning tiles, not all tiles.
                        put++;
                        if (put > 2) {
                            put = 0;
                        }
                    }
                    // fire moves in step with checkX, so it stays equal to checkX + checkY *
                    // width.
                    fire++;
                }
            }

            if (CONFIG.sound) {
                // The fire loop only starts when it is stopped and only stops when it is playing,
                // so it is not restarted every tick.
                if (found && fireSound.IsStopped) {
                    fireSound.Play();
                }
                if (!found && fireSound.IsPlaying) {
                    fireSound.Stop(AudioStopOptions.AsAuthored);
                }
                // The klaxon loop starts while a self-destruct countdown runs or the override is
                // set.
                if (PROCESS_REGISTER.currentCosm.selfDestructTimer > 0 || PROCESS_REGISTER.currentCosm.klaxonOverride) {
                    if (klaxon.IsStopped) {
                        klaxon.Play();
                    }
                }
                // The klaxon keeps sounding while either the self-destruct countdown or the
                // override is active.
                if (!PROCESS_REGISTER.currentCosm.klaxonOverride && PROCESS_REGISTER.currentCosm.selfDestructTimer <= 0 && klaxon.IsPlaying) {
                    klaxon.Stop(AudioStopOptions.AsAuthored);
                }
            }
        }

        /// <summary>
        /// Makes inventoryOverlay current and switches to drawMode 1. A pending popup overlay takes
        /// priority and replaces any open overlay, which is shut down first. With no popup, the
        /// player's own inventory opens with full authority.
        /// </summary>
        void openInventory() {//gives a chance for a popup
            if (SCREEN_MANAGER.popupOverlay != null) {
                if (inventoryOverlay != null) {
                    inventoryOverlay.shutdown();
                }
                inventoryOverlay = SCREEN_MANAGER.popupOverlay;
                // Clearing the popup slot stops Update from adopting the same overlay again next
                // frame.
                SCREEN_MANAGER.popupOverlay = null;
            } else {
                inventoryOverlay = new CharacterInventory(PLAYER.avatar, StorageAuthority.full);
            }

            // The session is paused once on opening. pause remembers that this screen paused it,
            // so only this screen unpauses it.
            if (!pause) {
                PLAYER.currentSession.pause();
                pause = PLAYER.currentSession.paused;
            }
            drawMode = 1;
        }
        /// <summary>
        /// Reads keyboard and mouse for normal play: widgets, interaction prompts, movement with
        /// wall and crystal pushes, zoom, hotkeys, camera follow, crew selection and orders, and
        /// skills. It also writes state that Draw and spawnFire read: cameraPos, the visible tile
        /// window, mousePos, the help prompt and the crosshair. Release tests compare with the
        /// previous frame, so the saves at the end must stay last.
        /// </summary>
        void updateInput(float elapsed)
        {
            KeyboardState keyboard = Keyboard.GetState();
            MouseState mouse = Microsoft.Xna.Framework.Input.Mouse.GetState();
            // Pressed keys as an array, because the key-binding helpers take both the current and
            // the previous array.
            Keys[] pressedKeys = keyboard.GetPressedKeys();

            updateMouseAction(mouse, oldMouse);
            // A 1 px screen-space box at the cursor for widget and HUD hit tests. Floor hits use
            // mouseWorldPos instead.
            Rectangle mouseCollide = new Rectangle(mouse.X, mouse.Y, 1, 1);

            //update the Chat Window if it exists
            if (SCREEN_MANAGER.widgetChat != null && oldState.IsKeyDown(Keys.Delete) && keyboard.IsKeyUp(Keys.Delete)) {
                InteriorExplosion.emitQuark(new Vector3(mouseWorldPos.X, mouseWorldPos.Y, 0), 110f);
            }
            // Releasing Enter while chat exists focuses chat, or sends the typed message if chat
            // already has focus.
            if(SCREEN_MANAGER.widgetChat != null && oldState.IsKeyDown(Keys.Enter) && keyboard.IsKeyUp(Keys.Enter)) {
                if (!SCREEN_MANAGER.widgetChat.hasFocus) {
                    SCREEN_MANAGER.widgetChat.Focus();
                } else {
                    SCREEN_MANAGER.widgetChat.CreateMessage(null);
                }
                
            }
            if (SCREEN_MANAGER.widgetChat != null) {
                SCREEN_MANAGER.widgetChat.Update(elapsed, mouseClickState, mouseCollide);
            }
            if (SCREEN_MANAGER.widgetParty != null) {
                SCREEN_MANAGER.widgetParty.Update(elapsed, mouseClickState, mouseCollide);
            }
            //update resource widget (TOP RIGHT)
            if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC)) {
                // Battle sessions show their own credits and capacity. Other sessions show the
                // character's.
                BattleSessionSC scSession = PLAYER.currentSession as BattleSessionSC;
                SCREEN_MANAGER.widgetResources.SetResources(SCREEN_MANAGER.formatCreditStringSeparate(scSession.credits), SCREEN_MANAGER.formatCreditStringSeparate(scSession.capacity));
            } else {
                SCREEN_MANAGER.widgetResources.SetResources(SCREEN_MANAGER.formatCreditStringSeparate(CHARACTER_DATA.displayCredits), SCREEN_MANAGER.formatCreditStringSeparate(CHARACTER_DATA.capacity));
            }
            if (SCREEN_MANAGER.widgetResources != null) {
                SCREEN_MANAGER.widgetResources.Update(elapsed, mouseClickState, mouseCollide);
            }
            
            // The station map receives input only while it is open, and while it is open it also
            // blocks all world input below.
            if (widgetStationMap != null && widgetStationMap.widgetActive) {
                widgetStationMap.Update(elapsed, mouseClickState, mouseCollide, 1f);
            }

            mousePos.X = mouse.X;
            mousePos.Y = mouse.Y;
            // Set only when the world-input block below runs. Escape unfocuses chat only on frames
            // where that block did not run.
            bool inputHandled = false;
            //restrict so that typing doesn't cause actions when chatbox is up
            if (SCREEN_MANAGER.widgetChat == null || (SCREEN_MANAGER.widgetChat != null && !SCREEN_MANAGER.widgetChat.hasFocus)) {
                //adjust the ship UI
                if (!widgetStationMap.widgetActive) {
                    //toggle UI Elements on and off; temp
                    if (CONFIG.keyBindings[33].wasJustReleased(oldKeys, pressedKeys, oldMouse, mouse)) {
                        // Binding 33 toggles the HUD. Draw reads showUI for the minimap, hotbar
                        // and prompts.
                        SCREEN_MANAGER.showUI = !SCREEN_MANAGER.showUI;
                    }
                    //toggle FULLSCREEN
                    if (keyboard.IsKeyDown(Keys.Enter) && (keyboard.IsKeyDown(Keys.LeftAlt) || keyboard.IsKeyDown(Keys.RightAlt))) {
                    } else if (oldState.IsKeyDown(Keys.Enter)) {
                        // Fullscreen toggles on the frame Enter is released, provided Alt was down
                        // in the previous frame. While both keys are held, nothing happens.
                        if (oldState.IsKeyDown(Keys.LeftAlt) || oldState.IsKeyDown(Keys.RightAlt)) {
                            CONFIG.toggleFullScreen();
                        }
                    }
                    // A dead player skips interaction and movement, but zoom, hotkeys and the
                    // camera below still run.
                    if (PLAYER.avatar.state != CrewState.dead) {
                        //interact with the world; first check if the player is on a Smart Node
                        SmartNode node = null;
                        // nodeAt maps the player's position to an index into smartNodes.
                        int nodeSpot = PROCESS_REGISTER.currentCosm.nodeAt(PLAYER.avatar.position);
                        // Node 0 is excluded as well as out-of-range indices, so index 0 never
                        // offers an interaction.
                        if (nodeSpot > 0 && nodeSpot < PROCESS_REGISTER.currentCosm.smartNodes.Length) {
                            node = PROCESS_REGISTER.currentCosm.smartNodes[nodeSpot];
                        }
                        //deal with advanced nodes; then standard ones
                        if (node != null) {
                            Activateable work = null;
                            // Only the first corner of the node that has triggers is examined.
                            // Within that corner, the last trigger with a non-empty tip wins.
                            if (node.topLeft != null && node.topLeft.triggers != null) {
                                foreach (Activateable trigger in node.topLeft.triggers) {
                                    string triggerTip = trigger.getTip();
                                    if (triggerTip != null && triggerTip != "") {
                                        work = trigger;
                                    }
                                }
                            } else if (node.topRight != null && node.topRight.triggers != null) {
                                foreach (Activateable trigger in node.topRight.triggers) {
                                    string triggerTip = trigger.getTip();
                                    if (triggerTip != null && triggerTip != "") {
                                        work = trigger;
                                    }
                                }
                            } else if (node.botLeft != null && node.botLeft.triggers != null) {
                                foreach (Activateable trigger in node.botLeft.triggers) {
                                    string triggerTip = trigger.getTip();
                                    if (triggerTip != null && triggerTip != "") {
                                        work = trigger;
                                    }
                                }
                            } else if (node.botRight != null && node.botRight.triggers != null) {
                                foreach (Activateable trigger in node.botRight.triggers) {
                                    string triggerTip = trigger.getTip();
                                    if (triggerTip != null && triggerTip != "") {
                                        work = trigger;
                                    }
                                }
                            }

                            if (work != null) {
                                // Trace: a module centred at (400, 300) with a 120x16 prompt gives
                                // (340, 292), then moves 20 px up to (340, 272), with an under-box
                                // of (338, 270, 122, 18).
                                string tip = work.getTip();
                                if (tip != null) {
                                    helpMessage = CONFIG.keyBindings[4].tip + " " + tip;
                                    // The trigger is cast to Module to get its centre, so every
                                    // trigger that reaches this point must be a Module.
                                    helpMessagePos = ((Module)work).getCenter(currentCosm.width);
                                    Vector2 helpLength = helpMessageFont.MeasureString(helpMessage);
                                    // Centres the prompt above the module and rounds to whole
                                    // pixels so the text stays crisp.
                                    helpMessagePos -= helpLength / 2;
                                    helpMessagePos = new Vector2((float)Math.Round(helpMessagePos.X), (float)Math.Round(helpMessagePos.Y));
                                    helpMessagePos.Y -= 20;
                                    helpMessageUnderRec = new Rectangle((int)helpMessagePos.X - 2, (int)helpMessagePos.Y - 2, (int)helpLength.X + 2, (int)helpLength.Y + 2);
                                }
                                // Activation happens on release of the interact binding. It goes
                                // through the cosm's publisher with the avatar and the screen
                                // mouse position.
                                if (CONFIG.keyBindings[4].wasJustReleased(oldKeys, pressedKeys, oldMouse, mouse)) {
                                    PROCESS_REGISTER.currentCosm.publisher.activate(work, PLAYER.avatar, mousePos);
                                }
                            } else {
                                helpMessage = "";
                            }
                        }
                        // The velocity is reset every frame. Movement is recomputed from held keys
                        // and is not carried over between frames.
                        playerVelocity = Vector2.Zero;
                        #region pointing controllers
                        // bodyPointing follows binding 9 on each frame. Firing a skill further
                        // down sets it true again.
                        if (CONFIG.keyBindings[9].isPressed(pressedKeys, mouse)) {
                            PLAYER.avatar.bodyPointing = true;
                        } else {
                            PLAYER.avatar.bodyPointing = false;
                        }
                        #endregion
                        #region moving around w/ keys
                        // Standing inside a visible portal's region blocks keyed movement, but
                        // pushes from walls and crystals still apply.
                        bool canKeyMove = true;
                        //check against dimensional Rift Doors
                        if (PROCESS_REGISTER.multi_cosm != null) {
                            // The bbox is the 18 px square centred on the player that the portal
                            // test uses.
                            PLAYER.avatar.bbox.X = (int)PLAYER.avatar.position.X - 9;
                            PLAYER.avatar.bbox.Y = (int)PLAYER.avatar.position.Y - 9;

                            foreach (InsideDockSpot spot in PROCESS_REGISTER.currentCosm.portals) {
                                if (spot.visible && spot.collideRegion.Contains(PLAYER.avatar.bbox)) {
                                    canKeyMove = false;
                                    break;
                                }
                            }
                        }

                        float halfPlayer = (float)playerCollide.Width / 2.0f;
                        // Walk speed in pixels per second, 1.2 times the avatar's speed. Positions
                        // change by this value times elapsed.
                        float playerMove = PLAYER.avatar.speed * 1.2f;
                        if (!PLAYER.animateRespawn) {
                            // Bindings 2 and 1 add and subtract on X; 3 and 0 add and subtract on
                            // Y. Holding both keys of an opposing pair cancels that axis to zero.
                            if (CONFIG.keyBindings[2].isPressed(pressedKeys, mouse)) {
                                if (canKeyMove) {
                                    playerVelocity.X += playerMove;
                                }
                            }
                            if (CONFIG.keyBindings[1].isPressed(pressedKeys, mouse)) {
                                if (canKeyMove) {
                                    playerVelocity.X -= playerMove;
                                }
                            }
                            if (CONFIG.keyBindings[3].isPressed(pressedKeys, mouse)) {
                                if (canKeyMove) {
                                    playerVelocity.Y += playerMove;
                                }
                            }
                            if (CONFIG.keyBindings[0].isPressed(pressedKeys, mouse)) {
                                if (canKeyMove) {
                                    playerVelocity.Y -= playerMove;
                                }
                            }
                        }
                        // Captured before the keyed step so the collision pass can push away from
                        // where the player came from.
                        Vector2 beforeMove = PLAYER.avatar.position;
                        if (playerVelocity.Length() > 0) {
                            // Normalising before scaling keeps diagonal movement at the same speed
                            // as straight movement, not √2 faster.
                            playerVelocity = Vector2.Normalize(playerVelocity) * playerMove;
                            // Trace at speed 100 and 60 fps: playerMove is 120, so one frame moves
                            // 2 px whether the direction is straight or diagonal.
                            PLAYER.avatar.position += playerVelocity * elapsed;
                        }

                        playerVelocity = Vector2.Zero;
                        // Trace: a player at (100, 50) stands on tile (6, 3), so the scan covers
                        // tiles 4..7 across and 1..4 down.
                        int spotX = ((int)PLAYER.avatar.position.X / tileWidth) - 2;
                        int spotY = ((int)PLAYER.avatar.position.Y / tileHeight) - 2;
                        // Scans a 4x4 block of tiles starting two tiles up and left of the
                        // player's tile. spotX is stepped forward in the inner loop and wound back
                        // by 4 after each column, so both loops must keep stepping by exactly 4.
                        for (int xTry = 0; xTry < 4; xTry++) {
                            for (int yTry = 0; yTry < 4; yTry++) {
                                //get the ModTile there
                                if (spotX > 0 && spotX < PROCESS_REGISTER.currentCosm.width && spotY > 0 && spotY < PROCESS_REGISTER.currentCosm.height) {
                                    // The strict > 0 tests leave column 0 and row 0 out of the
                                    // scan, and the upper bounds keep tileIndex inside the tile
                                    // array.
                                    int tileIndex = (spotX + (spotY * PROCESS_REGISTER.currentCosm.width));
                                    ModTile tile = PROCESS_REGISTER.currentCosm.tiles[tileIndex];

                                    // Only blocking tiles with A above 50 push the player.
                                    if (tile.blocking && tile.A > 50) {
                                        // Tile centre: the tile's top-left corner plus 8 px.
                                        Vector2 myPos = new Vector2(8, 8);
                                        myPos.X += spotX * tileWidth;
                                        myPos.Y += spotY * tileHeight;
                                        float dist = Vector2.Distance(myPos, PLAYER.avatar.position);
                                        // Push radius is 24 px, which is two 12 px half-extents. A
                                        // blocking tile centre 14 px away gives mod = 10, then
                                        // 10^1.2 ≈ 15.85, and 15.85 / 20 ≈ 0.79 of the walk speed
                                        // away from the wall.
                                        float maxDist = 12 + 12;
                                        // dist > 0 keeps Normalize off a zero vector when the
                                        // player stands exactly on a tile centre.
                                        if (dist > 0 && dist < maxDist) {
                                            float mod = maxDist - dist;
                                            // An overlap of 1 px or less adds no push.
                                            if (mod > 1) {
                                                mod = (float)Math.Pow(mod, 1.2);
                                                // The push direction is taken from the position
                                                // before this frame's step, so a step into a wall is
                                                // pushed back along the approach path.
                                                Vector2 setVel = Vector2.Normalize((beforeMove) - myPos) * playerMove * mod / 20f;
                                                playerVelocity += setVel;
                                            }
                                        }
                                    }
                                }
                                spotX++;
                            }
                            spotY++;
                            spotX -= 4;
                        }
                        //do the crystals
                        foreach (CrystalMonster cm in PROCESS_REGISTER.currentCosm.crystals) {
                            if (cm.size > 9 && Vector2.Distance(cm.position, PLAYER.avatar.position) < 40) {
                                // Push from a large crystal grows as it gets closer: 20 /
                                // distance, so 1x walk speed at 20 px and 0.5x at 40 px. It is
                                // only applied inside 40 px and only to crystals larger than 9.
                                Vector2 setVel = Vector2.Normalize((beforeMove) - cm.position) * playerMove * (20/Vector2.Distance(cm.position, PLAYER.avatar.position));
                                playerVelocity += setVel;
                            }
                        }

                        if (!PLAYER.animateRespawn) {
                            // The summed wall and crystal pushes are capped at walk speed, so
                            // stacked pushes can never fling the player.
                            if (playerVelocity.Length() > playerMove) {
                                playerVelocity = Vector2.Normalize(playerVelocity) * playerMove;
                            }
                            // The combined push moves the player once, after the keyed step and
                            // with the same elapsed scaling.
                            PLAYER.avatar.position += playerVelocity * elapsed;
                            if (PLAYER.currentSession.GetType() != typeof(BattleSessionSC)) {
                                // Outside BattleSessionSC, the avatar's trip() runs on each frame
                                // after moving.
                                PLAYER.avatar.trip();
                            }
                        }
                        #endregion
                    }

                    //FREE CAMERA FOR INTERIOR
                    if (!keyboard.IsKeyDown(Keys.V) && oldState.IsKeyDown(Keys.V) && PLAYER.debugMode) {
                        // Toggling freeCam also moves the OS mouse to the screen centre.
                        freeCam = !freeCam;
                        Microsoft.Xna.Framework.Input.Mouse.SetPosition(screenWidth / 2, screenHeight / 2);
                    }
                    if (freeCam) {
                        cameraPos.Y += 1;
                        cameraPos.X = 1456 - screenWidth / 2; //large asserted screen X minus half width
                    }

                    #region ZOOMING CONTROLS
                    // Scrolling down starts a zoom-out and scrolling up a zoom-in, unless left
                    // Ctrl is held; in that case the wheel changes the held slot instead.
                    if (mouse.ScrollWheelValue < oldMouse.ScrollWheelValue) {
                        KeyboardState yesCtrl = Keyboard.GetState();
                        if (!yesCtrl.IsKeyDown(Keys.LeftControl)) {
                            zoomingOut = true;
                            zoomingIn = false;
                        }
                    }
                    if (mouse.ScrollWheelValue > oldMouse.ScrollWheelValue) {
                        KeyboardState yesCtrl = Keyboard.GetState();
                        if (!yesCtrl.IsKeyDown(Keys.LeftControl)) {
                            zoomingOut = false;
                            zoomingIn = true;
                        }
                    }
                    if (mouse.ScrollWheelValue < oldMouse.ScrollWheelValue) {
                        KeyboardState yesCtrl = Keyboard.GetState();
                        if (yesCtrl.IsKeyDown(Keys.LeftControl)) {
                            // Ctrl plus the wheel steps the held slot and clamps it to 0..3
                            // instead of wrapping.
                            int aToNine = PLAYER.avatar.heldSlot;
                            aToNine++;
                            if (aToNine > 3) {
                                aToNine = 3;
                            }
                            PLAYER.avatar.quickSlot(aToNine);
                            setSlots(aToNine);
                        }
                    }
                    if (mouse.ScrollWheelValue > oldMouse.ScrollWheelValue) {
                        KeyboardState yesCtrl = Keyboard.GetState();
                        if (yesCtrl.IsKeyDown(Keys.LeftControl)) {
                            int aToNine = PLAYER.avatar.heldSlot;
                            aToNine--;
                            if (aToNine < 0) {
                                aToNine = 0;
                            }
                            PLAYER.avatar.quickSlot(aToNine);
                            setSlots(aToNine);
                        }
                    }

                    //open the extra zoom
                    if (zoomMax && zoomingIn && CONFIG.extraInteriorZoom) {
                        // Extra zoom opens on a further scroll-in only when the normal zoom has
                        // already reached its closest point (zoomMax) and the setting allows it.
                        if (!extraZoom) {
                            extraZoom = true;
                        }
                    }

                    // A full zoom-out takes about 1/3 s at a rate of 3 per second.
                    if (zoomingOut && !extraZoom && !breakExtraZoom) {
                        zoomOutFactor += elapsed * 3;
                        zoomMax = false;
                        if (zoomOutFactor >= 1.0f) {
                            zoomingOut = false;
                            zoomOutFactor = 1.0f;
                        }
                    } else if (zoomingOut) {
                        // Scrolling out while in extra zoom only closes it and starts the lockout.
                        // Zoom-out scrolls during the lockout also end here, so the normal
                        // zoom-out waits until breakExtraZoom clears.
                        breakExtraZoom = true;
                        extraZoom = false;
                        zoomingOut = false;
                    }
                    //wait for release
                    if (breakExtraZoom) {
                        extraResistanceTimer += elapsed;
                        if (extraResistanceTimer >= extraResistanceDuration) {
                            breakExtraZoom = false;
                            extraResistanceTimer = 0;
                        }
                    }
                    if (zoomingIn) {
                        // Zoom-in runs at the same 3 per second. Reaching 0 sets zoomMax.
                        zoomOutFactor -= elapsed * 3;
                        if (zoomOutFactor <= 0.0f) {
                            zoomMax = true;
                            zoomingIn = false;
                            zoomOutFactor = 0.0f;
                        }
                    }
                    #endregion

                    //open sesame
                    if (CONFIG.keyBindings[8].wasJustReleased(oldKeys, pressedKeys, oldMouse, mouse)) {
                        // Battle sessions handle the inventory request themselves; other sessions
                        // open the overlay here.
                        if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC)) {
                            (PLAYER.currentSession as BattleSessionSC).inventoryOpened();
                        } else {
                            openInventory();
                        }
                    }
                    if (CONFIG.keyBindings[24].wasJustReleased(oldKeys, pressedKeys, oldMouse, mouse)) {
                        // Bindings 24 to 27 pick slots 0 to 3 directly.
                        PLAYER.avatar.quickSlot(0);
                        setSlots(0);
                    }
                    if (CONFIG.keyBindings[25].wasJustReleased(oldKeys, pressedKeys, oldMouse, mouse)) {
                        PLAYER.avatar.quickSlot(1);
                        setSlots(1);
                    }
                    if (CONFIG.keyBindings[26].wasJustReleased(oldKeys, pressedKeys, oldMouse, mouse)) {
                        PLAYER.avatar.quickSlot(2);
                        setSlots(2);
                    }
                    if (CONFIG.keyBindings[27].wasJustReleased(oldKeys, pressedKeys, oldMouse, mouse)) {
                        PLAYER.avatar.quickSlot(3);
                        setSlots(3);
                    }
                    if (CONFIG.keyBindings[30].wasJustReleased(oldKeys, pressedKeys, oldMouse, mouse)) {
                        // Bindings 30, 20 and 35 push the research, map and mastery screens over
                        // this one.
                        SCREEN_MANAGER.push_screen("research");
                    }
                    if (CONFIG.keyBindings[20].wasJustReleased(oldKeys, pressedKeys, oldMouse, mouse)) {
                        SCREEN_MANAGER.push_screen("map");
                    }

                    if (CONFIG.keyBindings[35].wasJustReleased(oldKeys, pressedKeys, oldMouse, mouse)) {
                        SCREEN_MANAGER.push_screen("mastery");
                    }

                    #region look at my arms
                    // The aim angle is measured from the screen centre, where the player sits
                    // while the camera follows. During a pan or free camera it still measures from
                    // the centre.
                    PLAYER.avatar.rotation = SCREEN_MANAGER.VectorToAngle(mousePos - screenCenter);

                    //freecam mod slide when appropriate
                    if (!freeCam) {
                        //CameraPos on Crew
                        cameraPos.X = (float)Math.Round((double)PLAYER.avatar.position.X + shake.X + shake2.X);
                        // Trace at 1920x1080: a player at (500.4, 300.6) with total shake (0.3,
                        // -0.2) rounds to (501, 300), which gives cameraPos (-459, -240).
                        cameraPos.Y = (float)Math.Round((double)PLAYER.avatar.position.Y + shake.Y + shake2.Y);
                        cameraPos -= screenCenter;
                    }
                    //visible tile range
                    drawXStart = (int)(cameraPos.X / tileWidth) - 2;
                    // Trace: cameraPos (800, 320) at 1920x1080 gives a window of tiles 48..172
                    // across and 18..89 down before it is clamped to the cosm.
                    drawYStart = (int)(cameraPos.Y / tileHeight) - 2;
                    drawXEnd = drawXStart + screenXSize;
                    drawYEnd = drawYStart + screenYSize;
                    if (drawXStart < 0) {
                        drawXStart = 0;
                    }
                    if (drawYStart < 0) {
                        drawYStart = 0;
                    }
                    if (drawXEnd > PROCESS_REGISTER.currentCosm.width) {
                        drawXEnd = PROCESS_REGISTER.currentCosm.width;
                    }
                    if (drawYEnd > PROCESS_REGISTER.currentCosm.height) {
                        drawYEnd = PROCESS_REGISTER.currentCosm.height;
                    }
                    #endregion
                    #region #PAUSING
                    //PAUSE GAME
                    if (!keyboard.IsKeyDown(Keys.Escape) && oldState.IsKeyDown(Keys.Escape)) {
                        // Releasing Escape pushes the pause screen.
                        SCREEN_MANAGER.push_screen("pause");
                    }

                    #region more zoom debug stuff ;yi
                    // Debug-only keys. None of them runs unless PLAYER.debugMode is set.
                    if (PLAYER.debugMode) {
                        //debugCrewDropper dragging
                        if (keyboard.IsKeyDown(Keys.C)) {
                            // While C is held, the first crew member within one tile of the cursor
                            // is grabbed. If none is grabbed, a Monster(6) is added at the cursor
                            // on every frame that C stays down.
                            Vector2 drop = new Vector2(mouse.X + cameraPos.X, mouse.Y + cameraPos.Y);
                            if (debugCrewDropper == null) {
                                foreach (Crew crewMember in PROCESS_REGISTER.currentCosm.crew.Values) {
                                    if (Vector2.Distance(crewMember.position, drop) < tileWidth) {
                                        debugCrewDropper = crewMember;
                                        break;
                                    }
                                }
                            }
                            if (debugCrewDropper == null) {
                                Monster monster = new Monster(6);
                                monster.position = drop;
                                monster.spawned = true;
                                PROCESS_REGISTER.currentCosm.monsters.Add(monster);
                            }
                        }
                        if (!keyboard.IsKeyDown(Keys.C) && oldState.IsKeyDown(Keys.C)) {
                            PLAYER.currentShip.hackingAvailable = 0.5f;
                            PLAYER.currentTeam.ownedShip = 0;
                            Vector2 drop = new Vector2(mouse.X + cameraPos.X, mouse.Y + cameraPos.Y);
                            // Releasing C drops any grabbed crew member at the cursor and clears
                            // the grab.
                            if (debugCrewDropper != null) {
                                debugCrewDropper.position = drop;
                            }
                            debugCrewDropper = null;
                        }
                        if (!keyboard.IsKeyDown(Keys.Insert) && oldState.IsKeyDown(Keys.Insert)) {
                            Vector3 origin = new Vector3(576, 256, 0);
                            origin = new Vector3(mouse.X + cameraPos.X, mouse.Y + cameraPos.Y, 0);
                            // Releasing Insert spawns a particle at the cursor and deals 40 damage
                            // to the player.
                            PARTICLE.systems[19].addParticle(origin, Vector3.Zero, -3.14f, 20);
                            PLAYER.avatar.applyDamage(40, Vector2.Zero, Vector2.Zero);
                        }
                        if (!keyboard.IsKeyDown(Keys.OemOpenBrackets) && oldState.IsKeyDown(Keys.OemOpenBrackets)) {
                            // The bracket keys scale SCREEN_MANAGER.bulletTime up or down by a
                            // factor of 1.2. The pipe key resets it to 1 and toggles full pause.
                            SCREEN_MANAGER.bulletTime *= 1.2f;
                        }
                        if (!keyboard.IsKeyDown(Keys.OemCloseBrackets) && oldState.IsKeyDown(Keys.OemCloseBrackets)) {
                            SCREEN_MANAGER.bulletTime /= 1.2f;
                        }
                        if (!keyboard.IsKeyDown(Keys.OemPipe) && oldState.IsKeyDown(Keys.OemPipe)) {
                            SCREEN_MANAGER.bulletTime = 1.0f;
                            SCREEN_MANAGER.fullPause = !SCREEN_MANAGER.fullPause;
                        }
                        if (!keyboard.IsKeyDown(Keys.P) && oldState.IsKeyDown(Keys.P)) {
                            SCREEN_MANAGER.push_screen("sshot");
                        }
                    }
                    #endregion
                    #region quest journal
                    if (SCREEN_MANAGER.questJournal != null) {
                        // Releasing J toggles the journal. The journal itself updates on every
                        // frame it exists.
                        if (keyboard.IsKeyUp(Keys.J) && oldState.IsKeyDown(Keys.J)) {
                            if (SCREEN_MANAGER.questJournal.journalActive) {
                                SCREEN_MANAGER.questJournal.Close();
                            } else {
                                SCREEN_MANAGER.questJournal.Open();
                            }
                        }
                        SCREEN_MANAGER.questJournal.Update(elapsed, mouseClickState, mouseCollide, 1f);
                    }
                    #endregion
                    #region sector journal when active
                    if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC)) {
                        BattleSessionSC session = PLAYER.currentSession as BattleSessionSC;
                        //update clock stuff here
                        SCREEN_MANAGER.widgetSectorProgress.progressBar.currentValue = session.lootProgress / 10;
                        // Both the loot progress and the goal are divided by 10 before they reach
                        // the bar.
                        SCREEN_MANAGER.widgetSectorProgress.progressBar.maxValue = session.lootGoal / 10;
                        SCREEN_MANAGER.widgetSectorProgress.Update(elapsed, mouseClickState, mouseCollide);
                        // New affixes and the near-star coordinates are pushed to the widget once,
                        // and then the flag is cleared.
                        if (session.newAffixes) {
                            SCREEN_MANAGER.widgetSectorProgress.SetAffixes(session.affixes);
                            SCREEN_MANAGER.widgetSectorProgress.SetCoords("X:" + session.nearStarX + " Y:" + session.nearStarY);
                            session.newAffixes = false;
                        }
                    }
                    #endregion
                    // overMap marks the cursor as being over the HUD (minimap buttons, inventory
                    // button, hotbar) or the team list. It blocks floor clicks and skill firing
                    // for this frame.
                    bool overMap = false;
                    if (mouseCollide.Intersects(mapZoomPlus)) {
                        overMap = true;
                    }
                    if (mouseCollide.Intersects(mapZoomMinus)) {
                        overMap = true;
                    }
                    if (mouseCollide.Intersects(inventoryButton.region)) {
                        overMap = true;
                    }
                    if (mouseCollide.Intersects(slot1)) {
                        overMap = true;
                    }
                    if (mouseCollide.Intersects(slot2)) {
                        overMap = true;
                    }
                    if (mouseCollide.Intersects(slot3)) {
                        overMap = true;
                    }
                    if (mouseCollide.Intersects(slot4)) {
                        overMap = true;
                    }

                    string caught = null;
                    if (PLAYER.currentGame != null && PLAYER.currentGame.team != null) {
                        Rectangle mouseCollider = new Rectangle((int)mousePos.X, (int)mousePos.Y, 1, 1);
                        // team.select with a screen rectangle returns the name of the crew entry
                        // under the cursor, or null if there is none.
                        caught = PLAYER.currentGame.team.select(mouseCollider);
                        if (caught != null) {
                            overMap = true;
                        } else if (mouseCollider.Intersects(PLAYER.currentGame.team.followCollide)) {
                            overMap = true;
                        }
                    }

                    if (mouse.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed) {
                        // Clicking a crew entry in the team list toggles the selection: clicking
                        // the same member again deselects, and clicking another selects and
                        // highlights them.
                        if (caught != null) {
                            foreach (Crew cr in PROCESS_REGISTER.currentCosm.crew.Values) {
                                if (cr.name == caught) {
                                    if (cr == selected) {
                                        selected = null;
                                    } else {
                                        selected = cr;
                                        PLAYER.currentGame.team.select(selected.name);
                                    }
                                    break;
                                }
                            }
                        }
                        if (PLAYER.currentGame != null && PLAYER.currentGame.team != null) {
                            Rectangle mouseCollider = new Rectangle((int)mousePos.X, (int)mousePos.Y, 1, 1);
                            // Clicking the follow box toggles the team order between 0 and the
                            // team's home id.
                            if (mouseCollider.Intersects(PLAYER.currentGame.team.followCollide)) {
                                if (PLAYER.currentTeam.orderid == 0) {
                                    PLAYER.currentTeam.orderid = PLAYER.currentTeam.homeid;
                                } else {
                                    PLAYER.currentTeam.orderid = 0;
                                }
                            }
                        }
                        if (mouseCollide.Intersects(mapZoomPlus)) {
                            // The map zoom doubles or halves and stays within 1, 2 or 4. Other
                            // values would break the 258 / level and 32 / level sizing.
                            mapZoomLevel = Math.Min(4, mapZoomLevel * 2);
                        }
                        if (mouseCollide.Intersects(mapZoomMinus)) {
                            mapZoomLevel = Math.Max(1, mapZoomLevel / 2);
                        }
                        if (mouseCollide.Intersects(inventoryButton.region)) {
                            if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC)) {
                                (PLAYER.currentSession as BattleSessionSC).inventoryOpened();
                            } else {
                                openInventory();
                            }
                        }
                        if (mouseCollide.Intersects(slot1)) {
                            PLAYER.avatar.quickSlot(0);
                            setSlots(0);
                        }
                        if (mouseCollide.Intersects(slot2)) {
                            PLAYER.avatar.quickSlot(1);
                            setSlots(1);
                        }
                        if (mouseCollide.Intersects(slot3)) {
                            PLAYER.avatar.quickSlot(2);
                            setSlots(2);
                        }
                        if (mouseCollide.Intersects(slot4)) {
                            PLAYER.avatar.quickSlot(3);
                            setSlots(3);
                        }
                    }
                    #region clicking things
                    // Operator precedence groups this as (not over a widget AND binding 6 held AND
                    // a left release) OR a release of binding 7, so binding 7 issues a click even
                    // while the cursor is over the minimap buttons, hotbar or crew list.
                    if (!overMap && (CONFIG.keyBindings[6].isPressed(pressedKeys, mouse) && mouse.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed) || CONFIG.keyBindings[7].wasJustReleased(oldKeys, pressedKeys, oldMouse, mouse)) {
                        // Clicks are ignored while this screen holds the session paused, and at
                        // most one is accepted every 0.5 s.
                        if (clickCooldown <= 0 && !pause) {
                            clickCooldown = 0.5f;                      
                            Vector2 newPosition = mousePos + cameraPos;
                            Rectangle swapCollide = new Rectangle((int)newPosition.X - 30, (int)newPosition.Y - 30, 60, 60);
                            // The 60 px pick box is offset by 30 * constantScale around the world
                            // hit point. Its size stays at 60 world px.
                            swapCollide.X = (mouseWorldPos.X - (int)(30f * constantScale));
                            swapCollide.Y = (mouseWorldPos.Y - (int)(30f * constantScale));
                            swapCollide.Width = 60;
                            swapCollide.Height = 60;
                            newPosition = mouseWorldPos.Location.ToVector2();
                            bool clicked = true;
                            foreach (Crew cr in PROCESS_REGISTER.currentCosm.crew.Values) {
                                // A click on a crew member of the player's own faction, other than
                                // the player, selects that member instead of issuing a move order.
                                if (cr != PLAYER.avatar && cr.faction == PLAYER.avatar.faction && swapCollide.Intersects(cr.bbox)) {
                                    selected = cr;
                                    if (PLAYER.currentGame != null && PLAYER.currentGame.team != null) {
                                        PLAYER.currentGame.team.select(selected.name);
                                    }
                                    clicked = false;
                                    break;
                                }
                            }
                            // Clicking a visible docked portal orders the team to the docked
                            // parent's id and spawns a marker. clicked stays true, so the move
                            // order or tile click below is also issued.
                            if (clicked) {
                                foreach (InsideDockSpot spot in PROCESS_REGISTER.currentCosm.portals) {
                                    if (spot.visible && swapCollide.Intersects(spot.collideRegion) && spot.lockToUse != null && spot.lockToUse.spot != null && spot.lockToUse.spot.docked != null) {
                                        PLAYER.currentTeam.orderid = spot.lockToUse.spot.docked.parent.id;
                                        PARTICLE.systems[22].addParticle(new Vector3(newPosition, 0), 0.35f, 1.65f, 8, 52, 0.08f, 0x01, 0x00);
                                        clicked = true;
                                    }
                                }
                            }
                            if (clicked) {
                                if (selected != null) {
                                    // Trace: a click at floor point (100, 50) on a cosm 40 tiles
                                    // wide lands on tile (6, 3), so the target is 6 + 3 * 40 =
                                    // 126.
                                    float fClickX = newPosition.X / tileWidth;
                                    int clickX = (int)fClickX;
                                    float fClickY = newPosition.Y / tileHeight;
                                    int clickY = (int)fClickY;

                                    // The lower bound tests the float values because the int cast
                                    // truncates toward zero, so -0.5 would become 0 and pass.
                                    if (fClickX >= 0 && fClickY >= 0 && clickX < PROCESS_REGISTER.currentCosm.width && clickY < PROCESS_REGISTER.currentCosm.height) {
                                        // Order target is the row-major tile index under the
                                        // click. The order is stored under the selected crew's id,
                                        // and the selection is then cleared.
                                        uint target = (uint)(clickX + (clickY * PROCESS_REGISTER.currentCosm.width));
                                        PROCESS_REGISTER.currentCosm.orders[selected.id] = target;
                                    }
                                    selected = null;
                                } else {
                                    float fClickX = newPosition.X / tileWidth;
                                    int clickX = (int)fClickX;
                                    float fClickY = newPosition.Y / tileHeight;
                                    int clickY = (int)fClickY;

                                    if (fClickX >= 0 && fClickY >= 0 && clickX < PROCESS_REGISTER.currentCosm.width && clickY < PROCESS_REGISTER.currentCosm.height) {
                                        int target = clickX + (clickY * PROCESS_REGISTER.currentCosm.width);
                                        // With nothing selected, the clicked tile index is queued
                                        // for the cosm to handle.
                                        PROCESS_REGISTER.currentCosm.leftClicks.Enqueue(target);
                                    }
                                }
                                // The click marker spawns even when the point was outside the
                                // cosm.
                                PARTICLE.systems[22].addParticle(new Vector3(newPosition, 0), 0.35f, 1.65f, 8, 52, 0.08f, 0x01, 0x00);
                            }
                        }
                    } else if (!pause && PLAYER.avatar.state != CrewState.dead) {
                        // A skill fires only while binding 5 is held, the cursor is off the UI,
                        // and both an item and a skill are held. Network sessions go through
                        // netActivate.
                        if ((CONFIG.keyBindings[5].isPressed(pressedKeys, mouse) && !overMap && PLAYER.avatar.heldItem != null && PLAYER.avatar.heldSkill != null) && !mouseCollide.Intersects(inventoryButton.region)) {
                            // The skill target is the floor point under the cursor.
                            PLAYER.avatar.target.X = mouseWorldPos.X;
                            PLAYER.avatar.target.Y = mouseWorldPos.Y;
                            // Multi-cosm sessions send the activation through netActivate, with
                            // the session cast to BattleSessionSC. Single sessions activate
                            // locally.
                            if (PROCESS_REGISTER.multi_cosm != null) {
                                PLAYER.avatar.heldSkill.netActivate(PLAYER.avatar, PROCESS_REGISTER.currentCosm, PLAYER.avatar.target, PLAYER.currentSession as BattleSessionSC);
                                PLAYER.avatar.bodyPointing = true;
                            } else {
                                PLAYER.avatar.heldSkill.activate(PLAYER.avatar, PROCESS_REGISTER.currentCosm, PLAYER.avatar.target);
                                PLAYER.avatar.bodyPointing = true;
                            }

                        }
                        
                        // Aiming updates on every frame a skill is held, given the floor point and
                        // the screen cursor, even when nothing fires.
                        if (PLAYER.avatar.heldSkill != null && !mouseCollide.Intersects(inventoryButton.region)) {
                            PLAYER.avatar.heldSkill.aim(PLAYER.avatar, PROCESS_REGISTER.currentCosm, new Vector2(mouseWorldPos.X, mouseWorldPos.Y), mousePos);
                        }
                    }
                    // While nothing is selected, the team list highlight is cleared on every
                    // frame.
                    if (selected == null && PLAYER.currentGame != null && PLAYER.currentGame.team != null) {
                        PLAYER.currentGame.team.clearSelect();
                    }
                    #endregion
                    #endregion
                    inputHandled = true;
                }
            }
            // Escape unfocuses chat only when the world-input block did not run this frame, for
            // example while chat has focus or the station map is open.
            if(!inputHandled && SCREEN_MANAGER.widgetChat != null && !keyboard.IsKeyDown(Keys.Escape) && oldState.IsKeyDown(Keys.Escape)) {
                SCREEN_MANAGER.widgetChat.Unfocus();
            }
            // Releasing Escape closes the station map.
            if (widgetStationMap.widgetActive && !keyboard.IsKeyDown(Keys.Escape) && oldState.IsKeyDown(Keys.Escape)) {
                widgetStationMap.Close();
            }
            // Holding the right button opens the crosshair, or for the repair lathe closes it and
            // raises the damage overlay. Both values are clamped below: phase 0..1 and overlay
            // 0..0.2.
            if (mouse.RightButton == ButtonState.Pressed) {
                if (PLAYER.avatar.heldSkill != null && PLAYER.avatar.heldSkill.GetType() == typeof(RepairLathe)) {
                    // The steps are per frame, not scaled by elapsed. At 60 fps the crosshair
                    // opens in 10 frames, about 0.17 s, and the overlay reaches 0.2 in the same
                    // time.
                    crosshairPhase -= 0.1f;
                    damageOverlaIntensity += 0.02f;
                } else {
                    crosshairPhase += 0.1f;
                    damageOverlaIntensity -= 0.02f;
                }
            } else {
                crosshairPhase -= 0.1f;
                damageOverlaIntensity -= 0.02f;
            }
            damageOverlaIntensity = MathHelper.Clamp(damageOverlaIntensity, 0, 0.2f);
            crosshairPhase = MathHelper.Clamp(crosshairPhase, 0, 1);
            // Runs after mousePos was updated above, so the crosshair follows this frame's cursor.
            updateCrosshair();
            // The previous-frame states must be saved last. Every "just released" test above
            // compares against them.
            oldKeys = pressedKeys;
            oldState = keyboard;
            oldMouse = mouse;
        }
        /// <summary>
        /// Builds the crosshair quad for the current cursor. The 'b' corners form a box 20 px long
        /// along the aim and 2 * 20 * currentAngle * 2 px wide across it: currentAngle 0.1 gives ±4
        /// px, so 8 px wide. Without a gun, run is zero and the open shape is a 20 px line along
        /// the aim.
        /// </summary>
        void updateCrosshair() {
            // The cursor sitting exactly on the screen centre would make Normalize divide by zero,
            // so the crosshair keeps its last shape.
            if (mousePos == screenCenter) {
                return;
            }
            Gun gun = null;
            // Only an item of exact type Gun counts. Any other held item gives zero spread.
            if (PLAYER.avatar.heldItem != null && PLAYER.avatar.heldItem.GetType() == typeof(Gun)) {
                gun = PLAYER.avatar.heldItem as Gun;
            }
            Vector2 norm1 = Vector2.Normalize(mousePos - screenCenter);
            // Perpendicular to the aim direction. The gun's current spread angle opens the
            // crosshair sideways by 2 * angle per unit.
            Vector2 norm2 = new Vector2(norm1.Y, -norm1.X);
            Vector2 run = Vector2.Zero;
            if (gun != null) {
                run = norm2 * (gun.currentAngle * 2);
            }
            pos1b = new Vector3(-20 * run + -10 * norm1, 0);
            pos2b = new Vector3(+20 * run + -10 * norm1, 0);
            pos3b = new Vector3(-20 * run + 10 * norm1, 0);
            pos4b = new Vector3(+20 * run + 10 * norm1, 0);

            // crosshairPhase 0 gives the resting pointer shape (the 'a' corners). Phase 1 gives
            // the open spread crosshair (the 'b' corners).
            pos1 = Vector3.Lerp(pos1a, pos1b, crosshairPhase);
            pos2 = Vector3.Lerp(pos2a, pos2b, crosshairPhase);
            pos3 = Vector3.Lerp(pos3a, pos3b, crosshairPhase);
            pos4 = Vector3.Lerp(pos4a, pos4b, crosshairPhase);
            
            chVertexArray[0].Position = pos1;
            chVertexArray[1].Position = pos2;
            chVertexArray[2].Position = pos3;
            chVertexArray[3].Position = pos4;

            Color crosshairColor = Color.Lerp(pointerColor, crossColor, crosshairPhase);
            chVertexArray[0].Color = crosshairColor;
            chVertexArray[1].Color = crosshairColor;
            chVertexArray[2].Color = crosshairColor;
            chVertexArray[3].Color = crosshairColor;

            // Uploads all four vertices on each call; Draw binds the buffer as it is.
            chVertexBuffer.SetData<VertexPositionColorTexture>(chVertexArray, 0, 4);
        }
        //update the Application state when the player is driving
        void updateInventory(float elapsed)
        {
            // Drives the inventory overlay while drawMode is 1. It updates the overlay, and when
            // the overlay escapes or is gone it returns to normal mode and unpauses if this screen
            // paused the session.
            KeyboardState keyboard = Keyboard.GetState();
            MouseState mouse = Microsoft.Xna.Framework.Input.Mouse.GetState();
            Keys[] pressedKeys = keyboard.GetPressedKeys();
            mousePos.X = mouse.X;
            mousePos.Y = mouse.Y;

            if (inventoryOverlay == null) {
                drawMode = 0;
                if (pause) {
                    PLAYER.currentSession.unpause();
                    pause = false;
                }
            } else {
                bool escape;
                if (CONFIG.debugInventory) {
                    // With debugInventory set, overlay exceptions propagate. Otherwise any
                    // exception closes the overlay.
                    escape = inventoryOverlay.update(elapsed);
                } else {
                    // Outside inventory debugging, an exception in the overlay closes it instead
                    // of crashing the screen.
                    try {
                        escape = inventoryOverlay.update(elapsed);
                    } catch {
                        escape = true;
                    }
                }
                if (escape) {
                    drawMode = 0;
                    inventoryOverlay = null;
                    if (pause) {
                        PLAYER.currentSession.unpause();
                        pause = false;
                    }
                }
            }

            // Saving input here as well means the release that closed the inventory is already in
            // the previous state when play resumes, so it does not also count as a floor click.
            oldKeys = pressedKeys;
            oldState = keyboard;
            oldMouse = mouse;
        }
        //like an actual mouse click, yea
        //also includes other drags and stuff
        void updateMouseAction(MouseState currentMouse, MouseState lastMouse) {
            // Later checks override earlier ones. Right-button and middle-button states therefore
            // win over left ones, and shift plus a left release becomes shiftLeftClick.
            mouseClickState = MouseAction.none;
            // Trace: left held in both frames and right released this frame after being held gives
            // leftDrag, which rightClick then overrides. With the left button up and untouched,
            // the result is leftRelease, not none.
            if (currentMouse.LeftButton == ButtonState.Released) {
                mouseClickState = MouseAction.leftRelease;
            }
            if (currentMouse.LeftButton == ButtonState.Released && lastMouse.LeftButton == ButtonState.Pressed) {
                mouseClickState = MouseAction.leftClick;
            }
            if (currentMouse.LeftButton == ButtonState.Pressed && lastMouse.LeftButton == ButtonState.Pressed) {
                mouseClickState = MouseAction.leftDrag;
            }
            if (currentMouse.RightButton == ButtonState.Pressed && lastMouse.RightButton == ButtonState.Pressed) {
                mouseClickState = MouseAction.rightDrag;
            }
            if (currentMouse.RightButton == ButtonState.Released && lastMouse.RightButton == ButtonState.Pressed) {
                mouseClickState = MouseAction.rightClick;
            }
            if (currentMouse.LeftButton == ButtonState.Released && lastMouse.LeftButton == ButtonState.Pressed) {
                if (Keyboard.GetState().IsKeyDown(Keys.LeftShift)) {
                    mouseClickState = MouseAction.shiftLeftClick;
                }
            }
            if (currentMouse.MiddleButton == ButtonState.Pressed && lastMouse.MiddleButton == ButtonState.Pressed) {
                mouseClickState = MouseAction.middleDrag;
            }
        }
        /// <summary>
        /// Rewrites both the UV pairs and the sheet data for a rectangle of tiles and uploads only
        /// that rectangle. The arrays are filled from index 0 as a packed window with rows width
        /// tiles long, so they serve as scratch space without being resized.
        /// </summary>
        public void updateUV2(int startX, int startY, int w, int h) {
            // Clamps the window into the cosm so the partial SetData rectangle never leaves the
            // texture. A window past the right or bottom edge shrinks to what is left.
            startX = MathHelper.Clamp(startX, 0, PROCESS_REGISTER.currentCosm.width - 1);
            startY = MathHelper.Clamp(startY, 0, PROCESS_REGISTER.currentCosm.height - 1);

            // Trace: on a cosm 100 wide, startX 90 with w 30 gives a width of 10.
            int width = Math.Min(PROCESS_REGISTER.currentCosm.width - startX, w);
            int height = Math.Min(PROCESS_REGISTER.currentCosm.height - startY, h);

            // Columns are the outer loop, but the index arithmetic, not the loop order, decides
            // where each tile lands.
            for (int checkX = startX; checkX < width + startX; checkX++) {
                for (int checkY = startY; checkY < height + startY; checkY++) {
                    ModTile checkingTile = PROCESS_REGISTER.currentCosm.tiles[checkY * PROCESS_REGISTER.currentCosm.width + checkX];
                    // Tiles with a sheet id of 0 or more have art. Negative ids are handled in the
                    // else branch.
                    if (checkingTile.tileSheet >= 0) {
                        // Walls (tiles that are both blocking and air-blocking) keep full air in Y
                        // and carry a brightness in Z.
                        if (checkingTile.blocking && checkingTile.airBlocking) {
                            switch (checkingTile.rotation) {
                                case 0:
                                    // Each tile owns two Vector2 entries in the LUT: the first and
                                    // second corners of its art rectangle on a 2048 px sheet. They
                                    // are inset by half a texel so sampling does not bleed into
                                    // neighbouring tiles. The order of the corners encodes the
                                    // rotation or mirroring.
                                    bitmapArray[(checkX - startX) * 2 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Left + 0.5f) / 2048f, (checkingTile.artSource.Top + 0.5f) / 2048f);
                                    bitmapArray[(checkX - startX) * 2 + 1 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Right + 0.5f) / 2048f, (checkingTile.artSource.Bottom + 0.5f) / 2048f);
                                    break;
                                case 1:
                                    // Rotations 1, 3, 6 and 7 store a negated V. The sign is the
                                    // only way the shader can tell these orientations apart from
                                    // the plain corner swaps, so it must be kept.
                                    bitmapArray[(checkX - startX) * 2 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Left + 0.5f) / 2048f, -(checkingTile.artSource.Bottom - 0.5f) / 2048f);
                                    bitmapArray[(checkX - startX) * 2 + 1 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Right + 0.5f) / 2048f, -(checkingTile.artSource.Top - 0.5f) / 2048f);
                                    break;
                                case 2:
                                    bitmapArray[(checkX - startX) * 2 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Right - 0.5f) / 2048f, (checkingTile.artSource.Bottom - 0.5f) / 2048f);
                                    bitmapArray[(checkX - startX) * 2 + 1 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Left - 0.5f) / 2048f, (checkingTile.artSource.Top - 0.5f) / 2048f);
                                    break;
                                case 3:
                                    bitmapArray[(checkX - startX) * 2 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Right - 0.5f) / 2048f, -(checkingTile.artSource.Top + 0.5f) / 2048f);
                                    bitmapArray[(checkX - startX) * 2 + 1 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Left - 0.5f) / 2048f, -(checkingTile.artSource.Bottom + 0.5f) / 2048f);
                                    break;
                                case 4:
                                    bitmapArray[(checkX - startX) * 2 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Right - 0.5f) / 2048f, (checkingTile.artSource.Top + 0.5f) / 2048f);
                                    bitmapArray[(checkX - startX) * 2 + 1 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Left - 0.5f) / 2048f, (checkingTile.artSource.Bottom + 0.5f) / 2048f);
                                    break;
                                case 5:
                                    bitmapArray[(checkX - startX) * 2 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Left + 0.5f) / 2048f, (checkingTile.artSource.Bottom - 0.5f) / 2048f);
                                    bitmapArray[(checkX - startX) * 2 + 1 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Right + 0.5f) / 2048f, (checkingTile.artSource.Top - 0.5f) / 2048f);
                                    break;
                                case 6:
                                    bitmapArray[(checkX - startX) * 2 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Left + 0.5f) / 2048f, -(checkingTile.artSource.Top + 0.5f) / 2048f);
                                    bitmapArray[(checkX - startX) * 2 + 1 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Right + 0.5f) / 2048f, -(checkingTile.artSource.Bottom + 0.5f) / 2048f);
                                    break;
                                case 7:
                                    bitmapArray[(checkX - startX) * 2 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Right - 0.5f) / 2048f, -(checkingTile.artSource.Bottom - 0.5f) / 2048f);
                                    bitmapArray[(checkX - startX) * 2 + 1 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Left - 0.5f) / 2048f, -(checkingTile.artSource.Top - 0.5f) / 2048f);
                                    break;
                            }

                            if (checkingTile.owner != null && checkingTile.owner.type == ModuleType.conduit) {
                                Conduit checking = checkingTile.owner as Conduit;
                                // Channel Z is a brightness term. For a conduit, glow 0.3 gives 2
                                // * 0.5 * 0.8 = 0.8. For a capacitor it is the charge fraction.
                                sheetArray[checkX - startX + ((checkY - startY) * width)] = new Vector4((float)checkingTile.tileSheet, 1, (2 * (checking.glow + 0.2f) * 0.8f), 0);
                            } else if (checkingTile.owner != null && checkingTile.owner.type == ModuleType.capacitor) {
                                Powered checking = checkingTile.owner as Powered;
                                // Capacitors show stored power over capacity, so 30 of 120 gives
                                // 0.25.
                                sheetArray[checkX - startX + ((checkY - startY) * width)] = new Vector4((float)checkingTile.tileSheet, 1, checking.currentPower / checking.capacity, 0);
                            } else {
                                sheetArray[checkX - startX + ((checkY - startY) * width)] = new Vector4((float)checkingTile.tileSheet, 1, 1, 0);
                            }
                        } else {
                            switch (checkingTile.rotation) {
                                case 0:
                                    bitmapArray[(checkX - startX) * 2 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Left + 0.5f) / 2048f, (checkingTile.artSource.Top + 0.5f) / 2048f);
                                    bitmapArray[(checkX - startX) * 2 + 1 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Right + 0.5f) / 2048f, (checkingTile.artSource.Bottom + 0.5f) / 2048f);
                                    break;
                                case 1:
                                    bitmapArray[(checkX - startX) * 2 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Left + 0.5f) / 2048f, -(checkingTile.artSource.Bottom - 0.5f) / 2048f);
                                    bitmapArray[(checkX - startX) * 2 + 1 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Right + 0.5f) / 2048f, -(checkingTile.artSource.Top - 0.5f) / 2048f);
                                    break;
                                case 2:
                                    bitmapArray[(checkX - startX) * 2 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Right - 0.5f) / 2048f, (checkingTile.artSource.Bottom - 0.5f) / 2048f);
                                    bitmapArray[(checkX - startX) * 2 + 1 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Left - 0.5f) / 2048f, (checkingTile.artSource.Top - 0.5f) / 2048f);
                                    break;
                                case 3:
                                    bitmapArray[(checkX - startX) * 2 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Right - 0.5f) / 2048f, -(checkingTile.artSource.Top + 0.5f) / 2048f);
                                    bitmapArray[(checkX - startX) * 2 + 1 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Left - 0.5f) / 2048f, -(checkingTile.artSource.Bottom + 0.5f) / 2048f);
                                    break;
                                case 4:
                                    bitmapArray[(checkX - startX) * 2 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Right - 0.5f) / 2048f, (checkingTile.artSource.Top + 0.5f) / 2048f);
                                    bitmapArray[(checkX - startX) * 2 + 1 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Left - 0.5f) / 2048f, (checkingTile.artSource.Bottom + 0.5f) / 2048f);
                                    break;
                                case 5:
                                    bitmapArray[(checkX - startX) * 2 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Left + 0.5f) / 2048f, (checkingTile.artSource.Bottom - 0.5f) / 2048f);
                                    bitmapArray[(checkX - startX) * 2 + 1 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Right + 0.5f) / 2048f, (checkingTile.artSource.Top - 0.5f) / 2048f);
                                    break;
                                case 6:
                                    bitmapArray[(checkX - startX) * 2 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Left + 0.5f) / 2048f, -(checkingTile.artSource.Top + 0.5f) / 2048f);
                                    bitmapArray[(checkX - startX) * 2 + 1 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Right + 0.5f) / 2048f, -(checkingTile.artSource.Bottom + 0.5f) / 2048f);
                                    break;
                                case 7:
                                    bitmapArray[(checkX - startX) * 2 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Right - 0.5f) / 2048f, -(checkingTile.artSource.Bottom - 0.5f) / 2048f);
                                    bitmapArray[(checkX - startX) * 2 + 1 + ((checkY - startY) * width * 2)] = new Vector2((checkingTile.artSource.Left - 0.5f) / 2048f, -(checkingTile.artSource.Top - 0.5f) / 2048f);
                                    break;
                            }
                            // For walkable tiles, channel Y carries the air level scaled from
                            // 0..255 to 0..1.
                            sheetArray[checkX - startX + ((checkY - startY) * width)] = new Vector4((float)checkingTile.tileSheet, (float)checkingTile.air / 255f, 1, 0);
                        }
                    } else {
                        // Empty tiles with a negative sheet id get zero UVs, and the shader
                        // selects them by the sheet id alone.
                        bitmapArray[(checkX - startX) * 2 + ((checkY - startY) * width * 2)] = new Vector2(0, 0);
                        bitmapArray[(checkX - startX) * 2 + 1 + ((checkY - startY) * width * 2)] = new Vector2(0, 0);
                        sheetArray[checkX - startX + ((checkY - startY) * width)] = new Vector4((float)checkingTile.tileSheet, 1, 1, 0);
                    }
                }
            }
            // The LUT texture is twice the cosm width because every tile takes two texels. The
            // source rectangle therefore starts at startX * 2.
            uvLUTmap.SetData<Vector2>(0, new Rectangle(startX * 2, startY, width * 2, height), bitmapArray, 0, width * height * 2);
            // The sheet data is one texel per tile, so its rectangle matches the tile window
            // exactly.
            uvSheetmap.SetData<Vector4>(0, new Rectangle(startX, startY, width, height), sheetArray, 0, width * height);
        }
        /// <summary>
        /// Per-frame refresh of the sheet data only, for the window Draw is about to show: air,
        /// conduit glow and capacitor charge change over time. The UVs are not touched, so a change
        /// to a tile's art or rotation appears only after buildUV2 or updateUV2.
        /// </summary>
        public void updateUV3(int startX, int startY, int w, int h) {
            startX = MathHelper.Clamp(startX, 0, PROCESS_REGISTER.currentCosm.width - 1);
            startY = MathHelper.Clamp(startY, 0, PROCESS_REGISTER.currentCosm.height - 1);

            int width = Math.Min(PROCESS_REGISTER.currentCosm.width - startX, w);
            int height = Math.Min(PROCESS_REGISTER.currentCosm.height - startY, h);

            for (int checkX = startX; checkX < width + startX; checkX++) {
                for (int checkY = startY; checkY < height + startY; checkY++) {
                    ModTile checkingTile = PROCESS_REGISTER.currentCosm.tiles[checkY * PROCESS_REGISTER.currentCosm.width + checkX];
                    if (checkingTile.tileSheet >= 0) {
                        if (checkingTile.blocking && checkingTile.airBlocking) {
                            if (checkingTile.owner != null && checkingTile.owner.type == ModuleType.conduit) {
                                Conduit checking = checkingTile.owner as Conduit;
                                sheetArray[checkX - startX + ((checkY - startY) * width)] = new Vector4((float)checkingTile.tileSheet, 1, (2 * (checking.glow + 0.2f) * 0.8f), 0);
                            } else if (checkingTile.owner != null && checkingTile.owner.type == ModuleType.capacitor) {
                                Powered checking = checkingTile.owner as Powered;
                                sheetArray[checkX - startX + ((checkY - startY) * width)] = new Vector4((float)checkingTile.tileSheet, 1, checking.currentPower / checking.capacity, 0);
                            } else {
                                sheetArray[checkX - startX + ((checkY - startY) * width)] = new Vector4((float)checkingTile.tileSheet, 1, 1, 0);
                            }
                        } else {
                            if (checkingTile.owner != null && checkingTile.owner.type == ModuleType.conduit) {
                                Conduit checking = checkingTile.owner as Conduit;
                                // Walkable conduit tiles glow too, scaled by 2 * 1.2, so glow 0.5
                                // gives 1.2.
                                sheetArray[checkX - startX + ((checkY - startY) * width)] = new Vector4((float)checkingTile.tileSheet, (float)checkingTile.air / 255f, 2 * (checking.glow) * 1.2f, 0);
                            } else {
                                // A Z of -1 marks a walkable tile that is not a conduit. buildUV2
                                // uses the same -1 marker for non-blocking tiles.
                                sheetArray[checkX - startX + ((checkY - startY) * width)] = new Vector4((float)checkingTile.tileSheet, (float)checkingTile.air / 255f, -1f, 0);
                            }
                        }
                    } else {
                        sheetArray[checkX - startX + ((checkY - startY) * width)] = new Vector4((float)checkingTile.tileSheet, 1, 1, 0);
                    }
                }
            }
            uvSheetmap.SetData<Vector4>(0, new Rectangle(startX, startY, width, height), sheetArray, 0, width * height);
            // Each redraw also advances the heat map by one row.
            updateHeat();
        }
        public void updateHeat() {
            // Refreshes one row per call and wraps to row 0 after the last row. A cosm 100 rows
            // tall therefore gets a full heat refresh every 100 frames.
            if (heatScanline < PROCESS_REGISTER.currentCosm.height - 1) {
                heatScanline++;
            } else {
                heatScanline = 0;
            }
            int startY = heatScanline;
            int width = PROCESS_REGISTER.currentCosm.width;
            int height = 1;
            // Every tile in the row is written, so a reactor that cools or leaves the row reads 0
            // on the next pass.
            for (int checkX = 0; checkX < width; checkX++) {
                ModTile checkingTile = PROCESS_REGISTER.currentCosm.tiles[startY * PROCESS_REGISTER.currentCosm.width + checkX];
                if (checkingTile.tileSheet >= 0) {
                    if (checkingTile.blocking && checkingTile.airBlocking) {
                        if (checkingTile.owner != null && checkingTile.owner.type == ModuleType.reactor) {
                            Reactor checking = checkingTile.owner as Reactor;
                            // Heat is the reactor's fill fraction, written only on reactor wall
                            // tiles. Every other tile reads 0.
                            heatArray[checkX] = checking.heat / checking.heatCapacity;
                        } else {
                            heatArray[checkX] = 0;
                        }
                    } else {
                        heatArray[checkX] = 0;
                    }
                } else {
                    heatArray[checkX] = 0;
                }
            }
            // Uploads one row at startY. The array holds exactly width floats.
            uvHeatmap.SetData<float>(0, 0, new Rectangle(0, startY, width, height), heatArray, 0, width * height);
        }
        /// <summary>
        /// Full rebuild for currentCosm: the damage targets and their camera, then fresh LUT, sheet
        /// and heat textures filled from every tile. PLAYER.currentShip must be set, because its
        /// bot is shared with the hacking screen at the end. Air in the sheet's Y starts at 1
        /// everywhere, and updateUV3 writes the live values for visible tiles on each frame.
        /// </summary>
        public void buildUV2() {
            if (damageRTa != null) {
                damageRTa.Dispose();
                damageRTb.Dispose();
            }
            // The damage targets hold 2 texels per tile (damageRTupscale), so a 100x60 cosm gives
            // 200x120.
            damageRTa = new RenderTarget2D(SCREEN_MANAGER.Device, currentCosm.width * damageRTupscale, currentCosm.height * damageRTupscale, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            damageRTb = new RenderTarget2D(SCREEN_MANAGER.Device, currentCosm.width * damageRTupscale, currentCosm.height * damageRTupscale, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            // Places the damage camera so the whole upscaled cosm height exactly fills a 45° view,
            // which maps the cosm 1:1 onto the damage targets for the signature particles.
            float zDepth = (float)((1 / Math.Tan(MathHelper.PiOver4 / 2)) * ((currentCosm.height * damageRTupscale) / 2));
            // Each new cosm starts marked at the closest normal zoom, and the extra-zoom check in
            // updateInput reads this flag.
            zoomMax = true;
            
            // Trace: a cosm 60 tiles high gives a 120-texel target and a camera distance of about
            // 2.414 * 60 ≈ 144.9 from the centre.
            Vector3 cameraPosition = new Vector3((currentCosm.width * damageRTupscale) / 2, (currentCosm.height * damageRTupscale) / 2, 0.0f);
            Matrix viewMatrix = Matrix.CreateLookAt(new Vector3(cameraPosition.X, cameraPosition.Y, zDepth), cameraPosition, Vector3.Up);
            // This damage-space camera is exposed through static fields.
            globalView = viewMatrix;
            float aspectRatio = (float)(currentCosm.width * damageRTupscale) / (float)(currentCosm.height * damageRTupscale);
            Matrix projectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, 1f, 40000f);
            globalProjection = projectionMatrix;
            // The signature particle camera matches this damage camera, so spawnFire's heat marks
            // land in the same texel space.
            PARTICLE.setSigCamera(viewMatrix, projectionMatrix);
            if (uvLUTmap != null) {
                uvLUTmap.Dispose();
            }
            if (uvSheetmap != null) {
                uvSheetmap.Dispose();
            }
            // Vector2, Vector4 and Single formats store float values, so negative UVs and negative
            // sheet ids survive the upload.
            uvLUTmap = new Texture2D(SCREEN_MANAGER.Device, currentCosm.width * 2, currentCosm.height, false, SurfaceFormat.Vector2);
            uvSheetmap = new Texture2D(SCREEN_MANAGER.Device, currentCosm.width, currentCosm.height, false, SurfaceFormat.Vector4);
            uvHeatmap = new Texture2D(SCREEN_MANAGER.Device, currentCosm.width, currentCosm.height, false, SurfaceFormat.Single);
            bitmapArray = new Vector2[currentCosm.width * currentCosm.height * 2];
            sheetArray = new Vector4[currentCosm.width * currentCosm.height];
            // Only one row is buffered, because updateHeat uploads a single scanline at a time.
            heatArray = new float[currentCosm.width];
            // Row-major like the tile array, so tile i's UV pair sits at 2i and 2i + 1.
            for (int i = 0; i < currentCosm.width * currentCosm.height; i++) {

                ModTile checkingTile = currentCosm.tiles[i];
                if (checkingTile.tileSheet >= 0) {
                    switch (checkingTile.rotation) {
                        case 0:
                            bitmapArray[i * 2] = new Vector2((checkingTile.artSource.Left + 0.5f) / 2048f, (checkingTile.artSource.Top + 0.5f) / 2048f);
                            bitmapArray[i * 2 + 1] = new Vector2((checkingTile.artSource.Right + 0.5f) / 2048f, (checkingTile.artSource.Bottom + 0.5f) / 2048f);
                            break;
                        case 1:
                            bitmapArray[i * 2] = new Vector2((checkingTile.artSource.Left + 0.5f) / 2048f, -(checkingTile.artSource.Bottom - 0.5f) / 2048f);
                            bitmapArray[i * 2 + 1] = new Vector2((checkingTile.artSource.Right + 0.5f) / 2048f, -(checkingTile.artSource.Top - 0.5f) / 2048f);
                            break;
                        case 2:
                            bitmapArray[i * 2] = new Vector2((checkingTile.artSource.Right - 0.5f) / 2048f, (checkingTile.artSource.Bottom - 0.5f) / 2048f);
                            bitmapArray[i * 2 + 1] = new Vector2((checkingTile.artSource.Left - 0.5f) / 2048f, (checkingTile.artSource.Top - 0.5f) / 2048f);
                            break;
                        case 3:
                            bitmapArray[i * 2] = new Vector2((checkingTile.artSource.Right - 0.5f) / 2048f, -(checkingTile.artSource.Top + 0.5f) / 2048f);
                            bitmapArray[i * 2 + 1] = new Vector2((checkingTile.artSource.Left - 0.5f) / 2048f, -(checkingTile.artSource.Bottom + 0.5f) / 2048f);
                            break;
                        case 4:
                            bitmapArray[i * 2] = new Vector2((checkingTile.artSource.Right - 0.5f) / 2048f, (checkingTile.artSource.Top + 0.5f) / 2048f);
                            bitmapArray[i * 2 + 1] = new Vector2((checkingTile.artSource.Left - 0.5f) / 2048f, (checkingTile.artSource.Bottom + 0.5f) / 2048f);
                            break;
                        case 5:
                            bitmapArray[i * 2] = new Vector2((checkingTile.artSource.Left + 0.5f) / 2048f, (checkingTile.artSource.Bottom - 0.5f) / 2048f);
                            bitmapArray[i * 2 + 1] = new Vector2((checkingTile.artSource.Right + 0.5f) / 2048f, (checkingTile.artSource.Top - 0.5f) / 2048f);
                            break;
                        case 6:
                            bitmapArray[i * 2] = new Vector2((checkingTile.artSource.Left + 0.5f) / 2048f, -(checkingTile.artSource.Top + 0.5f) / 2048f);
                            bitmapArray[i * 2 + 1] = new Vector2((checkingTile.artSource.Right + 0.5f) / 2048f, -(checkingTile.artSource.Bottom + 0.5f) / 2048f);
                            break;
                        case 7:
                            bitmapArray[i * 2] = new Vector2((checkingTile.artSource.Right - 0.5f) / 2048f, -(checkingTile.artSource.Bottom - 0.5f) / 2048f);
                            bitmapArray[i * 2 + 1] = new Vector2((checkingTile.artSource.Left - 0.5f) / 2048f, -(checkingTile.artSource.Top - 0.5f) / 2048f);
                            break;
                    }

                    // Walls get 1 in Z and walkable tiles the -1 marker, until updateUV3 rewrites
                    // the visible ones.
                    if (checkingTile.blocking && checkingTile.airBlocking) {
                        sheetArray[i] = new Vector4((float)checkingTile.tileSheet, 1, 1, 0);
                    } else {
                        sheetArray[i] = new Vector4((float)checkingTile.tileSheet, 1, -1, 0);
                    }
                } else {
                    bitmapArray[i * 2] = new Vector2(0, 0);
                    bitmapArray[i * 2 + 1] = new Vector2(0, 0);
                    sheetArray[i] = new Vector4((float)checkingTile.tileSheet, 1, 1, 0);
                }

            }
            uvLUTmap.SetData<Vector2>(bitmapArray);
            uvSheetmap.SetData<Vector4>(sheetArray);
            // The hacking screen reads these same textures. They are disposed and replaced on the
            // next rebuild, so it always follows this screen's current cosm.
            HackingScreenRev2.shipInterior = uvLUTmap;
            HackingScreenRev2.shipInteriorID = uvSheetmap;
            HackingScreenRev2.shipBot = PLAYER.currentShip.bot;
        }
        /// <summary>
        /// Composites the interior into underRT, which Draw has bound and cleared. It draws the
        /// underlay technique over the whole interior, then (for stations) a cave pass reading
        /// damageRTa, and finally the combine technique over tempRT with occlusion, light, damage
        /// and emission inputs. It depends on Draw's earlier passes having filled all those targets
        /// this frame.
        /// </summary>
        void drawUnderlay(SpriteBatch batch) {
            SCREEN_MANAGER.UVlut.CurrentTechnique = SCREEN_MANAGER.uvLUTMapUnderlay;
            SCREEN_MANAGER.uvlutTex2.SetValue(damageRTb);
            SCREEN_MANAGER.uvlutTex3.SetValue(PLAYER.currentShip.bot);
            SCREEN_MANAGER.uvlutTex4.SetValue(SCREEN_MANAGER.GameArt[111]);
            SCREEN_MANAGER.uvlutTex5.SetValue(SCREEN_MANAGER.GameArt[112]);
            SCREEN_MANAGER.uvlutTex6.SetValue(lightRTa);

            SCREEN_MANAGER.Device.SamplerStates[1] = SamplerState.LinearClamp;
            SCREEN_MANAGER.Device.SamplerStates[2] = SamplerState.PointClamp;
            SCREEN_MANAGER.Device.SamplerStates[4] = SamplerState.LinearWrap;

            batch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.PointWrap, null, null, SCREEN_MANAGER.UVlut);
            // uvLUTmap.Width * 8 equals cosm width * 16, the interior's pixel width, because the
            // LUT is two texels per tile.
            batch.Draw(SCREEN_MANAGER.TextureTiles[1], new Rectangle(0, 0, uvLUTmap.Width * 8, uvLUTmap.Height * tileHeight), Color.White);
            batch.End();

            //cave batch
            if (PROCESS_REGISTER.currentCosm.isStation) {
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

                batch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.LinearWrap, null, null, SCREEN_MANAGER.UVlut);
                // For stations, damageRTa holds the normal pass that Draw ran after the damage
                // blur.
                batch.Draw(damageRTa, new Rectangle(0, 0, uvLUTmap.Width * 8, uvLUTmap.Height * tileHeight), Color.White);
                batch.End();

                // Stations and ships use different combine techniques.
                SCREEN_MANAGER.UVlut.CurrentTechnique = SCREEN_MANAGER.uvLUTCombineStationInterior;
            } else {
                SCREEN_MANAGER.UVlut.CurrentTechnique = SCREEN_MANAGER.uvLUTCombineInterior;
            }

            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearWrap;
            SCREEN_MANAGER.Device.SamplerStates[1] = SamplerState.LinearClamp;
            SCREEN_MANAGER.Device.SamplerStates[2] = SamplerState.LinearWrap;
            // Inputs to the combine: blurred occlusion from blurRTalpha in occlusionRTb, blurred
            // light in lightRTa, plus lightRT and emissionRT from the multi-target pass.
            SCREEN_MANAGER.uvlutTex2.SetValue(occlusionRTb);
            SCREEN_MANAGER.uvlutTex3.SetValue(SCREEN_MANAGER.GameArt[113]);
            SCREEN_MANAGER.uvlutTex4.SetValue(damageRTb);
            SCREEN_MANAGER.uvlutTex5.SetValue(SCREEN_MANAGER.GameArt[114]);
            SCREEN_MANAGER.uvlutTex6.SetValue(lightRTa);
            SCREEN_MANAGER.uvlutTex7.SetValue(emissionRT);
            SCREEN_MANAGER.uvlutTex8.SetValue(lightRT);
            SCREEN_MANAGER.uvlutTex10.SetValue(SCREEN_MANAGER.GameArt[135]);//frozen text

            // Shader light mode: 1 is the alarm, 2 is flicker (also while the camera is shaking),
            // 0 is normal.
            if (PROCESS_REGISTER.currentCosm.selfDestructTimer > 0 || PROCESS_REGISTER.currentCosm.klaxonOverride) {
                SCREEN_MANAGER.uvlutState.SetValue(1f);
            } else if (PROCESS_REGISTER.currentCosm.flickerOverride || cameraMomentum.Length() > 1) {
                SCREEN_MANAGER.uvlutState.SetValue(2f);
            } else {
                SCREEN_MANAGER.uvlutState.SetValue(0f);
            }
            SCREEN_MANAGER.UVlut.Parameters["combatLights"].SetValue(true);
            SCREEN_MANAGER.UVlut.Parameters["combatLightsPhase"].SetValue(battleStationPhase);
            // The mouse X is scaled by the aspect ratio so the shader measures distances in square
            // units.
            SCREEN_MANAGER.UVlut.Parameters["mousePosition"].SetValue(new Vector2(mousePos.X / screenWidth * aspectRatio, mousePos.Y / screenHeight));

            // Scaled by constantScale, so the repair overlay is halved when fully zoomed out: 0.2
            // becomes 0.1.
            SCREEN_MANAGER.UVlut.Parameters["damageOverIntensity"].SetValue(damageOverlaIntensity * constantScale);
            SCREEN_MANAGER.UVlut.Parameters["cameraPosition"].SetValue(cameraPos);

            //batch the texture that will become backbuffer
            batch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.LinearClamp, null, null, SCREEN_MANAGER.UVlut);
            // tempRT holds the damaged interior from Draw's apply-damage pass.
            batch.Draw(tempRT, new Rectangle(0, 0, uvLUTmap.Width * 8, uvLUTmap.Height * tileHeight), Color.White);
            batch.End();
        }
        /// <summary>
        /// Draws the tile layer into the multi-target set that Draw has bound. A single quad
        /// covering the whole interior samples uvSheetmap for each tile's data and uvLUTmap for its
        /// UV corners, with the art sheets and matching sheet ids supplied as shader inputs.
        /// </summary>
        void drawUVLut(SpriteBatch batch) {
            // The target size is the interior in pixels: cosm width * 16 by cosm height * 16.
            SCREEN_MANAGER.uvlutTargetWidth.SetValue(uvLUTmap.Width * 8);
            SCREEN_MANAGER.uvlutTargetHeight.SetValue(uvLUTmap.Height * tileHeight);
            SCREEN_MANAGER.UVlut.CurrentTechnique = SCREEN_MANAGER.uvLUTMapInterior;
            // Sheet ids the interior shader matches against, including the negative ids used for
            // armour.
            SCREEN_MANAGER.uvlutSheetID1.SetValue(new Vector4(0, 1, 2, -1));
            SCREEN_MANAGER.uvlutSheetID2.SetValue(new Vector4(-3, -4, -5, 0));
            SCREEN_MANAGER.uvlutArmor1ID.SetValue(-3f);
            SCREEN_MANAGER.uvlutArmor2ID.SetValue(-6f);

            SCREEN_MANAGER.uvlutUvTex.SetValue(uvLUTmap);

            SCREEN_MANAGER.uvlutTex2.SetValue(SCREEN_MANAGER.TileArt[0]);
            SCREEN_MANAGER.uvlutTex3.SetValue(SCREEN_MANAGER.TileArt[1]);
            SCREEN_MANAGER.uvlutTex4.SetValue(SCREEN_MANAGER.TileArt[2]);
            SCREEN_MANAGER.uvlutTex5.SetValue(SCREEN_MANAGER.TextureTiles[0]);
            SCREEN_MANAGER.uvlutTex6.SetValue(SCREEN_MANAGER.TextureTiles[2]); // floor and grid?
            SCREEN_MANAGER.uvlutTex7.SetValue(SCREEN_MANAGER.TextureTiles[3]);
            SCREEN_MANAGER.uvlutTex8.SetValue(SCREEN_MANAGER.TextureTiles[4]); //floor and grid?

            SCREEN_MANAGER.uvlutTex9.SetValue(PLAYER.currentShip.bot);//combine these

            SCREEN_MANAGER.uvlutTex10.SetValue(SCREEN_MANAGER.TileArt[3]);
            SCREEN_MANAGER.uvlutTex11.SetValue(SCREEN_MANAGER.TileArt[4]);
            SCREEN_MANAGER.uvlutTex12.SetValue(SCREEN_MANAGER.TileArt[5]);

            SCREEN_MANAGER.Device.SamplerStates[1] = SamplerState.LinearClamp;
            SCREEN_MANAGER.Device.SamplerStates[2] = SamplerState.LinearClamp;
            SCREEN_MANAGER.Device.SamplerStates[3] = SamplerState.LinearWrap;
            SCREEN_MANAGER.Device.SamplerStates[4] = SamplerState.LinearWrap;
            SCREEN_MANAGER.Device.SamplerStates[7] = SamplerState.LinearWrap;

            batch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null, SCREEN_MANAGER.UVlut);
            batch.Draw(uvSheetmap, new Rectangle(0, 0, uvLUTmap.Width * 8, uvLUTmap.Height * tileHeight), Color.White);
            batch.End();
        }
        void drawMap(SpriteBatch batch) {

        }
        /// <summary>
        /// Renders the minimap into minimapRT: first the tile layer through the minimap technique,
        /// then crew, monster, portal and module icons through the minimap camera. The crew and
        /// monster markers use additive blending. The target is left bound, and Draw rebinds next.
        /// </summary>
        void drawMiniMap(SpriteBatch batch) {
            SCREEN_MANAGER.Device.SetRenderTarget(minimapRT);
            SCREEN_MANAGER.Device.Clear(transparentBlack);

            SCREEN_MANAGER.Device.SamplerStates[1] = SamplerState.PointClamp;
            SCREEN_MANAGER.Device.SamplerStates[2] = SamplerState.PointClamp;
            SCREEN_MANAGER.Device.SamplerStates[3] = SamplerState.LinearClamp;
            SCREEN_MANAGER.uvlutTex2.SetValue(uvSheetmap);
            SCREEN_MANAGER.uvlutTex3.SetValue(PLAYER.currentShip.bot);
            SCREEN_MANAGER.uvlutTex4.SetValue(damageRTb);
            SCREEN_MANAGER.uvlutTex5.SetValue(uvHeatmap);
            SCREEN_MANAGER.UVlut.CurrentTechnique = SCREEN_MANAGER.uvLUTminimap;

            batch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, SCREEN_MANAGER.UVlut);
            batch.Draw(uvLUTmap, new Rectangle(0, 0, uvLUTmap.Width * 8, uvLUTmap.Height * tileHeight), Color.White);
            batch.End();

            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicMinimap;
            batch.Begin(SpriteSortMode.BackToFront, BlendState.Additive, SamplerState.LinearClamp, null, null, SCREEN_MANAGER.spriteBasic);
            foreach (Crew cr in currentCosm.crew.Values) {
                if (cr == PLAYER.avatar) {
                    // The player's own marker is hidden during the respawn animation.
                    if (!PLAYER.animateRespawn) {
                        batch.Draw(SCREEN_MANAGER.MenuArt[182], cr.position, mapIconPlayer, Color.White, 0f, mapIconOrigin, 6f, SpriteEffects.None, 1f);
                    }
                } else if (cr.faction == PLAYER.avatar.faction) {
                    batch.Draw(SCREEN_MANAGER.MenuArt[182], cr.position, mapIconCrew, Color.White, 0f, mapIconOrigin, 6f, SpriteEffects.None, 1f);
                } else {
                    batch.Draw(SCREEN_MANAGER.MenuArt[182], cr.position, mapIconOthers, Color.White, 0f, mapIconOrigin, 6f, SpriteEffects.None, 1f);
                }
            }
            foreach (Monster mo in currentCosm.monsters) {
                batch.Draw(SCREEN_MANAGER.MenuArt[182], mo.position, mapIconOthers, Color.White, 0f, mapIconOrigin, 6f, SpriteEffects.None, 1f);
            }

            try {
                foreach (InsideDockSpot air in currentCosm.portals) {
                    if (air.visible) {
                        batch.Draw(SCREEN_MANAGER.MenuArt[182], air.drawLoc, mapIconAirlock, Color.White, air.rotationAngle, mapIconOrigin, 6f, SpriteEffects.None, 0f);
                    }
                }
            } catch (Exception boom) {
                SCREEN_MANAGER.debug1 = boom.Message;
            }

            SCREEN_MANAGER.Device.BlendState = BlendState.AlphaBlend;
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;

            //here to do the new map icons
            float iconScale = 1f / mapZoomLevel * 28;
            // iconScale is 28 at level 1, so a 32 px icon covers 896 interior pixels; levels 2 and
            // 4 give 14 and 7. The icon's world size shrinks as the minimap camera moves closer,
            // so it keeps the same size on the minimap.
            foreach (MapIcon ico in mapIcons) {
                switch (ico.iconId) {
                    case 0://shop
                        batch.Draw(SCREEN_MANAGER.GameArt[157], ico.iconPos, icShopSource, Color.White, 0, mapIcOffset, iconScale, SpriteEffects.None, 1);
                        break;
                    case 1://tavern
                        batch.Draw(SCREEN_MANAGER.GameArt[157], ico.iconPos, icBarSource, icBarColor, 0, mapIcOffset, iconScale, SpriteEffects.None, 1);
                        break;
                    case 2://other
                        batch.Draw(SCREEN_MANAGER.GameArt[157], ico.iconPos, icGeneralSource, icGeneralColor, 0, mapIcOffset, iconScale, SpriteEffects.None, 1);
                        break;
                    case 3://cartography
                        batch.Draw(SCREEN_MANAGER.GameArt[157], ico.iconPos, icCartoSource, Color.Cyan, 0, mapIcOffset, iconScale, SpriteEffects.None, 1);
                        break;
                    case 4://magrail
                        batch.Draw(SCREEN_MANAGER.GameArt[157], ico.iconPos, icMagSource, Color.Cyan, 0, mapIcOffset, iconScale, SpriteEffects.None, 1);
                        break;
                }
            }
            batch.End();
        }
        #region shaderFriends
        public void blurRTalpha(RenderTarget2D target, float[][] weights, SpriteBatch batch) {
            // The occlusion blur runs at half resolution, and the horizontal and vertical passes
            // ping-pong between occlusionRTa and occlusionRTb. The result ends in occlusionRTb,
            // which drawUnderlay samples.
            SCREEN_MANAGER.Device.SetRenderTargets(occlusionRTb);
            SCREEN_MANAGER.Device.Clear(transparentBlue);
            batch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
            batch.Draw(target, new Rectangle(0, 0, occlusionRTa.Width, occlusionRTa.Height), Color.White);
            batch.End();

            // weights[0] is the weight list and weights[1] the matching offsets. The sample count
            // is the length of the weight array.
            SCREEN_MANAGER.gaussWeights.SetValue(weights[0]);
            SCREEN_MANAGER.gaussOffsets.SetValue(weights[1]);
            SCREEN_MANAGER.gaussSampleCount.SetValue(weights[0].Length);
            SCREEN_MANAGER.gaussViewport.SetValue(new Vector2(occlusionRTa.Width, occlusionRTa.Height));
            SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.gaussHorizontalPass;

            #region recursive blur
            SCREEN_MANAGER.Device.SetRenderTargets(occlusionRTa);
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
            batch.Begin(SpriteSortMode.BackToFront, BlendState.Opaque, null, null, null, SCREEN_MANAGER.linearGauss);
            batch.Draw(occlusionRTb, new Rectangle(0, 0, occlusionRTa.Width, occlusionRTa.Height), Color.White);
            batch.End();

            SCREEN_MANAGER.Device.SetRenderTargets(occlusionRTb);
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
            SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.gaussVerticalPass;
            batch.Begin(SpriteSortMode.BackToFront, BlendState.Opaque, null, null, null, SCREEN_MANAGER.linearGauss);
            batch.Draw(occlusionRTa, new Rectangle(0, 0, occlusionRTb.Width, occlusionRTb.Height), Color.White);
            batch.End();
            #endregion
        }
        /// <summary>
        /// Downsamples lightRT into lightRTa, blurs horizontally into lightRTb, and blurs
        /// vertically back into lightRTa. lightRT itself is left unblurred, so later passes can
        /// read both versions.
        /// </summary>
        public void blurLight(float[][] weights, SpriteBatch batch) {
            SCREEN_MANAGER.Device.SetRenderTarget(lightRTa);
            batch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
            batch.Draw(lightRT, new Rectangle(0, 0, lightRTa.Width, lightRTa.Height), Color.White);
            batch.End();

            SCREEN_MANAGER.gaussWeights.SetValue(weights[0]);
            SCREEN_MANAGER.gaussOffsets.SetValue(weights[1]);
            SCREEN_MANAGER.gaussSampleCount.SetValue(weights[0].Length);
            // Both light-blur targets share the size set by the quality divisor, so either gives
            // the texel spacing.
            SCREEN_MANAGER.gaussViewport.SetValue(new Vector2(lightRTb.Width, lightRTb.Height));
            SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.gaussHorizontal4cPass;

            SCREEN_MANAGER.Device.SetRenderTarget(lightRTb);
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
            batch.Begin(SpriteSortMode.BackToFront, BlendState.Opaque, null, null, null, SCREEN_MANAGER.linearGauss);
            batch.Draw(lightRTa, new Rectangle(0, 0, lightRTb.Width, lightRTb.Height), Color.White);
            batch.End();

            // The light blur ends in lightRTa, which the underlay and combine passes read.
            SCREEN_MANAGER.Device.SetRenderTarget(lightRTa);
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
            SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.gaussVertical4cPass;
            batch.Begin(SpriteSortMode.BackToFront, BlendState.Opaque, null, null, null, SCREEN_MANAGER.linearGauss);
            batch.Draw(lightRTb, new Rectangle(0, 0, lightRTa.Width, lightRTa.Height), Color.White);
            batch.End();
        }
        #endregion
        #region overdraw
        public override void Draw(GameTime gameTime, SpriteBatch batch) {
            //decide how much to draw, so remember that the render anchor is in the center of the current tiles, 
            //since there is the UI overlay right now it's additional critical to find the correct rendered corner
            //after summing, overdraw by 2 per side
            //draw from left to right top to bottom

            float screenRatio = (float)(((zpos * 2) / (2 / Math.Tan(MathHelper.PiOver4 / 2))) * 2);
            // screenRatio is the floor height that the 45° view covers at zpos, 2 * zpos * tan
            // 22.5°: 1080 at normal zoom on a 1080 px screen and 2160 fully zoomed out. useWidth
            // scales it by the aspect ratio.
            float useWidth = screenRatio * aspectRatio;

            // The +1 covers a tile split by the left or top edge of the view.
            int drawWidth = (int)Math.Ceiling(useWidth / tileWidth) + 1; //Extend at least one in case edge split
            int drawHeight = (int)Math.Ceiling(screenRatio / tileHeight) + 1;
            // Trace at 1920x1080, factor 1, cameraPos (800, 320): the left edge is at 800 + 960 -
            // 960 = 800 px, which is tile 50; the top is tile 20. drawWidth is 120 + 1 = 121 and
            // drawHeight is 68 + 1 = 69.
            int renderCornerX = (int)Math.Floor(((cameraPos.X + screenCenter.X - (useWidth / 2)) / tileWidth));
            int renderCornerY = (int)Math.Floor(((cameraPos.Y + screenCenter.Y - (screenRatio / 2)) / tileHeight));

            if (PROCESS_REGISTER.currentCosm == null) {
                return;
            }
            // Clipped only against the far edges here; updateUV3 also clamps the start.
            int width = Math.Min(PROCESS_REGISTER.currentCosm.width - renderCornerX, drawWidth);
            int height = Math.Min(PROCESS_REGISTER.currentCosm.height - renderCornerY, drawHeight);

            // If bitmapArray is sized for a different cosm, buildUV2 has not yet run for the
            // current one, so the whole frame is skipped without drawing anything.
            int lutLength = PROCESS_REGISTER.currentCosm.width * PROCESS_REGISTER.currentCosm.height * 2;
            //confirm the data source exists and is loaded
            if (bitmapArray.Length == lutLength && uvSheetmap != null && !uvSheetmap.IsDisposed) {
                // Refreshes the sheet data for the drawn window, which also advances the heat map
                // by one row.
                updateUV3(renderCornerX, renderCornerY, drawWidth, drawHeight);
            } else {
                return;
            }
            //forget it, this is null check
            if (PROCESS_REGISTER.currentCosm == null) {
                return;
            }

            if (!safeMode) {
                //draw the minimap
                drawMiniMap(batch);

                #region diffraction start
                //diffraction map loop
                //draw the initial damage effect onto the low res target
                SCREEN_MANAGER.gaussWeights.SetValue(INTERIOR_RENDER.prepassKernel[0]);
                // Damage chain: the ship's bot texture is drawn into damageRTb through a prepass
                // (caveFilter for stations, prepassShields for ships), blurred horizontally into
                // damageRTa, then vertically back into damageRTb. Afterwards damageRTb holds the
                // result that the later passes read.
                SCREEN_MANAGER.gaussOffsets.SetValue(INTERIOR_RENDER.prepassKernel[1]);
                SCREEN_MANAGER.gaussSampleCount.SetValue(INTERIOR_RENDER.prepassKernel[0].Length);
                SCREEN_MANAGER.gaussViewport.SetValue(new Vector2(damageRTa.Width, damageRTa.Height));
                if (PROCESS_REGISTER.currentCosm.isStation) {
                    SCREEN_MANAGER.gaussWeightsB.SetValue(INTERIOR_RENDER.caveKernel[0]);
                    SCREEN_MANAGER.gaussOffsetsB.SetValue(INTERIOR_RENDER.caveKernel[1]);
                    SCREEN_MANAGER.gaussSampleCountB.SetValue(INTERIOR_RENDER.caveKernel[0].Length);

                    SCREEN_MANAGER.Device.SetRenderTargets(damageRTb);
                    SCREEN_MANAGER.Device.Clear(transparentBlack);
                    SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.PointClamp;
                    batch.Begin(SpriteSortMode.BackToFront, BlendState.Opaque, SamplerState.PointClamp, null, null, SCREEN_MANAGER.caveFilter);
                    batch.Draw(PLAYER.currentShip.bot, new Rectangle(0, 0, damageRTa.Width, damageRTa.Height), Color.White);
                    batch.End();
                } else {
                    SCREEN_MANAGER.gaussWeightsB.SetValue(INTERIOR_RENDER.prepassKernelB[0]);
                    SCREEN_MANAGER.gaussOffsetsB.SetValue(INTERIOR_RENDER.prepassKernelB[1]);
                    SCREEN_MANAGER.gaussSampleCountB.SetValue(INTERIOR_RENDER.prepassKernelB[0].Length);
                    SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.prepassShields;

                    SCREEN_MANAGER.Device.SetRenderTargets(damageRTb);
                    SCREEN_MANAGER.Device.Clear(transparentBlack);
                    SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.PointClamp;
                    batch.Begin(SpriteSortMode.BackToFront, BlendState.Opaque, SamplerState.PointClamp, null, null, SCREEN_MANAGER.linearGauss);
                    batch.Draw(PLAYER.currentShip.bot, new Rectangle(0, 0, damageRTa.Width, damageRTa.Height), Color.White);
                    batch.End();
                }

                SCREEN_MANAGER.Device.SetRenderTargets(damageRTa);
                SCREEN_MANAGER.Device.Clear(transparentBlack);
                SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
                SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.gaussHorizontalPass;
                batch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, null, null, null, SCREEN_MANAGER.linearGauss);
                batch.Draw(damageRTb, new Rectangle(0, 0, damageRTa.Width, damageRTa.Height), Color.White);
                batch.End();

                SCREEN_MANAGER.Device.SetRenderTargets(damageRTb);
                SCREEN_MANAGER.Device.Clear(transparentBlack);
                SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
                SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.gaussVerticalPass;
                batch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, null, null, null, SCREEN_MANAGER.linearGauss);
                batch.Draw(damageRTa, new Rectangle(0, 0, damageRTb.Width, damageRTb.Height), Color.White);
                batch.End();

                if (PROCESS_REGISTER.currentCosm.isStation) {
                    // Stations add a normal pass from damageRTb into damageRTa, which the cave
                    // batch in drawUnderlay reads.
                    SCREEN_MANAGER.Device.SetRenderTargets(damageRTa);
                    SCREEN_MANAGER.Device.Clear(transparentBlack);
                    SCREEN_MANAGER.linearGauss.Parameters["size"].SetValue(new Vector2(damageRTb.Width, damageRTb.Height));
                    SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
                    SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.normalPass;
                    batch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, null, null, null, SCREEN_MANAGER.linearGauss);
                    batch.Draw(damageRTb, new Rectangle(0, 0, damageRTb.Width, damageRTb.Height), Color.White);
                    batch.End();
                }
                #endregion
                
                #region new experiments
                PARTICLE.drawSig();
                #endregion rendering damage decal RT's on both axis
                #region diffraction main
                // One pass writes colour, light and emission into three targets at once. Later
                // passes read lightRT and emissionRT from it.
                SCREEN_MANAGER.Device.SetRenderTargets(topRT, lightRT, emissionRT);
                // Layer order inside the multi-target set: drawWayUnder animations first, then the
                // tile layer, then drawUnder animations.
                SCREEN_MANAGER.Device.Clear(transparentBlack);

                SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicPixelNO;
                batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.Default, RasterizerState.CullNone, SCREEN_MANAGER.spriteBasic);
                foreach (ModuleAnimation mod in animations) {
                    mod.drawWayUnder(batch);
                }
                batch.End();

                drawUVLut(batch);

                batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.Default, RasterizerState.CullNone, SCREEN_MANAGER.spriteBasic);
                foreach (ModuleAnimation mod in animations) {
                    mod.drawUnder(batch);
                }
                batch.End();

                // The apply-damage pass reads topRT and writes tempRT and occlusionRT together.
                // Crew, monsters, animations and portals are then drawn into the same pair.
                SCREEN_MANAGER.Device.SetRenderTargets(tempRT, occlusionRT);
                SCREEN_MANAGER.Device.Clear(new Color(0, 0, 0, 0));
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

                SCREEN_MANAGER.spriteBasic.Parameters["time"].SetValue(currentTime);
                batch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, SCREEN_MANAGER.UVlut);
                batch.Draw(topRT, new Rectangle(0, 0, uvLUTmap.Width * 8, uvLUTmap.Height * tileHeight), Color.White);
                batch.End();

                batch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.LinearWrap, DepthStencilState.None, RasterizerState.CullNone, SCREEN_MANAGER.spriteBasic);
                foreach (Crew cr in currentCosm.crew.Values) {
                    // The player is hidden while the respawn animation plays.
                    if (cr != PLAYER.avatar || !PLAYER.animateRespawn) {
                        cr.draw(batch);
                    }
                }
                foreach (Animation loop in currentCosm.animations) {
                    loop.draw(batch);
                }
                foreach (Monster mo in currentCosm.monsters) {
                    mo.draw(batch);
                }
                foreach (Animation loop in SCREEN_MANAGER.worldShipAnims) {
                    loop.draw(batch);
                }
                foreach (ModuleAnimation mod in animations) {
                    mod.drawOver(batch);
                }
                try {
                    foreach (InsideDockSpot air in currentCosm.portals) {
                        if (air.visible) {
                            batch.Draw(SCREEN_MANAGER.TileArt[0], air.drawLoc, air.artSource, Color.White, air.rotationAngle, air.drawOrigin, 1f, SpriteEffects.None, 0);
                        }
                    }
                } catch (Exception boom) {
                    SCREEN_MANAGER.debug1 = boom.Message;
                }
                if (drawMode == 0 && helpMessage != "" && SCREEN_MANAGER.showUI) {
                    // The prompt's dark box is drawn in this pass; its text is drawn later in the
                    // additive pass.
                    batch.Draw(SCREEN_MANAGER.white, helpMessageUnderRec, new Color(0, 0, 0, 140));
                }
                #endregion outline draw ended; send through XXX horizontal virtual console lines XXX

                batch.End();

                #region mad glow time
                //make occlusion blur, changed to alpha specific blur
                blurRTalpha(occlusionRT, INTERIOR_RENDER.occlusionKernel, batch);

                //blur light color by downsampling first
                if (!extraZoom) {
                    // Extra zoom uses the zoom kernel set for the light blur.
                    blurLight(lightKernel, batch);
                } else {
                    blurLight(lightKernelZoom, batch);
                }

                // Particle set 3 is drawn into lightRT after the blur, so these emissions do not
                // appear in lightRTa.
                SCREEN_MANAGER.Device.SetRenderTarget(lightRT);
                //draw emissions from the new particle system
                PARTICLE.drawSet(3);
                #endregion
                //DRAW UNDERLAY
                #region new negative lighting
                SCREEN_MANAGER.Device.SetRenderTarget(underRT);
                // The near-black clear is the base that the underlay composites over.
                SCREEN_MANAGER.Device.Clear(new Color(10, 12, 12));
                drawUnderlay(batch);
                #endregion
                #region draw add
                //draw underlay
                batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearWrap, DepthStencilState.Default, RasterizerState.CullNone, SCREEN_MANAGER.spriteBasic);
                // Additive pass into underRT for glows: animation add layers, crystals, portals,
                // bullets and the prompt text.
                foreach (ModuleAnimation mod in animations) {
                    mod.drawUnderAdd(batch);//how to draw less using Add
                }
                foreach (Animation loop in SCREEN_MANAGER.worldShipAnims) {
                    loop.drawAdd(batch);
                }
                foreach (CrystalMonster cm in currentCosm.crystals) {
                    cm.draw(batch);
                }
                foreach (Animation loop in currentCosm.animations) {
                    loop.drawAdd(batch);
                }
                try {
                    foreach (InsideDockSpot air in currentCosm.portals) {
                        if (air.visible) {
                            batch.Draw(SCREEN_MANAGER.TileArt[0], air.drawLoc, air.artSource, Color.White, air.rotationAngle, air.drawOrigin, 1f, SpriteEffects.None, 0);
                        }
                    }
                } catch (Exception boom) {
                    SCREEN_MANAGER.debug1 = boom.Message;
                }
                foreach (ShipShot shot in currentCosm.bullets) {
                    batch.Draw(shot.art, shot.position, null, shot.color, shot.rotationAngle, shot.artOrigin, 0.5f, SpriteEffects.None, 0);
                }
                if (drawMode == 0 && helpMessage != "" && SCREEN_MANAGER.showUI) {
                    batch.DrawString(SCREEN_MANAGER.FF14, helpMessage, helpMessagePos, new Color(197, 250, 255), 0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
                }
                batch.End();
                #endregion
                #region NEW HEALTH BARS
                batch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, SCREEN_MANAGER.spriteBasic);
                SCREEN_MANAGER.spriteBasicIntensity.SetValue(2f);
                foreach (Crew cr in currentCosm.crew.Values) {
                    // While the respawn animation plays, no crew health bars are drawn, not just
                    // the player's.
                    if (cr.state != CrewState.dead && !PLAYER.animateRespawn) {
                        cr.drawBars(batch);
                    }
                }
                SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
                if (selected != null) {
                    // A selected crew member who has died is deselected here as well as in input
                    // handling.
                    if (selected.state == CrewState.dead) {
                        selected = null;
                    } else {
                        // At selectedPhase 1 the four brackets sit 10 px out and are invisible; at
                        // 0 they close in to full grey. Two are flipped and two are rotated by π,
                        // so together they frame the crew member.
                        batch.Draw(SCREEN_MANAGER.GameArt[73], selected.position - animationOffset * selectedPhase, null, Color.Gray * (1 - selectedPhase), 0f, reticuleOrigin, 1f, SpriteEffects.None, 0f);
                        batch.Draw(SCREEN_MANAGER.GameArt[73], selected.position + selectionOffset - animationOffsetX * selectedPhase, null, Color.Gray * (1 - selectedPhase), 0f, reticuleOrigin, 1f, SpriteEffects.FlipHorizontally, 0f);
                        batch.Draw(SCREEN_MANAGER.GameArt[73], selected.position + animationOffset * selectedPhase, null, Color.Gray * (1 - selectedPhase), MathHelper.Pi, reticuleOrigin, 1f, SpriteEffects.None, 0f);
                        batch.Draw(SCREEN_MANAGER.GameArt[73], selected.position - selectionOffset + animationOffsetX * selectedPhase, null, Color.Gray * (1 - selectedPhase), MathHelper.Pi, reticuleOrigin, 1f, SpriteEffects.FlipHorizontally, 0f);

                    }
                }
                #endregion
                if (CONFIG.advancedInteriorEffect) {
                    foreach (Bullet damageman in PLAYER.currentSession.myBullets) {
                        // Exterior bullets are mapped into the ship's local tile space and
                        // multiplied by 16 to reach interior pixels, and their scale is multiplied
                        // by 12.
                        batch.Draw(damageman.art, (ToolBox.WorldSpaceToLocal(damageman.position, PLAYER.currentShip.transform) * 16), null, damageman.color, damageman.rotationAngle, damageman.artOrigin, damageman.scale * 12f, SpriteEffects.None, 0);
                    }
                    SCREEN_MANAGER.Device.BlendState = BlendState.Additive;
                    foreach (Animation exp in PLAYER.currentSession.animations) {
                        SCREEN_MANAGER.spriteBasicView.SetValue(exteriorView);
                        exp.drawAdd(batch);
                    }
                }
                batch.End();
                //new beam rendering
                if (CONFIG.advancedInteriorEffect) {
                    lineBatch.Begin(SCREEN_MANAGER.spriteBasic);
                    SCREEN_MANAGER.Device.RasterizerState = RasterizerState.CullNone;
                    SCREEN_MANAGER.Device.BlendState = BlendState.NonPremultiplied;
                    SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicBeam;
                    SCREEN_MANAGER.spriteBasic.Parameters["texture01"].SetValue(SCREEN_MANAGER.GameArt[137]);
                    SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
                    foreach (Animation exp in PLAYER.currentSession.animations) {
                        exp.drawBeam(lineBatch);
                    }
                    lineBatch.End();
                }
                // Restores normal sprite intensity after the health bars used 2.
                SCREEN_MANAGER.spriteBasicIntensity.SetValue(1f);

                #region new experimental particle system
                PARTICLE.drawSet(2);
                if (CONFIG.advancedInteriorEffect) {
                    PARTICLE.setCamera(exteriorView);
                    // Exterior particles use exteriorView; Update sets the interior camera again
                    // on the next frame.
                    PARTICLE.drawSet(1);
                }
                #endregion

                //doodads
                if (SCREEN_MANAGER.showUI) {
                    batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.Default, RasterizerState.CullNone, SCREEN_MANAGER.minimapEffect);
                    batch.Draw(minimapRT, miniMapSpot, Color.White);
                    batch.End();
                }
                //draw the overlay
                if (PLAYER.currentSession.paused || overlayColor.A != 0) {
                    // The overlay blur runs while paused and also while the overlay alpha is still
                    // fading.
                    SCREEN_MANAGER.postProcessing.DrawOverlayBlur(underRT, occlusionRT, 4);
                    // Resets the stored mouse while the overlay is drawn, so a button held through
                    // a pause does not register as a click once input resumes.
                    oldMouse = Microsoft.Xna.Framework.Input.Mouse.GetState();
                }
                SCREEN_MANAGER.postProcessing.DrawInterior(underRT, null);

                if (SCREEN_MANAGER.showUI) {
                    batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.Default, RasterizerState.CullNone);
                    batch.Draw(SCREEN_MANAGER.MenuArt[180], new Vector2(SCREEN_MANAGER.Device.Viewport.Width - 266, 0), Color.White);
                    batch.End();
                }
            } else {
                batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearWrap, DepthStencilState.Default, RasterizerState.CullNone);
                // Safe mode shows only the error text from Init, plus the HUD and widgets below.
                batch.DrawString(SCREEN_MANAGER.Font1, "GPU error: Safe rendering mode enabled\nPlease draw things with the mouse cursor.", new Vector2(50, 50), CONFIG.textColor);
                batch.DrawString(SCREEN_MANAGER.Font1, safeText, new Vector2(50, 200), CONFIG.textColor);
                batch.End();
            }
            #region Resume Normal Rendering Pass

            //Draw UI elements regardless
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearWrap, DepthStencilState.None, RasterizerState.CullNone);
            // The HUD pieces are drawn only in normal mode with the UI on.
            if (drawMode == 0 && SCREEN_MANAGER.showUI) { // no drawing under curtains
                inventoryButton.Draw(batch);

                if (PLAYER.currentGame != null)
                    PLAYER.currentGame.team.draw(batch, Color.White);

                int slotpick = PLAYER.avatar.heldSlot;
                //slots
                batch.Draw(SCREEN_MANAGER.MenuArt[166], slot1, Color.White);
                batch.Draw(SCREEN_MANAGER.MenuArt[166], slot2, Color.White);
                batch.Draw(SCREEN_MANAGER.MenuArt[166], slot3, Color.White);
                batch.Draw(SCREEN_MANAGER.MenuArt[166], slot4, Color.White);
                // Each of the four inventory slots shows its item icon on its hotbar box.
                if (PLAYER.avatar.inventory[0] != null) {
                    batch.Draw(SCREEN_MANAGER.GameArt[31], slot1, PLAYER.avatar.inventory[0].iconArtSource, Color.White);
                }
                if (PLAYER.avatar.inventory[1] != null) {
                    batch.Draw(SCREEN_MANAGER.GameArt[31], slot2, PLAYER.avatar.inventory[1].iconArtSource, Color.White);
                }
                if (PLAYER.avatar.inventory[2] != null) {
                    batch.Draw(SCREEN_MANAGER.GameArt[31], slot3, PLAYER.avatar.inventory[2].iconArtSource, Color.White);
                }
                if (PLAYER.avatar.inventory[3] != null) {
                    batch.Draw(SCREEN_MANAGER.GameArt[31], slot4, PLAYER.avatar.inventory[3].iconArtSource, Color.White);
                }
                //draw Gun Ammo Stuff
                if (PLAYER.avatar.heldItem != null && slotpick < 4 && slotpick >= 0) {
                    // Gauges are drawn only for a held slot within 0..3, on that slot's box.
                    if (PLAYER.avatar.heldItem.type == InventoryItemType.gun) {
                        Rectangle drawR = new Rectangle();
                        switch (slotpick) {
                            case 0:
                                drawR = slot1;
                                break;
                            case 1:
                                drawR = slot2;
                                break;
                            case 2:
                                drawR = slot3;
                                break;
                            case 3:
                                drawR = slot4;
                                break;
                        }
                        Gun gun = PLAYER.avatar.heldItem as Gun;
                        // Energy fraction of the held gun. The dark cover is 64 - 64 * fraction px
                        // tall, so a quarter-full gun covers 48 of 64 rows and a full gun covers
                        // none.
                        float mod = gun.energy / gun.storage;
                        energySource.Height = 64 - (int)(64 * mod);
                        drawR.Height = energySource.Height;
                        batch.Draw(SCREEN_MANAGER.GameArt[31], drawR, energySource, Color.White);
                        // When the gun needs a reload and the body is not aiming, the reload bar
                        // shows as long as energy is below full.
                        if (gun.reqReload) {
                            if (!PLAYER.avatar.bodyPointing) {
                                if(mod < 1) {
                                    // The reload bar fills with whichever timer is further along.
                                    // When the body is aiming it is only shown once the gun is
                                    // empty.
                                    mod = Math.Max(gun.freeReloadTimer, gun.reloadTimer) / gun.reloadTime;
                                    reloadSource.Height = (int)(64 * mod);
                                    drawR.Height = reloadSource.Height;
                                    batch.Draw(SCREEN_MANAGER.GameArt[31], drawR, reloadSource, Color.White);
                                }
                            } else {
                                if (gun.energy == 0) {
                                    mod = gun.reloadTimer / gun.reloadTime;
                                    reloadSource.Height = (int)(64 * mod);
                                    drawR.Height = reloadSource.Height;
                                    batch.Draw(SCREEN_MANAGER.GameArt[31], drawR, reloadSource, Color.White);
                                }
                            }
                        }
                    }
                    // The repair gun's gauge uses goo as its fill, so goo 0.25 leaves 48 of 64
                    // rows covered.
                    if (PLAYER.avatar.heldItem.type == InventoryItemType.repair_gun) {
                        Rectangle drawR = new Rectangle();
                        switch (slotpick) {
                            case 0:
                                drawR = slot1;
                                break;
                            case 1:
                                drawR = slot2;
                                break;
                            case 2:
                                drawR = slot3;
                                break;
                            case 3:
                                drawR = slot4;
                                break;
                        }
                        RepairGun gun = PLAYER.avatar.heldItem as RepairGun;
                        energySource.Height = 64 - (int)(64 * gun.goo);
                        drawR.Height = energySource.Height;
                        batch.Draw(SCREEN_MANAGER.GameArt[31], drawR, energySource, Color.White);
                    }
                }
            }
            if (PLAYER.avatar.state == CrewState.dead) {
                // The death message sits at the help anchor, below the screen centre.
                batch.DrawString(SCREEN_MANAGER.FFLarge, "YOU HAVE DIED", helpPos, Color.White);
            }

            batch.End();
            #endregion
            //typically, you don't want to use the xflat basic shader with widgets
            //common problem is with passing the viewport parameter, which should really be done elsewhere
            //new gui "screen" shader for uv map mocking; means uvscreen is deprecated
            batch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.LinearWrap, DepthStencilState.None, RasterizerState.CullNone, SCREEN_MANAGER.spriteBasic);
            // The widgets draw through spriteBasic's screen technique.
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicScreen;

            //render quest journal, NOT TO CONFUSE WITH QUEST LOG OR QUEST DATABASE!
            if (SCREEN_MANAGER.questJournal != null) {
                SCREEN_MANAGER.questJournal.Draw(batch, 1f);
            }

            if (SCREEN_MANAGER.widgetChat != null) {
                SCREEN_MANAGER.widgetChat.Draw(batch);
            }
            if (SCREEN_MANAGER.widgetParty != null) {
                SCREEN_MANAGER.widgetParty.Draw(batch);
            }
            //sector journal when active
            if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC) && SCREEN_MANAGER.widgetSectorProgress != null) {
                SCREEN_MANAGER.widgetSectorProgress.Draw(batch);
            }
            //resources
            if (SCREEN_MANAGER.widgetResources != null) {
                SCREEN_MANAGER.widgetResources.Draw(batch);
            }
            batch.End();

            // The holographic crosshair is drawn only when the hardware cursor is off and the free
            // camera is not in use. The shader gets mousePos as its offset, so the vertex
            // positions are relative to the cursor.
            if (!CONFIG.hardwareCursor && !freeCam) {
                SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasic.Techniques["HoloSightTechnique"];
                SCREEN_MANAGER.spriteBasicOffset.SetValue(mousePos);
                SCREEN_MANAGER.Device.RasterizerState = RasterizerState.CullNone;
                foreach (EffectPass pass in SCREEN_MANAGER.spriteBasic.CurrentTechnique.Passes) {
                    pass.Apply();
                    // underRT is bound as the crosshair's texture.
                    SCREEN_MANAGER.Device.Textures[0] = underRT;
                    SCREEN_MANAGER.Device.SetVertexBuffer(chVertexBuffer);
                    SCREEN_MANAGER.Device.Indices = indexBuffer;
                    // Drawn as a 4-vertex triangle strip. The vertex order 0, 1, 2, 3 set in Init
                    // must therefore match the strip winding.
                    SCREEN_MANAGER.Device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                }
                //draw the rectilinear lines over the crosshair
                batch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.LinearWrap, DepthStencilState.None, RasterizerState.CullNone);
                // Two lines along the quad's long edges, pos3 to pos1 and pos4 to pos2. Each
                // starts at its corner plus mousePos, is rotated to the edge's angle and is
                // stretched in X to the edge's length.
                batch.Draw(SCREEN_MANAGER.MenuArt[232], new Vector2(pos3.X, pos3.Y) + mousePos, null, CursorLines, (float)Math.Atan2(pos1.Y - pos3.Y, pos1.X - pos3.X), new Vector2(0, 1), new Vector2(Vector3.Distance(pos1, pos3), 1), SpriteEffects.None, 1f);
                batch.Draw(SCREEN_MANAGER.MenuArt[232], new Vector2(pos4.X, pos4.Y) + mousePos, null, CursorLines, (float)Math.Atan2(pos2.Y - pos4.Y, pos2.X - pos4.X), new Vector2(0, 1), new Vector2(Vector3.Distance(pos2, pos4), 1), SpriteEffects.None, 1f);

                // (phase - 0.5) * 2 keeps the centre pointer fully transparent until the crosshair
                // is half open.
                batch.Draw(SCREEN_MANAGER.MenuArt[233], mousePos, null, Color.Lerp(HolosightOn, HolosightOff, (crosshairPhase - 0.5f) * 2), PLAYER.avatar.rotation, new Vector2(11, 1), 1f, SpriteEffects.None, 1f);
                batch.End();
            }

            // Precedence groups this as (paused or inventory open, and not held back by a camera
            // pan) or PLAYER.unfocus.
            if ((PLAYER.currentSession.paused || inventoryOverlay != null) && !overlayBlurSupress || PLAYER.unfocus) {
                // Fades the blur overlay in by 12 alpha per frame. The 0xf3 (243) guard makes the
                // last step land on 255 instead of wrapping the byte past 255.
                if(overlayColor.A < 0xf3) {
                    overlayColor.A += 12;
                } else {
                    overlayColor.A = 0xff;
                }
                batch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.LinearWrap, DepthStencilState.None, RasterizerState.CullNone);
                // occlusionRT, tinted by overlayColor, is the backdrop behind the pause and
                // inventory overlays.
                batch.Draw(occlusionRT, Vector2.Zero, overlayColor);
                if (drawMode == 1) {
                    batch.Draw(SCREEN_MANAGER.TileArt[0], screenRect, quitBackSource, dim);
                    if (inventoryOverlay != null) {
                        inventoryOverlay.draw(batch);
                        if (!CONFIG.hardwareCursor) {
                            // Software cursor drawn over the inventory, offset by mouseOrigin.
                            batch.Draw(SCREEN_MANAGER.AnimSheets[14], mousePos - mouseOrigin, mouseSource, Color.White);
                        }
                    }
                }
                batch.End();
            } else {
                if(overlayColor.A != 0) {
                    // Fades out the same way. Values of 12 or less snap to 0 so the byte cannot
                    // wrap below zero.
                    if (overlayColor.A > 12) {
                        overlayColor.A -= 12;
                    } else {
                        overlayColor.A = 0;
                    }
                    batch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.LinearWrap, DepthStencilState.None, RasterizerState.CullNone);
                    batch.Draw(occlusionRT, Vector2.Zero, overlayColor);
                    batch.End();
                }
            }
            #region Begin screenShader modded UI
            //screenShader strategy lets UI elements be rastered as a screen to be rendered onto
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicScreen;
            // The station map widget draws last, through the screen technique, with the sheet map
            // and bot set as its mask and normal textures.
            SCREEN_MANAGER.spriteBasic.Parameters["maskTex"].SetValue(uvSheetmap);
            SCREEN_MANAGER.spriteBasic.Parameters["normalTex"].SetValue(PLAYER.currentShip.bot);
            batch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.LinearWrap, DepthStencilState.None, RasterizerState.CullNone, SCREEN_MANAGER.spriteBasic);
            widgetStationMap.Draw(batch, 1);
            batch.End();
            #endregion
        }
        #endregion
    }
}
