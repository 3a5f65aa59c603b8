/*
 * Runs a scrollable list of ShipEntry cards with a slider track and a floating selector panel that
 * follows the focused card. The selector shows that card's variant name and capacity price, plus
 * either a single "New Design" button or Edit, Clone and Delete, depending on the variant index.
 * mouseCheck records hover, drag and card input, and update then applies wheel scroll and handle
 * drag. When the slider value changes, update lays the cards out again, recomputes the scroll
 * range and applies queued additions and removals. Focus changes update the labels and report the
 * hull and variant name through selectEvent. The action buttons pass the canvas itself to their
 * callbacks, which can then read focusedEntry or call GetSpawnStrings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using WaywardExtensions;

namespace CoOpSpRpG
{
    /**
     * Canvas for list/card UI Components
     */
    public class LogisticCanvas : Canvas
    {
        /// <summary>
        /// The action callbacks receive the canvas as sender, and selectEvent receives the focused
        /// card's name and its current variant name.
        /// </summary>
        public delegate void SpawnEvent(object sender);
        public delegate void EditEvent(object sender);
        public delegate void CloneEvent(object sender);
        public delegate void DeleteEvent(object sender);
        public delegate void SelectEvent(string selectedHull, string selectedVariant);
        public SpawnEvent spawnEvent;
        public CloneEvent cloneEvent;
        public EditEvent editEvent;
        public DeleteEvent deleteEvent;
        public SelectEvent selectEvent;

        Rectangle selectionBox;
        Color selectionColor = new Color(197, 250, 255, 42);
        Rectangle boxTL;
        public float scrollWhellDelta;
        Rectangle sliderRegion;
        float prevSliderValue;
        /// <summary>
        /// Scroll range of the slider; maxValue starts at 500 and is replaced whenever the cards
        /// are laid out again.
        /// </summary>
        float minValue = 0.0f;
        float maxValue = 500;
        bool isDragged;
        bool mouseOverPrev;

        Color handleColor;
        float sliderValue;
        int sliderWidth, sliderHeight;
        int handleWidth, handleHeight;
        GuiElement selectorCanvas;

        /// <summary>
        /// Queues filled by scheduleDelete and scheduleAdd, so elementList never changes while
        /// update or mouseCheck is iterating it.
        /// </summary>
        List<GuiElement> toRemove;
        List<GuiElement> toAdd;

        /// <summary>
        /// Set to false only for the duration of mouseCheck; update applies the queues only while
        /// it is true.
        /// </summary>
        bool safeModify = true;

        Rectangle handleRegion;

        float alphaPhase = 0;
        bool generalMouseOver = false;
        public bool resortScheduled = false;
        bool addScheduled = false;
        bool deleteScheduled = false;

        public ShipEntry focusedEntry = null;
        Label priceLabel;
        Label nameLabel;
        GuiElement menuCanvas;
        GuiElement defaultWrap;
        GuiElement fulltWrap;

        /// <summary>
        /// Index of the focused card in elementList, or -1; only SetFocusedElement(GuiElement) and
        /// RefreshFocusedID assign it.
        /// </summary>
        public int focusedEntryId = -1;

        public LogisticCanvas(string name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, SortType sortType, SpawnEvent spawnEvent, EditEvent editEvent, CloneEvent cloneEvent, DeleteEvent deleteEvent, SelectEvent selectEvent)
            : base(name, textureBase, posX, posY, offsetX, offsetY, width, height, sortType)
        {
            this.name = name;
            this.textureBase = textureBase;
            this.width = width;
            this.height = height;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.sortType = sortType;

            boxTL = new Rectangle(0, 0, 8, 8);
            this.spawnEvent = spawnEvent;
            baseColor = new Color(196, 250, 255, 15);

            this.handleColor = baseColor;

            this.cloneEvent = cloneEvent;
            this.editEvent = editEvent;
            this.deleteEvent = deleteEvent;
            this.selectEvent = selectEvent;

            this.posX = posX;
            this.posY = posY;
            this.selectionBox = Rectangle.Empty;
            toRemove = new List<GuiElement>();
            toAdd = new List<GuiElement>();

            region = new Rectangle(posX, posY, width, height);

            // The track is 10 px thick along the bottom edge (horizontal) or the right edge
            // (vertical), with a 40 px handle; SortType.none gets no track size.
            switch (sortType)
            {
                case SortType.horizontal:
                    sliderWidth = region.Width;
                    sliderHeight = 10;
                    handleWidth = 40;
                    handleHeight = sliderHeight;
                    sliderRegion = new Rectangle(region.X, region.Y + region.Height - 12, sliderWidth, sliderHeight);
                    break;
                case SortType.vertical:
                    sliderWidth = 10;
                    sliderHeight = region.Height;
                    handleWidth = sliderWidth;
                    handleHeight = 40;
                    sliderRegion = new Rectangle(region.X + region.Width - 12, region.Y, sliderWidth, sliderHeight);
                    break;
            }

            setupElement();
            inicialize();
        }



        /// <summary>
        /// The selector is placed 5 px left of and 60 px above the card's current region. The
        /// element must be a ShipEntry, or the cast throws. With an empty name list the card stays
        /// focused, but the labels, menu and focusedEntryId are left unchanged and no selectEvent
        /// fires.
        /// </summary>
        public void SetFocusedElement(GuiElement element)
        {
            selectorCanvas.reposition(element.region.X - 5, element.region.Y - 60);
            focusedEntry = (ShipEntry)element;
            if (focusedEntry.nameList.Count == 0)
                return;
            // variantID is one-based and clamped, so 0 and 1 both read index 0; for example,
            // variantID 3 reads index 2 and shows the full Edit/Clone/Delete menu.
            int variantID = Math.Max(0, focusedEntry.variantID - 1);

            nameLabel.setText(focusedEntry.nameList[variantID]);
            priceLabel.setText(focusedEntry.priceList[variantID]);
            focusedEntryId = elementList.IndexOf(element);

            if (variantID > 0)
                SetFullOptions();
            else
                SetDefaultOptions();

            selectEvent.Invoke(focusedEntry.name, focusedEntry.nameList[Math.Max(focusedEntry.variantID - 1, 0)]);
        }

        /// <summary>
        /// Unlike the element overload, this uses targetRegion, the card's animation destination,
        /// sets hasFocus on the card and leaves focusedEntryId as it is.
        /// </summary>
        public void SetFocusedElement(int id)
        {
            if (elementList.Count > id && id >= 0)
            {
                ShipEntry element = (ShipEntry)elementList[id];
                selectorCanvas.reposition(element.targetRegion.X - 5, element.targetRegion.Y - 60);
                focusedEntry = element;

                if (focusedEntry.nameList.Count == 0)
                    return;

                int variantID = Math.Max(0, focusedEntry.variantID - 1);

                nameLabel.setText(focusedEntry.nameList[variantID]);
                priceLabel.setText(focusedEntry.priceList[variantID]);
                focusedEntry.hasFocus = true;

                if (variantID > 0)
                    SetFullOptions();
                else
                    SetDefaultOptions();
            }
            else
            {
                // For an out-of-range id the selector is parked at a negative x and focusedEntry
                // is kept, so the selectEvent below still reports the previously focused card.
                selectorCanvas.reposition(-500, 200);
            }

            if (focusedEntry != null && focusedEntry.nameList.Count > 0)
                selectEvent.Invoke(focusedEntry.name, focusedEntry.nameList[Math.Max(focusedEntry.variantID - 1, 0)]);
        }

        public void RefreshFocusedID()
        {
            if (focusedEntry != null)
            {
                focusedEntryId = elementList.IndexOf(focusedEntry);
                return;
            }
            focusedEntryId = -1;
        }

        /// <summary>
        /// Moves the selector to the focused card. If that card is hidden, or nothing is focused,
        /// focus passes to the first visible card, or to null when none is visible. No selectEvent
        /// is raised.
        /// </summary>
        public void RepositionFocusedElement()
        {
            if (focusedEntry != null)
            {
                selectorCanvas.reposition(focusedEntry.targetRegion.X - 5, focusedEntry.targetRegion.Y - 60);
                if (!focusedEntry.isVisible)
                {
                    focusedEntry = null;

                    for (int i = 0; i < elementList.Count; i++)
                    {
                        if (elementList[i].isVisible)
                        {
                            focusedEntry = (ShipEntry)elementList[i];
                            break;
                        }
                    }

                    if (focusedEntry != null)
                        selectorCanvas.reposition(focusedEntry.targetRegion.X - 5, focusedEntry.targetRegion.Y - 60);
                }
            }
            else
            {
                focusedEntry = null;

                for (int i = 0; i < elementList.Count; i++)
                {
                    if (elementList[i].isVisible)
                    {
                        focusedEntry = (ShipEntry)elementList[i];
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Index 1 of menuCanvas is fulltWrap and index 0 is defaultWrap, matching the order
        /// setupElement adds them.
        /// </summary>
        public void SetFullOptions()
        {
            menuCanvas.setVisibilityInstant(0, false);
            menuCanvas.setVisibilityInstant(1, true);
        }

        public void SetDefaultOptions()
        {
            menuCanvas.setVisibilityInstant(1, false);
            menuCanvas.setVisibilityInstant(0, true);
        }

        /// <summary>
        /// Needs a focused card and at least two cards. At the last card nothing moves and the same
        /// card gets hasFocus back; otherwise the old card loses hasFocus and the new one receives
        /// it.
        /// </summary>
        public void nextEntry()
        {
            if (focusedEntry != null && elementList.Count > 1)
            {
                focusedEntry.hasFocus = false;
                int id = elementList.IndexOf(focusedEntry);
                if (id + 1 < elementList.Count)
                {
                    SetFocusedElement((ShipEntry)elementList[id + 1]);
                }
                focusedEntry.hasFocus = true;
            }
        }

        public void prevEntry()
        {
            if (focusedEntry != null && elementList.Count > 1)
            {
                focusedEntry.hasFocus = false;
                int id = elementList.IndexOf(focusedEntry);
                if (id - 1 >= 0)
                {
                    SetFocusedElement((ShipEntry)elementList[id - 1]);
                }
                focusedEntry.hasFocus = true;
            }
        }
        #region VariantSelector

        /// <summary>
        /// NextVariant changes the card's variantID, and the labels, menu and selectEvent are then
        /// refreshed from the new clamped index.
        /// </summary>
        public void nextSelectedVariant(GuiElement sender = null)
        {
            if (focusedEntry != null && focusedEntry.nameList.Count > 0)
            {
                focusedEntry.NextVariant();
                int variantID = Math.Max(0, focusedEntry.variantID - 1);

                nameLabel.setText(focusedEntry.nameList[variantID]);
                priceLabel.setText(focusedEntry.priceList[variantID]);
                if (variantID > 0)
                    SetFullOptions();
                else
                    SetDefaultOptions();

                selectEvent.Invoke(focusedEntry.name, focusedEntry.nameList[Math.Max(focusedEntry.variantID - 1, 0)]);
            }
        }

        /// <summary>
        /// Requires a focused card with a non-empty name list, or the access throws; it uses the
        /// same clamped variant index as the selector.
        /// </summary>
        public void GetSpawnStrings(ref string selectedHull, ref string selectedDesign)
        {
            selectedHull = focusedEntry.name;
            selectedDesign = focusedEntry.nameList[Math.Max(focusedEntry.variantID - 1, 0)];
        }

        public void prevSelectedVariant(GuiElement sender = null)
        {
            if (focusedEntry != null && focusedEntry.nameList.Count > 0)
            {
                focusedEntry.PreviousVariant();
                int variantID = Math.Max(0, focusedEntry.variantID - 1);

                nameLabel.setText(focusedEntry.nameList[variantID]);
                priceLabel.setText(focusedEntry.priceList[variantID]);
                if (variantID > 0)
                    SetFullOptions();
                else
                    SetDefaultOptions();

                selectEvent.Invoke(focusedEntry.name, focusedEntry.nameList[Math.Max(focusedEntry.variantID - 1, 0)]);
            }
        }
        #endregion
        public void setupElement()
        {
            // The selector canvas is 240 wide and 720 tall, and everything below hangs off it, so
            // moving it moves the whole panel.
            selectorCanvas = new Canvas("Selector base", SCREEN_MANAGER.white, 0, 0, 0, 0, 240, 720, SortType.vertical, CONFIG.transparentBlack);

            #region Focused
            //Canvases
            GuiElement optionCanvas = selectorCanvas.AddCanvas("Option base", SCREEN_MANAGER.white, 5, 0, 230, 50, SortType.vertical, CONFIG.transparentBlack);
            // Variant row: the first arrow button calls nextSelectedVariant, the label in the
            // middle shows the variant name, and the second arrow calls prevSelectedVariant.
            GuiElement variantCanvas = optionCanvas.AddCanvas("Variant selector", SCREEN_MANAGER.GameArt[156], 0, 0, 230, 30, SortType.horizontal, Color.White, new Rectangle(0, 71, 230, 30));

            ((AdvancedButton)variantCanvas.AddAdvancedButton("", SCREEN_MANAGER.GameArt[156], new Rectangle(0, 35, 46, 30), new Rectangle(0, 0, 46, 30), 0, 0, 46, 30, nextSelectedVariant, SCREEN_MANAGER.FF10, Color.White)).highAlpha = 255;
            nameLabel = (Label)variantCanvas.AddLabel("Default", SCREEN_MANAGER.FF16, 0, 0, 138, 30, Color.White, VerticalAlignment.center, 0, HorizontalAlignment.center);
            ((AdvancedButton)variantCanvas.AddAdvancedButton("", SCREEN_MANAGER.GameArt[156], new Rectangle(184, 35, 46, 30), new Rectangle(184, 0, 46, 30), 0, 0, 46, 30, prevSelectedVariant, SCREEN_MANAGER.FF10, Color.White)).highAlpha = 255;

            // SortType.none makes the two button sets overlap in the same 230x30 space, and only
            // one of them is shown at a time.
            menuCanvas = optionCanvas.AddCanvas("Option buttons canvas", SCREEN_MANAGER.white, 0, 2, 230, 30, SortType.none, CONFIG.transparentBlack);
            defaultWrap = menuCanvas.AddCanvas("Option buttons default", SCREEN_MANAGER.white, 0, 0, 230, 30, SortType.horizontal, CONFIG.transparentBlack);

            // "New Design" runs ClickClone, as the full set's Clone button does.
            defaultWrap.AddButton("New Design", SCREEN_MANAGER.white, 0, 0, 230, 20, ClickClone, SCREEN_MANAGER.FF14, CONFIG.textBrightColor);

            fulltWrap = menuCanvas.AddCanvas("Option buttons full", SCREEN_MANAGER.white, 0, 0, 230, 30, SortType.horizontal, CONFIG.transparentBlack);

            fulltWrap.AddButton("Edit", SCREEN_MANAGER.white, 0, 0, 75, 20, ClickEdit, SCREEN_MANAGER.FF14, CONFIG.textBrightColor);
            fulltWrap.AddButton("Clone", SCREEN_MANAGER.white, 2, 0, 76, 20, ClickClone, SCREEN_MANAGER.FF14, CONFIG.textBrightColor);
            fulltWrap.AddButton("Delete", SCREEN_MANAGER.white, 2, 0, 75, 20, ClickDelete, SCREEN_MANAGER.FF14, CONFIG.textBrightColor);
            #endregion

            #region Spawn
            // The build section sits 780 - 312 = 468 px below the top of the selector; priceLabel
            // shows the capacity required by the current variant.
            variantCanvas = selectorCanvas.AddCanvas("Resource spawn base", SCREEN_MANAGER.white, 5, 780-312, 230, 60, SortType.vertical);
            optionCanvas = variantCanvas.AddCanvas("price canvas", SCREEN_MANAGER.white, 0, 0, 230, 30, SortType.horizontal, CONFIG.transparentBlack);
            optionCanvas.AddLabel("Capacity required", SCREEN_MANAGER.FF14, 0, 0, 40, 30, CONFIG.textColorMedium, VerticalAlignment.center, 0, HorizontalAlignment.left, 6);
            priceLabel = (Label)optionCanvas.AddLabel("0", SCREEN_MANAGER.FF14, 0, 0, 190, 30, Color.White, VerticalAlignment.center, 0, HorizontalAlignment.right, 6);

            variantCanvas.AddButton("Build", SCREEN_MANAGER.white, 0, 0, 230, 30, ClickSpawn, SCREEN_MANAGER.FF20, CONFIG.textBrightColor);
            #endregion

            // Hides the full set at startup so the default "New Design" button shows first.
            menuCanvas.setVisibility(1, false);
        }

        /// <summary>
        /// None of the action clicks fires without a focused card; each one hands the canvas to its
        /// callback.
        /// </summary>
        public void ClickSpawn(object sender)
        {
            if (focusedEntry != null)
            {
                spawnEvent(this);
            }
        }

        public void ClickEdit(object sender)
        {
            if (focusedEntry != null)
            {
                editEvent(this);
            }
        }

        public void ClickClone(object sender)
        {
            if (focusedEntry != null)
            {
                cloneEvent(this);
            }
        }

        public void ClickDelete(object sender)
        {
            if (focusedEntry != null)
            {
                deleteEvent(this);
            }
        }

        public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState)
        {
            moveRegion(elapsed);

            if (generalMouseOver)
            {
                // The wheel adds half its delta and is clamped to [minValue, maxValue], but only
                // when the previous mouseCheck saw the cursor over the canvas; otherwise the delta
                // is dropped.
                sliderValue += scrollWhellDelta * 0.5f;
                sliderValue = MathHelper.Clamp(sliderValue, minValue, maxValue);
            }
            else
            {
                scrollWhellDelta = 0;
            }

            switch (sortType)
            {
                case SortType.horizontal:
                    if (isDragged)
                    {
                        // While dragging, the handle follows the mouse within the track, and its
                        // offset maps linearly onto the range. For example, on a 300 px track with
                        // a 40 px handle and max 500, an offset of 130 gives 130 * 500 / 260 =
                        // 250.
                        handleRegion = new Rectangle(MathHelper.Clamp(mousePos.X, sliderRegion.X, sliderRegion.X + sliderWidth - handleWidth), sliderRegion.Y, handleWidth, handleHeight);
                        sliderValue = ((handleRegion.X - sliderRegion.X) * ((maxValue - minValue) / ((sliderRegion.Width) - handleRegion.Width)));
                        sliderValue += minValue;
                    }
                    else
                    {
                        int posOffset = 0;
                        if (maxValue - minValue != 0)
                            posOffset = (int)(((sliderValue - minValue) / (maxValue - minValue)) * (sliderRegion.Width - handleWidth));

                        handleRegion = new Rectangle(sliderRegion.X + posOffset, sliderRegion.Y, handleWidth, handleHeight);
                    }
                    break;
                case SortType.vertical:

                    // The vertical track is re-anchored to region every frame, because moveRegion
                    // can slide the canvas.
                    sliderRegion.X = region.X + region.Width - 12;
                    sliderRegion.Y = region.Y;

                    if (isDragged)
                    {
                        handleRegion = new Rectangle(sliderRegion.X, MathHelper.Clamp(mousePos.Y, sliderRegion.Y, sliderRegion.Y + sliderRegion.Height - handleHeight), handleWidth, handleHeight);
                        sliderValue = ((handleRegion.Y - sliderRegion.Y) * ((maxValue - minValue) / ((sliderRegion.Height) - handleRegion.Height)));
                        sliderValue += minValue;
                    }
                    else
                    {
                        // Without a drag the handle follows the value. For example, 250 of 500 on
                        // a 400 px track with a 40 px handle gives an offset of 180. A zero range
                        // keeps the handle at the start and avoids dividing by zero.
                        int posOffset = 0;
                        if (maxValue - minValue != 0)
                            posOffset = (int)(((sliderValue - minValue) / (maxValue - minValue)) * (sliderRegion.Height - handleHeight));

                        handleRegion = new Rectangle(sliderRegion.X, sliderRegion.Y + posOffset, handleWidth, handleHeight);
                    }
                    break;
            }

            mouseOverPrev = mouseOver;
            byte alphaOffset = 0;
            // Focus pins the highlight fully on and raises its top alpha from 125 to 140; hover
            // fades it in and anything else fades it out at 2 per second, so a full fade takes
            // half a second.
            if (hasFocus)
            {
                alphaPhase = 1;
                alphaOffset = 15;
            }
            else if (mouseOver)
            {
                alphaPhase += elapsed * 2.0f;
            }
            else
            {
                alphaPhase -= elapsed * 2.0f;
            }
            alphaPhase = MathHelper.Clamp(alphaPhase, 0, 1);

            handleColor.A = (byte)ToolBox.easeInEaseOut(45, 125 + alphaOffset, alphaPhase);

            // A drag starts only from a leftDrag on the handle in mouseCheck, and either a click
            // or a release ends it.
            if (mouseState == MouseAction.leftClick)
                isDragged = false;

            if (mouseState == MouseAction.leftRelease)
                isDragged = false;

            // mouseOver and generalMouseOver are cleared here and set again by mouseCheck, so they
            // reflect only the latest check.
            if (!isDragged)
                mouseOver = false;

            generalMouseOver = false;

            if (animateAlpha)
                interpolateAlpha(elapsed);

            headPosition = 0;

            selectorCanvas.update(elapsed, mousePos, mouseState);
            foreach (GuiElement element in elementList)
            {
                // Cards are laid out again only in frames where the slider moved, each shifted
                // back by the slider value. Hidden cards are still moved but add nothing to the
                // running length.
                if (sliderValue != prevSliderValue)
                {
                    switch (sortType)
                    {
                        case SortType.horizontal:
                            element.reposition(posX + element.offsetX + headPosition - (int)sliderValue, posY + element.offsetY);
                            if (element.isVisible)
                                headPosition += element.width + element.offsetX;
                            break;
                        case SortType.vertical:
                            element.reposition(posX + element.offsetX, posY + element.offsetY + headPosition - (int)sliderValue);
                            if (element.isVisible)
                                headPosition += element.height + element.offsetY;
                            break;
                    }
                    // The scroll range is recomputed from the running total after each card, so
                    // after the loop it is the total length minus the region length along the sort
                    // direction; a list shorter than the view gives 0.
                    int viewLength = sortType == SortType.vertical ? region.Height : region.Width;
                    if (headPosition < viewLength)
                        maxValue = 0;
                    else
                        maxValue = headPosition - viewLength;

                    // The selector follows the focused card's animation target so it stays
                    // attached while scrolling.
                    if (focusedEntry != null)
                    {
                        selectorCanvas.reposition(focusedEntry.targetRegion.X - 5, focusedEntry.targetRegion.Y - 60);
                        resortScheduled = false;
                    }
                }

                // Each card takes the canvas alpha multiplier before its own update, so canvas
                // fades carry through to the cards.
                element.alphaMultiplier = alphaMultiplier;
                
                element.update(elapsed, mousePos, mouseState);
            }

            // Removals are applied before additions, so an element queued in both lists ends up
            // appended at the end of the list.
            if (deleteScheduled && safeModify)
            {
                foreach (GuiElement element in toRemove)
                {
                    elementList.Remove(element);
                }
                toRemove.Clear();
            }

            if (addScheduled && safeModify)
            {
                foreach (GuiElement element in toAdd)
                {
                    elementList.Add(element);
                }
                toAdd.Clear();
            }

            deleteScheduled = false;
            addScheduled = false;

            // Remembered so that the next frame lays the cards out again only if the value
            // changes.
            prevSliderValue = sliderValue;
        }

        /// <summary>
        /// Keeps the scroll position as a fraction: for example, a value of 100 with max 400 is
        /// 0.25, and if the new max is 600 the value becomes 150. Cards are placed here without the
        /// slider offset, and the region animates from its current rectangle to posX, posY.
        /// </summary>
        public override void reposition(bool autoscale)
        {
            headPosition = 0;
            float scroll = 0;
            if (maxValue > 1)
            {
                scroll = sliderValue / maxValue;
            }

            SortType ST = sortType;
            foreach (GuiElement element in elementList)
            {
                if (element.isVisible)
                {
                    switch (ST)
                    {
                        case SortType.vertical:
                            element.reposition(posX + element.offsetX, posY + element.offsetY + headPosition);
                            headPosition += element.height + element.offsetY;
                            break;
                        case SortType.horizontal:
                            element.reposition(posX + element.offsetX + headPosition, posY + element.offsetY);
                            headPosition += element.width + element.offsetX;
                            break;
                        // With SortType.none every card sits at its own offset and the running
                        // length stays 0, so the range below becomes 0.
                        case SortType.none:
                            element.reposition(posX + element.offsetX, posY + element.offsetY);
                            break;
                    }
                }
            }

            originRegion = region;
            targetRegion = new Rectangle(posX, posY, originRegion.Width, originRegion.Height);
            elapsedRegion = 0.0f;
            animateRegion = true;

            // Like update, this uses the region length along the sort direction, and a short list
            // gives 0.
            maxValue = Math.Max(0, headPosition - (ST == SortType.vertical ? region.Height : region.Width));

            sliderValue = maxValue * scroll;
        }

        /// <summary>
        /// While removals are queued, card and handle input is skipped, though the selector still
        /// gets input. safeModify stays false throughout, so update cannot apply the queues
        /// mid-check.
        /// </summary>
        public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick)
        {
            if (!deleteScheduled)
            {
                safeModify = false;

                if (region.Intersects(mousePos) && isVisible)
                {
                    generalMouseOver = true;

                    if (handleRegion.Intersects(mousePos))
                    {
                        mouseOver = true;

                        // Only a leftDrag starting over the handle begins a drag, and while
                        // dragging no card receives input.
                        if (mouseClick == MouseAction.leftDrag)
                        {
                            isDragged = true;
                        }
                    }

                    if (!isDragged)
                    {
                        foreach (GuiElement element in elementList)
                        {
                            // A left click clears focus on every card before the card under the
                            // cursor is checked.
                            if (mouseClick == MouseAction.leftClick)
                                element.hasFocus = false;

                            if (element.region.Intersects(mousePos))
                            {
                                element.mouseCheck(mousePos, mouseClick);
                            }
                        }
                    }
                }
            }

            // The selector is checked even outside region, because it floats above the cards.
            if (isVisible)
                selectorCanvas.mouseCheck(mousePos, mouseClick);

            safeModify = true;
        }

        /// <summary>
        /// The item is removed at the end of the next update, and not while the list may be
        /// iterating.
        /// </summary>
        public void scheduleDelete(GuiElement item)
        {
            deleteScheduled = true;
            toRemove.Add(item);
        }

        /// <summary>
        /// The item is appended at the end of the next update, after any queued removals.
        /// </summary>
        public void scheduleAdd(GuiElement item)
        {
            addScheduled = true;
            toAdd.Add(item);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (isVisible == true)
            {
                spriteBatch.GraphicsDevice.RasterizerState = SCREEN_MANAGER.scissorTestTrue;

                // The clip extends 100 px above and 300 px below the canvas, so the selector,
                // drawn 60 px above a card, is not cut off at the top row.
                SCREEN_MANAGER.Device.ScissorRectangle = new Rectangle(region.X, region.Y - 100, region.Width, region.Height + 400);

                // The faded colors are local copies, so the stored track and handle alpha are not
                // reduced again each frame.
                if (alphaMultiplier != 1)
                {
                    Color baseColor = this.baseColor;
                    Color handleColor = this.handleColor;

                    baseColor.A = (byte)(baseColor.A * alphaMultiplier);
                    handleColor.A = (byte)(handleColor.A * alphaMultiplier);

                    spriteBatch.Draw(textureBase, sliderRegion, baseColor);
                    spriteBatch.Draw(SCREEN_MANAGER.white, handleRegion, handleColor);
                }
                else
                {
                    spriteBatch.Draw(textureBase, sliderRegion, baseColor);
                    spriteBatch.Draw(SCREEN_MANAGER.white, handleRegion, handleColor);
                }

                foreach (GuiElement element in elementList)
                {
                    element.Draw(spriteBatch);
                }

                // The selector is drawn after the cards so it stays on top, and only while a card
                // is focused.
                if (focusedEntry != null)
                {
                    selectorCanvas.Draw(spriteBatch);
                }

                spriteBatch.GraphicsDevice.RasterizerState = SCREEN_MANAGER.scissorTestFalse;
            }
        }
    }
}
