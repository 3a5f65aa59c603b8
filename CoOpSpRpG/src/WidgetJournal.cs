/*
 * Builds and runs a quest journal with two parts: a movable journal window and a small tracker
 * widget at the left screen edge. The journal window has a sortable list of quest entries on the
 * left, and on the right a description, progress rows, a reward area and buttons; the tracker
 * widget lists tracked quests. The constructor builds the GUI elements once, hides the journal and
 * fills the list from the player's active quests; LoadQuests can be called again to rebuild the
 * list. Each frame, Update routes mouse input to both root canvases and steps the widget fade, and
 * Draw paints the widget and then, while it is active, the journal. Selecting an entry calls
 * DisplayDetails, which fills the right-hand panel and remembers the entry for ShowOnMap and for
 * the next rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace CoOpSpRpG
{
    public class WidgetJournal
    {
        #region Vars
        /// <summary>
        /// Holds the root journal window as its only element; Resize, Open and Close address it at
        /// index 0.
        /// </summary>
        List<GuiElement> journalCanvas;
        /// <summary>
        /// Holds the tracker bar root, which Resize addresses at index 0; DrawWidget casts each
        /// element to Canvas.
        /// </summary>
        List<GuiElement> trackerCanvas;

        GuiElement journalBase;
        GuiElement journalTrackBase;
        GuiElement journalTrackScroll;

        /// <summary>
        /// Static text box inside the description panel; DisplayDetails writes the selected quest's
        /// description into it.
        /// </summary>
        TextBoxStatic descriptionText;

        /// <summary>
        /// Parent of the four progress rows; kept so that the rows can be added to it.
        /// </summary>
        GuiElement progressCanvas;

        /// <summary>
        /// The sort selector; LoadQuests reads its selectorID to reapply the chosen order after
        /// rebuilding the list.
        /// </summary>
        SelectorCanvas selectorCanvas;

        Color textNameColCurrent, progressNameColCurrent, progressValueColCurrent;
        /// <summary>
        /// Semi-transparent fill shared by the detail panels and the progress rows.
        /// </summary>
        Color baseColor = new Color(0.15f, 0.21f, 0.215f, 0.3f);
        /// <summary>
        /// textNameColor, progressName and progressValue colour the text that DrawWidget paints
        /// directly for tracked quests.
        /// </summary>
        Color textNameColor = new Color(147, 187, 191, 210);
        Color progressName = new Color(104, 133, 135, 240);
        Color progressValue = new Color(197, 250, 255, 245);


        /// <summary>
        /// The window is 524 wide and the entry list takes 240 of it, which leaves detailWidth =
        /// 284 for the right-hand panels.
        /// </summary>
        int journalWidth = 524;
        int journalHeight = 600;

        int journalTrackerWidth = 240;
        int journalTrackerHeight = 600;

        /// <summary>
        /// Heights of the stacked detail panels; the reward panel gets whatever height remains, as
        /// computed in Inicialize.
        /// </summary>
        int journalDescriptionHeight = 280;

        int progressHeight = 120;
        int journalOptionHeight = 40;

        /// <summary>
        /// Copied from Update each frame and applied to the widget text in DrawWidget, while the
        /// widget canvases use the alpha passed to DrawWidget itself.
        /// </summary>
        float alphaMultiplier = 1;
        #endregion

        /// <summary>
        /// Set by Open and Close; Draw paints the journal window only while this is true.
        /// </summary>
        public bool journalActive = true;
        public bool widgetActive = true;
        
        /// <summary>
        /// Last entry passed to DisplayDetails; ShowOnMap reads its destination, and LoadQuests
        /// uses its quest name to reselect it after a rebuild.
        /// </summary>
        JournalEntry focusedEntry;

        /// <summary>
        /// The lists must exist before Inicialize runs, because it adds the root canvases to them.
        /// </summary>
        public WidgetJournal()
        {
            journalCanvas = new List<GuiElement>();
            trackerCanvas = new List<GuiElement>();
            Inicialize();
        }
        /// <summary>
        /// Builds the journal window, then the tracker bar, then hides the journal and fills the
        /// quest list. Each child is reached through elementList.Last right after it is added, so
        /// the order of the Add calls decides which parent each panel lands in. The window is
        /// centred vertically: with a viewport 1080 high, posY = 540 - 300 = 240.
        /// </summary>
        private void Inicialize()
        {
            posX = 210;
            posY = SCREEN_MANAGER.Device.Viewport.Height / 2 - journalHeight / 2;

            //The container
            journalCanvas.Add(new Canvas("underlay", SCREEN_MANAGER.white, 210, posY, 0, 0, journalWidth, journalHeight, SortType.horizontal, new Color(29, 35, 35, 180)));
            // The window lays its children out horizontally, so the tracker base added next sits
            // to the left of the detail base added later.
            journalBase = journalCanvas.Last<GuiElement>();

            //Tracker Base
            journalBase.AddCanvas("Track base", SCREEN_MANAGER.white, 0, 0, journalTrackerWidth, journalTrackerHeight, SortType.vertical, new Color(1f, 0.1f, 0.1f, 0f));

            //Details base
            detailWidth = journalWidth - journalTrackerWidth;
            // Added to the tracker base, which is the newest child at this point; the selector and
            // then the scroll canvas stack vertically inside it.
            GuiElement selector = journalBase.elementList.Last<GuiElement>().AddSelectorCanvas("Sort canvas", SCREEN_MANAGER.white, 0, 0, journalTrackerWidth, 30, SortType.horizontal);
            selector.AddCheckBoxAdv("By name", SCREEN_MANAGER.white, 2, 2, 74, 26, SortByName, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);//allways on
            selector.AddCheckBoxAdv("By distance", SCREEN_MANAGER.white, 2, 2, 84, 26, SortByDistance, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);
            // This option is wired to the no-op Empty handler, and LoadQuests sorts by name when
            // it is selected.
            selector.AddCheckBoxAdv("By type", SCREEN_MANAGER.white, 2, 2, 74, 26, Empty, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);
            selectorCanvas = (SelectorCanvas)selector;
            // Marks the first option, sort by name, as the starting choice.
            if (selector.elementList.Count > 0)
            {
                selector.elementList[0].state = true;
            }


            // The list fills the rest of the 600-high tracker base: 600 - 30 for the selector - 2
            // for the offset gives 568.
            ScrollCanvas = journalBase.elementList.Last<GuiElement>().AddScrollCanvas("Track scroll", SCREEN_MANAGER.white, 0, 2, journalTrackerWidth, journalTrackerHeight - 30 - 2, SortType.vertical);
            ((ScrollCanvas)ScrollCanvas).baseColor = new Color(25, 34, 35, 65);
            

            // Detail base: a vertical stack of description, progress, reward and option panels,
            // each added through elementList.Last while this is the window's newest child.
            journalBase.AddCanvas("Detail Base", SCREEN_MANAGER.white, 0, 0, detailWidth, journalHeight, SortType.vertical, new Color(1f, 0.1f, 0.1f, 0f));
            
            //Descrption
            
            GuiElement desc = journalBase.elementList.Last<GuiElement>().AddCanvas("Descripton", SCREEN_MANAGER.white, 0, 2, detailWidth, journalDescriptionHeight, SortType.vertical, baseColor);
            desc.addLabel("Description", SCREEN_MANAGER.FF14reg, 6, 0, detailWidth - 6, 40, CONFIG.textColorMedium);
            desc.AddTextBoxStatic("", SCREEN_MANAGER.FF12, 4, 4, detailWidth - 8, journalDescriptionHeight - 44, new Color(177, 197, 200), VerticalAlignment.top, 5, 2f);
            // Kept right after creation so that DisplayDetails can change the description later.
            descriptionText = (TextBoxStatic)desc.elementList.Last<GuiElement>();

            //Progress
            progress = new GuiElement[8];
            // The progress array holds four rows of two labels each: even indexes show a stat name
            // in a 156-wide label, odd indexes show its value. Each row is 120 / 4 = 30 high.
            progressCanvas = journalBase.elementList.Last<GuiElement>().AddCanvas("Descripton", SCREEN_MANAGER.white, 0, 2, detailWidth, progressHeight, SortType.vertical, baseColor);

            GuiElement progressLine = progressCanvas.AddCanvas("Progress tracker", SCREEN_MANAGER.white, 0, 0, detailWidth, progressHeight / 4, SortType.horizontal, baseColor);
            progress[0] = progressLine.AddLabel("", SCREEN_MANAGER.FF12, 4, 0, 156, progressHeight / 4, CONFIG.textColorMedium, VerticalAlignment.center, 4);
            // Value labels are 284 - 62 = 222 wide.
            progress[1] = progressLine.AddLabel("", SCREEN_MANAGER.FF12, 4, 0, detailWidth - 60 - 2, progressHeight / 4, CONFIG.textColor, VerticalAlignment.center, 4);
            progressLine = progressCanvas.AddCanvas("Progress tracker", SCREEN_MANAGER.white, 0, 0, detailWidth, progressHeight / 4, SortType.horizontal, baseColor);
            progress[2] = progressLine.AddLabel("", SCREEN_MANAGER.FF12, 4, 0, 156, progressHeight / 4, CONFIG.textColorMedium, VerticalAlignment.center, 4);
            progress[3] = progressLine.AddLabel("", SCREEN_MANAGER.FF12, 4, 0, detailWidth - 60 - 2, progressHeight / 4, CONFIG.textColor, VerticalAlignment.center, 4);
            progressLine = progressCanvas.AddCanvas("Progress tracker", SCREEN_MANAGER.white, 0, 0, detailWidth, progressHeight / 4, SortType.horizontal, baseColor);
            progress[4] = progressLine.AddLabel("", SCREEN_MANAGER.FF12, 4, 0, 156, progressHeight / 4, CONFIG.textColorMedium, VerticalAlignment.center, 4);
            progress[5] = progressLine.AddLabel("", SCREEN_MANAGER.FF12, 4, 0, detailWidth - 60 - 2, progressHeight / 4, CONFIG.textColor, VerticalAlignment.center, 4);
            progressLine = progressCanvas.AddCanvas("Progress tracker", SCREEN_MANAGER.white, 0, 0, detailWidth, progressHeight / 4, SortType.horizontal, baseColor);
            progress[6] = progressLine.AddLabel("", SCREEN_MANAGER.FF12, 4, 0, 156, progressHeight / 4, CONFIG.textColorMedium, VerticalAlignment.center, 4);
            progress[7] = progressLine.AddLabel("", SCREEN_MANAGER.FF12, 4, 0, detailWidth - 60 - 2, progressHeight / 4, CONFIG.textColor, VerticalAlignment.center, 4);

            //rewards
            journalBase.elementList.Last<GuiElement>().AddCanvas("Reward", SCREEN_MANAGER.white, 0, 2, detailWidth, (journalHeight - journalOptionHeight) - journalDescriptionHeight - 10 - progressHeight, SortType.horizontal, baseColor);
            //buttons
            GuiElement buttons = journalBase.elementList.Last<GuiElement>().AddCanvas("Options", SCREEN_MANAGER.white, 0, 2, detailWidth, journalOptionHeight, SortType.horizontal, baseColor);

            // The option row holds Show on Map and Close; the reward panel created just before it
            // gets the leftover height, (600 - 40) - 280 - 10 - 120 = 150.
            buttons.AddButton("Show on Map", SCREEN_MANAGER.white, 2, 2, 153, 36, ShowOnMap, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);
            buttons.AddButton("Close", SCREEN_MANAGER.white, 2, 2, 109, 36, Close, SCREEN_MANAGER.FF12, CONFIG.textColorRed);
            // The last button added is Close, and its background is tinted dark red.
            BasicButton b = (BasicButton)buttons.elementList.Last<GuiElement>();
            Color mainButtonCol = new Color(120, 0, 0, 120);
            b.baseColor = mainButtonCol;

            //Construct the tracker
            trackerPosX = 0;
            // The tracker bar uses the journal's vertical position but sits at the left edge, x =
            // 0.
            trackerPosY = SCREEN_MANAGER.Device.Viewport.Height / 2 - journalHeight / 2;

            // Source rectangles into the same menu art texture: the wide button has two frames,
            // and the arrow button has three, including an inactive one.
            Rectangle buttonSource = new Rectangle(0, 0, 141, 25);
            Rectangle buttonOverSource = new Rectangle(0, 37, 141, 25);
            Rectangle buttonArrowSource = new Rectangle(142, 0, 26, 25);
            Rectangle buttonArrowOverSource = new Rectangle(178, 0, 26, 25);
            Rectangle buttonArrowInactiveSource = new Rectangle(142, 37, 26, 25);
            int buttonWidth = buttonSource.Width;
            int trackerHeight = buttonSource.Height;
            // The bar is 168 wide: 141 for the Open Journal button and the remaining 27 for the
            // arrow button.
            int trackerWidth = 168;

            trackerCanvas.Add(new Canvas("underlay", SCREEN_MANAGER.white, trackerPosX, trackerPosY, 0, 0, trackerWidth, trackerHeight, SortType.horizontal, new Color(0, 0, 0, 0)));

            // Clicking this opens the journal through Open(GuiElement).
            trackerCanvas.Last<GuiElement>().AddAdvancedButton("Open Journal", SCREEN_MANAGER.MenuArt[270], 
                buttonSource, buttonOverSource, 0, 0, buttonWidth, trackerHeight, Open,
            SCREEN_MANAGER.FF14, new Color(181, 230, 235, 255));

            // Clicking the arrow shows or hides the tracked quest list through UnrollWidget.
            trackerCanvas.Last<GuiElement>().AddAdvancedButton("Unroll widget", SCREEN_MANAGER.MenuArt[270], buttonArrowOverSource, buttonArrowSource, buttonArrowInactiveSource,
                0, 0, trackerWidth - buttonWidth, trackerHeight, UnrollWidget, true);

            // Widget text starts 38 below the bar's top. nameUnderRec is the backdrop strip drawn
            // behind each tracked quest title, and DrawWidget moves its Y for each entry.
            widgetPos = new Vector2(trackerPosX, posY + 38);
            nameUnderRec = new Rectangle(trackerPosX, posY, 168, 29);
            nameUnderSourceRec = new Rectangle(0, 73, 168, 29);
            widgetTextOffset = new Vector2(8, 0);

            // Close hides the journal, so only the tracker bar shows at first. LoadQuests must
            // come after the scroll canvas and the selector exist, since it uses both.
            Close();
            LoadQuests();
        }
        /// <summary>
        /// Starts a fade of the tracked quest list. Showing resets the phase to 0 and hiding resets
        /// it to 1, so each fade runs its full length even when toggled mid-fade; Update then moves
        /// the phase, and DrawWidget uses it as alpha.
        /// </summary>
        private void UnrollWidget(GuiElement sender)
        {
            trackerAnimated = true;
            //Flip visibility
            trackerVisible = !trackerVisible;
            if (trackerVisible)
            {
                trackerAlphaPhase = 0.00f;
            }
            else
            {
                trackerAlphaPhase = 1f;
            }
        }

        #region Resize (Journal)
        /// <summary>
        /// posX stays at 210; Resize recomputes posY.
        /// </summary>
        int posX;
        int posY;
        int detailWidth;

        /// <summary>
        /// The eight progress labels, which DisplayDetails fills in name/value pairs.
        /// </summary>
        GuiElement[] progress;

        int trackerPosX, trackerPosY;
        #endregion
        
        /// <summary>
        /// Recentres the journal and the tracker vertically after a viewport change and moves the
        /// widget anchors with them; horizontal positions are kept.
        /// </summary>
        public void Resize()
        {

            posY = SCREEN_MANAGER.Device.Viewport.Height / 2 - journalHeight / 2;

            widgetPos = new Vector2(trackerPosX, posY + 38);
            nameUnderRec = new Rectangle(trackerPosX, posY, 168, 29);

            // A hidden journal is parked one window width left of its open position, at 210 - 524
            // = -314, so its right edge sits at posX.
            if (!journalCanvas.ElementAt<GuiElement>(0).isVisible)
			{
				journalCanvas.ElementAt<GuiElement>(0).reposition(posX - journalCanvas.ElementAt<GuiElement>(0).width, posY, false);
			}
			else
			{
				journalCanvas.ElementAt<GuiElement>(0).reposition(posX, posY, false);
			}

            // The tracker bar keeps x = 0.
            trackerCanvas.ElementAt<GuiElement>(0).reposition(0, posY, false);
        }

        #region OpenClose
        bool trackerAnimated = false;
        /// <summary>
        /// trackerAlphaPhase is the widget list's opacity from 0 to 1; a full fade takes
        /// trackerAlphaDuration, 0.4 units of elapsed time.
        /// </summary>
        float trackerAlphaPhase = 1, trackerAlphaDuration = 0.4f;
        float trackerAlphaElapsed; //used for animation
        /// <summary>
        /// True while the widget list is showing or fading in; UnrollWidget flips it.
        /// </summary>
        bool trackerVisible = true;
        /// <summary>
        /// Button callback wrapper; the sender is ignored.
        /// </summary>
        private void Open(GuiElement sender)
        {
            Open();
        }
        public void Close(GuiElement sender)
        {
            Close();
        }
        /// <summary>
        /// Clears journalActive and starts the window's fade-out; the constructor calls it so the
        /// journal starts hidden.
        /// </summary>
        public void Close()
        {
            journalActive = false;
            journalCanvas.ElementAt<GuiElement>(0).setVisibilityFadeSelf(false);
        }

        public void Open()
        {
            journalActive = true;
            journalCanvas.ElementAt<GuiElement>(0).setVisibilityFadeSelf(true);
        }

        /// <summary>
        /// No-op handler for the sort-by-type option.
        /// </summary>
        public void Empty(GuiElement sender)
        {

        }
#endregion

        /// <summary>
        /// Runs once per frame: feeds mouse input and time to both root canvases, then advances the
        /// widget fade. Mouse checks are skipped while the game window is inactive, but elements
        /// still update, so their animations continue.
        /// </summary>
        public void Update(float elapsed, MouseAction clickState, Rectangle mousePos, float alphaMulti)
        {
            alphaMultiplier = alphaMulti;

            foreach (GuiElement element in journalCanvas)
            {
                if (Game1.instance.IsActive)
                {
                    element.mouseCheck(mousePos, clickState);
                }
                element.update(elapsed, mousePos, clickState);
            }
            foreach (GuiElement element in trackerCanvas)
            {
                if (Game1.instance.IsActive)
                {
                    element.mouseCheck(mousePos, clickState);
                }
                element.update(elapsed, mousePos, clickState);
            }

            // The phase moves by elapsed / 0.4 each frame, so with elapsed = 0.1 a fade-in goes 0,
            // 0.25, 0.5, 0.75, 1.0 and stops on the next frame. The phase is not clamped, so it
            // can end past 0 or 1 by up to one step.
            if (trackerAnimated)
            {
                if (trackerVisible)
                {
                    if (trackerAlphaPhase < 1.00f)
                    {
                        trackerAlphaPhase += elapsed / trackerAlphaDuration;
                        return;
                    }

                    trackerAlphaElapsed = 1f;
                    trackerAnimated = false;
                    return;
                }

                if (trackerAlphaPhase > 0.00f)
                {
                    trackerAlphaPhase -= elapsed / trackerAlphaDuration;
                    return;
                }

                trackerAlphaElapsed = 0f;
                trackerAnimated = false;
            }
        }

        #region SortingEntrys
        /// <summary>
        /// Orders the list alphabetically, with null names first. List.Sort is not stable, so
        /// entries with equal names may swap places.
        /// </summary>
        private void SortByName(GuiElement sender)
        {
            //sorts the quest journal by String
            this.ScrollCanvas.elementList.Sort(
                delegate(GuiElement x, GuiElement y)
                {
                    if (x.name == null && y.name == null) return 0;
                    else if (x.name == null) return -1;
                    else if (y.name == null) return 1;
                    else return x.name.CompareTo(y.name);
                }
                );

            // Sorting only reorders elementList; reposition recomputes the positions so the
            // entries appear in the new order.
            this.ScrollCanvas.reposition(false);
        }

        /// <summary>
        /// Gives the distance text and value to each entry whose quest is this same TriggerEvent
        /// object; the casts to object force a reference comparison.
        /// </summary>
        public void AssignDistance(string sDistance, float distance, TriggerEvent t)
        {
            JournalEntry e;
            foreach (GuiElement element in this.ScrollCanvas.elementList)
            {
                if (element.GetType() == typeof(JournalEntry))
                {
                    e = (JournalEntry)element;
                    if ((object)e.quest == (object)t)
                    {
                        e.SetDistance(sDistance, distance);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the map screen centred on the focused entry's destination: the grid index times
        /// 256 plus the location scaled by 256 / 200000. For example, grid X 3 with location X
        /// 100000 gives 768 + 128 = 896. Nothing happens unless a focused entry with a destination
        /// exists.
        /// </summary>
        private void ShowOnMap(GuiElement sender)
        {
            if (focusedEntry != null && focusedEntry.hasDestination)
            {
                SCREEN_MANAGER.push_screen("map");
                PLAYER.lookAtMap(new Vector3(
                    (float)focusedEntry.grid.X * 256f + focusedEntry.location.X / 200000f * 256,
                    (float)focusedEntry.grid.Y * 256f + focusedEntry.location.Y / 200000f * 256f, 1024), 1f);
            }
        }
        #endregion

        Vector2 widgetPos;
        Rectangle nameUnderRec, nameUnderSourceRec;
        Vector2 widgetTextOffset;
            
        /// <summary>
        /// Draws the tracker bar. Then, while the widget has any opacity, it lists each tracked
        /// quest in list order: a backdrop and title, the distance if the entry has a destination,
        /// and one row per stat with the name at x 0 and the value at x 108. An entry with a
        /// destination and two stats takes 26 + 16 + 2 × 16 + 16 = 90 pixels.
        /// </summary>
        public void DrawWidget(SpriteBatch spriteBatch, float alphaMulti)
        {
            foreach (Canvas element in trackerCanvas)
            {
                element.alphaMultiplier = alphaMulti;

                element.Draw(spriteBatch);
            }
            
            // offset.Y adds up the height drawn so far and stays 0 when no tracked entry is found.
            Vector2 offset = Vector2.Zero;
            if (trackerAlphaPhase > 0)
            {
                foreach (GuiElement element in this.ScrollCanvas.elementList)
                {
                    if (element.GetType() == typeof(JournalEntry))
                    {
                        JournalEntry entry = (JournalEntry)element;

                        // Only entries whose quest has a tip and is marked tracked, as toggled by
                        // toggleTrack, appear in the widget.
                        if (entry.quest != null && entry.quest.tip != null && entry.quest.tracked)
                        {
                            // The backdrop starts 8 above the title line.
                            nameUnderRec.Y = (int)(offset.Y + widgetPos.Y - 8);
                            spriteBatch.Draw(SCREEN_MANAGER.MenuArt[270], nameUnderRec, nameUnderSourceRec, Color.White * trackerAlphaPhase * alphaMultiplier);
                            spriteBatch.DrawString(SCREEN_MANAGER.FF12, entry.quest.tip.tip, widgetPos + offset + widgetTextOffset, textNameColor * trackerAlphaPhase * alphaMultiplier, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                            offset.Y += 26;

                            if (entry.hasDestination)
                            {
                                spriteBatch.DrawString(SCREEN_MANAGER.FF10, entry.distanceLabel.name, widgetPos + offset + widgetTextOffset, progressValue * trackerAlphaPhase * alphaMultiplier, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                                offset.Y += 16;
                            }
                            offset.Y += 0f;


                            // Only TipStatLarge and TipStatSmall elements are drawn, and both are
                            // laid out the same way.
                            foreach (TipElement each in entry.quest.tip.elements)
                            {
                                if (each.GetType() == typeof(TipStatLarge))
                                {
                                    offset.X = 0f;
                                    TipStatLarge tipStat = ((TipStatLarge)each);

                                    string text = tipStat.name;
                                    spriteBatch.DrawString(SCREEN_MANAGER.FF10, text, widgetPos + offset + widgetTextOffset, progressName * trackerAlphaPhase * alphaMultiplier, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                                    offset.X = 108;
                                    text = tipStat.value;
                                    spriteBatch.DrawString(SCREEN_MANAGER.FF10, text, widgetPos + offset + widgetTextOffset, progressValue * trackerAlphaPhase * alphaMultiplier, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                                    offset.Y += 16;
                                }
                                if (each.GetType() == typeof(TipStatSmall))
                                {
                                    offset.X = 0f;
                                    TipStatSmall tipStat = ((TipStatSmall)each);

                                    string text = tipStat.name;
                                    spriteBatch.DrawString(SCREEN_MANAGER.FF10, text, widgetPos + offset + widgetTextOffset, progressName * trackerAlphaPhase * alphaMultiplier, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                                    offset.X = 108;
                                    text = tipStat.value;
                                    spriteBatch.DrawString(SCREEN_MANAGER.FF10, text, widgetPos + offset + widgetTextOffset, progressValue * trackerAlphaPhase * alphaMultiplier, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                                    offset.Y += 16;
                                }
                            }
                            offset.X = 0f;
                            // Leaves a 16-pixel gap before the next entry.
                            offset.Y += 16;
                        }
                    }
                }
                // If entries exist but none is tracked, a hint is drawn instead of the list.
                if (offset.Y == 0 && this.ScrollCanvas.elementList.Count > 0)
                {
                    spriteBatch.DrawString(SCREEN_MANAGER.FF10, "there are untracked missions", widgetPos + widgetTextOffset, progressName * trackerAlphaPhase * alphaMultiplier, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                }
            }
        }

        /// <summary>
        /// A currentValue of 0 or more sorts ahead of a negative one, and values rise within each
        /// group: 12, -1, 5, -3 becomes 5, 12, -3, -1.
        /// </summary>
        private void SortByDistance(GuiElement sender)
        {
            //sorts the quest journal by distance, entries without one last
            this.ScrollCanvas.elementList.Sort(
                delegate(GuiElement x, GuiElement y)
                {
                    if (x.currentValue >= 0f && y.currentValue < 0f) return -1;
                    if (x.currentValue < 0f && y.currentValue >= 0f) return 1;
                    return x.currentValue.CompareTo(y.currentValue);
                }
                );

            this.ScrollCanvas.reposition(false);
        }

        /// <summary>
        /// The scrollable entry list; after LoadQuests it holds one JournalEntry per quest that has
        /// a tip.
        /// </summary>
        public GuiElement ScrollCanvas;

        /// <summary>
        /// Entries in creation order; sorting reorders only ScrollCanvas.elementList, not this
        /// list.
        /// </summary>
        public List<JournalEntry> entriesRef = new List<JournalEntry>();
        #region Widget

        #region Quest Selection
        /// <summary>
        /// Selection callback for entries and the last step of LoadQuests. For an entry with a
        /// quest, it blanks all eight progress labels, shows the description and writes up to four
        /// stat pairs in order; after the fourth pair, progressElem reaches 8 and the method
        /// returns. A null entry clears the panel; an entry without a quest leaves the panel
        /// unchanged but still becomes focused.
        /// </summary>
        public void DisplayDetails(JournalEntry entry)
        {
            focusedEntry = entry;
            if (focusedEntry != null)
            {
                if (entry.quest != null)
                {
                    TriggerEvent quest = entry.quest;

                    int progressElem = 0;
                    for (int i = 0; i < progress.Count<GuiElement>(); i++)
                    {
                        progress[i].name = "";
                    }
                    // quest.tip is used without a check; LoadQuests creates entries only for
                    // quests whose tip is set.
                    descriptionText.SetText(quest.tip.description);

                    foreach (TipElement each in quest.tip.elements)
                    {
                        if (each.GetType() == typeof(TipStatLarge))
                        {
                            TipStatLarge tipStat = (TipStatLarge)each;

                            string text = tipStat.name;
                            progress[progressElem].name = text;
                            progressElem++;
                            text = tipStat.value;
                            progress[progressElem].name = text;
                            progressElem++;
                            if (progressElem > 7)
                            {
                                return;
                            }
                        }
                        if (each.GetType() == typeof(TipStatSmall))
                        {
                            TipStatSmall tipStat = (TipStatSmall)each;

                            string text = tipStat.name;
                            progress[progressElem].name = text;
                            progressElem++;
                            text = tipStat.value;
                            progress[progressElem].name = text;
                            progressElem++;
                            if (progressElem > 7)
                            {
                                return;
                            }
                        }
                    }
                }
            }
            else
            {
                descriptionText.name = "";

                for (int i = 0; i < progress.Count<GuiElement>(); i++)
                {
                    progress[i].name = "";
                }
            }
        }

        /// <summary>
        /// Gives the entry a target from each green arrow whose source is this same quest object;
        /// with several matches, the last one wins.
        /// </summary>
        private void getDistance(TriggerEvent quest, JournalEntry entry)
        {
            foreach (GreenArrow arrow in PLAYER.greenArrows.Values)
            {
                if ((object)arrow.source == (object)quest)
                {
                    entry.SetTarget(arrow.position, arrow.grid);
                }
            }
        }

        /// <summary>
        /// Track button callback; flips the quest's tracked flag, which decides whether DrawWidget
        /// lists it.
        /// </summary>
        private void toggleTrack(GuiElement inp)
        {
            JournalEntry entry = (JournalEntry)inp;
            if (entry.quest != null && entry.quest.tip != null && entry.trackButton != null)
            {
                entry.quest.tracked = !entry.quest.tracked;
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds the list from the current game's active quests, skipping any quest without a
        /// tip. The old entries are dropped, so focusedEntry is matched by quest name to the new
        /// entry for the same quest. The list is then sorted by the selected option and the details
        /// refreshed; if the quest is gone, DisplayDetails(null) clears them.
        /// </summary>
        public void LoadQuests()
        {

            JournalEntry focused = null;

            this.ScrollCanvas.elementList.Clear();
            entriesRef.Clear();
            // Lays out the emptied list again; with no current game, it stays empty.
            this.ScrollCanvas.reposition(false);
            
            if (PLAYER.currentGame != null)
            {
                foreach (TriggerEvent q in PLAYER.currentGame.activeQuests)
                {
                    if (q.tip != null)
                    {
                        JournalEntry journalEntry = (JournalEntry)this.ScrollCanvas.AddJournalEntry("Track base", SCREEN_MANAGER.white, 4, 2, journalTrackerWidth - 20,
                            56, SortType.vertical, DisplayDetails, toggleTrack);
                        entriesRef.Add(journalEntry);

                        journalEntry.SetupEntry(q, q.tip.tip);
                        getDistance(q, journalEntry);
                        if (focusedEntry != null && focusedEntry.quest != null && focusedEntry.quest.name == journalEntry.quest.name)
                        {
                            focused = journalEntry;
                        }
                    }
                }
            }

            // Option 1 sorts by distance; options 0 and 2, and any other value, sort by name.
            switch (selectorCanvas.selectorID)
            {
                case 0:
                    SortByName(selectorCanvas);
                    break;

                case 1:
                    SortByDistance(selectorCanvas);
                    break;

                case 2:
                    SortByName(selectorCanvas);
                    break;

                default:
                    SortByName(selectorCanvas);
                    break;
            }
            DisplayDetails(focused);
        }
        #endregion

        /// <summary>
        /// Draws the widget on every call and the journal window only while journalActive is set.
        /// Widget text fades with trackerAlphaPhase, and its canvases use alphaMulti.
        /// </summary>
        public void Draw(SpriteBatch batch, float alphaMulti)
        {
            DrawWidget(batch, alphaMulti);
            
            if (journalActive)
            {
                foreach (GuiElement element in journalCanvas)
                {
                    ((Canvas)element).Draw(batch);
                }
            }
        }
    }
}
