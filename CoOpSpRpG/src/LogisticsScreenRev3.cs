/*
 * A ship-management screen, derived from Screen, that renders the space around the player's ship
 * through a top-down perspective camera and lets the player spawn, edit, clone and delete ship
 * designs through a WidgetLogistic panel, and act on nearby ships through right-click menus and
 * per-mount turret menus. Init builds the layout, render targets and widget list. Update advances
 * the world and session, then sends input to updateInput or to an inventory overlay according to
 * drawMode. updateInput computes the view, projection, cursor pick and viewableArea that Draw
 * reuses for a deferred lighting pipeline followed by sprite, overlay and UI passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Windows.Forms;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;
using Microsoft.Xna.Framework.Media;
namespace CoOpSpRpG
{
    public class LogisticsScreenRev3: Screen
    {
        /// <summary>
        /// Input from the previous frame. Comparing it with the current state turns held buttons
        /// into release events such as clicks, Escape and key bindings. updateInput and
        /// updateInventory both store the new state at their end, and Init seeds it so the first
        /// frame sees no stale release.
        /// </summary>
        KeyboardState oldState;
        MouseState oldMouse;
        Keys[] oldKeys;
        
        /// <summary>
        /// Cursor position. updateInput sets it to the world point picked on shipPlane, which is
        /// used for the drop-down menu origin and the test light. updateInventory overwrites it
        /// with raw screen coordinates while the inventory is open.
        /// </summary>
        Vector2 mousePos;

        Vector2 screenCenter;
        Vector2 debugPos;
        Vector2 latencyPos;
        Vector2 quitOffset = new Vector2(-55,-15);
        /// <summary>
        /// One-pixel source rectangle, so a texture drawn through it into screenRect fills the
        /// screen with a single sampled colour tinted by dim.
        /// </summary>
        static Rectangle quitBackSource = new Rectangle(5, 5, 1, 1);
        /// <summary>
        /// Overlay drawn and updated while drawMode is 1. It comes either from
        /// SCREEN_MANAGER.popupOverlay or from a new CharacterInventory in openInventory, and is
        /// set to null when its update reports the end.
        /// </summary>
        ScreenOverlay inventoryOverlay;
        /// <summary>
        /// Tint for the colour-graded full-screen draw in Draw. Only its alpha changes: it rises 12
        /// per frame toward 255 while the session is paused, the inventory is open or the player is
        /// unfocused, and it falls 10 per frame back to 0 otherwise.
        /// </summary>
        Color overlayColor = new Color(220,220,220,0);

        #region shit
        /// <summary>
        /// 0 routes input to updateInput; 1 routes it to updateInventory and lets Draw show
        /// inventoryOverlay. openInventory sets 1, and updateInventory sets 0 when the overlay
        /// ends.
        /// </summary>
        uint drawMode = 0;
        Vector2 travelReadSpot = new Vector2(160, 10);
        /// <summary>
        /// World-space rectangle centred on the camera, recomputed in updateInput from cameraPos.Z
        /// and aspectRatio. Draw and its passes skip terrain, ships, stations and shards whose
        /// bounds do not intersect it.
        /// </summary>
        public Rectangle viewableArea = new Rectangle();
        public Rectangle screenRect;
        /// <summary>
        /// World distance from the player's ship centre. Init sets it to the larger of the ship's
        /// width and height; it limits which ships can be hovered and how far the keyboard can pan
        /// the camera away from the ship.
        /// </summary>
        int influenceRange = 400;
        RenderTarget2D backdrop;
        RenderTarget2D occlusion;
        Color backgroundClear = new Color(0, 0, 0, 0);
        static Color dim = new Color(0, 0, 0, 128);
        static Color colorzero = new Color(0, 0, 0, 0);
        bool returnToMenu = false;
        /// <summary>
        /// True when this screen paused the session for the inventory, so updateInventory unpauses
        /// only a pause it caused. It also blocks world clicks in updateInput and shows the save
        /// and quit buttons in Draw.
        /// </summary>
        bool pause = false;
        int screenHeight;
        int screenWidth;

        /// <summary>
        /// Buttons drawn on the pause panel. positionThings recreates them, and Draw sets their
        /// visible flag from pause every frame while the UI is shown.
        /// </summary>
        AnimatedButton quit;
        AnimatedButton save;
        Rectangle quitBackground;
        Rectangle quitBackground2;
        #endregion
        #region widgets
        /// <summary>
        /// Panel listing unlocked hulls and their designs. While widgetActive is true it receives
        /// typed characters, Escape and scroll-wheel input, WASD steps through its entries, and
        /// camera panning, wheel zoom and the enter-door binding are off.
        /// </summary>
        WidgetLogistic widgetLogistic;
        /// <summary>
        /// Screen-space cursor position, used to place the tooltip and the software cursor sprite.
        /// </summary>
        Vector2 mouse;
        /// <summary>
        /// Grid of the player's ship, read at the start of Draw; only entities on the same grid are
        /// drawn.
        /// </summary>
        Point grid;
        #endregion
        Vector2 mouseOrigin;
        Rectangle mouseSource;
        #region entities
        /// <summary>
        /// Reused list that terrain.GetItems fills with the rocks inside viewableArea each frame in
        /// drawBumpyStuff.
        /// </summary>
        List<SpaceTerrain> rocks;
        #endregion
        Rectangle turretAimArc;
        Vector2 turretAimArcOrig;
        Color turretAimColor;

        Vector2 turretStatusOrigin;
        Vector2 turretBarOrigin;
        Rectangle turretBarSource;
        Color turretBarColor;
        const int turretBarWidth = 12;

        /// <summary>
        /// Background panel behind the station capacity text; its three parts come from
        /// SCREEN_MANAGER.ScaleBoxes.
        /// </summary>
        ScaleBox budgetBox;
        Vector2 budgetPos;

        /// <summary>
        /// 800 world points scattered around the player's ship by Init, each within 9000 units of
        /// it.
        /// </summary>
        public Vector2[] junk;
        public uint junkCounter;
        /// <summary>
        /// Bounds on cameraPos.Z enforced after every zoom step; the constructor sets them again to
        /// the same 500 and 5000.
        /// </summary>
        float minScale = 500;
        float maxScale = 5000;
        /// <summary>
        /// Zoom per scroll-wheel unit relative to the current height. One wheel delta of 120 lowers
        /// Z by 120 × 0.0005 = 6 %, so Z 1500 becomes 1410.
        /// </summary>
        float scrollFactor = 0.0005f;
        #region new shit
        /// <summary>
        /// Camera position in world units. X and Y follow the ship or keyboard panning, and Z is
        /// the height above shipPlane; Init sets Z to 1500.
        /// </summary>
        Vector3 cameraPos = new Vector3(0,0,10);
        Vector3 cameraTarget;
        Matrix view;
        Matrix project;
        float aspectRatio;

        /// <summary>
        /// The z = 0 plane that ships lie in. Mouse rays are intersected with it to turn the cursor
        /// into a world position.
        /// </summary>
        Plane shipPlane;
        /// <summary>
        /// Normalised direction from the current grid toward the nearest star, computed in Update
        /// and fed to the dominant light and the backdrop.
        /// </summary>
        Vector3 lightDirection;
        /// <summary>
        /// Deferred rendering targets, all screen-sized and created in positionThings.
        /// drawBumpyStuff fills depth, diffuse, normal, emission and shields; drawLightMap fills
        /// lightRT; combinePasses writes the combined image back to diffuseRT; applyToScreen reuses
        /// lightRT and shieldsRT as outputs.
        /// </summary>
        RenderTarget2D diffuseRT;
        RenderTarget2D normalRT;
        RenderTarget2D emissionRT;
        RenderTarget2D depthRT;
        RenderTarget2D lightRT;
        RenderTarget2D shieldsRT;
        RenderTarget2D arcsRT;
        /// <summary>
        /// Time value passed to the base material as baseTime. It grows 200 per second and resets
        /// after passing 90000, which takes 450 seconds.
        /// </summary>
        float damageGlowPulse=0;

        /// <summary>
        /// When true, Draw adds a white point light at the world cursor position.
        /// </summary>
        bool testGlow = false;
        #endregion

        /// <summary>
        /// Ship whose turret mounts are shown as MountMenu nodes and that right-click actions apply
        /// to. hover is the ship under the cursor that passes the faction and range test in
        /// updateInput.
        /// </summary>
        Ship selected;
        Ship hover;
        /// <summary>
        /// Light attenuation pair for LIGHTBAG.bid; Draw adds a light of selectGlow at the selected
        /// ship's position using selectAtten.
        /// </summary>
        Vector2 selectAtten;
        Vector2 unSelectAtten;
        Color selectGlow = Color.White;
        Color hoverGlow = Color.Green;
        Color unSelectGlow = Color.Red;

        /// <summary>
        /// Eleven clickables rebuilt by positionThings. updateButtons dispatches on each button's
        /// action number: 1 opens the spawn list, 2 and 3 are hull arrows, 4 is cancel, 7 and 8 are
        /// design arrows, 9 is edit and 10 is clone. Index 0 holds quit and index 6 holds save.
        /// </summary>
        Clickable[] buttons;
        /// <summary>
        /// Drives the visibility of buttons[5] in Update, together with canAfford.
        /// </summary>
        bool selectingSpawn;
        /// <summary>
        /// Indexes into hulls and selectedDesigns; the arrow buttons wrap them around at both ends.
        /// </summary>
        int selectedHull;
        int selectedDesign;
        /// <summary>
        /// Names of unlocked hulls, refreshed by LoadShips. The delete, clone, edit and spawn
        /// callbacks return early when it is empty.
        /// </summary>
        List<string> hulls;
        /// <summary>
        /// Design names of one hull. LoadShips reassigns it per hull, so afterwards it holds the
        /// last hull's designs until an arrow button reloads it.
        /// </summary>
        List<string> selectedDesigns;
        bool drawSpawn;
        Vector2 selectedOrigin;
        string selectedName;
        /// <summary>
        /// Resource cost of the design under consideration, from TILEBAG.designCost. canAfford,
        /// missingResources, AvailableResources, consumeCost and TrySubstractResources all read it,
        /// so ShowResources, SpawnShip or an arrow button must set it before they run.
        /// </summary>
        Dictionary<InventoryItemType, int> selectedCost;
        /// <summary>
        /// Shortfall per resource computed by missingResources for the arrow buttons; null when
        /// nothing is short.
        /// </summary>
        Dictionary<InventoryItemType, int> selectedDefecit;
        /// <summary>
        /// Per-visit cache of resource amounts. resources holds amounts fetched from
        /// CHARACTER_DATA, positive ones from canAfford and missingResources and any amount from
        /// AvailableResources. cachedResourceLookup records each type already fetched. Both are
        /// cleared in Init and when the spawn list is opened.
        /// </summary>
        Dictionary<InventoryItemType, long> resources = new Dictionary<InventoryItemType,long>();
        List<InventoryItemType> cachedResourceLookup = new List<InventoryItemType>();
        /// <summary>
        /// Texture of the hull or design shown during spawn selection. A replaced texture is
        /// disposed first, and closeSpawnMenu disposes it.
        /// </summary>
        Texture2D preview;
        Vector2 arrowOffset;
        Vector2 vertOffset;
        Vector2 costPos;
        string costText;


        /// <summary>
        /// Drop-down open in world space. menuCallback is the MountMenu that opened it, or null
        /// when it lists ship actions. Both are cleared on the next mouse release, whether or not
        /// an option was hit.
        /// </summary>
        DropDown activeMenu;
        /// <summary>
        /// Turret selector nodes for the selected ship, rebuilt by setMountMenu, updated in Update
        /// and drawn in Draw.
        /// </summary>
        List<MetaNode> metaData = new List<MetaNode>();
        MetaNode menuCallback;
        Vector2 tipTextPos;
        int gunCount;
        Vector2 dnamePos;
        /// <summary>
        /// Text field for a cloned design's name. positionThings replaces it on every layout,
        /// carrying its focus, text and visibility across.
        /// </summary>
        TextInput cloneName;
        bool changedTurrets;

        /// <summary>
        /// Turret type whose tooltip is current, so setTip builds a new tooltip only when the type
        /// under the cursor changes.
        /// </summary>
        TurretType tipType;

        #region core
        /// <summary>
        /// Sets layout constants and allocations only. Init must run before Update or Draw, because
        /// the buttons, widget and render targets are created there.
        /// </summary>
        public LogisticsScreenRev3(GraphicsDevice device, string name)
            : base(device, name)
        {
            budgetBox = new ScaleBox(SCREEN_MANAGER.ScaleBoxes[3], SCREEN_MANAGER.ScaleBoxes[4], SCREEN_MANAGER.ScaleBoxes[5]);
            budgetBox.width = 224;
            turretBarColor = new Color(206, 253, 255, 255);
            turretStatusOrigin = new Vector2(23, 15);
            turretBarSource = new Rectangle(0, 0, turretBarWidth, 3);
            turretBarOrigin = new Vector2(20, 12);
            turretAimArc = new Rectangle(0, 0, 2, 1600);
            turretAimArcOrig = new Vector2(1, 1600);
            turretAimColor = new Color(255, 255, 255, 45);
            mouseOrigin = new Vector2(4, 4);
            mouseSource = new Rectangle(0, 0, 24, 27);
            cameraPos = new Vector3(0, 0, 10);
            mousePos = new Vector2(0, 0);
            debugPos = new Vector2(300, 0);
            // Anchored 300 pixels from the right edge; resize recomputes it.
            latencyPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width - 300, 0);
            junk = new Vector2[800];
            maxScale = 1000.0f * 5;
            minScale = 1000.0f * 0.5f;
            scrollFactor = 0.0005f;
            junkCounter = 0;
            viewableArea = new Rectangle();
            rocks = new List<SpaceTerrain>();
            selectAtten = new Vector2(2.9f, 90);
            unSelectAtten = new Vector2(1.2f, 130);
            // Offsets from screenCenter that positionThings uses to place the spawn-selection
            // controls: 200 pixels sideways and 200 pixels down.
            arrowOffset = new Vector2(200, 0);
            vertOffset = new Vector2(0, 200);

        }

        /// <summary>
        /// Resets per-visit state, builds the layout, render targets and widget, scatters the junk
        /// points around the player's ship and loads the ship list, then defers to Screen.Init.
        /// </summary>
        public override bool Init()
        {
            // Clears the resource cache so cost checks on this visit read current amounts from
            // CHARACTER_DATA.
            cachedResourceLookup.Clear();
            resources.Clear();
            changedTurrets = false;
            // Example: a ship 300 wide and 520 tall gives a range of 520 world units.
            influenceRange = Math.Max(PLAYER.currentShip.Width, PLAYER.currentShip.Height);
            // Without a hardware cursor, the system pointer is hidden and Draw paints a cursor
            // sprite at mouse instead; Shutdown makes the pointer visible again.
            if (!CONFIG.hardwareCursor)
            {
                SCREEN_MANAGER.game.IsMouseVisible = false;
            }
            // The window TextInput handler feeds typed characters to the widget. Shutdown removes
            // it with a new delegate of the same target and method, which C# delegate equality
            // matches, so the handler is not added twice across visits.
            SCREEN_MANAGER.game.winForm.TextInput +=
                Window_TextInput;
            gunCount = CHARACTER_DATA.turretCount();
            selectedHull = 0;
            // With no hull unlocked, hull 47 is unlocked before LoadShips reads the unlocked list.
            if (CHARACTER_DATA.shipsUnlocked() == 0)
            {
                CHARACTER_DATA.unlockHull(47);
            }
            // A new widget on each visit, wired to this screen's spawn, edit, clone, delete and
            // select handlers; LoadShips fills it.
            widgetLogistic = new WidgetLogistic(SpawnShip, EditShip, CloneShip, DeleteShip, SelectShip);
            
            selectedDesign = 0;
            activeMenu = null;
            selected = null;
            pause = false;
            drawSpawn = false;
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;
            // Three points on z = 0 (the origin, +X and +Y) define the plane that mouse picks land
            // on.
            shipPlane = new Plane(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0));
            // The starting height of 1500 lies inside the 500–5000 zoom range.
            cameraPos.Z = 1500;
            // positionThings creates buttons and cloneName, so it has to run before the visibility
            // lines that follow. Those lines hide the spawn-selection controls and leave buttons
            // 0, 1 and 6 as created.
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
            returnToMenu = false;//Stops overlay being stuck on display
            if (PLAYER.currentShip != null)
            {
                PLAYER.currentShip.toggleDocking(false);
                // Rejection sampling: a point is drawn in the 18000-unit square around the ship
                // and redrawn until it lies within 9000 units, so the points fill a disc. About 79
                // % of draws land inside (π/4), so each point takes about 1.27 draws on average.
                for (int i = 0; i < junk.Count(); i++)
                {
                    junk[i] = new Vector2(PLAYER.currentShip.position.X + RANDOM.Next(-9000, 9000), PLAYER.currentShip.position.Y + RANDOM.Next(-9000, 9000));
                    while (Vector2.Distance(junk[i], PLAYER.currentShip.position) > 9000)
                    {
                        junk[i] = new Vector2(PLAYER.currentShip.position.X + RANDOM.Next(-9000, 9000), PLAYER.currentShip.position.Y + RANDOM.Next(-9000, 9000));
                    }
                }
            }
            // Pause panel rectangles centred on the screen; resize recomputes them.
            quitBackground = new Rectangle(screenWidth / 2 - 100, screenHeight / 2 - 34,200, 60);
            quitBackground2 = new Rectangle(screenWidth / 2 - 98, screenHeight / 2 - 32, 196, 56);
            screenRect = new Rectangle(0, 0, screenWidth, screenHeight);
            cameraPos.X = PLAYER.currentShip.position.X;
            cameraPos.Y = PLAYER.currentShip.position.Y;
            // Seeding the previous-frame state with the current one keeps a button held while the
            // screen opens from being read as a click or release on the first update.
            KeyboardState newState = Keyboard.GetState();
            Microsoft.Xna.Framework.Input.MouseState newMouse = Microsoft.Xna.Framework.Input.Mouse.GetState();
            oldState = newState;
            oldMouse = newMouse;
            // Must follow the widget creation above, since LoadShips adds entries to it.
            LoadShips();
            return base.Init();
        }
        /// <summary>
        /// Rebuilds the widget's list. For each unlocked hull it makes full-hull textures from the
        /// top, normal, emissive and roughness colour arrays and counts the non-transparent top
        /// pixels as usedHullSpace. It then builds one thumbnail from getBot and one formatted cost
        /// per stored design, and finally sorts and filters the list. Example: a 40 × 30 hull with
        /// 600 opaque top pixels reports 600.
        /// </summary>
        public void LoadShips()
        {
            ClearShips();
            hulls = CHARACTER_DATA.unlockedHulls();
            foreach(string s in hulls)
            {
                int w = CHARACTER_DATA.hullWidth(s);
                int h = CHARACTER_DATA.hullHeight(s);
                // Hulls reporting a zero width or height are left out, since a Texture2D needs
                // positive dimensions and SetData needs width × height colours.
                if (w != 0 && h != 0)
                {
                    int usedHullSpace = 0;
                    Color[] data = CHARACTER_DATA.getTop(s);
                    Texture2D tPrev = new Texture2D(SCREEN_MANAGER.Device, w, h);
                    tPrev.SetData<Color>(data);
                    for (int i = 0; i < data.Length; i++)
                    {
                        if (data[i].A != 0)
                            usedHullSpace++;
                    }
                    data = CHARACTER_DATA.getNormal(s);
                    Texture2D nPrev = new Texture2D(SCREEN_MANAGER.Device, w, h);
                    nPrev.SetData<Color>(data);
                    data = CHARACTER_DATA.getEmiss(s);
                    Texture2D ePrev = new Texture2D(SCREEN_MANAGER.Device, w, h);
                    ePrev.SetData<Color>(data);
                    data = CHARACTER_DATA.getRoughness(s);
                    Texture2D rPrev = new Texture2D(SCREEN_MANAGER.Device, w, h);
                    rPrev.SetData<Color>(data);
                    selectedDesigns = CHARACTER_DATA.storedDesigns(s);
                    List<string> costs = new List<string>();
                    List<Texture2D> thumbs = new List<Texture2D>();
                    // Thumbnails and cost strings are added in the order of selectedDesigns, so
                    // index k of all three lists refers to the same design.
                    foreach (string variant in selectedDesigns)
                    {
                        data = CHARACTER_DATA.getBot(s, variant);
                        ulong cost = CHARACTER_DATA.designCost(s, variant);
                        costs.Add(SCREEN_MANAGER.formatCreditString(cost));
                        Texture2D thumb = new Texture2D(SCREEN_MANAGER.Device, w, h);
                        thumb.SetData<Color>(data);
                        thumbs.Add(thumb);
                    }
                    widgetLogistic.LoadShip(s, tPrev, nPrev, ePrev, rPrev, thumbs, selectedDesigns, costs, usedHullSpace);
                }
            }
            // Sorting and filtering run once, after all hulls are added, rather than per hull.
            widgetLogistic.Sort(false);
            widgetLogistic.ApplyFilter();
        }
        /// <summary>
        /// Calls Disposse on each ShipEntry in the widget list before clearing it, so entries from
        /// an earlier LoadShips get that call before new ones replace them; other element types are
        /// only removed.
        /// </summary>
        public void ClearShips()
        {
            foreach (GuiElement e in widgetLogistic.scrollBase.elementList)
            {
                if (e is ShipEntry)
                {
                    (e as ShipEntry).Disposse();
                }
            }
            widgetLogistic.scrollBase.elementList.Clear();
        }
        #endregion
        #region text input handling
        /// <summary>
        /// Receives characters typed into the game window. Init subscribes this handler and
        /// Shutdown unsubscribes it.
        /// </summary>
        void Window_TextInput(object sender, TextInputEventArgs e)
        {
            this.keyboardCharacterEntered(e.Character);
        }
        void keyboardCharacterEntered(char character)
        {
            // Carriage return is dropped so Enter does not become text. Characters reach the
            // widget only while it is open; with the widget closed, typing has no effect here.
            if (character != '\r'){
                //Add to whatever has a keyboard lock
                if (widgetLogistic.widgetActive)
                {
                    widgetLogistic.InputChar(character);
                }
            }
        }
        #endregion
        #region positioning
        /// <summary>
        /// Lays out the screen-space controls from the current screenWidth and screenHeight and
        /// recreates the render targets at that size. Init and resize call it, so it builds new
        /// button objects each time. Example for 1920 × 1080: screenCenter is (960, 540), the
        /// budget box sits at (675, 1042), save's y is 497 and quit's y is 547.
        /// </summary>
        private void positionThings()
        {
            screenCenter = new Vector2(screenWidth / 2, screenHeight / 2);
            budgetPos = new Vector2(screenCenter.X - 280, SCREEN_MANAGER.Device.Viewport.Height - 35);


            budgetBox.position = new Vector2(screenCenter.X - 285, SCREEN_MANAGER.Device.Viewport.Height - 38);

            save = new AnimatedButton("Save game", Vector2.Zero, 0, false);
            save.width = 80;
            save.position = new Vector2(screenCenter.X - save.region.Width / 2,
                screenCenter.Y - 18 - 25);

            quit = new AnimatedButton("Save + exit", Vector2.Zero, 0, true);
            quit.width = 80;
            quit.position = new Vector2(screenCenter.X - quit.region.Width / 2,
                screenCenter.Y - 18 + 25);

            buttons = new Clickable[11];
            buttons[0] = quit;
            buttons[1] = new AnimatedButton("Spawn ship", new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2 - 60, 55), 1);
            buttons[2] = new ButtonRev2(">", screenCenter + arrowOffset, 2);
            // The left arrow is shifted left by the right arrow's width, so for arrows of equal
            // width its right edge sits arrowOffset left of centre, mirroring the right arrow.
            // buttons[8] repeats this 60 pixels lower.
            buttons[3] = new ButtonRev2("<", screenCenter - arrowOffset - new Vector2(buttons[2].region.Width, 0), 3);
            buttons[4] = new AnimatedButton("Cancel", screenCenter + vertOffset * 1.2f - arrowOffset * 0.25f, 4);
            buttons[5] = new AnimatedButton("Select", screenCenter + vertOffset - arrowOffset * 0.25f, 5);
            buttons[6] = save;
            buttons[7] = new ButtonRev2(">", screenCenter + arrowOffset + new Vector2(0, 60), 7);
            buttons[8] = new ButtonRev2("<", screenCenter - arrowOffset - new Vector2(buttons[2].region.Width, 0) + new Vector2(0, 60), 8);
            buttons[9] = new AnimatedButton("Edit design", screenCenter + vertOffset - arrowOffset+new Vector2(-60,0), 9);
            buttons[10] = new AnimatedButton("Clone design", screenCenter + vertOffset + arrowOffset + new Vector2(-60, 0), 10);
            tipTextPos = screenCenter + vertOffset * 1.5f;
            tipTextPos.X -= 220f;
            // A fresh TextInput is built for the new position. When one already existed, its
            // focus, text and visibility are copied so a resize does not lose a name being typed.
            TextInput c = new TextInput(screenCenter + vertOffset +arrowOffset+new Vector2(130,0), 100);
            if (cloneName != null)
            {
                c.hasFocus = cloneName.hasFocus;
                c.text = cloneName.text;
                c.visible = cloneName.visible;
            }
            cloneName = c;
            dnamePos = screenCenter + new Vector2(-20, 60);
            // Used for the projection matrix and for the width of viewableArea; 1920 × 1080 gives
            // about 1.778.
            aspectRatio = (float)SCREEN_MANAGER.Device.Viewport.Width / (float)SCREEN_MANAGER.Device.Viewport.Height;
            Vector2 viewport = new Vector2(screenWidth, screenHeight);
            // The viewport parameter of five shaders is set to the new screen size before the
            // targets are rebuilt.
            SCREEN_MANAGER.lights.Parameters["viewport"].SetValue(viewport);
            SCREEN_MANAGER.depthTest.Parameters["viewport"].SetValue(viewport);
            SCREEN_MANAGER.shields.Parameters["viewport"].SetValue(viewport);
            SCREEN_MANAGER.arcShader.Parameters["viewport"].SetValue(viewport);
            SCREEN_MANAGER.reflections.Parameters["viewport"].SetValue(viewport);
            PresentationParameters pp = SCREEN_MANAGER.Device.PresentationParameters;
            // Diffuse, emission, light and shield targets use half-float HalfVector4 texels,
            // normals and arcs use 8-bit Color, and depth uses full-float Vector4. Only diffuseRT
            // keeps PreserveContents; it is read again after other targets have been bound, by
            // applyToScreen and by the colour-grading draw in Draw.
            SurfaceFormat format = SurfaceFormat.HalfVector4;
            // Old targets are disposed before new ones are made, so repeated resizes do not pile
            // up GPU resources.
            disposeTargets();
            diffuseRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight,false , format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.PreserveContents);
            normalRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
            emissionRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
            depthRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Vector4, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
            lightRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
            shieldsRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
            arcsRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
        }
        /// <summary>
        /// Tests diffuseRT alone, because positionThings creates all seven targets together. The
        /// fields keep their disposed objects until positionThings replaces them.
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
        /// Undoes Init's text-input subscription and hidden cursor, clears the debug text and the
        /// unfocus flag, and disposes the render targets.
        /// </summary>
        public override void Shutdown()
        {
            changedTurrets = false;
            SCREEN_MANAGER.game.winForm.TextInput -=
                Window_TextInput;
            SCREEN_MANAGER.debug1 = "";
            SCREEN_MANAGER.game.IsMouseVisible = true;
            PLAYER.unfocus = false;
            disposeTargets();
        }
        #endregion
        #region updates
        /// <summary>
        /// Per-frame logic. Once the session is gone or ending, or a return to the menu is
        /// requested, it reports the avatar as a crew failure to an active cosm process and
        /// switches to the menu before touching the session.
        /// </summary>
        public override void Update(float elapsed)
        {
            if (PLAYER.currentSession == null || returnToMenu || PLAYER.sessionEnding)
            {
                if (PROCESS_REGISTER.currentCosm != null)
                {
                    PROCESS_REGISTER.currentCosm.crewFailures.Enqueue(PLAYER.avatar.id);
                }
                SCREEN_MANAGER.goto_screen("menu");
                return;
            }
            // The world and session advance every frame, even while the window is inactive or a
            // dialogue is open; only input handling depends on those conditions.
            PLAYER.currentWorld.update(elapsed);
            PLAYER.currentSession.update(elapsed);
            if (Game1.instance.IsActive)
            {
                if (SCREEN_MANAGER.dialogue == null)
                {
                    // In drawMode 0, a pending popupOverlay (for example the TradeOverlay queued
                    // by Provision) is adopted as the inventory; otherwise input is handled unless
                    // a screen transition is running. In drawMode 1 the inventory takes the input.
                    switch (drawMode)
                    {
                        case 0:
                            {
                                // The tooltip is cleared each frame; setTip may set it again
                                // during input handling.
                                SCREEN_MANAGER.toolTip = null;
                                if (SCREEN_MANAGER.popupOverlay != null)
                                {
                                    openInventory();
                                }
                                else if (PROCESS_REGISTER.transition == null)
                                {
                                    updateInput(elapsed);
                                }
                                break;
                            }
                        case 1:
                            {
                                if (SCREEN_MANAGER.popupOverlay != null)
                                {
                                    openInventory();
                                }
                                else
                                {
                                    updateInventory(elapsed);
                                }
                                break;
                            }
                    }

                    updateInput(elapsed);
                }
                // Grows 200 per second and wraps to 0 after 90000, which is every 450 seconds of
                // active time.
                damageGlowPulse += elapsed * 200;
                if (damageGlowPulse > 90000)
                    damageGlowPulse = 0;
            }
            SOUND.placeEar(cameraPos);
            // Credits and capacity come from the BattleSessionSC when the session is exactly that
            // type, otherwise from CHARACTER_DATA. Because the test compares GetType, subclasses
            // take the else branch. The widget shows the result.
            ulong capacity = 0;
            ulong credits = 0;
            if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
            {
                BattleSessionSC seso = PLAYER.currentSession as BattleSessionSC;
                capacity = seso.capacity;
                credits = seso.credits;
            }
            else
            {
                capacity = CHARACTER_DATA.capacity;
                credits = CHARACTER_DATA.credits;
            }
            widgetLogistic.SetCredits(credits);
            widgetLogistic.SetCapacity(capacity);
            //budget/capacity

            buttons[5].visible = selectingSpawn;
            // The Select button stays visible only while selectingSpawn is set and canAfford
            // passes. Because of the short-circuit &&, canAfford runs only when selectingSpawn is
            // true.
            if (selectingSpawn && !canAfford())
            {
                buttons[5].visible = false;
            }

            foreach (MetaNode node in metaData)
            {
                node.update(elapsed);
            }
            if(cloneName !=null)
                {cloneName.update(elapsed);}

            // The grid offset to the nearest star is scaled by 200000 units per cell, given a
            // fixed Z of 100000 and normalised. Example: a star one cell away along +X gives
            // (200000, 0, 100000), about (0.894, 0, 0.447). On the star's own cell the light
            // points straight along +Z.
            lightDirection = Vector3.Normalize(new Vector3((PLAYER.currentSession.nearStarX - PLAYER.currentSession.grid.X) * 200000, (PLAYER.currentSession.nearStarY - PLAYER.currentSession.grid.Y) * 200000, 100000));
                    
            BACKDROP.reportPosition(cameraPos, PLAYER.currentSession.grid);


            // goInside is set by the enter-door key binding. A BattleSessionSC handles it itself
            // and this screen stays. Otherwise the avatar's goal is failed when a cosm process is
            // active, and the screen pops back to "Ship Navigation" and returns before the buttons
            // update.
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

            // Each button's update runs after input handling has set its hover state for this
            // frame.
            foreach (Clickable clickable in buttons)
            {
                clickable.update(elapsed);
            }

            base.Update(elapsed);
        }
        #region inventory
        /// <summary>
        /// Switches to inventory mode. A popupOverlay queued elsewhere replaces any current
        /// overlay, which is shut down, and the queue is cleared; otherwise a CharacterInventory
        /// with full storage authority opens. The session is paused once, and pause records whether
        /// it really is paused, so updateInventory only undoes a pause that took effect.
        /// </summary>
        protected void openInventory()
                {
            if (SCREEN_MANAGER.popupOverlay != null)
            {
                if (inventoryOverlay != null)
                {
                    inventoryOverlay.shutdown();
                }
                inventoryOverlay = SCREEN_MANAGER.popupOverlay;
                SCREEN_MANAGER.popupOverlay = null;
            }
            else
            {
                inventoryOverlay = new CharacterInventory(PLAYER.avatar, StorageAuthority.full);
            }
                     
            if (!pause)
            {
                PLAYER.currentSession.pause();
                pause = PLAYER.currentSession.paused;
            }
            drawMode = 1;
            
        }
        /// <summary>
        /// Runs the inventory overlay instead of world input. An overlay whose update returns true
        /// closes; so does one that throws while debugInventory is off. On close, drawMode goes
        /// back to 0 and a pause taken by openInventory is released. With debugInventory on,
        /// exceptions propagate to the caller.
        /// </summary>
        protected void updateInventory(float elapsed)
        {
            KeyboardState newState = Keyboard.GetState();
            Microsoft.Xna.Framework.Input.MouseState newMouse = Microsoft.Xna.Framework.Input.Mouse.GetState();
            Keys[] myKeys = newState.GetPressedKeys();

            mousePos.X = newMouse.X;
            mousePos.Y = newMouse.Y;
            if (inventoryOverlay == null)
            {
                drawMode = 0;
                if (pause)
                {
                    PLAYER.currentSession.unpause();
                    pause = false;
                }
            }
            else
            {
                bool end = false;
                if (CONFIG.debugInventory)
                {
                    end = inventoryOverlay.update(elapsed);
                }
                else
                {
                    try
                    {
                        end = inventoryOverlay.update(elapsed);
                    }
                    catch (Exception e)
                    {
                        end = true;
                    }
                }
                if (end)
                {
                    drawMode = 0;
                    inventoryOverlay = null;
                    if (pause)
                    {
                        PLAYER.currentSession.unpause();
                        pause = false;
                    }
                }
            }
            // Storing this frame's input keeps updateInput from seeing the click that closed the
            // overlay as a new release on the next frame.
            oldKeys = myKeys;
            oldState = newState;
            oldMouse = newMouse;
        }
        #endregion
        #region input
        /// <summary>
        /// Handles world and panel input for one frame. It classifies the mouse action, zooms and
        /// pans the camera, rebuilds view and projection, and picks the world cursor position and
        /// viewableArea. It then runs the screen buttons and, unless the spawn view is shown,
        /// handles ship hovering, turret menus, right-click action menus and the logistics widget.
        /// Draw depends on the matrices and viewableArea computed here.
        /// </summary>
        public void updateInput(float elapsed)
        {
            KeyboardState newState = Keyboard.GetState();
            Microsoft.Xna.Framework.Input.MouseState newMouse = Microsoft.Xna.Framework.Input.Mouse.GetState();
            Rectangle clickPos = new Rectangle(newMouse.X, newMouse.Y, 1, 1);
            Microsoft.Xna.Framework.Input.Keys[] myKeys = newState.GetPressedKeys();
            // Later tests override earlier ones. A right click beats a right drag, both beat any
            // left state, and a left release with LeftShift held overrides all of them as
            // shiftLeftClick. Example: left held over both frames while right is just released
            // gives rightClick.
            MouseAction action = MouseAction.none;
            if (newMouse.LeftButton == ButtonState.Released)
            {
                action = MouseAction.leftRelease;
            }
            if (newMouse.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed)
            {
                action = MouseAction.leftClick;
            }
            if (newMouse.LeftButton == ButtonState.Pressed && oldMouse.LeftButton == ButtonState.Pressed)
            {
                action = MouseAction.leftDrag;
            }
            if (newMouse.RightButton == ButtonState.Pressed && oldMouse.RightButton == ButtonState.Pressed)
            {
                action = MouseAction.rightDrag;
            }
            if (newMouse.RightButton == ButtonState.Released && oldMouse.RightButton == ButtonState.Pressed)
            {
                action = MouseAction.rightClick;
            }
            if (newMouse.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed)
            {
                if (Microsoft.Xna.Framework.Input.Keyboard.GetState().IsKeyDown(Microsoft.Xna.Framework.Input.Keys.LeftShift))
                {
                    action = MouseAction.shiftLeftClick;
                }
            }
            #region button hovering
            foreach (Clickable button in buttons)
            {
                button.hover(clickPos);
            }
            #endregion

            #region key inputs
            // Alt+Enter toggles full screen on the frame the combination is broken, that is, when
            // Enter or both Alt keys are no longer held after both were down the frame before.
            if (!newState.IsKeyDown(Keys.Enter) || (!newState.IsKeyDown(Keys.LeftAlt) && !newState.IsKeyDown(Keys.RightAlt)))
            {
                if (oldState.IsKeyDown(Keys.Enter))
                {
                    if (oldState.IsKeyDown(Keys.LeftAlt) || oldState.IsKeyDown(Keys.RightAlt))
                    {
                        CONFIG.toggleFullScreen();
                    }
                }
            }

            // PageUp raises the camera by 80 % of its height per second and PageDown lowers it the
            // same way. For example, Z 1000 with elapsed 0.016 rises by 12.8. The result is
            // clamped to minScale..maxScale.
            if (newState.IsKeyDown(Keys.PageUp))
            {
                cameraPos.Z  += cameraPos.Z * 0.8f*elapsed;//ZOOM
                if (cameraPos.Z > maxScale)
                    cameraPos.Z = maxScale;
                else if (cameraPos.Z < minScale)
                    cameraPos.Z = minScale;

            }

            if (newState.IsKeyDown(Keys.PageDown))
            {
                cameraPos.Z -= cameraPos.Z * 0.8f*elapsed;
                if (cameraPos.Z > maxScale)
                    cameraPos.Z = maxScale;
                else if (cameraPos.Z < minScale)
                    cameraPos.Z = minScale;
            }

            // The enter-door binding works only with the widget closed; Update acts on the flag it
            // sets.
            if (!widgetLogistic.widgetActive && CONFIG.keyBindings[KeyConfig.enterDoor].wasJustReleased(oldKeys, myKeys, oldMouse, newMouse))
            {
                PLAYER.goInside = true;
            }
            
            if (CONFIG.keyBindings[KeyConfig.showUI].wasJustReleased(oldKeys,myKeys, oldMouse, newMouse))
            {
                SCREEN_MANAGER.showUI = !SCREEN_MANAGER.showUI;
            }

            // Escape acts on release: it closes the widget when the widget is open, and otherwise
            // pushes the pause screen.
            if (!newState.IsKeyDown(Keys.Escape) && oldState.IsKeyDown(Keys.Escape))
            {
                if (widgetLogistic.widgetActive)
                {
                    widgetLogistic.Close();
                }
                else
                {
                    SCREEN_MANAGER.push_screen("pause");
                }
            }

            #region Scroll wheel
            // The wheel zooms the world only with the widget closed. On every other frame the
            // widget's scroll delta is set to the old minus the new wheel value, which is 0 when
            // the wheel did not move.
            if (newMouse.ScrollWheelValue != oldMouse.ScrollWheelValue && !widgetLogistic.widgetActive)
            {
                cameraPos.Z -= (newMouse.ScrollWheelValue - oldMouse.ScrollWheelValue) * scrollFactor * cameraPos.Z;
                if (cameraPos.Z > maxScale)
                    cameraPos.Z = maxScale;
                else if (cameraPos.Z < minScale)
                    cameraPos.Z = minScale;
            }
            else
            {
                widgetLogistic.scrollBase.scrollWhellDelta = oldMouse.ScrollWheelValue - newMouse.ScrollWheelValue;
            }
            mouse = new Vector2(newMouse.X, newMouse.Y);
            // While the spawn view is shown, the camera stays locked on the player's ship.
            if (drawSpawn)
            {
                cameraPos.X = PLAYER.currentShip.position.X;
                cameraPos.Y = PLAYER.currentShip.position.Y;
            }
            #endregion
            #endregion
            // The camera looks straight down at the point below it on z = 0, with +Y as up. The
            // projection uses a 45° field of view and clips between 1 and 1000000 units.
            cameraTarget = cameraPos;
            cameraTarget.Z = 0;

            view = Matrix.CreateLookAt(cameraPos, cameraTarget, Vector3.Up);
            project = Matrix.CreatePerspectiveFieldOfView((float)Math.PI/4, aspectRatio, 1, 1000000);
                         
            #region update view set
            // Y is flipped before unprojecting (height minus mouse Y, e.g. 1080 − 80 = 1000). The
            // cursor is unprojected at depth 0 and depth 1, and the ray through those points is
            // intersected with shipPlane. A ray that misses the plane yields Vector3.Zero.
            float mouseMapY = -(newMouse.Y - screenHeight);
            Vector3 nearPoint = SCREEN_MANAGER.Device.Viewport.Unproject(new Vector3(newMouse.X, mouseMapY, 0),
                project, view, Matrix.Identity);

            // Create a far point
            Vector3 farPoint = SCREEN_MANAGER.Device.Viewport.Unproject(new Vector3(newMouse.X, mouseMapY, 1),
                project, view, Matrix.Identity);

            // Create a ray from the near clip plane to the far clip plane.
            Ray pickRay = new Ray(nearPoint, Vector3.Normalize(farPoint - nearPoint));

            // Calculate the distance
            float? distance = pickRay.Intersects(shipPlane);

            // Use distance to calculate world position
            Vector3 pickedPosition = distance.HasValue ?
                pickRay.Position + pickRay.Direction * distance.Value : Vector3.Zero;

            mousePos = new Vector2(pickedPosition.X, pickedPosition.Y);
            // tan(π/4) is 1, so the height is 2 × Z. At Z 1500 the area is 3000 tall and, at a
            // 16:9 aspect, 5333 wide, centred on the camera.
            viewableArea.Height = (int)(2 * cameraPos.Z * Math.Tan(Math.PI / 4));
            viewableArea.Width = (int)(viewableArea.Height * aspectRatio);
            viewableArea.X = (int)(cameraPos.X - viewableArea.Width / 2);
            viewableArea.Y = (int)(cameraPos.Y - viewableArea.Height / 2);
            // One-unit world rectangle at the cursor, used for hit tests against ship bounds,
            // drop-down options and mount nodes.
            Rectangle click = new Rectangle((int)mousePos.X, (int)mousePos.Y, 1, 1);
            #endregion
            // Screen buttons are handled before the world hit tests below, within the same frame.
            updateButtons(newMouse, clickPos);
            if (!drawSpawn)
            {
                cloneName.hasFocus = false;
                hover = null;
                // The first ship under the cursor that belongs to the player's faction or the
                // dead-ship faction, and whose centre lies within influenceRange of the player's
                // ship, becomes hover. The unbraced nested if means the distance test runs only
                // after the faction test passes.
                foreach(Ship s in PLAYER.currentSession.allShips.Values)
                {
                    if (click.Intersects(s.bBox))
                    {
                        if (s.faction == PLAYER.avatar.faction || s.faction == CONFIG.deadShipFaction)
                        if (Vector2.Distance(s.position, PLAYER.currentShip.position) < influenceRange)
                        {
                            hover = s;
                            break;
                        }
                    }
                }
                #region Menu Handling
                // While a drop-down is open, only its hover is tracked. Otherwise the tooltip
                // follows the mount node under the cursor; where nodes overlap the last one in
                // metaData wins, and when no node is under the cursor the tooltip is cleared.
                if (activeMenu != null)
                {
                    activeMenu.hover(click);
                }
                else
                {
                    TurretType turretType = TurretType.none;
                    foreach (MetaNode node in metaData)
                    {
                        if (click.Intersects(node.region)&&node.type == MetaNodeType.MountMenu)
                        {
                            turretType = (node as MountMenu).selected;
                        }
                    }
                    setTip(turretType);
                }
                #endregion

                // With the widget closed, WASD or the arrow keys pan the camera 600 units per
                // second, rounded per frame (elapsed 0.016 gives 9.6, rounded to 10). Each axis
                // moves only while the camera is inside influenceRange of the ship on that side,
                // so it can pass the limit by one step.
                if (!widgetLogistic.widgetActive)
                {
                    if (newState.IsKeyDown(Keys.D) || newState.IsKeyDown(Keys.Right))
                    {
                        if (cameraPos.X < PLAYER.currentShip.position.X + influenceRange)
                            cameraPos.X += (float)Math.Round(600 * elapsed);
                    }
                    if (newState.IsKeyDown(Keys.A) || newState.IsKeyDown(Keys.Left))
                    {
                        if (cameraPos.X > PLAYER.currentShip.position.X - influenceRange)
                            cameraPos.X -= (float)Math.Round(600 * elapsed);
                    }
                    if (newState.IsKeyDown(Keys.S) || newState.IsKeyDown(Keys.Down))
                    {
                        if (cameraPos.Y < PLAYER.currentShip.position.Y + influenceRange)
                            cameraPos.Y += (float)Math.Round(600 * elapsed);
                    }
                    if (newState.IsKeyDown(Keys.W) || newState.IsKeyDown(Keys.Up))
                    {
                        if (cameraPos.Y > PLAYER.currentShip.position.Y - influenceRange)
                            cameraPos.Y -= (float)Math.Round(600 * elapsed);
                    }
                }
                else
                {
                    // With the widget open and no popup over it, releasing W or S steps the
                    // focused entry's variant forward or back, and releasing D or A moves between
                    // entries.
                    if (!widgetLogistic.popupActive)
                    {
                        if (oldState.IsKeyDown(Keys.W) && newState.IsKeyUp(Keys.W))
                        {
                            widgetLogistic.scrollBase.nextSelectedVariant();
                        }
                        if (oldState.IsKeyDown(Keys.S) && newState.IsKeyUp(Keys.S))
                        {
                            widgetLogistic.scrollBase.prevSelectedVariant();
                        }
                        if (oldState.IsKeyDown(Keys.D) && newState.IsKeyUp(Keys.D))
                        {
                            widgetLogistic.scrollBase.nextEntry();
                        }
                        if (oldState.IsKeyDown(Keys.A) && newState.IsKeyUp(Keys.A))
                        {
                            widgetLogistic.scrollBase.prevEntry();
                        }
                    }
                }
                // The widget gets the screen-space click rectangle and the classified mouse
                // action.
                widgetLogistic.Update(elapsed, action, clickPos, 1.0f);
                if (SCREEN_MANAGER.toolTip!=null)
                {
                    SCREEN_MANAGER.toolTip.position = mouse;
                }
                // Right-button release. With a drop-down open, a hit option either applies a
                // turret choice through the MountMenu that opened it or runs as a ship action
                // through doRightClick, and the menu closes on any release. With none open and a
                // ship hovered, a new action menu opens at the world cursor and that ship becomes
                // selected, which rebuilds its mount nodes.
                if (!pause && newMouse.RightButton == ButtonState.Released && oldMouse.RightButton == ButtonState.Pressed)
                {
                   if (activeMenu != null)
                    {
                        string opt = activeMenu.processClick(click);
                        if (opt != null && menuCallback!=null)
                        {
                            // In a BattleSessionSC a single mount is sent to the session; if
                            // applyTurret finds neither a base turret nor an inventory drop of
                            // that type, the mount goes back to its previous selection. Other
                            // sessions rebuild the whole turret set locally.
                            if (menuCallback.type == MetaNodeType.MountMenu)
                            {
                                MountMenu mount = menuCallback as MountMenu;
                                TurretType oldT = mount.selected;
                                mount.select(opt);
                                if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
                                {
                                    if (!applyTurret(mount, PLAYER.currentSession as BattleSessionSC))
                                    {
                                        mount.select(TURRET_BAG.turNames[oldT]);
                                    }
                                }
                                else
                                {
                                    applyTurrets();
                                }
                            }
                        }
                        else if(opt!=null)
                        {
                            doRightClick(opt);
                        }
                        activeMenu = null;
                        menuCallback = null;
                    }
                    else if (hover != null)
                    {
                        activeMenu = new DropDown(mousePos);
                        // Docked ships get Scrap and Repair, cargo options when they have cargo
                        // bays or stored data, and Restock Ammo unless a reload is already
                        // flagged. Undocked ships offer only tractoring, and only when
                        // CONFIG.openMP is false, no construction animation is running and the
                        // player's ship has fewer docked ships than docking spots.
                        if (PLAYER.currentShip.docked.Contains(hover))
                        {
                            activeMenu.addOption("Scrap", null);
                            activeMenu.addOption("Repair");
                            if ((hover.cosm != null && hover.cosm.cargoBays.Count > 0) ||
                                (hover.data != null && hover.data.storage != null))
                            {
                                activeMenu.addOption("Unload cargo");
                                activeMenu.addOption("Provision");
                            }
                            if (hover.data == null || !hover.data.reload)
                            {
                                activeMenu.addOption("Restock Ammo");
                            }
                        }
                        else if (!CONFIG.openMP && hover.constructionAnim == null && PLAYER.currentShip.docked.Count < PLAYER.currentShip.docking.Count)
                        {
                            activeMenu.addOption("Tractor to dock");
                        }
                        selected = hover;
                        setMountMenu();
                    }
                }

                // A left-button release handles an open drop-down the same way as the right
                // button. With none open, clicking a mount node opens that node's turret menu, and
                // the last overlapping node wins. Clicking elsewhere makes hover the selection,
                // possibly null, and rebuilds the mount nodes when the selection changed.
                if (!pause && newMouse.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed)
                {
                    if(activeMenu != null)
                    {
                        string opt = activeMenu.processClick(click);
                        if (opt != null && menuCallback != null)
                        {
                            if (menuCallback.type == MetaNodeType.MountMenu)
                            {
                                MountMenu mount = menuCallback as MountMenu;
                                mount.select(opt);
                                if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
                                {
                                    applyTurret(mount, PLAYER.currentSession as BattleSessionSC);
                                }
                                else
                                {
                                    applyTurrets();
                                }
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
                        bool noMenu = false;
                        {
                            foreach (MetaNode node in metaData)
                            {
                                if (click.Intersects(node.region) && node.type == MetaNodeType.MountMenu)
                                {
                                    MountMenu mount = node as MountMenu;
                                    activeMenu = mount.getMenu(node.position);
                                    menuCallback = mount;
                                    noMenu = true;
                                }
                            }
                            if (!noMenu && !(selected == hover))
                            {
                                selected = hover;
                                setMountMenu();
                            }
                        }
                    }
                }
            }
            // Saved last so every test above compares against the previous frame.
            oldKeys = myKeys;
            oldState = newState;
            oldMouse = newMouse;
        }
        /// <summary>
        /// Deducts selectedCost from the stored resource amounts when canAfford passes and reports
        /// success; debug mode spends nothing and always succeeds. Both session types take the same
        /// path. Example: 500 iron with a cost of 120 leaves 380, written back through setResource.
        /// </summary>
        bool TrySubstractResources()
        {
            if (PLAYER.debugMode)
            {
                return true;
            }
            if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
            {
                BattleSessionSC session = PLAYER.currentSession as BattleSessionSC;
                if (canAfford())
                {
                    foreach (InventoryItemType type in selectedCost.Keys)
                    {
                        long val = CHARACTER_DATA.getResource(type);
                        val -= selectedCost[type];
                        CHARACTER_DATA.setResource(type, val);
                    }
                    return true;
                }
            }
            else
            {
                if (canAfford())
                {
                    foreach (InventoryItemType type in selectedCost.Keys)
                    {
                        long val = CHARACTER_DATA.getResource(type);
                        val -= selectedCost[type];
                        CHARACTER_DATA.setResource(type, val);
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Checks selectedCost against the per-visit cache and fills the cache lazily. A type seen
        /// for the first time is fetched from CHARACTER_DATA, recorded in cachedResourceLookup and
        /// cached only when positive. A type already recorded but not cached counts as
        /// unaffordable. Example: a cost of 100 iron with 80 cached fails; a first lookup of 150
        /// gold for a cost of 150 passes and caches 150.
        /// </summary>
        bool canAfford()
        {
            if (PLAYER.debugMode)
            {
                return true;
            }
            foreach (InventoryItemType type in selectedCost.Keys)
            {
                int val = selectedCost[type];
                if (resources.ContainsKey(type))
                {
                    if (resources[type] < val)
                        return false;
                }
                else if (cachedResourceLookup.Contains(type))
                {
                    return false;
                }
                else
                {
                    cachedResourceLookup.Add(type);
                    long res = CHARACTER_DATA.getResource(type);
                    if (res > 0)
                    {
                        resources[type] = res;
                    }
                    if (res < val)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Builds the amounts shown next to a design's cost, one entry per cost type, from the
        /// cache. Types not yet cached are fetched and cached here even when the amount is zero.
        /// Amounts are cast from long to int.
        /// </summary>
        Dictionary<InventoryItemType, int> AvailableResources()
        {
            Dictionary<InventoryItemType, int> available = new Dictionary<InventoryItemType, int>();
            foreach (InventoryItemType type in selectedCost.Keys)
            {
                if (resources.ContainsKey(type)){
                    available.Add(type,(int)resources[type]);
                } else {
                    cachedResourceLookup.Add(type);
                    resources.Add(type, (int)CHARACTER_DATA.getResource(type));
                    available.Add(type, (int)resources[type]);
                }
            }
            return available;
        }
        /// <summary>
        /// Shortfall per cost type, using the same cache rules as canAfford; returns null when
        /// nothing is short. Example: a cost of 300 with 120 cached gives 180, and a type recorded
        /// earlier with no cached amount reports its full cost.
        /// </summary>
        Dictionary<InventoryItemType, int> missingResources()
        {
            Dictionary<InventoryItemType, int> defecit = new Dictionary<InventoryItemType, int>();
            bool anyMissing = false;
            foreach (InventoryItemType type in selectedCost.Keys)
            {
                int val = selectedCost[type];
                if (resources.ContainsKey(type))
                {
                    long res = resources[type];
                    if (res < val)
                    {
                        defecit[type] = (int)(val - res);
                        anyMissing = true;
                    }
                }
                else if (cachedResourceLookup.Contains(type))
                {
                    defecit[type] = val;
                    anyMissing = true;
                }
                else
                {
                    cachedResourceLookup.Add(type);
                    long res = CHARACTER_DATA.getResource(type);
                    if (res > 0)
                    {
                        resources[type] = res;
                    }
                    if (res < val)
                    {
                        defecit[type] = (int)(val - res);
                        anyMissing = true;
                    }
                }
            }
            if (anyMissing)
            {
                return defecit;
            }
            return null;
        }
        /// <summary>
        /// Subtracts selectedCost from the cached amounts and writes the results to CHARACTER_DATA,
        /// clamping at 0, so 50 cached with a cost of 80 writes 0. Types not in the cache are left
        /// alone, and debug mode skips the method.
        /// </summary>
        void consumeCost()
        {
            if (PLAYER.debugMode)
            {
                return;
            }
            bool battling = false;
            if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
            {
                battling = true;
            }
            foreach (InventoryItemType type in selectedCost.Keys)
            {
                int val = selectedCost[type];
                if (resources.ContainsKey(type))
                {
                    long res = resources[type] - val;
                    if (res > 0)
                    {
                        CHARACTER_DATA.setResource(type, res);
                    }
                    else
                    {
                        CHARACTER_DATA.setResource(type, 0);
                    }
                }
            }
        }

        /// <summary>
        /// TurretType.none removes the tooltip. Any other type builds a new tooltip only when it
        /// differs from the last one shown, and the type is then remembered.
        /// </summary>
        void setTip(TurretType type)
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
        /// Widget callback: reads the focused hull name and design name from the widget, deletes
        /// that design, reloads the whole list and refocuses by the widget's focusedEntryId. Does
        /// nothing when no hull is unlocked.
        /// </summary>
        public void DeleteShip(object sender)
        {
            if (hulls.Count == 0)
                return;
            string s ="";
            string hull ="";
            widgetLogistic.scrollBase.GetSpawnStrings(ref s, ref hull);
            CHARACTER_DATA.deleteDesign(s, hull);
            LoadShips();
            widgetLogistic.scrollBase.SetFocusedElement(widgetLogistic.scrollBase.focusedEntryId);
        }
        /// <summary>
        /// Widget callback: clones the focused design under the name value and opens the designer
        /// on the copy. If that name already exists for the hull, nothing else changes except
        /// PLAYER.currentlyEditing, which is set before the check.
        /// </summary>
        public void CloneShip(object sender, string value)
        {
            string fin = value;
            if (hulls.Count == 0)
                return;
            string s = "";
            string hull = "";
            widgetLogistic.scrollBase.GetSpawnStrings(ref s, ref hull);
            PLAYER.currentlyEditing = s;
            if (!CHARACTER_DATA.hasDesignName(PLAYER.currentlyEditing, fin))
            {
                CHARACTER_DATA.cloneDesign(PLAYER.currentlyEditing,hull, fin);
                PLAYER.currentlyEditingDesign = fin;
                widgetLogistic.Close();
                SCREEN_MANAGER.goto_screen("sdesign");
            }
        }
        /// <summary>
        /// Widget callback: opens the ship designer on the focused hull and design.
        /// </summary>
        public void EditShip(object sender)
        {
            if (hulls.Count == 0)
                return;
            string s = "";
            string hull = "";
            widgetLogistic.scrollBase.GetSpawnStrings(ref s, ref hull);
            PLAYER.currentlyEditing = s;
            PLAYER.currentlyEditingDesign = hull;
            SCREEN_MANAGER.goto_screen("sdesign");
        }
        /// <summary>
        /// Derives the cost from the colour data returned by getBot using TILEBAG.designCost,
        /// stores it in selectedCost for the other resource checks, and hands the available and
        /// required amounts to the widget.
        /// </summary>
        public void ShowResources(string selectedHull, string selectedVariant)
 
        {
            
            var costString = CHARACTER_DATA.getBot(selectedHull, selectedVariant);
            selectedCost = TILEBAG.designCost(costString);
            widgetLogistic.SetResources(AvailableResources(), selectedCost);


        }
        /// <summary>
        /// Selection callback from the widget; it only refreshes the cost display through
        /// ShowResources.
        /// </summary>
        public void SelectShip(string selectedHull, string selectedVariant)
        {
            ShowResources(selectedHull, selectedVariant);
        }
        /// <summary>
        /// Moves ores from every ship docked to the player's ship into the character's resource
        /// stock, one ship at a time.
        /// </summary>
        public void stashAllResources()
        {
            foreach (Ship s in PLAYER.currentShip.docked)
            {
                stashResources(s);
            }
        }
        /// <summary>
        /// A ship with a cosm is emptied through its cargo bays, and one without a cosm through its
        /// stored data. The total moved is announced, for example "37 Resources deposited", and
        /// nothing is announced when it is 0.
        /// </summary>
        public void stashResources(Ship s)
        {
            int total = 0;
            if (s.cosm != null)
            {
                if (s.cosm.cargoBays != null)
                {
                    foreach (CargoBay bay in s.cosm.cargoBays)
                    {
                        if (bay != null && bay.storage != null)
                        {
                            total += stashResources(bay.storage);
                        }
                    }
                }
            }
            else if(s.data != null && s.data.storage != null)
            {
                foreach(Storage sto in s.data.storage)
                {
                    if (sto != null)
                    {
                        total += stashResources(sto);
                    }
                }
            }
            if (total > 0)
            {
                SCREEN_MANAGER.alerts.Enqueue(total.ToString() + " Resources deposited");
            }
        }
        /// <summary>
        /// For each of the six ore types, the count from countItemByType is added to the
        /// character's stock, the items are deleted from the storage and the new stock is written
        /// back; the summed count is returned. Example: 20 iron and 5 gold, with 100 iron already
        /// stored, give iron 120 and a return value of 25.
        /// </summary>
        private int stashResources(Storage store)
        {
            int tot = 0;
            {
                int amount;
                long target;
                InventoryItemType resource = InventoryItemType.iron_ore;
                amount = store.countItemByType(resource);
                tot += amount;
                target = CHARACTER_DATA.getResource(resource);
                target += amount;
                store.deleteAllByType(resource);
                CHARACTER_DATA.setResource(resource, target);
                resource = InventoryItemType.gold_ore;
                amount = store.countItemByType(resource);
                tot += amount;
                target = CHARACTER_DATA.getResource(resource);
                target += amount;
                store.deleteAllByType(resource);
                CHARACTER_DATA.setResource(resource, target);
                resource = InventoryItemType.ithacit_ore;
                amount = store.countItemByType(resource);
                tot += amount;
                target = CHARACTER_DATA.getResource(resource);
                target += amount;
                store.deleteAllByType(resource);
                CHARACTER_DATA.setResource(resource, target);
                resource = InventoryItemType.titanium_ore;
                amount = store.countItemByType(resource);
                tot += amount;
                target = CHARACTER_DATA.getResource(resource);
                target += amount;
                store.deleteAllByType(resource);
                CHARACTER_DATA.setResource(resource, target);
                resource = InventoryItemType.rhodium_ore;
                amount = store.countItemByType(resource);
                tot += amount;
                target = CHARACTER_DATA.getResource(resource);
                target += amount;
                store.deleteAllByType(resource);
                CHARACTER_DATA.setResource(resource, target);
                resource = InventoryItemType.mitraxit_ore;
                amount = store.countItemByType(resource);
                tot += amount;
                target = CHARACTER_DATA.getResource(resource);
                target += amount;
                store.deleteAllByType(resource);
                CHARACTER_DATA.setResource(resource, target);
                return tot;
            }
        }
        /// <summary>
        /// Widget callback for the focused design. It needs a free docking spot on the player's
        /// ship and enough resources, and the cost is deducted before the ship exists. A
        /// BattleSessionSC is asked to spawn the construct. Otherwise the ship is created locally
        /// with a new id, the player faction and the current grid, offset (+180, +100) from the
        /// player's ship, with hackingAvailable at 0, an initialised cosm and a construction
        /// animation. With no free spot, an alert is raised and nothing is spent.
        /// </summary>
        public void SpawnShip(object sender)
        {
            if (hulls.Count == 0)
                return;
            string s = "";
            string hull = "";
            widgetLogistic.scrollBase.GetSpawnStrings(ref s, ref hull);
            // The cost is recomputed for this design because TrySubstractResources reads
            // selectedCost.
            selectedCost = TILEBAG.designCost(CHARACTER_DATA.getBot(s, hull));
            DockSpot openSpot = null;
            foreach (DockSpot docking in PLAYER.currentShip.docking)
            {
                if (docking.docked == null)
                {
                    openSpot = docking;
                    break;
                }
            }
            if (openSpot != null)
            {
                if (TrySubstractResources())
                {
                    closeSpawnMenu();
                    widgetLogistic.Close();

                    WorldActor construct = CHARACTER_DATA.spawnDesign(s, hull);
                    if (PLAYER.currentSession != null && PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
                    {
                        (PLAYER.currentSession as BattleSessionSC).requestSpawn(construct);
                    }
                    else
                    {
                        Ship s2 = construct.getConstructShip();
                        s2.setID(IDBAG.getUID());
                        s2.setFaction(CONFIG.playerFaction);
                        s2.grid = PLAYER.currentSession.grid;
                        s2.position = PLAYER.currentShip.position;
                        s2.position.X += 180;
                        s2.position.Y += 100;
                        s2.hackingAvailable = 0;
                        PLAYER.currentSession.addLocalShip(s2, SessionEntry.preexisting);
                        s2.cosm.init();
                        s2.constructionAnim = new ShipConstructionAnimation(s2, 8, PLAYER.currentSession, PLAYER.currentShip.id);
                    }
                }
            }
            else
            {
                SCREEN_MANAGER.alerts.Enqueue("There are no open spots");
            }

        }
        #region window stuff
        /// <summary>
        /// Reacts to a new viewport size. positionThings builds new buttons and targets, then each
        /// new button takes the visibility of the old button at the same index, so states set by
        /// Init and closeSpawnMenu survive the rebuild.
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
        /// Runs the actions of visible screen buttons hit by a left-button release while not
        /// paused. Inside the switch, continue moves on to the next button, so an empty hull list
        /// skips that button's action.
        /// </summary>
        void updateButtons(MouseState newMouse, Rectangle clickPos )
        {
            if (newMouse.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed && !pause)
            {
                if (cloneName.visible && clickPos.Intersects(cloneName.region))
                {
                    cloneName.hasFocus =true;
                }
                else
                {
                    cloneName.hasFocus = true;
                }
                foreach (Clickable button in buttons)
                {
                    if (button.visible && clickPos.Intersects(button.region))
                    {
                        switch (button.action)
                        {
                            #region spawning
                            // Clears the resource cache so the costs shown in the widget use fresh
                            // amounts, then opens the widget.
                            case 1:
                                {
                                    cachedResourceLookup.Clear();
                                    resources.Clear();
                                    widgetLogistic.Open();
                                    break;
                                }
                            #endregion
                            #region arrows
                            // Steps to the next hull, wrapping past the end (with 3 hulls, index 2
                            // goes to 0), and resets to that hull's first design. It then
                            // refreshes the cost, shortfall, Select visibility, cost text, and the
                            // preview from the hull's top colours.
                            case 2://>
                                {
                                    if (hulls.Count == 0)
                                        continue;
                                    selectedDesign = 0;
                                    selectedHull++;
                                    if (selectedHull >= hulls.Count)
                                    {
                                        selectedHull = 0;
                                    }
                                    selectedDesigns = CHARACTER_DATA.storedDesigns(hulls[selectedHull]);
                                    selectedCost = TILEBAG.designCost(CHARACTER_DATA.getBot(hulls[selectedHull], selectedDesigns[selectedDesign]));
                                    selectedDefecit = missingResources();
                                    ulong capacity = 0;
                                    ulong credits = 0;
                                    if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
                                    {
                                        BattleSessionSC session = PLAYER.currentSession as BattleSessionSC;
                                        capacity = session.capacity;
                                        credits = session.credits;
                                    }
                                    else
                                    {
                                        capacity = CHARACTER_DATA.capacity;
                                        credits = CHARACTER_DATA.credits;
                                    }
                                    if (canAfford())
                                    {
                                        buttons[5].visible = true;
                                    }
                                    costText = "$" + selectedCost.ToString();
                                    selectedName = selectedDesigns[selectedDesign];
                                    // If measuring the text throws, as SpriteFont.MeasureString
                                    // does for characters the font lacks, the text is placed at
                                    // the unmeasured point instead of centred. Either way the
                                    // position is rounded to whole pixels.
                                    try
                                    {
                                        costPos = screenCenter + vertOffset * 0.8f - SCREEN_MANAGER.Font1.MeasureString(costText) / 2;
                                    }
                                    catch
                                    {
                                        costPos = screenCenter + vertOffset * 0.8f;
                                    }
                                    costPos.X = (int)costPos.X;
                                    costPos.Y = (int)costPos.Y;
                                    
                                    int w = CHARACTER_DATA.hullWidth(hulls[selectedHull]);
                                    int h = CHARACTER_DATA.hullHeight(hulls[selectedHull]);
                                    selectedOrigin = new Vector2(w / 2, h / 2);

                                    Color[] data = CHARACTER_DATA.getTop(hulls[selectedHull]);
                                    if (preview != null)
                                        preview.Dispose();
                                    preview = new Texture2D(SCREEN_MANAGER.Device, w, h);
                                    preview.SetData<Color>(data);
                                    break;
                                }
                            // Mirror of the step above: index 0 wraps to the last hull.
                            case 3://<
                                {
                                    if (hulls.Count == 0)
                                        continue;
                                    selectedDesign = 0;
                                    selectedHull--;
                                    if (selectedHull < 0)
                                    {
                                        selectedHull = hulls.Count - 1;
                                    }
                                    selectedDesigns = CHARACTER_DATA.storedDesigns(hulls[selectedHull]);
                                    selectedCost = TILEBAG.designCost(CHARACTER_DATA.getBot(hulls[selectedHull], selectedDesigns[selectedDesign]));
                                    selectedDefecit = missingResources();
                                    selectedName = selectedDesigns[selectedDesign];
                                    ulong capacity = 0;
                                    ulong credits = 0;
                                    if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
                                    {
                                        BattleSessionSC session = PLAYER.currentSession as BattleSessionSC;
                                        capacity = session.capacity;
                                        credits = session.credits;
                                    }
                                    else
                                    {
                                        capacity = CHARACTER_DATA.capacity;
                                        credits = CHARACTER_DATA.credits;
                                    }
                                    if (canAfford())
                                    {
                                        buttons[5].visible = true;
                                    }
                                    costText = "$" + selectedCost.ToString();
                                    try
                                    {
                                        costPos = screenCenter + vertOffset * 0.8f - SCREEN_MANAGER.Font1.MeasureString(costText) / 2;
                                      }
                                    catch
                                    {
                                        costPos = screenCenter + vertOffset * 0.8f;
                                    }
                                    costPos.X = (int)costPos.X;
                                    costPos.Y = (int)costPos.Y;
                                    
                                    int w = CHARACTER_DATA.hullWidth(hulls[selectedHull]);
                                    int h = CHARACTER_DATA.hullHeight(hulls[selectedHull]);
                                    selectedOrigin = new Vector2(w / 2, h / 2);

                                    Color[] data = CHARACTER_DATA.getTop(hulls[selectedHull]);
                                    if (preview != null)
                                        preview.Dispose();
                                    preview = new Texture2D(SCREEN_MANAGER.Device, w, h);
                                    preview.SetData<Color>(data);
                                    break;
                                }
                            #endregion
                                #region spawn windows
                            case 4://Cancel spawn
                                {
                                    closeSpawnMenu();
                                    break;
                                }
                            #endregion
                                #region designs
                            // Steps to the next design of the hull with wrap-around. The Edit
                            // button is shown only when the index is not 0, and the preview shows
                            // the design's getBot colours instead of the hull's top colours.
                            case 7:
                                {
                                    if (hulls.Count == 0)
                                        continue;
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
                                    selectedCost = TILEBAG.designCost(CHARACTER_DATA.getBot(hulls[selectedHull], selectedDesigns[selectedDesign]));
                                    selectedDefecit = missingResources();
                                    selectedName = selectedDesigns[selectedDesign];
                                    ulong capacity = 0;
                                    ulong credits = 0;
                                    if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
                                    {
                                        BattleSessionSC session = PLAYER.currentSession as BattleSessionSC;
                                        capacity = session.capacity;
                                        credits = session.credits;
                                    }
                                    else
                                    {
                                        capacity = CHARACTER_DATA.capacity;
                                        credits = CHARACTER_DATA.credits;
                                    }
                                    if (canAfford())
                                    {
                                        buttons[5].visible = true;
                                    }
                                    costText = "$" + selectedCost.ToString();
                                    try
                                    {
                                        costPos = screenCenter + vertOffset * 0.8f - SCREEN_MANAGER.Font1.MeasureString(costText) / 2;
                                    }
                                    catch
                                    {
                                        costPos = screenCenter + vertOffset * 0.8f;
                                    }
                                    costPos.X = (int)costPos.X;
                                    costPos.Y = (int)costPos.Y;
                                    
                                    int w = CHARACTER_DATA.hullWidth(hulls[selectedHull]);
                                    int h = CHARACTER_DATA.hullHeight(hulls[selectedHull]);
                                    selectedOrigin = new Vector2(w / 2, h / 2);

                                    Color[] data = CHARACTER_DATA.getBot(hulls[selectedHull], selectedDesigns[selectedDesign]);
                                    if (preview != null)
                                        preview.Dispose();
                                    preview = new Texture2D(SCREEN_MANAGER.Device, w, h);
                                    preview.SetData<Color>(data);
                                    break;
                                }
                            // Previous design; index 0 wraps to the last one.
                            case 8:
                                {
                                    if (hulls.Count == 0)
                                        continue;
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
                                    selectedCost = TILEBAG.designCost(CHARACTER_DATA.getBot(hulls[selectedHull], selectedDesigns[selectedDesign]));
                                    selectedDefecit = missingResources();
                                    selectedName = selectedDesigns[selectedDesign];
                                    ulong capacity = 0;
                                    ulong credits = 0;
                                    if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
                                    {
                                        BattleSessionSC session = PLAYER.currentSession as BattleSessionSC;
                                        capacity = session.capacity;
                                        credits = session.credits;
                                    }
                                    else
                                        {
                                        capacity = CHARACTER_DATA.capacity;
                                        credits = CHARACTER_DATA.credits;
                                    }
                                    if (canAfford())
                                    {
                                        buttons[5].visible = true;
                                    }
                                    costText = "$" + selectedCost.ToString();
                                    try
                                    {
                                        costPos = screenCenter + vertOffset * 0.8f - SCREEN_MANAGER.Font1.MeasureString(costText) / 2;
                                    }
                                    catch
                                    {
                                        costPos = screenCenter + vertOffset * 0.8f;
                                    }
                                    costPos.X = (int)costPos.X;
                                    costPos.Y = (int)costPos.Y;
                                    
                                    int w = CHARACTER_DATA.hullWidth(hulls[selectedHull]);
                                    int h = CHARACTER_DATA.hullHeight(hulls[selectedHull]);
                                    selectedOrigin = new Vector2(w / 2, h / 2);

                                    Color[] data = CHARACTER_DATA.getBot(hulls[selectedHull], selectedDesigns[selectedDesign]);
                                    if (preview != null)
                                        preview.Dispose();
                                    preview = new Texture2D(SCREEN_MANAGER.Device, w, h);
                                    preview.SetData<Color>(data);
                                    break;
                                }
                            // Edit: closes the spawn view and opens the designer on the current
                            // hull and design.
                            case 9:
                                {
                                    if (hulls.Count == 0)
                                        continue;
                                    closeSpawnMenu();
                                    PLAYER.currentlyEditing = hulls[selectedHull];
                                    PLAYER.currentlyEditingDesign = selectedDesigns[selectedDesign];
                                    SCREEN_MANAGER.goto_screen("sdesign");
                                    break;
                                }
                            // Clone: copies the current design under the typed name and opens the
                            // designer on it. A name already used for this hull only raises an
                            // alert.
                            case 10:
                                {
                                    if (hulls.Count == 0)
                                        continue;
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
                                #endregion
                            default:
                                break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Leaves the spawn view: disposes the preview, hides the spawn-selection controls and the
        /// clone field, clears the field's text and shows the Spawn button again.
        /// </summary>
        void closeSpawnMenu()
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
        /// Carries out a ship action chosen in the drop-down on selected. Each option is checked
        /// with its own if, and the method ends by closing the menu, clearing the selection and
        /// emptying the mount nodes.
        /// </summary>
        void doRightClick(string opt)
        {
            // Scrap: a BattleSessionSC gets a request by ship id. Otherwise the ship is undocked,
            // its scrap value is added to the stock with floating text such as "+12 iron_ore" over
            // the player's ship, and the ship is despawned.
            if (opt == "Scrap")
            {
                if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
                {
                    BattleSessionSC seso = PLAYER.currentSession as BattleSessionSC;
                    seso.requestScrap(selected.id);
                }
                else
                {
                    selected.performUndock(PLAYER.currentSession);
                    Dictionary<InventoryItemType, int> credit = TILEBAG.scrapValue(selected.botD);
                    foreach (InventoryItemType type in credit.Keys)
                    {
                        int val = credit[type];
                        long tot = CHARACTER_DATA.getResource(type);
                        tot += val;
                        CHARACTER_DATA.setResource(type, tot);
                        PLAYER.currentShip.floatyText.Enqueue("+" + val.ToString()+" "+type.ToString());
                    }
                    PLAYER.currentSession.despawnShip(selected);
                }
            }
            // Outside a BattleSessionSC, the ship's tiles are normalised before its hull is
            // unlocked. Pure-white botD tiles are cleared. topD pixels become fully opaque where
            // botD is non-black and not a shield tile, and are cleared otherwise. Non-black botD
            // tiles become fully opaque. Its cargo is then dumped through the cosm process, and
            // the ship is undocked and despawned before the list is reloaded.
            if (opt == "Scrap and research")
            {
                if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
                {
                    BattleSessionSC seso = PLAYER.currentSession as BattleSessionSC;
                    seso.requestScrap(selected.id);
                }
                else
                {
                    Color clear = new Color(0, 0, 0, 0);
                    for (int i = 0; i < selected.topD.Length; i++)
                    {
                        if (selected.botD[i].R == 255 && selected.botD[i].G == 255 && selected.botD[i].B == 255)
                        {
                            selected.botD[i] = clear;
                        }
                        if ((selected.botD[i].R != 0 || selected.botD[i].G != 0 || selected.botD[i].B != 0) && !TILEBAG.isShieldTileColor(ref selected.botD[i]))
                        {
                            selected.topD[i].A = 255;
                        }
                        else
                        {
                            selected.topD[i] = clear;
                        }
                        if (selected.botD[i].R != 0 || selected.botD[i].G != 0 || selected.botD[i].B != 0)
                        {
                            selected.dataChangedB = true;
                            selected.botD[i].A = 255;
                        }
                    }
                    CHARACTER_DATA.unlockHull(selected);
                    if(selected.cosm != null)
                    {
                        if (selected.cosm.cargoBays.Count > 0)
                        {
                            foreach (CargoBay bay in selected.cosm.cargoBays)
                            {
                                if (bay.storage != null)
                                {
                                    InventoryItem all = bay.storage.getFirstItem();
                                    // Items are taken from the front until getFirstItem returns
                                    // null or no cosm process is active.
                                    while (all != null && PROCESS_REGISTER.currentCosm != null)
                                    {

                                        PROCESS_REGISTER.currentCosm.threadDumpCargo(all);
                                        all = bay.storage.getFirstItem();
                                    }
                                }
                            }
                        }
                    }
                    else if (selected.data != null && selected.data.storage != null)
                    {
                        foreach (Storage bay in selected.data.storage)
                        {
                            InventoryItem all = bay.getFirstItem();
                            while (all != null && PROCESS_REGISTER.currentCosm != null)
                            {

                                PROCESS_REGISTER.currentCosm.threadDumpCargo(all);
                                all = bay.getFirstItem();
                            }
                        }
                    }
                    selected.performUndock(PLAYER.currentSession);
                    PLAYER.currentSession.despawnShip(selected);
                    LoadShips();
                }
            }
            // Unload cargo and Provision act only when the session is exactly BattleSessionSP.
            // Provision queues a TradeOverlay that the next Update opens as the inventory.
            if (opt == "Unload cargo" && PLAYER.currentSession.GetType() == typeof(BattleSessionSP))
            {

                stashResources(selected);
            }
            if (opt == "Provision" && PLAYER.currentSession.GetType() == typeof(BattleSessionSP))
            {

                SCREEN_MANAGER.popupOverlay = new TradeOverlay(selected);
            }
            // Outside a BattleSessionSC, Repair restores every damaged tile with a non-zero botD
            // colour to full alpha in botD and, except for shield tiles, in topD. The restored
            // amount per tile is recorded in a pooled SpriteUpdate (alpha 200 gives 55), and the
            // update is published only when a tile changed.
            if (opt == "Repair")
            {
                if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
                {
                    BattleSessionSC seso = PLAYER.currentSession as BattleSessionSC;
                    seso.requestRepair(selected.id);
                }
                else
                {

                    SpriteUpdate update = SpriteUpdate.newPooled();
                    bool any = false;
                    for (int i = 0; i < selected.topD.Length; i++)
                    {
                        if (selected.botD[i].R != 0 || selected.botD[i].G != 0 || selected.botD[i].B != 0)
                        {
                            if (selected.topD[i].A < 255 && !TILEBAG.isShieldTileColor(ref selected.botD[i]))
                            {
                                any = true;
                                update.add(i, true, false, (byte)(255 - selected.topD[i].A));
                                selected.dataChangedT = true;
                                selected.topD[i].A = 255;
                            }
                        }
                        if (selected.botD[i].R != 0 || selected.botD[i].G != 0 || selected.botD[i].B != 0)
                        {
                            if (selected.botD[i].A < 255)
                            {
                                any = true;
                                update.add(i, false, false, (byte)(255 - selected.botD[i].A));
                                selected.dataChangedB = true;
                                selected.botD[i].A = 255;
                            }
                        }
                    }
                    if (any)
                    {
                        selected.publisher.publishClient(update);
                    }
                }

            }
            // Restock Ammo: a BattleSessionSC gets a request, and a ship with a living cosm is
            // flagged to rearm. A ship without a cosm gets reload set in its data, with a
            // CosmMetaData created first if needed.
            if (opt == "Restock Ammo")
            {
                if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
                {
                    BattleSessionSC seso = PLAYER.currentSession as BattleSessionSC;
                    if (selected != null)
                    {
                        seso.requestRestock(selected.id);
                    }
                }
                else if (selected.cosm != null )
                {
                    if (selected.cosm.alive)
                        selected.cosm.rearm = true;
                }
                else
                {
                    if(selected.data == null)
                    {
                        selected.data = new CosmMetaData();
                    }
                    selected.data.reload = true;
                }
            }

            // Tractor to dock joins the ship's first docking pivot to the pivot of the first free
            // spot on the player's ship. Nothing happens when no spot is free or the ship has no
            // docking spots.
            if (opt == "Tractor to dock")
            {

                DockSpot dock = null;
                foreach (DockSpot docking in PLAYER.currentShip.docking)
                {
                    if (docking.docked == null)
                    {
                        dock = docking;
                        break;
                    }
                }
                if (dock != null && selected.docking != null && selected.docking.Count != 0)
                {
                    PLAYER.currentShip.connectShips(selected, dock.pivotTile, selected.docking.First().pivotTile);
                }
            }

            // With selected null, setMountMenu only clears metaData.
            activeMenu = null;
            selected = null;
            setMountMenu();
        }
        /// <summary>
        /// Sends one mount's choice to a BattleSessionSC. After metaData.Sort, the mount's index is
        /// the number of MountMenu nodes before it, so with nodes A, B, C, node C is index 2. None
        /// and base turrets are sent directly. Any other type consumes the first matching drop from
        /// logisticsTurretInventory, and that drop's slot is sent along. Returns false when no drop
        /// matches.
        /// </summary>
        bool applyTurret(MountMenu node, BattleSessionSC session)
        {
            metaData.Sort();
            int index = 0;
            foreach (MetaNode grr in metaData)
            {
                if (grr == node)
                {
                    break;
                }
                else if (grr.type == MetaNodeType.MountMenu)
                {
                    index++;
                }
            }
            TurretType select = node.selected;
            if (select == TurretType.none || session.baseTurrets.Contains(select))
            {
                session.sendTurret(selected.id, select, index);
                return true;
            }
            else
            {
                for (int i = 0; i < session.logisticsTurretInventory.Length; i++)
                {
                    TurretDrop drop = session.logisticsTurretInventory[i];
                    if (drop != null)
                    {
                        if (drop.turret.type == select)
                        {
                            session.logisticsTurretInventory[i] = null;
                            session.sendTurret(selected.id, select, index, i);
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Collects each mount's choice in sorted metaData order into an array. When a game is
        /// running, the array is stored against the ship's colour data and changedTurrets is set.
        /// Outside a BattleSessionSC the turrets are built and attached to the ship, and the old
        /// cosm gets alive set to false. A new MicroCosm receives the count of living crew, so 3 of
        /// 4 alive gives 3.
        /// </summary>
        void applyTurrets()
        {
            metaData.Sort();
            Queue<TurretType> turrets = new Queue<TurretType>();
            foreach (MetaNode node in metaData)
            {
                if (node.type == MetaNodeType.MountMenu)
                {
                    MountMenu m = node as MountMenu;
                    turrets.Enqueue(m.selected);
                }
            }
            TurretType[] turretSet = new TurretType[turrets.Count];
            for (int i = 0; i < turretSet.Count(); i++)
            {
                turretSet[i] = turrets.Dequeue();
            }
            if (PLAYER.currentGame != null)
            {
                PLAYER.currentGame.storeLastTurrets(selected.botD, turretSet);
                changedTurrets = true;
            }
            if (PLAYER.currentSession.GetType() != typeof(BattleSessionSC))
            {
                selected.turrets = TURRET_BAG.makeTurrets(turretSet);
                foreach (Turret t in selected.turrets)
                {
                    if (t != null)
                    {
                        t.ship = selected;
                        t.source = selected.id;
                    }
                }
                byte pow = 0;
                if (selected.cosm != null)
                {
                    foreach (Crew member in selected.cosm.crew.Values)
                    {
                        if (member.state != CrewState.dead)
                        {
                            pow++;
                        }
                    }
                    selected.cosm.alive = false;
                }
                selected.cosm = new MicroCosm(selected, selected.topD, selected.botD, pow);
                selected.cosm.init();
            }
        }
        /// <summary>
        /// Rebuilds metaData with one MountMenu per powered-mount tile in the selected ship's botD.
        /// A tile index i maps to column i % width and row i / width, so width 64 and i 130 give
        /// (2, 2). The mount offset is added, artOrigin is subtracted, and the result is rotated by
        /// the ship's angle and moved to its position. Each menu lists available turret types whose
        /// name contains the mount type and preselects the fitted turret; fixOverlaps then spreads
        /// the nodes apart.
        /// </summary>
        void setMountMenu()
        {
            metaData.Clear();
            if (selected != null)
            {
                Matrix rotation = Matrix.CreateRotationZ(selected.rotationAngle);
                int count = 0;
                for (int i = 0; i < selected.botD.Length; i++)
                {
                    Module module = TILEBAG.getModule(selected.botD[i]);
                    if (module != null)
                    {
                        if (module.type == ModuleType.powered_mount)
                        {
                            PoweredTurretMount tmount = module as PoweredTurretMount;
                            float x = i % selected.bot.Width;
                            float y = i / selected.bot.Width;
                            x += tmount.offset.X;
                            y += tmount.offset.Y;
                            x -= selected.artOrigin.X;
                            y -= selected.artOrigin.Y;
                            MountMenu menu = new MountMenu(Vector2.Transform(new Vector2(x, y), rotation) + selected.position, count);
                            menu.order = count;
                            string mountType = tmount.mountType.ToString();
                            List<TurretType> types = new List<TurretType>();
                            // A BattleSessionSC offers its base turrets plus the distinct types in
                            // its turret inventory; other sessions offer the character's unlocked
                            // turrets.
                            if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
                            {
                                BattleSessionSC seso = PLAYER.currentSession as BattleSessionSC;
                                foreach (TurretType type in seso.baseTurrets)
                                {
                                    types.Add(type);
                                }
                                foreach (TurretDrop drop in seso.logisticsTurretInventory)
                                {
                                    if (drop != null && !types.Contains(drop.turret.type))
                                    {
                                        types.Add(drop.turret.type);
                                    }
                                }
                            }
                            else
                            {
                                foreach(TurretType type in CHARACTER_DATA.unlockedTurrets())
                                {
                                    types.Add(type);
                                }
                            }
                            foreach (TurretType type in types)
                            {
                                if (type.ToString().Contains(mountType))
                                {
                                    menu.addTurret(type);
                                }
                            }
                            // The turret array grows to cover a mount beyond its end, copying the
                            // existing entries, and the new mount starts as none.
                            if (count >= selected.turrets.Length)
                            {
                                Turret[] ex = new Turret[count + 1];
                                for (int extend = 0; extend < selected.turrets.Length; extend++)
                                {
                                    ex[extend] = selected.turrets[extend];
                                }
                                selected.turrets = ex;
                                menu.select("none");
                            }
                            if (selected.turrets[count] != null)
                            {
                                menu.select(TURRET_BAG.turNames[selected.turrets[count].type]);
                            }
                            count += 1;
                            metaData.Add(menu);
                        }
                    }
                }
                fixOverlaps();
            }
        }
        /// <summary>
        /// Pushes overlapping nodes apart one unit at a time, moving region and position together.
        /// Node j moves away from node i along Y when their X distance is smaller than their Y
        /// distance, and along X otherwise. Identical positions go to +X because 0 &lt; 0 is false.
        /// The second sweep repeats the first, giving overlaps created by later moves another pass.
        /// </summary>
        void fixOverlaps()
        {
            for (int i = 0; i < metaData.Count; i++)
            {
                for (int j = 0; j < metaData.Count; j++)
                {
                    if (j != i)
                    {
                        while (metaData[i].region.Intersects(metaData[j].region))
                        {
                            int a = Math.Abs(metaData[i].region.Y - metaData[j].region.Y);
                            if (Math.Abs(metaData[i].region.X - metaData[j].region.X) < a)
                            {
                                if (metaData[i].region.Y <= metaData[j].region.Y)
                                {
                                    metaData[j].region.Y += 1;
                                    metaData[j].position.Y += 1;
                                }
                                else
                                {
                                    metaData[j].region.Y -= 1;
                                    metaData[j].position.Y -= 1;
                                }
                            }
                            else if (metaData[i].region.X <= metaData[j].region.X)
                            {
                                metaData[j].region.X += 1;
                                metaData[j].position.X += 1;
                            }
                            else
                            {
                                metaData[j].region.X -= 1;
                                metaData[j].position.X -= 1;
                            }
                        }
                    }
                }
            }
            for (int sum = 0; sum < metaData.Count; sum++)
            {
                for (int sum2 = 0; sum2 < metaData.Count; sum2++)
                {
                    if (sum2 != sum)
                    {
                        while (metaData[sum].region.Intersects(metaData[sum2].region))
                        {
                            int a = Math.Abs(metaData[sum].region.Y - metaData[sum2].region.Y);
                            if (Math.Abs(metaData[sum].region.X - metaData[sum2].region.X) < a)
                            {
                                if (metaData[sum].region.Y <= metaData[sum2].region.Y)
                                {
                                    metaData[sum2].region.Y += 1;
                                    metaData[sum2].position.Y += 1;
                                }
                                else
                                {
                                    metaData[sum2].region.Y -= 1;
                                    metaData[sum2].position.Y -= 1;
                                }
                            }
                            else if (metaData[sum].region.X <= metaData[sum2].region.X)
                            {
                                metaData[sum2].region.X += 1;
                                metaData[sum2].position.X += 1;
                            }
                            else
                            {
                                metaData[sum2].region.X -= 1;
                                metaData[sum2].position.X -= 1;
                            }
                        }
                    }
                }
            }
        }
        #endregion
        #endregion
        #endregion
        #region draws
        /// <summary>
        /// Renders a frame using the matrices and viewableArea from updateInput. Lighting inputs
        /// and drawPasses come first, then world sprites in three blend passes, post processing,
        /// world-space mount nodes and icons, and finally screen-space UI, colour grading, the
        /// widget and the cursor. Light bids must happen before drawPasses, and LIGHTBAG.reset
        /// after it.
        /// </summary>
        public override void Draw(GameTime gameTime, SpriteBatch batch)
        {
            #region core setup
            #region Resync with world
            SCREEN_MANAGER.spriteBasic.Parameters["View"].SetValue(view);
            SCREEN_MANAGER.spriteBasic.Parameters["Projection"].SetValue(project);
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicPixelNO;
            SCREEN_MANAGER.spriteBasicIntensity.SetValue(1.0f);
            grid = PLAYER.currentShip.grid;
            foreach (Animation anim in PLAYER.currentSession.animations)
            {
                anim.bid();
            }
            if (testGlow)
                LIGHTBAG.bid(mousePos, Color.White, new Vector2(1, 200));
            // BACKDROP.draw returns the background texture through backdrop, which combinePasses
            // reads.
            Vector4 backColor = Vector4.Zero;
            BACKDROP.draw(out backdrop,
                diffuseRT, depthRT, lightRT, shieldsRT, batch, PLAYER.currentSession.lightColor, PLAYER.currentSession.ambLightColor,
                PLAYER.currentSession.lightIntensity, lightDirection, ref backColor);
            if (selected != null)
            {
                LIGHTBAG.bid(selected.position, selectGlow, selectAtten);
            }
            #endregion
            #region Draw Passes
            // Writes the lit scene into lightRT and shieldsRT, which are handed to
            // postProcessing.Draw below.
            drawPasses(batch);
            #endregion
     
            #endregion
            #region draw session
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
            // World sprites go through spriteBasic with the same view and projection. Only the
            // colour and transform vary per sprite, so deferred batching is enough here.
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
               SamplerState.LinearClamp, DepthStencilState.None,
               RasterizerState.CullCounterClockwise,
               SCREEN_MANAGER.spriteBasic);
            #region shards
            foreach (Shard shard in PLAYER.currentSession.shards)
            {
                if (shard.grid == grid && shard.bBox.Intersects(viewableArea))
                {
                    batch.Draw(shard.top, shard.position, null, Color.White, shard.rotationAngle, shard.artOrigin, 1.0f, SpriteEffects.None, 0.4f);
                }
            }
#endregion
            #region cargo
            foreach (CargoPod inert in PLAYER.currentSession.cargo)
            {
                batch.Draw(SCREEN_MANAGER.GameArt[101], inert.position, null, Color.White, 0, CargoPod.origin, 0.5f, SpriteEffects.None, 0.6f);
            }
#endregion
            #region bullets
            foreach (Bullet bullet in PLAYER.currentSession.myBullets)
            {
                if (bullet.anim == null && bullet.grid == grid)
                    batch.Draw(bullet.art, bullet.position, null, Color.White, bullet.rotationAngle, bullet.artOrigin, bullet.scale, SpriteEffects.None, 0);
            }
#endregion
            #region missiles
            foreach (Missile missile in PLAYER.currentSession.allMissiles)
            {
                if (missile.grid == grid)
                {
                    if (missile.controller == null || missile.controller.simpleRendering)
                    {
                        batch.Draw(missile.art, missile.position, null, PLAYER.currentSession.lightColor * 0.8f, missile.rotationAngle, missile.artOrigin, missile.scale, SpriteEffects.None, 0);
                    }
                }
            }
#endregion
            foreach (Animation anim in PLAYER.currentSession.animations)
            {
                anim.drawUnder(batch);
            }
            batch.End();
            // Animations draw in three passes, under, additive and then normal blend, each in its
            // own batch because BlendState is fixed per Begin.
            batch.Begin(SpriteSortMode.Deferred, BlendState.Additive,
               SamplerState.LinearClamp, DepthStencilState.None,
               RasterizerState.CullCounterClockwise,
               SCREEN_MANAGER.spriteBasic);
            foreach (Animation anim in PLAYER.currentSession.animations)
            {
                anim.drawAdd(batch);
            }
            batch.End();
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
               SamplerState.LinearClamp, DepthStencilState.None,
               RasterizerState.CullCounterClockwise,
               SCREEN_MANAGER.spriteBasic);
            foreach (Animation anim in PLAYER.currentSession.animations)
            {
                anim.draw(batch);
            }
            batch.End();
            #endregion
            #region post process
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicPixel;
            // The blurred overlay is drawn while the session is paused or while overlayColor is
            // still fading.
            if (PLAYER.currentSession.paused || overlayColor.A != 0)
            {
                SCREEN_MANAGER.postProcessing.DrawOverlayBlur(lightRT, diffuseRT, 0);
            }
            SCREEN_MANAGER.postProcessing.Draw(lightRT, shieldsRT, null);
            #endregion
            #region cleanup
            // Clears this frame's light bids after drawLightMap has consumed them.
            LIGHTBAG.reset();
            #endregion
            #region meta stuff
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
               SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise,
               SCREEN_MANAGER.spriteBasic);
            foreach (MetaNode node in metaData)
            {
                node.draw(batch);//Turret selector node
            }
            if (activeMenu != null)
            {
                activeMenu.draw(batch);
            }
            batch.End();

            #endregion
            #region draw corners
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise,
                SCREEN_MANAGER.spriteBasic);
            // When the camera is higher than 4000 units, other ships, dead ships and stations on
            // this grid in view get icons drawn at 10× scale.
            if (cameraPos.Z > 20 * 200)
            {
                foreach (Ship s in PLAYER.currentSession.allShips.Values)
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
                foreach (Station stap in PLAYER.currentSession.stations)
                {
                    if (stap.grid == grid && stap.bBox.Intersects(viewableArea))
                    {
                        batch.Draw(SCREEN_MANAGER.GameArt[7], stap.position, null, Color.White, stap.rotationAngle, UNavigation.icon2Offset, 10f, SpriteEffects.None, 0.3f);
                    }
                }
            }
            batch.End();
            #endregion
            #endregion

            #region widgets and ui
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicScreen;
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
               SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise,
               SCREEN_MANAGER.spriteBasic);
            // Screen-space pass: a full-screen fog tint first, then the dimmed spawn view with
            // preview, cost and name when it is shown.
            batch.Draw(SCREEN_MANAGER.white, screenRect, PLAYER.currentSession.fogColor);
            if (drawSpawn)
            {
                batch.Draw(SCREEN_MANAGER.white, screenRect, quitBackSource, dim);
                cloneName.Draw(batch);
                if (preview != null)
                {
                    batch.Draw(preview, screenCenter, null, Color.White, 0, selectedOrigin, 1, SpriteEffects.None, 0);
                    batch.DrawString(SCREEN_MANAGER.Font1, costText, costPos, Color.Yellow, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                    batch.DrawString(SCREEN_MANAGER.Font1, selectedName, dnamePos, Color.Yellow, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                    batch.DrawString(SCREEN_MANAGER.Font1, "Tip: Capture ships and reverse engineer them to unlock new designs", tipTextPos, Color.Yellow, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                }


            }
            #region budget
            // Everything down to the button drawing sits inside this block. Hiding the UI
            // therefore also skips the capacity panel, the pause panel and the button draws, and
            // leaves quit and save visibility unchanged.
            if (SCREEN_MANAGER.showUI)
            {


                batch.DrawString(SCREEN_MANAGER.Font1, SCREEN_MANAGER.debug1, debugPos, CONFIG.textColor, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);

            if (PLAYER.currentGame != null)
            {
                budgetBox.draw(batch,Color.White);
                batch.DrawString(SCREEN_MANAGER.LCDFont, "STATION CAPACITY:  " + CHARACTER_DATA.capacity.ToString(), budgetPos, turretBarColor, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            }

            // The pause panel restarts the batch without the custom effect and with default
            // states.
            if (pause)
            {
                batch.End();
                batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                 null, null, null, null);
                batch.Draw(SCREEN_MANAGER.white, screenRect, dim);
                    batch.Draw(SCREEN_MANAGER.MenuArt[89], screenCenter - SCREEN_MANAGER.pauseMenuOrigin, Color.White);
                    
                    if(PLAYER.currentGame != null)
                    {
                        save.Draw(batch);
                    }
                quit.Draw(batch);
            }
            quit.visible = pause;
                save.visible = pause;
                foreach (Clickable button in buttons)
                {
                    button.Draw(batch);
                }
            }
            batch.End();
            #region color grade
            SCREEN_MANAGER.colorGrading.Parameters["LUT"].SetValue(SCREEN_MANAGER.LUTs[5]);
            // While paused, with the inventory open or unfocused, alpha climbs 12 per frame and
            // reaches 255 after 22 frames (…, 240, 252, 255). The colour-graded diffuseRT is drawn
            // over the scene, with the inventory overlay on top while drawMode is 1. Otherwise a
            // non-zero alpha falls 10 per frame.
            if (PLAYER.currentSession.paused || inventoryOverlay != null || PLAYER.unfocus)
            {
                if (overlayColor.A < 243)
                {
                    overlayColor.A += 12;
                }
                else
                {
                    overlayColor.A = 255;
                }
                batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied,
                    SamplerState.LinearWrap, DepthStencilState.None,
                    RasterizerState.CullNone,
                    SCREEN_MANAGER.colorGrading);
                batch.Draw(diffuseRT, Vector2.Zero, overlayColor);
                batch.End();
                if (drawMode == 1)
                {
                    if (inventoryOverlay != null)
                    {
                        batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied,
                    SamplerState.LinearWrap, DepthStencilState.None,
                    RasterizerState.CullNone, null);
                        batch.Draw(SCREEN_MANAGER.TileArt[0], screenRect, quitBackSource, dim);
                        inventoryOverlay.draw(batch);
                        batch.End();
                    }
                }
            }
            else if (overlayColor.A != 0)
            {
                if (overlayColor.A > 10)
                {
                    overlayColor.A -= 10;
                }
                else
                {
                    overlayColor.A = 0;
                }
                batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied,
                    SamplerState.LinearWrap, DepthStencilState.None,
                    RasterizerState.CullNone,
                    SCREEN_MANAGER.colorGrading);
                batch.Draw(diffuseRT, Vector2.Zero, overlayColor);
                batch.End();
            }
            #endregion
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicScreen;
            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied,
                SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise,
                SCREEN_MANAGER.spriteBasic);
            // The widget and the software cursor come last so they sit above the overlays.
            widgetLogistic.Draw(batch, 1.0f);
            #region mouse
            if (!CONFIG.hardwareCursor)
            {
                batch.Draw(SCREEN_MANAGER.AnimSheets[14], mouse - mouseOrigin, mouseSource, Color.White);
            }
            #endregion
            batch.End();
            #endregion

            base.Draw(gameTime, batch);
        }
        /// <summary>
        /// Deferred lighting. It sets the shared view, projection and time on each effect, forces
        /// point sampling on samplers 0–5, and runs the geometry, light map, combine and reflection
        /// passes in that order, since each reads targets written before it. Texture slots 1–5 are
        /// unbound afterwards so no target stays bound as a texture when it is next set as a render
        /// target.
        /// </summary>
        void drawPasses(SpriteBatch batch)
        {
            #region preparation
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
            #endregion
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
        /// Geometry pass into four targets at once: terrain, stations and ships in view with their
        /// turrets, each with its own top, normal, spec and emission textures. Immediate mode is
        /// required because effect parameters change between sprites; a deferred batch would draw
        /// them all with the last values set. Ships also set their cloak value and use their id as
        /// draw order.
        /// </summary>
        void drawBumpyStuff(SpriteBatch batch)
        {
            SCREEN_MANAGER.Device.SetRenderTargets(null);
            SCREEN_MANAGER.Device.SetRenderTargets(depthRT, diffuseRT, normalRT, emissionRT);
            SCREEN_MANAGER.Device.Clear(backgroundClear);

            SCREEN_MANAGER.baseMat.CurrentTechnique = SCREEN_MANAGER.baseMat.Techniques["Solid"];

            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque,
               SamplerState.PointClamp, null, null,
               SCREEN_MANAGER.baseMat);
            SCREEN_MANAGER.baseMat.Parameters["DamageTexture"].SetValue(SCREEN_MANAGER.damageTexture);
            SCREEN_MANAGER.baseOrder.SetValue(1);
            PLAYER.currentSession.terrain.GetItems(viewableArea, ref rocks);
            foreach (SpaceTerrain rock in rocks)
            {
                SCREEN_MANAGER.baseMat.Parameters["BotTexture"].SetValue(rock.top);
                SCREEN_MANAGER.baseMat.Parameters["NormalTexture"].SetValue(rock.bump);
                SCREEN_MANAGER.baseMat.Parameters["SpecTexture"].SetValue(rock.spec);
                SCREEN_MANAGER.baseMat.Parameters["EmissTexture"].SetValue(rock.emit);
                SCREEN_MANAGER.baseRotation.SetValue(rock.rotationAngle);
                batch.Draw(rock.top, rock.position, null, Color.White, rock.rotationAngle, rock.artOrigin, 1.0f, SpriteEffects.None, 1);
            }
            foreach (Station stapi in PLAYER.currentSession.stations)
            {
                if (stapi.grid == grid)
                    if (stapi.bump != null)

                        if (stapi.bBox.Intersects(viewableArea))
                        {
                            SCREEN_MANAGER.baseBot.SetValue(stapi.bot);
                            SCREEN_MANAGER.baseNorm.SetValue(stapi.bump);
                            SCREEN_MANAGER.baseSpec.SetValue(stapi.spec);
                            SCREEN_MANAGER.baseEmit.SetValue(stapi.emit);
                            SCREEN_MANAGER.baseRotation.SetValue(stapi.rotationAngle);
                            SCREEN_MANAGER.baseSize.SetValue(new Vector2(stapi.bot.Width, stapi.bot.Height));
                            batch.Draw(stapi.top, stapi.position, null, Color.White, stapi.rotationAngle, stapi.artOrigin, 1.0f, SpriteEffects.None, 1);
                            if (stapi.turrets != null)
                            {
                                foreach (Turret t in stapi.turrets)
                                {
                                    if (t != null && t.visible)
                                    {
                                        if (t.art != null)
                                        {
                                            SCREEN_MANAGER.baseMat.Parameters["BotTexture"].SetValue(t.art);
                                            SCREEN_MANAGER.baseMat.Parameters["NormalTexture"].SetValue(t.bump);
                                            SCREEN_MANAGER.baseMat.Parameters["SpecTexture"].SetValue(t.spec);
                                            SCREEN_MANAGER.baseMat.Parameters["EmissTexture"].SetValue(t.emit);
                                            SCREEN_MANAGER.baseRotation.SetValue(t.rotationAngle);
                                            batch.Draw(t.art, t.position, null, Color.White, t.rotationAngle, t.origin, 1.0f, SpriteEffects.None, 1);
                                        }
                                    }
                                }
                            }
                        }
            }

            foreach (Ship ship in PLAYER.currentSession.allShips.Values)
            {
                if (ship.grid == grid)
                    if (ship.bump != null)
                    {
                        if (ship.bBox.Intersects(viewableArea))
                        {
                            SCREEN_MANAGER.baseMat.Parameters["BotTexture"].SetValue(ship.bot);
                            SCREEN_MANAGER.baseMat.Parameters["NormalTexture"].SetValue(ship.bump);
                            SCREEN_MANAGER.baseMat.Parameters["SpecTexture"].SetValue(ship.spec);
                            SCREEN_MANAGER.baseMat.Parameters["EmissTexture"].SetValue(ship.emit);
                            SCREEN_MANAGER.cloakValue.SetValue(1 - ship.opticalCloak);
                            SCREEN_MANAGER.baseRotation.SetValue(ship.rotationAngle);
                            SCREEN_MANAGER.baseOrder.SetValue((int)ship.id);
                            SCREEN_MANAGER.baseSize.SetValue(new Vector2(ship.bot.Width, ship.bot.Height));
                            batch.Draw(ship.top, ship.position, null, Color.White, ship.rotationAngle, ship.artOrigin, 1.0f, SpriteEffects.None, 1);
                            if (ship.turrets != null)
                            {
                                foreach (Turret t in ship.turrets)
                                {
                                    if (t != null && t.visible)
                                    {
                                        if (t.art != null)
                                        {
                                            SCREEN_MANAGER.baseMat.Parameters["BotTexture"].SetValue(t.art);
                                            SCREEN_MANAGER.baseMat.Parameters["NormalTexture"].SetValue(t.bump);
                                            SCREEN_MANAGER.baseMat.Parameters["SpecTexture"].SetValue(t.spec);
                                            SCREEN_MANAGER.baseMat.Parameters["EmissTexture"].SetValue(t.emit);
                                            SCREEN_MANAGER.baseRotation.SetValue(t.rotationAngle);
                                            batch.Draw(t.art, t.position, null, Color.White, t.rotationAngle, t.origin, 1.0f, SpriteEffects.None, 1);
                                        }
                                    }
                                }
                            }
                        }
                    }
            }
            batch.End();
            // Cloak is reset so later draws through baseMat are not faded by the last ship's
            // value.
            SCREEN_MANAGER.cloakValue.SetValue(1);
            // Shield pass: the ships' bot textures go through the Shield technique into shieldsRT.
            // No per-sprite parameters change, so a deferred batch is enough.
            SCREEN_MANAGER.Device.SetRenderTargets(shieldsRT);
            SCREEN_MANAGER.Device.Clear(Color.Black);
            SCREEN_MANAGER.baseMat.CurrentTechnique = SCREEN_MANAGER.baseMat.Techniques["Shield"];
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                 SamplerState.PointClamp, null, null,
                 SCREEN_MANAGER.baseMat);
            foreach (Ship ship in PLAYER.currentSession.allShips.Values)
            {
                if (ship.grid == grid)
                    if (ship.bump != null)
                    {
                        if (ship.bBox.Intersects(viewableArea))
                        {
                            batch.Draw(ship.bot, ship.position, null, Color.White, ship.rotationAngle, ship.artOrigin, 1.0f, SpriteEffects.None, 1);
                        }
                    }
            }
            batch.End();
        }
        /// <summary>
        /// Builds lightRT additively. One full-screen pass draws the dominant star light, then
        /// point lights from LIGHTBAG follow in groups of four per full-screen draw. A final
        /// partial group is padded with zero lights: 6 lights give one draw of four and one of two
        /// plus two empty slots, and no lights give no point pass.
        /// </summary>
        void drawLightMap(SpriteBatch batch)
        {
            SCREEN_MANAGER.Device.SetRenderTargets(null);
            SCREEN_MANAGER.Device.SetRenderTarget(lightRT);
            SCREEN_MANAGER.Device.Clear(Color.Black);
            SCREEN_MANAGER.lights.Parameters["DepthTexture"].SetValue(depthRT);
            SCREEN_MANAGER.lights.Parameters["DiffuseTexture"].SetValue(diffuseRT);
            batch.Begin(SpriteSortMode.Immediate, BlendState.Additive,
            SamplerState.PointClamp, null, null, SCREEN_MANAGER.lights);
            SCREEN_MANAGER.lights.CurrentTechnique = SCREEN_MANAGER.lights.Techniques["DominantLight"];
            SCREEN_MANAGER.lightDomIntense.SetValue(PLAYER.currentSession.lightIntensity);
            SCREEN_MANAGER.lightDomColor.SetValue(PLAYER.currentSession.lightColor.ToVector4());
            SCREEN_MANAGER.lightDomDir.SetValue(lightDirection);
            SCREEN_MANAGER.lightAmbColor.SetValue(PLAYER.currentSession.ambLightColor.ToVector3());
            batch.Draw(normalRT, Vector2.Zero, Color.White);
            SCREEN_MANAGER.lights.CurrentTechnique = SCREEN_MANAGER.lights.Techniques["PointLight"];
            Vector3[] colors = new Vector3[4];
            float[] intensity = new float[4];
            float[] attenuation = new float[4];
            Vector3[] pos = new Vector3[4];
            int i = 0;
            int j = 0;
            while (i < LIGHTBAG.lights.Count)
            {
                colors[j] = LIGHTBAG.lights[i].color;
                intensity[j] = LIGHTBAG.lights[i].intensity;
                attenuation[j] = LIGHTBAG.lights[i].attenuation;
                pos[j] = LIGHTBAG.lights[i].position;
                i++;
                j++;
                if (j == 4)
                {
                    SCREEN_MANAGER.lightColor.SetValue(colors);
                    SCREEN_MANAGER.lightIntense.SetValue(intensity);
                    SCREEN_MANAGER.lightDecay.SetValue(attenuation);
                    SCREEN_MANAGER.lightPos.SetValue(pos);
                    batch.Draw(normalRT, Vector2.Zero, Color.White);
                    j = 0;
                }
            }
            if (j > 0)
            {
                for (; j < 4; j++)
                {
                    colors[j] = Vector3.Zero;
                    intensity[j] = 0;
                    attenuation[j] = 0;
                    pos[j] = Vector3.Zero;
                }
                SCREEN_MANAGER.lightColor.SetValue(colors);
                SCREEN_MANAGER.lightIntense.SetValue(intensity);
                SCREEN_MANAGER.lightDecay.SetValue(attenuation);
                SCREEN_MANAGER.lightPos.SetValue(pos);
                batch.Draw(normalRT, Vector2.Zero, Color.White);
            }
            batch.End();
        }
        /// <summary>
        /// Combines the light map with depth, emission, shields and the backdrop through the
        /// combine effect, overwriting diffuseRT opaquely.
        /// </summary>
        void combinePasses(SpriteBatch batch)
        {
            SCREEN_MANAGER.Device.SetRenderTarget(diffuseRT);
            SCREEN_MANAGER.Device.Clear(Color.Black);
            SCREEN_MANAGER.combine.Parameters["DepthTexture"].SetValue(depthRT);
            SCREEN_MANAGER.combine.Parameters["EmissTexture"].SetValue(emissionRT);
            SCREEN_MANAGER.combine.Parameters["ShieldTexture"].SetValue(shieldsRT);
            SCREEN_MANAGER.combine.Parameters["BackgroundTexture"].SetValue(backdrop); 
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque,
               SamplerState.PointClamp, null, null, SCREEN_MANAGER.combine);
            batch.Draw(lightRT, Vector2.Zero, Color.White);
            batch.End();
        }
        /// <summary>
        /// Reuses lightRT and shieldsRT as outputs, now that combinePasses has read them. The
        /// reflections effect draws diffuseRT with normals and emission. Docking spots (while the
        /// player's docking is active), engine burns and thruster jets are then added with depth
        /// testing, using each ship's id as order.
        /// </summary>
        void applyToScreen(SpriteBatch batch)
        {
            // Slots 1 and 2 are cleared before the new targets are bound, so textures from the
            // combine pass are no longer attached there.
            SCREEN_MANAGER.Device.Textures[1] = null;
            SCREEN_MANAGER.Device.Textures[2] = null;
            SCREEN_MANAGER.Device.SetRenderTargets(lightRT, shieldsRT);
            SCREEN_MANAGER.Device.Clear(Color.Black);
            SCREEN_MANAGER.reflections.Parameters["NormalTexture"].SetValue(normalRT);
            SCREEN_MANAGER.reflections.Parameters["ReflectivityTexture"].SetValue(emissionRT);
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque,
               SamplerState.PointClamp, null, null, SCREEN_MANAGER.reflections);
            batch.Draw(diffuseRT, Vector2.Zero, screenRect, Color.White);
            batch.End();
            SCREEN_MANAGER.depthTest.Parameters["DepthTexture"].SetValue(depthRT);
            batch.Begin(SpriteSortMode.Immediate, BlendState.Additive,
                 SamplerState.PointClamp, null, null, SCREEN_MANAGER.depthTest);
            SCREEN_MANAGER.depthOrder.SetValue(1);
            foreach (Station s in PLAYER.currentSession.stations)
            {
                if (s.grid == grid && s.bBox.Intersects(viewableArea) && PLAYER.currentShip.dockingActive)
                {
                    foreach (DockSpot port in s.docking)
                    {
                        port.draw(batch);
                    }
                }
            }
            foreach (Ship s in PLAYER.currentSession.allShips.Values)
            {
                if (s.grid == grid && s.bBox.Intersects(viewableArea))
                {
                    SCREEN_MANAGER.depthOrder.SetValue((int)s.id);
                    foreach (EngineBurn burn in s.engineAnims)
                    {
                        burn.drawAdd(batch);
                    }
                    foreach (ThrusterJet jet in s.allJets)
                    {
                        jet.drawAdd(batch);
                    }
                    if (PLAYER.currentShip.dockingActive)
                    {
                        foreach (DockSpot port in s.docking)
                        {
                            port.draw(batch);
                        }
                    }

                }
            }
            batch.End();
        }
        #endregion
    }
}
