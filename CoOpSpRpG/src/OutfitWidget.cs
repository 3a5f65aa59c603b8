/*
 * Builds and runs a ship outfitting panel. The constructor stores five callbacks and builds a tree
 * of nested canvases: a turret column, a mount column, an options area, and a management column
 * with maintenance buttons, nanite-tank checkboxes and status labels. It then closes itself, so
 * the panel starts hidden. The host calls Update and Draw each frame and forwards typed characters
 * to InputChar. While popupActive is set, input goes only to the popup canvases, so a popup blocks
 * the panel beneath it. Action methods hand off to the stored delegates; the list of ship entries
 * in scrollBase is what they and the sort methods work on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
    public class OutfitWidget
    {
        /// <summary>
        /// Receives the hull and variant strings exactly as passed to RefreshSelected.
        /// </summary>
        public delegate void SelectEvent(string hull, string variant);
        //events delegates
        public delegate void SpawnEvent (object sender);
        public delegate void EditEvent(object sender);
        /// <summary>
        /// The value argument carries the design name typed into the first input field.
        /// </summary>
        public delegate void CloneEvent(object sender, string value);
        public delegate void DeleteEvent (object sender);

        //events
        public SpawnEvent spawnEvent;
        /// <summary>
        /// All five callbacks are set only by the constructor and invoked with no null check, so
        /// each must be non-null before its matching action method runs.
        /// </summary>
        public CloneEvent cloneEvent;
        public EditEvent editEvent;
        public DeleteEvent deleteEvent;
        public SelectEvent selectEvent;

        //gui setup
        List<GuiElement> baseCanvas, popupCanvas;
        /// <summary>
        /// Starts true, but the Close call at the end of initialization sets it to false.
        /// </summary>
        public bool widgetActive = true;
        /// <summary>
        /// While true, Update skips the base canvases and Draw dims the screen before drawing the
        /// popup canvases.
        /// </summary>
        public bool popupActive = false;
        ScrollCanvas ScrollCanvas;

        //baseColor
        Color baseColor = new Color(0.15f, 0.21f, 0.215f, 0.3f), textNameColor = new Color(147, 187, 191, 210);
        Color progressName = new Color(104, 133, 135, 240), progressValue = new Color(197, 250, 255,245);
        
        Texture2D botMap;
        
        //baseValues
        int baseWidth = 720, baseHeight = 720, posX, posY = 0;   

        GuiElement[] progress;

        /// <summary>
        /// Holds the ship entries that LoadShip adds; the sort methods reorder its element list,
        /// and SendCloneRequest reads its focused entry.
        /// </summary>
        public LogisticCanvas scrollBase;
        /// <summary>
        /// Its selectorID picks the sort order in Sort, so it must be assigned before Sort is
        /// called.
        /// </summary>
        SelectorCanvas sortBase = null;

        /// <summary>
        /// SetCredits and SetCapacity do nothing while these are null.
        /// </summary>
        Label creditLabel = null, capacityLabel = null;
       
        GuiElement popupDelete = null;

        int screenWidth, screenHeight;
        GuiElement popupNewClone;

        /// <summary>
        /// Only the first field is read as the clone name; InputChar feeds every focused field.
        /// </summary>
        public List<InputField> inputFieldList;

        ScrollCanvas resourceCanvas, turretScroll;
        
        /// <summary>
        /// PLAYER.unfocus is set true here, but the Close call at the end of Inicialize resets it
        /// to false.
        /// </summary>
        public OutfitWidget(SpawnEvent spawnEvent, EditEvent editEvent, CloneEvent cloneEvent, DeleteEvent deleteEvent, SelectEvent selectEvent)
        {
            this.editEvent = editEvent;
            this.cloneEvent = cloneEvent;
            this.spawnEvent = spawnEvent;
            this.deleteEvent = deleteEvent;
            this.selectEvent = selectEvent;
            baseCanvas = new List<GuiElement>();
            popupCanvas = new List<GuiElement>();
            PLAYER.unfocus = true;
            Inicialize();
        }

        //Initialization
        void Inicialize()
        {
            // Viewport size is read once here; nothing in this class updates it afterwards.
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;

            int baseSubHeight = 720;
            inputFieldList = new List<InputField>();

            var blanketSizeVar = new Vector2(180, 80);

            // Centres the 720-wide base horizontally; for a 1280-wide viewport, posX = 640 - 360 =
            // 280. posY sits 250 above the vertical centre; a 720-high viewport gives 110. The
            // underlay below takes posY as its y but uses a fixed x of 250.
            posX = SCREEN_MANAGER.Device.Viewport.Width/2 - baseWidth/2;
            posY = SCREEN_MANAGER.Device.Viewport.Height/2 -250;

            // Root canvas sorted horizontally, so its column children line up left to right; it is
            // the element Open and Close fade.
            baseCanvas.Add(new Canvas("underlay", SCREEN_MANAGER.white, 250, posY, 0, 0, 1180, baseSubHeight, SortType.horizontal));          
            GuiElement elementPointer = baseCanvas.Last();

            //turrets
            int hitCheckStart = 144;
            // Turret column, 270 wide, whose children stack vertically: a 30-high header, then the
            // inner wrap and the filters.
            var tempElement2 = elementPointer.AddCanvas("Turret selector wrap", SCREEN_MANAGER.white, 0, 0, 270, baseSubHeight, SortType.vertical, Color.TransparentBlack);
            tempElement2.AddCanvas("Turret header", SCREEN_MANAGER.white, 0, 0, 270, 30, SortType.none);

            // Inner wrap height is 720 - 30 - 1 = 689, leaving room for the header and a 1-pixel
            // gap.
            var tempElement3 = tempElement2.AddCanvas("Inner wrap", SCREEN_MANAGER.white, 0, 1, 270, baseSubHeight - 30 - 1, SortType.vertical);
            // Filter block, hitCheckStart (144) high, holding the mount and size checkbox rows.
            var hitCheck = tempElement2.AddCanvas("Filters wrap", SCREEN_MANAGER.white, 0, 0, 270, hitCheckStart, SortType.vertical);
            
            // One 16-high row: a "Mounts" label followed by All and None checkboxes.
            var hitCheckElement = hitCheck.AddCanvas("Wrap turret filter", SCREEN_MANAGER.white, 0, 0, 270, 16, SortType.horizontal);
            hitCheckElement.AddLabel("Mounts", SCREEN_MANAGER.FF12, 0, 0, 60, 16, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.left, 8);
            hitCheckElement.AddCheckBoxAdv("All", SCREEN_MANAGER.white, SCREEN_MANAGER.white, 0, 0, 30, 14, null, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);
            hitCheckElement.AddCheckBoxAdv("None", SCREEN_MANAGER.white, SCREEN_MANAGER.white, 1, 0, 44, 14, null, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);

            // Second row of size-class checkboxes, each 44 wide, placed side by side by the
            // horizontal sort.
            var frontWepClass3 = hitCheck.AddCanvas("Wrap turret filter 2", SCREEN_MANAGER.white, 0, 0, 270, 16, SortType.horizontal);
            frontWepClass3.AddCheckBoxAdv("Tiny", SCREEN_MANAGER.white, SCREEN_MANAGER.white, 1, 0, 44, 14, null, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);
            frontWepClass3.AddCheckBoxAdv("Small", SCREEN_MANAGER.white, SCREEN_MANAGER.white, 1, 0, 44, 14, null, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);
            frontWepClass3.AddCheckBoxAdv("Medium", SCREEN_MANAGER.white, SCREEN_MANAGER.white, 1, 0, 44, 14, null, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);
            frontWepClass3.AddCheckBoxAdv("Large", SCREEN_MANAGER.white, SCREEN_MANAGER.white, 1, 0, 44, 14, null, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);
            frontWepClass3.AddCheckBoxAdv("Heavy", SCREEN_MANAGER.white, SCREEN_MANAGER.white, 1, 0, 44, 14, null, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);

            // The scroll area's height subtracts the filter block from the inner wrap: 689 - 144 =
            // 545.
            turretScroll = (ScrollCanvas)tempElement3.AddScrollCanvas("Turret scroll", SCREEN_MANAGER.white, 0, 0, 270, baseSubHeight - 30 - 1 - hitCheckStart, SortType.vertical);

            //mounts
            var tempElement4 = elementPointer.AddCanvas("Mount selector wrap", SCREEN_MANAGER.white, 2, 0, 270, baseSubHeight, SortType.vertical, Color.TransparentBlack);
            // The mount column repeats the turret column's layout and reuses the same local
            // variables.
            tempElement4.AddCanvas("Mount header", SCREEN_MANAGER.white, 0, 0, 270, 30, SortType.none);

            tempElement3 = tempElement4.AddCanvas("Inner wrap", SCREEN_MANAGER.white, 0, 1, 270, baseSubHeight - 30 - 1, SortType.vertical);
            hitCheck = tempElement4.AddCanvas("Filters wrap", SCREEN_MANAGER.white, 0, 0, 270, hitCheckStart, SortType.vertical);

            hitCheckElement = hitCheck.AddCanvas("Wrap Mount filter", SCREEN_MANAGER.white, 0, 0, 270, 16, SortType.horizontal);
            hitCheckElement.AddLabel("Mounts", SCREEN_MANAGER.FF12, 0, 0, 60, 16, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.left, 8);
            hitCheckElement.AddCheckBoxAdv("All", SCREEN_MANAGER.white, SCREEN_MANAGER.white, 0, 0, 30, 14, null, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);
            hitCheckElement.AddCheckBoxAdv("None", SCREEN_MANAGER.white, SCREEN_MANAGER.white, 1, 0, 44, 14, null, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);

            frontWepClass3 = hitCheck.AddCanvas("Wrap Mount filter 2", SCREEN_MANAGER.white, 0, 0, 270, 16, SortType.horizontal);
            frontWepClass3.AddCheckBoxAdv("Tiny", SCREEN_MANAGER.white, SCREEN_MANAGER.white, 1, 0, 44, 14, null, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);
            frontWepClass3.AddCheckBoxAdv("Small", SCREEN_MANAGER.white, SCREEN_MANAGER.white, 1, 0, 44, 14, null, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);
            frontWepClass3.AddCheckBoxAdv("Medium", SCREEN_MANAGER.white, SCREEN_MANAGER.white, 1, 0, 44, 14, null, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);
            frontWepClass3.AddCheckBoxAdv("Large", SCREEN_MANAGER.white, SCREEN_MANAGER.white, 1, 0, 44, 14, null, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);
            frontWepClass3.AddCheckBoxAdv("Heavy", SCREEN_MANAGER.white, SCREEN_MANAGER.white, 1, 0, 44, 14, null, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);


            turretScroll = (ScrollCanvas)tempElement3.AddScrollCanvas("Turret scroll", SCREEN_MANAGER.white, 0, 0, 270, baseSubHeight - 30 - 1 - hitCheckStart, SortType.vertical);


            //options parent
            var optionsParent = elementPointer.AddCanvas("Turret selector wrap", SCREEN_MANAGER.white, 4, 31, 405, baseSubHeight - 31, SortType.none);

            //parent of selector
            var selectEC = optionsParent.AddCanvas("Options", SCREEN_MANAGER.white, 4, 4, 140, 53, SortType.vertical);

            //widget
            var parentEC = elementPointer.AddCanvas("Management wrap", SCREEN_MANAGER.white, 0, 0, 225, baseSubHeight, SortType.vertical, Color.TransparentBlack);
            // Management column, 225 wide, stacked vertically under a 30-high header.
            parentEC.AddCanvas("Management header", SCREEN_MANAGER.white, 0, 0, 225, 30, SortType.none);

            // Same 720 - 30 - 1 = 689 inner height as the other columns.
            var frontWep = parentEC.AddCanvas("Inner wrap", SCREEN_MANAGER.white, 0, 1, 225, baseSubHeight - 30 - 1, SortType.vertical);

            // 22-high header row for the maintenance buttons that follow.
            var partData = frontWep.AddCanvas("Maintenance canvas", SCREEN_MANAGER.white, 0, 0, 225, 22, SortType.vertical);
            partData.AddLabel("Maintenance", SCREEN_MANAGER.FF14, 0, 0, 100, 22, CONFIG.textBrightColor, VerticalAlignment.bottom, 0, HorizontalAlignment.left, 8);           

            // Three full-width 30-high buttons, each offset 2 pixels from the element above.
            var button = frontWep.AddButton("Repair", SCREEN_MANAGER.white, 0, 2, 225, 30, null);
            button = frontWep.AddButton("Resupply Restock", SCREEN_MANAGER.white, 0, 2, 225, 30, null);
            button = frontWep.AddButton("Scrap Research", SCREEN_MANAGER.white, 0, 2, 225, 30, null);	        

            partData = frontWep.AddCanvas("Nanite tanks canvas", SCREEN_MANAGER.white, 0, 0, 225, 37, SortType.vertical);
            partData.AddLabel("Nanite Tanks", SCREEN_MANAGER.FF12, 0, 0, 100, 22, CONFIG.textBrightColor, VerticalAlignment.bottom, 0, HorizontalAlignment.left, 8);

            // Row of three 31-wide checkboxes labelled 0, 50 and 100; the first has offset 0, the
            // later two offset 1.
            var frontWepClass = frontWep.AddCanvas("Nanite tanks canvas", SCREEN_MANAGER.white, 0, 4, 225, 21, SortType.horizontal);
            frontWepClass.AddCheckBoxAdv("0", SCREEN_MANAGER.white, SCREEN_MANAGER.white, 0, 0, 31, 21, null, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);
            frontWepClass.AddCheckBoxAdv("50", SCREEN_MANAGER.white, SCREEN_MANAGER.white, 1, 0, 31, 21, null, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);
            frontWepClass.AddCheckBoxAdv("100", SCREEN_MANAGER.white, SCREEN_MANAGER.white, 1, 0, 31, 21, null, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);

            // Row pairing a left-aligned caption with a right-aligned value label that starts at
            // "0".
            var frontWepClass2 = frontWep.AddCanvas("Status label", SCREEN_MANAGER.white, 0, 4, 225, 21, SortType.horizontal);
            frontWepClass2.AddLabel("Loaded", SCREEN_MANAGER.FF12, 0, 0, 100, 22, CONFIG.textBrightColor, VerticalAlignment.bottom, 0, HorizontalAlignment.left, 8);
            frontWepClass2.AddLabel("0", SCREEN_MANAGER.FF12, 0, 0, 100, 22, CONFIG.textBrightColor, VerticalAlignment.bottom, 0, HorizontalAlignment.right, 8);

            // Second caption/value row built the same way, reusing the variable.
            frontWepClass2 = frontWep.AddCanvas("Status label", SCREEN_MANAGER.white, 0, 4, 225, 21, SortType.horizontal);
            frontWepClass2.AddLabel("Available", SCREEN_MANAGER.FF12, 0, 0, 100, 22, CONFIG.textBrightColor, VerticalAlignment.bottom, 0, HorizontalAlignment.left, 8);
            frontWepClass2.AddLabel("0", SCREEN_MANAGER.FF12, 0, 0, 100, 22, CONFIG.textBrightColor, VerticalAlignment.bottom, 0, HorizontalAlignment.right, 8);

            // 140-high box filled with translucent black (alpha 80).
            frontWep.AddCanvas("Warning canvas", SCREEN_MANAGER.white, 0, 4, 225, 140, SortType.vertical, new Color(0, 0, 0, 80));

            //close popups
            Close(); 
        }

        /// <summary>
        /// Forwards the selection straight to selectEvent without touching any GUI state.
        /// </summary>
        public void RefreshSelected(string hull, string variant)
        {
            selectEvent.Invoke(hull,variant);
        }

        /// <summary>
        /// Clears the resource canvas and adds one entry per key in available. The required
        /// dictionary and the ITEMBAG icon and tip tables must each contain every such key;
        /// otherwise the dictionary indexer throws partway through, leaving the list partly
        /// rebuilt.
        /// </summary>
        public void SetResources(Dictionary<InventoryItemType, int> available, Dictionary<InventoryItemType, int> required)
        {
            resourceCanvas.elementList.Clear();
            foreach (var value in available)
            {
                ((ResourceLogisticEntry)resourceCanvas.AddResourceEntry("entry", SCREEN_MANAGER.white, 0, 1, 207, 30))
                    .SetupEntry(ITEMBAG.defaultIcons[value.Key],ITEMBAG.defaultTip[value.Key].tip, value.Value, required[value.Key],value.Key);
            }
        }

        /// <summary>
        /// A null label makes this a no-op, so it is harmless to call before the label exists.
        /// </summary>
        public void SetCredits(UInt64 credits)
        {
            if (creditLabel != null)
            {
                creditLabel.setText(SCREEN_MANAGER.formatCreditString(credits));
            }
        }

        /// <summary>
        /// Capacity is formatted with the same credit formatter as SetCredits.
        /// </summary>
        public void SetCapacity(UInt64 capacity)
        {
            if (capacityLabel != null)
            {
                capacityLabel.setText(SCREEN_MANAGER.formatCreditString(capacity));
            }
        }

        /// <summary>
        /// selectorID 0 sorts by name; 1 and any other value sort by mass. A null sender is passed,
        /// so RefreshFocusedID is not called from here.
        /// </summary>
        public void Sort(bool refreshFocusId)
        {
            switch(sortBase.selectorID)
            {
                case 0:
                    SortByName(null);
                    break;
                case 1:
                    SortByMass(null);
                    break;
                default:
                    SortByMass(null);
                    break;
            }
        }

        /// <summary>
        /// After reordering, the entries are laid out again and the focused entry is repositioned.
        /// The focused ID is refreshed only when a GUI sender triggered the sort.
        /// </summary>
        void SortByMass(GuiElement sender)
        {
            scrollBase.elementList.Sort((x, y) =>
            {
                // Mass sort: entries with a negative currentValue always go after non-negative
                // ones, which keep ascending order. Example: values 5, -1, 2 end up as 2, 5, -1.
                // Two negative values compare equal, so their relative order is not defined by
                // this comparer.
                return !(x.currentValue < 0) ? !(y.currentValue < 0) ? x.currentValue.CompareTo(y.currentValue) : -1 : !(y.currentValue < 0) ? 1 : 0;
            });
            // The list order has just changed, so the entries are laid out again in their new
            // order before the focused element is placed.
            scrollBase.reposition(false);
            scrollBase.RepositionFocusedElement();
            if (sender != null)
            {
                scrollBase.RefreshFocusedID();
            }
        }

        /// <summary>
        /// Sorts entries by name, putting null names first and ordering the rest with
        /// string.CompareTo. Layout and focus are then handled as in SortByMass.
        /// </summary>
        void SortByName(GuiElement sender)
        {
            scrollBase.elementList.Sort((x, y) =>
            {
                // A null name sorts before any non-null name, and two nulls compare equal.
                // Example: names "b", null, "a" end up as null, "a", "b".
                return x.name != null || y.name != null ? x.name != null ? y.name != null ? x.name.CompareTo(y.name) : 1 : -1 : 0;
            });
            scrollBase.reposition(false);
            scrollBase.RepositionFocusedElement();
            if (sender != null)
            {
                scrollBase.RefreshFocusedID();
            }
        }

        /// <summary>
        /// The widget itself is passed as sender, not the sender argument; the edit and delete
        /// actions do the same.
        /// </summary>
        public void SpawnShip(Object sender)
        {
            spawnEvent.Invoke(this);
        }

        public void EditShip(Object sender)
        {
            editEvent.Invoke(this);
        }

        /// <summary>
        /// Cloning needs a focused entry and a typed name that is not already in that entry's
        /// nameList. On success, cloneEvent gets a null sender plus the name, and the popup closes.
        /// Otherwise an alert is queued and the popup stays open.
        /// </summary>
        public void SendCloneRequest(Object sender)
        {
            if (scrollBase.focusedEntry != null && !scrollBase.focusedEntry.nameList.Contains(inputFieldList[0].inputFieldValue))
            {
                cloneEvent.Invoke(null, inputFieldList[0].inputFieldValue);
                CloseCopyPop(null);
            }
            else
            {
                SCREEN_MANAGER.alerts.Enqueue("enter a unique name for your design");
            }
        }

        /// <summary>
        /// popupNewClone must be assigned before this runs. Focusing the first input field routes
        /// later InputChar calls into the clone name.
        /// </summary>
        public void OpenCopyPop(Object sender)
        {
            popupActive = true;
            popupNewClone.isVisible = true;
            if (inputFieldList.Count > 0)
            {
                inputFieldList[0].hasFocus = true;
            }
        }

        /// <summary>
        /// Null-guarded because Close calls this during initialization, before any popup element
        /// exists.
        /// </summary>
        public void CloseCopyPop(Object sender)
        {
            popupActive = false;
            if (popupNewClone != null)
            {
                popupNewClone.isVisible = false;
            }
            // Dropping focus stops InputChar from writing typed characters into the hidden field.
            if (inputFieldList.Count > 0)
            {
                inputFieldList[0].hasFocus = false;
            }
        }

        /// <summary>
        /// popupDelete must be assigned before this runs; there is no null guard here as there is
        /// in CloseDeletePop.
        /// </summary>
        public void OpenDeletePop(Object sender)
        {
            popupActive = true;
            popupDelete.isVisible = true;
        }

        public void CloseDeletePop(Object sender)
        {
            popupActive = false;
            if (popupDelete != null)
            {
                popupDelete.isVisible = false;
            }
        }

        /// <summary>
        /// The delegate runs before the popup closes, so any handler still sees popupActive set to
        /// true.
        /// </summary>
        public void DeleteShip(Object sender)
        {
            deleteEvent.Invoke(this);
            CloseDeletePop(null);
        }

        /// <summary>
        /// A character reaches a field only while the game window is active and that field has
        /// focus; with no focused field it is dropped.
        /// </summary>
        public void InputChar(char character)
        {
            foreach (var input in inputFieldList)
            {
                if (Game1.instance.IsActive && input.hasFocus)
                {
                    input.InputCharacter(character);
                }
            }
        }

        /// <summary>
        /// Adds a 230x430 ShipEntry to scrollBase and fills it. The second numeric argument is
        /// derived as 1 + surface * 2, so a surface of 3 passes 7. The display name comes from
        /// SHIPBAG.GetName.
        /// </summary>
        public void LoadShip(string name, Texture2D diffuse, Texture2D normal, Texture2D emission, Texture2D roughness, List<Texture2D> botList, List<string> nameList, List<string> priceList, int surface)
        {
            var entry = (ShipEntry)scrollBase.AddShipEntry(name, 10, 20, 230, 430, new Color(197, 250, 255,13));
            entry.FillEntry(diffuse, roughness, normal, emission, botList, 1+surface*2, surface, SHIPBAG.GetName(name), nameList, priceList);
        }

        public void Resize()
        {

        }

        /// <summary>
        /// Overload taking a GuiElement so the panel can be opened from a GUI callback.
        /// </summary>
        void Open(GuiElement sender)
        {
            Open();
        }

        public void Close(GuiElement sender)
        {
            Close();
        }

        /// <summary>
        /// Both popups are closed first, which clears popupActive, then the root canvas fades out
        /// and player focus is released.
        /// </summary>
        public void Close()
        {
            CloseCopyPop(null);
            CloseDeletePop(null);
            widgetActive = false;
            PLAYER.unfocus = false;
            baseCanvas.ElementAt(0).setVisibilityFadeSelf(false);
        }

        /// <summary>
        /// Unlike Close, this does not change popupActive or any popup's visibility.
        /// </summary>
        public void Open()
        {
            widgetActive = true;
            PLAYER.unfocus = true;
            baseCanvas.ElementAt(0).setVisibilityFadeSelf(true);
        }
     
        /// <summary>
        /// Elements always get update calls, but mouseCheck runs only while the game window is
        /// active. Base and popup canvases are exclusive, chosen by popupActive.
        /// </summary>
        public void Update(float elapsed, MouseAction clickState, Rectangle mousePos, float alphaMulti)
        {
            if (!popupActive)
            {
                foreach (var element in baseCanvas)
                {
                    element.update(elapsed, mousePos, clickState);
                    if (Game1.instance.IsActive)
                    {
                        element.mouseCheck(mousePos, clickState);
                    }
                }
            }

            // A separate check rather than an else. If anything in the loop above sets
            // popupActive, the popup canvases are also updated in the same frame.
            if (popupActive)
            {
                foreach (var element in popupCanvas)
                {
                    element.update(elapsed, mousePos, clickState);
                    if (Game1.instance.IsActive)
                    {
                        element.mouseCheck(mousePos, clickState);
                    }
                }
            }
        }

        /// <summary>
        /// The base canvases are always drawn, even while a popup is open. Order matters: first the
        /// base, then a full-viewport black overlay with alpha 180, then the popup canvases on top.
        /// </summary>
        public void Draw(SpriteBatch batch, float alphaMulti)
        {
            foreach (var element in baseCanvas)
            {
                element.Draw(batch);
            }           

            if (popupActive)
            {
                // The overlay covers the whole viewport rather than just the panel, so everything
                // behind the popup is dimmed.
                batch.Draw(SCREEN_MANAGER.white, new Rectangle(0, 0, SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height), new Color(0, 0, 0, 180));
            }

            if (popupActive)
            {
                foreach (var element in popupCanvas)
                {
                    element.Draw(batch);
                }
            }
        }
    }
}
