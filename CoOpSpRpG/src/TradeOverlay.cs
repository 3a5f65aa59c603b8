/*
 * Runs a drag-and-drop trading screen that links the player's avatar inventory, a shop grid and
 * the ship's cargo bays, and is driven once per frame by update and draw. Each constructor picks
 * the shop source: an economy node, a given Storage, or none. It then fills the shop storage and
 * the per-slot price and supply arrays, collects cargo bay storages from the ship's cosm, and
 * builds the screen layout. Update compares this frame's mouse and keyboard with the previous
 * frame's to find clicks and releases. A click then moves the held item, buys or sells at once, or
 * opens a quantity dialog for types the node trades. Confirming the dialog runs processPurchase or
 * processSale, which change node stock, currency and storages, then rebuild the shop from the
 * node. Shutdown and kicked both reset the cosm and write crew data when a game is loaded.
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
    /// Screen overlay that holds all layout rectangles, held-item state and trade state for one
    /// trading session. The shop grid always has 24 slots, and the player grid draws 16 slots.
    /// </summary>
    public class TradeOverlay : ScreenOverlay
    {

        /// <summary>
        /// Pixel offsets added to badge or price positions when text is drawn. This one places the
        /// shop supply count, numberOffset places prices in the shop and buyback grids, and
        /// invStackOffset places the player stack counts.
        /// </summary>
        Vector2 stackNumberOffset = new Vector2(26, -7);
        Vector2 numberOffset = new Vector2(24, -6);
        Vector2 invStackOffset = new Vector2(8, -4);
        Color stackColor = new Color(157, 208, 213, 255);
        Color priceColor = new Color(60, 81, 83, 255);
        /// <summary>
        /// Maps each player-inventory box rectangle to its avatar slot index. buildLayout fills it,
        /// and hover, grab, drop and right-click all look it up by the rectangle under the mouse.
        /// </summary>
        Dictionary<Rectangle, int> slots;
        /// <summary>
        /// Same rectangles as the slots keys, kept as a list so every input pass walks them in grid
        /// order.
        /// </summary>
        List<Rectangle> boxes;
        /// <summary>
        /// Slot index to 64x64 icon rectangle. Draw also uses its keys to limit which avatar
        /// inventory entries get an icon.
        /// </summary>
        Dictionary<int, Rectangle> iconSpots;
        /// <summary>
        /// Shop-grid counterparts of slots, boxes and iconSpots. One layout serves both the shop
        /// and the buyback tab, so a shop slot index also indexes trashStorage.
        /// </summary>
        Dictionary<Rectangle, int> shopSlots;
        List<Rectangle> shopBoxes;
        Dictionary<int, Rectangle> shopIconSpots;
        /// <summary>
        /// Slot the held item was taken from. returnHeldItem puts it back there. When buying from
        /// the shop by drag, it is also the index into prices.
        /// </summary>
        int heldLastSlot;
        /// <summary>
        /// Container the held item came from: the avatar, a Storage, or the buyback storage.
        /// returnHeldItem only puts the item back when the runtime type is exactly Crew or Storage.
        /// </summary>
        object heldLastStorage;
        ImageButton close;
        Vector2 mousePos;

        /// <summary>
        /// Item currently attached to the mouse. While it is non-null, the next left release is
        /// treated as a drop instead of a grab.
        /// </summary>
        InventoryItem holding;
        /// <summary>
        /// True when the held item came from the avatar or a cargo bay, and false when it came from
        /// the shop or the buyback tab. This decides whether a drop sells, buys or just moves.
        /// </summary>
        bool itemOwned = false;
        CheckBox fillInventory;
        Rectangle saleOverlayIcon;
        Rectangle saleOverlayIconSource;

        //text offsets
        Vector2 shopSpot;
        Vector2 inventorySpot;
        Vector2 shipSpot;
        Vector2 tabSpot;
        Vector2 creditsSpot;
        Vector2 timerSpot;
        Vector2 saleTotalSpot;
        Vector2 saleQuantitySpot;

        /// <summary>
        /// Black overlay at alpha 192 of 255, drawn over the whole screen behind the quantity
        /// dialog.
        /// </summary>
        Color dim = new Color(0, 0, 0, 192);

        Crew shopCharacter;
        Storage shopStorage;
        /// <summary>
        /// Created with the same arguments as the node shop storage. Items sold by drag or
        /// right-click go into its next free slot and can then be bought back for refineValue times
        /// stackSize.
        /// </summary>
        Storage trashStorage; //for resold items
        /// <summary>
        /// Storage of each cargo bay in cosm order. It stays null when the ship is null or has no
        /// bays, and every cargo code path checks for that.
        /// </summary>
        Storage[] shipStores;

        /// <summary>
        /// Clickable tab per cargo bay. These exist only when there is more than one bay; with one
        /// bay or none the field is null and no tabs are drawn or hit-tested.
        /// </summary>
        Rectangle[] storageTabs;
        Vector2[] storageTabTextSpots;
        int tabFrameStart = 0;

        /// <summary>
        /// Per-shop-slot unit price, its formatted text and its available count. Empty slots keep 0
        /// and null. Buying by drag or right-click reads prices by slot, and the quantity dialog
        /// reads both prices and supply.
        /// </summary>
        float[] prices;
        string[] priceStrings;
        Vector2[] priceSpots;
        Vector2[] shopPriceSpots;
        Vector2[] stackSpots;
        Vector2[] shopStackSpots;
        int[] supply;
        /// <summary>
        /// Index into shipStores of the bay that is drawn and clickable. Every use checks it
        /// against shipStores.Length first.
        /// </summary>
        int storeTab;

        MicroCosm cosm;
        /// <summary>
        /// Types the store buys at one refine value each, provided the type's stack size is 1.
        /// </summary>
        List<InventoryItemType> tradedItemTypes;
        /// <summary>
        /// Filled by the node's listOffers call, together with tradedItemTypes.
        /// </summary>
        Dictionary<InventoryItemType, float> storageSpace;
        /// <summary>
        /// Per-type price per unit that setupSellItemByType loads into salePriceSelected.
        /// </summary>
        Dictionary<InventoryItemType, float> offerPrice;
        /// <summary>
        /// Types bought at refineValue times the held stack size, even when they stack, as long as
        /// the earlier single-stack rule did not already apply.
        /// </summary>
        HashSet<InventoryItemType> specialBoughtItemTypes;
        public CurrencyType currency;

        /// <summary>
        /// While true, update only drives the quantity dialog, and draw dims the screen and shows
        /// the dialog on top.
        /// </summary>
        bool tradingOverlay = false;
        bool buybackSelected = false;
        string tradeOverlayItemName = "";
        Vector2 tradeOverlayItemNameSpot;
        VerticleScroll quantitySelector;
        /// <summary>
        /// Item type the open dialog buys or sells. processPurchase and processSale read it after
        /// the dialog is confirmed.
        /// </summary>
        InventoryItemType buyingType;
        /// <summary>
        /// salePriceSelected is the price per unit. salePriceTotal is that price times the
        /// whole-number quantity, and update recomputes it every frame while the dialog is open.
        /// </summary>
        float salePriceTotal;
        float salePriceSelected;
        AnimatedButton buy;
        AnimatedButton sell;
        AnimatedButton cancel;

        Rectangle screenRect;

        /// <summary>
        /// Economy node behind the shop. When it is set, types it stocks or offers for go through
        /// the quantity dialog instead of a direct single transfer.
        /// </summary>
        public EconomyNode node;
        Ship ship;
        Rectangle buyBackTab;
        Rectangle shopTab;
        /// <summary>
        /// Set only by the Storage constructor. It lets any type whose stack size is 1 be sold,
        /// even if tradedItemTypes does not list it.
        /// </summary>
        bool buyAllTypes;
        /// <summary>
        /// Non-null only when the current session is exactly BattleSessionSC. It then gets pickup,
        /// drop and transfer calls, and several paths skip the local currency change.
        /// </summary>
        BattleSessionSC sessref;
        /// <summary>
        /// Set only by the Ship-only constructor. It labels both dialog buttons Transfer and hides
        /// shop price text.
        /// </summary>
        bool isDataBaseStorage;
        //-------------------------------

        public TradeOverlay(Ship ship)
        {
            // Ship-only overlay. No shop source is set, so shopStorage, prices and supply keep
            // their defaults and the shop grid draws no items.
            isDataBaseStorage = true;
            // processShip must run before buildLayout, because buildLayout places the cargo bay
            // grids and tabs from shipStores.
            processShip(ship);

            buildLayout();
            
            // The buyback storage is new for each overlay, so the buyback tab only lists items
            // sold while this overlay is open.
            trashStorage = new Storage(24, 6, 4);
            specialBoughtItemTypes = new HashSet<InventoryItemType>();
            tradedItemTypes = new List<InventoryItemType>();
            EVENTS.inventoryOpen();
        }
        /// <summary>
        /// Overlay whose shop is a given Storage. It has no node, so every purchase and sale is a
        /// single direct transfer with no quantity dialog.
        /// </summary>
        public TradeOverlay(Storage items, Ship ship)
        {
            // Exact type match: only a BattleSessionG session switches trading to gauntlet scrap,
            // and any other session or none uses credits.
            if (PLAYER.currentSession != null && PLAYER.currentSession.GetType() == typeof(BattleSessionG) )
            {
                currency = CurrencyType.dungeon_scrap;
            }
            else
            {
                currency = CurrencyType.credits;
            }
            isDataBaseStorage = false;
            buyAllTypes = true;
            // Prices are built from the storage before the layout, and buildLayout does not depend
            // on them.
            processStorage(items);
            processShip(ship);

            buildLayout();

            trashStorage = new Storage(24, 6, 4);
            specialBoughtItemTypes = new HashSet<InventoryItemType>();
            tradedItemTypes = new List<InventoryItemType>();
            EVENTS.inventoryOpen();
        }
        /// <summary>
        /// Overlay backed by an economy node. Shop wares, prices, supply and buy offers all come
        /// from the node here, and again after every dialog trade.
        /// </summary>
        public TradeOverlay(EconomyNode node, Ship ship)
        {
            isDataBaseStorage = false;
            this.node = node;
            // extractPrices stores the node, rebuilds the 24-slot shop storage with per-slot
            // prices and supply, and extractOffers then fills the per-type offer dictionaries.
            extractPrices(node);
            extractOffers(node);

            processShip(ship);

            buildLayout();

            trashStorage = new Storage(24, 6, 4);
            specialBoughtItemTypes = new HashSet<InventoryItemType>();
            // Dense exotic matter sells at refine value times the full stack, even when it stacks.
            specialBoughtItemTypes.Add(InventoryItemType.dense_exotic_matter);
            tradedItemTypes = new List<InventoryItemType>();
            EVENTS.inventoryOpen();
        }
        /// <summary>
        /// Builds one price, label and supply entry per slot of the given storage. Supply is 1 for
        /// each priced slot, so each slot sells as one unit.
        /// </summary>
        void processStorage(Storage items)
        {
            tradedItemTypes = new List<InventoryItemType>();
            shopStorage = items;

            // All three arrays are sized to the storage's slot count, so a shop slot index maps
            // straight to its price.
            int ct = shopStorage.slotCount;
            prices = new float[ct];
            priceStrings = new string[ct];
            supply = new int[ct];
            for (int i = 0; i < ct; i++)
            {
                // The storage's own price array takes precedence, and it then prices every slot,
                // even empty ones.
                if (shopStorage.prices != null)
                {
                    prices[i] = shopStorage.prices[i];
                    priceStrings[i] = SCREEN_MANAGER.formatCreditString(prices[i]);
                    supply[i] = 1;
                }else
                {
                    // Without a price array only occupied slots are priced: an empty slot keeps
                    // price 0, supply 0 and a null label, so draw shows no price for it.
                    InventoryItem ii = shopStorage.seeItem(i);

                    if (ii != null)
                    {
                        // For example, an item with refineValue 40 is listed at 80.
                        prices[i] = ii.refineValue * 2; // sales price is twice the refine value
                        priceStrings[i] = SCREEN_MANAGER.formatCreditString(prices[i]);
                        supply[i] = 1;
                    }
                }


            }




        }

        /// <summary>
        /// Replaces the per-type offer data with what the node lists. It runs again after every
        /// dialog trade so limits and prices reflect the changed stock.
        /// </summary>
        void extractOffers(EconomyNode node)
        {
            storageSpace = new Dictionary<InventoryItemType, float>();
            offerPrice = new Dictionary<InventoryItemType, float>();
            tradedItemTypes = new List<InventoryItemType>();

            node.listOffers(storageSpace, offerPrice, tradedItemTypes);
        }

        /// <summary>
        /// Builds a 64-slot, 8-by-8 shop from all of the character's stored resources, with supply
        /// taken from each resource count.
        /// </summary>
        void createHomeStorageInventory()
        {
            shopStorage = new Storage(64, 8, 8);
            Dictionary<InventoryItemType, int> resources = CHARACTER_DATA.getAllResources();
            Dictionary<InventoryItem, int> supply = new Dictionary<InventoryItem, int>();
            Dictionary<InventoryItem, float> baseOffer = new Dictionary<InventoryItem, float>();

            // Both dictionaries are keyed by the same item instances made here, so the later
            // ContainsKey lookup finds each one.
            foreach (InventoryItemType type in resources.Keys)
            {
                InventoryItem item = new InventoryItem(type);
                supply[item] = resources[type];
                baseOffer[item] = 0;
            }

            // The supply array is sized from prices.Length, so prices must already be assigned
            // before this runs.
            this.supply = new int[prices.Length];

            int myCount = 0;
            foreach (InventoryItem ii in baseOffer.Keys)
            {
                // Stops after 64 resource types, the storage's slot count.
                if (myCount >= 64)
                    return;

                shopStorage.placeInSlot(ii, myCount);

                if (supply.ContainsKey(ii))
                {
                    this.supply[myCount] = supply[ii];
                }
                else
                    this.supply[myCount] = (int)ii.stackSize;


                myCount++;
            }

        }

        /// <summary>
        /// Rebuilds the shop from the node: a fresh 24-slot storage, one price per ware, and supply
        /// from the node's stock counts. The old shop contents are dropped on every call.
        /// </summary>
        void extractPrices(EconomyNode node)
        {
            this.node = node;
            shopStorage = new Storage(24, 6, 4);
            Dictionary<InventoryItem, int> inventory = new Dictionary<InventoryItem, int>();
            Dictionary<InventoryItem, float> baseOffer = new Dictionary<InventoryItem, float>();

            // listWares fills both dictionaries: stock counts per ware and the base price per
            // ware.
            node.listWares(inventory, baseOffer);

            // Arrays are sized to the ware count, but at most 24 wares are placed. With 30 wares,
            // entries 24 to 29 stay 0 and null.
            prices = new float[baseOffer.Count];
            priceStrings = new string[prices.Length];
            supply = new int[prices.Length];

            int myCount = 0;
            foreach (InventoryItem ii in baseOffer.Keys)
            {
                if (myCount >= 24)
                    return;

                shopStorage.placeInSlot(ii, myCount);

                // The shop slot index, the price index and the supply index are all myCount, which
                // keeps them aligned.
                prices[myCount] = baseOffer[ii]; 
                priceStrings[myCount] = SCREEN_MANAGER.formatCreditString(prices[myCount]);


                // When the node reports no stock count for a ware, its supply falls back to the
                // item's own stack size.
                if (inventory.ContainsKey(ii))
                {

                    supply[myCount] = inventory[ii];
                }
                else
                    supply[myCount] = (int)ii.stackSize;


                myCount++;
            }

        }

        /// <summary>
        /// Stores the ship, looks up its cosm, and collects each cargo bay's storage. A null ship
        /// leaves ship, cosm and shipStores unset.
        /// </summary>
        void processShip(Ship ship)
        {
            if (ship != null)
            {
                this.ship = ship;
                cosm = PROCESS_REGISTER.getCosm(ship);

                // With no cargo bays, shipStores stays null, which hides the cargo grid and its
                // tabs.
                if (cosm.cargoBays != null && cosm.cargoBays.Count > 0)
                {
                    shipStores = new Storage[cosm.cargoBays.Count];

                    for (int i = 0; i < cosm.cargoBays.Count; i++)
                    {
                        shipStores[i] = cosm.cargoBays[i].storage;
                    }
                }
            }
            
        }

        /// <summary>
        /// Runs after a viewport change. It rebuilds every rectangle, button and text position, and
        /// the cargo grids, for the new screen size.
        /// </summary>
        public override void resize()
        {
            buildLayout();

        }

        /// <summary>
        /// Computes every screen position from the viewport centre. On a 1280x720 screen, the cargo
        /// grid starts at (828,160), the player grid at (500,160) and the shop grid at (30,160).
        /// </summary>
        void buildLayout()
        {
            // The session reference is refreshed on every layout build, including after a resize.
            if (PLAYER.currentSession != null && PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
            {
                sessref = (BattleSessionSC)PLAYER.currentSession;
            }
            else
            {
                sessref = null;
            }

            // The shop arrays always hold 24 positions (4 rows by 6 columns). The player arrays
            // are sized from the avatar inventory, and the grid loop below writes 16 entries into
            // them (4 by 4).
            shopPriceSpots = new Vector2[24];
            priceSpots = new Vector2[PLAYER.avatar.inventory.Length];
            shopStackSpots = new Vector2[24];
            stackSpots = new Vector2[PLAYER.avatar.inventory.Length];

            int screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            int screenHeight = SCREEN_MANAGER.Device.Viewport.Height;

            screenRect = new Rectangle(0,0, screenWidth,screenHeight);

            Vector2 loc = new Vector2(screenWidth / 2, screenHeight / 2);
            // Top-left of the cargo bay grid: 188 px right of centre and 200 px above it.
            Point start = new Point(screenWidth / 2 + 188, screenHeight / 2 - 200);

            // Every bay builds its own boxes at the same origin. Only the bay at storeTab is drawn
            // or clicked, so the grids never show together.
            if(shipStores!=null)
            foreach(Storage by in shipStores)
            {
                by.build(start);
            }


            // The cargo panel art sits 17 px left of and 31 px above the grid origin. For 1280x720
            // that is (811,129).
            shipSpot.Y = start.Y-31;
            shipSpot.X = start.X-17;

            //set tab position
            int tabY = start.Y-31;
            int tabX = start.X-17; //same for both tabs since they stay in the same place

            tabSpot = new Vector2(tabX, tabY);
            tabFrameStart = 0;

            // Tabs are built only for two or more bays. The first tab starts after the open-tab
            // art plus 2 px, and each later tab starts one tab width plus 2 px further right.
            if (shipStores!=null &&shipStores.Length > 1)
            {
                tabX += SCREEN_MANAGER.MenuArt[213].Width + 2; //open tab + 2 px space
                int tabCount = shipStores.Length;
                storageTabs = new Rectangle[tabCount];
                storageTabTextSpots = new Vector2[tabCount];
                for (int t = 0; t < shipStores.Length; t++)
                {
                    storageTabs[t] = new Rectangle(tabX, tabY, SCREEN_MANAGER.MenuArt[212].Width, SCREEN_MANAGER.MenuArt[212].Height);
                    // The tab label, the bay's box count, is drawn 24 px into the tab.
                    storageTabTextSpots[t] = new Vector2(tabX + 24, tabY);
                    tabX += SCREEN_MANAGER.MenuArt[212].Width;
                    tabX += 2;

                }
            }
            else
            {
                storageTabs = null;
            }

            // Origin of the player grid: 140 px left of centre and 200 px above it. The dialog
            // items are placed around the centre.
            start = new Point(screenWidth / 2 - 140, screenHeight / 2 - 200);
            tradeOverlayItemNameSpot = new Vector2(screenWidth / 2 - 150, screenHeight / 2 - 100);
            saleOverlayIcon = new Rectangle(screenWidth / 2 - 140, screenHeight / 2 - 50, 64, 64);
            cancel = new AnimatedButton("Cancel", new Vector2(screenWidth / 2 - 150, screenHeight / 2 + 50),0,true);
            // Buy and sell buttons share one position, and only one of them is made visible when a
            // dialog opens.
            if (isDataBaseStorage)
            {
                buy = new AnimatedButton("Transfer", new Vector2(screenWidth / 2 + 100, screenHeight / 2 + 50), 1);
                sell = new AnimatedButton("Transfer", new Vector2(screenWidth / 2 + 100, screenHeight / 2 + 50), 2);
            }
            else
            {
                buy = new AnimatedButton("Buy", new Vector2(screenWidth / 2 + 100, screenHeight / 2 + 50), 1);
                sell = new AnimatedButton("Sell", new Vector2(screenWidth / 2 + 100, screenHeight / 2 + 50), 2);
            }
            saleTotalSpot = new Vector2(screenWidth / 2 + 100, screenHeight / 2);
            saleQuantitySpot = new Vector2(screenWidth / 2 + 100, screenHeight / 2 -50);

                // The inventory panel sits 9 px left of and 12 px above the grid. Credits go 30 px
                // higher, and the shop timer goes 306 px left and 20 px up: (491,148), (491,118)
                // and (185,128) at 1280x720.
                inventorySpot = new Vector2(start.X - 9, start.Y - 12);
                timerSpot = inventorySpot;
                creditsSpot = inventorySpot;
                timerSpot.X -= 306;
                timerSpot.Y -= 20;
                creditsSpot.Y -= 30;
                close = new ImageButton(SCREEN_MANAGER.MenuArt[171], null, null, 1);
            // The close button sits 200 px right of and 30 px above the player grid origin.
            close.position = new Vector2(start.X + 200, start.Y - 30);
            close.visible = true;

                // Each box is 64x80. Its top 64x64 holds the icon, and the text goes at y+50.
                // Columns step by 70 px and rows by 94 px (80 + 6 + 8).
                int boxWidth = 64;
                int boxHeight = 80;
                int boxPadding = 6;
                int boxesWide = 4;
                int boxesTall = 4;

                int y = start.Y;
                int i = 0;
                slots = new Dictionary<Rectangle, int>();
            boxes = new List<Rectangle>();
            iconSpots = new Dictionary<int, Rectangle>();

            y = start.Y;

            // Player grid, 4 by 4, filled row by row. On 1280x720 the columns are at x 500, 570,
            // 640, 710 and the rows at y 160, 254, 348, 442.
            for (int j = 0; j < boxesTall; j++)
                {
                    int x = start.X;

                    for (int k = 0; k < boxesWide; k++)
                    {
                        Rectangle box = new Rectangle(x, y, boxWidth, boxHeight);
                        Rectangle icon = new Rectangle(x, y, 64, 64);

                        priceSpots[i] = new Vector2(x, y + 50);
                        // The stack badge is right-aligned in the 64 px box by subtracting the
                        // badge art's width.
                        stackSpots[i] = new Vector2(x + 64 - SCREEN_MANAGER.MenuArt[211].Width, y + 50);

                        boxes.Add(box);
                        slots[box] = i;
                        iconSpots[i] = icon;
                        i++;
                        x += boxWidth + boxPadding;
                    }
                    y += boxHeight + boxPadding + 8;
                }//end building inventory locations

                // Click areas for the shop and buyback tabs, 60x20, above the shop grid: (21,129)
                // and (123,129) at 1280x720.
                shopTab = new Rectangle(start.X-479, start.Y - 31, 60, 20);
                buyBackTab = new Rectangle(start.X-377, start.Y - 31, 60, 20);


                // The shop grid starts 470 px left of the player grid, so 30 at 1280x720. The
                // index restarts at 0 so shop slots count from zero.
                start.X -= 470;
                i = 0;
                shopSlots = new Dictionary<Rectangle, int>();
                shopBoxes = new List<Rectangle>();
                shopIconSpots = new Dictionary<int, Rectangle>();

                shopSpot = new Vector2(start.X-9, start.Y - 31);

                y = start.Y;
                for (int j = 0; j < boxesTall; j++)
                {
                    int x = start.X;

                    // Six columns by four rows gives the 24 shop slots that every shop array
                    // assumes.
                    for (int k = 0; k < 6; k++)
                    {
                        Rectangle box = new Rectangle(x, y, boxWidth, boxHeight);
                        Rectangle icon = new Rectangle(x, y, 64, 64);
                        // Shop prices go at the bottom edge of the icon, and the supply badge 14
                        // px above that.
                        shopPriceSpots[i] = new Vector2(x, y + 64);
                        shopStackSpots[i] = new Vector2(x, y + 50);
                        shopBoxes.Add(box);
                        shopSlots[box] = i;
                        shopIconSpots[i] = icon;
                        i++;
                        x += boxWidth + boxPadding;
                    }
                    y += boxHeight + boxPadding + 8;
                }
  // end Building
        }

        /// <summary>
        /// Per-frame input handler. While the quantity dialog is open, only the dialog responds.
        /// Otherwise it handles hover tooltips, left-release grab and drop, and right-release quick
        /// trades. It returns true when the overlay is closing or has been kicked.
        /// </summary>
        public override bool update(float elapsed)
        {
            KeyboardState newState = Keyboard.GetState();
            MouseState newMouse = Microsoft.Xna.Framework.Input.Mouse.GetState();
            Keys[] keyArr = newState.GetPressedKeys();

            mousePos.X = newMouse.X;
            mousePos.Y = newMouse.Y;
            // A 1x1 rectangle at the cursor, so each hit test is a rectangle intersection.
            Rectangle Mouse = new Rectangle(newMouse.X, newMouse.Y, 1, 1);

            //exit inventory
            if (CONFIG.keyBindings[8].wasJustReleased(oldKeys, keyArr, oldMouse, newMouse))
            {
                exitInventory = true;
            }

            // Like binding 8 above, binding 4 closes the overlay when it is released. Both compare
            // against the previous frame's keys and mouse.
            if (CONFIG.keyBindings[4].wasJustReleased(oldKeys, keyArr, oldMouse, newMouse))
            {
                exitInventory = true;
            }
            // Escape closes on release: down last frame and up now. A press carried in from before
            // the overlay opened still closes it when it ends.
            if (!newState.IsKeyDown(Keys.Escape) && oldState.IsKeyDown(Keys.Escape))
            {
                exitInventory = true;
            }

            // In debug mode, releasing N grants 10000 of the current currency.
            if (PLAYER.debugMode && !newState.IsKeyDown(Keys.N) && oldState.IsKeyDown(Keys.N))
            {
                gainCurrency(10000);
            }


            //exit overlay

            if (tradingOverlay)
            {
                // The dialog hides every tooltip while it is open.
                SCREEN_MANAGER.toolTip = null;

                if (newMouse.LeftButton == ButtonState.Released)
                {
                    // Buttons respond to a left release that ends a click, not a slider drag. The
                    // quantity is truncated to a whole number before pricing.
                    if (!quantitySelector.dragging && oldMouse.LeftButton == ButtonState.Pressed)
                    {
                        //update Price
                        int amount = (int)quantitySelector.current;
                        // For example, a quantity of 5 at 12.5 per unit totals 62.5.
                        salePriceTotal = amount * salePriceSelected;
                        //buying or selling;
                        if (buy.visible && Mouse.Intersects(buy.region) && salePriceTotal <= currencyAmount())
                        {
                            // A purchase goes ahead only when the buy button is showing and the
                            // total fits within the current currency. It then closes the dialog.
                            processPurchase(amount);
                            tradingOverlay = false;
                        }
                        // Cancel closes the dialog with no trade. Any held item was already put
                        // back when the dialog opened.
                        if (Mouse.Intersects(cancel.region))
                        {
                            tradingOverlay = false;
                        }
                        if (sell.visible && Mouse.Intersects(sell.region))
                        {
                            // Sales have no currency check: the credit is added inside
                            // processSale.
                            salePriceTotal = (int)quantitySelector.current * salePriceSelected;
                            processSale(amount);
                            tradingOverlay = false;
                        }
                    }
                    // Every left release ends a drag, even a release that also confirmed a button.
                    quantitySelector.dragging = false;
                }
                if (newMouse.LeftButton == ButtonState.Pressed)
                {
                    if (Mouse.Intersects(quantitySelector.region))
                    {
                        // A drag starts only when the press lands on the slider itself.
                        quantitySelector.dragging = true;
                    }
                }

                quantitySelector.setY(newMouse.Y);
                if (newMouse.ScrollWheelValue != oldMouse.ScrollWheelValue)
                {
                    // A wheel change of 120 moves the value by 24 units. Because the value is
                    // current minus the delta, a positive delta lowers it.
                    quantitySelector.setValue(quantitySelector.current - (newMouse.ScrollWheelValue - oldMouse.ScrollWheelValue) / 5);
                }
                // Recomputed every frame so the drawn total matches the slider.
                salePriceTotal = (int)quantitySelector.current * salePriceSelected;
            }
            else
            {
                // Tooltips are cleared and chosen again each frame. Later checks overwrite earlier
                // ones, so the last box under the cursor wins.
                SCREEN_MANAGER.toolTip = null;
                foreach (Rectangle box in boxes)
                {
                    if (Mouse.Intersects(box))
                    {
                        InventoryItem ii = PLAYER.avatar.seeItem(slots[box]);
                        if (ii != null)
                        {
                            SCREEN_MANAGER.toolTip = ii.toolTip;
                        }
                    }
                }

                // Shop boxes show buyback items or shop items, depending on which tab is active.
                foreach (Rectangle box in shopBoxes)
                {
                    if (buybackSelected)
                    {
                        if (Mouse.Intersects(box))
                        {
                            if (trashStorage != null)
                            {
                                InventoryItem ii = trashStorage.seeItem(shopSlots[box]);

                                if (ii != null)
                                {
                                    SCREEN_MANAGER.toolTip = ii.toolTip;
                                }
                            }

                        }
                    }//end buyback
                    else
                    {
                        if (Mouse.Intersects(box))
                        {
                            if (shopStorage != null)
                            {
                                InventoryItem ii = shopStorage.seeItem(shopSlots[box]);

                                if (ii != null)
                                {
                                    SCREEN_MANAGER.toolTip = ii.toolTip;
                                }

                            }
                            else if (shopCharacter != null)
                            {
                                InventoryItem ii = shopCharacter.seeItem(shopSlots[box]);

                                if (ii != null)
                                {
                                    SCREEN_MANAGER.toolTip = ii.toolTip;
                                }
                            }
                        }
                    }//end else shop dealings

                }

                // Cargo boxes respond only for a valid tab index and a bay whose working flag is
                // clear. The same guard is used for grab, drop and right-click below.
                if (shipStores !=null && storeTab < shipStores.Length && shipStores[storeTab] != null && !shipStores[storeTab].working)
                {
                    foreach (Rectangle box in shipStores[storeTab].boxes)
                    {
                        if (Mouse.Intersects(box))
                        {
                            InventoryItem ii = shipStores[storeTab].seeItem(shipStores[storeTab].slots[box]);
                            if (ii != null)
                            {
                                SCREEN_MANAGER.toolTip = ii.toolTip;
                            }
                        }
                    }
                }

                // All left-click actions run on release, after the button was down last frame.
                if (newMouse.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed)
                {
                    //update locals
                    if (Mouse.Intersects(close.region))
                    {
                        exitInventory = true;
                        SCREEN_MANAGER.GameSounds[1].play();
                    }
                    // Switching shop tabs first returns the held item, so an item taken from one
                    // tab cannot be dropped into the other.
                    if (Mouse.Intersects(buyBackTab))
                    {
                        returnHeldItem();
                        buybackSelected = true;
                        SCREEN_MANAGER.GameSounds[1].play();
                    }
                    if (Mouse.Intersects(shopTab))
                    {
                        returnHeldItem();
                        buybackSelected = false;
                        SCREEN_MANAGER.GameSounds[1].play();
                    }
                    // Selects the clicked bay tab. The break stops at the first match.
                    if (storageTabs != null)
                    {
                        for (int i = 0; i < storageTabs.Length; i++)
                        { 
                            if (Mouse.Intersects(storageTabs[i]))
                            {
                                storeTab = i;
                                SCREEN_MANAGER.GameSounds[1].play();
                                break;
                            }
                        }
                    }

                    //putting stuff down
                    if (holding != null)
                    {
                        // Dropping onto the player grid. What happens depends on where the item
                        // came from: owned, buyback or shop.
                        foreach (Rectangle box in boxes)
                        {
                            if (Mouse.Intersects(box))
                            { 
                                // In a BattleSessionSC session, the session is told about the drop
                                // before the local placement is tried.
                                if (sessref != null)
                                {
                                    sessref.inventoryDrop(false, false, slots[box]);
                                }
                                // Owned items just move. If the slot refuses the item, it stays
                                // held.
                                if (itemOwned)
                                {
                                    if (PLAYER.avatar.placeInSlot(holding, slots[box]))
                                    {
                                        holding = null;
                                        heldLastStorage = null;
                                    }
                                }
                                else
                                {
                                    if (buybackSelected)
                                    {
                                        // Buyback costs the item's refine value times its stack
                                        // size. In a session the currency check
                                        // and charge are skipped.
                                        if ((currencyAmount() >= holding.refineValue * holding.stackSize || sessref != null) && PLAYER.avatar.placeInSlot(holding, slots[box]))
                                        {
                                            // The charge and sound are skipped in a session, but
                                            // the item is still placed.
                                            if(sessref ==null)
                                            { 
                                                spendCurrency(holding.refineValue * holding.stackSize);
                                                SCREEN_MANAGER.GameSounds[1].play();
                                            }
                                            holding = null;
                                            heldLastStorage = null;
                                        }
                                    }
                                    else
                                    {
                                        // A type the node keeps in stock opens the quantity
                                        // dialog. setupBuyItemByType first puts the held item back
                                        // in its shop slot.
                                        if (node != null && node.storage.ContainsKey(holding.type))
                                        {
                                            setupBuyItemByType(holding.type,heldLastSlot);
                                        }
                                        else
                                        {
                                            //else buy from store
                                            ulong cVal = 0;
                                            // Outside a session the limit is the local currency.
                                            // In a session it is the session's own credit count.
                                            if (sessref == null)
                                            {
                                                cVal = currencyAmount();
                                            }
                                            else
                                            {
                                                cVal = sessref.credits;
                                            }    
                                            // The price is read from the source shop slot, not the
                                            // drop target. For example, a 250-credit item needs at
                                            // least 250 available and a free target slot.
                                            if (prices[heldLastSlot] <= cVal && PLAYER.avatar.placeInSlot(holding, slots[box]))
                                            { 
                                                // holding is cleared before the charge, but
                                                // heldLastSlot is unchanged, so prices[heldLastSlot]
                                                // below still refers to the right slot.
                                                holding = null;
                                                heldLastStorage = null;
                                                if (sessref == null)
                                                {
                                                    spendCurrency((ulong)prices[heldLastSlot]);
                                                    SCREEN_MANAGER.GameSounds[1].play();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Dropping onto the shop grid either sells an owned item or returns a shop
                        // or buyback item to where it came from.
                        foreach (Rectangle box in shopBoxes)
                        {
                            if (Mouse.Intersects(box))
                            {
                                if (sessref != null)
                                {
                                    sessref.inventoryDrop(true, false, shopSlots[box]);
                                }
                                if (itemOwned)
                                {
                                    // Types the node makes offers for open the sell dialog, which
                                    // counts every matching unit across the bays and the avatar.
                                    if (node != null && node.offerPrices.ContainsKey(holding.type))
                                    {
                                        setupSellItemByType(holding.type);
                                    }
                                    else
                                    {
                                        // A single-stack type sells for one refine value when the
                                        // store trades that type, or when buyAllTypes is set.
                                        if (ITEMBAG.getStackSize(holding.type) == 1 && (tradedItemTypes.Contains(holding.type) || buyAllTypes))
                                        {
                                            // Sold items go to the buyback storage, so they can be
                                            // bought back from the buyback tab.
                                            trashStorage.forcePlaceInNextSlot(holding);
                                            gainCurrency(holding.refineValue);
                                            holding = null;
                                            heldLastStorage = null;
                                            SCREEN_MANAGER.GameSounds[1].play();
                                        }
                                        else if (specialBoughtItemTypes.Contains(holding.type))
                                        {
                                            // Special types pay refineValue times the stack. For
                                            // example, a stack of 8 at refine value 15 pays 120.
                                            trashStorage.forcePlaceInNextSlot(holding);
                                            gainCurrency(holding.refineValue * holding.stackSize);
                                            holding = null;
                                            heldLastStorage = null;
                                            SCREEN_MANAGER.GameSounds[1].play();
                                        }
                                        else
                                        SCREEN_MANAGER.debug1 = "The store doesn't buy that item type";
                                    }

                                }
                                else
                                {
                                    // A shop or buyback item goes back to the slot it came from,
                                    // not to the box it was dropped on.
                                    if (buybackSelected)
                                    {
                                        trashStorage.placeInSlot(holding, heldLastSlot);
                                        holding = null;
                                        heldLastStorage = null;
                                    }
                                    else
                                    {
                                        if (shopCharacter != null)
                                        {
                                            shopCharacter.placeInSlot(holding, heldLastSlot);
                                            holding = null;
                                            heldLastStorage = null;
                                        }
                                        else
                                        {
                                            if (shopStorage != null)
                                            {
                                                shopStorage.placeInSlot(holding, heldLastSlot);
                                                holding = null;
                                                heldLastStorage = null;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Dropping onto the visible cargo bay. The rules follow the player-grid
                        // drop, with the bay as the target.
                        if (shipStores != null && storeTab < shipStores.Length && shipStores[storeTab] != null && !shipStores[storeTab].working)
                        {
                            foreach (Rectangle box in shipStores[storeTab].boxes)
                            {
                                if (Mouse.Intersects(box))
                                {
                                    if (itemOwned)
                                    {
                                        if (shipStores[storeTab].placeInSlot(holding, shipStores[storeTab].slots[box]))
                                        {
                                            holding = null;
                                            heldLastStorage = null;
                                        }
                                    }
                                    else
                                    {
                                        if (buybackSelected)
                                        {
                                            // Unlike the player-grid buyback, the currency check
                                            // here also applies in a session. Only the charge and
                                            // sound are skipped.
                                            if (currencyAmount() >= holding.refineValue * holding.stackSize && shipStores[storeTab].placeInSlot(holding, shipStores[storeTab].slots[box]))
                                            {
                                                if (sessref == null)
                                                { 
                                                    spendCurrency(holding.refineValue * holding.stackSize);
                                                    SCREEN_MANAGER.GameSounds[1].play();
                                                }
                                                holding = null;
                                                heldLastStorage = null;
                                            }
                                        }
                                        else
                                        {
                                            // This node test uses salesPrices, while the
                                            // player-grid drop tests node.storage.
                                            if (node != null && node.salesPrices.ContainsKey(holding.type))
                                            {
                                                setupBuyItemByType(holding.type, heldLastSlot);
                                            }
                                            else if (prices[heldLastSlot] <= currencyAmount() && shipStores[storeTab].placeInSlot(holding, shipStores[storeTab].slots[box]))
                                            {
                                                holding = null;
                                                heldLastStorage = null;

                                                if(sessref == null)
                                                {
                                                spendCurrency((ulong)prices[heldLastSlot]);
                                                SCREEN_MANAGER.GameSounds[1].play();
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
                        //GRABBING ITEMS!
                        foreach (Rectangle box in boxes)
                        {
                            // Grabbing from the player grid marks the item as owned. An empty box
                            // leaves holding null, and the session is only notified when something
                            // was actually picked up.
                            if (Mouse.Intersects(box))
                            {
                                int boxslot = slots[box];
                                holding = PLAYER.avatar.getItem(boxslot);
                                heldLastStorage = PLAYER.avatar;
                                heldLastSlot = boxslot;
                                itemOwned = true;

                                if(sessref!=null && holding!=null)
                                { 
                                    sessref.inventoryPickup(false, false, slots[box]);
                                }
                            }
                        }

                        // Grabbing from the shop grid takes from the buyback storage or the shop,
                        // depending on the tab, and marks the item as not owned.
                        foreach (Rectangle box in shopBoxes)
                        {
                            if (Mouse.Intersects(box))
                            {
                                int boxslot = shopSlots[box];
                                
                                if (buybackSelected)
                                {
                                    holding = trashStorage.getItem(boxslot);
                                    heldLastStorage = trashStorage;
                                    itemOwned = false;
                                }
                                else
                                {


                                    if (shopCharacter != null)
                                    {
                                        holding = shopCharacter.getItem(boxslot);
                                        heldLastStorage = shopCharacter;
                                        itemOwned = false;
                                    }
                                    else
                                    {
                                        if (shopStorage != null)
                                        {
                                            holding = shopStorage.getItem(boxslot);
                                            heldLastStorage = shopStorage;
                                            itemOwned = false;
                                        }
                                    }
                                }
                                // The slot is recorded even if the box was empty, because the drop
                                // and buy paths index prices by it.
                                heldLastSlot = boxslot;

                                if (sessref != null && holding != null)
                                {
                                    sessref.inventoryPickup(true, false, boxslot);
                                }
                            }
                        }

                        // Grabbing from the visible cargo bay marks the item as owned. No session
                        // pickup is reported for bays.
                        if (shipStores != null && storeTab < shipStores.Length && shipStores[storeTab] != null && !shipStores[storeTab].working)
                        {
                            foreach (Rectangle box in shipStores[storeTab].boxes)
                            {
                                if (Mouse.Intersects(box))
                                {
                                    int boxslot = shipStores[storeTab].slots[box];
                                    holding = shipStores[storeTab].getItem(boxslot);
                                    heldLastSlot = boxslot;
                                    heldLastStorage = shipStores[storeTab];
                                    itemOwned = true;
                                }
                            }
                        }
                    }
                }

                //fill with right click
                if (newMouse.RightButton == ButtonState.Released && oldMouse.RightButton == ButtonState.Pressed)
                {
                    // Right-clicking a player box sells it at once with the same type rules as a
                    // drop, or opens the sell dialog for node-offered types.
                    foreach (Rectangle box in boxes)
                    {
                        if (Mouse.Intersects(box))
                        {
                            InventoryItem ii = PLAYER.avatar.seeItem(slots[box]);
                            if (ii != null)
                            {
                                if (node != null && node.offerPrices.ContainsKey(ii.type))
                                {
                                    setupSellItemByType(ii.type);
                                }
                                else
                                {
                                    if (ITEMBAG.getStackSize(ii.type) == 1 && (tradedItemTypes.Contains(ii.type) || buyAllTypes))
                                    {
                                        // In a session, a single-stack sale is handed to the
                                        // session as a transfer instead of being moved and paid
                                        // locally.
                                        if (sessref != null)
                                        {
                                            sessref.inventoryTransfer(false, slots[box]);
                                        }
                                        else
                                        { 
                                        // The item is taken out of the avatar slot and sent to
                                        // buyback, then the refine value read earlier from the
                                        // peeked item is paid.
                                        trashStorage.forcePlaceInNextSlot(PLAYER.avatar.getItem(slots[box]));
                                        gainCurrency(ii.refineValue);
                                        SCREEN_MANAGER.GameSounds[1].play();
                                        }
                                    }
                                    else if (specialBoughtItemTypes.Contains(ii.type))
                                    {
                                        // Special types go through the local path in a session as
                                        // well, and pay refineValue times the stack.
                                        trashStorage.forcePlaceInNextSlot(PLAYER.avatar.getItem(slots[box]));
                                        gainCurrency(ii.refineValue* ii.stackSize);
                                        SCREEN_MANAGER.GameSounds[1].play();
                                    }
                                    else
                                        SCREEN_MANAGER.debug1 = "The store doesn't buy that item type";
                                }
                            }
                        }
                    }

                    // Right-clicking a shop box buys it straight into the first free avatar slot.
                    foreach (Rectangle box in shopBoxes)
                    {
                        if (Mouse.Intersects(box))
                        {
                            if (buybackSelected)
                            {
                                InventoryItem ii = trashStorage.seeItem(shopSlots[box]);
                                //place in the next open slot
                                if (ii != null && ii.refineValue * ii.stackSize <= currencyAmount())
                                {
                                    // The price is taken before placing, which can split the stack.
                                    ulong price = ii.refineValue * ii.stackSize;
                                    if (PLAYER.avatar.placeInFirstSlot(ii))
                                    {
                                        // The item is removed from buyback only after it was
                                        // placed, so a full inventory leaves it in the buyback
                                        // tab.
                                        trashStorage.getItem(shopSlots[box]);
                                        if (sessref == null)
                                        {
                                            spendCurrency(price);
                                            SCREEN_MANAGER.GameSounds[1].play();
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (shopCharacter != null)
                                {
                                    InventoryItem ii = shopCharacter.seeItem(shopSlots[box]);
                                    //place in the next open slot
                                    if (ii != null)
                                    {
                                        if (node != null && node.storage.ContainsKey(ii.type))
                                        {
                                            setupBuyItemByType(ii.type, slots[box]);
                                        }
                                        else
                                        {
                                            if (prices[slots[box]] <= currencyAmount())
                                            {
                                                if (PLAYER.avatar.placeInFirstSlot(ii))
                                                {
                                                    shopCharacter.getItem(shopSlots[box]);
                                                    if (sessref == null)
                                                    {
                                                        spendCurrency((ulong)prices[slots[box]]);
                                                        SCREEN_MANAGER.GameSounds[1].play();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // For the shop storage, a session takes over the whole
                                    // transfer. Otherwise the shop item is bought locally unless
                                    // the node stocks its type.
                                    if (shopStorage != null)
                                    { 
                                        if(sessref!=null)
                                        {
                                            sessref.inventoryTransfer(true, shopSlots[box]);
                                        }
                                        else
                                        { 
                                        InventoryItem ii = shopStorage.seeItem(shopSlots[box]);
                                        //place in the next open slot
                                        if (ii != null)
                                        {
                                            if (node != null && node.storage.ContainsKey(ii.type))
                                            {
                                                setupBuyItemByType(ii.type, shopSlots[box]);
                                            }
                                            else
                                            {
                                                // The price is read from the clicked slot. The item
                                                // leaves the shop only after the avatar accepted it.
                                                if (prices[shopSlots[box]] <= currencyAmount())
                                                {
                                                    if (PLAYER.avatar.placeInFirstSlot(ii))
                                                    {
                                                        shopStorage.getItem(shopSlots[box]);
                                                        // The charge here has no session check, because the
                                                        // session case already took the branch above.
                                                        spendCurrency((ulong)prices[shopSlots[box]]);
                                                        SCREEN_MANAGER.GameSounds[1].play();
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

                    // Right-clicking a cargo box sells from that bay with the same rules as the
                    // player-grid quick sell, but without the session transfer.
                    if (shipStores != null && storeTab < shipStores.Length && shipStores[storeTab] != null && !shipStores[storeTab].working)
                    {
                        foreach (Rectangle box in shipStores[storeTab].boxes)
                        {
                            if (Mouse.Intersects(box))
                            {
                                InventoryItem ii = shipStores[storeTab].seeItem(shipStores[storeTab].slots[box]);
                                if (ii != null)
                                {
                                    if (node != null && node.offerPrices.ContainsKey(ii.type))
                                    {
                                        setupSellItemByType(ii.type);
                                    }
                                    else
                                        if (ITEMBAG.getStackSize(ii.type) == 1 && (tradedItemTypes.Contains(ii.type) || buyAllTypes))
                                    {
                                        trashStorage.forcePlaceInNextSlot(shipStores[storeTab].getItem(shipStores[storeTab].slots[box]));
                                        gainCurrency(ii.refineValue);
                                        SCREEN_MANAGER.GameSounds[1].play();
                                    }
                                    else if (specialBoughtItemTypes.Contains(ii.type))
                                    {
                                        trashStorage.forcePlaceInNextSlot(shipStores[storeTab].getItem(shipStores[storeTab].slots[box]));
                                        gainCurrency(ii.refineValue * ii.stackSize);
                                        SCREEN_MANAGER.GameSounds[1].play();
                                    }
                                    else
                                        SCREEN_MANAGER.debug1 = "The store doesn't buy that item type";
                                }
                            }
                        }
                    }
                }

                //UPDATE UI
                if (SCREEN_MANAGER.toolTip != null)
                {
                    // Whichever tooltip was picked follows the cursor.
                    SCREEN_MANAGER.toolTip.position = mousePos;
                }
            }//end of no-overlay controls

            // Saved after every comparison, so the next frame can detect releases against this
            // frame's state.
            oldKeys = keyArr;
            oldState = newState;
            oldMouse = newMouse;


            if (exitInventory)
            {
                // Closing runs shutdown in the same frame as the request.
                shutdown();
            }

            // A kick ends the overlay even if no close was requested, and it runs kicked instead
            // of shutdown.
            if (ScreenOverlay.kick)
            {
                kicked();
                return true;
            }

            return exitInventory;
        }

        /// <summary>
        /// Takes currency from the active balance: character credits, or the gauntlet's scrap, cast
        /// to uint. Callers check funds first. Scrap is only changed when a BattleSessionG session
        /// with a gauntlet exists.
        /// </summary>
        void spendCurrency(ulong amount)
        {
            switch (currency)
            {
                case CurrencyType.credits:
                    CHARACTER_DATA.credits -= amount;
                    break;
                case CurrencyType.dungeon_scrap:
                    if (PLAYER.currentSession != null && PLAYER.currentSession.GetType() == typeof(BattleSessionG))
                    {
                        BattleSessionG currSession = PLAYER.currentSession as BattleSessionG;
                        if (currSession.gauntlet != null)
                        {
                            currSession.gauntlet.scrap -= (uint)amount;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Adds to character credits, or to gauntlet scrap cast to uint, matching spendCurrency.
        /// When scrap is the currency and no gauntlet exists, nothing changes.
        /// </summary>
        void gainCurrency(ulong amount)
        {
            switch (currency)
            {
                case CurrencyType.credits:
                    CHARACTER_DATA.credits += amount;
                    break;
                case CurrencyType.dungeon_scrap:
                    if (PLAYER.currentSession != null && PLAYER.currentSession.GetType() == typeof(BattleSessionG))
                    {
                        BattleSessionG currSession = PLAYER.currentSession as BattleSessionG;
                        if (currSession.gauntlet != null)
                        {
                            currSession.gauntlet.scrap += (uint)amount;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reports character credits, or gauntlet scrap when the currency is dungeon scrap.
        /// </summary>
        ulong currencyAmount()
        {
            // Outside a BattleSessionG session, the as-cast gives null and scrap reads as 0. Every
            // nonzero scrap price then fails its check.
            switch (currency)
            {
                case CurrencyType.dungeon_scrap:
                    {
                        BattleSessionG scrapSession = PLAYER.currentSession as BattleSessionG;
                        return (scrapSession != null && scrapSession.gauntlet != null) ? scrapSession.gauntlet.scrap : 0;
                    }
                case CurrencyType.credits:
                default:
                    return CHARACTER_DATA.credits;
            }
        }

        /// <summary>
        /// Forced exit. It clears the static kick flag so later overlays are not kicked, puts back
        /// any held item, resets the cosm and saves crew and genome when a game is loaded.
        /// </summary>
        void kicked()
        {
            ScreenOverlay.kick = false;
            if (holding != null)
            {
                returnHeldItem();
            }

            if (cosm != null)
            {
                cosm.init();
            }
            cosm = null;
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
        /// Normal exit. In a BattleSessionSC session the session is told the inventory closed and
        /// the held item is not put back locally; otherwise the held item returns to its slot. Then
        /// the cosm is reset and crew data is saved.
        /// </summary>
        public override void shutdown()
        {
            if (sessref != null)
            { 
                sessref.inventoryClosed();
            }
            else
            { 
                if (holding != null)
                {
                    returnHeldItem();
                }
            }
            if (cosm != null)
            {
                cosm.init();
            }
            cosm = null;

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
        /// Opens the sell dialog for a type. The quantity runs from 0 up to the units held across
        /// all bays and the avatar, capped by the node's free capacity, and starts at the maximum.
        /// </summary>
        void setupSellItemByType(InventoryItemType type)
        {
            // The held item goes back first so its units are counted below and are not lost when
            // the dialog takes over input.
            returnHeldItem();
            tradingOverlay = true;

            int stackSize = (int)ITEMBAG.getStackSize(buyingType);

            float sellCount = 0;
            buyingType = type;
            // The price per unit comes from the node's offer list, which extractOffers refreshes
            // after each trade.
            salePriceSelected = offerPrice[type];
            if (ITEMBAG.defaultIcons.ContainsKey(type))
            {
                saleOverlayIconSource = ITEMBAG.defaultIcons[type];
            }
            else
            {
                saleOverlayIconSource = new Rectangle();
            }
            if (ITEMBAG.defaultTip.ContainsKey(type))
            {
                tradeOverlayItemName = ITEMBAG.defaultTip[type].tip;
            }
            else
            {
                tradeOverlayItemName = "";
            }

            if (shipStores != null)
            {
                foreach (Storage cargoBay in shipStores)
                {
                    sellCount += cargoBay.countItemByType(buyingType);
                }//end count
            }

            sellCount += PLAYER.avatar.countItemOfType(buyingType);

            if (node != null)
            {
                int capSale = 0;
                // Free capacity is capacity minus current stock. For example, capacity 100 and
                // stock 80 cap a 30-unit holding at 20.
                capSale = (int)(node.capacity[buyingType] - node.storage[buyingType]);
                if (capSale < sellCount)
                {
                    sellCount = capSale;
                }
            }

                quantitySelector = new VerticleScroll(200, new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2,
                SCREEN_MANAGER.Device.Viewport.Height / 2), 0, sellCount);
            // The slider is reversed and starts at its maximum, so the default is to sell
            // everything allowed.
            quantitySelector.reversed = true;

            quantitySelector.setValue(quantitySelector.maxVal);
            sell.visible = true;
            buy.visible = false;
            cancel.visible = true;
        }

        /// <summary>
        /// Opens the buy dialog for the type in a shop slot. The quantity is capped by the slot's
        /// supply, by the space in all bays and the avatar, and by how many units the currency
        /// covers.
        /// </summary>
        void setupBuyItemByType(InventoryItemType type, int slot)
        {
            // The held shop item goes back to its slot first, so the dialog's transfer is the only
            // change to the shop.
            returnHeldItem();
            tradingOverlay = true;

            buyingType = type;
            // Supply and unit price are both read by shop slot index, so the slot must come from
            // the shop grid.
            float buyCount = supply[slot];
            salePriceSelected = prices[slot];
            if (ITEMBAG.defaultIcons.ContainsKey(type))
            {
                saleOverlayIconSource = ITEMBAG.defaultIcons[type];
            }
            else
            {
                saleOverlayIconSource = new Rectangle();
            }
            if (ITEMBAG.defaultTip.ContainsKey(type))
            {
                tradeOverlayItemName = ITEMBAG.defaultTip[type].tip;
            }
            else
            {
                tradeOverlayItemName = "";
            }

            //storage spot
            int storageSpots = 0;
            if (shipStores != null)
            {
                foreach (Storage cargoBay in shipStores)
                {
                    storageSpots += cargoBay.countSpaceForItem(buyingType);
                }//end count
            }

            storageSpots += PLAYER.avatar.countSpaceForItem(buyingType);
            // For example, a supply of 50 with room for 40 gives 40.
            if (storageSpots < buyCount)
            {
                buyCount = storageSpots;
            }

            //Money spot
            int moneyCount = (int)(currencyAmount() / salePriceSelected);
            // Continuing the example, 300 credits at 12 each allows 25 units, so the slider tops
            // out at 25.
            if (moneyCount < buyCount)
            {
                buyCount = moneyCount;
            }

            quantitySelector = new VerticleScroll(200, new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2,
                SCREEN_MANAGER.Device.Viewport.Height / 2 - 100), 0, buyCount);
            quantitySelector.reversed = true;
            // The slider starts at the largest affordable quantity that fits.
            quantitySelector.setValue(quantitySelector.maxVal);
            buy.visible = true;
            sell.visible = false;
            cancel.visible = true;

        }

        /// <summary>
        /// Completes a dialog sale, only when a node exists. It reports the sale, adds the units to
        /// the node's stock, pays credits, removes the units from the bays and then the avatar,
        /// rebuilds the shop from the node and saves.
        /// </summary>
        void processSale(int amount)
        {
            int a = amount;
            if (node != null)
            {
                EVENTS.reportGoodsSold(buyingType, a, (uint)salePriceTotal);
                node.storage[buyingType] += a;
                // The sale pays into character credits directly, whatever the currency field says.
                CHARACTER_DATA.credits += (uint)salePriceTotal;

                if (shipStores != null)
                {
                    foreach (Storage cargoBay in shipStores)
                    {
                        // deleteByType is given what is still owed, and its result is subtracted.
                        // For example, selling 10 with 6 in the first bay leaves 4 to take from
                        // later bays and the avatar.
                        a -=cargoBay.deleteByType(buyingType,a);
                    }//end count
                }

                if (a > 0)
                {                    
                    a -= PLAYER.avatar.deleteByType(buyingType, a);               }


                // The shop is rebuilt from the node's new stock, so the old slot indexes no longer
                // point to the same wares.
                extractPrices(node);
                extractOffers(node);

                if (PLAYER.currentGame != null)
                {
                    
                    CHARACTER_DATA.writeCrew(PLAYER.avatar);

                    if (PLAYER.genome != null)
                    {
                        CHARACTER_DATA.writeGenome(PLAYER.genome);
                    }
                }

                
            }
        }

        /// <summary>
        /// Completes a dialog purchase when a node exists. It lowers node stock, charges the total,
        /// places one-unit items in bays and then the avatar, rebuilds the shop and saves.
        /// </summary>
        void processPurchase(int amount)
        {
            int a = amount;
            if (node != null)
            {
                node.storage[buyingType] -= a;
                spendCurrency((uint)salePriceTotal);
                if (shipStores != null)
                {
                    foreach (Storage cargoBay in shipStores)
                    {
                        // Each placement adds one new single item. A bay's loop stops at its first
                        // refusal, and the next bay continues with the remaining count.
                        for (; a > 0 && cargoBay.placeInFirstSlot(new InventoryItem(buyingType)); a--)
                        {
                        }
                    }//end count
                }

                // Whatever the bays could not hold goes into the avatar's free slots, one unit at
                // a time.
                for (; a > 0 && PLAYER.avatar.placeInFirstSlot(new InventoryItem(buyingType)); a--)
                {
                }

                extractPrices(node);
                extractOffers(node);

                if (PLAYER.currentGame != null)
                {
                    CHARACTER_DATA.writeCrew(PLAYER.avatar);

                    if (PLAYER.genome != null)
                    {
                        CHARACTER_DATA.writeGenome(PLAYER.genome);
                    }
                }
            }
        }

        /// <summary>
        /// Puts the held item back into its source slot. The source is matched by exact runtime
        /// type, Crew or Storage, and holding is cleared either way.
        /// </summary>
        void returnHeldItem()
        {
            if (holding != null)
            {
                if (heldLastStorage != null)
                {
                    if (heldLastStorage.GetType() == typeof(Crew))
                    {
                        (heldLastStorage as Crew).placeInSlot(holding, heldLastSlot);
                    }
                    if (heldLastStorage.GetType() == typeof(Storage))
                    {
                        (heldLastStorage as Storage).placeInSlot(holding, heldLastSlot);
                    }
                }
                holding = null;
                heldLastStorage = null;
            }
        }

        /// <summary>
        /// Draws the panels, grids, icons and counts, then the held item, the dialog and the text,
        /// in that order, so later items draw on top of earlier ones.
        /// </summary>
        public override void draw(SpriteBatch batch)
        {
            batch.Draw(SCREEN_MANAGER.MenuArt[206], shopSpot, Color.White);
            batch.Draw(SCREEN_MANAGER.MenuArt[207], inventorySpot, Color.White);
            if (shopStorage != null)
            {
                // The cargo panel art is drawn only when a shop storage exists.
                batch.Draw(SCREEN_MANAGER.MenuArt[208], shipSpot, Color.White);
            }
            close.Draw(batch);
            foreach (Rectangle r in boxes)
            {
                batch.Draw(SCREEN_MANAGER.MenuArt[209], r, Color.White);
            }
            if (PLAYER.avatar.inventory != null)
            {
                int i = 0;
                // The loop counter stays in step with inventory order. The iconSpots check limits
                // drawing to the 16 laid-out boxes.
                foreach (InventoryItem ii in PLAYER.avatar.inventory)
                {
                    if (ii != null && iconSpots.ContainsKey(i))
                    {
                        batch.Draw(SCREEN_MANAGER.GameArt[31], iconSpots[i], ii.iconArtSource, Color.White);

                        // A stack badge and count appear only for stacks larger than one.
                        if (ii.stackSize > 1)
                        {
                            batch.Draw(SCREEN_MANAGER.MenuArt[211], stackSpots[i], Color.White);
                            batch.DrawString(SCREEN_MANAGER.Font1, ii.stackSize.ToString(), stackSpots[i] + invStackOffset, stackColor);
                        }
                    }
                    i++;
                }
            }

            if (buybackSelected)
            {
                foreach (Rectangle r in shopBoxes)
                {
                    batch.Draw(SCREEN_MANAGER.MenuArt[209], r, Color.White);
                }

                if (trashStorage.inventory != null)
                {
                    int i = 0;
                    // Buyback items are drawn by storage index into the shop positions, with each
                    // item's refine value as the price label.
                    foreach (InventoryItem ii in trashStorage.inventory)
                    {
                        if (ii != null)
                        {
                            batch.Draw(SCREEN_MANAGER.GameArt[31], shopIconSpots[i], ii.iconArtSource, Color.White);
                            batch.Draw(SCREEN_MANAGER.MenuArt[210], shopStackSpots[i], Color.White);
                            batch.DrawString(SCREEN_MANAGER.FFSmall, SCREEN_MANAGER.formatPriceString(ii.refineValue), shopPriceSpots[i] + numberOffset, priceColor);
                        }
                        i++;
                    }//end foreach
                }//end inventory trashStorage
            }//end buyback control
            else
            {//start shop control
                if (shopCharacter != null && shopCharacter.inventory != null)
                {
                    int i = 0;
                    foreach (InventoryItem ii in shopCharacter.inventory)
                    {
                        if (ii != null && iconSpots.ContainsKey(i))
                        {
                            batch.Draw(SCREEN_MANAGER.GameArt[31], shopIconSpots[i], ii.iconArtSource, Color.White);
                            if (ii.stackSize > 1)
                            {
                                batch.DrawString(SCREEN_MANAGER.Font1, ii.stackSize.ToString(), new Vector2(shopIconSpots[i].X + 2, shopIconSpots[i].Y + 10), Color.Red);
                            }
                        }
                        i++;
                    }
                }//end if vendor exists

                // The shop background and items are drawn only when a shop storage exists, so the
                // Ship-only overlay shows an empty shop area.
                if (shopStorage != null)
                {
                    //start shop
                    foreach (Rectangle r in shopBoxes)
                    {
                        batch.Draw(SCREEN_MANAGER.MenuArt[209], r, Color.White);
                    }
                    if (shopStorage.inventory != null)
                    {
                        int i = 0;
                        foreach (InventoryItem ii in shopStorage.inventory)
                        {
                            if (ii != null)
                            {
                                batch.Draw(SCREEN_MANAGER.GameArt[31], shopIconSpots[i], ii.iconArtSource, Color.White);
                                batch.Draw(SCREEN_MANAGER.MenuArt[210], shopStackSpots[i], Color.White);
                                // The shop badge shows the slot's supply, not the item's stack
                                // size.
                                batch.DrawString(SCREEN_MANAGER.FFSmall, supply[i].ToString(), shopStackSpots[i] + (stackNumberOffset), stackColor);

                                // Price text is hidden in database-storage mode, and for slots
                                // that have no formatted price.
                                if (!isDataBaseStorage && priceStrings[i] !=null)
                                    batch.DrawString(SCREEN_MANAGER.FFSmall, priceStrings[i], shopPriceSpots[i] + numberOffset, priceColor);

                            }
                            i++;
                        }
                    }//end if
                }//end shop
            }

            //CARGO BAYS
            if (shipStores != null && storeTab < shipStores.Length && shipStores[storeTab] != null)
            {
                    // Only the bay at storeTab is drawn, with its own boxes and icon rectangles.
                    foreach (Rectangle r in shipStores[storeTab].boxes)
                    {
                        batch.Draw(SCREEN_MANAGER.MenuArt[167], r, Color.White);
                    }
                    if (shipStores[storeTab].inventory != null)
                    {
                        int i = 0;
                        foreach (InventoryItem ii in shipStores[storeTab].inventory)
                        {
                            if (ii != null)
                            {
                                batch.Draw(SCREEN_MANAGER.GameArt[31], shipStores[storeTab].iconSpots[i], ii.iconArtSource, Color.White);
                                if (ii.stackSize > 1)
                                {
                                    batch.DrawString(SCREEN_MANAGER.Font1, ii.stackSize.ToString(), new Vector2(shipStores[storeTab].iconSpots[i].X + 2, shipStores[storeTab].iconSpots[i].Y + 10), Color.Red);
                                }
                            }
                            i++;
                        }
                    }//end if

                if (storageTabs != null)
                {
                    batch.Draw(SCREEN_MANAGER.MenuArt[213], tabSpot, Color.White);               
                        for (int i = 0; i < storageTabs.Length; i++)
                        {            
                            // The selected tab uses the open-tab art and the text colour; the
                            // others are grey. Each label is that bay's box count.
                            if (i == storeTab)
                            {
                                batch.Draw(SCREEN_MANAGER.MenuArt[214], storageTabs[i], Color.White);
                                int ct = shipStores[storeTab].boxes.Count;
                                string s = ct.ToString();
                                batch.DrawString(SCREEN_MANAGER.FFSmall, s, storageTabTextSpots[i], textColor);

                            }
                            else
                            {
                                batch.Draw(SCREEN_MANAGER.MenuArt[212], storageTabs[i], Color.White);
                                int ct = shipStores[i].boxes.Count;
                                string s = ct.ToString();
                                batch.DrawString(SCREEN_MANAGER.FFSmall, s, storageTabTextSpots[i], Color.Gray);
                            }
                    }            

                }
            }//end cargo bay

            if (holding != null)
            {
                // The held item is drawn with its top-left corner at the cursor.
                batch.Draw(SCREEN_MANAGER.GameArt[31], mousePos, holding.iconArtSource, Color.White);
            }

            if (tradingOverlay)
            {
                // The dim layer covers the whole screen, so the dialog controls drawn after it
                // stand out.
                batch.Draw(SCREEN_MANAGER.white, screenRect, dim);
                batch.Draw(SCREEN_MANAGER.GameArt[31], saleOverlayIcon, saleOverlayIconSource, Color.White);
                cancel.Draw(batch);
                buy.Draw(batch);
                sell.Draw(batch);
                quantitySelector.Draw(batch);
                batch.DrawString(SCREEN_MANAGER.FFMed, tradeOverlayItemName, tradeOverlayItemNameSpot,stackColor);
                batch.DrawString(SCREEN_MANAGER.FFMed, "Quantity " + ((int)quantitySelector.current).ToString(), saleQuantitySpot,stackColor);
                // The total shown is the truncated quantity times the unit price, as update
                // computes it.
                batch.DrawString(SCREEN_MANAGER.FFMed, "Price $" + SCREEN_MANAGER.formatCreditString(salePriceTotal), saleTotalSpot,stackColor);             
            }
            //DRAW TEXT

            if (PLAYER.currentSession != null && PLAYER.currentSession.GetType() == typeof(BattleSessionG))
            {
                // A gauntlet session shows scrap; otherwise credits are shown once a game is
                // loaded.
                PlanetGauntlet pg = (PLAYER.currentSession as BattleSessionG).gauntlet;
                batch.DrawString(SCREEN_MANAGER.FFLarge, "Scrap: " + pg.scrap.ToString(), creditsSpot, stackColor);
            }
            else if (PLAYER.currentGame != null)
            {
                batch.DrawString(SCREEN_MANAGER.FFLarge, "Credits: " + SCREEN_MANAGER.formatCreditString(CHARACTER_DATA.credits), creditsSpot, stackColor);
            }
            if(node!=null)
            {
                // shopTimer is divided by 60. For example, 150 is shown as 2.5min.
                batch.DrawString(SCREEN_MANAGER.FFSmall, "New inventory: "+(node.shopTimer / 60f).ToString() +"min", timerSpot, priceColor);
            }
            // Debug and session text is drawn inside a try. Any failure clears the debug message
            // instead of stopping the frame.
            try
            {
                batch.DrawString(SCREEN_MANAGER.Font1, SCREEN_MANAGER.debug1, Vector2.Zero, CONFIG.textColor, 0, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                if (PLAYER.currentSession != null && PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
                {
                    BattleSessionSC currSession = PLAYER.currentSession as BattleSessionSC;
                    // Session capacity, credits and unlock progress are drawn at fixed positions
                    // near the top of the screen.
                    batch.DrawString(SCREEN_MANAGER.FFMed, "Capacity: " + SCREEN_MANAGER.formatCreditString(currSession.capacity), new Vector2(500, 20), CONFIG.textColor, 0, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                    batch.DrawString(SCREEN_MANAGER.FFMed, "Credits: " + SCREEN_MANAGER.formatCreditString(currSession.credits), new Vector2(500, 40), CONFIG.textColor, 0, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                    batch.DrawString(SCREEN_MANAGER.FFMed, "Sector unlock: " + currSession.lootProgress.ToString() + " / " + currSession.lootGoal.ToString(), new Vector2(500, 0), CONFIG.textColor, 0, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                }

            }
            catch
            {
                SCREEN_MANAGER.debug1 = "";
            }

            // The base overlay draws last, over everything this method drew.
            base.draw(batch);
        }

    }//end class
}//end namespace
