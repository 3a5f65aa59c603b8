/*
 * Draws and drives a drag-and-drop inventory overlay for one crew member. It can also show an open
 * Storage container, a strip of ship cargo tabs, a page of log entries, or a nested crystal branch
 * grid. buildLayout turns the viewport size and CONFIG.uiScale into hit rectangles and maps each
 * one to a slot index. Each frame, update reads the mouse and keyboard, turns clicks into pick-up,
 * place, swap, split, transfer or use actions on crewCharacter, openStorage or openBranch, and
 * stores the input state for the next frame's edge checks; draw paints the same rectangles. The
 * item in hand lives in holding, and the heldLast fields record its origin so returnHeldItem can
 * put it back on shutdown or kick; during a battle session, actions are also reported through
 * sessref.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;
using System.Threading;

namespace CoOpSpRpG
{
    /// <summary>
    /// Inventory overlay for all inventory meants. All storage-based items use an object of type Storage to function.
    /// </summary>
    public class CharacterInventory : ScreenOverlay
    {
        /// <summary>
        /// Maps each crew-side rectangle to a crew slot index. Quick slots take 0–3, the 3×4 grid
        /// takes 4–15, utility takes 33, pants take 34 and shirt takes 35. Lookups rely on
        /// Rectangle value equality, so a rectangle from an older layout will not match once
        /// buildLayout has rebuilt this table. The pda and gene rectangles are deliberately not
        /// keys here; they are handled as plain click targets.
        /// </summary>
        Dictionary<Rectangle, int> slots = new Dictionary<Rectangle, int>();                //Data structure representing zones of storage space combined with the integer associated with it
        /// <summary>
        /// Holds the twelve grid rectangles plus shirt and pants, which buildLayout appends last.
        /// The hover, pick-up, place and right-click loops all walk this list, so equipment spots
        /// get the same treatment as grid cells. Quick slots and the utility spot are tested in
        /// separate passes.
        /// </summary>
        List<Rectangle> boxes = new List<Rectangle>();                                      //The boxes representing the data storage space
        /// <summary>
        /// The four quick slot rectangles, kept in slot order 0–3. Their position in the list
        /// equals their slot index, which draw compares against crewCharacter.heldSlot to highlight
        /// the active one.
        /// </summary>
        List<Rectangle> quickSlots = new List<Rectangle>();
        /// <summary>
        /// Keyed by crew slot index and giving the rectangle where that slot's icon is drawn. draw
        /// walks crewCharacter.inventory by index and skips any index that has no entry here.
        /// Indexes 33, 34 and 35 are drawn from the crew's utility, armor and vanity fields instead
        /// of from the array.
        /// </summary>
        Dictionary<int,Rectangle> iconSpots = new Dictionary<int, Rectangle>();             //Boxes representing the locations items can be drawn to

        /// <summary>
        /// Internal usage for slot tracking during drag and drop
        /// </summary>
        int heldLastSlot;

        /// <summary>
        /// Internal usage for slot tracking during drag and drop
        /// </summary>
        Point heldLastPoint;

        /// <summary>
        /// Internal usage for slot tracking during drag and drop
        /// </summary>
        int heldLastFromStorage;

        /// <summary>
        /// Internal usage for slot tracking during drag and drop
        /// </summary>
        CrystalBranch heldLastBranch;

        /// <summary>
        /// The item being held by left click
        /// </summary>
        InventoryItem holding;

        /// <summary>
        /// UI element
        /// </summary>
        Vector2 underlay;

        /// <summary>
        /// UI element
        /// </summary>
        Vector2 slotOne;

        /// <summary>
        /// UI element
        /// </summary>
        Vector2 slotTwo;

        /// <summary>
        /// UI element
        /// </summary>
        Vector2 slotThree;

        /// <summary>
        /// UI element
        /// </summary>
        Vector2 slotFour;
        
        /// <summary>
        /// The button to transfer all items from openStorage to the player, if applicable
        /// </summary>
        ImageButton transferAll;

        /// <summary>
        /// The button to place all items from the player to openStorage, if applicable
        /// </summary>
        ImageButton takeAll;

        /// <summary>
        /// The close button
        /// </summary>
        ImageButton close;

        /// <summary>
        /// Irrelevant.
        /// </summary>
        Vector2 mousePos;

        /// <summary>
        /// Removed items parked here. May be saved in the future.
        /// </summary>
        InventoryItem trash;

        /// <summary>
        /// Deletion box
        /// </summary>
        Rectangle garbage;

        /// <summary>
        /// For the trash can on the item being held
        /// </summary>
        Rectangle garbageIcon;

        /// <summary>
        /// Info spot on the player inventory overlay
        /// </summary>
        Rectangle pants;

        /// <summary>
        /// Info spot on the player inventory overlay
        /// </summary>
        Rectangle shirt;

        /// <summary>
        /// Info spot on the player inventory overlay
        /// </summary>
        Rectangle pda;

        /// <summary>
        /// Info spot on the player inventory overlay
        /// </summary>
        Rectangle utility;

        /// <summary>
        /// Info spot on the player inventory overlay
        /// </summary>
        Rectangle gene;

        /// <summary>
        /// Info spot on the player inventory overlay
        /// </summary>
        Rectangle utilityIcon;

        /// <summary>
        /// Selects the source rectangle on the in-game texture sheet representing the log entry icon
        /// </summary>
        Rectangle pdaSourceArt = new Rectangle(1728, 128, 64, 64);

        /// <summary>
        /// When a log entry is being converted, this flips to block simultaneous attempts
        /// </summary>
        bool logginItUp;

        /// <summary>
        /// UI element
        /// </summary>
        GuiElement baseCanvas;

        /// <summary>
        /// UI element
        /// </summary>
        InputField inputField;

        /// <summary>
        /// When converting a log entry text file, this is the full path of the file
        /// </summary>
        string textFileToConvert;

        /// <summary>
        /// Representaton of passive game character. 
        /// </summary>
        Crew crewCharacter;

        /// <summary>
        /// Represents a parallel game object to the player's inventory for storage purposes.
        /// </summary>
        Storage openStorage;

        /// <summary>
        /// Internal usage.
        /// </summary>
        Storage heldLastStorage;

        /// <summary>
        /// The source rectangles for each selectable inventory tab.
        /// </summary>
        Rectangle[] storageTabs;

        /// <summary>
        /// The drawing spot for text drawn to each selectable inventory tab.
        /// </summary>
        Vector2[] storageTabTextSpots;

        /// <summary>
        /// The names bearing the stored Storage objects in shipStores.
        /// </summary>
        string[] storageTabNames;

        /// <summary>
        /// Placed 17 pixels left of and 31 pixels above the layout corner, and only set when more
        /// than one cargo tab exists.
        /// </summary>
        Vector2 shipSpot;
        /// <summary>
        /// Where the tab strip background is drawn. It sits at the first storage box's X and the
        /// layout corner's Y, so the strip lines up with the storage grid.
        /// </summary>
        Vector2 tabSpot;
        /// <summary>
        /// Cargo tabs loaded from CHARACTER_DATA in DB mode. Index i pairs with storageTabs[i],
        /// storageTabTextSpots[i] and storageTabNames[i], and shutdown writes each tab back under
        /// the same index. Outside DB mode it stays the empty list it starts as.
        /// </summary>
        List<Storage> shipStores = new List<Storage>();

        /// <summary>
        /// Reset to 0 every time the tab strip is rebuilt.
        /// </summary>
        int tabFrameStart;

        /// <summary>
        /// Controls permissions to add or remove items from openStorage
        /// </summary>
        StorageAuthority authority;

        /// <summary>
        /// Returns if log entry storage is being used.
        /// </summary>
        bool logStorage;

        /// <summary>
        /// True only when the DB constructor ran with isDB set. shutdown saves every cargo tab back
        /// to CHARACTER_DATA only when this is set and a game is loaded.
        /// </summary>
        bool isDBStorage;

        /// <summary>
        /// Page number passed to CHARACTER_DATA.getLogs when the log book opens. Nothing in this
        /// class changes it from its default of 0.
        /// </summary>
        int logPage;

        /// <summary>
        /// Parent branches that were left behind while drilling into nested CrystalBranch items.
        /// pushBranch pushes the current branch and popBranch restores it. drawBranch prints the
        /// stack's depth so the player can see how many levels deep they are.
        /// </summary>
        Stack<CrystalBranch> branchStack = new Stack<CrystalBranch>();

        //Alters the inventory to be a combat tool
        BattleSessionSC sessref;

        /// <summary>
        /// Crystal Branch
        /// </summary>
        CrystalBranch openBranch;

        /// <summary>
        /// UI element
        /// </summary>
        List<Rectangle> branchBoxes;

        /// <summary>
        /// UI hit register
        /// </summary>
        Dictionary<Rectangle, Point> branchSlots;

        /// <summary>
        /// Recomputed every frame by updateMouseAction. It is only consumed by the log-entry
        /// canvas; the inventory logic below compares raw button states directly.
        /// </summary>
        MouseAction mouseClickState = MouseAction.none;

        /// <summary>
        /// Constructor for inventory overlay with Storage
        /// </summary>
        /// <param name="crew"></param>
        /// <param name="storage"></param>
        /// <param name="auth"></param>
        public CharacterInventory(Crew crew, Storage storage, StorageAuthority auth)
        {
            // Used when the caller already has a specific container to show beside the crew
            // inventory.
            authority = auth;
            crewCharacter = crew;
            openStorage = storage;
            logStorage = false;
            // buildLayout must run after openStorage is assigned. A non-null storage shifts the
            // whole layout left to make room, and its own boxes are built inside buildLayout.
            buildLayout();
            // Fired once per constructed overlay, after the layout exists.
            EVENTS.inventoryOpen();
        }

        /// <summary>
        /// Constructor for inventory overlay with default storage (save data)
        /// </summary>
        /// <param name="crew"></param>
        /// <param name="auth"></param>
        public CharacterInventory(Crew crew, StorageAuthority auth, bool isDB)
        {
            
            // DB mode shows the ship's cargo as switchable tabs and opens the first tab by
            // default.
            if (isDB)
            {
                shipStores = CHARACTER_DATA.getCargoTabs();
                List<string> names = CHARACTER_DATA.getCargoNames();
                // When the saved names don't line up with the tabs, generated names replace them
                // so storageTabNames always has exactly one entry per tab. draw and shutdown index
                // both arrays together. For example, three tabs with two names produce "Tab 0",
                // "Tab 1" and "Tab 2".
                if (names.Count != shipStores.Count)
                {
                    storageTabNames = new string[shipStores.Count];

                    for (int i = 0; i < shipStores.Count; i++)
                    {
                        storageTabNames[i] = "Tab " + i.ToString();
                    }
                }
                else
                {
                    storageTabNames = names.ToArray();
                }

                // With no cargo tabs, openStorage stays null and buildLayout falls back to the
                // narrow crew-only layout.
                if (shipStores.Count > 0)
                {
                    openStorage = shipStores.First();
                }
                // Only this branch sets isDBStorage, so cargo is saved on shutdown only for
                // overlays built from the database.
                isDBStorage = isDB;
            }
            else
            {
                // Without DB mode no container is shown and shipStores remains empty, so no tab
                // strip is built.
                openStorage = null;
            }
            authority = auth;
            crewCharacter = crew;
            
            logStorage = false;
            buildLayout();
            EVENTS.inventoryOpen();
        }

        /// <summary>
        /// Constructor for inventory overlay, without default storage or Storage DB
        /// </summary>
        /// <param name="crew"></param>
        /// <param name="auth"></param>
        public CharacterInventory(Crew crew, StorageAuthority auth)
        {
            // Crew-only overlay. With openStorage null, buildLayout centres the crew panel and the
            // transfer buttons stay hidden.
            openStorage = null;
            crewCharacter = crew;
            authority = auth;
            logStorage = false;
            buildLayout();
            EVENTS.inventoryOpen();
        }





        /// <summary>
        /// Prompts the user to locate a text file via file select dialogue to generate a LogEntry object
        /// </summary>
        public void logEntryFromFile()
        {
            // Blocks a second dialog from starting while one is already being shown.
            if (logginItUp)
            {
                return;
            }

            logginItUp = true;
            textFileToConvert = null;

            // Windows Forms dialogs require a single-threaded apartment, so the dialog runs on its
            // own thread marked STA instead of on the game thread.
            Thread t = new Thread(fileSelectDialogueBox);
            t.SetApartmentState(System.Threading.ApartmentState.STA);

            t.Start();

            // The calling thread polls every 100 ms until the dialog thread ends, so update and
            // the frame stall while the dialog is open. textFileToConvert is read only after this
            // loop, once the worker has finished writing it.
            while (t.IsAlive)
            {
                Thread.Sleep(100);
            }

            logginItUp = false;

            // textFileToConvert stays null when the dialog was cancelled, so no overlay is built
            // in that case.
            if (textFileToConvert != null)
            {
                setupLogEntryOverlay();
            }
        }



        /// <summary>
        /// Kickoff for text file converion
        /// </summary>
        void fileSelectDialogueBox()
        {

            // Runs on the worker thread started by logEntryFromFile. The dialog accepts a single
            // .txt file, starts in the process's current directory, and stores the chosen path
            // only when the user confirms with OK.
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();

            dlg.Filter = "Text files|*.txt";
            dlg.Title = "Select a plaintext document";
            dlg.Multiselect = false;
            dlg.InitialDirectory = Directory.GetCurrentDirectory();

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textFileToConvert = dlg.FileName;
            }
        }

        /// <summary>
        /// UI element
        /// </summary>
        void setupLogEntryOverlay()
        {
            // Path.GetFileNameWithoutExtension throws on malformed paths. In that case setup stops
            // before any event subscription or canvas is created, so there is nothing to undo. A
            // path ending in ship.txt gives the name "ship".
            string name;
            try
            {
                name = Path.GetFileNameWithoutExtension(textFileToConvert);
            }
            catch
            {
                //shenanigans
                return;
            }
            // Subscribing to the window's TextInput routes typed characters through
            // Window_TextInput and keyboardCharacterEntered into InputChar and then the field.
            // clearLogEntryOverlay, shutdown and kicked all unsubscribe.
            SCREEN_MANAGER.game.winForm.TextInput += Window_TextInput;
            // A vertical canvas 420 by 224, placed 40 pixels from the left and 110 pixels above
            // the vertical centre. Its children stack top to bottom in the order they are added.
            baseCanvas = new Canvas("dialog under", SCREEN_MANAGER.white, 40, SCREEN_MANAGER.Device.Viewport.Height / 2 - 110, 0, 0, 420, 224, SortType.vertical);
            baseCanvas.addLabel("Create log entry with the following attributes", SCREEN_MANAGER.FF14, 8, 6, 412, 40, CONFIG.textColorMedium);
            baseCanvas.addLabel("Name: " + name, SCREEN_MANAGER.FF14, 8, 6, 412, 40, CONFIG.textColorMedium);
            baseCanvas.addLabel("Description:", SCREEN_MANAGER.FF14, 8, 6, 412, 40, CONFIG.textColorMedium);
            // The cast keeps a typed reference so submitAction can read inputFieldValue and
            // InputChar can forward keystrokes to it.
            inputField = (InputField)baseCanvas.AddInputField("", SCREEN_MANAGER.white, 4, 8, 412, 32, null, SCREEN_MANAGER.FF14, CONFIG.textBrightColor, TextInputType.textFull);
            // A horizontal sub-canvas, so Submit and Close sit side by side under the description
            // field.
            GuiElement buttons = baseCanvas.AddCanvas("button canvas", SCREEN_MANAGER.white, 0, 8, 220, 30, SortType.horizontal);
            buttons.AddButton("Submit", SCREEN_MANAGER.white, 2, 2, 106, 26,submitAction,SCREEN_MANAGER.FF14,CONFIG.textBrightColor);
            buttons.AddButton("Close", SCREEN_MANAGER.white, 2, 2, 106, 26, closeAction, SCREEN_MANAGER.FF14, CONFIG.textBrightColor);
        }

        /// <summary>
        /// UI element
        /// </summary>
        void clearLogEntryOverlay()
        {
            // Unsubscribing comes first so no keystroke can reach the field after it is gone.
            // Nulling baseCanvas returns update to normal inventory handling and stops draw from
            // painting the dialog.
            SCREEN_MANAGER.game.winForm.TextInput -= Window_TextInput;
            inputField = null;
            baseCanvas = null;
        }

        /// <summary>
        /// UI element
        /// </summary>
        /// <param name="sender"></param>
        void closeAction(GuiElement sender)
        {
            // Discards the dialog without creating a log entry.
            clearLogEntryOverlay();
        }
        
        /// <summary>
        /// Kickoff for creating a LogEntry and placing it in hand
        /// </summary>
        /// <param name="sender"></param>
        void submitAction(GuiElement sender)
        {
            // The new log entry becomes the held item, so the next left click places it like any
            // other item. The description comes from whatever the input field holds at the moment
            // of submission.
            holding = LogEntryRev2.fromTextFile(textFileToConvert, inputField.inputFieldValue);
            clearLogEntryOverlay();
        }

        /// <summary>
        /// UI element
        /// </summary>
        public override void resize()
        {
            // Rebuilds every rectangle from the new viewport. The held item, the open storage and
            // the open branch are kept as they are.
            buildLayout();
        }

        /// <summary>
        /// UI element
        /// </summary>
        void openLogBook()
        {
            // When a game is loaded, openStorage switches to the current log page and logStorage
            // is set. That hides the transfer buttons and blocks placing into or taking from it
            // through the normal storage paths. Without a game, debug mode opens the text-file
            // picker instead.
            if (PLAYER.currentGame != null)
            {
                openStorage = CHARACTER_DATA.getLogs(logPage);
                logStorage = true;
                buildLayout();
            }
            else
            {
                if (PLAYER.debugMode)
                {
                    logEntryFromFile();
                }
            }
        }

        /// <summary>
        /// Rebuilds every hit rectangle, slot mapping and button from the current viewport. Every
        /// size is a design pixel value multiplied by CONFIG.uiScale and truncated to int. At
        /// uiScale 1.5, for example, a slot is 96 pixels wide and slots repeat every 105 pixels. It
        /// must run again whenever openStorage changes size or the viewport resizes, because click
        /// handling matches against exactly these rectangles.
        /// </summary>
        void buildLayout()
        {
            int cW = SCREEN_MANAGER.Device.Viewport.Width;
            int cH = SCREEN_MANAGER.Device.Viewport.Height;

            // The storage builds its own boxes first, because the tab strip below reads
            // openStorage.boxes[0] to position itself.
            if (openStorage != null)
            {
                openStorage.build(cW, cH);
            }

            // Comparing GetType exactly means only a session whose runtime type is BattleSessionSC
            // turns on battle mode; any other session clears sessref. While sessref is set,
            // pick-ups, drops and transfers are reported to the session.
            if (PLAYER.currentSession != null)
            {
                if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
                {
                    sessref = PLAYER.currentSession as BattleSessionSC;
                }
                else
                {
                    sessref = null;
                }
            }
            else
            {
                sessref = null;
            }

            Point corner;
            int x;
            int y;
            int s;
            Rectangle square;
            Rectangle iconSpot;
            // With a container open, the corner moves 500 scaled pixels left of centre instead of
            // 200, which leaves room for the storage grid on the right. On a 1920×1080 viewport at
            // scale 1 this gives a corner of (460, 340), against (760, 340) without storage.
            if (openStorage != null)
            {
                corner = new Point(cW / 2 - (int)(500 * CONFIG.uiScale), cH / 2 - (int)(200 * CONFIG.uiScale));     //Calculates the drawing start point of the inventory overlay
                underlay = new Vector2(cW / 2 - (int)(500 * CONFIG.uiScale), cH / 2 - (int)(200 * CONFIG.uiScale));

                // The tab strip is built only when there are two or more cargo tabs; with zero or
                // one, no strip is built here.
                if (shipStores != null)
                {
                    if (shipStores.Count > 1)
                    {
                        shipSpot.Y = corner.Y - 31;
                        shipSpot.X = corner.X - 17;
                        int sy = corner.Y;
                        int sx = openStorage.boxes[0].X;
                        tabSpot = new Vector2(sx, sy);
                        tabFrameStart = 0;
                        sx = openStorage.boxes[0].X;
                        int n = shipStores.Count;
                        storageTabs = new Rectangle[n];
                        storageTabTextSpots = new Vector2[n];

                        // Tabs run left to right from the first storage box. Each is as wide as
                        // the MenuArt[212] sprite and separated by a 2-pixel gap, with its label
                        // 24 pixels in. With a sprite width of 100 the tabs start at x, x+102 and
                        // x+204. Every tab's storage is also built now, so switching tabs later
                        // needs no rebuild.
                        for (int i = 0; i < shipStores.Count; i++)
                        {
                            storageTabs[i] = new Rectangle(sx, sy, SCREEN_MANAGER.MenuArt[212].Width, SCREEN_MANAGER.MenuArt[212].Height);
                            storageTabTextSpots[i] = new Vector2(sx + 24, sy);
                            sx += SCREEN_MANAGER.MenuArt[212].Width;
                            sx += 2;
                            shipStores[i].build(cW, cH);
                        }
                    }
                }
            }
            else
            {
                corner = new Point(cW / 2 - (int)(200 * CONFIG.uiScale), cH / 2 - (int)(200 * CONFIG.uiScale));     //Calculates the drawing start point of the inventory overlay
                underlay = new Vector2(cW / 2 - (int)(200 * CONFIG.uiScale), cH / 2 - (int)(200 * CONFIG.uiScale));
            }

            // The two transfer buttons sit to the right of the crew grid at scaled offsets of 508
            // by 55 and 508 by 100 from the corner. The close button sits at 440 along the top
            // edge.
            transferAll = new ImageButton(SCREEN_MANAGER.MenuArt[170], null, null, 3);
            transferAll.position = new Vector2(corner.X + (int)(508 * CONFIG.uiScale), corner.Y + (int)(55 * CONFIG.uiScale));
            transferAll.scaling = true;
            takeAll = new ImageButton(SCREEN_MANAGER.MenuArt[169], null, null, 2);
            takeAll.position = new Vector2(corner.X + (int)(508 * CONFIG.uiScale), corner.Y + (int)(100 * CONFIG.uiScale));
            transferAll.scaling = true;
            close = new ImageButton(SCREEN_MANAGER.MenuArt[171], null, null, 1);
            close.position = new Vector2(corner.X + (int)(440 * CONFIG.uiScale), corner.Y);
            close.visible = true;
            close.scaling = true;

            //Quick slots
            y = corner.Y + (int)(35 * CONFIG.uiScale);
            // One running index, s, is shared by the quick slots and the grid, so the grid's
            // numbering continues at 4 where the quick slots stop at 3.
            s = 0;
            // Fresh collections on every rebuild mean rectangles from an older viewport can never
            // match a mouse test.
            slots = new Dictionary<Rectangle, int>();               //Empties out the hashtable
            boxes = new List<Rectangle>();                          //Empties out the list of boxes representing the layout
            quickSlots = new List<Rectangle>();
            iconSpots = new Dictionary<int, Rectangle>();
            x = corner.X + (int)(7 * CONFIG.uiScale);
            // Four 64-pixel quick slots placed every 70 pixels, leaving a 6-pixel gap, and mapped
            // to slots 0–3.
            for (int i = 0; i < 4; i++)
            {
                square = new Rectangle(x, y, (int)(64 * CONFIG.uiScale), (int)(64 * CONFIG.uiScale));    //Calculates the rectangle space representing data and it's physical representation
                quickSlots.Add(square);
                slots[square] = s;                                                      //Adds the space to the hashtable with the data int
                iconSpot = new Rectangle(x, y, (int)(64 * CONFIG.uiScale), (int)(64 * CONFIG.uiScale));
                iconSpots[s] = iconSpot;
                s++;
                x += (int)(70 * CONFIG.uiScale);
            }
            // Positions for the digit labels 1–4. The first sits 2 pixels right of and 3 pixels
            // above the first quick slot, and each next one is 70 pixels further along, matching
            // the slot pitch.
            slotOne = new Vector2(corner.X + (int)(7 * CONFIG.uiScale), corner.Y + (int)(35 * CONFIG.uiScale));
            slotOne.X += (int)(2 * CONFIG.uiScale);
            slotOne.Y -= (int)(3 * CONFIG.uiScale);
            slotTwo = slotOne;
            slotTwo.X += (int)(70 * CONFIG.uiScale);
            slotThree = slotTwo;
            slotThree.X += (int)(70 * CONFIG.uiScale);
            slotFour = slotThree;
            slotFour.X += (int)(70 * CONFIG.uiScale);

            // The grid starts 112 scaled pixels below the corner: 3 rows of 4, columns 70 apart
            // and rows 69 apart, mapped to slots 4–15 in row-major order. For example, row 1,
            // column 2 becomes slot 4 + 1×4 + 2 = 10.
            y = corner.Y + (int)(112 * CONFIG.uiScale);
            for (int j = 0; j < 3; j++)                                                 //The three layers the inventory is 
            {
                x = corner.X + (int)(7 * CONFIG.uiScale);
                for (int i = 0; i < 4; i++)                                             //The 4 sub-boxes per layer
                {
                    square = new Rectangle(x, y, (int)(64 * CONFIG.uiScale), (int)(64 * CONFIG.uiScale));    //Calculates the rectangle space representing data and it's physical representation
                    boxes.Add(square);
                    slots[square] = s;                                                  //Adds the space to the hashtable with the data int
                    iconSpot = new Rectangle(x, y, (int)(64 * CONFIG.uiScale), (int)(64 * CONFIG.uiScale));
                    iconSpots[s] = iconSpot;
                    s++;
                    x += (int)(70 * CONFIG.uiScale);
                }
                y += (int)(69 * CONFIG.uiScale);
            }

            //branch screen
            branchBoxes = new List<Rectangle>();
            // The branch grid is 5×5 with a 70-pixel pitch both ways and shares its top-left with
            // the quick slots. Each cell maps to Point(column, row), and the code uses that as
            // tiles[X][Y], so X indexes the outer array.
            branchSlots = new Dictionary<Rectangle, Point>();
            y = corner.Y + (int)(35 * CONFIG.uiScale);
            for (int i = 0; i < 5; i++) {
                x = corner.X + (int)(7 * CONFIG.uiScale);
                for (int j = 0; j < 5; j++) {
                    Rectangle rect = new Rectangle(x, y, (int)(64 * CONFIG.uiScale), (int)(64 * CONFIG.uiScale));
                    branchBoxes.Add(rect);
                    Point p = new Point(j, i);
                    branchSlots[rect] = p;
                    x += (int)(70 * CONFIG.uiScale);
                }
                y += (int)(70 * CONFIG.uiScale);
            }

            // The utility rectangle is two cells wide (129) and drawn as a panel, while its icon
            // and all mouse tests use the left 64-pixel square. Both map to slot 33.
            y = corner.Y + (int)(17 * CONFIG.uiScale);
            x = corner.X + (int)(296 * CONFIG.uiScale);
            utility = new Rectangle(x, y, (int)(129 * CONFIG.uiScale), (int)(64 * CONFIG.uiScale));
            utilityIcon = new Rectangle(x, y, (int)(64 * CONFIG.uiScale), (int)(64 * CONFIG.uiScale));
            slots[utility] = 33;
            iconSpots[33] = utilityIcon;

            // The pda is not a slot. Clicking it, or pressing B, opens the log book at the end of
            // the frame.
            y = corner.Y + (int)(17 * CONFIG.uiScale);
            x = corner.X + (int)(361 * CONFIG.uiScale);
            pda = new Rectangle(x, y, (int)(64 * CONFIG.uiScale), (int)(64 * CONFIG.uiScale));

            y = corner.Y + (int)(84 * CONFIG.uiScale);
            x = corner.X + (int)(430 * CONFIG.uiScale);
            // Shirt maps to slot 35 and pants to slot 34. Both are appended to boxes so the grid
            // loops handle them too. draw shows the crew's vanity item at 35 and their armor at
            // 34.
            shirt = new Rectangle(x, y, (int)(64 * CONFIG.uiScale), (int)(64 * CONFIG.uiScale));
            iconSpot = new Rectangle(x, y, (int)(64 * CONFIG.uiScale), (int)(64 * CONFIG.uiScale));
            boxes.Add(shirt);
            slots[shirt] = 35;
            iconSpots[35] = iconSpot;

            y = corner.Y + (int)(149 * CONFIG.uiScale);
            x = corner.X + (int)(430 * CONFIG.uiScale);
            pants = new Rectangle(x, y, (int)(64 * CONFIG.uiScale), (int)(64 * CONFIG.uiScale));
            iconSpot = new Rectangle(x, y, (int)(64 * CONFIG.uiScale), (int)(64 * CONFIG.uiScale));
            boxes.Add(pants);
            slots[pants] = 34;
            iconSpots[34] = iconSpot;

            y = corner.Y + (int)(192 * CONFIG.uiScale);
            x = corner.X + (int)(296 * CONFIG.uiScale);

            y = corner.Y + (int)(277 * CONFIG.uiScale);
            x = corner.X + (int)(430 * CONFIG.uiScale);
            // The gene spot is not a slot. Clicking it opens the player's genome in the branch
            // view.
            gene = new Rectangle(x, y, (int)(64 * CONFIG.uiScale), (int)(64 * CONFIG.uiScale));

            y = corner.Y + (int)(327 * CONFIG.uiScale);
            x = corner.X + (int)(214 * CONFIG.uiScale);
            // The garbage area and its icon share one rectangle. The area holds a single discarded
            // item that can be clicked back into the hand.
            garbage = new Rectangle(x, y, (int)(64 * CONFIG.uiScale), (int)(64 * CONFIG.uiScale));
            garbageIcon = new Rectangle(x, y, (int)(64 * CONFIG.uiScale), (int)(64 * CONFIG.uiScale));
        }

        /// <summary>
        /// Makes b the visible branch. The current branch, if any, is pushed first so a right-click
        /// can return to it. The first branch opened is not pushed, so the stack only ever holds
        /// parents of the visible branch.
        /// </summary>
        void pushBranch(CrystalBranch b) {
            if (openBranch != null) {
                branchStack.Push(openBranch);
                openBranch = b;
            } else {
                openBranch = b;
            }
        }

        /// <summary>
        /// Returns to the parent branch. At the top level it leaves branch view entirely, and if
        /// the branch being closed is the player's genome (same reference), the genome is saved
        /// first.
        /// </summary>
        void popBranch() {
            if (branchStack.Count > 0) {
                openBranch = branchStack.Pop();
            } else {
                if (openBranch == PLAYER.genome) {
                    CHARACTER_DATA.writeGenome(PLAYER.genome);
                }
                openBranch = null;
            }
        }

        /// <summary>
        /// Inputs the character sent to the UI elements
        /// </summary>
        /// <param name="character"></param>
        public void InputChar(char character)
        {
            // Keystrokes are forwarded only while the game window is active and the field has
            // focus. This handler is only subscribed while the log-entry dialog exists, which is
            // also when inputField is set.
            if (Game1.instance.IsActive)
            {
                if (inputField.hasFocus)
                {
                    inputField.InputCharacter(character);
                }
            }
        }

        /// <summary>
        /// Window event handler; it just forwards the typed character into the input chain.
        /// </summary>
        void Window_TextInput(object sender, TextInputEventArgs e)
        {
            keyboardCharacterEntered(e.Character);
        }

        /// <summary>
        /// Single forwarding step between the window handler and InputChar.
        /// </summary>
        void keyboardCharacterEntered(char character)
        {
            InputChar(character);
        }

        /// <summary>
        /// Classifies this frame's mouse edge into one MouseAction. Later checks overwrite earlier
        /// ones, so the priority from highest is shiftLeftClick, rightClick, rightDrag, leftDrag,
        /// leftClick, leftRelease, none. For example, a left release while the right button stays
        /// held ends up as rightDrag.
        /// </summary>
        void updateMouseAction(MouseState currentMouse, MouseState lastMouse, KeyboardState newState) {
            mouseClickState = MouseAction.none;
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
            if (currentMouse.LeftButton == ButtonState.Released && lastMouse.LeftButton == ButtonState.Pressed && newState.IsKeyDown(Keys.LeftShift)) {
                mouseClickState = MouseAction.shiftLeftClick;
            }
        }

        /// <summary>
        /// CharacterInventory Update
        /// </summary>
        /// <param name="elapsed"></param>
        /// <returns></returns>
        public override bool update(float elapsed)
        {
            // Items grabbed by the battle session are drained into the hand. If several were
            // queued, only the last one dequeued remains in holding.
            if (sessref != null) {
                while (sessref.grabbed.Count > 0) {
                    holding = sessref.grabbed.Dequeue();
                }
            }
            // The transfer buttons show only when a container is open and it is not the log book,
            // matching the conditions their click handlers check.
            transferAll.visible = (openStorage != null && !logStorage);
            takeAll.visible = (openStorage != null && !logStorage);

            KeyboardState newState = Keyboard.GetState();   //Grabs the state of the keyboard
            MouseState mouseState = Mouse.GetState();
            Keys[] keys = newState.GetPressedKeys();
            // oldMouse, oldState and oldKeys hold the previous frame's input. They are refreshed
            // at the end of update, so every release check here compares against exactly one frame
            // earlier.
            updateMouseAction(mouseState, oldMouse, newState);
            mousePos.X = mouseState.X;
            mousePos.Y = mouseState.Y;
            // A 1×1 rectangle at the cursor lets every Rectangle.Intersects call act as a
            // point-in-rectangle test.
            Rectangle source = new Rectangle(mouseState.X, mouseState.Y, 1, 1);     //Mouse collision box
            bool log = false;
            // While the log-entry dialog is open, it receives all mouse input and the inventory
            // ignores clicks. Escape closes only the dialog, not the whole overlay.
            if (baseCanvas != null)
            {
                baseCanvas.update(elapsed, source, mouseClickState);
                baseCanvas.mouseCheck(source, mouseClickState);
                if (newState.IsKeyDown(Keys.Escape) == false && oldState.IsKeyDown(Keys.Escape))
                {
                    clearLogEntryOverlay();
                }
            }
            else
            {
                // Releasing either of two configured key bindings closes the inventory, as does
                // releasing Escape below.
                if (CONFIG.keyBindings[8].wasJustReleased(oldKeys, keys, oldMouse, mouseState)) {
                    exitInventory = true;
                }
                if (CONFIG.keyBindings[4].wasJustReleased(oldKeys, keys, oldMouse, mouseState)) {
                    exitInventory = true;
                }

                if (newState.IsKeyDown(Keys.Escape) == false && oldState.IsKeyDown(Keys.Escape))
                {
                    exitInventory = true;
                }
                // B does not open the log immediately. It sets log, which is acted on after input
                // state is saved and only if the overlay is not exiting.
                if (newState.IsKeyDown(Keys.B) == false && oldState.IsKeyDown(Keys.B))
                {
                    log = true;
                }
                // Debug-only shortcut to the text-file picker. It blocks this frame until the
                // dialog closes.
                if (newState.IsKeyDown(Keys.Insert) == false && oldState.IsKeyDown(Keys.Insert) && PLAYER.debugMode)
                {
                    logEntryFromFile();
                }

                // The tooltip is cleared every frame and set again by whichever hover test
                // matches. When several match, the last one checked wins.
                SCREEN_MANAGER.toolTip = null;

                if (openStorage != null)
                {
                    // looking marks the storage as being viewed; shutdown and kicked clear it.
                    // Hover tooltips are skipped while the storage reports working.
                    openStorage.looking = true;
                    if (openStorage.working==false)
                    {
                        foreach (Rectangle r in openStorage.boxes)
                        {
                            if (source.Intersects(r))
                            {
                                InventoryItem temp = openStorage.seeItem(openStorage.slots[r]);
                                if (temp != null)
                                {
                                    SCREEN_MANAGER.toolTip = temp.toolTip;
                                }
                            }
                        }
                    }
                }
                // Debug-only N release replaces openStorage with a fresh 36-slot container full of
                // sample items. The layout is rebuilt before the items are assigned so the new
                // storage's boxes exist, and any previously open container is no longer shown.
                if (newState.IsKeyDown(Keys.N) == false && oldState.IsKeyDown(Keys.N) && PLAYER.debugMode)
                {
                    openStorage = new Storage(36, 6, 6);
                    openStorage.inventory = new InventoryItem[36];
                    buildLayout();
                    openStorage.inventory[0] = new ResearchLoot(400454);
                    openStorage.inventory[1] = new ResearchLoot(401043);
                    openStorage.inventory[2] = new ResearchLoot(401044);
                    openStorage.inventory[3] = new Extinguisher();
                    openStorage.inventory[4] = new NanoAura(RANDOM.Next(7), RANDOM.Next(9));
                    Shirt shirt = new Shirt(vanityItemType.captain_shirt);
                    InventoryItem digger = new Digger();
                    openStorage.inventory[5] = digger;
                    float multi = 12;
                    openStorage.inventory[6] = new Consumable(ConsumableType.incendium);
                    openStorage.inventory[7] = new TuningKit(12);
                    openStorage.inventory[8] = new ArtifactItem(12);
                    openStorage.inventory[9] = new ArtifactItem(12);
                    openStorage.inventory[10] = new InventoryItem(InventoryItemType.assorted_parts);
                    openStorage.inventory[11] = new StealthAura(5,5);
                    openStorage.inventory[12] = new Gun(29, GunSpawnFlags.none);
                    openStorage.inventory[13] = new InventoryItem(InventoryItemType.crystal_spore);

                    
                    multi = 10;
                    // Slots 14–21 get eight armor pieces with multi at 10, 13, 16 and so on up to
                    // 31.
                    for (int i = 14; i < 22; i++)
                    {
                        openStorage.inventory[i] = new CrewArmor(multi, ArmorSpawnFlags.none);
                        multi += 3;
                    }
                    uint seed;
                    int rangeGenes = 10;
                    // Slots 22–26 get crystal genes whose type is a random value from 0 to 9 cast
                    // to CrystalType.
                    for (int i = 22; i < 27; i++)
                    {
                        seed = (uint)RANDOM.Next(rangeGenes);
                        openStorage.inventory[i] = new CrystalGene((CrystalType)seed);
                    }
                    openStorage.inventory[27] = new CrystalBranch(3);
                    openStorage.inventory[28] = new InventoryItem(InventoryItemType.grey_goo);
                    openStorage.inventory[28].stackSize = ITEMBAG.getStackSize(InventoryItemType.grey_goo);
                    DataCore core = new DataCore(2);
                    core.addCategory(30);
                    openStorage.inventory[29] = core;
                    // Slots 30–35 get random item types from ITEMBAG's defaults, each set to that
                    // type's full stack size.
                    for (int i = 30; i < 36; i++) {
                        openStorage.inventory[i] = new InventoryItem(ITEMBAG.defaultValues.Keys.ToArray()[RANDOM.Next(ITEMBAG.defaultValues.Count)]);
                        openStorage.inventory[i].stackSize = ITEMBAG.getStackSize(openStorage.inventory[i].type);
                    }
                }
                // Branch view. The crew grid is not drawn or clickable, but the open storage still
                // is.
                if (openBranch != null) {
                    foreach (Rectangle rect in branchBoxes) {
                        if (source.Intersects(rect)) {
                            Point spot = branchSlots[rect];
                            // The branch grid is always 5×5, while tiles can be smaller or jagged.
                            // Both indexes are bounds-checked before a tile is read.
                            if (spot.X < openBranch.tiles.Length) {
                                if (spot.Y < openBranch.tiles[spot.X].Length) {
                                    if (openBranch.tiles[spot.X][spot.Y] != null) {
                                        SCREEN_MANAGER.toolTip = openBranch.tiles[spot.X][spot.Y].toolTip;
                                    }
                                }
                            }
                        }
                    }
                    if (mouseState.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed) {
                        if (holding != null) {
                            foreach (Rectangle r in branchBoxes) {
                                if (source.Intersects(r)) {
                                    // The held item is placed into a tile if the branch accepts
                                    // it. If it refuses and the tile holds a nested branch, the
                                    // view drills into that branch and the loop stops, keeping the
                                    // item in hand.
                                    if (openBranch.placeInSlot(holding, branchSlots[r])) {
                                        holding = null;
                                    } else {
                                        CrystalGene seen = openBranch.lookSlot(branchSlots[r]);
                                        if (seen != null) {
                                            if (seen.GetType() == typeof(CrystalBranch)) {
                                                pushBranch(seen as CrystalBranch);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            // An item still held after the branch pass can go into the open
                            // storage. With the split binding held, keyBindings[50], only one unit
                            // is moved.
                            if (holding != null) {
                                if (openStorage!=null && !openStorage.working) {
                                    foreach (Rectangle r in openStorage.boxes) {
                                        if (source.Intersects(r)) {
                                            if (CONFIG.keyBindings[50].isPressed(keys, mouseState) && holding.stackSize > 1) {
                                                InventoryItem divide = new InventoryItem(holding.type);
                                                divide.stackSize = 1;
                                                if (openStorage.placeInSlot(divide, openStorage.slots[r])) {
                                                    holding.stackSize -= 1;
                                                }
                                            } else {
                                                if (openStorage.placeInSlot(holding, openStorage.slots[r])) {
                                                    holding = null;
                                                } else {
                                                    InventoryItem check = openStorage.getItem(openStorage.slots[r]);
                                                    if (check != null) {
                                                        // getItem has emptied the slot, so the held item always
                                                        // fits there and the two items swap.
                                                        openStorage.placeInSlot(holding, openStorage.slots[r]);
                                                        holding = check;
                                                    }
                                                }
                                            }
                                            // The session is told of the drop whether or not the
                                            // placement succeeded, using the same split flag and
                                            // slot.
                                            if (sessref != null) {
                                                sessref.inventoryDrop(true, CONFIG.keyBindings[50].isPressed(keys, mouseState), openStorage.slots[r]);
                                            }
                                        }
                                    }
                                }
                            }
                        } else {
                            // With an empty hand, clicking a tile takes its content. Origin 2
                            // tells returnHeldItem to send the item back to this branch and point.
                            foreach (Rectangle r in branchBoxes) {
                                if (source.Intersects(r)) {
                                    holding = openBranch.takeSlot(branchSlots[r]);
                                    heldLastPoint = branchSlots[r];
                                    heldLastBranch = openBranch;
                                    heldLastFromStorage = 2;
                                }
                            }
                            // With an empty hand, a storage slot can also be picked up from branch
                            // view. The split binding takes half the stack, and origin 1 records
                            // the storage and slot for returnHeldItem.
                            if (openStorage != null) {
                                if (openStorage.working == false) {
                                    foreach (Rectangle r in openStorage.boxes) {
                                        if (source.Intersects(r)) {
                                            int check = openStorage.slots[r];
                                            if (CONFIG.keyBindings[50].isPressed(keys, mouseState)) {
                                                holding = openStorage.getHalfStack(check);
                                            } else {
                                                holding = openStorage.getItem(check);
                                            }
                                            heldLastSlot = check;
                                            heldLastStorage = (openStorage);
                                            heldLastFromStorage = 1;
                                            if (sessref != null) {
                                                if (holding != null) {
                                                    sessref.inventoryPickup(true, CONFIG.keyBindings[50].isPressed(keys, mouseState), openStorage.slots[r]);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Right-clicking a nested branch tile drills into it. A right-click anywhere
                    // else goes up one level, or out of branch view from the top level.
                    if (mouseState.RightButton == ButtonState.Released && oldMouse.RightButton == ButtonState.Pressed) {
                        bool escape = true;
                        foreach (Rectangle r in branchBoxes) {
                            if (source.Intersects(r)) {
                                CrystalGene seen = openBranch.lookSlot(branchSlots[r]);
                                if (seen != null) {
                                    if (seen.GetType() == typeof(CrystalBranch)) {
                                        escape = false;
                                        pushBranch(seen as CrystalBranch);
                                        break;
                                    }
                                }
                            }
                        }
                        if (escape) {
                            popBranch();
                        }
                    }
                } else {
                    // Normal view. Hover tooltips are checked for the grid, equipment spots, the
                    // utility icon and the quick slots.
                    foreach (Rectangle r in boxes)
                    {
                        if (source.Intersects(r))
                        {
                            if (slots.ContainsKey(r))
                            {
                                InventoryItem temp = crewCharacter.seeItem(slots[r]);
                                if (temp != null)
                                {
                                    SCREEN_MANAGER.toolTip = temp.toolTip;
                                }
                            }
                        }
                    }
                    if (source.Intersects(utilityIcon))
                    {
                        InventoryItem temp = crewCharacter.seeItem(slots[utility]);
                        if (temp != null)
                        {
                            SCREEN_MANAGER.toolTip = temp.toolTip;
                        }
                    }
                    foreach (Rectangle r in quickSlots)
                    {
                        if (source.Intersects(r))
                        {
                            InventoryItem temp = crewCharacter.seeItem(slots[r]);
                            if (temp != null)
                            {
                                SCREEN_MANAGER.toolTip = temp.toolTip;
                            }
                        }
                    }
                    // A readOnly overlay skips all of this and only honours the close button, in
                    // the else branch further down.
                    if (authority != StorageAuthority.readOnly)
                    {
                        if (mouseState.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed)
                        {
                            // Clicking a tab switches openStorage to that cargo tab with a sound.
                            // No rebuild is needed, because buildLayout already built every tab's
                            // boxes.
                            if (storageTabs!=null)
                            {
                                for (int i = 0; i < storageTabs.Length;i++)
                                {
                                    if (source.Intersects(storageTabs[i]))
                                    {
                                        openStorage = (shipStores[i]);
                                        SCREEN_MANAGER.GameSounds[1].play();
                                        break;
                                    }
                                }
                            }
                            if (source.Intersects(close.region))
                            {
                                exitInventory = true;
                            }
                            // Crew-to-storage transfer needs place permission and a non-log
                            // container that is not working. In battle the session performs it
                            // instead of the crew directly.
                            if (authority == StorageAuthority.placeOnly || authority == StorageAuthority.both)
                            {
                                if (source.Intersects(transferAll.region) && openStorage != null && openStorage.working == false && !logStorage)
                                {
                                    if (sessref != null)
                                    {
                                        sessref.inventoryTransferAll(false);
                                    }
                                    else
                                    {
                                        crewCharacter.transferAllItems(openStorage);
                                    }
                                }
                            }
                            // Storage-to-crew transfer needs take permission. The boolean passed
                            // to the session tells it which direction to move.
                            if (authority == StorageAuthority.takeOnly || authority == StorageAuthority.both)
                            {
                                if (source.Intersects(takeAll.region) && openStorage != null && openStorage.working == false && !logStorage)
                                {
                                    if (sessref != null)
                                    {
                                        sessref.inventoryTransferAll(true);
                                    }
                                    else
                                    {
                                        openStorage.transferAllItems(crewCharacter);
                                    }
                                }
                            }
                            if (source.Intersects(pda))
                            {
                                log = true;
                            }
                            // Left release with an item in hand: try each drop target in turn —
                            // grid and equipment, quick slots, utility, gene, garbage, then
                            // storage.
                            if (holding != null)                                                                //Item moving into the inventory
                            {
                                foreach (Rectangle r in boxes)                                                  //Loop 1 - Sees if the item is being placed in the owner's inventory
                                {
                                    if (source.Intersects(r))
                                    {
                                        if (slots.ContainsKey(r))
                                        {
                                            if (sessref != null)
                                            {
                                                sessref.inventoryDrop(false, CONFIG.keyBindings[50].isPressed(keys, mouseState), slots[r]);
                                            }
                                            // With the split binding held and more than one unit
                                            // in hand, a new single-unit item of the same type is
                                            // placed and the hand stack loses one only if that
                                            // placement succeeded.
                                            if (CONFIG.keyBindings[50].isPressed(keys, mouseState) && holding.stackSize > 1)                   //Left Control - Puts one instead of the entire stack
                                            {
                                                InventoryItem divide = new InventoryItem(holding.type);
                                                divide.stackSize = 1;
                                                if (crewCharacter.placeInSlot(divide, slots[r]))
                                                {
                                                    holding.stackSize -= 1;
                                                }
                                            }
                                            else
                                            {
                                                // The stack size is remembered before the attempt. A
                                                // failed placement that changed stackSize means part
                                                // of the stack went in, so the remainder stays in
                                                // hand. Only when nothing moved does it try a swap:
                                                // take the slot's item, place the held one, and
                                                // restore the old item if that fails.
                                                uint stackSize = holding.stackSize;
                                                if (crewCharacter.placeInSlot(holding, slots[r]))
                                                {
                                                    holding = null;
                                                }
                                                else
                                                {
                                                    if (holding.stackSize == stackSize)
                                                    {
                                                        InventoryItem check = crewCharacter.getItem(slots[r]);
                                                        if (check != null)
                                                        {
                                                            if (crewCharacter.placeInSlot(holding, slots[r]))
                                                            {
                                                                holding = check;
                                                            }
                                                            else
                                                            {
                                                                crewCharacter.placeInSlot(check, slots[r]);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Same placing, splitting and swapping rules as the grid, applied
                                // to the four quick slots.
                                foreach (Rectangle r in quickSlots)
                                {
                                    if (source.Intersects(r))
                                    {
                                        if (sessref != null) {
                                            if (holding != null) {
                                                sessref.inventoryDrop(false, CONFIG.keyBindings[50].isPressed(keys, mouseState), slots[r]);
                                            }
                                        }
                                        if (CONFIG.keyBindings[50].isPressed(keys, mouseState) && holding.stackSize > 1)                   //Left Control - Puts one instead of the entire stack
                                        {
                                            InventoryItem divide = new InventoryItem(holding.type);
                                            divide.stackSize = 1;
                                            if (crewCharacter.placeInSlot(divide, slots[r]))
                                            {
                                                holding.stackSize -= 1;
                                            }
                                        }
                                        else
                                        {
                                            uint stackSize = holding.stackSize;
                                            if (crewCharacter.placeInSlot(holding, slots[r]))
                                            {
                                                holding = null;
                                            }
                                            else
                                            {
                                                if (holding.stackSize == stackSize)
                                                {
                                                    InventoryItem check = crewCharacter.getItem(slots[r]);
                                                    if (check != null)
                                                    {
                                                        if (crewCharacter.placeInSlot(holding, slots[r]))
                                                        {
                                                            holding = check;
                                                        }
                                                        else
                                                        {
                                                            crewCharacter.placeInSlot(check, slots[r]);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // The utility spot has no split option and no partial-merge check.
                                // A failed placement goes straight to the swap attempt, restoring
                                // the old item if the swap also fails.
                                if (source.Intersects(utilityIcon))
                                {
                                    int check = slots[utility];
                                    if (sessref != null) {
                                        if (holding != null) {
                                            sessref.inventoryDrop(false, false, check);
                                        }
                                    }
                                    if (crewCharacter.placeInSlot(holding, check))
                                    {
                                        holding = null;
                                    }
                                    else
                                    {
                                        InventoryItem checkItem = crewCharacter.getItem(check);
                                        if (checkItem != null)
                                        {
                                            if (crewCharacter.placeInSlot(holding, check))
                                            {
                                                holding = checkItem;
                                            }
                                            else
                                            {
                                                crewCharacter.placeInSlot(checkItem, check);
                                            }
                                        }
                                    }
                                }
                                // Clicking the gene spot opens the genome branch even with an item
                                // in hand; the item stays held.
                                if (source.Intersects(gene) && PLAYER.currentGame!=null && PLAYER.genome!=null)
                                {
                                    pushBranch(PLAYER.genome);
                                }
                                // Only one discarded item is kept. Dropping a new one onto the
                                // garbage replaces whatever was there.
                                if (source.Intersects(garbage))
                                {
                                    trash = holding;
                                    holding = null;
                                }
                                // Storage drops respect authority. Full permission allows splits,
                                // partial merges and swaps. placeOnly allows placing but never a
                                // swap, since a swap would take an item out.
                                if (holding != null && openStorage != null && openStorage.working == false && !logStorage)
                                {
                                    foreach (Rectangle r in openStorage.boxes)
                                    {
                                        if (source.Intersects(r))
                                        {
                                            if (authority == StorageAuthority.both)
                                            {
                                                if (sessref != null)
                                                {
                                                    sessref.inventoryDrop(true, CONFIG.keyBindings[50].isPressed(keys, mouseState), openStorage.slots[r]);
                                                }
                                                if (CONFIG.keyBindings[50].isPressed(keys, mouseState) && holding.stackSize > 1)                   //Left Control - Puts one instead of the entire stack
                                                {
                                                    InventoryItem divide = new InventoryItem(holding.type);
                                                    divide.stackSize = 1;
                                                    if (openStorage.placeInSlot(divide, openStorage.slots[r]))
                                                    {
                                                        holding.stackSize -= 1;
                                                    }
                                                }
                                                else
                                                {
                                                    uint stackSize = holding.stackSize;
                                                    if (openStorage.placeInSlot(holding, openStorage.slots[r]))
                                                    {
                                                        holding = null;
                                                    }
                                                    else
                                                    {
                                                        if (holding.stackSize == stackSize)
                                                        {
                                                            InventoryItem check = openStorage.getItem(openStorage.slots[r]);
                                                            if (check != null)
                                                            {
                                                                openStorage.placeInSlot(holding, openStorage.slots[r]);
                                                                holding = check;
                                                            }
                                                        }
                                                    }
                                                }
                                                
                                            }
                                            else if (authority == StorageAuthority.placeOnly)
                                            {
                                                if (sessref != null)
                                                {
                                                    if (holding != null)
                                                    {
                                                        sessref.inventoryDrop(true, CONFIG.keyBindings[50].isPressed(keys, mouseState), openStorage.slots[r]);
                                                    }
                                                }
                                                if (CONFIG.keyBindings[50].isPressed(keys, mouseState) && holding.stackSize > 1)                   //Left Control - Puts one instead of the entire stack
                                                {
                                                    InventoryItem divide = new InventoryItem(holding.type);
                                                    divide.stackSize = 1;
                                                    if (openStorage.placeInSlot(divide, openStorage.slots[r]))
                                                    {
                                                        holding.stackSize -= 1;
                                                    }
                                                }
                                                else
                                                {
                                                    if (openStorage.placeInSlot(holding, openStorage.slots[r]))
                                                    {
                                                        holding = null;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Left release with an empty hand: pick up from the grid and
                                // equipment spots. The split binding takes half the stack, and
                                // origin 0 tells returnHeldItem to give the item back to the crew
                                // slot.
                                foreach (Rectangle r in boxes)
                                {
                                    if (source.Intersects(r))
                                    {
                                        if (slots.ContainsKey(r))
                                        {
                                            int check = slots[r];
                                            if (CONFIG.keyBindings[50].isPressed(keys, mouseState))
                                            {
                                                holding = crewCharacter.getHalfStack(check);
                                            }
                                            else
                                            {
                                                holding = crewCharacter.getItem(check);
                                            }
                                            heldLastSlot = check;
                                            heldLastFromStorage = 0;
                                            if (sessref != null)
                                            {
                                                if (holding != null)
                                                {
                                                    sessref.inventoryPickup(false, CONFIG.keyBindings[50].isPressed(keys, mouseState), slots[r]);
                                                }
                                            }
                                        }
                                    }
                                }
                                // Same pick-up rules for the quick slots.
                                foreach (Rectangle r in quickSlots)
                                {
                                    if (source.Intersects(r))
                                    {
                                        int check = slots[r];
                                        if (CONFIG.keyBindings[50].isPressed(keys, mouseState))
                                        {
                                            holding = crewCharacter.getHalfStack(check);
                                        }
                                        else
                                        {
                                            holding = crewCharacter.getItem(check);
                                        }
                                        heldLastSlot = check;
                                        heldLastFromStorage = 0;
                                        if (sessref != null) {
                                            if (holding != null) {
                                                sessref.inventoryPickup(false, CONFIG.keyBindings[50].isPressed(keys, mouseState), check);
                                            }
                                        }
                                    }
                                }
                                // The utility item is always picked up whole; no half-stack option
                                // applies here.
                                if (source.Intersects(utilityIcon))
                                {
                                    int check = slots[utility];
                                    holding = crewCharacter.getItem(check);
                                    heldLastSlot = check;
                                    heldLastFromStorage = 0;
                                    if (sessref != null) {
                                        if (holding != null) {
                                            sessref.inventoryPickup(false, false, check);
                                        }
                                    }
                                }
                                // Clicking the garbage empty-handed takes the discarded item back
                                // into the hand and empties the garbage.
                                if (source.Intersects(garbage) && trash!=null)
                                {
                                    holding = trash;
                                    trash = null;
                                }
                                if (source.Intersects(gene) && PLAYER.currentGame != null && PLAYER.genome != null) {
                                    pushBranch(PLAYER.genome);
                                }
                                // Picking up from storage needs take permission and a non-log
                                // container that is not working. Origin 1 plus heldLastStorage let
                                // the item return to this exact container and slot.
                                if (openStorage != null && openStorage.working == false && !logStorage)
                                {
                                    if ((authority == StorageAuthority.both) || authority == StorageAuthority.takeOnly)
                                    {
                                        foreach (Rectangle r in openStorage.boxes)
                                        {
                                            if (source.Intersects(r))
                                            {
                                                int check = openStorage.slots[r];
                                                if (CONFIG.keyBindings[50].isPressed(keys, mouseState))
                                                {
                                                    holding = openStorage.getHalfStack(check);
                                                }
                                                else
                                                {
                                                    holding = openStorage.getItem(check);
                                                }
                                                heldLastSlot = check;
                                                heldLastStorage = (openStorage);
                                                heldLastFromStorage = 1;
                                                if (sessref != null) {
                                                    if (holding != null) {
                                                        sessref.inventoryPickup(true, CONFIG.keyBindings[50].isPressed(keys, mouseState), check);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Right release: use, consume, open or transfer the item under the cursor,
                        // depending on whether a container is open and what authority allows.
                        if (mouseState.RightButton == ButtonState.Released && oldMouse.RightButton == ButtonState.Pressed)
                        {
                            if (source.Intersects(pda))
                            {
                                log = true;
                            }
                            if (source.Intersects(gene) && PLAYER.currentGame != null && PLAYER.genome != null)
                            {
                                pushBranch(PLAYER.genome);
                            }
                            // With a container open, right-clicking a crew slot first removes the
                            // item. Depending on its type it is consumed, opened as a branch, used
                            // through its skill, or sent to storage.
                            if (openStorage != null && openStorage.working == false)
                            {
                                foreach (Rectangle r in boxes)
                                {
                                    if (source.Intersects(r))
                                    {
                                        // takeOnly cannot place into storage, so every
                                        // non-consumed item here goes back to the same crew slot
                                        // after its skill, if any, runs.
                                        if (authority == StorageAuthority.takeOnly)
                                        {
                                            InventoryItem check = crewCharacter.getItem(slots[r]);
                                            if (check != null)
                                            {
                                                // A branch item goes back to its slot, then opens in
                                                // branch view; the break stops checking further
                                                // boxes.
                                                if (check.GetType() == typeof(CrystalBranch)) {
                                                    crewCharacter.placeInSlot(check, slots[r]);
                                                    pushBranch(check as CrystalBranch);
                                                    break;
                                                }
                                                // Consumables are not put back, so they leave the
                                                // inventory. Exotic matter adds refineValue ×
                                                // stackSize credits, biomass adds 100 capacity and
                                                // 100 exp per unit, and core nodes add one each. For
                                                // example, four biomass add 400 to both capacity and
                                                // exp.
                                                if (check.type == InventoryItemType.exotic_matter || check.type == InventoryItemType.dense_exotic_matter)
                                                {
                                                    CHARACTER_DATA.credits += check.refineValue * check.stackSize;
                                                    SCREEN_MANAGER.GameSounds[1].play();
                                                }
                                                else if (check.type == InventoryItemType.biomass)
                                                {
                                                    CHARACTER_DATA.capacity += 100 * check.stackSize;
                                                    CHARACTER_DATA.exp += 100 * check.stackSize;
                                                    SCREEN_MANAGER.GameSounds[1].play();
                                                }
                                                else if (check.type == InventoryItemType.core_node)
                                                {
                                                    CHARACTER_DATA.coreNodes += check.stackSize;
                                                    SCREEN_MANAGER.GameSounds[1].play();
                                                }
                                                else
                                                {
                                                    // An item with a registered skill is put back before
                                                    // useFromInventory runs, so the skill sees it in its
                                                    // slot.
                                                    if (SKILLBAG.skills.ContainsKey(check.skillID))
                                                    {
                                                        crewCharacter.placeInSlot(check, slots[r]);
                                                        SKILLBAG.skills[check.skillID].useFromInventory(crewCharacter, PROCESS_REGISTER.currentCosm, slots[r], check, sessref);
                                                    }
                                                    else
                                                    {
                                                        crewCharacter.placeInSlot(check, slots[r]);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // With place permission, items that are neither
                                            // consumed nor used by their skill move to storage:
                                            // through the session in battle, or to the first free
                                            // storage slot otherwise. If storage has no room they
                                            // return to their slot, and in log view they always
                                            // stay.
                                            InventoryItem check = crewCharacter.getItem(slots[r]);
                                            if (check != null)
                                            {
                                                if (check.GetType() == typeof(CrystalBranch)) {
                                                    crewCharacter.placeInSlot(check, slots[r]);
                                                    pushBranch(check as CrystalBranch);
                                                    break;
                                                }
                                                if (check.type == InventoryItemType.exotic_matter || check.type == InventoryItemType.dense_exotic_matter)
                                                {
                                                    CHARACTER_DATA.credits += check.refineValue * check.stackSize;
                                                    SCREEN_MANAGER.GameSounds[1].play();
                                                }
                                                else if (check.type == InventoryItemType.biomass)
                                                {
                                                    CHARACTER_DATA.capacity += 100 * check.stackSize;
                                                    CHARACTER_DATA.exp += 100 * check.stackSize;
                                                    SCREEN_MANAGER.GameSounds[1].play();
                                                }
                                                else if (check.type == InventoryItemType.core_node)
                                                {
                                                    CHARACTER_DATA.coreNodes += check.stackSize;
                                                    SCREEN_MANAGER.GameSounds[1].play();
                                                }
                                                else
                                                {
                                                    if (SKILLBAG.skills.ContainsKey(check.skillID))
                                                    {
                                                        crewCharacter.placeInSlot(check, slots[r]);
                                                        // useFromInventory returning false means the skill
                                                        // did not consume the click, so the item falls
                                                        // through to the transfer step.
                                                        if (!SKILLBAG.skills[check.skillID].useFromInventory(crewCharacter, PROCESS_REGISTER.currentCosm, slots[r], check, sessref))
                                                        {
                                                            if (!logStorage)
                                                            {
                                                                if (sessref != null)
                                                                {
                                                                    sessref.inventoryTransfer(false, slots[r]);
                                                                }
                                                                else
                                                                {
                                                                    // The item is taken out again because it was put
                                                                    // back before the skill ran.
                                                                    check = crewCharacter.getItem(slots[r]);
                                                                    if (!openStorage.placeInFirstSlot(check))
                                                                    {
                                                                        crewCharacter.placeInSlot(check, slots[r]);
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                crewCharacter.placeInSlot(check, slots[r]);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (logStorage)
                                                        {
                                                            crewCharacter.placeInSlot(check, slots[r]);
                                                        }
                                                        else
                                                        {
                                                            if (sessref != null)
                                                            {
                                                                sessref.inventoryTransfer(false, slots[r]);
                                                            }
                                                            else
                                                            {
                                                                if (!openStorage.placeInFirstSlot(check))
                                                                {
                                                                    crewCharacter.placeInSlot(check, slots[r]);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Same right-click rules as the grid, applied to the quick slots.
                                foreach (Rectangle r in quickSlots)
                                {
                                    if (source.Intersects(r))
                                    {
                                        if (authority == StorageAuthority.takeOnly)
                                        {
                                            InventoryItem check = crewCharacter.getItem(slots[r]);
                                            if (check != null) {
                                                if (check.GetType() == typeof(CrystalBranch)) {
                                                    crewCharacter.placeInSlot(check, slots[r]);
                                                    pushBranch(check as CrystalBranch);
                                                    break;
                                                }
                                                if (check.type == InventoryItemType.exotic_matter || check.type == InventoryItemType.dense_exotic_matter)
                                                {
                                                    CHARACTER_DATA.credits += check.refineValue * check.stackSize;
                                                    SCREEN_MANAGER.GameSounds[1].play();
                                                }
                                                else if (check.type == InventoryItemType.biomass)
                                                {
                                                    CHARACTER_DATA.capacity += 100 * check.stackSize;
                                                    CHARACTER_DATA.exp += 100 * check.stackSize;
                                                    SCREEN_MANAGER.GameSounds[1].play();
                                                }
                                                else if (check.type == InventoryItemType.core_node)
                                                {
                                                    CHARACTER_DATA.coreNodes += check.stackSize;
                                                    SCREEN_MANAGER.GameSounds[1].play();
                                                }
                                                else
                                                {
                                                    if (SKILLBAG.skills.ContainsKey(check.skillID))
                                                    {
                                                        crewCharacter.placeInSlot(check, slots[r]);
                                                        SKILLBAG.skills[check.skillID].useFromInventory(crewCharacter, PROCESS_REGISTER.currentCosm, slots[r], check, sessref);
                                                    }
                                                    else
                                                    {
                                                        crewCharacter.placeInSlot(check, slots[r]);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            InventoryItem check = crewCharacter.getItem(slots[r]);
                                            if (check != null)
                                            {
                                                if (check.GetType() == typeof(CrystalBranch)) {
                                                    crewCharacter.placeInSlot(check, slots[r]);
                                                    pushBranch(check as CrystalBranch);
                                                    break;
                                                }
                                                if (check.type == InventoryItemType.exotic_matter || check.type == InventoryItemType.dense_exotic_matter)
                                                {
                                                    CHARACTER_DATA.credits += check.refineValue * check.stackSize;
                                                    SCREEN_MANAGER.GameSounds[1].play();
                                                }
                                                else if (check.type == InventoryItemType.biomass)
                                                {
                                                    CHARACTER_DATA.capacity += 100 * check.stackSize;
                                                    CHARACTER_DATA.exp += 100 * check.stackSize;
                                                    SCREEN_MANAGER.GameSounds[1].play();
                                                }
                                                else if (check.type == InventoryItemType.core_node)
                                                {
                                                    CHARACTER_DATA.coreNodes += check.stackSize;
                                                    SCREEN_MANAGER.GameSounds[1].play();
                                                }
                                                else
                                                {
                                                    if (SKILLBAG.skills.ContainsKey(check.skillID))
                                                    {
                                                        crewCharacter.placeInSlot(check, slots[r]);
                                                        if (!SKILLBAG.skills[check.skillID].useFromInventory(crewCharacter, PROCESS_REGISTER.currentCosm, slots[r], check, sessref))
                                                        {
                                                            if (!logStorage)
                                                            {
                                                                if (sessref != null)
                                                                {
                                                                    sessref.inventoryTransfer(false, slots[r]);
                                                                }
                                                                else
                                                                {
                                                                    check = crewCharacter.getItem(slots[r]);
                                                                    if (!openStorage.placeInFirstSlot(check))
                                                                    {
                                                                        crewCharacter.placeInSlot(check, slots[r]);
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                crewCharacter.placeInSlot(check, slots[r]);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (logStorage)
                                                        {
                                                            crewCharacter.placeInSlot(check, slots[r]);
                                                        }
                                                        else
                                                        {
                                                            if (sessref != null)
                                                            {
                                                                sessref.inventoryTransfer(false, slots[r]);
                                                            }
                                                            else
                                                            {
                                                                if (!openStorage.placeInFirstSlot(check))
                                                                {
                                                                    crewCharacter.placeInSlot(check, slots[r]);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Right-clicking a storage slot needs take permission, so
                                // placeOnly skips it.
                                if (authority != StorageAuthority.placeOnly)
                                {
                                    foreach (Rectangle r in openStorage.boxes)
                                    {
                                        if (source.Intersects(r))
                                        {
                                            // takeOnly moves the item to the crew's first free
                                            // slot, or back to storage if the crew has no room. In
                                            // battle the session does the move, and log storage is
                                            // left alone.
                                            if (authority == StorageAuthority.takeOnly)
                                            {
                                                if (!logStorage)
                                                {
                                                    if (sessref != null)
                                                    {
                                                        sessref.inventoryTransfer(true, openStorage.slots[r]);
                                                    }
                                                    else
                                                    {
                                                        InventoryItem check = openStorage.getItem(openStorage.slots[r]);
                                                        if (check != null)
                                                        {
                                                            if (!crewCharacter.placeInFirstSlot(check))
                                                            {
                                                                openStorage.placeInSlot(check, openStorage.slots[r]);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // With full permission, a storage item is consumed,
                                                // opened as a branch or used like a crew item. Its
                                                // skill runs with slot -1 because the item is not in
                                                // a crew slot.
                                                InventoryItem check = openStorage.getItem(openStorage.slots[r]);
                                                if (check != null)
                                                {
                                                    if (check.GetType() == typeof(CrystalBranch)) {
                                                        openStorage.placeInSlot(check, openStorage.slots[r]);
                                                        pushBranch(check as CrystalBranch);
                                                        break;
                                                    }
                                                    if (check.type == InventoryItemType.exotic_matter || check.type == InventoryItemType.dense_exotic_matter)
                                                    {
                                                        CHARACTER_DATA.credits += check.refineValue * check.stackSize;
                                                        SCREEN_MANAGER.GameSounds[1].play();
                                                    }
                                                    else if (check.type == InventoryItemType.biomass)
                                                    {
                                                        CHARACTER_DATA.capacity += 100 * check.stackSize;
                                                        CHARACTER_DATA.exp += 100 * check.stackSize;
                                                        SCREEN_MANAGER.GameSounds[1].play();
                                                    }
                                                    else if (check.type == InventoryItemType.core_node)
                                                    {
                                                        CHARACTER_DATA.coreNodes += check.stackSize;
                                                        SCREEN_MANAGER.GameSounds[1].play();
                                                    }
                                                    else
                                                    {
                                                        if (SKILLBAG.skills.ContainsKey(check.skillID))
                                                        {
                                                            // The item goes back into storage before the session
                                                            // is notified or the skill runs. Only if the skill
                                                            // declines is it moved to the crew, returning to
                                                            // storage when the crew is full.
                                                            openStorage.placeInSlot(check, openStorage.slots[r]);

                                                            if (sessref != null)
                                                            {
                                                                sessref.inventoryTransfer(true, openStorage.slots[r]);
                                                            }
                                                            else
                                                            {
                                                                if (!SKILLBAG.skills[check.skillID].useFromInventory(crewCharacter, PROCESS_REGISTER.currentCosm, -1, check, sessref))
                                                                {
                                                                    check = openStorage.getItem(openStorage.slots[r]);
                                                                    if (!crewCharacter.placeInFirstSlot(check))
                                                                    {
                                                                        openStorage.placeInSlot(check, openStorage.slots[r]);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // In log view, items without a skill stay in their
                                                            // storage slot; elsewhere they move to the crew.
                                                            if (logStorage)
                                                            {
                                                                openStorage.placeInSlot(check, openStorage.slots[r]);
                                                            }
                                                            else
                                                            {
                                                                if (sessref != null)
                                                                {
                                                                    sessref.inventoryTransfer(true, openStorage.slots[r]);
                                                                }
                                                                else
                                                                {
                                                                    if (!crewCharacter.placeInFirstSlot(check))
                                                                    {
                                                                        openStorage.placeInSlot(check, openStorage.slots[r]);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With no container open, items are inspected with seeItem and
                                // only removed when consumed. Consumables are taken out with
                                // getItem, and the peeked reference supplies the value added.
                                foreach (Rectangle r in boxes)
                                {
                                    if (source.Intersects(r))
                                    {
                                        InventoryItem check = crewCharacter.seeItem(slots[r]);
                                        if (check != null)
                                        {
                                            if (check.GetType() == typeof(CrystalBranch)) {
                                                pushBranch(check as CrystalBranch);
                                                break;
                                            }
                                            if (check.type == InventoryItemType.exotic_matter || check.type == InventoryItemType.dense_exotic_matter)
                                            {
                                                crewCharacter.getItem(slots[r]);
                                                CHARACTER_DATA.credits += check.refineValue * check.stackSize;
                                                SCREEN_MANAGER.GameSounds[1].play();
                                            }
                                            else if (check.type == InventoryItemType.biomass)
                                            {
                                                crewCharacter.getItem(slots[r]);
                                                CHARACTER_DATA.capacity += 100 * check.stackSize;
                                                CHARACTER_DATA.exp += 100 * check.stackSize;
                                                SCREEN_MANAGER.GameSounds[1].play();
                                            }
                                            else if (check.type == InventoryItemType.core_node)
                                            {
                                                crewCharacter.getItem(slots[r]);
                                                CHARACTER_DATA.coreNodes += check.stackSize;
                                                SCREEN_MANAGER.GameSounds[1].play();
                                            }
                                            else
                                            {
                                                // When the skill declines, or there is no skill, the
                                                // slot is equipped instead, but only outside battle.
                                                if (SKILLBAG.skills.ContainsKey(check.skillID))
                                                {
                                                    if (!SKILLBAG.skills[check.skillID].useFromInventory(crewCharacter, PROCESS_REGISTER.currentCosm, slots[r], check, sessref))
                                                    {
                                                        if (sessref == null)
                                                        {
                                                            crewCharacter.equip(slots[r]);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    if (sessref == null) {
                                                        crewCharacter.equip(slots[r]);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Same use-or-equip rules for the quick slots.
                                foreach (Rectangle r in quickSlots)
                                {
                                    if (source.Intersects(r))
                                    {
                                        InventoryItem check = crewCharacter.seeItem(slots[r]);
                                        if (check != null)
                                        {
                                            if (check.GetType() == typeof(CrystalBranch)) {
                                                pushBranch(check as CrystalBranch);
                                                break;
                                            }
                                            if (check.type == InventoryItemType.exotic_matter || check.type == InventoryItemType.dense_exotic_matter)
                                            {
                                                crewCharacter.getItem(slots[r]);
                                                CHARACTER_DATA.credits += check.refineValue * check.stackSize;
                                                SCREEN_MANAGER.GameSounds[1].play();
                                            }
                                            else if (check.type == InventoryItemType.biomass)
                                            {
                                                crewCharacter.getItem(slots[r]);
                                                CHARACTER_DATA.capacity += 100 * check.stackSize;
                                                CHARACTER_DATA.exp += 100 * check.stackSize;
                                                SCREEN_MANAGER.GameSounds[1].play();
                                            }
                                            else if (check.type == InventoryItemType.core_node)
                                            {
                                                crewCharacter.getItem(slots[r]);
                                                CHARACTER_DATA.coreNodes += check.stackSize;
                                                SCREEN_MANAGER.GameSounds[1].play();
                                            }
                                            else
                                            {
                                                if (SKILLBAG.skills.ContainsKey(check.skillID))
                                                {
                                                    if (!SKILLBAG.skills[check.skillID].useFromInventory(crewCharacter, PROCESS_REGISTER.currentCosm, slots[r], check, sessref))
                                                    {
                                                        if (sessref == null) {
                                                            crewCharacter.equip(slots[r]);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    if (sessref == null) {
                                                        crewCharacter.equip(slots[r]);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // ReadOnly view: the only action is the close button.
                        if (mouseState.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed)
                        {
                            if (source.Intersects(close.region))
                            {
                                exitInventory = true;
                            }
                        }
                    }
                }
            }
            // The tooltip follows the cursor, offset 32 pixels right and down.
            if (SCREEN_MANAGER.toolTip != null)
            {
                SCREEN_MANAGER.toolTip.position = mousePos + new Vector2(32, 32);
            }
            // The input state is saved on every path, including while the log dialog is open, so
            // next frame's release checks compare against this frame.
            oldKeys = keys;
            oldState = newState;
            oldMouse = mouseState;

            // Exiting takes priority over opening the log. openLogBook runs last so it does not
            // change openStorage while this frame's loops are still using it.
            if (exitInventory)
            {
                this.shutdown();
            }
            else if (log)
            {
                openLogBook();
            }

            // When kick is set, the overlay cleans up through kicked and reports true so it is
            // removed, regardless of exitInventory.
            if (kick)
            {
                kicked();
                return true;
            }
            else
            {
                return exitInventory;
            }
        }

        /// <summary>
        /// UI element
        /// </summary>
        void kicked()
        {
            // Forced close. Unlike shutdown, it returns the held item locally even in battle,
            // skips the session's inventoryClosed, and does not save cargo tabs.
            kick = false;
            if (openStorage != null)
            {
                openStorage.looking = false;
            }
            returnHeldItem();
            heldLastFromStorage = 0;
            SCREEN_MANAGER.popupOverlay = null;
            SCREEN_MANAGER.game.winForm.TextInput -= Window_TextInput;
            if (PLAYER.currentGame != null)
            {
                CHARACTER_DATA.writeCrew(PLAYER.avatar);
                if (PLAYER.genome != null)
                {
                    CHARACTER_DATA.writeGenome(PLAYER.genome);
                }
            }
        }

        /// <summary>
        /// Puts the held item back where it came from, selected by heldLastFromStorage: 1 for
        /// heldLastStorage at heldLastSlot, 2 for heldLastBranch at heldLastPoint, anything else
        /// for the crew slot heldLastSlot. Nothing happens when the hand is empty.
        /// </summary>
        void returnHeldItem() {
            if (holding != null) {
                if (heldLastFromStorage == 1) {
                    heldLastStorage.placeInSlot(holding, heldLastSlot);
                    holding = null;
                } else if (heldLastFromStorage == 2) {
                    heldLastBranch.placeInSlot(holding, heldLastPoint);
                } else {
                    crewCharacter.placeInSlot(holding, heldLastSlot);
                    holding = null;
                }
            }
        }

        /// <summary>
        /// Normal close. In battle the session handles the held item through inventoryClosed;
        /// otherwise it is returned locally. With a game loaded, the crew and genome are saved, and
        /// in DB mode each cargo tab is saved under its index and name.
        /// </summary>
        public override void shutdown()
        {
            if (openStorage != null)
            {
                openStorage.looking = false;
            }
            if (sessref != null)
            {
                sessref.inventoryClosed();
            }
            else
            {
                returnHeldItem();
            }
            heldLastFromStorage = 0;
            SCREEN_MANAGER.popupOverlay = null;
            SCREEN_MANAGER.game.winForm.TextInput -= Window_TextInput;
            if (PLAYER.currentGame != null)
            {
                CHARACTER_DATA.writeCrew(PLAYER.avatar);
                if (PLAYER.genome != null)
                {
                    CHARACTER_DATA.writeGenome(PLAYER.genome);
                }
                if (isDBStorage)
                {
                    if (shipStores != null)
                    {
                        for (int i = 0; i < shipStores.Count;i++)
                        {
                            CHARACTER_DATA.storeCargoTab(i, storageTabNames[i], shipStores[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only cells that fall inside the branch's tile bounds are drawn, so a smaller branch
        /// shows a smaller grid. The number at underlay is the branch stack depth.
        /// </summary>
        void drawBranch(SpriteBatch batch) {
            foreach (Rectangle rect in branchBoxes) {
                Point spot = branchSlots[rect];
                if (spot.X < openBranch.tiles.Length) {
                    if (spot.Y < openBranch.tiles[spot.X].Length) {
                        batch.Draw(SCREEN_MANAGER.MenuArt[167], rect, Color.White);
                        if (openBranch.tiles[spot.X][spot.Y] != null) {
                            batch.Draw(SCREEN_MANAGER.GameArt[31], rect, openBranch.tiles[spot.X][spot.Y].iconArtSource, Color.White);
                        }
                    }
                }
            }
            batch.DrawString(SCREEN_MANAGER.MedFont, branchStack.Count().ToString(), underlay, CONFIG.textColorBlue);
        }

        /// <summary>
        /// Branch view replaces the crew panel. The storage, tabs, held item and log dialog are
        /// drawn in both views.
        /// </summary>
        public override void draw(SpriteBatch batch)
        {
            if (openBranch != null) {
                drawBranch(batch);
            } else {
                batch.Draw(SCREEN_MANAGER.MenuArt[165], underlay, null, Color.White, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
                close.Draw(batch);
                transferAll.Draw(batch);
                takeAll.Draw(batch);
                // q counts on from the quick slots into boxes, so grid cells 4–15 are highlighted
                // orange when heldSlot matches. Shirt and pants come after them in boxes and are
                // counted as 16 and 17.
                int q = 0;
                foreach (Rectangle r in quickSlots)
                {
                    batch.Draw(SCREEN_MANAGER.MenuArt[166], r, Color.White);
                    if (q == crewCharacter.heldSlot)
                    {
                        batch.Draw(SCREEN_MANAGER.MenuArt[271], r, Color.White*.75f);
                    }
                    q++;
                }
                batch.DrawString(SCREEN_MANAGER.FFTiny, "1", slotOne, textColor, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
                batch.DrawString(SCREEN_MANAGER.FFTiny, "2", slotTwo, textColor, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
                batch.DrawString(SCREEN_MANAGER.FFTiny, "3", slotThree, textColor, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
                batch.DrawString(SCREEN_MANAGER.FFTiny, "4", slotFour, textColor, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
                foreach (Rectangle r in boxes)
                {
                    if (q == crewCharacter.heldSlot)
                    {
                        batch.Draw(SCREEN_MANAGER.MenuArt[167], r, Color.Orange);
                    }
                    else 
                    {
                        batch.Draw(SCREEN_MANAGER.MenuArt[167], r, Color.White);
                    }
                    q++;
                }
                batch.Draw(SCREEN_MANAGER.MenuArt[167], gene, Color.White);
                batch.Draw(SCREEN_MANAGER.MenuArt[173], utility, Color.White);
                batch.Draw(SCREEN_MANAGER.MenuArt[168], garbage, Color.White);
                // Inventory items are drawn by array index at iconSpots. Indexes with no spot are
                // skipped, and a count is printed only for stacks larger than one.
                if (crewCharacter.inventory != null)
                {
                    int q2 = 0;
                    foreach (InventoryItem item in crewCharacter.inventory)
                    {
                        if (item != null)
                        {
                            if (iconSpots.ContainsKey(q2))
                            {
                                batch.Draw(SCREEN_MANAGER.GameArt[31], iconSpots[q2], item.iconArtSource, Color.White);
                                if (item.stackSize > 1)
                                {
                                    batch.DrawString(SCREEN_MANAGER.FF10, item.stackSize.ToString(), new Vector2(iconSpots[q2].X + 2 * CONFIG.uiScale, iconSpots[q2].Y + 10 * CONFIG.uiScale), CONFIG.textBrightColor, 0,
                                        Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
                                }
                            }
                        }
                        q2++;
                    }
                }
                // The log book icon appears only when authority is both.
                if (authority == StorageAuthority.both)
                {
                    batch.Draw(SCREEN_MANAGER.GameArt[31], pda, pdaSourceArt, Color.White);
                }
                // Equipped utility, armor and vanity items are drawn from the crew's fields into
                // fixed spots 33, 34 and 35, not from the inventory array.
                if (crewCharacter.heldUtility != null)
                {
                    batch.Draw(SCREEN_MANAGER.GameArt[31], iconSpots[33], crewCharacter.heldUtility.iconArtSource, Color.White);
                }
                if (crewCharacter.heldArmor != null)
                {
                    batch.Draw(SCREEN_MANAGER.GameArt[31], iconSpots[34], crewCharacter.heldArmor.iconArtSource, Color.White);
                }
                if (crewCharacter.vanityItem != null)
                {
                    batch.Draw(SCREEN_MANAGER.GameArt[31], iconSpots[35], crewCharacter.vanityItem.iconArtSource, Color.White);
                }
                if (PLAYER.currentGame != null && PLAYER.genome!=null)
                {
                    batch.Draw(SCREEN_MANAGER.GameArt[31], gene, PLAYER.genome.iconArtSource, Color.White);
                }
                if (trash!=null)
                {
                    batch.Draw(SCREEN_MANAGER.GameArt[31], garbageIcon, trash.iconArtSource, this.trashColor);
                }
            }
            // The storage draws its own boxes and uses its own iconSpots, indexed the same way as
            // its inventory array.
            if (openStorage != null)
            {
                foreach (Rectangle r in openStorage.boxes)
                {
                    batch.Draw(SCREEN_MANAGER.MenuArt[167], r, Color.White);
                }
                if (openStorage.inventory!=null)
                {
                    int q2 = 0;
                    foreach (InventoryItem item in openStorage.inventory)
                    {
                        if (item != null)
                        {
                            batch.Draw(SCREEN_MANAGER.GameArt[31], openStorage.iconSpots[q2], item.iconArtSource, Color.White);
                            if (item.stackSize > 1)
                            {
                                batch.DrawString(SCREEN_MANAGER.FF10, item.stackSize.ToString(), new Vector2(openStorage.iconSpots[q2].X + 2 * CONFIG.uiScale, openStorage.iconSpots[q2].Y + 10 * CONFIG.uiScale), CONFIG.textBrightColor, 0,
                                    Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
                            }
                        }
                        q2++;
                    }
                }
            }
            // The tab whose storage is openStorage (same reference) is drawn with the active
            // sprite and normal text colour; the others are drawn with the inactive sprite and
            // grey text.
            if (storageTabs != null)
            {
                batch.Draw(SCREEN_MANAGER.MenuArt[213], tabSpot, Color.White);
                for (int i = 0; i < storageTabs.Length;i++)
                {
                    if (shipStores[i]==openStorage)
                    {
                        batch.Draw(SCREEN_MANAGER.MenuArt[214], storageTabs[i], Color.White);
                        batch.DrawString(SCREEN_MANAGER.FFSmall, storageTabNames[i], storageTabTextSpots[i], textColor);
                    }
                    else
                    {
                        batch.Draw(SCREEN_MANAGER.MenuArt[212], storageTabs[i], Color.White);
                        batch.DrawString(SCREEN_MANAGER.FFSmall, storageTabNames[i], storageTabTextSpots[i], Color.Gray);
                    }
                }
            }
            // The held item is drawn at the cursor, with its count slightly below and to the left
            // when it is a stack.
            if (holding!=null)
            {
                batch.Draw(SCREEN_MANAGER.GameArt[31], mousePos, holding.iconArtSource, Color.White);
                if (holding.stackSize > 1)
                {
                    batch.DrawString(SCREEN_MANAGER.FF10, holding.stackSize.ToString(), new Vector2(mousePos.X - 12 * CONFIG.uiScale, mousePos.Y + 20 * CONFIG.uiScale), CONFIG.textBrightColor, 0,
                        Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
                }
            }
            if (baseCanvas != null)
            {
                baseCanvas.Draw(batch);
            }
            // The base overlay is drawn last, so it appears on top of everything here.
            base.draw(batch);
        }
    }
}
