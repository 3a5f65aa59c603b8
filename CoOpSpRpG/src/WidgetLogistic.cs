/*
 * Builds and runs a logistics screen that lists ship designs, filters them by mass class, sorts
 * them by name or mass, and shows the stored and required resources beside them. The constructor
 * wires five caller-supplied delegates, and `Inicialize` builds two element lists: a base layer
 * (ship list, side menu, class filter bar) and a popup layer (delete confirmation, clone-name
 * entry). Buttons on the canvases call back into this class, which either reshuffles the ship list
 * or forwards the request through a delegate. `popupActive` is the shared switch: while it is set,
 * `Update` drives only the popup layer and `Draw` dims the screen under it. The widget is built
 * hidden, and `Open` and `Close` toggle it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
    public class WidgetLogistic
    {
        /// <summary>
        /// Base layer in a fixed order that `Open` and `Close` depend on: index 0 is the ship list,
        /// 1 the side menu, 2 the class filter bar.
        /// </summary>
        List<GuiElement> baseCanvas;
        /// <summary>
        /// Popup layer; both popups sit at the same spot and are shown one at a time through their
        /// `isVisible` flags.
        /// </summary>
        List<GuiElement> popupCanvas;
        ScrollCanvas ScrollCanvas;

        public SpawnEvent spawnEvent;
        public CloneEvent cloneEvent;
        public EditEvent editEvent;
        public DeleteEvent deleteEvent;
        public SelectEvent selectEvent;

        /// <summary>
        /// Modal switch: while true, only the popup layer gets input and a dark overlay is drawn
        /// between the layers.
        /// </summary>
        public bool popupActive;

        Color baseColor = new Color(0.15f, 0.21f, 0.215f, 0.3f);

        Color textNameColor = new Color(147, 187, 191, 210);
        Color progressName = new Color(104, 133, 135, 240);
        Color progressValue = new Color(197, 250, 255, 245);

        int baseWidth;
        int baseHeight;

        Texture2D botMap;
        int posX, posY;

        GuiElement[] progress;

        /// <summary>
        /// Ship list whose entries are filtered, sorted and focused by the handlers below; the
        /// class filters cast every entry to `ShipEntry`.
        /// </summary>
        public LogisticCanvas scrollBase;
        public bool widgetActive = true;

        SelectorCanvas sortBase;
        Label creditLabel;
        Label capacityLabel;

        GuiElement popupDelete;
        int screenWidth, screenHeight;

        GuiElement popupNewClone;

        /// <summary>
        /// Holds only the clone-name field, so index 0 is the field that `SendCloneRequest`,
        /// `OpenCopyPop` and `CloseCopyPop` use.
        /// </summary>
        public List<InputField> inputFieldList;

        ScrollCanvas resourceCanvas;
        SelectorCanvas filterCanvas;
        int filterCanvasWidth;

        /// <summary>
        /// The delegates are stored before `Inicialize` runs. `PLAYER.unfocus` is set here, but
        /// `Inicialize` ends with `Close(null)`, which clears it, so a new widget starts hidden and
        /// unfocused.
        /// </summary>
        public WidgetLogistic(SpawnEvent spawnEvent, EditEvent editEvent, CloneEvent cloneEvent, DeleteEvent deleteEvent, SelectEvent selectEvent)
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

        /// <summary>
        /// Layout is taken from the current viewport. For example, at 1920x1080, posY = 540 - 250 =
        /// 290. The ship list then starts at x 250 with width 1920 - 220 - 60 = 1640.
        /// </summary>
        void Inicialize()
        {
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;

            inputFieldList = new List<InputField>();

            Vector2 basePosition = new Vector2(180, 80);

            int sideWidth = 220;
            baseWidth = 720;
            baseHeight = 720;

            posX = SCREEN_MANAGER.Device.Viewport.Width / 2 - baseWidth / 2;
            posY = SCREEN_MANAGER.Device.Viewport.Height / 2 - 250;

            baseCanvas.Add(new LogisticCanvas("underlay", SCREEN_MANAGER.white, 250, posY, 0, 0, SCREEN_MANAGER.Device.Viewport.Width - sideWidth - 40 - 20, 470, SortType.horizontal, SpawnShip, EditShip, OpenCopyPop, OpenDeletePop, RefreshSelected));

            // Cast is safe because the element just added is a `LogisticCanvas`. Its callbacks
            // route spawn, edit, copy, delete and selection back into this class.
            scrollBase = (LogisticCanvas)baseCanvas.Last();

            baseCanvas.Add(new Canvas("Menu", SCREEN_MANAGER.white, 20, posY + 22, 0, 0, sideWidth, 430, SortType.vertical));

            GuiElement loadCanvas;
            GuiElement sideCanvas = baseCanvas.Last();
            sideCanvas.AddButton("Close", SCREEN_MANAGER.white, 0, 0, sideWidth, 24, Close, SCREEN_MANAGER.FF14, CONFIG.textBrightColor);

            loadCanvas = sideCanvas.AddCanvas("Sort wrap", SCREEN_MANAGER.white, 0, 0, sideWidth, 30, SortType.horizontal);
            loadCanvas.AddLabel("Sort", SCREEN_MANAGER.FF14, 0, 0, 48, 30, CONFIG.textColorMedium, VerticalAlignment.center, 0, HorizontalAlignment.left, 4);
            sortBase = (SelectorCanvas)loadCanvas.AddSelectorCanvas("Sort", SCREEN_MANAGER.white, 0, 0, sideWidth - 48, 30, SortType.horizontal);
            // Each sort box is (220 - 54) / 2 = 83 px wide, so two fit beside the 48 px label
            // inside the 172 px selector.
            sortBase.AddCheckBoxAdv("Name", SCREEN_MANAGER.white, 2, 2, (sideWidth - 54) / 2, 26, SortByName, SCREEN_MANAGER.FF14, CONFIG.textBrightColor);
            sortBase.AddCheckBoxAdv("Mass", SCREEN_MANAGER.white, 2, 2, (sideWidth - 54) / 2, 26, SortByMass, SCREEN_MANAGER.FF14, CONFIG.textBrightColor);

            // Starts on the second box (Mass); `Sort` maps selector 0 to name and every other
            // value to mass.
            sortBase.selectorID = 1;

            loadCanvas = sideCanvas.AddCanvas("Resource header", SCREEN_MANAGER.white, 0, 1, sideWidth, 30, SortType.horizontal);
            loadCanvas.AddLabel("Stored", SCREEN_MANAGER.FF12, (sideWidth / 3), 0, (sideWidth / 3), 30, CONFIG.textColorMedium, VerticalAlignment.center, 0, HorizontalAlignment.left, 3);
            loadCanvas.AddLabel("Required", SCREEN_MANAGER.FF12, 0, 0, (sideWidth / 3), 30, CONFIG.textColorMedium, VerticalAlignment.center, 0, HorizontalAlignment.left, 3);

            // Rebuilt on every `SetResources` call; rows are 207 px wide inside this 220 px
            // column.
            resourceCanvas = (ScrollCanvas)sideCanvas.AddScrollCanvas("Resource scroll", SCREEN_MANAGER.white, 0, 2, sideWidth, 350-7, SortType.vertical);

            int popupWidth = 220;
            Color popupBack = new Color(0, 0, 0, 150);

            // Popup origin is centred from `basePosition`, not from the popup width. At 1920x1080
            // this gives x = 960 - 90 = 870 and y = 540 - 40 - 120 = 380.
            popupCanvas.Add(new Canvas("underlay", SCREEN_MANAGER.white, screenWidth / 2 - (int)basePosition.X / 2, screenHeight / 2 - (int)basePosition.Y / 2 - 120, 0, 0, popupWidth, (int)basePosition.Y, SortType.vertical, popupBack));

            popupDelete = popupCanvas.Last();

            popupDelete.addLabel("Confirm delete", SCREEN_MANAGER.FF16, 32, 0, popupWidth, 32, CONFIG.textBrightColor);
            
            popupDelete.AddCanvas("Campaign Core New", SCREEN_MANAGER.white, 0, 2, popupWidth, 40, SortType.horizontal);

            GuiElement campaignElement = popupDelete.elementList.Last();

            loadCanvas = campaignElement.AddButton("Confirm", SCREEN_MANAGER.white, 0, 0, popupWidth / 2 - 2, 40, DeleteShip, SCREEN_MANAGER.FF20, CONFIG.textColorRed);
            campaignElement.AddButton("Cancel", SCREEN_MANAGER.white, 4, 0, popupWidth / 2 - 2, 40, CloseDeletePop, SCREEN_MANAGER.FF20, CONFIG.textBrightColor);
            // Tints only the Confirm button red, since `loadCanvas` holds the button returned by
            // `AddButton`.
            loadCanvas.baseColor = new Color(100, 0, 0, 120);

            #region Popup clone

            popupCanvas.Add(new Canvas("underlay", SCREEN_MANAGER.white, screenWidth / 2 - (int)basePosition.X / 2, screenHeight / 2 - (int)basePosition.Y / 2 - 120, 0, 0, popupWidth, 100, SortType.vertical, popupBack));

            popupNewClone = popupCanvas.Last();

            popupNewClone.addLabel("Enter new name", SCREEN_MANAGER.FF16, 32, 0, popupWidth, 26, CONFIG.textBrightColor);

            loadCanvas = popupNewClone;

            // No callback is attached; the value is read directly in `SendCloneRequest`, and
            // characters arrive through `InputChar`.
            InputField inputField = (InputField)loadCanvas.AddInputField("", SCREEN_MANAGER.white, 0, 2, popupWidth, 32, null, SCREEN_MANAGER.FF16, CONFIG.textColor, TextInputType.textFull);

            inputFieldList.Add(inputField);

            popupNewClone.AddCanvas("Campaign Core New", SCREEN_MANAGER.white, 0, 2, popupWidth, 40, SortType.horizontal);

            campaignElement = popupNewClone.elementList.Last();

            campaignElement.AddButton("Confirm", SCREEN_MANAGER.white, 0, 0, popupWidth / 2 - 2, 40, SendCloneRequest, SCREEN_MANAGER.FF20, CONFIG.textBrightColor);
            campaignElement.AddButton("Cancel", SCREEN_MANAGER.white, 4, 0, popupWidth / 2 - 2, 40, CloseCopyPop, SCREEN_MANAGER.FF20, CONFIG.textBrightColor);

            #endregion

            #region Class selector

            int sizeX = 58;
            int sortX = 47;
            filterCanvasWidth = 450;

            // Centred horizontally. At 1920x1080 it sits at x = 960 - 225 = 735 and y = 540 - 354
            // = 186.
            baseCanvas.Add(new SelectorCanvas("Filter base", SCREEN_MANAGER.white, screenWidth / 2 - filterCanvasWidth/2, screenHeight / 2 - 354, 0, 0, filterCanvasWidth, sizeX, SortType.horizontal));

            filterCanvas = (SelectorCanvas)baseCanvas.Last();

            filterCanvas.AddCheckBoxAdv("All", SCREEN_MANAGER.white, 0, 0, 56, sizeX, SelectAll, SCREEN_MANAGER.FF14, CONFIG.textBrightColor);
            // The eight class icons slice one texture into 47 px wide frames at x = 0, 47, 94 …
            // 329, each starting 9 px down. They are added in the same order as the mass bands in
            // the matching handlers.
            filterCanvas.AddCheckBoxAdv("Name", SCREEN_MANAGER.ShipIcons[0], 2, 0, sortX, sizeX, SelectFighters, Color.White, new Rectangle(0, 9, 47, sizeX));
            filterCanvas.AddCheckBoxAdv("Name", SCREEN_MANAGER.ShipIcons[0], 2, 0, sortX, sizeX, SelectFrigates, Color.White, new Rectangle(47, 9, 47, sizeX));
            filterCanvas.AddCheckBoxAdv("Name", SCREEN_MANAGER.ShipIcons[0], 2, 0, sortX, sizeX, SelectDestroyers, Color.White, new Rectangle(94, 9, 47, sizeX));
            filterCanvas.AddCheckBoxAdv("Name", SCREEN_MANAGER.ShipIcons[0], 2, 0, sortX, sizeX, SelectCruisers, Color.White, new Rectangle(141, 9, 47, sizeX));
            filterCanvas.AddCheckBoxAdv("Name", SCREEN_MANAGER.ShipIcons[0], 2, 0, sortX, sizeX, SelectBattleCruisers, Color.White, new Rectangle(188, 9, 47, sizeX));
            filterCanvas.AddCheckBoxAdv("Name", SCREEN_MANAGER.ShipIcons[0], 2, 0, sortX, sizeX, SelectHeavyCruisers, Color.White, new Rectangle(235, 9, 47, sizeX));
            filterCanvas.AddCheckBoxAdv("Name", SCREEN_MANAGER.ShipIcons[0], 2, 0, sortX, sizeX, SelectBattleships, Color.White, new Rectangle(282, 9, 47, sizeX));
            filterCanvas.AddCheckBoxAdv("Name", SCREEN_MANAGER.ShipIcons[0], 2, 0, sortX, sizeX, SelectDreadnoughts, Color.White, new Rectangle(329, 9, 47, sizeX));

            #endregion

            // Starts with "All" selected.
            filterCanvas.selectorID = 0;

            popupDelete.isVisible = false;
            popupNewClone.isVisible = false;
            popupActive = false;

            // Hides both popups, clears the focus flags and fades out the three base canvases, so
            // the widget is closed until `Open` is called.
            Close(null);
        }

        /// <summary>
        /// Shows every entry, whatever its mass, and drops all focus flags. The same four-step
        /// refresh as the class filters then rebuilds layout and focus over the new visible set.
        /// </summary>
        public void SelectAll(object sender)
        {
            for(int i = 0; i < scrollBase.elementList.Count; i++)
            {
                scrollBase.elementList[i].isVisible = true;
                scrollBase.elementList[i].hasFocus = false;
            }

            // Order matters: the layout is rebuilt first, then the focused element is placed, its
            // id recomputed and focus re-applied by that id.
            scrollBase.reposition(false);
            scrollBase.RepositionFocusedElement();
            scrollBase.RefreshFocusedID();
            scrollBase.SetFocusedElement(scrollBase.focusedEntryId);
        }

        /// <summary>
        /// The class filters use contiguous half-open mass bands: [0,700), [700,2400), [2400,9000),
        /// [9000,20000), [20000,40000), [40000,70000), [70000,100000) and 100000 upward. A mass of
        /// exactly 2400 is a destroyer, not a frigate. Negative masses match no class and show only
        /// under "All".
        /// </summary>
        public void SelectFighters(object sender)
        {
            for (int i = 0; i < scrollBase.elementList.Count; i++)
            {
                // Throws InvalidCastException if any list entry is not a `ShipEntry`.
                ShipEntry elem = (ShipEntry)scrollBase.elementList[i];
                elem.isVisible = elem.mass >= 0 && elem.mass < 700;
                elem.hasFocus = false;
            }

            scrollBase.reposition(false);
            scrollBase.RepositionFocusedElement();
            scrollBase.RefreshFocusedID();
            scrollBase.SetFocusedElement(scrollBase.focusedEntryId);
        }

        public void SelectFrigates(object sender)
        {
            for (int i = 0; i < scrollBase.elementList.Count; i++)
            {
                ShipEntry elem = (ShipEntry)scrollBase.elementList[i];
                elem.isVisible = elem.mass >= 700 && elem.mass < 2400;
                elem.hasFocus = false;
            }

            scrollBase.reposition(false);
            scrollBase.RepositionFocusedElement();
            scrollBase.RefreshFocusedID();
            scrollBase.SetFocusedElement(scrollBase.focusedEntryId);
        }

        public void SelectDestroyers(object sender)
        {
            for (int i = 0; i < scrollBase.elementList.Count; i++)
            {
                ShipEntry elem = (ShipEntry)scrollBase.elementList[i];
                elem.isVisible = elem.mass >= 2400 && elem.mass < 9000;
                elem.hasFocus = false;
            }

            scrollBase.reposition(false);
            scrollBase.RepositionFocusedElement();
            scrollBase.RefreshFocusedID();
            scrollBase.SetFocusedElement(scrollBase.focusedEntryId);
        }

        public void SelectCruisers(object sender)
        {
            for (int i = 0; i < scrollBase.elementList.Count; i++)
            {
                ShipEntry elem = (ShipEntry)scrollBase.elementList[i];
                elem.isVisible = elem.mass >= 9000 && elem.mass < 20000;
                elem.hasFocus = false;
            }

            scrollBase.reposition(false);
            scrollBase.RepositionFocusedElement();
            scrollBase.RefreshFocusedID();
            scrollBase.SetFocusedElement(scrollBase.focusedEntryId);
        }

        public void SelectBattleCruisers(object sender)
        {
            for (int i = 0; i < scrollBase.elementList.Count; i++)
            {
                ShipEntry elem = (ShipEntry)scrollBase.elementList[i];
                elem.isVisible = elem.mass >= 20000 && elem.mass < 40000;
                elem.hasFocus = false;
            }

            scrollBase.reposition(false);
            scrollBase.RepositionFocusedElement();
            scrollBase.RefreshFocusedID();
            scrollBase.SetFocusedElement(scrollBase.focusedEntryId);
        }

        public void SelectHeavyCruisers(object sender)
        {
            for (int i = 0; i < scrollBase.elementList.Count; i++)
            {
                ShipEntry elem = (ShipEntry)scrollBase.elementList[i];
                elem.isVisible = elem.mass >= 40000 && elem.mass < 70000;
                elem.hasFocus = false;
            }

            scrollBase.reposition(false);
            scrollBase.RepositionFocusedElement();
            scrollBase.RefreshFocusedID();
            scrollBase.SetFocusedElement(scrollBase.focusedEntryId);
        }

        public void SelectBattleships(object sender)
        {
            for (int i = 0; i < scrollBase.elementList.Count; i++)
            {
                ShipEntry elem = (ShipEntry)scrollBase.elementList[i];
                elem.isVisible = elem.mass >= 70000 && elem.mass < 100000;
                elem.hasFocus = false;
            }

            scrollBase.reposition(false);
            scrollBase.RepositionFocusedElement();
            scrollBase.RefreshFocusedID();
            scrollBase.SetFocusedElement(scrollBase.focusedEntryId);
        }

        /// <summary>
        /// The open-ended top band, so any mass of 100000 or more is shown.
        /// </summary>
        public void SelectDreadnoughts(object sender)
        {
            for (int i = 0; i < scrollBase.elementList.Count; i++)
            {
                ShipEntry elem = (ShipEntry)scrollBase.elementList[i];
                elem.isVisible = elem.mass >= 100000;
                elem.hasFocus = false;
            }

            scrollBase.reposition(false);
            scrollBase.RepositionFocusedElement();
            scrollBase.RefreshFocusedID();
            scrollBase.SetFocusedElement(scrollBase.focusedEntryId);
        }

        /// <summary>
        /// Forwarded to the owner with the hull and variant names; `Open` also calls it to
        /// re-announce the current focus.
        /// </summary>
        public void RefreshSelected(string hull, string variant)
        {
            selectEvent.Invoke(hull, variant);
        }

        /// <summary>
        /// Replaces every row and scrolls back to the top. One row is made per `available` key, so
        /// each such key must also exist in `required` and in both `ITEMBAG` tables, or the indexer
        /// throws KeyNotFoundException. Keys found only in `required` get no row.
        /// </summary>
        public void SetResources(Dictionary<InventoryItemType, int> available, Dictionary<InventoryItemType, int> required)
        {
            resourceCanvas.elementList.Clear();
            resourceCanvas.headPosition = 0;
            foreach(var item in available)
            {
                ((ResourceLogisticEntry)resourceCanvas.AddResourceEntry("entry", SCREEN_MANAGER.white, 0, 1, 207, 30)).SetupEntry(ITEMBAG.defaultIcons[item.Key], ITEMBAG.defaultTip[item.Key].tip, item.Value, required[item.Key], item.Key);
            }
        }

        public void SetCredits(ulong credits)
        {
            // Writes only when the label has been assigned; otherwise the call has no effect.
            if (creditLabel != null) { creditLabel.setText(SCREEN_MANAGER.formatCreditString(credits)); }
        }

        public void SetCapacity(ulong capacity)
        {
            if (capacityLabel != null) { capacityLabel.setText(SCREEN_MANAGER.formatCreditString(capacity)); }
        }

        /// <summary>
        /// Re-applies the sort chosen in the side menu. Passing null skips `RefreshFocusedID`, so
        /// the focus id is not recomputed as it is when a sort box is clicked.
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
        /// Only moves the filter selector back to "All"; entry visibility is not recomputed here.
        /// </summary>
        public void ApplyFilter()
        {
            filterCanvas.selectorID = 0;
        }

        void SortByMass(GuiElement sender)
        {
            // Ascending by `currentValue`, with negative values pushed to the end. For example, 5,
            // -1, 3 becomes 3, 5, -1.
            scrollBase.elementList.Sort((x, y) => x.currentValue < 0 ? 1 : (y.currentValue < 0 ? -1 : x.currentValue.CompareTo(y.currentValue)));
            scrollBase.reposition(false);
            scrollBase.RepositionFocusedElement();

            // A non-null sender means the call came from a clicked sort box; only then is the
            // focus id recomputed.
            if (sender != null) 
            { 
                scrollBase.RefreshFocusedID(); 
            }
        }

        void SortByName(GuiElement sender)
        {
            // Ordinal-free string comparison with null names placed first. For example, null,
            // "Beta", "Alpha" becomes null, "Alpha", "Beta". Two null names compare equal.
            scrollBase.elementList.Sort((x, y) => x.name != null || y.name != null ? (x.name != null ? (y.name != null ? x.name.CompareTo(y.name) : 1) : -1) : 0);
            scrollBase.reposition(false);
            scrollBase.RepositionFocusedElement();

            if (sender != null) 
            { 
                scrollBase.RefreshFocusedID();
            }
        }

        /// <summary>
        /// Spawn and edit pass this widget as sender, so the handler can read `scrollBase` for the
        /// focused entry.
        /// </summary>
        public void SpawnShip(object sender)
        {
            spawnEvent.Invoke(this);
        }

        public void EditShip(object sender)
        {
            editEvent.Invoke(this);
        }

        /// <summary>
        /// The clone is sent only when an entry is focused and the typed name is not already in
        /// that entry's `nameList`, using an exact `List.Contains` match. Otherwise the popup stays
        /// open and an alert is queued, including when nothing is focused.
        /// </summary>
        public void SendCloneRequest(object sender)
        {
            if(scrollBase.focusedEntry != null && !scrollBase.focusedEntry.nameList.Contains(inputFieldList[0].inputFieldValue))
            {
                // The sender is null here; the handler gets only the new name.
                cloneEvent.Invoke(null, inputFieldList[0].inputFieldValue);
                CloseCopyPop(null);
            }
            else
            {
                SCREEN_MANAGER.alerts.Enqueue("enter a unique name for your design");
            }
        }

        /// <summary>
        /// Setting `popupActive` makes `Update` and `Draw` switch to the popup layer. Focusing the
        /// field lets `InputChar` deliver typed characters to it.
        /// </summary>
        public void OpenCopyPop(object sender)
        {
            popupActive = true;
            popupNewClone.isVisible = true;

            if(inputFieldList.Count > 0)
            {
                inputFieldList[0].hasFocus = true;
            }
        }

        /// <summary>
        /// Also used by `Close` and after a successful clone. Clearing the field focus stops
        /// further typed characters from reaching it.
        /// </summary>
        public void CloseCopyPop(object sender)
        {
            popupActive = false;
            popupNewClone.isVisible = false;

            if (inputFieldList.Count > 0)
            {
                inputFieldList[0].hasFocus = false;
            }
        }

        public void OpenDeletePop(object sender)
        {
            popupActive = true;
            popupDelete.isVisible = true;
        }

        public void CloseDeletePop(object sender)
        {
            popupActive = false;
            popupDelete.isVisible = false;
        }

        /// <summary>
        /// The delete request goes out before the popup closes, so the handler still sees the same
        /// focused entry.
        /// </summary>
        public void DeleteShip(object sender)
        {
            deleteEvent.Invoke(this);
            CloseDeletePop(null);
        }

        /// <summary>
        /// A character reaches a field only if the game window is active and that field has focus;
        /// with both popups closed, input is dropped.
        /// </summary>
        public void InputChar(char character)
        {
            foreach(InputField field in inputFieldList)
            {
                if(Game1.instance.IsActive && field.hasFocus)
                {
                    field.InputCharacter(character);
                }
            }
        }

        /// <summary>
        /// Appends one entry to the ship list and fills it. The fifth argument is derived as 1 +
        /// surface * 2, so a surface of 3 passes 7. New entries are not re-sorted or re-filtered
        /// here; `Sort` and the filter handlers do that.
        /// </summary>
        public void LoadShip(string name, Texture2D diffuse, Texture2D normal, Texture2D emission, Texture2D roughness, List<Texture2D> botList, List<string> nameList, List<string> priceList, int surface)
        {
            ((ShipEntry)scrollBase.AddShipEntry(name, 10, 20, 230, 430, new Color(197, 250, 255, 13))).FillEntry(diffuse, roughness, normal, emission, botList, 1 + surface * 2, surface, SHIPBAG.GetName(name), nameList, priceList);
        }

        public void Resize()
        {
        }

        void Open(GuiElement sender)
        {
            Open();
        }

        public void Close(GuiElement sender)
        {
            Close();
        }

        /// <summary>
        /// Closes both popups first, so `popupActive` is false when the widget next opens, and
        /// releases the player focus flag before fading out base canvases 0 to 2.
        /// </summary>
        public void Close()
        {
            CloseCopyPop(null);
            CloseDeletePop(null);
            widgetActive = false;
            PLAYER.unfocus = false;

            baseCanvas.ElementAt(0).setVisibilityFadeSelf(false);
            baseCanvas.ElementAt(1).setVisibilityFadeSelf(false);
            baseCanvas.ElementAt(2).setVisibilityFadeSelf(false);
        }

        /// <summary>
        /// After fading the base layer in, it re-sends the focused selection. The variant index is
        /// `variantID - 1` clamped at 0, so variant 0 or 1 uses `nameList[0]` and variant 3 uses
        /// `nameList[2]`. A focused entry with an empty `nameList` would throw.
        /// </summary>
        public void Open()
        {
            widgetActive = true;
            PLAYER.unfocus = true;

            baseCanvas.ElementAt(0).setVisibilityFadeSelf(true);
            baseCanvas.ElementAt(1).setVisibilityFadeSelf(true);
            baseCanvas.ElementAt(2).setVisibilityFadeSelf(true);

            if (scrollBase.focusedEntry != null)
            {
                RefreshSelected(scrollBase.focusedEntry.name, scrollBase.focusedEntry.nameList[Math.Max(scrollBase.focusedEntry.variantID - 1, 0)]);
            }
        }

        /// <summary>
        /// Input is modal. While a popup is up, the base canvases get neither `update` nor
        /// `mouseCheck`, so clicks cannot reach the ship list behind the popup. Mouse checks run
        /// only while the game window is active.
        /// </summary>
        public void Update(float elapsed, MouseAction clickState, Rectangle mousePos, float alphaMulti)
        {
            if(!popupActive)
            foreach (GuiElement elem in baseCanvas)
            {
                elem.update(elapsed, mousePos, clickState);

                if (Game1.instance.IsActive)
                {
                    elem.mouseCheck(mousePos, clickState);
                }
            }


            if (popupActive)
            foreach (GuiElement elem in popupCanvas)
            {
                elem.update(elapsed, mousePos, clickState);

                if (Game1.instance.IsActive)
                {
                    elem.mouseCheck(mousePos, clickState);
                }
            }
        }

        /// <summary>
        /// The base layer is always drawn. When a popup is up, a full-viewport black rectangle at
        /// alpha 180 dims it, and the popup layer is drawn on top.
        /// </summary>
        public void Draw(SpriteBatch batch, float alphaMulti)
        {
            foreach (GuiElement elem in baseCanvas)
            {
                elem.Draw(batch);
            }

            if(popupActive) { batch.Draw(SCREEN_MANAGER.white, new Rectangle(0, 0, SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height), new Color(0, 0, 0, 180)); }
            if (popupActive)
            foreach (GuiElement elem in popupCanvas)
            {
                elem.Draw(batch);
            }
        }

        /// <summary>
        /// Callback signatures the owner supplies. Spawn, edit and delete receive this widget,
        /// clone receives a null sender and the new name, and select receives the hull and variant
        /// names.
        /// </summary>
        public delegate void SpawnEvent(object sender);
        public delegate void EditEvent(object sender);
        public delegate void CloneEvent(object sender, string value);
        public delegate void DeleteEvent(object sender);
        public delegate void SelectEvent(string hull, string variant);
    }
}
