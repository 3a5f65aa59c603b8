/*
 * Runs the ship designer screen, where the player edits a ship as a grid of coloured cells that is
 * loaded from the profile's ship texture and saved back to it. Init copies the texture into the
 * design array and builds the palette categories. It then derives mount menus with annotate, fresh
 * per-cell tiles with prepareTiles, and module records with cost and integrity with setTiles. Each
 * Update reads input and turns clicks and drags into writes on design, each followed by
 * redrawTile, which keeps tiles, modules, cost, integrity and the power overlay in step with the
 * cells it touches. Undo, Clear and loading all rebuild the derived state from design, and Draw
 * renders the visible window of tiles, the brush and mirror previews, the metadata nodes and the
 * UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
    /// <summary>
    /// Ship Designer. Most likely to mess up something in here:
    /// designWidth, designHeight, redrawTile (re-applies art from design), setTiles, prepareTiles (re-applies transparency), drawing loop
    /// </summary>
    public class ShipDesignRev3 : Screen
    {
        //temp vars
        KeyboardState oldState;
        /// <summary>
        /// Previous frame's keyboard and mouse states. Most clicks and key toggles fire on a
        /// release edge, found by comparing these with the current states, so a held key or button
        /// acts only once.
        /// </summary>
        MouseState oldMouse;
        /// <summary>
        /// World-pixel position of the view's top-left corner. It is subtracted from every drawn
        /// tile, and its negation is handed to each metadata node as that node's offset.
        /// </summary>
        Vector2 cameraPos;
        /// <summary>
        /// Scratch position reused by Draw while it walks cells. Draw resets it before each pass,
        /// so nothing carries over between frames.
        /// </summary>
        Vector2 drawLocation;
        /// <summary>
        /// Screen position of one brush or mirror preview tile: the anchor's screen position plus
        /// that tile's pixel offset within its module.
        /// </summary>
        Vector2 drawOffset;
        /// <summary>
        /// Cursor position in screen pixels. It is used to place the tooltip.
        /// </summary>
        Vector2 mousePos;
        /// <summary>
        /// Set in Init and resize to a point near the top-right corner. Draw copies it into
        /// drawLocation after the preview pass.
        /// </summary>
        Vector2 selectedPos;
        Vector2 debugPos;
        /// <summary>
        /// Set to a fixed point in positionThings.
        /// </summary>
        Vector2 crewCountText;
        /// <summary>
        /// Both are one tile (16 pixels), along X for backOne and along Y for upOne. Draw adds them
        /// to rotated sprites.
        /// </summary>
        Vector2 backOne;
        Vector2 upOne;
        /// <summary>
        /// pagePos is where the page-label backdrop is drawn. pageTextPos is the centre point of
        /// the label, and pageTextOrigin is half the measured text size, so the label is centred on
        /// that point.
        /// </summary>
        Vector2 pagePos;
        Vector2 pageTextPos;
        Vector2 pageTextOrigin;
        /// <summary>
        /// Page label such as "2/5": the 1-based current page over the page count. It is rebuilt
        /// whenever the palette page or category changes.
        /// </summary>
        string pageText;
        /// <summary>
        /// Result of testPlacement for the cell under the cursor this frame, forced to false when
        /// the cursor is off the grid. It gates stamping and turns the preview red.
        /// </summary>
        bool canPlace;
        /// <summary>
        /// Set while the cursor is over a visible button or a palette entry. That frame's grid
        /// painting, deleting and mount clicks are then suppressed. It is cleared at the end of
        /// updateInput.
        /// </summary>
        bool buttonClick;
        /// <summary>
        /// True when the cursor cell is off the grid. It blocks right-click deletion.
        /// </summary>
        bool outOfBounds;
        /// <summary>
        /// Whether the mirrored copy can be placed. It is false whenever mirror mode is off or no
        /// mirrored anchor exists.
        /// </summary>
        bool altPlace;

        //Visuals
        List<Clickable> buttons;
        /// <summary>
        /// Text buttons. Their glow flag is their visual state, and for the mirror and overlay
        /// toggles it is also the setting itself.
        /// </summary>
        AnimatedButton save;
        AnimatedButton exit;
        AnimatedButton clear;
        /// <summary>
        /// symmetryMode.glow is the only record of mirror mode. Tab, X and this button all flip it,
        /// and updateInput and Draw read it directly.
        /// </summary>
        AnimatedButton symmetryMode;
        /// <summary>
        /// pOverlayToggle.glow is the only record of whether the power overlay is shown and
        /// propagated.
        /// </summary>
        AnimatedButton pOverlayToggle;
        /// <summary>
        /// Each category button acts on the event code given to it in positionThings, not on its
        /// field name. walls sends BUTTON_DEFENSE and mods sends BUTTON_UTIL.
        /// </summary>
        ImageButton walls;
        ImageButton conduits;
        ImageButton structure;
        ImageButton mods;
        ImageButton engines;
        ImageButton power;
        ImageButton rooms;
        ImageButton previousPage;
        ImageButton nextPage;
        ImageButton weapons;
        ImageButton plus;
        ImageButton minus;
        Rectangle baseTile = new Rectangle(0, 0, 16, 16);
        /// <summary>
        /// One Color per grid cell. A module is stored as its colour on its anchor cell, and its
        /// other footprint cells hold a marker colour. A fully transparent cell is outside the
        /// hull.
        /// </summary>
        Color[] design;
        /// <summary>
        /// Power role of each cell. setTiles and redrawTile write the base roles, and
        /// updatePowerOverlay promotes them. Cells that no module marks keep the enum's default
        /// value.
        /// </summary>
        PowerConnectTracker[] powerOverlay;
        /// <summary>
        /// Background colour that Draw clears the screen to before the grid.
        /// </summary>
        Color clearColor = new Color(8, 12, 14);
        /// <summary>
        /// Colour the brush stamps. Color.Transparent means no brush, and in that case brushMod is
        /// expected to be null.
        /// </summary>
        Color brushColor;
        /// <summary>
        /// Colour stamped on the mirrored side. findMirrorRotation picks it from the brush's
        /// rotation group, or uses the brush colour itself.
        /// </summary>
        Color mirrorColor;
        /// <summary>
        /// Module definitions looked up from brushColor and mirrorColor on every focused frame.
        /// They drive placement tests, footprints and previews.
        /// </summary>
        Module brushMod, mirrorMod;
        /// <summary>
        /// One Structure record per placed module, built by setTiles and redrawTile. redrawTile
        /// removes an owner's record the first time it meets it, which is how a module's cost and
        /// integrity are subtracted exactly once.
        /// </summary>
        List<Module> modules;
        /// <summary>
        /// Per-cell view of the design: art rectangle, tile sheet, rotation, connection flags and
        /// owner. Draw reads it, and so do calculateInertia, the power overlay and deletion.
        /// </summary>
        ModTile[] tiles;
        /// <summary>
        /// Mount menus and track indicators shown over the grid. It is kept sorted so that
        /// saveAction writes turret choices in a stable order.
        /// </summary>
        List<MetaNode> metaData;
        /// <summary>
        /// Eight-slot rotation group of the current brush, where transparent entries are empty
        /// slots. It is null when the brush has no group or no brush is set.
        /// </summary>
        Color[] rotations;
        /// <summary>
        /// Running totals shown in the stat bar. setTiles recomputes both from scratch, and
        /// redrawTile adjusts them by adding and subtracting per module.
        /// </summary>
        ulong currentCost, integrity;
        /// <summary>
        /// Result of the last calculateInertia run, compared against integrity to colour the
        /// Integrity stat.
        /// </summary>
        float inertia;
        /// <summary>
        /// designWidth and designHeight are the grid size in cells. tileWidth and tileHeight are
        /// the pixel size of a cell, and screenWidth and screenHeight are the viewport size.
        /// </summary>
        int designWidth, designHeight, numTiles, tileWidth, tileHeight, screenWidth, screenHeight;
        /// <summary>
        /// currentBrush is 1 for the drawn conduit and 0 otherwise. mouseIndex and altIndex are the
        /// cursor and mirror anchors, or -1. altX is the mirrored anchor column, and currentRot is
        /// the brush's slot in rotations.
        /// </summary>
        int currentBrush, mouseIndex, altIndex, reflectionPoint, altX, currentRot;
        /// <summary>
        /// Source rectangle for preview tiles. Only its X and Y change, and it stays 16 by 16.
        /// </summary>
        Rectangle tileRect;
        Rectangle sideBar;
        /// <summary>
        /// Open turret dropdown, or null. While set, it takes all mouse input in updateInput.
        /// </summary>
        DropDown activeMenu;
        /// <summary>
        /// Node that opened activeMenu. It receives the picked item when the dropdown closes.
        /// </summary>
        MetaNode menuCallback;
        /// <summary>
        /// Crew count, kept between 0 and 128 by the buttons. It is saved as a byte and also feeds
        /// the cost in setTiles.
        /// </summary>
        int numCrew;
        /// <summary>
        /// Set after a dropdown closes, after Clear and after undo. Update clears it again on the
        /// next focused frame.
        /// </summary>
        bool redraw;
        /// <summary>
        /// Tells the next overlay pass to demote all derived power states before propagation starts
        /// again.
        /// </summary>
        bool resetPower;
        /// <summary>
        /// Key of the open palette category. It must match a key in categories, because the
        /// Dictionary indexer throws on an unknown key.
        /// </summary>
        string currentCategory;
        ModMenuList modMenu;
        /// <summary>
        /// Palette selectors whose sprites still need loading. Update loads one per frame, which
        /// spreads the cost over several frames.
        /// </summary>
        Queue<ModSelector> loadQueue;
        /// <summary>
        /// Palette entry the brush came from. Update sets its glow on every frame.
        /// </summary>
        ModSelector selected;
        DesignStatItem struxStat, inertiaStat, crewStat;
        DesignStatBar statBar;
        /// <summary>
        /// Seconds since the last input. After one idle second it triggers a single inertia
        /// recalculation.
        /// </summary>
        float noInput;
        /// <summary>
        /// Top-level category, then subgroup, then the selectors shown for it. buildCategory turns
        /// one top-level entry into menu pages.
        /// </summary>
        Dictionary<string, Dictionary<string, List<ModSelector>>> categories;

        /// <summary>
        /// Size of the draw window in cells, including the margin, recomputed on resize.
        /// </summary>
        int screenXSize, screenYSize;

        /// <summary>
        /// Draw window in cells, with ends exclusive. updateInput computes it from the camera and
        /// clamps it to the grid, so Draw can index tiles without its own bounds checks.
        /// </summary>
        int drawXStart;
        int drawYStart;
        int drawXEnd;
        int drawYEnd;

        /// <summary>
        /// Last three cells of the main conduit stroke, newest in current. placeConduits shifts
        /// them along each time the cursor enters a new cell.
        /// </summary>
        Point oneBehind;
        Point twoBehind;
        Point current;
        /// <summary>
        /// Number of cells taken into the main stroke so far, capped at 2. It selects the
        /// first-cell, second-cell or joining branch.
        /// </summary>
        int trailLen;
        /// <summary>
        /// True when the stroke laid the latest cell as a new piece, false when it joined a conduit
        /// that was already there. The joining branch rewrites twoBehind's neighbour differently in
        /// each case.
        /// </summary>
        bool freshConduit = false;

        /// <summary>
        /// The same trail state for the mirrored stroke, used only by placeConduits2.
        /// </summary>
        Point oneBehind2;
        Point twoBehind2;
        Point current2;
        int trailLen2;
        bool freshConduit2 = false;

        /// <summary>
        /// Snapshot ring and its cursors. undoIndex is the next slot to write, and undoDepth is how
        /// many snapshots undo can still step back through, capped at the ring length.
        /// </summary>
        Color[][] undoSteps;
        int undoIndex = 0;
        int undoDepth = 0;
        /// <summary>
        /// undoThisFrame blocks further snapshots until undoFrameCounter, advanced in Update,
        /// reaches 60.
        /// </summary>
        bool undoThisFrame = false;
        int undoFrameCounter = 60;


        /// <summary>
        /// Only fixed sizes and vectors are set here. Init does the real setup each time the screen
        /// opens.
        /// </summary>
        public ShipDesignRev3(GraphicsDevice device, string name)
            : base(device, name)
        {
            debugPos = new Vector2(500, 0);
            // The cell size is fixed at 16 pixels. Many calculations in this class use a literal
            // 16 instead of these fields, so the two must stay equal.
            tileHeight = 16;
            tileWidth = 16;
            cameraPos = new Vector2();
            mousePos = new Vector2();
            // Reference rectangle of one cell at the origin.
            tileRect = new Rectangle(0, 0, tileWidth, tileHeight);
            backOne = new Vector2(16, 0);
            upOne = new Vector2(0, 16);
        }

        public override bool Init()
        {
            // Reset before setTiles sums the structure integrity again.
            integrity = 0;

            // The grid size comes from the profile's ship texture, one texel per cell.
            designWidth = PLAYER.profile.bot.Width;
            designHeight = PLAYER.profile.bot.Height;
            // numTiles is the length of design, tiles, powerOverlay and every undo snapshot. All
            // of them must stay the same size.
            numTiles = designWidth * designHeight;
            design = new Color[numTiles];
            // Ring buffer of full design snapshots. Each slot is allocated lazily by saveUndoStep,
            // and the buffer length caps how many undos are possible.
            undoSteps = new Color[CONFIG.undoSteps][];
            // Filled by setTiles and redrawTile. Cells outside any module keep the default enum
            // value.
            powerOverlay = new PowerConnectTracker[numTiles];

            // design holds one Color per cell in row-major order (index = x + y * designWidth).
            // All later grid maths assumes this layout.
            PLAYER.profile.bot.GetData<Color>(design);
            // The viewport size sets the camera start, the button layout and the draw-window size.
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;

            //Camera position set to center of design at start.
            cameraPos.X = (float)(PLAYER.profile.bot.Width / 2) * 16 - screenWidth / 2;
            // The integer halving happens before the multiply. For example, height 63 gives 31 *
            // 16 - screenHeight / 2, which centres the view on row 31.
            cameraPos.Y = (float)(PLAYER.profile.bot.Height / 2) * 16 - screenHeight / 2;

            //Stat Stuff
            struxStat = new DesignStatItem();
            struxStat.name = "Integrity";
            struxStat.amount = "0";
            inertiaStat = new DesignStatItem();
            inertiaStat.name = "Inertia";
            inertiaStat.amount = "0";
            crewStat = new DesignStatItem();
            crewStat.name = "Crew";
            crewStat.amount = "0";
            // The stat bar is anchored at the right screen edge. Its stat positions are read in
            // positionThings to place the crew buttons.
            statBar = new DesignStatBar(PLAYER.profile.name);
            statBar.position = new Vector2(screenWidth, 0);
            statBar.addStat(struxStat);
            statBar.addStat(inertiaStat);
            statBar.addStat(crewStat);

            // Fixed offset from the right edge, recomputed in resize.
            selectedPos = new Vector2(screenWidth - 100, 70);

            // The mirror line is the middle column. With an odd width the extra column falls on
            // the right half, because integer division rounds down.
            reflectionPoint = designWidth / 2;

            // Must come after the stat bar is built, because positionThings reads its stats to
            // place the crew buttons.
            positionThings();

            //basic inits - See also: Load(), positionThings()
            drawOffset = Vector2.Zero;

            // The screen always opens on the Utility palette.
            currentCategory = "Utility";
            currentBrush = 0;
            rotations = null;
            metaData = new List<MetaNode>();
            // The entries are null until prepareTiles fills them, so nothing may read tiles before
            // that call.
            tiles = new ModTile[numTiles];
            modules = new List<Module>();
            // The crew count is read from the profile. A negative stored value is raised to 0
            // below.
            numCrew = PLAYER.profile.crew;

            if (numCrew < 0)
            {
                numCrew = 0;
            }

            // Visible cells plus a 4-cell margin. A 1280-pixel-wide screen gives 80 + 4 = 84
            // columns. The draw window below starts 2 cells before the camera, so the margin
            // covers both sides.
            screenXSize = screenWidth / 16 + 4;
            // Same formula for rows. For example, a 720-pixel-high screen gives 45 + 4 = 49 rows.
            screenYSize = screenHeight / 16 + 4;

            // Every top-level key used by the category buttons is created here before any lookup.
            categories = new Dictionary<string, Dictionary<string, List<ModSelector>>>();
            categories["Utility"] = new Dictionary<string, List<ModSelector>>();
            categories["Defense"] = new Dictionary<string, List<ModSelector>>();
            categories["Structure"] = new Dictionary<string, List<ModSelector>>();
            categories["Weapons"] = new Dictionary<string, List<ModSelector>>();
            categories["Engines"] = new Dictionary<string, List<ModSelector>>();
            categories["Power"] = new Dictionary<string, List<ModSelector>>();
            categories["Rooms"] = new Dictionary<string, List<ModSelector>>();

            // Every module colour known to TILEBAG, sorted into menu categories below. A colour
            // removed here appears in no generated category, so it is either hand-placed below or
            // kept out of the menus on purpose.
            List<Color> mods = new List<Color>();
            // This local list hides the mods button field for the rest of Init.
            mods = TILEBAG.allMods();
            // The colour that deletion and Clear write back into emptied cells.
            Color tileColor = new Color(35, 100, 69);
            // This colour is what deleting and clearing write back into a cell. Taking it out of
            // the list keeps it out of the palette.
            mods.Remove(tileColor);
            // Defense is rebuilt here so the two hand-made entries come first in their lists,
            // ahead of anything the loop adds.
            categories["Defense"] = new Dictionary<string, List<ModSelector>>();
            // Shields gets one hand-made entry, taken from the list so the loop below does not
            // file it again.
            categories["Defense"]["Shields"] = new List<ModSelector>();
            // This colour gets special handling elsewhere. It is skipped by calculateInertia,
            // wiped to fully transparent by Clear and by deletion, and it is the only colour
            // checked on its own before the owner lookup in deleteModTiles.
            tileColor = new Color(10, 116, 255);
            categories["Defense"]["Shields"].Add(new ModSelector(tileColor));
            mods.Remove(tileColor);
            // The armor colour is hand-placed in the same way and removed from the list, so only
            // this entry shows it.
            categories["Defense"]["Armor"] = new List<ModSelector>();
            tileColor = new Color(51, 51, 51);
            categories["Defense"]["Armor"].Add(new ModSelector(tileColor));
            mods.Remove(tileColor);

            // Utility is replaced with a fresh dictionary. Every subgroup the loop below can reach
            // must exist before the loop starts, or the indexer throws on the first Add.
            categories["Utility"] = new Dictionary<string, List<ModSelector>>();
            categories["Utility"]["Life Support"] = new List<ModSelector>();
            categories["Utility"]["Airlock"] = new List<ModSelector>();
            categories["Utility"]["Wiring"] = new List<ModSelector>();
            categories["Utility"]["Uncategorized"] = new List<ModSelector>();
            // Emitters is added to the Defense dictionary that already holds the two hand-made
            // lists.
            categories["Defense"]["Emitters"] = new List<ModSelector>();
            categories["Structure"]["Structure"] = new List<ModSelector>();
            categories["Weapons"]["Mounts"] = new List<ModSelector>();
            categories["Weapons"]["Missiles"] = new List<ModSelector>();
            categories["Weapons"]["Beams"] = new List<ModSelector>();
            categories["Engines"]["Engines"] = new List<ModSelector>();
            categories["Engines"]["Thrusters"] = new List<ModSelector>();
            categories["Engines"]["Utility"] = new List<ModSelector>();
            categories["Power"]["Draw Conduit"] = new List<ModSelector>();
            categories["Power"]["Conduits"] = new List<ModSelector>();
            categories["Power"]["Reactors"] = new List<ModSelector>();
            categories["Power"]["Capacitors"] = new List<ModSelector>();
            categories["Power"]["Radiators"] = new List<ModSelector>();
            categories["Rooms"]["Corridors"] = new List<ModSelector>();
            categories["Rooms"]["Doors"] = new List<ModSelector>();
            categories["Rooms"]["Bridge"] = new List<ModSelector>();
            // Subgroup keys are plain strings that must match the ones the loop uses exactly,
            // including this spelling.
            categories["Rooms"]["Dormatory"] = new List<ModSelector>();
            categories["Rooms"]["Cargo"] = new List<ModSelector>();
            categories["Rooms"]["Other"] = new List<ModSelector>();

            // Each remaining colour goes into one subgroup chosen by its module type, and the
            // first matching branch wins. Unmatched types fall into Utility, Uncategorized. The
            // module is not null-checked, so every colour from allMods must have a module.
            foreach (Color col in mods)
            {
                Module tempMod = TILEBAG.getModule(col);

                if (tempMod.type == ModuleType.walls)
                {
                    // Wall modules are listed as corridors in the Rooms category.
                    categories["Rooms"]["Corridors"].Add(new ModSelector(col));
                }
                else if (tempMod.type == ModuleType.door)
                {
                    categories["Rooms"]["Doors"].Add(new ModSelector(col));
                }
                else if (tempMod.type == ModuleType.structure)
                {
                    // Structure modules form the single subgroup of the Structure category.
                    categories["Structure"]["Structure"].Add(new ModSelector(col));
                }
                else if (tempMod.type == ModuleType.conduit)
                {
                    // Multi-tile conduits are offered as ordinary pieces. Single-tile conduits are
                    // offered only for the variant with G == 4, which is the drawing brush. The
                    // other single-tile variants are picked automatically by smartPickConduit and
                    // never show in the menu.
                    if (tempMod.tiles.Length > 1)
                    {
                        categories["Power"]["Conduits"].Add(new ModSelector(col));
                    }
                    else if (col.G == 4)
                    {
                        categories["Power"]["Draw Conduit"].Add(new ModSelector(col));
                    }
                }
                else if (tempMod.type == ModuleType.powered_mount || tempMod.type == ModuleType.Turret_Track)
                {
                    // Powered mounts and turret tracks share the Mounts subgroup.
                    categories["Weapons"]["Mounts"].Add(new ModSelector(col));
                }
                else if (tempMod.type == ModuleType.loader || tempMod.type == ModuleType.launcher || tempMod.type == ModuleType.missile_magazine || tempMod.type == ModuleType.missile_factory)
                {
                    // Every missile-related type, from loaders to factories, is grouped under
                    // Missiles.
                    categories["Weapons"]["Missiles"].Add(new ModSelector(col));
                }
                else if (tempMod.type == ModuleType.beam_controller || tempMod.type == ModuleType.beam_emitter)
                {
                    categories["Weapons"]["Beams"].Add(new ModSelector(col));
                }
                else if (tempMod.type == ModuleType.Engine)
                {
                    // Main engines and thrusters are kept in separate subgroups of Engines.
                    categories["Engines"]["Engines"].Add(new ModSelector(col));
                }
                else if (tempMod.type == ModuleType.thruster)
                {
                    categories["Engines"]["Thrusters"].Add(new ModSelector(col));
                }
                else if (tempMod.type == ModuleType.warp_coil)
                {
                    // Warp coils go to the Engines category's Utility subgroup, not to the
                    // top-level Utility category.
                    categories["Engines"]["Utility"].Add(new ModSelector(col));
                }
                else if (tempMod.type == ModuleType.reactor)
                {
                    // The three power-plant types each get their own Power subgroup.
                    categories["Power"]["Reactors"].Add(new ModSelector(col));
                }
                else if (tempMod.type == ModuleType.capacitor)
                {
                    categories["Power"]["Capacitors"].Add(new ModSelector(col));
                }
                else if (tempMod.type == ModuleType.radiator)
                {
                    categories["Power"]["Radiators"].Add(new ModSelector(col));
                }
                else if (tempMod.type == ModuleType.cargo_bay)
                {
                    // Room-type modules are split across the Rooms subgroups by type.
                    categories["Rooms"]["Cargo"].Add(new ModSelector(col));
                }
                else if (tempMod.type == ModuleType.Console_Access)
                {
                    categories["Rooms"]["Bridge"].Add(new ModSelector(col));
                }
                else if (tempMod.type == ModuleType.bedroom)
                {
                    categories["Rooms"]["Dormatory"].Add(new ModSelector(col));
                }
                else if (tempMod.type == ModuleType.screen_access)
                {
                    categories["Rooms"]["Other"].Add(new ModSelector(col));
                }
                else if (tempMod.type == ModuleType.Life_Support)
                {
                    // Life support, airlocks and console wiring go to the top-level Utility
                    // category.
                    categories["Utility"]["Life Support"].Add(new ModSelector(col));
                }
                else if (tempMod.type == ModuleType.airlock)
                {
                    categories["Utility"]["Airlock"].Add(new ModSelector(col));
                }
                else if (tempMod.type == ModuleType.shield_emitter)
                {
                    // Shield emitters are listed next to the hand-placed shield and armor entries.
                    categories["Defense"]["Emitters"].Add(new ModSelector(col));
                }
                else if (tempMod.type == ModuleType.Console_Connect)
                {
                    categories["Utility"]["Wiring"].Add(new ModSelector(col));
                }
                else
                {
                    // Catch-all for any module type not matched above.
                    categories["Utility"]["Uncategorized"].Add(new ModSelector(col));
                }
            }

            //It is now time to remove mods with rotations from the menu that
            //are not the initial rotation.
            foreach (Color col in mods)
            {
                // Only colours still in mods are used as group keys. A group keyed by a
                // hand-placed or removed colour is therefore never pruned through that key.
                if (TILEBAG.rotationGroups.ContainsKey(col))
                {
                    // Each other orientation in the group is taken out of whatever subgroup the
                    // loop filed it under. The brush reaches those orientations later by rotating.
                    foreach (Color c in TILEBAG.rotationGroups[col])
                    {
                        // Transparent entries are empty rotation slots, and the group's own colour
                        // must stay in the menu.
                        if ( c != col && c != Color.Transparent)
                        {
                            // Every subgroup of every category is searched, because an
                            // orientation's module type decides where the loop put it.
                            foreach (string cKey in categories.Keys)
                            {
                                foreach (string mKey in categories[cKey].Keys)
                                {
                                    foreach (ModSelector m in categories[cKey][mKey])
                                    {
                                        if (m.color == c)
                                        {
                                            // The break is required: removing from a list while a
                                            // foreach walks it would throw on the next step. Only
                                            // the first matching selector per list is removed.
                                            categories[cKey][mKey].Remove(m);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }



            // The screen opens with no brush, so nothing is placed until a palette entry is
            // clicked.
            brushColor = Color.Transparent;
            // annotate must run before setTiles, because setTiles adds each mount's selected
            // turret price from metaData into currentCost.
            annotate();
            // prepareTiles must run before setTiles, which writes into tiles[] entries and expects
            // every cell to already hold a ModTile.
            prepareTiles();
            // Builds module records, art, cost, integrity and base power roles from design.
            setTiles();

            //inertia stuff
            calculateInertia();
            // Uses the same "n/128" format as the crew buttons.
            crewStat.amount = numCrew.ToString() + "/128";

            // The queue must exist before buildCategory, which adds the selectors that still need
            // sprites.
            loadQueue = new Queue<ModSelector>();
            // The palette list is built for the current category just below.
            modMenu = new ModMenuList(false);
            modMenu.buildCategory(screenHeight, currentCategory, categories[currentCategory], loadQueue);

            // pageNumber is 0-based, so the first page reads "1/n".
            pageText = (modMenu.pageNumber + 1).ToString() + "/" + modMenu.pages.Count.ToString();
            // MeasureString can throw if the font is not loaded or lacks a glyph. The fixed origin
            // keeps the page label roughly centred in that case.
            try
            {
                pageTextOrigin = SCREEN_MANAGER.LCDFont.MeasureString(pageText) / 2;
            }
            catch
            {
                pageTextOrigin = new Vector2(10, 5);
            }


            // Returns whatever the base screen's Init returns.
            return base.Init();
        }

        //called when we're (re)captured the device
        private void positionThings()
        {
            // Rebuilds every button from scratch, so any glow state is reset. That includes the
            // mirror and power overlay toggles, which are recreated unlit on resize.
            statBar.position = new Vector2(screenWidth, 0);
            // A new list replaces the old one. Buttons from an earlier layout no longer update,
            // draw or receive clicks.
            buttons = new List<Clickable>();

            // Save, Clear and Exit stack in the bottom-right corner, 135, 90 and 45 pixels above
            // the bottom edge and 120 pixels in from the right.
            save = new AnimatedButton("Save", new Vector2(screenWidth - 120, screenHeight - 135), (int)eventCodes.BUTTON_SAVE, false);
            save.width = 50;
            clear = new AnimatedButton("Clear", new Vector2(screenWidth - 120, screenHeight - 90), (int)eventCodes.BUTTON_CLEAR, true);
            clear.width = 50;
            exit = new AnimatedButton("Exit", new Vector2(screenWidth - 120, screenHeight - 45), (int)eventCodes.BUTTON_EXIT, true);
            exit.width = 50;
            // Category buttons form a column just right of MenuArt[16]. Each one sits
            // (MenuArt[26].Height + 4) pixels below the one before, and butCount gives its slot.
            mods = new ImageButton(SCREEN_MANAGER.MenuArt[55], SCREEN_MANAGER.MenuArt[27], null, (int)eventCodes.BUTTON_UTIL);
            mods.glowAdd = true;
            mods.position = new Vector2(SCREEN_MANAGER.MenuArt[16].Width, 10);
            // Slot counter for the column. It keeps counting through the crew buttons so the
            // structure button lands below the rest.
            int butCount = 1;
            walls = new ImageButton(SCREEN_MANAGER.MenuArt[58], SCREEN_MANAGER.MenuArt[27], null, (int)eventCodes.BUTTON_DEFENSE);
            walls.glowAdd = true;
            walls.position = new Vector2(SCREEN_MANAGER.MenuArt[16].Width, 10 + (SCREEN_MANAGER.MenuArt[26].Height + 4) * butCount);
            butCount++;
            weapons = new ImageButton(SCREEN_MANAGER.MenuArt[53], SCREEN_MANAGER.MenuArt[27], null, (int)eventCodes.BUTTON_WEAPONS);
            weapons.glowAdd = true;
            weapons.position = new Vector2(SCREEN_MANAGER.MenuArt[16].Width, 10 + (SCREEN_MANAGER.MenuArt[26].Height + 4) * butCount);
            butCount++;
            engines = new ImageButton(SCREEN_MANAGER.MenuArt[52], SCREEN_MANAGER.MenuArt[27], null, (int)eventCodes.BUTTON_ENGINES);
            engines.glowAdd = true;
            engines.position = new Vector2(SCREEN_MANAGER.MenuArt[16].Width, 10 + (SCREEN_MANAGER.MenuArt[26].Height + 4) * butCount);
            butCount++;
            power = new ImageButton(SCREEN_MANAGER.MenuArt[59], SCREEN_MANAGER.MenuArt[27], null, (int)eventCodes.BUTTON_POWER);
            power.glowAdd = true;
            power.position = new Vector2(SCREEN_MANAGER.MenuArt[16].Width, 10 + (SCREEN_MANAGER.MenuArt[26].Height + 4) * butCount);
            butCount++;
            rooms = new ImageButton(SCREEN_MANAGER.MenuArt[56], SCREEN_MANAGER.MenuArt[27], null, (int)eventCodes.BUTTON_ROOMS);
            rooms.glowAdd = true;
            rooms.position = new Vector2(SCREEN_MANAGER.MenuArt[16].Width, 10 + (SCREEN_MANAGER.MenuArt[26].Height + 4) * butCount);
            butCount++;

            // The crew buttons get no glow art, unlike the category buttons.
            plus = new ImageButton(SCREEN_MANAGER.MenuArt[64], null, null, (int)eventCodes.BUTTON_PLUS);
            minus = new ImageButton(SCREEN_MANAGER.MenuArt[65], null, null, (int)eventCodes.BUTTON_MINUS);
            // The crew +/- buttons are placed relative to the Crew stat's position. If no stat is
            // named "Crew", they keep their default positions.
            foreach (DesignStatItem stat in statBar.stats)
            {
                if (stat.name == "Crew")
                {
                    minus.position = new Vector2(stat.position.X - SCREEN_MANAGER.MenuArt[61].Width + 5, stat.position.Y + SCREEN_MANAGER.MenuArt[60].Height);
                    plus.position = new Vector2(stat.position.X - SCREEN_MANAGER.MenuArt[64].Width, stat.position.Y + SCREEN_MANAGER.MenuArt[60].Height);
                }
            }

            // Fixed screen position, independent of the stat bar.
            crewCountText = new Vector2(56, 105);

            // Created after Rooms, so with butCount at 6 it takes the seventh slot at the bottom
            // of the column.
            structure = new ImageButton(SCREEN_MANAGER.MenuArt[54], SCREEN_MANAGER.MenuArt[27], null, (int)eventCodes.BUTTON_STRUX);
            structure.glowAdd = true;
            structure.position = new Vector2(SCREEN_MANAGER.MenuArt[16].Width, 10 + (SCREEN_MANAGER.MenuArt[26].Height + 4) * butCount);
            butCount++;

            // Mirror and Power Overlay sit as a pair either side of the top centre of the screen.
            symmetryMode = new AnimatedButton("Mirror", new Vector2(screenWidth / 2 - 120, 20), (int)eventCodes.BUTTON_SYMMETRY, false);
            pOverlayToggle = new AnimatedButton("Power Overlay", new Vector2(screenWidth / 2 + 20, 20), (int)eventCodes.BUTTON_OVERLAY, false);

            // Page arrows sit near the bottom-left, under the palette list.
            previousPage = new ImageButton(SCREEN_MANAGER.MenuArt[21], SCREEN_MANAGER.MenuArt[23], null, (int)eventCodes.BUTTON_PREVIOUSPAGE);
            previousPage.glowAdd = true;
            previousPage.position = new Vector2(6, screenHeight - 70);
            nextPage = new ImageButton(SCREEN_MANAGER.MenuArt[22], SCREEN_MANAGER.MenuArt[24], null, (int)eventCodes.BUTTON_NEXTPAGE);
            nextPage.glowAdd = true;
            nextPage.position = new Vector2(255, screenHeight - 70);
            // The page backdrop sits just right of the next-page art's width.
            pagePos = new Vector2(8 + SCREEN_MANAGER.MenuArt[22].Width, screenHeight - 70);

            // The text centre is the middle of the backdrop art, lifted 25 pixels.
            pageTextPos = pagePos;
            pageTextPos.X += SCREEN_MANAGER.MenuArt[25].Width / 2;
            pageTextPos.Y += SCREEN_MANAGER.MenuArt[25].Height / 2 - 25;

            // Buttons are drawn in list order, so later entries draw on top. Each click is also
            // tested against every entry, so overlapping regions fire more than one action.
            buttons.Add(save);
            buttons.Add(exit);
            buttons.Add(mods);
            buttons.Add(walls);
            buttons.Add(structure);
            buttons.Add(weapons);
            buttons.Add(engines);
            buttons.Add(power);
            buttons.Add(rooms);
            buttons.Add(plus);
            buttons.Add(minus);
            buttons.Add(clear);
            buttons.Add(symmetryMode);
            buttons.Add(pOverlayToggle);
            buttons.Add(previousPage);
            buttons.Add(nextPage);

            // Full-height strip as wide as GameArt[25], at the left edge.
            sideBar = new Rectangle(0, 0, SCREEN_MANAGER.GameArt[25].Width, screenHeight);
        }

        //keep in mind that some of these things may be null.
        private void annotate()
        {
            // index counts cells and turCount counts the saved turrets consumed so far.
            int index = 0;
            int turCount = 0;
            
            // Rebuilds mount menus and track markers from the design in row-major order.
            // PLAYER.profile.turrets is consumed in that same order, so the nth mount found gets
            // the nth saved turret.
            foreach (Color col in design)
            {
                // gridX and gridY are rebuilt from the running index and i recombines them, so i
                // always equals index here.
                int gridX = index % designWidth;
                int gridY = index / designWidth;
                int i = gridX + (gridY * designWidth);
                
                // Cells whose colour maps to no module are skipped, which covers empty hull and
                // transparent cells.
                Module mod = TILEBAG.getModule(col);
                if (mod != null)
                {
                    if (mod.type == ModuleType.powered_mount)
                    {
                        // Assumes every module of type powered_mount is a PoweredTurretMount. Any
                        // other class would make pMod null here.
                        PoweredTurretMount pMod = mod as PoweredTurretMount;
                        // The menu is placed one cell lower than the grid position (16 + gridY *
                        // 16), matching the 16-pixel downward offset used when drawing tiles.
                        MountMenu mount = new MountMenu(new Vector2((gridX * 16), (16 + gridY * 16)), gridX + (gridY * designWidth));
                        // The mount type's name is the substring the turret filter below looks
                        // for.
                        string mType = pMod.mountType.ToString();
                        // A mount lists every unlocked turret whose enum name contains the mount's
                        // type name as a substring.
                        foreach(TurretType t in PROGRESS.TurretsUnlocked)
                        {
                            if (t.ToString().Contains(mType))
                            {
                                // Only unlocked turrets are offered. If none match, the mount's
                                // list stays empty.
                                mount.addTurret(t);
                            }
                        }
                        if (PLAYER.profile.turrets != null)
                        {
                            // If the design has more mounts than saved turrets, the extra mounts
                            // keep their default selection.
                            if (PLAYER.profile.turrets.Length > turCount)
                            {
                                try
                                {
                                    // An unknown or out-of-range saved turret is ignored so one
                                    // bad entry does not stop the screen from loading. The counter
                                    // still advances, so later mounts stay aligned with their
                                    // saved entries.
                                    mount.select(TURRET_BAG.turNames[PLAYER.profile.turrets[turCount]]);
                                }
                                catch { }
                                // The counter only advances while saved entries remain.
                                turCount++;
                            }
                        }
                        // order is set to the cell index so the Sort below arranges nodes by grid
                        // position. saveAction writes turrets in metaData order.
                        mount.order = index;
                        // Added before its track markers, so the mount node precedes them until
                        // the sort below.
                        metaData.Add(mount);
                        
                        if (pMod.track != null)
                        {
                            // Track markers are added only for mounts that define a track.
                            makeTracks(design[i], i);
                        }
                    }
                }
                // Advances once for every cell, including empty ones, so index stays equal to the
                // row-major cell index.
                index++;
            }
            // Sorting after every add keeps metaData in the order saveAction relies on.
            metaData.Sort();
        }

        /// <summary>
        /// Repositions sprites on the screen when the resolution changes?
        /// </summary>
        public override void resize()
        {
            //basic updates
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            // Both sizes must be updated before positionThings, which reads them for every
            // position.
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;
            selectedPos = new Vector2(screenWidth - 100, 70);
            positionThings();
            // Repeats the sidebar rectangle that positionThings has just set.
            sideBar = new Rectangle(0, 0, SCREEN_MANAGER.GameArt[25].Width, screenHeight);
            // The draw window grows or shrinks with the viewport. The next focused updateInput
            // recomputes its bounds.
            screenXSize = screenWidth / 16 + 4;
            screenYSize = screenHeight / 16 + 4;

            // Rebuilds the current page of the mod menu for the new height. loadQueue picks up any
            // selectors that need their sprites loaded.
            modMenu.buildCategory(screenHeight, currentCategory, categories[currentCategory], loadQueue);
            // The base screen handles its own resize work last.
            base.resize();
        }

        /// <summary>
        /// Calculates the inertia of the ship based on its design.
        /// </summary>
        public void calculateInertia()
        {
            //find the center of the ship first
            int cells = 0;
            // Rebuilt from zero on each call. Every call makes two full passes over the grid,
            // which is why updateInput runs it only after an idle second.
            inertia = 0;

            //should not be an integer.
            Vector2 center = Vector2.Zero;
            // location is reused for each cell's position in the second pass.
            Vector2 location = Vector2.Zero;
            float xSum = 0;
            float ySum = 0;
            // den is a float, so i % den gives the column and i / den is real division. For
            // example, with width 10, i = 25 gives column 5 and 2.5 for the row term.
            float den = (float)designWidth;

            // Transparent cells are outside the hull and do not count. Every other cell adds 1 to
            // cells and its position to the sums, and an air-blocking cell adds itself a second
            // time, so it weighs double in the centre.
            for (int i = 0; i < design.Length; i++)
            {
                if (design[i].A > 0)
                {
                    // Cells of this colour are left out of both the centre and the inertia sum.
                    if (design[i].R == 10 && design[i].G == 116 && design[i].B == 255)
                    {
                        continue;
                    }
                    // tiles may hold null only before prepareTiles has run, so this check matters
                    // only when the method is called that early.
                    if (tiles[i] != null)
                    {
                        if (tiles[i].airBlocking)
                        {
                            cells++;
                            xSum += i % den;
                            ySum += i / den;
                        }
                    }
                    cells++;
                    xSum += i % den;
                    ySum += i / den;
                }
            }

            //ship's center;
            center.X = xSum / cells;
            // Example: two weight-1 cells at columns 0 and 4 of row 0 give xSum 4 over 2 cells, so
            // the centre is (2, 0). With no counted cells, the float division gives NaN, and every
            // distance below is NaN too.
            center.Y = ySum / cells;

            //ok, now we add the distance of each cell to the center to our "inertia" value
            for (int i = 0; i < design.Length; i++)
            {
                // Same filter as the first pass, so the centre and the sum cover the same cells.
                if (design[i].A > 0)
                {
                    if (design[i].R == 10 && design[i].G == 116 && design[i].B == 255)
                    {
                        continue;
                    }
                    // Weight 1 for an ordinary cell, 2 for an air-blocking one, matching the
                    // double count in the centre pass.
                    int meters = 1;
                    if (tiles[i] != null)
                    {
                        if (tiles[i].airBlocking)
                        {
                            meters++;
                        }
                    }

                    // The row term is i / den with real division, so a cell's row includes its
                    // column as a fraction. This matches the first pass, so the two passes agree.
                    location.X = i % den;
                    location.Y = i / den;
                    // Example: a weight-2 cell 3 cells from the centre adds 6.
                    inertia += (float)meters * (Vector2.Distance(center, location));
                }
            }

            // Truncated to a whole number for display. A negative or NaN value gives an undefined
            // ulong.
            inertiaStat.amount = ((ulong)inertia).ToString();
            
        }

        //main updater
        public override void Update(float elapsed)
        {
            // Input is ignored while the window is unfocused, but buttons, nodes, the overlay and
            // the load queue still update.
            if (Game1.instance.IsActive)
            {
                // Runs only while the window has focus. Camera movement, placement and the draw
                // window bounds all freeze otherwise.
                updateInput(elapsed);
                if (redraw)
                {
                    // The flag is only cleared here. It stays set while the window is unfocused.
                    redraw = false;
                }
            }
            // Buttons animate every frame, focused or not.
            foreach(Clickable target in buttons)
            {
                target.update(elapsed);
            }
            if (selected != null)
            {
                // The selected palette entry is lit again each frame, keeping its highlight after
                // any hover changes.
                selected.glow = true;
            }
            foreach(MetaNode node in metaData)
            {
                // Nodes hold world-pixel positions. The negated camera position turns them into
                // screen positions for drawing and hit tests.
                node.offset = -cameraPos;
                node.update(elapsed);
            }
            // The overlay advances one propagation pass per frame, and only while it is switched
            // on.
            if (pOverlayToggle.glow)
            {
                // Each call is one propagation pass, or one reset pass when resetPower is set.
                updatePowerOverlay();
            }

            //if we have stuff in the load queue, we're going to load one
            //sprite every update
            if (loadQueue.Count > 0)
            {
                // One sprite load per frame, so a newly opened category fills in over several
                // frames.
                loadQueue.Dequeue().load();
            }
            // After a snapshot, saveUndoStep refuses new ones until this counter reaches 60
            // Updates. One drag or one multi-step action therefore becomes a single undo step. The
            // counter starts at 60, so the first snapshot's block clears on the very next Update.
            if (undoThisFrame)
            {
                undoFrameCounter++;
                if (undoFrameCounter >= 60)
                {
                    undoThisFrame = false;
                    undoFrameCounter = 0;
                }
            }

            // Integrity is pushed into the stat text every frame, because redrawTile changes it
            // during placement and deletion.
            struxStat.amount = integrity.ToString();
            // Integrity is shown in red while inertia is greater than integrity.
            struxStat.red = (inertia > integrity);
            // The cost label follows currentCost every frame.
            statBar.cost = currentCost.ToString();
            base.Update(elapsed);
            
        }

        private void checkPowerConnections()
        {

        }

        /// <summary>
        /// Prepares the design for being saved.
        /// </summary>
        private void saveAction()
        {
            // Writes the design back to the profile texture before the profile is saved. Its size
            // must still match designWidth * designHeight.
            PLAYER.profile.bot.SetData<Color>(design);
            // Status text shown by the screen manager.
            SCREEN_MANAGER.debug1 = "Ship's turrets have been configured";
            // Turret choices are collected first, so the array below can be sized to the number of
            // mounts.
            Queue<TurretType> tQueue = new Queue<TurretType>();
            // Turrets are saved in metaData order. annotate hands them back out in row-major mount
            // order on the next load.
            foreach(MetaNode node in metaData)
            {
                // Only mount menus carry a turret choice. Track indicators in the same list are
                // skipped.
                if (node.type == MetaNodeType.MountMenu)
                {
                    MountMenu mount = node as MountMenu;
                    tQueue.Enqueue(mount.selected);
                }
            }
            // The saved array is replaced entirely. Its length is the number of mounts now in
            // metaData.
            PLAYER.profile.turrets = new TurretType[tQueue.Count];
            for (int i = 0; i < PLAYER.profile.turrets.Count(); i++)
            {
                // Dequeued in the same order as enqueued, so slot i holds the i-th mount's choice.
                PLAYER.profile.turrets[i] = tQueue.Dequeue();
            }

            // numCrew is clamped to 0..128 by the +/- buttons, so it fits in a byte.
            PLAYER.profile.crew = (byte)numCrew;
            // Writes the profile, including the texture updated above.
            PLAYER.profile.save();
        }

        /// <summary>
        /// Picks the horizontal mirror of the current rotation from the 8-slot rotation group.
        /// Slots are paired 0↔4, 1↔6, 2↔5 and 3↔7. If the paired slot is empty, the brush colour
        /// itself is used.
        /// </summary>
        private void findMirrorRotation()
        {
            // Transparent here means nothing has been chosen yet. The fallback below then turns it
            // into the brush colour.
            mirrorColor = Color.Transparent;
            // A brush without a rotation group mirrors to itself.
            if (rotations != null)
            {
                // currentRot indexes rotations, so the group is expected to have eight slots for
                // these cases to be safe.
                switch (currentRot)
                {
                    case 0:
                        if (rotations[4] != Color.Transparent)
                        {
                            mirrorColor = rotations[4];
                        }
                        break;
                    case 1:
                        if (rotations[6] != Color.Transparent)
                        {
                            mirrorColor = rotations[6];
                        }                            
                        break;
                    case 2:
                        if (rotations[5] != Color.Transparent)
                        {
                            mirrorColor = rotations[5];
                        }                            
                        break;
                    case 3:
                        if (rotations[7] != Color.Transparent)
                        {
                            mirrorColor = rotations[7];
                        }                            
                        break;
                    case 4:
                        // No transparency test is needed here: a transparent result falls through
                        // to the brush-colour fallback below.
                        mirrorColor = rotations[0];
                        break;
                    case 5:
                        if (rotations[2] != Color.Transparent)
                        {
                            mirrorColor = rotations[2];
                        }
                        break;
                    case 6:
                        if (rotations[1] != Color.Transparent)
                        {
                            mirrorColor = rotations[1];
                        }
                        break;
                    case 7:
                        if (rotations[3] != Color.Transparent)
                        {
                            mirrorColor = rotations[3];
                        }
                        break;
                }
            }
            // This covers a null group, an empty paired slot and a transparent slot-0 result
            // alike.
            if (mirrorColor == Color.Transparent)
            {
                mirrorColor = brushColor;
            }
        }
        /// <summary>
        /// Returns the brush to its empty state: slot 0, no rotation group and the transparent
        /// colour, which getModule turns into no module.
        /// </summary>
        private void pickFirstBrush()
        {
            currentRot = 0;
            rotations = null;
            brushColor = Color.Transparent;
        }

        private void updateInput(float elapsed)
        {
            // Keyboard and mouse are read once per frame. Every check below uses these two
            // snapshots.
            KeyboardState newState = Keyboard.GetState();
            MouseState newMouse = Mouse.GetState();

            // Adds the frame time. The input check at the end either resets it or uses it to
            // trigger inertia.
            noInput += elapsed;

            // Alt+Enter toggles fullscreen on release, not press, so holding the keys does not
            // toggle on every frame.
            if(!(newState.IsKeyDown(Keys.Enter) && (newState.IsKeyDown(Keys.LeftAlt) || newState.IsKeyDown(Keys.RightAlt))))
            {
                // Fires on the first frame after Enter or Alt is released, provided both were held
                // the frame before.
                if(oldState.IsKeyDown(Keys.Enter) && (oldState.IsKeyDown(Keys.LeftAlt) || oldState.IsKeyDown(Keys.RightAlt)))
                {
                    CONFIG.toggleFullScreen();
                }
            }
            //basic stuff.
            canPlace = true;
            mousePos.X = newMouse.X;
            mousePos.Y = newMouse.Y;
            // A 1 by 1 rectangle at the cursor, used for every hit test.
            Rectangle mouseRect = new Rectangle(newMouse.X, newMouse.Y, 1, 1);

            //handle hovering
            foreach (Clickable target in buttons)
            {
                // Hover state is updated for all buttons, even while a dropdown is open.
                target.hover(mouseRect);
            }
                        
            // While a dropdown is open, it takes all mouse input. Any left release closes it,
            // whether or not an item was picked.
            if (activeMenu != null)
            {
                // While a dropdown is open, no palette, grid, camera or undo input is handled at
                // all.
                activeMenu.hover(mouseRect);
                //handle dropdown click, obviously
                if (newMouse.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed)
                {
                    // processClick returns the picked item's text, or null when the click was
                    // outside the items.
                    string tur = activeMenu.processClick(mouseRect);
                    if (tur != null)
                    {
                        // Only a mount menu callback acts on the choice. Other node types would
                        // close the dropdown without effect.
                        if (menuCallback != null)
                        {
                            if (menuCallback.type == MetaNodeType.MountMenu)
                            {
                                (menuCallback as MountMenu).select(tur);
                            }
                        }
                    }
                    // Both are cleared together, so a later click cannot reach the old mount.
                    activeMenu = null;
                    menuCallback = null;
                    redraw = true;
                }
            }
            else
            {
                // The tooltip is cleared at the start of each frame. A hover handler below may set
                // it again, so it stays only while something is hovered.
                SCREEN_MANAGER.toolTip = null;
                // buttonClick marks the cursor as over the UI, which stops this frame's clicks and
                // drags from painting the grid.
                foreach (Clickable target in buttons)
                {
                    // Only visible buttons count. A hidden button under the cursor does not stop
                    // painting.
                    if (target.visible && mouseRect.Intersects(target.region))
                    {
                        buttonClick = true;
                    }
                }
                //handle menu things
                if (newMouse.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed)
                {

                    //handle click on any button
                    foreach (Clickable target in buttons)
                    {
                        // Every visible button under the cursor handles the click, because the
                        // loop does not stop after a match.
                        if (target.visible && mouseRect.Intersects(target.region))
                        {
                            // The switch is on the button's event code, so two buttons with the
                            // same code act the same.
                            switch (target.action)
                            {
                                case (int)eventCodes.BUTTON_SAVE:
                                    // Sound first, then the save, then an alert with the current
                                    // time.
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    saveAction();
                                    SCREEN_MANAGER.alerts.Enqueue("Profile Saved. " + DateTime.Now.ToString());
                                    break;
                                case (int)eventCodes.BUTTON_EXIT:
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    // Leaves the designer without saving. Changes not saved stay
                                    // only in this screen's memory.
                                    SCREEN_MANAGER.goto_screen("menu");
                                    break;
                                // Switching category rebuilds the palette pages for it and
                                // refreshes the page label. The selected brush stays as it was.
                                case (int)eventCodes.BUTTON_UTIL:
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    currentCategory = "Utility";
                                    modMenu.buildCategory(screenHeight, currentCategory, categories[currentCategory], loadQueue);
                                    pageText = (modMenu.pageNumber + 1).ToString() + "/" + modMenu.pages.Count.ToString();
                                    try
                                    {
                                        pageTextOrigin = SCREEN_MANAGER.LCDFont.MeasureString(pageText) / 2;
                                    }
                                    catch
                                    {
                                        pageTextOrigin = new Vector2(10, 5);
                                    }
                                     break;
                                // Same steps for each category button, differing only in the key
                                // written to currentCategory.
                                case (int)eventCodes.BUTTON_DEFENSE:
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    currentCategory = "Defense";
                                    modMenu.buildCategory(screenHeight, currentCategory, categories[currentCategory], loadQueue);
                                    pageText = (modMenu.pageNumber + 1).ToString() + "/" + modMenu.pages.Count.ToString();
                                    try
                                    {
                                        pageTextOrigin = SCREEN_MANAGER.LCDFont.MeasureString(pageText) / 2;
                                    }
                                    catch
                                    {
                                        pageTextOrigin = new Vector2(10, 5);
                                    }
                                    break;
                                // No button is created with this code, and categories has no
                                // "Conduits" key, so this case would throw if it were ever
                                // reached.
                                case (int)eventCodes.BUTTON_CONDUITS:
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    currentCategory = "Conduits";
                                    modMenu.buildCategory(screenHeight, currentCategory, categories[currentCategory], loadQueue);
                                    pageText = (modMenu.pageNumber + 1).ToString() + "/" + modMenu.pages.Count.ToString();
                                    try
                                    {
                                        pageTextOrigin = SCREEN_MANAGER.LCDFont.MeasureString(pageText) / 2;
                                    }
                                    catch
                                    {
                                        pageTextOrigin = new Vector2(10, 5);
                                    }
                                    break;
                                case (int)eventCodes.BUTTON_STRUX:
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    currentCategory = "Structure";
                                    modMenu.buildCategory(screenHeight, currentCategory, categories[currentCategory], loadQueue);
                                    pageText = (modMenu.pageNumber + 1).ToString() + "/" + modMenu.pages.Count.ToString();
                                    try
                                    {
                                        pageTextOrigin = SCREEN_MANAGER.LCDFont.MeasureString(pageText) / 2;
                                    }
                                    catch
                                    {
                                        pageTextOrigin = new Vector2(10, 5);
                                    }
                                    break;
                                case (int)eventCodes.BUTTON_WEAPONS:
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    currentCategory = "Weapons";
                                    modMenu.buildCategory(screenHeight, currentCategory, categories[currentCategory], loadQueue);
                                    pageText = (modMenu.pageNumber + 1).ToString() + "/" + modMenu.pages.Count.ToString();
                                    try
                                    {
                                        pageTextOrigin = SCREEN_MANAGER.LCDFont.MeasureString(pageText) / 2;
                                    }
                                    catch
                                    {
                                        pageTextOrigin = new Vector2(10, 5);
                                    }
                                    break;
                                case (int)eventCodes.BUTTON_ENGINES:
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    currentCategory = "Engines";
                                    modMenu.buildCategory(screenHeight, currentCategory, categories[currentCategory], loadQueue);
                                    pageText = (modMenu.pageNumber + 1).ToString() + "/" + modMenu.pages.Count.ToString();
                                    try
                                    {
                                        pageTextOrigin = SCREEN_MANAGER.LCDFont.MeasureString(pageText) / 2;
                                    }
                                    catch
                                    {
                                        pageTextOrigin = new Vector2(10, 5);
                                    }
                                    break;
                                case (int)eventCodes.BUTTON_POWER:
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    currentCategory = "Power";
                                    modMenu.buildCategory(screenHeight, currentCategory, categories[currentCategory], loadQueue);
                                    pageText = (modMenu.pageNumber + 1).ToString() + "/" + modMenu.pages.Count.ToString();
                                    try
                                    {
                                        pageTextOrigin = SCREEN_MANAGER.LCDFont.MeasureString(pageText) / 2;
                                    }
                                    catch
                                    {
                                        pageTextOrigin = new Vector2(10, 5);
                                    }
                                    break;
                                case (int)eventCodes.BUTTON_ROOMS:
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    currentCategory = "Rooms";
                                    modMenu.buildCategory(screenHeight, currentCategory, categories[currentCategory], loadQueue);
                                    pageText = (modMenu.pageNumber + 1).ToString() + "/" + modMenu.pages.Count.ToString();
                                    try
                                    {
                                        pageTextOrigin = SCREEN_MANAGER.LCDFont.MeasureString(pageText) / 2;
                                    }
                                    catch
                                    {
                                        pageTextOrigin = new Vector2(10, 5);
                                    }
                                    break;
                                // The crew buttons play no sound and change only the label. The
                                // cost picks up the new count the next time setTiles runs.
                                case (int)eventCodes.BUTTON_PLUS:
                                    // Crew is kept between 0 and 128. The "/128" in the label
                                    // matches that upper limit.
                                    if (numCrew < 128)
                                    {
                                        numCrew++;
                                    }
                                    crewStat.amount = numCrew.ToString() + "/128";
                                    break;
                                // Crew never goes below 0.
                                case (int)eventCodes.BUTTON_MINUS:
                                    if (numCrew > 0)
                                    {
                                        numCrew--;
                                    }
                                    crewStat.amount = numCrew.ToString() + "/128";
                                    break;
                                case (int)eventCodes.BUTTON_SYMMETRY:
                                    // Same toggle as the Tab and X keys.
                                    symmetryMode.glow = !symmetryMode.glow;
                                    break;
                                // Turning the overlay off stops propagation. Its states are kept,
                                // so turning it back on continues from where it stopped.
                                case (int)eventCodes.BUTTON_OVERLAY:
                                    pOverlayToggle.glow = !pOverlayToggle.glow;
                                    break;
                                case (int)eventCodes.BUTTON_PREVIOUSPAGE:
                                    // Page changes may add selectors to loadQueue, like a category
                                    // switch.
                                    modMenu.prevPage(loadQueue);
                                    pageText = (modMenu.pageNumber + 1).ToString() + "/" + modMenu.pages.Count.ToString();
                                    try
                                    {
                                        pageTextOrigin = SCREEN_MANAGER.LCDFont.MeasureString(pageText) / 2;
                                    }
                                    catch
                                    {
                                        pageTextOrigin = new Vector2(10, 5);
                                    }
                                    break;
                                case (int)eventCodes.BUTTON_NEXTPAGE:
                                    modMenu.nextPage(loadQueue);
                                    pageText = (modMenu.pageNumber + 1).ToString() + "/" + modMenu.pages.Count.ToString();
                                    try
                                    {
                                        pageTextOrigin = SCREEN_MANAGER.LCDFont.MeasureString(pageText) / 2;
                                    }
                                    catch
                                    {
                                        pageTextOrigin = new Vector2(10, 5);
                                    }
                                    break;
                                case (int)eventCodes.BUTTON_CLEAR:
                                    // Snapshot first, so a single Ctrl+Z brings back the design as
                                    // it was before Clear.
                                    saveUndoStep();
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    // The undo snapshot is taken before this loop rewrites any
                                    // cell.
                                    for (int i = 0; i < design.Length; i++)
                                    {
                                        // Clear keeps the hull outline. Every filled cell becomes
                                        // the empty-hull colour, except cells of the special
                                        // shield colour, which become fully transparent, that is,
                                        // outside the hull.
                                        if (design[i].A > 0)
                                        {
                                            if (design[i].R == 10 && design[i].G == 116 && design[i].B == 255)
                                            {
                                                design[i].R = 0;
                                                design[i].G = 0;
                                                design[i].B = 0;
                                                design[i].A = 0;
                                            }
                                            else
                                            {
                                                design[i].R = 35;
                                                design[i].G = 100;
                                                design[i].B = 69;
                                            }
                                        }
                                    }
                                    // Zeroed before the rebuild. setTiles also resets it.
                                    integrity = 0;
                                    // metaData is emptied before rebuilding. annotate then
                                    // recreates mount menus only for mounts still in the design,
                                    // which after Clear means none.
                                    metaData.Clear();
                                    // prepareTiles must come before setTiles, as in Init, because
                                    // setTiles writes into existing tile entries.
                                    prepareTiles();
                                    setTiles();
                                    // Unlike Init, annotate runs after setTiles here, so setTiles
                                    // sees an empty metaData and adds no turret prices.
                                    annotate();
                                    redraw = true;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }

                //handle hovering
                ModSelector hoverMaybe = modMenu.hover(mouseRect) as ModSelector;
                if (hoverMaybe != null)
                {
                    // Hovering the palette counts as UI, so a click there never paints the grid
                    // beneath it.
                    buttonClick = true;
                }
                if (SCREEN_MANAGER.toolTip != null)
                {
                    // Set after any hover handler has run, so a fresh tooltip follows the cursor.
                    SCREEN_MANAGER.toolTip.position = mousePos;
                }

                if (newMouse.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed)
                {
                    //handle clicking this
                    if (!buttonClick)
                    {
                        // Clicking inside a mount's region opens its turret dropdown. If regions
                        // overlap, the last matching node wins, because each match overwrites
                        // activeMenu.
                        foreach (MetaNode node in metaData)
                        {
                            if (mouseRect.Intersects(node.region))
                            {
                                if (node.type == MetaNodeType.MountMenu)
                                {
                                    MountMenu mount = node as MountMenu;
                                    activeMenu = mount.getMenu();
                                    menuCallback = mount;
                                }
                            }
                        }
                    }

                    //check special brushes
                    if (hoverMaybe != null)
                    {
                        // Clicking the selected palette entry again deselects it and leaves an
                        // empty brush.
                        if (hoverMaybe == selected)
                        {
                            // Clearing selected also stops Update from lighting it.
                            selected = null;
                            brushColor = Color.Transparent;
                            rotations = null;
                        }
                        else
                        {
                            // The palette entry's colour becomes the brush. brushMod follows from
                            // it later this frame.
                            brushColor = hoverMaybe.color;
                            selected = hoverMaybe;
                            // A new brush always starts at rotation slot 0, the only orientation
                            // listed in the menu.
                            currentRot = 0;
                            // The clicked colour is the key of its rotation group. Without a
                            // group, rotation keys and the wheel do nothing.
                            if (TILEBAG.rotationGroups.ContainsKey(brushColor))
                            {
                                rotations = TILEBAG.rotationGroups[brushColor];
                            }
                            else
                            {
                                rotations = null;
                            }
                        }
                    }
                }

                

                 //Smooth Camera
                 if (newState.IsKeyDown(Keys.D))
                 {
                    // Camera speed is 1600 pixels per second, rounded to whole pixels so tiles
                    // stay on pixel boundaries. At 60 fps that is about 27 pixels per frame.
                    cameraPos.X += (float)Math.Round(1600 * elapsed);
                 }
                 // WASD and the arrow keys move the same camera, so holding D and Right together
                 // doubles the speed.
                 if (newState.IsKeyDown(Keys.A))
                 {
                    cameraPos.X -= (float)Math.Round(1600 * elapsed);
                 }
                 if (newState.IsKeyDown(Keys.S))
                 {
                    cameraPos.Y += (float)Math.Round(1600 * elapsed);
                 }
                 if (newState.IsKeyDown(Keys.W))
                 {
                    cameraPos.Y -= (float)Math.Round(1600 * elapsed);
                 }

                //arrow key camera
                 if (newState.IsKeyDown(Keys.Right))
                 {
                     // Arrow keys repeat the WASD movement exactly.
                     cameraPos.X += (float)Math.Round(1600 * elapsed);
                 }
                 if (newState.IsKeyDown(Keys.Left))
                 {
                     cameraPos.X -= (float)Math.Round(1600 * elapsed);
                 }
                 if (newState.IsKeyDown(Keys.Down))
                 {
                     cameraPos.Y += (float)Math.Round(1600 * elapsed);
                 }
                 if (newState.IsKeyDown(Keys.Up))
                 {
                     cameraPos.Y -= (float)Math.Round(1600 * elapsed);
                 }


                //handle undo
                 if(newState.IsKeyUp(Keys.Z) && oldState.IsKeyDown(Keys.Z))
                 {
                     // Undo fires when Z is released while Ctrl is still held. Releasing Ctrl
                     // first does nothing.
                     if (newState.IsKeyDown(Keys.RightControl) || newState.IsKeyDown(Keys.LeftControl))
                     {
                         undo();
                     }
                 }

                //let's SERIOUSLY figure out draw boundaries now
                drawXStart = (int)((cameraPos.X / 16)) - 2;
                // Example for rows: cameraPos.Y = 160 gives 10 - 2 = 8 as the first row and 8 +
                // screenYSize as the end. Both are then clamped to 0..designHeight, so a camera
                // above the grid starts at row 0.
                drawYStart = (int)((cameraPos.Y / 16)) - 2;
                drawXEnd = drawXStart + screenXSize;
                drawYEnd = drawYStart + screenYSize;
                // Clamping keeps Draw's indices inside tiles and powerOverlay.
                if (drawXStart < 0)
                {
                    drawXStart = 0;
                }
                if (drawYStart < 0)
                {
                    drawYStart = 0;
                }
                if (drawXEnd > designWidth)
                {
                    drawXEnd = designWidth;
                }
                if (drawYEnd > designHeight)
                {
                    drawYEnd = designHeight;
                }

                // Each scroll notch rotates the brush by one step. A large scroll in a single
                // frame still rotates only once.
                if (newMouse.ScrollWheelValue > oldMouse.ScrollWheelValue)
                {
                    // Up-scroll steps forward through the rotation group and down-scroll steps
                    // back.
                    nextRotation();
                }
                if (newMouse.ScrollWheelValue < oldMouse.ScrollWheelValue)
                {
                    prevRotation();
                }
            

                // Tab and X both toggle mirror mode on release, like the Mirror button.
                if (oldState.IsKeyDown(Keys.Tab) && !newState.IsKeyDown(Keys.Tab))
                {
                    symmetryMode.glow = !symmetryMode.glow;
                }
                if (oldState.IsKeyDown(Keys.X) && !newState.IsKeyDown(Keys.X))
                {
                    symmetryMode.glow = !symmetryMode.glow;
                }
                // E and Q step the rotation on release, like the scroll wheel.
                if (oldState.IsKeyDown(Keys.E) && !newState.IsKeyDown(Keys.E))
                {
                    nextRotation();
                }
                if (oldState.IsKeyDown(Keys.Q) && !newState.IsKeyDown(Keys.Q))
                {
                    prevRotation();
                }

                // Reset here, then set again by the bounds check further down.
                outOfBounds = false;
                // The -1 on Y matches the 16-pixel downward offset used when drawing tiles, so the
                // cell under the cursor is the one drawn there.
                int gridX = (int)((newMouse.X + cameraPos.X) / 16);
                // Example: cursor Y 40 with cameraPos.Y 0 gives 40 / 16 = 2, minus 1 is row 1, the
                // row Draw shows at pixels 32 to 48.
                int gridY = (int)((newMouse.Y + cameraPos.Y) / 16) - 1;
                // A transparent brush is expected to return null here. The null checks later in
                // this method depend on that.
                brushMod = TILEBAG.getModule(brushColor);
                // The mirror colour and module are refreshed only in mirror mode. Otherwise they
                // keep their last values.
                if (symmetryMode.glow)
                {
                    findMirrorRotation();
                    mirrorMod = TILEBAG.getModule(mirrorColor);
                }
                // mouseIndex is -1 off the grid. Draw then finds no cell for the brush preview.
                if (gridX < designWidth && gridY < designHeight && gridY >= 0 && gridX >= 0)
                {
                    mouseIndex = gridX + gridY * designWidth;
                }
                else
                {
                    mouseIndex = -1;
                }

                //determine if we can place where we're pointing
                canPlace = testPlacement(brushMod, gridX, gridY);



                //calculate alt position for place
                altIndex = -1;
                // altIndex stays -1 unless mirror mode finds an in-grid mirrored anchor. Draw uses
                // -1 to mean no mirror preview.
                if (symmetryMode.glow)
                {
                    // altX is -1 when the brush straddles the mirror line. With no brush or mirror
                    // module, it is gridX.
                    altX = findAltPlaceX(brushMod, mirrorMod, gridX, gridY, reflectionPoint);
                    if (altX != -1)
                    {
                        // The mirrored anchor is tested with the mirror module, whose footprint
                        // may differ from the brush's.
                        altPlace = testPlacement(mirrorMod, altX, gridY);
                        // altIndex is set only for an in-grid anchor, so an off-grid mirror shows
                        // no preview.
                        if (altX < designWidth && gridY < designHeight && gridY >= 0 && altX >= 0)
                        {
                            altIndex = altX + gridY * designWidth;
                        }
                    }
                    else
                    {
                        altPlace = false;
                    }
                }
                else
                {
                    altPlace = false;
                }

                // The same bounds test as for mouseIndex. It is repeated here so it overrides the
                // placement result.
                if (gridX < designWidth && gridY < designHeight && gridY >= 0 && gridX >= 0)
                {
                    outOfBounds = false;
                }
                else
                {
                    // Out of bounds overrides any earlier placement result.
                    canPlace = false;
                    outOfBounds = true;
                }

                // Brush type 1 is the single-tile drawn conduit, which paints a trail instead of
                // stamping one module.
                if (brushMod != null)
                {
                    // The draw conduit is the only brush type that paints a trail, which makes
                    // currentBrush 1.
                    if (brushMod.type == ModuleType.conduit && brushMod.tiles.Length == 1)
                    {
                        currentBrush = 1;
                    }
                    else
                    {
                        currentBrush = 0;
                    }
                }
                else
                {
                    currentBrush = 0;
                }

                // Held, not released: placement runs on every frame the button is down, and the
                // undo throttle merges the frames into one step.
                if (newMouse.LeftButton == ButtonState.Pressed && !buttonClick)
                {
                    // Conduit drawing works only while the Power category is open. In other
                    // categories the conduit brush stamps like any other module.
                    if (currentCategory == "Power" && currentBrush == 1)
                    {
                        // The conduit painters receive canPlace even when it is false, because
                        // they can also join conduits that are already there.
                        placeConduits(canPlace, gridX, gridY);
                        if (symmetryMode.glow)
                        {
                            // The mirrored stroke uses altPlace and its own trail state.
                            placeConduits2(altPlace, altX, gridY);
                        }
                    }
                    else
                    {
                        // A normal brush stamps only where testPlacement allowed it.
                        if (canPlace)
                        {
                            placeModTiles(brushColor, brushMod, gridX, gridY);
                            if (altPlace)
                            {
                                // The mirror copy is stamped only if its own test passed.
                                placeModTiles(mirrorColor, mirrorMod, altX, gridY);
                            }
                        }
                    }
                }
                else 
                {
                    // Releasing the left button ends both conduit trails, so the next press starts
                    // a new line with no link to the old one.
                    finishConduits();
                }
                // Right-click deletes while held, frame by frame, with the same undo throttling as
                // placing.
                if (newMouse.RightButton == ButtonState.Pressed && !buttonClick && gridX < designWidth && gridY < designHeight && !outOfBounds)
                {
                    // Shift+right-click deletes whatever lies under each cell of the brush's
                    // footprint, not just the module under the cursor.
                    if ((newState.IsKeyDown(Keys.LeftShift) || newState.IsKeyDown(Keys.RightShift)) && brushMod != null)
                    {
                        // Shift-delete uses the brush footprint as an eraser shape anchored at the
                        // cursor.
                        antiPlaceModTiles(brushMod, gridX, gridY);
                        if (symmetryMode.glow)
                        {
                            // The mirrored eraser uses the mirror module anchored at altX.
                            antiPlaceModTiles(mirrorMod, altX, gridY);
                        }
                    }
                    else
                    {

                        // Plain right-click removes the whole module that covers the clicked cell.
                        deleteModTiles(gridX, gridY);
                        if (symmetryMode.glow)
                        {
                            // For deletion, the mirror is found cell by cell with findMirrorIndex,
                            // not with the footprint-aware findAltPlaceX.
                            int altIndexZ = findMirrorIndex(gridX, reflectionPoint);
                            // A negative mirrored column passes this test. deleteModTiles then
                            // rejects it only if the flat index falls outside the grid.
                            if (altIndexZ < designWidth && gridY < designHeight && !outOfBounds)
                            {
                                deleteModTiles(altIndexZ, gridY);
                            }
                        }
                    }
                }

                if (gridX < designWidth && gridY < designHeight && gridY >= 0 && gridX >= 0)
                {
                    mouseIndex = gridX + gridY * designWidth;
                }
                else
                {
                    mouseIndex = -1;
                }
            }


            // Any activity resets the idle timer. After 1 second with no input, inertia is
            // recalculated once, so this costly full scan does not run every frame.
            if (buttonClick || newState.GetPressedKeys().Length != 0 || SCREEN_MANAGER.toolTip != null || 
                newMouse.LeftButton == ButtonState.Pressed || newMouse.RightButton == ButtonState.Pressed)
            {
                // Any key, button, hover, tooltip or mouse press counts as activity.
                noInput = 0;
            }
            else if (noInput > 1)
            {
                // Runs once per idle second, then the timer starts again.
                calculateInertia();
                noInput = 0;
            }
            // Cleared so next frame's UI test starts fresh.
            buttonClick = false;
            // Stored last, so every edge check above compares this frame with the previous one.
            oldState = newState;
            oldMouse = newMouse;
        }

        /// <summary>
        /// Steps to the next non-empty slot, wrapping around. The group must contain at least one
        /// non-transparent colour, or the while loop never ends.
        /// </summary>
        private void nextRotation()
        {
            // Without a rotation group the brush keeps its colour.
            if (rotations == null)
            {
                return;
            }
            // Advance first, then skip empty slots. The brush always moves at least one slot if
            // another filled slot exists.
            currentRot++;
            if (currentRot >= rotations.Length)
            {
                currentRot = 0;
            }
            while (rotations[currentRot] == Color.Transparent)
            {
                currentRot++;
                if (currentRot >= rotations.Length)
                {
                    currentRot = 0;
                }
            }
            // The brush colour becomes the new slot's colour. findMirrorRotation uses currentRot
            // to pick the mirror slot.
            brushColor = rotations[currentRot];
        }
        /// <summary>
        /// Mirror of nextRotation, stepping backward and wrapping to the last slot. The same
        /// condition of at least one filled slot applies.
        /// </summary>
        private void prevRotation()
        {
            if (rotations == null)
            {
                return;
            }

            currentRot--;
            if (currentRot < 0)
            {
                // Wraps to the last slot of the group.
                currentRot = rotations.Length - 1;
            }
            while (rotations[currentRot] == Color.Transparent)
            {
                currentRot--;
                if (currentRot < 0)
                {
                    currentRot = rotations.Length - 1;
                }
            }
            brushColor = rotations[currentRot];
            
        }

        /// <summary>
        /// Big ole conduit placer.
        /// </summary>
        /// <param name="canplace"></param>
        /// <param name="gridX"></param>
        /// <param name="gridY"></param>
        private void placeConduits(bool canplace, int gridX, int gridY)
        {
            // A conduit stroke remembers the last three cells it visited. Each new cell rewrites
            // the conduit variant of the previous cell so the line joins up. Returning early on
            // the same cell keeps a held mouse from re-processing it every frame.
            Point currentPoint = new Point(gridX, gridY);
            //bail out early if we already tried this point
            if (current == currentPoint)
            {
                // The same cell can come round again on later frames while the mouse is held
                // still, so this keeps the trail from shifting in place.
                return;
            }
            // An off-grid cell leaves the trail unchanged, so the stroke continues from its last
            // cell inside the grid.
            if (gridX < 0 || gridY < 0 || gridX >= designWidth || gridY >= designHeight)
            {
                return;
            }

            //pusheth
            saveUndoStep();
            // History moves one step: the point two cells back is dropped.
            twoBehind = oneBehind;
            oneBehind = current;
            current = currentPoint;

            // Example dragging right over empty cells (5,3), (6,3), (7,3): the first gets G 4. The
            // second gives (5,3) a right link and lays G 6 at (6,3). The third rebuilds (6,3) with
            // left and right links and lays G 6 at (7,3).
            switch (trailLen)
            {
                // First cell of a stroke: lay the starting piece (G 4) if the cell is free.
                // freshConduit records whether this stroke placed the cell or joined an existing
                // conduit.
                case 0:
                    // canplace false means the cell is occupied. The stroke then starts as a join
                    // and leaves the cell untouched.
                    if (canplace)
                    {
                        placeModTiles(new Color(144, 4, 22), gridX, gridY);
                        freshConduit = true;
                    }
                    else
                    {
                        freshConduit = false;
                    }
                    break;
                // Second cell: the previous cell gains a link toward the new one. The new cell
                // gets a straight piece, or, if it already holds a conduit, gains a link back.
                case 1:
                    //Determine both the last one and the current one
                    //(oneBehind first)
                    Module prev1 = TILEBAG.getModule(design[oneBehind.X + (oneBehind.Y * designWidth)]);
                    // Same column: the previous cell is directly above or below.
                    if (oneBehind.X == current.X)
                    {
                        //previous one is north of us
                        if (oneBehind.Y == current.Y - 1)
                        {
                            //fix the last placed one
                            if (prev1 != null)
                            {
                                if (prev1.type == ModuleType.conduit && prev1.tiles.Length == 1)
                                {
                                    // The previous cell keeps its other links and gains a downward
                                    // link toward the new cell beneath it.
                                    Color newColor = smartPickConduit(prev1.tiles[0].connectLeft, prev1.tiles[0].connectRight, prev1.tiles[0].connectUp, true);
                                    placeModTiles(newColor, oneBehind.X, oneBehind.Y);
                                }
                            }

                            if (canplace)
                            {
                                // A newly placed cell gets the plain vertical piece (G 5). The
                                // next step rewrites it once the direction of the following cell
                                // is known.
                                placeModTiles(new Color(144, 5, 22), gridX, gridY);
                                freshConduit = true;
                            }
                            else
                            {
                                //fix current one.
                                Module curr = TILEBAG.getModule(design[gridX + (gridY * designWidth)]);
                                // Only single-tile conduits are rewritten. Any other module in the
                                // way is left alone and the stroke passes over it.
                                if (curr != null)
                                {
                                    if (curr.type == ModuleType.conduit && curr.tiles.Count() == 1)
                                    {
                                        // The existing conduit gains an upward link back to the
                                        // previous cell. freshConduit goes false, so the next step
                                        // treats this cell as joined.
                                        Color newC = smartPickConduit(curr.tiles[0].connectLeft, curr.tiles[0].connectRight, true, curr.tiles[0].connectDown);
                                        placeModTiles(newC, gridX, gridY);
                                        freshConduit = false;
                                    }
                                }
                            }
                        }
                        // Previous cell directly below: it gains an up link and the new cell links
                        // down.
                        if (oneBehind.Y == current.Y + 1)
                        {
                            //fix the last placed one
                            if (prev1 != null)
                            {
                                if (prev1.type == ModuleType.conduit && prev1.tiles.Count() == 1)
                                {
                                    // Up link for the previous cell, keeping its left, right and
                                    // down links.
                                    Color newColor = smartPickConduit(prev1.tiles[0].connectLeft, prev1.tiles[0].connectRight, true, prev1.tiles[0].connectDown);
                                    placeModTiles(newColor, oneBehind.X, oneBehind.Y);
                                }
                            }

                            if (canplace)
                            {
                                placeModTiles(new Color(144, 5, 22), gridX, gridY);
                                freshConduit = true;
                            }
                            else
                            {
                                //fix current one.
                                Module curr = TILEBAG.getModule(design[gridX + (gridY * designWidth)]);
                                if (curr != null)
                                {
                                    if (curr.type == ModuleType.conduit && curr.tiles.Count() == 1)
                                    {
                                        // The existing conduit here gains a down link toward the
                                        // previous cell.
                                        Color newC = smartPickConduit(curr.tiles[0].connectLeft, curr.tiles[0].connectRight, curr.tiles[0].connectUp, true);
                                        placeModTiles(newC, gridX, gridY);
                                        freshConduit = false;
                                    }
                                }
                            }
                        }
                    }
                    // A diagonal jump between frames matches no branch, so nothing is placed or
                    // linked. The trail history still moves forward.
                    if (oneBehind.Y == current.Y)
                    {
                        // Previous cell directly to the left: it gains a right link and the new
                        // cell links left.
                        if (oneBehind.X == current.X - 1)
                        {
                            //fix the last placed one
                            if (prev1 != null)
                            {
                                if (prev1.type == ModuleType.conduit && prev1.tiles.Count() == 1)
                                {
                                    Color newColor = smartPickConduit(prev1.tiles[0].connectLeft, true, prev1.tiles[0].connectUp, prev1.tiles[0].connectDown);
                                    placeModTiles(newColor, oneBehind.X, oneBehind.Y);
                                }
                            }
                            if (canplace)
                            {
                                // A newly laid cell after a horizontal step gets G 6. Later steps
                                // rewrite it once the following direction is known.
                                placeModTiles(new Color(144, 6, 22), gridX, gridY);
                                freshConduit = true;
                            }
                            else
                            {
                                //fix current one.
                                Module curr = TILEBAG.getModule(design[gridX + (gridY * designWidth)]);
                                if (curr != null)
                                {
                                    if (curr.type == ModuleType.conduit && curr.tiles.Count() == 1)
                                    {
                                        // The existing conduit here gains a left link toward the
                                        // previous cell.
                                        Color newC = smartPickConduit(true, curr.tiles[0].connectRight, curr.tiles[0].connectUp, curr.tiles[0].connectDown);
                                        placeModTiles(newC, gridX, gridY);
                                        freshConduit = false;
                                    }
                                }
                            }
                        }
                        // Previous cell directly to the right: it gains a left link and the new
                        // cell links right.
                        if (oneBehind.X == current.X + 1)
                        {
                            //fix the last placed one
                            if (prev1 != null)
                            {
                                if (prev1.type == ModuleType.conduit && prev1.tiles.Count() == 1)
                                {
                                    Color newColor = smartPickConduit(true, prev1.tiles[0].connectRight, prev1.tiles[0].connectUp, prev1.tiles[0].connectDown);
                                    placeModTiles(newColor, oneBehind.X, oneBehind.Y);
                                }
                            }
                            //add new one
                            if (canplace)
                            {
                                placeModTiles(new Color(144, 6, 22), gridX, gridY);
                                freshConduit = true;
                            }
                            else
                            {
                                //fix current one.
                                Module curr = TILEBAG.getModule(design[gridX + (gridY * designWidth)]);
                                if (curr != null)
                                {
                                    if (curr.type == ModuleType.conduit && curr.tiles.Count() == 1)
                                    {
                                        // The existing conduit here gains a right link toward the
                                        // previous cell.
                                        Color newC = smartPickConduit(curr.tiles[0].connectLeft, true, curr.tiles[0].connectUp, curr.tiles[0].connectDown);
                                        placeModTiles(newC, gridX, gridY);
                                        freshConduit = false;
                                    }
                                }
                            }
                        }
                    }
                    break;
                // Third and later cells. How the previous cell is rewritten depends on whether
                // this stroke laid it or joined it.
                case 2:
                    //check the first;
                    //if fresh, we need to fix only the brush on oneBehind as well as current
                    if (!freshConduit)
                    {
                        // The previous cell was joined, so it is treated as in case 1: its
                        // existing links are kept and one link toward the new cell is added.
                        Module prev2 = TILEBAG.getModule(design[oneBehind.X + (oneBehind.Y * designWidth)]);
                        if (oneBehind.X == current.X)
                        {
                            if (oneBehind.Y == current.Y - 1)
                            {
                                if (prev2 != null)
                                {
                                    if (prev2.type == ModuleType.conduit && prev2.tiles.Count() == 1)
                                    {
                                        // Same pattern as case 1: existing left, right and up
                                        // links kept, with a down link added.
                                        Color newColor = smartPickConduit(prev2.tiles[0].connectLeft, prev2.tiles[0].connectRight, prev2.tiles[0].connectUp, true);
                                        placeModTiles(newColor, oneBehind.X, oneBehind.Y);
                                    }
                                }

                                if (canplace)
                                {
                                    // A fresh cell is laid as a straight piece and is reshaped on
                                    // the next step.
                                    placeModTiles(new Color(144, 5, 22), gridX, gridY);
                                    freshConduit = true;
                                }
                                else
                                {
                                    //fix current one.
                                    Module curr = TILEBAG.getModule(design[gridX + (gridY * designWidth)]);
                                    if (curr != null)
                                    {
                                        if (curr.type == ModuleType.conduit && curr.tiles.Count() == 1)
                                        {
                                            Color newC = smartPickConduit(curr.tiles[0].connectLeft, curr.tiles[0].connectRight, true, curr.tiles[0].connectDown);
                                            placeModTiles(newC, gridX, gridY);
                                            freshConduit = false;
                                        }
                                    }
                                }
                            }
                            if (oneBehind.Y == current.Y + 1)
                            {
                                if (prev2 != null)
                                {
                                    if (prev2.type == ModuleType.conduit && prev2.tiles.Count() == 1)
                                    {
                                        // Up link added to a joined previous cell, its other links
                                        // kept.
                                        Color newColor = smartPickConduit(prev2.tiles[0].connectLeft, prev2.tiles[0].connectRight, true, prev2.tiles[0].connectDown);
                                        placeModTiles(newColor, oneBehind.X, oneBehind.Y);
                                    }
                                }

                                if (canplace)
                                {
                                    placeModTiles(new Color(144, 5, 22), gridX, gridY);
                                    freshConduit = true;
                                }
                                else
                                {
                                    //fix current one.
                                    Module curr = TILEBAG.getModule(design[gridX + (gridY * designWidth)]);
                                    if (curr != null)
                                    {
                                        if (curr.type == ModuleType.conduit && curr.tiles.Count() == 1)
                                        {
                                            Color newC = smartPickConduit(curr.tiles[0].connectLeft, curr.tiles[0].connectRight, curr.tiles[0].connectUp, true);
                                            placeModTiles(newC, gridX, gridY);
                                            freshConduit = false;
                                        }
                                    }
                                }
                            }
                        }
                        if (oneBehind.Y == current.Y)
                        {
                            if (oneBehind.X == current.X - 1)
                            {
                                if (prev2 != null)
                                {
                                    if (prev2.type == ModuleType.conduit && prev2.tiles.Count() == 1)
                                    {
                                        // Right link added to a joined previous cell.
                                        Color newColor = smartPickConduit(prev2.tiles[0].connectLeft, true, prev2.tiles[0].connectUp, prev2.tiles[0].connectDown);
                                        placeModTiles(newColor, oneBehind.X, oneBehind.Y);
                                    }
                                }
                                if (canplace)
                                {
                                    placeModTiles(new Color(144, 6, 22), gridX, gridY);
                                    freshConduit = true;
                                }
                                else
                                {
                                    //fix current one.
                                    Module curr = TILEBAG.getModule(design[gridX + (gridY * designWidth)]);
                                    if (curr != null)
                                    {
                                        if (curr.type == ModuleType.conduit && curr.tiles.Count() == 1)
                                        {
                                            Color newC = smartPickConduit(true, curr.tiles[0].connectRight, curr.tiles[0].connectUp, curr.tiles[0].connectDown);
                                            placeModTiles(newC, gridX, gridY);
                                            freshConduit = false;
                                        }
                                    }
                                }
                            }
                            if (oneBehind.X == current.X + 1)
                            {
                                if (prev2 != null)
                                {
                                    if (prev2.type == ModuleType.conduit && prev2.tiles.Count() == 1)
                                    {
                                        // Left link added to a joined previous cell.
                                        Color newColor = smartPickConduit(true, prev2.tiles[0].connectRight, prev2.tiles[0].connectUp, prev2.tiles[0].connectDown);
                                        placeModTiles(newColor, oneBehind.X, oneBehind.Y);
                                    }
                                }
                                //add new one
                                if (canplace)
                                {
                                    placeModTiles(new Color(144, 6, 22), gridX, gridY);
                                    freshConduit = true;
                                }
                                else
                                {
                                    //fix current one.
                                    Module curr = TILEBAG.getModule(design[gridX + (gridY * designWidth)]);
                                    if (curr != null)//ugly, but works
                                    {
                                        if (curr.type == ModuleType.conduit && curr.tiles.Count() == 1)
                                        {
                                            Color newC = smartPickConduit(curr.tiles[0].connectLeft, true, curr.tiles[0].connectUp, curr.tiles[0].connectDown);
                                            placeModTiles(newC, gridX, gridY);
                                            freshConduit = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //this gets complicated really fast
                        //basically, we need to effectively join the
                        //oneBehind to the current, and fix two and not one

                        //This means we need a way to figure out a sort of
                        //lefts and ups for each thing BEFORE we assign
                        //them. Basically, we need to count things down
                        //again first

                        //count down
                        bool currnew_right = false;
                        // Only one of the four flags becomes true, the one matching the direction
                        // from the previous cell.
                        bool currnew_left = false;
                        bool currnew_down = false;
                        bool currnew_up = false;

                        // The new cell is laid or joined exactly as in case 1. The only difference
                        // is that the direction is recorded for rebuilding the previous cell.
                        if (oneBehind.X == current.X)
                        {
                            if (oneBehind.Y == current.Y - 1)
                            {
                                // The flags are named from the new cell's side: currnew_up means
                                // the new cell links up to the previous one. They are swapped into
                                // the opposite slot when the previous cell is rebuilt below.
                                currnew_up = true;
                                if (canplace)
                                {
                                    placeModTiles(new Color(144, 5, 22), gridX, gridY);
                                    freshConduit = true;
                                }
                                else
                                {
                                    //fix current one.
                                    Module curr = TILEBAG.getModule(design[gridX + (gridY * designWidth)]);
                                    if (curr != null)
                                    {
                                        if (curr.type == ModuleType.conduit && curr.tiles.Count() == 1)
                                        {
                                            Color newC = smartPickConduit(curr.tiles[0].connectLeft, curr.tiles[0].connectRight, true, curr.tiles[0].connectDown);
                                            placeModTiles(newC, gridX, gridY);
                                            freshConduit = false;
                                        }
                                    }
                                }
                            }
                            if (oneBehind.Y == current.Y + 1)
                            {
                                // Previous cell below the new one, so the new cell links down.
                                currnew_down = true;
                                if (canplace)
                                {
                                    placeModTiles(new Color(144, 5, 22), gridX, gridY);
                                    freshConduit = true;
                                }
                                else
                                {
                                    //fix current one.
                                    Module curr = TILEBAG.getModule(design[gridX + (gridY * designWidth)]);
                                    if (curr != null)
                                    {
                                        if (curr.type == ModuleType.conduit && curr.tiles.Count() == 1)
                                        {
                                            Color newC = smartPickConduit(curr.tiles[0].connectLeft, curr.tiles[0].connectRight, curr.tiles[0].connectUp, true);
                                            placeModTiles(newC, gridX, gridY);
                                            freshConduit = false;
                                        }
                                    }
                                }
                            }
                        }
                        if (oneBehind.Y == current.Y)
                        {
                            if (oneBehind.X == current.X - 1)
                            {
                                // Previous cell to the left, so the new cell links left.
                                currnew_left = true;
                                if (canplace)
                                {
                                    placeModTiles(new Color(144, 6, 22), gridX, gridY);
                                    freshConduit = true;
                                }
                                else
                                {
                                    //fix current one.
                                    Module curr = TILEBAG.getModule(design[gridX + (gridY * designWidth)]);
                                    if (curr != null)
                                    {
                                        if (curr.type == ModuleType.conduit && curr.tiles.Count() == 1)
                                        {
                                            Color newC = smartPickConduit(true, curr.tiles[0].connectRight, curr.tiles[0].connectUp, curr.tiles[0].connectDown);
                                            placeModTiles(newC, gridX, gridY);
                                            freshConduit = false;
                                        }
                                    }
                                }
                            }
                            if (oneBehind.X == current.X + 1)
                            {
                                // Previous cell to the right, so the new cell links right.
                                currnew_right = true;
                                if (canplace)
                                {
                                    placeModTiles(new Color(144, 6, 22), gridX, gridY);
                                    freshConduit = true;
                                }
                                else
                                {
                                    //fix current one.
                                    Module curr = TILEBAG.getModule(design[gridX + (gridY * designWidth)]);
                                    if (curr != null)
                                    {
                                        if (curr.type == ModuleType.conduit && curr.tiles.Count() == 1)
                                        {
                                            Color newC = smartPickConduit(curr.tiles[0].connectLeft, true, curr.tiles[0].connectUp, curr.tiles[0].connectDown);
                                            placeModTiles(newC, gridX, gridY);
                                            freshConduit = false;
                                        }
                                    }
                                }
                            }
                        }
                        //fix the one behind
                        Module prev2 = TILEBAG.getModule(design[oneBehind.X + (oneBehind.Y * designWidth)]);
                        // The previous cell was laid by this stroke, so it is rebuilt with two
                        // links only: one toward twoBehind and one toward the new cell. If
                        // twoBehind is not a direct neighbour, no branch matches and the cell
                        // keeps its piece.
                        if (prev2 != null)
                        {
                            if (prev2.type == ModuleType.conduit && prev2.tiles.Count() == 1)
                            {
                                if (twoBehind.X == oneBehind.X)
                                {
                                    if (twoBehind.Y == oneBehind.Y - 1)
                                    {
                                        // twoBehind is above oneBehind, so oneBehind links up. Its
                                        // other link points toward current: currnew_right means
                                        // current is to its left, hence it is passed as the left
                                        // flag.
                                        Color newColor = smartPickConduit(currnew_right, currnew_left, true, currnew_up);
                                        placeModTiles(newColor, oneBehind.X, oneBehind.Y);
                                    }
                                    if (twoBehind.Y == oneBehind.Y + 1)
                                    {
                                        // twoBehind below, so the previous cell links down toward
                                        // it and toward the new cell.
                                        Color newColor = smartPickConduit(currnew_right, currnew_left, currnew_down, true);
                                        placeModTiles(newColor, oneBehind.X, oneBehind.Y);
                                    }
                                }
                                if (twoBehind.Y == oneBehind.Y)
                                {
                                    if (twoBehind.X == oneBehind.X - 1)
                                    {
                                        // twoBehind to the left, so the previous cell links left.
                                        // Example: a straight run to the right gives left plus
                                        // currnew_left, a horizontal piece.
                                        Color newColor = smartPickConduit(true, currnew_left, currnew_down, currnew_up);
                                        placeModTiles(newColor, oneBehind.X, oneBehind.Y);
                                    }
                                    if (twoBehind.X == oneBehind.X + 1)
                                    {
                                        // twoBehind to the right, so the previous cell links right
                                        // plus toward the new cell.
                                        Color newColor = smartPickConduit(currnew_right, true, currnew_down, currnew_up);
                                        placeModTiles(newColor, oneBehind.X, oneBehind.Y);
                                    }
                                }
                            }
                        }
                    }
                    break;
            }
            // trailLen saturates at 2. From then on every new cell uses the three-point join
            // logic.
            if (trailLen < 2)
            {
                // Counts the cells of this stroke, capped at 2. finishConduits sets it back to 0
                // when the button is released.
                trailLen++;
            }
        }

        /// <summary>
        /// Mirror-side twin of placeConduits with its own trail state, so the reflected line is
        /// joined independently of the main one.
        /// </summary>
        private void placeConduits2(bool canplace, int gridX, int gridY)
        {
            Point currentPoint = new Point(gridX, gridY);
            //bail out early if we already tried this point
            if (current2 == currentPoint)
            {
                return;
            }
            // altX is -1 when the brush straddles the mirror line, and this check turns that case
            // into a no-op for the mirrored stroke.
            if (gridX < 0 || gridY < 0 || gridX >= designWidth || gridY >= designHeight)
            {
                return;
            }

            //initial reflections
            saveUndoStep();
            // When placeConduits has already taken a snapshot this frame, the saveUndoStep call
            // just above is blocked by the same flag, so both strokes fall into one undo step.
            twoBehind2 = oneBehind2;
            oneBehind2 = current2;
            current2 = currentPoint;

            // The branches match placeConduits case for case, using the mirrored trail fields and
            // freshConduit2.
            switch (trailLen2)
            {
                case 0:
                    if (canplace)
                    {
                        // The mirrored stroke starts with the same G 4 starting piece.
                        placeModTiles(new Color(144, 4, 22), gridX, gridY);
                        freshConduit2 = true;
                    }
                    else
                    {
                        freshConduit2 = false;
                    }
                    break;
                case 1:
                    //Determine both the last one and the current one
                    //(oneBehind first)
                    Module prev1 = TILEBAG.getModule(design[oneBehind2.X + (oneBehind2.Y * designWidth)]);
                    // Same column: the previous mirrored cell is directly above or below.
                    if (oneBehind2.X == current2.X)
                    {
                        //previous one is north of us
                        if (oneBehind2.Y == current2.Y - 1)
                        {
                            //fix the last placed one
                            if (prev1 != null)
                            {
                                if (prev1.type == ModuleType.conduit && prev1.tiles.Length == 1)
                                {
                                    Color newColor = smartPickConduit(prev1.tiles[0].connectLeft, prev1.tiles[0].connectRight, prev1.tiles[0].connectUp, true);
                                    placeModTiles(newColor, oneBehind2.X, oneBehind2.Y);
                                }
                            }

                            if (canplace)
                            {
                                placeModTiles(new Color(144, 5, 22), gridX, gridY);
                                freshConduit2 = true;
                            }
                            else
                            {
                                //fix current one.
                                Module curr = TILEBAG.getModule(design[gridX + (gridY * designWidth)]);
                                if (curr != null)
                                {
                                    if (curr.type == ModuleType.conduit && curr.tiles.Count() == 1)
                                    {
                                        Color newC = smartPickConduit(curr.tiles[0].connectLeft, curr.tiles[0].connectRight, true, curr.tiles[0].connectDown);
                                        placeModTiles(newC, gridX, gridY);
                                        freshConduit2 = false;
                                    }
                                }
                            }
                        }
                        if (oneBehind2.Y == current2.Y + 1)
                        {
                            //fix the last placed one
                            if (prev1 != null)
                            {
                                if (prev1.type == ModuleType.conduit && prev1.tiles.Count() == 1)
                                {
                                    Color newColor = smartPickConduit(prev1.tiles[0].connectLeft, prev1.tiles[0].connectRight, true, prev1.tiles[0].connectDown);
                                    placeModTiles(newColor, oneBehind2.X, oneBehind2.Y);
                                }
                            }

                            if (canplace)
                            {
                                placeModTiles(new Color(144, 5, 22), gridX, gridY);
                                freshConduit2 = true;
                            }
                            else
                            {
                                //fix current one.
                                Module curr = TILEBAG.getModule(design[gridX + (gridY * designWidth)]);
                                if (curr != null)
                                {
                                    if (curr.type == ModuleType.conduit && curr.tiles.Count() == 1)
                                    {
                                        Color newC = smartPickConduit(curr.tiles[0].connectLeft, curr.tiles[0].connectRight, curr.tiles[0].connectUp, true);
                                        placeModTiles(newC, gridX, gridY);
                                        freshConduit2 = false;
                                    }
                                }
                            }
                        }
                    }
                    // Same row: the previous mirrored cell is directly left or right. A mirrored
                    // horizontal drag moves opposite to the main stroke, so the opposite branch of
                    // the main one fires here.
                    if (oneBehind2.Y == current2.Y)
                    {
                        if (oneBehind2.X == current2.X - 1)
                        {
                            //fix the last placed one
                            if (prev1 != null)
                            {
                                if (prev1.type == ModuleType.conduit && prev1.tiles.Count() == 1)
                                {
                                    Color newColor = smartPickConduit(prev1.tiles[0].connectLeft, true, prev1.tiles[0].connectUp, prev1.tiles[0].connectDown);
                                    placeModTiles(newColor, oneBehind2.X, oneBehind2.Y);
                                }
                            }
                            if (canplace)
                            {
                                placeModTiles(new Color(144, 6, 22), gridX, gridY);
                                freshConduit2 = true;
                            }
                            else
                            {
                                //fix current one.
                                Module curr = TILEBAG.getModule(design[gridX + (gridY * designWidth)]);
                                if (curr != null)
                                {
                                    if (curr.type == ModuleType.conduit && curr.tiles.Count() == 1)
                                    {
                                        Color newC = smartPickConduit(true, curr.tiles[0].connectRight, curr.tiles[0].connectUp, curr.tiles[0].connectDown);
                                        placeModTiles(newC, gridX, gridY);
                                        freshConduit2 = false;
                                    }
                                }
                            }
                        }
                        if (oneBehind2.X == current2.X + 1)
                        {
                            //fix the last placed one
                            if (prev1 != null)
                            {
                                if (prev1.type == ModuleType.conduit && prev1.tiles.Count() == 1)
                                {
                                    Color newColor = smartPickConduit(true, prev1.tiles[0].connectRight, prev1.tiles[0].connectUp, prev1.tiles[0].connectDown);
                                    placeModTiles(newColor, oneBehind2.X, oneBehind2.Y);
                                }
                            }
                            //add new one
                            if (canplace)
                            {
                                placeModTiles(new Color(144, 6, 22), gridX, gridY);
                                freshConduit2 = true;
                            }
                            else
                            {
                                //fix current one.
                                Module curr = TILEBAG.getModule(design[gridX + (gridY * designWidth)]);
                                if (curr != null)
                                {
                                    if (curr.type == ModuleType.conduit && curr.tiles.Count() == 1)
                                    {
                                        Color newC = smartPickConduit(curr.tiles[0].connectLeft, true, curr.tiles[0].connectUp, curr.tiles[0].connectDown);
                                        placeModTiles(newC, gridX, gridY);
                                        freshConduit2 = false;
                                    }
                                }
                            }
                        }
                    }
                    break;
                case 2:
                    //check the first;
                    //if fresh, we need to fix only the brush on oneBehind as well as current
                    if (!freshConduit2)
                    {
                        // A joined previous mirrored cell keeps its links and gains one toward the
                        // new cell.
                        Module prev2 = TILEBAG.getModule(design[oneBehind2.X + (oneBehind2.Y * designWidth)]);
                        if (oneBehind2.X == current2.X)
                        {
                            if (oneBehind2.Y == current2.Y - 1)
                            {
                                if (prev2 != null)
                                {
                                    if (prev2.type == ModuleType.conduit && prev2.tiles.Count() == 1)
                                    {
                                        Color newColor = smartPickConduit(prev2.tiles[0].connectLeft, prev2.tiles[0].connectRight, prev2.tiles[0].connectUp, true);
                                        placeModTiles(newColor, oneBehind2.X, oneBehind2.Y);
                                    }
                                }

                                if (canplace)
                                {
                                    placeModTiles(new Color(144, 5, 22), gridX, gridY);
                                    freshConduit2 = true;
                                }
                                else
                                {
                                    //fix current one.
                                    Module curr = TILEBAG.getModule(design[gridX + (gridY * designWidth)]);
                                    if (curr != null)
                                    {
                                        if (curr.type == ModuleType.conduit && curr.tiles.Count() == 1)
                                        {
                                            Color newC = smartPickConduit(curr.tiles[0].connectLeft, curr.tiles[0].connectRight, true, curr.tiles[0].connectDown);
                                            placeModTiles(newC, gridX, gridY);
                                            freshConduit2 = false;
                                        }
                                    }
                                }
                            }
                            if (oneBehind2.Y == current2.Y + 1)
                            {
                                if (prev2 != null)
                                {
                                    if (prev2.type == ModuleType.conduit && prev2.tiles.Count() == 1)
                                    {
                                        Color newColor = smartPickConduit(prev2.tiles[0].connectLeft, prev2.tiles[0].connectRight, true, prev2.tiles[0].connectDown);
                                        placeModTiles(newColor, oneBehind2.X, oneBehind2.Y);
                                    }
                                }

                                if (canplace)
                                {
                                    placeModTiles(new Color(144, 5, 22), gridX, gridY);
                                    freshConduit2 = true;
                                }
                                else
                                {
                                    //fix current one.
                                    Module curr = TILEBAG.getModule(design[gridX + (gridY * designWidth)]);
                                    if (curr != null)
                                    {
                                        if (curr.type == ModuleType.conduit && curr.tiles.Count() == 1)
                                        {
                                            Color newC = smartPickConduit(curr.tiles[0].connectLeft, curr.tiles[0].connectRight, curr.tiles[0].connectUp, true);
                                            placeModTiles(newC, gridX, gridY);
                                            freshConduit2 = false;
                                        }
                                    }
                                }
                            }
                        }
                        if (oneBehind2.Y == current2.Y)
                        {
                            if (oneBehind2.X == current2.X - 1)
                            {
                                if (prev2 != null)
                                {
                                    if (prev2.type == ModuleType.conduit && prev2.tiles.Count() == 1)
                                    {
                                        Color newColor = smartPickConduit(prev2.tiles[0].connectLeft, true, prev2.tiles[0].connectUp, prev2.tiles[0].connectDown);
                                        placeModTiles(newColor, oneBehind2.X, oneBehind2.Y);
                                    }
                                }
                                if (canplace)
                                {
                                    placeModTiles(new Color(144, 6, 22), gridX, gridY);
                                    freshConduit2 = true;
                                }
                                else
                                {
                                    //fix current one.
                                    Module curr = TILEBAG.getModule(design[gridX + (gridY * designWidth)]);
                                    if (curr != null)
                                    {
                                        if (curr.type == ModuleType.conduit && curr.tiles.Count() == 1)
                                        {
                                            Color newC = smartPickConduit(true, curr.tiles[0].connectRight, curr.tiles[0].connectUp, curr.tiles[0].connectDown);
                                            placeModTiles(newC, gridX, gridY);
                                            freshConduit2 = false;
                                        }
                                    }
                                }
                            }
                            if (oneBehind2.X == current2.X + 1)
                            {
                                if (prev2 != null)
                                {
                                    if (prev2.type == ModuleType.conduit && prev2.tiles.Count() == 1)
                                    {
                                        Color newColor = smartPickConduit(true, prev2.tiles[0].connectRight, prev2.tiles[0].connectUp, prev2.tiles[0].connectDown);
                                        placeModTiles(newColor, oneBehind2.X, oneBehind2.Y);
                                    }
                                }
                                //add new one
                                if (canplace)
                                {
                                    placeModTiles(new Color(144, 6, 22), gridX, gridY);
                                    freshConduit2 = true;
                                }
                                else
                                {
                                    //fix current one.
                                    Module curr = TILEBAG.getModule(design[gridX + (gridY * designWidth)]);
                                    if (curr != null)//ugly, but works
                                    {
                                        if (curr.type == ModuleType.conduit && curr.tiles.Count() == 1)
                                        {
                                            Color newC = smartPickConduit(curr.tiles[0].connectLeft, true, curr.tiles[0].connectUp, curr.tiles[0].connectDown);
                                            placeModTiles(newC, gridX, gridY);
                                            freshConduit2 = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //this gets complicated really fast
                        //basically, we need to effectively join the
                        //oneBehind to the current, and fix two and not one

                        //This means we need a way to figure out a sort of
                        //lefts and ups for each thing BEFORE we assign
                        //them. Basically, we need to count things down
                        //again first

                        //count down
                        bool currnew_right = false;
                        bool currnew_left = false;
                        bool currnew_down = false;
                        bool currnew_up = false;

                        if (oneBehind2.X == current2.X)
                        {
                            if (oneBehind2.Y == current2.Y - 1)
                            {
                                currnew_up = true;
                                if (canplace)
                                {
                                    placeModTiles(new Color(144, 5, 22), gridX, gridY);
                                    freshConduit2 = true;
                                }
                                else
                                {
                                    //fix current one.
                                    Module curr = TILEBAG.getModule(design[gridX + (gridY * designWidth)]);
                                    if (curr != null)
                                    {
                                        if (curr.type == ModuleType.conduit && curr.tiles.Count() == 1)
                                        {
                                            Color newC = smartPickConduit(curr.tiles[0].connectLeft, curr.tiles[0].connectRight, true, curr.tiles[0].connectDown);
                                            placeModTiles(newC, gridX, gridY);
                                            freshConduit2 = false;
                                        }
                                    }
                                }
                            }
                            if (oneBehind2.Y == current2.Y + 1)
                            {
                                currnew_down = true;
                                if (canplace)
                                {
                                    placeModTiles(new Color(144, 5, 22), gridX, gridY);
                                    freshConduit2 = true;
                                }
                                else
                                {
                                    //fix current one.
                                    Module curr = TILEBAG.getModule(design[gridX + (gridY * designWidth)]);
                                    if (curr != null)
                                    {
                                        if (curr.type == ModuleType.conduit && curr.tiles.Count() == 1)
                                        {
                                            Color newC = smartPickConduit(curr.tiles[0].connectLeft, curr.tiles[0].connectRight, curr.tiles[0].connectUp, true);
                                            placeModTiles(newC, gridX, gridY);
                                            freshConduit2 = false;
                                        }
                                    }
                                }
                            }
                        }
                        if (oneBehind2.Y == current2.Y)
                        {
                            if (oneBehind2.X == current2.X - 1)
                            {
                                currnew_left = true;
                                if (canplace)
                                {
                                    placeModTiles(new Color(144, 6, 22), gridX, gridY);
                                    freshConduit2 = true;
                                }
                                else
                                {
                                    //fix current one.
                                    Module curr = TILEBAG.getModule(design[gridX + (gridY * designWidth)]);
                                    if (curr != null)
                                    {
                                        if (curr.type == ModuleType.conduit && curr.tiles.Count() == 1)
                                        {
                                            Color newC = smartPickConduit(true, curr.tiles[0].connectRight, curr.tiles[0].connectUp, curr.tiles[0].connectDown);
                                            placeModTiles(newC, gridX, gridY);
                                            freshConduit2 = false;
                                        }
                                    }
                                }
                            }
                            if (oneBehind2.X == current2.X + 1)
                            {
                                currnew_right = true;
                                if (canplace)
                                {
                                    placeModTiles(new Color(144, 6, 22), gridX, gridY);
                                    freshConduit2 = true;
                                }
                                else
                                {
                                    //fix current one.
                                    Module curr = TILEBAG.getModule(design[gridX + (gridY * designWidth)]);
                                    if (curr != null)
                                    {
                                        if (curr.type == ModuleType.conduit && curr.tiles.Count() == 1)
                                        {
                                            Color newC = smartPickConduit(curr.tiles[0].connectLeft, true, curr.tiles[0].connectUp, curr.tiles[0].connectDown);
                                            placeModTiles(newC, gridX, gridY);
                                            freshConduit2 = false;
                                        }
                                    }
                                }
                            }
                        }
                        //fix the one behind
                        Module prev2 = TILEBAG.getModule(design[oneBehind2.X + (oneBehind2.Y * designWidth)]);
                        // A freshly laid previous mirrored cell is rebuilt with links toward
                        // twoBehind2 and the new cell only.
                        if (prev2 != null)
                        {
                            if (prev2.type == ModuleType.conduit && prev2.tiles.Count() == 1)
                            {
                                if (twoBehind2.X == oneBehind2.X)
                                {
                                    if (twoBehind2.Y == oneBehind2.Y - 1)
                                    {
                                        Color newColor = smartPickConduit(currnew_right, currnew_left, true, currnew_up);
                                        placeModTiles(newColor, oneBehind2.X, oneBehind2.Y);
                                    }
                                    if (twoBehind2.Y == oneBehind2.Y + 1)
                                    {
                                        Color newColor = smartPickConduit(currnew_right, currnew_left, currnew_down, true);
                                        placeModTiles(newColor, oneBehind2.X, oneBehind2.Y);
                                    }
                                }
                                if (twoBehind2.Y == oneBehind2.Y)
                                {
                                    if (twoBehind2.X == oneBehind2.X - 1)
                                    {
                                        Color newColor = smartPickConduit(true, currnew_left, currnew_down, currnew_up);
                                        placeModTiles(newColor, oneBehind2.X, oneBehind2.Y);
                                    }
                                    if (twoBehind2.X == oneBehind2.X + 1)
                                    {
                                        Color newColor = smartPickConduit(currnew_right, true, currnew_down, currnew_up);
                                        placeModTiles(newColor, oneBehind2.X, oneBehind2.Y);
                                    }
                                }
                            }
                        }
                    }
                    break;
            }
            if (trailLen2 < 2)
            {
                // Capped at 2, like trailLen. Both are cleared together in finishConduits.
                trailLen2++;
            }
        }

        /// <summary>
        /// Finds the single-tile conduit variant whose four links exactly match the request by
        /// scanning G values 4..14 of the conduit colour family. The first match wins.
        /// </summary>
        private Color smartPickConduit(bool connectLeft, bool connectRight, bool connectUp, bool connectDown)
        {
            // Red 144 and blue 22 are fixed. Only the green channel selects the variant.
            Color col = new Color(144, 0, 22);
            Module newMod;
            // Eleven variants, G 4 to 14 inclusive. The byte loop variable goes straight into the
            // green channel.
            for (byte i = 4; i < 15; i++)
            {
                col.G = i;
                newMod = TILEBAG.getModule(col);
                // Assumes every G in 4..14 maps to a module. A missing one would make newMod null.
                if (newMod.tiles[0].connectLeft == connectLeft && newMod.tiles[0].connectRight == connectRight && newMod.tiles[0].connectUp == connectUp && newMod.tiles[0].connectDown == connectDown)
                {
                    // Example: asking for left and right only returns the first G whose single
                    // tile has exactly those two links and no others.
                    return col;
                }
            }
            // If no variant matches, plain black is returned instead of a conduit colour.
            return new Color(0, 0, 0);
        }

        /// <summary>
        /// Ends both trails together. The mirrored trail never outlives the main one.
        /// </summary>
        private void finishConduits()
        {
            // Resetting the lengths makes the next conduit call take the first-cell branch.
            trailLen = 0;
            trailLen2 = 0;
        }

        /// <summary>
        /// Finds the column a given column is mirrored to across the symmetry line.
        /// </summary>
        /// <param name="gridX"></param>
        /// <param name="symLine"></param>
        /// <returns></returns>
        private int findMirrorIndex(int gridX, int symLine)
        {
            // Columns are mirrored across symLine so that symLine - 1 and symLine are a pair.
            int alt = gridX;
            //first, determine how far we are from the symLine
            if (gridX < symLine)
            {
                // Example with symLine 32 on a 64-wide grid: column 29 gives dist 3 and alt 34.
                // Column 34 gives dist 2 and alt 29. In both cases alt = 2 * symLine - 1 - gridX.
                int dist = symLine - gridX;
                alt = symLine + dist - 1;
            }
            else if (gridX > symLine - 1)
            {
                int dist = gridX - symLine;
                alt = symLine - dist - 1;
            }
            return alt;
        }
        /// <summary>
        /// Returns the anchor column for the mirrored piece. The mirror's footprint may differ from
        /// the brush's, so the two width extents are compared. It returns -1 when the brush
        /// straddles the mirror line, and gridX when either module is null.
        /// </summary>
        private int findAltPlaceX(Module brush, Module mirror, int gridX, int gridY, int symLine)
        {
            if (brush == null || mirror == null)
            {
                return gridX;
            }
            // Stays -1 when the brush covers both sides of the line.
            int alt = -1;

            //first, figure out the extents of the original brush
            int origMinX = 0, origMaxX = 0;
            // The minimum and maximum column offsets of the brush footprint, relative to its
            // anchor.
            foreach (ModTile tile in brush.tiles)
            {
                // Tile offsets are stored in pixels, so dividing by 16 gives a cell offset. The
                // extents start at 0 because the anchor cell is always part of the footprint.
                int ox = tile.X / 16;
                if (ox < origMinX)
                {
                    origMinX = ox;
                }

                if (ox > origMaxX)
                {
                    origMaxX = ox;
                }
            }

            //now figure out the extents of the mirror
            int newMinX = 0, newMaxX = 0;
            // The same extents for the mirror module, which may be a different rotation with a
            // different footprint.
            foreach (ModTile tile in mirror.tiles)
            {
                int nx = tile.X / 16;
                if (nx < newMinX)
                {
                    newMinX = nx;
                }
                if (nx > newMaxX)
                {
                    newMaxX = nx;
                }
            }

            //if the symLine is greater than the x value, then we should take the "new" brush's right edge
            if (gridX + origMaxX < symLine)
            {
                // Example: symLine 32, a 2-wide brush at column 29 covers 29..30. Then dist = 2
                // and alt = 32 + 2 - 0 - 1 = 33, so the mirror covers 33..34, the reflection of
                // 29..30.
                int dist = symLine - (gridX + origMaxX);
                alt = symLine + (dist - newMinX) - 1;
            }
            else if (gridX + origMinX > symLine - 1)
            {
                // Example: symLine 32 and a 2-wide brush at column 33 covering 33..34. Then dist
                // is 1 and, with newMaxX 1, alt = 32 - 2 - 1 = 29, so the mirror covers 29..30,
                // the reflection of 33..34.
                int dist = gridX + origMinX - symLine;
                alt = symLine - (dist + newMaxX) - 1;
            }

            return alt;
        }

        /// <summary>
        /// Places a module without taking an undo snapshot; the conduit painters rely on their own.
        /// There is no bounds check, so the caller must ensure the whole footprint is inside the
        /// grid.
        /// </summary>
        private void placeModTiles(Color brush, int gridX, int gridY)
        {
            // A colour with no module leaves the grid unchanged.
            Module mod = TILEBAG.getModule(brush);
            if (mod != null)
            {
                int altX, altY;
                // Every footprint cell, the anchor included, first gets the marker colour.
                for (int i = 0; i < mod.tiles.Length; i++)
                {
                    //calc position
                    altX = gridX + (mod.tiles[i].X / tileWidth);
                    altY = gridY + (mod.tiles[i].Y / tileHeight);
                    int temp = altX + (altY * designWidth);
                    // Non-anchor footprint cells are marked 100,100,100. This fails
                    // testPlacement's empty-cell check, so other modules cannot overlap them. Only
                    // the anchor cell holds the module colour.
                    design[temp].R = 100;
                    design[temp].G = 100;
                    design[temp].B = 100;
                }
                int index = gridX + gridY * designWidth;
                // Written after the loop, because the anchor is one of the footprint cells and
                // would otherwise keep the marker colour.
                design[index] = brush;
                // Redrawing only the anchor is enough: redrawTile walks the whole footprint from
                // the anchor.
                redrawTile(index);

                // Placing a mount adds its menu and track markers right away, so turret choice
                // works without a reload.
                if (mod.type == ModuleType.powered_mount)
                {
                    PoweredTurretMount pMod = mod as PoweredTurretMount;
                    // Same menu placement as in annotate: world pixels, one row lower than the
                    // grid position.
                    MountMenu mount = new MountMenu(new Vector2((gridX * 16), (16 + gridY * 16)), gridX + (gridY * designWidth));
                    string mType = pMod.mountType.ToString();
                    // A mount placed here offers the same turret list annotate would build.
                    foreach (TurretType t in PROGRESS.TurretsUnlocked)
                    {
                        if (t.ToString().Contains(mType))
                        {
                            mount.addTurret(t);
                        }
                    }
                    mount.order = index;
                    // Each placement adds its own menu. Deletion removes menus through their cell
                    // index.
                    metaData.Add(mount);
                    
                    if (pMod.track != null)
                    {
                        makeTracks(design[index], index);
                    }
                    // Re-sorted after each mount so the list stays in the order saveAction
                    // expects.
                    metaData.Sort();
                }
            }
        }

        /// <summary>
        /// Deletes each footprint cell the brush would cover. A null brush deletes just the single
        /// cell under the cursor.
        /// </summary>
        private void antiPlaceModTiles(Module brush, int gridX, int gridY)
        {
            // Without a brush there is no footprint, so only the clicked cell is used.
            if (brush == null)
            {
                deleteModTiles(gridX, gridY);
                return;
            }
            else
            {
                //iterate over all the tiles and run deleteModTiles on each.
                int altX, altY;
                // Footprint offsets are turned into cells exactly as placement does, so the erased
                // area matches the brush preview.
                for (int i = 0; i < brush.tiles.Length; i++)
                {
                    //calc position
                    altX = gridX + (brush.tiles[i].X / tileWidth);
                    altY = gridY + (brush.tiles[i].Y / tileHeight);
                    deleteModTiles(altX, altY);
                }
            }
        }

        /// <summary>
        /// Main stamping path. Unlike the overload above, it takes an undo snapshot before changing
        /// anything.
        /// </summary>
        private void placeModTiles(Color col, Module brushMod, int gridX, int gridY)
        {
            // Throttled by the undo flag, so a drag of many stamps usually records one snapshot.
            saveUndoStep();
            int altX, altY;
            // Same marker pass as the other overload.
            for (int i = 0; i < brushMod.tiles.Length; i++)
            {
                //calc position
                altX = gridX + (brushMod.tiles[i].X / tileWidth);
                altY = gridY + (brushMod.tiles[i].Y / tileHeight);
                int temp = altX + (altY * designWidth);
                design[temp].R = 100;
                design[temp].G = 100;
                design[temp].B = 100;
            }
            int index = gridX + gridY * designWidth;
            // The anchor holds the module colour, so the module can be rebuilt from design alone.
            design[index] = col;
            redrawTile(index);
            // A placed mount gets its menu and track markers straight away.
            if (brushMod.type == ModuleType.powered_mount)
            {
                PoweredTurretMount pMod = brushMod as PoweredTurretMount;
                MountMenu mount = new MountMenu(new Vector2((gridX * 16), (16 + gridY * 16)), gridX + (gridY * designWidth));
                string mType = pMod.mountType.ToString();
                foreach (TurretType t in PROGRESS.TurretsUnlocked)
                {
                    if (t.ToString().Contains(mType))
                    {
                        mount.addTurret(t);
                    }
                }
                mount.order = index;
                metaData.Add(mount);
                
                if (pMod.track != null)
                {
                    makeTracks(design[index], index);
                }
                metaData.Sort();
            }
        }

        /// <summary>
        /// Out-of-range indices are ignored, so mirrored deletes can pass unchecked columns.
        /// </summary>
        private void deleteModTiles(int gridX, int gridY)
        {
            // Only the flat index is range-checked here.
            int i = gridX + (gridY * designWidth);
            if (i < 0 || i >= design.Length)
            {
                return;
            }
            // Cells of the special colour go straight to transparent and do not go through the
            // module lookup.
            if (design[i].R == 10 && design[i].G == 116 && design[i].B == 255)
            {
                // Snapshot before the shield cell is cleared.
                saveUndoStep();
                design[i].R = 0;
                design[i].G = 0;
                design[i].B = 0;
                design[i].A = 0;
                // Refreshes the tile after the cell becomes transparent.
                redrawTile(i);
            }
            else
            {
                // Fast path: the owner links from setTiles/redrawTile give the whole footprint.
                // Each part's X was set to its own cell index by prepareTiles, so tile.X is the
                // design index here.
                if (tiles[i] != null)
                {
                    // An owner link exists only for cells that redrawTile or setTiles covered with
                    // a module.
                    if (tiles[i].owner != null)
                    {
                        // An undo step is taken only if something visible changes. An empty
                        // single-tile hull cell produces none.
                        if (tiles[i].owner.tiles.Length > 1 || design[i].R != 35 || design[i].G != 100 || design[i].B != 69)
                        {
                            saveUndoStep();
                        }
                        // Removing a power source, conduit or capacitor invalidates the overlay,
                        // so it is rebuilt from scratch on the next overlay pass.
                        if (tiles[i].owner.type == ModuleType.reactor || tiles[i].owner.type == ModuleType.conduit || tiles[i].owner.type == ModuleType.capacitor)
                        {
                            resetPower = true;
                        }
                        // Every footprint cell of the owner is reset to the empty-hull colour. Any
                        // metadata indexed at that cell, such as a mount menu at the anchor, is
                        // dropped.
                        foreach (ModTile tile in tiles[i].owner.tiles)
                        {
                            design[tile.X].R = 35;
                            design[tile.X].G = 100;
                            design[tile.X].B = 69;
                            // Matches are collected first and removed afterwards, because removing
                            // from metaData while the foreach walks it would throw.
                            List<MetaNode> cullMeta = new List<MetaNode>();
                            foreach (MetaNode node in metaData)
                            {
                                if (node.index == tile.X)
                                {
                                    cullMeta.Add(node);
                                }
                            }
                            foreach (MetaNode zeta in cullMeta)
                            {
                                metaData.Remove(zeta);
                            }
                            
                            // Each reset cell is redrawn, which also subtracts the owner's cost
                            // and integrity once, the first time its record is found.
                            redrawTile(tile.X);
                        }
                        // Returns straight after the owner path, skipping the full-grid search
                        // below.
                        return;
                    }
                }
                // Slow path when the cell has no owner: scan every non-empty anchor and test
                // whether its footprint covers cell i. This is quadratic in the worst case.
                bool found = false;
                //ok, now it's time to figure out if we're on a multi-tile object
                for (int j = 0; j < design.Length; j++)
                {
                    // Stops the outer scan once the covering module has been removed.
                    if (found)
                    {
                        break;
                    }
                    // Empty-hull cells are skipped. Any other cell may be a module anchor.
                    if (design[j].R != 35 || design[j].G != 100 || design[j].B != 69)
                    {
                        Module mod = TILEBAG.getModule(design[j]);
                        if (mod != null)
                        {
                            // The power type of each scanned module is checked only to decide
                            // whether to set the reset flag.
                            PowerConnectTracker thisType = getPowertrackType(mod);
                            // Scanning any power-related module sets the reset flag, even if it is
                            // not the module being deleted.
                            if (thisType == PowerConnectTracker.creates_power || thisType == PowerConnectTracker.share_power)
                            {
                                resetPower = true;
                            }
                            // Example: anchor 100 with offset (32, 16) on a 50-wide grid covers
                            // 100 + 2 + 50 = 152.
                            for (int k = 0; k < mod.tiles.Count(); k++)
                            {
                                if (j + mod.tiles[k].X / tileWidth + (mod.tiles[k].Y / tileHeight) * designWidth == i)
                                {
                                    //process the deletion into "design" when you find a positive so things are done according to the design just like saved files
                                    saveUndoStep();
                                    // The covering module's whole footprint, anchored at j, is
                                    // reset.
                                    for (int l = 0; l < mod.tiles.Count(); l++)
                                    {
                                        int m = j + mod.tiles[l].X / tileWidth + (mod.tiles[l].Y / tileHeight) * designWidth;
                                        design[m].R = 35;
                                        design[m].G = 100;
                                        design[m].B = 69;
                                        List<MetaNode> cullMeta = new List<MetaNode>();
                                        foreach (MetaNode node in metaData)
                                        {
                                            if (node.index == m)
                                            {
                                                cullMeta.Add(node);
                                            }
                                        }
                                        foreach (MetaNode zeta in cullMeta)
                                        {
                                            metaData.Remove(zeta);
                                        }
                                        redrawTile(m);
                                    }
                                    found = true;
                                    // Only the first covering module is removed. The found flag
                                    // stops the outer scan as well.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only if the anchor is on the grid, the brush is non-null and every footprint cell
        /// is free. Shield modules only need the anchor cell to be fully transparent (outside the
        /// hull). Other modules need each cell to hold the empty-hull colour or 160,160,160, plus
        /// enough outward-facing tiles.
        /// </summary>
        private bool testPlacement(Module brushMod, int gridX, int gridY)
        {
            // Starts true. Every check below can only clear it.
            bool canPlace = true;
            if (gridX < designWidth && gridY < designHeight && gridY >= 0 && gridX >= 0)
            {
                if (brushMod != null)
                {
                    int altX, altY;
                    // Shields skip the footprint and outside tests and look only at the anchor
                    // cell.
                    if (brushMod.type == ModuleType.shield)
                    {
                        int newIndex = gridX + gridY * designWidth;
                        if (design[newIndex].A != 0)
                        {
                            canPlace = false;
                        }
                    }
                    else
                    {
                        // Counts the footprint tiles that meet the preferOutside rule, compared
                        // with externalReq at the end.
                        int reqsMet = 0; //needed 
                        for (int i = 0; i < brushMod.tiles.Length; i++)
                        {
                            bool requirementMet = false;
                            // The footprint cell, from the tile's pixel offset.
                            altX = gridX + (brushMod.tiles[i].X / tileWidth);
                            altY = gridY + (brushMod.tiles[i].Y / tileHeight);
                            if (altX < designWidth && altY < designHeight && altY >= 0 && altX >= 0)
                            {
                                int newIndex = altX + (altY * designWidth);
                                // A footprint cell is free if it holds the empty-hull colour or
                                // 160,160,160. Transparent cells outside the hull, marker cells
                                // and module anchors all block placement.
                                if (design[newIndex].R == 35 && design[newIndex].G == 100 && design[newIndex].B == 69
                                    || (design[newIndex].R == 160 && design[newIndex].G == 160 && design[newIndex].B == 160))
                                {
                                    //valid.
                                }
                                else
                                {
                                    canPlace = false;
                                    // continue skips the outside test for an occupied cell. That
                                    // cell then cannot count toward externalReq.
                                    continue;
                                }

                                //Preferred Outside tiles need to be on the outside to be placed.
                                if (brushMod.tiles[i].preferOutside)
                                {
                                    // Left and right neighbours are index ±1 and up and down are
                                    // index ±designWidth. Any transparent neighbour, or an index
                                    // past either end of the grid, counts as facing outside.
                                    if (newIndex + 1 < design.Length)
                                    {
                                        if (design[newIndex + 1].A == 0)
                                        {
                                            requirementMet = true;
                                        }
                                    }
                                    else
                                    {
                                        //out of bounds is allowed here.
                                        requirementMet = true;
                                    }

                                    if (newIndex - 1 >= 0)
                                    {
                                        if (design[newIndex - 1].A == 0)
                                        {
                                            requirementMet = true;
                                        }
                                    }
                                    else
                                    {
                                        //out of bounds is allowed here.
                                        requirementMet = true;
                                    }

                                    if (newIndex + designWidth < design.Length)
                                    {
                                        if (design[newIndex + designWidth].A == 0)
                                        {
                                            requirementMet = true;
                                        }
                                    }
                                    else
                                    {
                                        //out of bounds is allowed here.
                                        requirementMet = true;
                                    }

                                    if (newIndex - designWidth >= 0)
                                    {
                                        if (design[newIndex - designWidth].A == 0)
                                        {
                                            requirementMet = true;
                                        }
                                    }
                                    else
                                    {
                                        //out of bounds is allowed here.
                                        requirementMet = true;
                                    }

                                }
                            }
                            else
                            {
                                // A footprint cell off the grid blocks placement, but the loop
                                // goes on counting the rest.
                                canPlace = false;
                            }
                            // Tiles without preferOutside never count, since requirementMet stays
                            // false for them.
                            if (requirementMet)
                            {
                                reqsMet++;
                            }
                        }
                        // externalReq is the minimum number of preferOutside tiles that must face
                        // open space. With 0, placement never depends on them.
                        if (reqsMet < brushMod.externalReq)
                        {
                            canPlace = false;
                        }
                    }
                }
                else
                {
                    canPlace = false;
                }
            }
            else
            {
                canPlace = false;
            }
            return canPlace;
        }

        /// <summary>
        /// Adds tracks from the given mod at the given index to the metaData library.
        /// </summary>
        /// <param name="color"></param>
        /// <param name="index"></param>
        private void makeTracks(Color color, int index)
        {
            // The module is not null-checked here. Every caller passes a mount's anchor colour.
            Module mod = TILEBAG.getModule(color);
            if (mod.type == ModuleType.powered_mount)
            {
                PoweredTurretMount pMod = mod as PoweredTurretMount;
                // One marker per track entry.
                for (int i = 0; i < pMod.track.Count(); i++)
                {
                    // Track offsets are in cells and measured from the row below the anchor.
                    // Example: anchor 205 on a 100-wide grid with offset (1, -1) gives 205 + 100 -
                    // 100 + 1 = 206.
                    int j = index + designWidth + (pMod.track[i].Y * designWidth) + (pMod.track[i].X);
                    if (j > 0 && j < design.Length)
                    {
                        // The rectangle covers cell j in world pixels. The mount's anchor index is
                        // passed along with it.
                        TrackIndicator lightning = new TrackIndicator(new Rectangle((j % designWidth) * 16, (j / designWidth) * 16, 16, 16), index);
                        metaData.Add(lightning);
                    }
                }
            }
        }

        /// <summary>
        /// Removes tracks from the given mod at the given index from the metaData library.
        /// </summary>
        /// <param name="mod"></param>
        /// <param name="index"></param>
        private void removeTracks(Module mod, int index)
        {
            if (mod.type == ModuleType.powered_mount)
            {
                PoweredTurretMount pMod = mod as PoweredTurretMount;
                if (pMod.track != null)
                {
                    if (pMod.track.Length > 0)
                    {
                        for (int i = 0; i < pMod.track.Count(); i++)
                        {
                            // Uses the same cell formula as makeTracks, so it finds the markers
                            // makeTracks added.
                            int j = index + designWidth + (pMod.track[i].Y * designWidth) + (pMod.track[i].X);
                            List<MetaNode> cullMeta = new List<MetaNode>();
                            foreach (MetaNode node in metaData)
                            {
                                if (node.index == j)
                                {
                                    // Only track markers at that cell are removed. A mount menu
                                    // sharing the index stays.
                                    if (node.type == MetaNodeType.TrackIndicator)
                                    {
                                        cullMeta.Add(node);
                                    }
                                }
                            }
                            foreach (MetaNode zeta in cullMeta)
                            {
                                metaData.Remove(zeta);
                            }
                        }
                    }
                }
            }
        }

        //undo stuff
        private void saveUndoStep()
        {
            // Only one snapshot per 60-frame window. Update's counter reopens it, so one drag
            // equals one undo step.
            if (undoThisFrame)
            {
                
                return;
            }
            undoThisFrame = true;
            // Depth grows with each snapshot until it equals the ring length, and then stays there
            // as the oldest entry is overwritten.
            if (undoDepth < undoSteps.Length)
            {
                undoDepth++;
            }
            // Wraps the write cursor to slot 0 once it passes the end.
            if (undoIndex >= undoSteps.Length)
            {
                undoIndex = 0;
            }
            // A slot is allocated the first time it is used and then reused in place.
            if (undoSteps[undoIndex] == null)
            {
                undoSteps[undoIndex] = new Color[numTiles];
            }
            Color[] curr = undoSteps[undoIndex];
            // Element-by-element copy, so later edits to design leave the snapshot untouched.
            for (int i = 0; i < design.Length; i++)
            {
                curr[i] = design[i];
            }
            // undoIndex now points past the newest snapshot. Example with 3 slots: after four
            // saves, slot 0 holds the fourth, undoIndex is 1 and undoDepth is 3.
            undoIndex++;
        }
        /// <summary>
        /// Steps the ring back one slot and restores it. Every derived structure is then rebuilt in
        /// the same order as Clear: prepareTiles before setTiles, then annotate.
        /// </summary>
        private void undo()
        {
            if (undoDepth > 0)
            {
                // Undo does nothing once depth reaches 0, so it never reaches older data that has
                // been overwritten.
                undoDepth--;
                undoIndex--;
                if (undoIndex < 0)
                {
                    // Steps back across the start of the ring to the last slot.
                    undoIndex = undoSteps.Length - 1;
                }
                Color[] curr = undoSteps[undoIndex];
                for (int i = 0; i < design.Length; i++)
                {
                    // The current state is not saved first, so an undone change cannot be brought
                    // back.
                    design[i] = curr[i];
                }
                integrity = 0;
                // Mount menus are rebuilt from the restored design by annotate below.
                metaData.Clear();
                prepareTiles();
                setTiles();
                annotate();
                redraw = true;
            }
        }
        
        /// <summary>
        /// Initialize "tiles" from the design
        /// </summary>
        private void prepareTiles()
        {
            // Gives every cell a fresh ModTile, which drops all owner links. Non-empty cells get a
            // default art rectangle that setTiles then overwrites or zeroes.
            for (int j = 0; j < design.Length; j++)
            {
                tiles[j] = new ModTile();
                // Fully opaque and blocking by default. A module's tiles override these values
                // later.
                tiles[j].A = 255;
                // X holds the cell's own index. Owner tile lists built from these entries let
                // deletion and the overlay find cells directly.
                tiles[j].X = j;
                tiles[j].blocking = true;
                // Any cell with non-black RGB gets the default art, even if it is transparent.
                if (design[j].R != 0 || design[j].G != 0 || design[j].B != 0)
                {
                    tiles[j].artSource = new Rectangle(0, 32, 16, 16);
                }
                else
                {
                    // Black cells are marked not repairable.
                    tiles[j].repairable = false;
                }
            }

        }
        /// <summary>
        /// Assumes the design is correct and starts properly determining modules and module categories from the design
        /// </summary>
        private void redrawTile(int i)
        {
            // The entry can be null only before prepareTiles has run.
            if (tiles[i] != null)
            {
                //"tiles" still has owner references
                if (tiles[i].owner != null)
                {
                    // Remove returns true only the first time, so a multi-tile owner found through
                    // several cells is subtracted once.
                    if (modules.Remove(tiles[i].owner))
                    {
                        // Remove succeeds only the first time an owner is met, so its integrity
                        // and cost come off once.
                        if (tiles[i].owner.type == ModuleType.structure)
                        {
                            Structure strux = tiles[i].owner as Structure;
                            integrity -= strux.integrityAdded;
                        }
                        // currentCost is unsigned, so each subtraction must match an earlier
                        // addition or the value wraps around.
                        currentCost -= (ulong)tiles[i].owner.cost;
                    }

                    // The link is cleared either way, so this cell no longer points at the removed
                    // record.
                    tiles[i].owner = null;
                }
            }
            // A black cell gets a fresh default tile, which drops all earlier art and flags.
            if (design[i].R == 0 && design[i].G == 0 && design[i].B == 0)
            {
                tiles[i] = new ModTile();
                tiles[i].A = 255;
                tiles[i].X = i;
                tiles[i].blocking = true;
                tiles[i].repairable = false;
            }
            // A module is rebuilt only when this cell is an anchor, that is, when its colour maps
            // to a module.
            Module mod = TILEBAG.getModule(design[i]);
            if (mod != null)
            {
                PowerConnectTracker thisType = getPowertrackType(mod);
                // One slot per footprint tile. A slot stays null when its cell is skipped as
                // off-grid.
                ModTile[] parts = new ModTile[mod.tiles.Count()];
                for (int j = 0; j < mod.tiles.Count(); j++)
                {
                    // Footprint offsets in cells: altX as columns and altY already multiplied into
                    // a row offset.
                    int altX = mod.tiles[j].X / 16;
                    int altY = (mod.tiles[j].Y / 16) * designWidth;
                    int altI = altX + altY + i;
                    //lets try this again.
                    if (altI < 0 || altI >= design.Length || i % designWidth + altX >= designWidth || i % designWidth + altX < 0)
                    {
                        // Footprint cells that fall off the grid, or that would wrap across a row
                        // edge, are skipped.
                        continue;
                    }
                    // Any other module that covers this footprint cell is unlinked and its record
                    // removed first, so its cost is not counted twice.
                    if (tiles[altI] != null)
                    {
                        //"tiles" still has owner references
                        if (tiles[altI].owner != null)
                        {
                            if (modules.Remove(tiles[altI].owner))
                            {
                                if (tiles[altI].owner.type == ModuleType.structure)
                                {
                                    Structure strux = tiles[altI].owner as Structure;
                                    integrity -= strux.integrityAdded;
                                }
                                currentCost -= (ulong)tiles[altI].owner.cost;
                            }

                            tiles[altI].owner = null;
                        }
                    }
                    // The art comes from the module's tile at U, V on its tile sheet.
                    tiles[altI].artSource = new Rectangle(mod.tiles[j].U, mod.tiles[j].V, 16, 16);
                    // Y records which footprint tile of the module this cell shows.
                    tiles[altI].Y = j;
                    tiles[altI].inside = mod.tiles[j].inside;
                    tiles[altI].blocking = mod.tiles[j].blocking;
                    tiles[altI].airBlocking = mod.tiles[j].airBlocking;
                    tiles[altI].connectUp = mod.tiles[j].connectUp;
                    tiles[altI].connectDown = mod.tiles[j].connectDown;
                    tiles[altI].connectLeft = mod.tiles[j].connectLeft;
                    tiles[altI].connectRight = mod.tiles[j].connectRight;
                    tiles[altI].repairable = mod.tiles[j].repairable;
                    tiles[altI].tileSheet = mod.tileSheet;
                    tiles[altI].rotation = mod.rotation;
                    // The shared tile entry is stored, so the module record and the grid see the
                    // same object.
                    parts[j] = tiles[altI];
                    // Power-using modules are marked only on tiles that have a connection side.
                    // Every other power type marks all of its tiles.
                    if (thisType == PowerConnectTracker.no_power)
                    {
                        // Power users mark only tiles that can connect. A user with no connecting
                        // tile stays off the overlay.
                        if (mod.tiles[j].connectUp || mod.tiles[j].connectDown || mod.tiles[j].connectLeft || mod.tiles[j].connectRight)
                        {
                            powerOverlay[altI] = thisType;
                        }
                    }
                    else
                    {
                        powerOverlay[altI] = thisType;
                    }
                }
                // A new record is made for each module placed, holding its type, cost and
                // footprint parts.
                Structure energy = new Structure();
                energy.type = mod.type;
                energy.cost = mod.cost;
                // Added here and subtracted when the record is removed, keeping currentCost a
                // running total.
                currentCost += (ulong)mod.cost;
                energy.setTiles(ref parts);
                // location is the anchor cell index.
                energy.location = i;
                if (mod.type == ModuleType.structure)
                {
                    Structure strux = mod as Structure;
                    energy.integrityAdded = strux.integrityAdded;
                    // Structure modules add their integrity to the running total.
                    integrity += energy.integrityAdded;
                }
                modules.Add(energy);
            }
        }
        private PowerConnectTracker getPowertrackType(Module mod)
        {
            // Modules that are neither Reactor nor Powered get no_use. The overlay leaves them
            // untinted and never spreads power through them.
            PowerConnectTracker result = PowerConnectTracker.no_use;
            // Exact type or subclass match. PowerUser is checked inside the Powered branch, so a
            // PowerUser lands in no_power and any other Powered lands in unprocessed_mover.
            if (mod.GetType() == typeof(Reactor) || mod.GetType().IsSubclassOf(typeof(Reactor)))
            {
                // share_power and has_power are never returned here. Only updatePowerOverlay
                // produces them.
                result = PowerConnectTracker.creates_power;
            }
            else if (mod.GetType() == typeof(Powered) || mod.GetType().IsSubclassOf(typeof(Powered)))
            {
                if (mod.GetType() == typeof(PowerUser) || mod.GetType().IsSubclassOf(typeof(PowerUser)))
                {
                    //Powered is possibly still a no-power user (turret track)
                    result = PowerConnectTracker.no_power;
                }
                else
                {
                    //Powered is most likely a mover
                    result = PowerConnectTracker.unprocessed_mover;
                }
            }
            return result;
        }
        /// <summary>
        /// tells whether a spot on the grid contains a valid value
        /// </summary>
        private bool isinBounds(int i)
        {
            // Checks the flat index only, not the row position.
            return i >= 0 && i < design.Length;
        }

        /// <summary>
        /// tells whether a spot on the grid has a counterpart at this location, as defined by the connect rules
        /// </summary>
        private bool hasConnectPartner(int i, ConnectDirection dir)
        {
            // A link needs both sides: this cell's flag toward the neighbour and the neighbour's
            // flag back.
            switch (dir)
            {
                case ConnectDirection.up:
                    int up = i - designWidth;
                    // Up and down neighbours are one row away in the flat index.
                    if (tiles[i].connectUp && isinBounds(up) && tiles[up].connectDown)
                    {
                        return true;
                    }
                    break;
                case ConnectDirection.left:
                    int left = i - 1;
                    // Left and right neighbours are the adjacent flat indices.
                    if (tiles[i].connectLeft && isinBounds(left) && tiles[left].connectRight)
                    {
                        return true;
                    }
                    break;
                case ConnectDirection.right:
                    int right = i + 1;
                    if (tiles[i].connectRight && isinBounds(right) && tiles[right].connectLeft)
                    {
                        return true;
                    }
                    break;
                case ConnectDirection.down:
                    int down = i + designWidth;
                    if (tiles[i].connectDown && isinBounds(down) && tiles[down].connectUp)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }
        /// <summary>
        /// True if a linked neighbour is a source or a sharer. Cells that merely receive power do
        /// not pass it on.
        /// </summary>
        private bool isNearPower(int i)
        {
            // Returns at the first linked neighbour that is a source or a sharer. The order of the
            // checks does not change the result.
            if (hasConnectPartner(i, ConnectDirection.up))
            {
                int loc = i - designWidth;
                if (powerOverlay[loc] == PowerConnectTracker.share_power || powerOverlay[loc] == PowerConnectTracker.creates_power)
                {
                    return true;
                }
            }
            if (hasConnectPartner(i, ConnectDirection.left))
            {
                int loc = i - 1;
                if (powerOverlay[loc] == PowerConnectTracker.share_power || powerOverlay[loc] == PowerConnectTracker.creates_power)
                {
                    return true;
                }
            }
            if (hasConnectPartner(i, ConnectDirection.right))
            {
                int loc = i + 1;
                if (powerOverlay[loc] == PowerConnectTracker.share_power || powerOverlay[loc] == PowerConnectTracker.creates_power)
                {
                    return true;
                }
            }
            if (hasConnectPartner(i, ConnectDirection.down))
            {
                int loc = i + designWidth;
                if (powerOverlay[loc] == PowerConnectTracker.share_power || powerOverlay[loc] == PowerConnectTracker.creates_power)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// One propagation pass. Movers next to power become sharers and users become powered,
        /// spreading over the whole owning module. Cells are scanned in ascending order, so a chain
        /// running right or down can advance several cells in one pass, while other directions
        /// advance one cell per frame.
        /// </summary>
        private void updatePowerOverlay()
        {
            // A reset uses up its frame. Propagation starts again from the sources on the next
            // pass.
            if (resetPower)
            {
                resetPowerOverlay();
                return;
            }

            // A single pass in index order. A promotion made earlier in the pass is visible to
            // later cells in the same pass.
            for (int i = 0; i < powerOverlay.Length; i++)
            {
                // Only the two base states can change here. Every other state is left as it is.
                PowerConnectTracker working = powerOverlay[i];
                switch (working)
                {
                    case PowerConnectTracker.no_power:
                        if (isNearPower(i))
                        {
                            if (tiles[i].owner != null)
                            {
                                // The whole owning module is promoted at once through its tile
                                // list, whose X values are cell indices.
                                for(int j = 0; j < tiles[i].owner.tiles.Count(); j++)
                                {
                                    powerOverlay[tiles[i].owner.tiles[j].X] = PowerConnectTracker.has_power;
                                }
                            }
                            else
                            {
                                // A cell without an owner is promoted alone.
                                powerOverlay[i] = PowerConnectTracker.has_power;
                            }
                        }
                        break;
                    case PowerConnectTracker.unprocessed_mover:
                        if (isNearPower(i))
                        {
                            if (tiles[i].owner != null)
                            {
                                for (int j = 0; j < tiles[i].owner.tiles.Count(); j++)
                                {
                                    // A mover next to power becomes a sharer across its whole
                                    // module, so power can continue through it.
                                    powerOverlay[tiles[i].owner.tiles[j].X] = PowerConnectTracker.share_power;
                                }
                            }
                            else
                            {
                                powerOverlay[i] = PowerConnectTracker.share_power;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Demotes derived states back to their base ones, sharers to movers and powered to
        /// unpowered. Sources and base states stay as they are.
        /// </summary>
        private void resetPowerOverlay()
        {
            // Cleared at the start, so a later deletion can set it again for the next pass.
            resetPower = false;
            // After this pass, only sources can seed propagation, so the overlay rebuilds outward
            // from the reactors.
            for (int i = 0; i < powerOverlay.Length; i++)
            {
                PowerConnectTracker working = powerOverlay[i];
                switch (working)
                {
                    case PowerConnectTracker.no_power:
                        break;
                    case PowerConnectTracker.unprocessed_mover:
                        break;
                    case PowerConnectTracker.creates_power:
                        break;
                    case PowerConnectTracker.share_power:
                        powerOverlay[i] = PowerConnectTracker.unprocessed_mover;
                        break;
                    case PowerConnectTracker.has_power:
                        powerOverlay[i] = PowerConnectTracker.no_power;
                        break;
                }
            }
        }

        /// <summary>
        /// Takes an exisiting modules array and searches it by determining the module type from design and tiles, compiling modules and ModTiles[] accordingly.
        /// </summary>
        private void setTiles()
        {
            // Every module record is rebuilt below. The old records and their owner links are
            // dropped.
            modules.Clear();
            // Every tile's art is first shrunk to zero size. A cell that no module claims below
            // then has an empty source rectangle.
            foreach (ModTile target in tiles)
            {
                target.artSource.Height = 0;
                target.artSource.Width = 0;
            }
            // Both totals are recomputed from scratch, unlike the running adjustments in
            // redrawTile.
            currentCost = 0;
            integrity = 0;
            // Scans every cell in row-major order. Each anchor colour becomes one module record.
            for (int i = 0; i < numTiles; i++)
            {
                Module mod = TILEBAG.getModule(design[i]);
                if (mod != null)
                {
                    PowerConnectTracker thisType = getPowertrackType(mod);
                    ModTile[] parts = new ModTile[mod.tiles.Count()];
                    // The module's cost is counted once, at its anchor.
                    currentCost += (ulong)mod.cost;
                    if (mod.type == ModuleType.structure)
                    {
                        Structure strux = mod as Structure;
                        integrity += strux.integrityAdded;
                    }
                    for (int j = 0; j < mod.tiles.Count(); j++)
                    {
                        int altX = mod.tiles[j].X / 16;
                        int altY = (mod.tiles[j].Y / 16) * designWidth;
                        int altI = altX + altY + i;
                        //lets try this again.
                        if (altI < 0 || altI >= design.Length || i % designWidth + altX >= designWidth || i % designWidth + altX < 0)
                        {
                            // Off-grid or row-wrapping footprint cells are skipped, as in
                            // redrawTile.
                            continue;
                        }
                        // Writes into existing entries, so prepareTiles must already have filled
                        // tiles[] for every cell.
                        tiles[altI].artSource = new Rectangle(mod.tiles[j].U, mod.tiles[j].V, 16, 16);
                        tiles[altI].Y = j;
                        tiles[altI].inside = mod.tiles[j].inside;
                        tiles[altI].blocking = mod.tiles[j].blocking;
                        tiles[altI].airBlocking = mod.tiles[j].airBlocking;
                        tiles[altI].connectUp = mod.tiles[j].connectUp;
                        tiles[altI].connectDown = mod.tiles[j].connectDown;
                        tiles[altI].connectLeft = mod.tiles[j].connectLeft;
                        tiles[altI].connectRight = mod.tiles[j].connectRight;
                        tiles[altI].repairable = mod.tiles[j].repairable;
                        tiles[altI].tileSheet = mod.tileSheet;
                        tiles[altI].rotation = mod.rotation;
                        parts[j] = tiles[altI];
                        // The same power marking rule as in redrawTile.
                        if (thisType == PowerConnectTracker.no_power)
                        {
                            if (mod.tiles[j].connectUp || mod.tiles[j].connectDown || mod.tiles[j].connectLeft || mod.tiles[j].connectRight)
                            {
                                powerOverlay[altI] = thisType;
                            }
                        }
                        else
                        {
                            powerOverlay[altI] = thisType;
                        }
                    }
                    Structure energy = new Structure();
                    energy.type = mod.type;
                    energy.cost = mod.cost;
                    energy.setTiles(ref parts);
                    // The anchor cell index, as in redrawTile.
                    energy.location = i;
                    if (mod.type == ModuleType.structure)
                    {
                        Structure strux = mod as Structure;
                        energy.integrityAdded = strux.integrityAdded;
                    }
                    // The record is added whether or not every footprint cell was in bounds.
                    modules.Add(energy);
                }
            }
            // Crew cost counts every crew member after the first. With 5 crew and a crewCost of
            // 10, it adds 40.
            currentCost += (ulong)((numCrew - 1) * CONFIG.crewCost);

            // Turret prices come from metaData, so annotate must already have built the mount
            // menus for them to count.
            foreach (MetaNode node in metaData)
            {
                if (node.type == MetaNodeType.MountMenu)
                {
                    MountMenu mount = node as MountMenu;
                    // A mount whose selected turret has no price entry adds nothing to the cost.
                    try
                    {
                        currentCost += TURRET_BAG.turPrices[mount.selected];
                    }
                    catch { }
                }
            }

        }

        public override void Shutdown()
        {
            // Drops the snapshot buffers. Init allocates a new set the next time the screen opens.
            undoSteps = null;
            // The base screen's shutdown runs after the buffers are dropped.
            base.Shutdown();
        }

        //do drawing
        public override void Draw(GameTime gameTime, SpriteBatch batch)
        {
            // Clears to the background colour before any tile is drawn.
            SCREEN_MANAGER.Device.Clear(clearColor);
            // PointWrap keeps the 16-pixel art sharp at 1:1. NonPremultiplied matches textures
            // whose alpha is not premultiplied.
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullCounterClockwise);
            // Start of the tile pass. The brush pass resets it again.
            drawLocation = Vector2.Zero;
            // White means no tint. The overlay branch replaces it per cell.
            Color tempColor = Color.White;
            // tileRectangle is the source rectangle for floor and filler textures, taken at the
            // cell's world pixels.
            Rectangle tileRectangle = new Rectangle(0, 0, 16, 16);

            //first tiles
            //boundary stuff is not needed, that's done above. ya done good!
            if (pOverlayToggle.glow)
            {
                // Only the window computed in updateInput is drawn. The overlay and plain branches
                // differ only in tinting.
                for (int j = drawYStart; j < drawYEnd; j++)
                {
                    for (int i = drawXStart; i < drawXEnd; i++)
                    {
                        tileRectangle.X = i * 16;
                        tileRectangle.Y = j * 16;
                        drawLocation.X = tileRectangle.X;
                        // Each row is drawn 16 pixels lower than its grid position. Input
                        // subtracts one row from the cursor and mount menus add 16 to match.
                        drawLocation.Y = tileRectangle.Y + 16;
                        drawLocation -= cameraPos;
                        // Flat index of the cell being drawn, always inside the grid because of
                        // the clamped window.
                        int index = i + (j * designWidth);
                        // Interior cells get a floor texture drawn underneath the module art.
                        if (tiles[index].inside)
                        {
                            //draw interior lighting
                            tempColor = Color.White;
                            batch.Draw(SCREEN_MANAGER.TextureTiles[(int)TileFiller.scFloor],
                                drawLocation,
                                tileRectangle,
                                tempColor);
                        }
                        // The tint depends only on the cell's overlay state, not on its module.
                        PowerConnectTracker working = powerOverlay[index];
                        // Overlay tint by power state: blue for source, green for powered, yellow
                        // for sharer, red for unpowered users and movers, and untinted for cells
                        // with no power role.
                        switch (working)
                        {
                            case PowerConnectTracker.creates_power:
                                tempColor = Color.Blue;
                                break;
                            case PowerConnectTracker.has_power:
                                tempColor = Color.Green;
                                break;
                            case PowerConnectTracker.share_power:
                                tempColor = Color.Yellow;
                                break;
                            case PowerConnectTracker.no_power:
                                tempColor = Color.Red;
                                break;
                            case PowerConnectTracker.unprocessed_mover:
                                tempColor = Color.Red;
                                break;
                            default:
                                tempColor = Color.White;
                                break;
                        }
                        // A non-negative tileSheet selects TileArt. Negative values select filler
                        // textures.
                        if (tiles[index].tileSheet >= 0)
                        {
                            // The rotation value comes from the module definition, through the
                            // tile.
                            switch (tiles[index].rotation)
                            {
                                case 0:
                                    batch.Draw(SCREEN_MANAGER.TileArt[tiles[index].tileSheet],
                                        drawLocation,
                                        tiles[index].artSource,
                                        tempColor);
                                    break;
                                // Rotation spins the sprite around its top-left corner. Adding
                                // backOne, upOne or both moves it back into its own 16x16 cell for
                                // a 90, 180 or 270 degree turn.
                                case 1:
                                    // A 90-degree turn about the top-left corner moves the sprite
                                    // to the left of its cell, and backOne moves it 16 pixels
                                    // right again.
                                    batch.Draw(SCREEN_MANAGER.TileArt[tiles[index].tileSheet],
                                        drawLocation + backOne,
                                        tiles[index].artSource,
                                        tempColor,
                                        (float)(Math.PI / 2),
                                        Vector2.Zero,
                                        1.0f,
                                        SpriteEffects.None,
                                        1.0f);
                                    break;
                                case 2:
                                    batch.Draw(SCREEN_MANAGER.TileArt[tiles[index].tileSheet],
                                        drawLocation + backOne + upOne,
                                        tiles[index].artSource,
                                        tempColor,
                                        (float)(Math.PI),
                                        Vector2.Zero,
                                        1.0f,
                                        SpriteEffects.None,
                                        1.0f);
                                    break;
                                case 3:
                                    batch.Draw(SCREEN_MANAGER.TileArt[tiles[index].tileSheet],
                                        drawLocation + upOne,
                                        tiles[index].artSource,
                                        tempColor,
                                        -(float)(Math.PI / 2),
                                        Vector2.Zero,
                                        1.0f,
                                        SpriteEffects.None,
                                        1.0f);
                                    break;
                                case 4:
                                    // Slots 4 to 7 are flipped variants. Slots 6 and 7 combine a
                                    // quarter turn with a flip.
                                    batch.Draw(SCREEN_MANAGER.TileArt[tiles[index].tileSheet],
                                        drawLocation,
                                        tiles[index].artSource,
                                        tempColor,
                                        0,
                                        Vector2.Zero,
                                        1.0f,
                                        SpriteEffects.FlipHorizontally,
                                        1.0f);
                                    break;
                                case 5:
                                    batch.Draw(SCREEN_MANAGER.TileArt[tiles[index].tileSheet],
                                        drawLocation,
                                        tiles[index].artSource,
                                        tempColor,
                                        0,
                                        Vector2.Zero,
                                        1.0f,
                                        SpriteEffects.FlipVertically,
                                        1.0f);
                                    break;
                                case 6:
                                    // With Deferred sorting the layer depth argument has no
                                    // effect, so the 0.0 here and the 1.0 elsewhere do not change
                                    // the draw order.
                                    batch.Draw(SCREEN_MANAGER.TileArt[tiles[index].tileSheet],
                                        drawLocation + upOne,
                                        tiles[index].artSource,
                                        tempColor,
                                        -(float)(Math.PI / 2),
                                        Vector2.Zero,
                                        1.0f,
                                        SpriteEffects.FlipHorizontally,
                                        0.0f);
                                    break;
                                case 7:
                                    batch.Draw(SCREEN_MANAGER.TileArt[tiles[index].tileSheet],
                                        drawLocation + upOne,
                                        tiles[index].artSource,
                                        tempColor,
                                        -(float)(Math.PI / 2),
                                        Vector2.Zero,
                                        1.0f,
                                        SpriteEffects.FlipVertically,
                                        0.0f);
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            // A negative tileSheet selects a built-in filler texture: -1 maps to
                            // TextureTiles[0], -2 to [1], and so on.
                            int hope = -tiles[index].tileSheet;
                            // Turns -1 into 0, -2 into 1 and so on.
                            hope--;//this could be a pain.
                            // The no-block debug filler is drawn with the block texture.
                            if (hope == (int)TileFiller.scDebugNoBlock)
                            {
                                batch.Draw(SCREEN_MANAGER.TextureTiles[(int)TileFiller.scDebugBlock],
                                    drawLocation,
                                    tileRectangle,
                                    tempColor);
                            }
                            else
                            {
                                // The filler is sampled at world pixels, so with PointWrap a
                                // repeating texture stays fixed to the grid while the camera
                                // moves.
                                batch.Draw(SCREEN_MANAGER.TextureTiles[hope],
                                    drawLocation,
                                    tileRectangle,
                                    tempColor);
                            }
                        }
                    }
                }
            }
            else
            {
                // Plain view: the same layout and rotation handling without the overlay tint.
                for (int j = drawYStart; j < drawYEnd; j++)
                {
                    for (int i = drawXStart; i < drawXEnd; i++)
                    {
                        tileRectangle.X = i * 16;
                        tileRectangle.Y = j * 16;
                        drawLocation.X = tileRectangle.X;
                        drawLocation.Y = tileRectangle.Y + 16;
                        drawLocation -= cameraPos;
                        // Same flat index as in the overlay branch.
                        int index = i + (j * designWidth);
                        // tempColor is white throughout this branch, so tiles are drawn untinted.
                        if (tiles[index].inside)
                        {
                            //draw interior lighting
                            batch.Draw(SCREEN_MANAGER.TextureTiles[(int)TileFiller.scFloor],
                                drawLocation,
                                tileRectangle,
                                tempColor);
                        }
                        // The same choice between TileArt and filler textures as in the overlay
                        // branch.
                        if (tiles[index].tileSheet >= 0)
                        {
                            switch (tiles[index].rotation)
                            {
                                case 0:
                                    batch.Draw(SCREEN_MANAGER.TileArt[tiles[index].tileSheet],
                                        drawLocation,
                                        tiles[index].artSource,
                                        tempColor);
                                    break;
                                case 1:
                                    batch.Draw(SCREEN_MANAGER.TileArt[tiles[index].tileSheet],
                                        drawLocation + backOne,
                                        tiles[index].artSource,
                                        tempColor,
                                        (float)(Math.PI / 2),
                                        Vector2.Zero,
                                        1.0f,
                                        SpriteEffects.None,
                                        1.0f);
                                    break;
                                case 2:
                                    batch.Draw(SCREEN_MANAGER.TileArt[tiles[index].tileSheet],
                                        drawLocation + backOne + upOne,
                                        tiles[index].artSource,
                                        tempColor,
                                        (float)(Math.PI),
                                        Vector2.Zero,
                                        1.0f,
                                        SpriteEffects.None,
                                        1.0f);
                                    break;
                                case 3:
                                    batch.Draw(SCREEN_MANAGER.TileArt[tiles[index].tileSheet],
                                        drawLocation + upOne,
                                        tiles[index].artSource,
                                        tempColor,
                                        -(float)(Math.PI / 2),
                                        Vector2.Zero,
                                        1.0f,
                                        SpriteEffects.None,
                                        1.0f);
                                    break;
                                case 4:
                                    batch.Draw(SCREEN_MANAGER.TileArt[tiles[index].tileSheet],
                                        drawLocation,
                                        tiles[index].artSource,
                                        tempColor,
                                        0,
                                        Vector2.Zero,
                                        1.0f,
                                        SpriteEffects.FlipHorizontally,
                                        1.0f);
                                    break;
                                case 5:
                                    batch.Draw(SCREEN_MANAGER.TileArt[tiles[index].tileSheet],
                                        drawLocation,
                                        tiles[index].artSource,
                                        tempColor,
                                        0,
                                        Vector2.Zero,
                                        1.0f,
                                        SpriteEffects.FlipVertically,
                                        1.0f);
                                    break;
                                case 6:
                                    batch.Draw(SCREEN_MANAGER.TileArt[tiles[index].tileSheet],
                                        drawLocation + upOne,
                                        tiles[index].artSource,
                                        tempColor,
                                        -(float)(Math.PI / 2),
                                        Vector2.Zero,
                                        1.0f,
                                        SpriteEffects.FlipHorizontally,
                                        0.0f);
                                    break;
                                case 7:
                                    batch.Draw(SCREEN_MANAGER.TileArt[tiles[index].tileSheet],
                                        drawLocation + upOne,
                                        tiles[index].artSource,
                                        tempColor,
                                        -(float)(Math.PI / 2),
                                        Vector2.Zero,
                                        1.0f,
                                        SpriteEffects.FlipVertically,
                                        0.0f);
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            int hope = -tiles[index].tileSheet;
                            hope--;//this could be a pain.
                            if (hope == (int)TileFiller.scDebugNoBlock)
                            {
                                batch.Draw(SCREEN_MANAGER.TextureTiles[(int)TileFiller.scDebugBlock],
                                    drawLocation,
                                    tileRectangle,
                                    tempColor);
                            }
                            else
                            {
                                // The filler texture is again sampled at world pixels.
                                batch.Draw(SCREEN_MANAGER.TextureTiles[hope],
                                    drawLocation,
                                    tileRectangle,
                                    tempColor);
                            }
                        }
                    }
                }
            }

            // Reset so the previews start untinted unless a placement check turns them red or
            // yellow.
            tempColor = Color.White;

            //then brush
            drawLocation = Vector2.Zero;
            // Walks every cell only to find the pixel position of the cursor and mirror anchors.
            // At i = 0 the first branch adds one row, which matches the 16-pixel tile offset.
            for (int i = 0; i < numTiles; i++)
            {
                // Example on a 50-wide grid: at i = 50, X resets to 0 and Y becomes 32, one row
                // lower than grid row 1, matching the tiles.
                if (i % (designWidth) == 0)
                {
                    drawLocation.X = 0;
                    drawLocation.Y += tileHeight;
                }
                else
                {
                    drawLocation.X += tileWidth;
                }
                // The main preview is drawn only at the cursor's cell. mouseIndex is -1 off the
                // grid, so nothing is drawn there.
                if (i == mouseIndex)
                {

                    // Red means the main placement is blocked. Yellow means it is allowed but the
                    // mirrored copy is not. The colour carries over into the mirror preview below.
                    if (!canPlace)
                    {
                        // tempColor keeps this value for the mirror preview later in the loop.
                        tempColor = Color.Red;
                    }
                    else
                    {
                        if (symmetryMode.glow && altPlace == false)
                        {
                            tempColor = Color.Yellow;
                        }
                    }
                    // With no brush there is nothing to preview.
                    if (brushMod != null)
                    {
                        for (int j = 0; j < brushMod.tiles.Length; j++)
                        {
                            // drawLocation here is the anchor cell's position in world pixels,
                            // shifted into screen space.
                            drawOffset = drawLocation - cameraPos;
                            // Footprint offsets are in pixels, so they are added directly.
                            drawOffset.X += brushMod.tiles[j].X;
                            drawOffset.Y += brushMod.tiles[j].Y;
                            // Preview tiles more than 28 pixels off screen are skipped.
                            if (drawOffset.X >= -28 && drawOffset.X < screenWidth + 28 &&
                                drawOffset.Y >= -28 && drawOffset.Y < screenHeight + 28)
                            {
                                // The art comes from the module tile's U, V on its sheet.
                                tileRect.X = brushMod.tiles[j].U;
                                tileRect.Y = brushMod.tiles[j].V;
                                // Same split as the tile pass: TileArt for sheets 0 and up, filler
                                // textures for negative sheets.
                                if (brushMod.tileSheet >= 0)
                                {
                                    switch (brushMod.rotation)
                                    {
                                        case 0:
                                            batch.Draw(SCREEN_MANAGER.TileArt[brushMod.tileSheet],
                                                drawOffset,
                                                tileRect,
                                                tempColor);
                                            break;
                                        case 1:
                                            batch.Draw(SCREEN_MANAGER.TileArt[brushMod.tileSheet],
                                                drawOffset + backOne,
                                                tileRect,
                                                tempColor,
                                                (float)(Math.PI / 2),
                                                Vector2.Zero,
                                                1.0f,
                                                SpriteEffects.None,
                                                1.0f);
                                            break;
                                        case 2:
                                            batch.Draw(SCREEN_MANAGER.TileArt[brushMod.tileSheet],
                                                drawOffset + backOne + upOne,
                                                tileRect,
                                                tempColor,
                                                (float)(Math.PI),
                                                Vector2.Zero,
                                                1.0f,
                                                SpriteEffects.None,
                                                1.0f);
                                            break;
                                        case 3:
                                            batch.Draw(SCREEN_MANAGER.TileArt[brushMod.tileSheet],
                                                drawOffset + upOne,
                                                tileRect,
                                                tempColor,
                                                -(float)(Math.PI / 2),
                                                Vector2.Zero,
                                                1.0f,
                                                SpriteEffects.None,
                                                1.0f);
                                            break;
                                        case 4:
                                            batch.Draw(SCREEN_MANAGER.TileArt[brushMod.tileSheet],
                                                drawOffset,
                                                tileRect,
                                                tempColor,
                                                0,
                                                Vector2.Zero,
                                                1.0f,
                                                SpriteEffects.FlipHorizontally,
                                                1.0f);
                                            break;
                                        case 5:
                                            batch.Draw(SCREEN_MANAGER.TileArt[brushMod.tileSheet],
                                                drawOffset,
                                                tileRect,
                                                tempColor,
                                                0,
                                                Vector2.Zero,
                                                1.0f,
                                                SpriteEffects.FlipVertically,
                                                1.0f);
                                            break;
                                        case 6:
                                            batch.Draw(SCREEN_MANAGER.TileArt[brushMod.tileSheet],
                                                drawOffset + upOne,
                                                tileRect,
                                                tempColor,
                                                -(float)(Math.PI / 2),
                                                Vector2.Zero,
                                                1.0f,
                                                SpriteEffects.FlipHorizontally,
                                                0.0f);
                                            break;
                                        case 7:
                                            batch.Draw(SCREEN_MANAGER.TileArt[brushMod.tileSheet],
                                                drawOffset + upOne,
                                                tileRect,
                                                tempColor,
                                                -(float)(Math.PI / 2),
                                                Vector2.Zero,
                                                1.0f,
                                                SpriteEffects.FlipVertically,
                                                0.0f);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else
                                {
                                    // Same negative-index mapping as in the tile pass.
                                    int hope = -brushMod.tileSheet;
                                    hope--;//this could be a pain.
                                    // Filler textures are sampled at the tile's world position, so
                                    // the wrapped pattern lines up with the grid.
                                    tileRectangle.X = (int)(drawOffset.X + cameraPos.X);
                                    tileRectangle.Y = (int)(drawOffset.Y + cameraPos.Y);
                                    batch.Draw(SCREEN_MANAGER.TextureTiles[hope],
                                        drawOffset,
                                        tileRectangle,
                                        tempColor);
                                }
                            }
                        }
                    }
                }
                // The mirror preview reuses the main placement's tint rule, so a blocked main
                // placement also shows the mirror in red.
                if (i == altIndex)
                {

                    // The same tint rule is applied again at the mirrored anchor.
                    if (!canPlace)
                    {
                        tempColor = Color.Red;
                    }
                    else
                    {
                        if (symmetryMode.glow && altPlace == false)
                        {
                            tempColor = Color.Yellow;
                        }
                    }
                    // The mirror is previewed with its own module, which may be a different
                    // rotation of the brush.
                    if (mirrorMod != null)
                    {
                        for (int j = 0; j < mirrorMod.tiles.Length; j++)
                        {
                            drawOffset = drawLocation - cameraPos;
                            drawOffset.X += mirrorMod.tiles[j].X;
                            drawOffset.Y += mirrorMod.tiles[j].Y;
                            // The same off-screen margin as for the main preview.
                            if (drawOffset.X >= -28 && drawOffset.X < screenWidth + 28 &&
                                drawOffset.Y >= -28 && drawOffset.Y < screenHeight + 28)
                            {
                                tileRect.X = mirrorMod.tiles[j].U;
                                tileRect.Y = mirrorMod.tiles[j].V;
                                // The same drawing steps as the main preview, using the mirror
                                // module's art.
                                if (mirrorMod.tileSheet >= 0)
                                {
                                    switch (mirrorMod.rotation)
                                    {
                                        case 0:
                                            batch.Draw(SCREEN_MANAGER.TileArt[mirrorMod.tileSheet],
                                                drawOffset,
                                                tileRect,
                                                tempColor);
                                            break;
                                        case 1:
                                            batch.Draw(SCREEN_MANAGER.TileArt[mirrorMod.tileSheet],
                                                drawOffset + backOne,
                                                tileRect,
                                                tempColor,
                                                (float)(Math.PI / 2),
                                                Vector2.Zero,
                                                1.0f,
                                                SpriteEffects.None,
                                                1.0f);
                                            break;
                                        case 2:
                                            batch.Draw(SCREEN_MANAGER.TileArt[mirrorMod.tileSheet],
                                                drawOffset + backOne + upOne,
                                                tileRect,
                                                tempColor,
                                                (float)(Math.PI),
                                                Vector2.Zero,
                                                1.0f,
                                                SpriteEffects.None,
                                                1.0f);
                                            break;
                                        case 3:
                                            batch.Draw(SCREEN_MANAGER.TileArt[mirrorMod.tileSheet],
                                                drawOffset + upOne,
                                                tileRect,
                                                tempColor,
                                                -(float)(Math.PI / 2),
                                                Vector2.Zero,
                                                1.0f,
                                                SpriteEffects.None,
                                                1.0f);
                                            break;
                                        case 4:
                                            batch.Draw(SCREEN_MANAGER.TileArt[mirrorMod.tileSheet],
                                                drawOffset,
                                                tileRect,
                                                tempColor,
                                                0,
                                                Vector2.Zero,
                                                1.0f,
                                                SpriteEffects.FlipHorizontally,
                                                1.0f);
                                            break;
                                        case 5:
                                            batch.Draw(SCREEN_MANAGER.TileArt[mirrorMod.tileSheet],
                                                drawOffset,
                                                tileRect,
                                                tempColor,
                                                0,
                                                Vector2.Zero,
                                                1.0f,
                                                SpriteEffects.FlipVertically,
                                                1.0f);
                                            break;
                                        case 6:
                                            batch.Draw(SCREEN_MANAGER.TileArt[mirrorMod.tileSheet],
                                                drawOffset + upOne,
                                                tileRect,
                                                tempColor,
                                                -(float)(Math.PI / 2),
                                                Vector2.Zero,
                                                1.0f,
                                                SpriteEffects.FlipHorizontally,
                                                0.0f);
                                            break;
                                        case 7:
                                            batch.Draw(SCREEN_MANAGER.TileArt[mirrorMod.tileSheet],
                                                drawOffset + upOne,
                                                tileRect,
                                                tempColor,
                                                -(float)(Math.PI / 2),
                                                Vector2.Zero,
                                                1.0f,
                                                SpriteEffects.FlipVertically,
                                                0.0f);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else
                                {
                                    // Filler for the mirror preview, sampled at world pixels like
                                    // the others.
                                    int hope = -mirrorMod.tileSheet;
                                    hope--;//this could be a pain.
                                    tileRectangle.X = (int)(drawOffset.X + cameraPos.X);
                                    tileRectangle.Y = (int)(drawOffset.Y + cameraPos.Y);
                                    batch.Draw(SCREEN_MANAGER.TextureTiles[hope],
                                        drawOffset,
                                        tileRectangle,
                                        tempColor);
                                }
                            }
                        }
                    }
                }
            }
            // drawLocation is set here for anything drawn after the previews.
            drawLocation = selectedPos;
            //then turret mounts
            foreach (MetaNode node in metaData)
            {
                node.draw(batch);
            }
            // The palette, the stat bar and the page label come next.
            modMenu.draw(batch);
            statBar.draw(batch);
            // The page backdrop is drawn under the page label.
            batch.Draw(SCREEN_MANAGER.MenuArt[25], pagePos, Color.White);
            // The origin is in unscaled text units, so the 1.5 scale grows the label around its
            // centre point.
            batch.DrawString(SCREEN_MANAGER.FFLarge, pageText, pageTextPos, Color.White, 0.0f, pageTextOrigin, 1.5f, SpriteEffects.None, 0);

            //then open mount menu
            if (activeMenu != null)
            {
                // An open dropdown draws above the nodes and the palette.
                activeMenu.draw(batch);
            }
            //and buttons, so they're always on top
            foreach (Clickable target in buttons)
            {
                // Buttons come last in this batch, so they cover anything else drawn here.
                target.Draw(batch);
            }

            // Ends this screen's batch before the base screen draws.
            batch.End();



            // The base screen's drawing runs after this batch has ended.
            base.Draw(gameTime, batch);
        }
    }
}
