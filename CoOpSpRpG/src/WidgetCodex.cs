/*
 * Builds a centered codex window whose left column lists help categories as buttons and whose
 * right scroll area shows the text for the chosen category. The constructor runs Inicialize, which
 * lays out the whole tree, prebuilds one text canvas per category and then calls Close, so the
 * window starts hidden and fades in only when Open is called. The category buttons call the set*
 * handlers, which schedule the current right-hand content for deletion and schedule the chosen
 * prebuilt canvas to be added. journalCanvas holds the two top-level elements (window, then
 * close-button wrapper) that Update, Draw, Resize, Open and Close walk or index. LoadQuests and
 * DisplayDetails fill the same left list with JournalEntry rows for active quests and copy tip
 * stats into name/value slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;


namespace CoOpSpRpG
{
    public class WidgetCodex
    {
        /// <summary>
        /// Top-level elements in a fixed order: index 0 is the window underlay, index 1 is the
        /// close-button wrapper. Resize, Open and Close index these positions directly, so both
        /// must be added before any of them run.
        /// </summary>
        private List<GuiElement> journalCanvas;
        private List<GuiElement> trackerCanvas;
        private GuiElement journalBase;
        private GuiElement journalTrackBase;
        private GuiElement journalTrackScroll;
        private GuiElement descriptionText;
        /// <summary>
        /// Left-column scroll list holding the category buttons, or the journal entries once
        /// LoadQuests has run.
        /// </summary>
        private ScrollCanvas ScrollCanvas;
        /// <summary>
        /// Right-hand scroll area whose single child is swapped by the set* handlers.
        /// </summary>
        private ScrollCanvas progressCanvas;
        private Canvas selectorCanvas;

        private Color baseColor = new Color(0.15f, 0.21f, 0.215f, 0.3f);
        private Color textNameColCurrent;
        private Color textNameColor = new Color(147, 187, 191, 210);
        private Color progressNameColCurrent;
        private Color progressName = new Color(104, 133, 135, 240);
        private Color progressValueColCurrent;
        private Color progressValue = new Color(197, 250, 255, 245);
        private float alphaMultiplier = 1f;
        private float trackerAlphaPhase = 1f;
        private float trackerAlphaDuration = 0.4f;
        private bool trackerVisible = true;

        public bool journalActive = true;
        public bool widgetActive = true;
        private JournalEntry focusedEntry;
        private Vector2 widgetPos;
        private Rectangle nameUnderRec;
        private Rectangle nameUnderSourceRec;
        private Vector2 widgetTextOffset;

        private float trackerAlphaElapsed;
        private bool trackerAnimated;

        private int journalWidth = 980;
        private int journalHeight = 600;
        private int journalTrackerWidth = 240;
        private int journalTrackerHeight = 600;
        private int posX;
        private int posY;
        private int detailWidth;
        private int journalDescriptionHeight = 280;
        private int progressHeight = 120;
        private int journalOptionHeight = 40;
        /// <summary>
        /// Name/value label slots filled in pairs by DisplayDetails; it needs at least eight
        /// entries.
        /// </summary>
        private GuiElement[] progress;
        private GuiElement dummyCanvas;
        private int trackerPosX;
        private int trackerPosY;

        private Canvas reactorCatCanvas;
        private Canvas enginesCatCanvas;
        private Canvas conduitsCatCanvas;
        private Canvas radiatorCatCanvas;


        public WidgetCodex()
        {
            journalCanvas = new List<GuiElement>();
            trackerCanvas = new List<GuiElement>();
            Inicialize();
        }

        private void Inicialize()
        {

            // Centers the window on the viewport; for a 1920 px wide viewport posX = 960 - 490 =
            // 470.
            posX = SCREEN_MANAGER.Device.Viewport.Width / 2 - journalWidth / 2;
            posY = SCREEN_MANAGER.Device.Viewport.Height / 2 - journalHeight / 2;

            //Create the Base Element
            journalCanvas.Add(new Canvas("underlay", SCREEN_MANAGER.white, posX, posY, 0, 0, journalWidth, journalHeight, SortType.horizontal, new Color(21, 29, 29, 240)));
            // The underlay just added is the root that every later panel hangs from.
            journalBase = journalCanvas.Last();


            //Wrapper Element
            journalBase.AddCanvas("Track base", SCREEN_MANAGER.white, 0, 0, journalTrackerWidth, journalTrackerHeight, SortType.vertical, new Color(1f, 0.1f, 0.1f, 0f));



            // Width left for the detail panel after the 240 px tracker column: 980 - 240 = 740.
            detailWidth = journalWidth - journalTrackerWidth;



            //Add selector list
            GuiElement e = journalBase.elementList.Last().AddCanvas("Sort canvas", SCREEN_MANAGER.white, 0, 0, journalTrackerWidth - 2, 30, SortType.horizontal);
            e.AddLabel("Categories", SCREEN_MANAGER.FF14, 0, 0, journalTrackerWidth - 2, 30, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.left, 4);
            // The as cast leaves selectorCanvas null if AddCanvas returned something other than a
            // Canvas.
            selectorCanvas = e as Canvas;
            // The only child at this point is the Categories label, so this marks that label as
            // selected.
            if (e.elementList.Count > 0)
            {
                e.elementList[0].state = true;
            }


            //Create trackerwidget scrollcanvas
            ScrollCanvas = (ScrollCanvas)journalBase.elementList.Last().AddScrollCanvas("Track scroll", SCREEN_MANAGER.white, 0, 2, journalTrackerWidth, journalTrackerHeight - 30 - 2, SortType.vertical);

            // The scroll canvas above went into Track base (journalBase's last child at that
            // time), and its height 600 - 30 - 2 = 568 leaves room for the 30 px header and the 2
            // px offset.
            ScrollCanvas.baseColor = new Color(25, 34, 35, 65);

            Canvas stuff = new Canvas();

            // Added directly to the underlay, so it becomes journalBase's last child and the
            // detail scroll area below is placed inside it.
            journalBase.AddCanvas("Detail Base", SCREEN_MANAGER.white, 2, 0, detailWidth - 2, journalHeight, SortType.vertical, new Color(1f, 0.1f, 0.1f, 0f));



            
            //detail
            progressCanvas = (ScrollCanvas)journalBase.elementList.Last().AddScrollCanvas("Descripton scroll", SCREEN_MANAGER.white, 0, 0, detailWidth - 2, journalHeight, SortType.vertical);
           
            trackerPosX = 0;
            trackerPosY = SCREEN_MANAGER.Device.Viewport.Height / 2 - journalHeight / 2;

            //Tracker Widget
            widgetPos = new Vector2(trackerPosX, posY + 38);
            // The same formulas are repeated in Resize, so a change to either offset has to be
            // made in both places.
            nameUnderRec = new Rectangle(trackerPosX, posY, 168, 29);
            nameUnderSourceRec = new Rectangle(0,73,168,29);
            widgetTextOffset = new Vector2(8, 0);


//Fill with buttons
            int buttonWidth = journalTrackerWidth - 13;
            // Buttons are 240 - 13 = 227 px wide; each one's click handler swaps the matching
            // category canvas into progressCanvas.
            ScrollCanvas.AddButton("Reactors", SCREEN_MANAGER.white, 0, 1, buttonWidth, 20, setReactors, SCREEN_MANAGER.FF14, CONFIG.textBrightColor);
            ScrollCanvas.AddButton("Radiators", SCREEN_MANAGER.white, 0, 1, buttonWidth, 20, setRadiators, SCREEN_MANAGER.FF14, CONFIG.textBrightColor);
            ScrollCanvas.AddButton("Conduits", SCREEN_MANAGER.white, 0, 1, buttonWidth, 20, setConduits, SCREEN_MANAGER.FF14, CONFIG.textBrightColor);

            string conduitText = "You can only send so much power through a conduit at once. The amount you can send is determined by the rate statistic on the conduit, which is typically 10. This means that every update cycle, one way or another, you won't be able to send more than 10 units of energy through that conduit. \n  When modules use conduits, the first module to update may use all of the capacity of a conduit path, so it is good to optimize conduit designs by giving important modules their own unique connection to a source of power. The update order of modules is constantly randomized to prevent starvation over multiple updates, but an efficient conduit design should aim to reduce choke-points so modules aren't forced to take turns. Choke points are caused when multiple power-hungry modules find the shortest path to power is through a common junction. \n  Also note that power using modules can not draw power through other power using modules, they need a direct line of connection either to a reactor or a capacitor in order to draw power.";

            string reactorExtra = "Reactors in Zero Falls don't require fuel, only proper management of their heat generation. The heat created relates to how much energy they produce during a ship's power update cycle. \n  The most important stat to consider is the reactor's Optimal Output. Every reactor can produce more energy than its Optimal output up to a point, however each point of energy produced beyond the optimal output incurs a double heat waste penalty. Here is a breakdown of what the stats mean. \n   \n  Optimal Output - The ideal amount of energy produced each second after considering normal losses to heat. You should aim to draw this much power for ideal heat efficiency \n  \n  Pre-waste Production - This is the raw energy output that the reactor is actually capable of. You don't actually get to use all of this energy because you lose some of the energy to heat, but it is useful for comparing reactors. \n   \n  Heat Waste - This is the percentage of your energy production which will be lost to heat. You can probably ignore this stat when designing a ship, but it will help you compare two reactors on the basis of their efficiency because a higher heat waste value means a reactor which runs hot and will require a greater ratio of radiators to energy produced. \n  \n  Optimal heat production - This is the amount of heat the reactor will produce if you are only drawing the optimal amount of energy from it. It can serve as a good guide for how many radiators you need to install. \n   \n  Max heat production - This is the amount of heat the reactor will produce if you draw every single last unit of energy it is capable of producing, it provides an upper bound on how many radiators you can attach before additional radiators will become redundant. \n   \n  Thermal Capacity - This is how much heat the reactor can store inside itself. \n   \n  Thermal cutoff point - When the reactor has this much heat it shuts off power production as a safety measure. \n  \n  Don't forget, reactors explode when damaged, so don't place them too close to your face!";

            string radiatorText = "The last phase of the power update cycle is that of heat dissipation. Each radiator (if it is currently functional) has a certain amount of heat that it can remove each update. It performs a search along connected conduits for reactors with heat, and removes heat from any reactors prioritizing the first one found. This process requires a direct path along conduits to function, but unlike with power transmission does not use or compete with modules for capacitor bandwidth. \n   Note that only if the first reactor reaches zero heat will it continue searching for other reactors to remove heat from, so if you want to guarantee a reactor will get the cooling that it needs, make a closed circuit for cooling each reactor. Otherwise radiators may cool reactors unevenly leading to a hot design.";





            // Each category canvas is built once here and reused on every click, with a fixed
            // envelope height (1200 for reactors, 800 for the others) for its one static text box.
            reactorCatCanvas = new Canvas("Reactor Envelope", SCREEN_MANAGER.white, 0, 0, 0, 0, detailWidth, 1200, SortType.vertical);
            reactorCatCanvas.AddTextBoxStatic(reactorExtra, SCREEN_MANAGER.FF14reg, 0, 0, detailWidth, 20, Color.White, VerticalAlignment.top, 4, 10f);

            conduitsCatCanvas = new Canvas("Conduit Envelope", SCREEN_MANAGER.white, 0, 0, 0, 0, detailWidth, 800, SortType.vertical);
            conduitsCatCanvas.AddTextBoxStatic(conduitText, SCREEN_MANAGER.FF14reg, 0, 0, detailWidth, 20, Color.White, VerticalAlignment.top, 4, 10f);
            
            radiatorCatCanvas = new Canvas("Radiator Envelope", SCREEN_MANAGER.white, 0, 0, 0, 0, detailWidth, 800, SortType.vertical);
            radiatorCatCanvas.AddTextBoxStatic(radiatorText, SCREEN_MANAGER.FF14reg, 0, 0, detailWidth, 20, Color.White, VerticalAlignment.top, 4, 10f);
            
            //Close button
            journalCanvas.Add(new Canvas("Close wrap", SCREEN_MANAGER.white, posX + journalWidth - 80,  posY + journalHeight + 8, 0, 0, 80, 26, SortType.vertical));
            // The button calls Close(GuiElement), the overload whose signature matches the button
            // callback.
            journalCanvas.Last().AddButton("Close", SCREEN_MANAGER.white, 0, 0, 80, 26, Close, SCREEN_MANAGER.FF14, CONFIG.textBrightColor);
            
            // Hides the window right after construction; it has to stay last because Close indexes
            // both entries of journalCanvas.
            Close();

        }

        /// <summary>
        /// Moves the reactor canvas to the scroll area's origin, schedules every current child for
        /// deletion and schedules the reactor canvas to be added. Removing children directly inside
        /// the foreach would change elementList while it is being enumerated and throw, so the
        /// changes go through the schedule calls instead.
        /// </summary>
        public void setReactors(GuiElement sender)
        {
            reactorCatCanvas.setPosition(progressCanvas.region.X,progressCanvas.region.Y);
            foreach (GuiElement e in progressCanvas.elementList)
            {
                progressCanvas.scheduleDelete(e);
                
            }
            progressCanvas.scheduleAdd(reactorCatCanvas);
        }
        /// <summary>
        /// Same swap as setReactors, using the conduit text canvas.
        /// </summary>
        public void setConduits(GuiElement sender)
        {
            conduitsCatCanvas.setPosition(progressCanvas.region.X, progressCanvas.region.Y);
            foreach (GuiElement e in progressCanvas.elementList)
            {
                progressCanvas.scheduleDelete(e);

            }
            progressCanvas.scheduleAdd(conduitsCatCanvas);
        }
        /// <summary>
        /// Same swap as setReactors, using the radiator text canvas.
        /// </summary>
        public void setRadiators(GuiElement sender)
        {
            radiatorCatCanvas.setPosition(progressCanvas.region.X, progressCanvas.region.Y);
            foreach (GuiElement e in progressCanvas.elementList)
            {
                progressCanvas.scheduleDelete(e);

            }
            progressCanvas.scheduleAdd(radiatorCatCanvas);
        }
        /// <summary>
        /// Same swap pattern, using enginesCatCanvas.
        /// </summary>
        public void setEngines(GuiElement sender)
        {
            enginesCatCanvas.setPosition(progressCanvas.region.X, progressCanvas.region.Y);
            foreach (GuiElement e in progressCanvas.elementList)
            {
                progressCanvas.scheduleDelete(e);

            }
            progressCanvas.scheduleAdd(enginesCatCanvas);
        }

        /// <summary>
        /// Recenters after a viewport change using the same formulas as Inicialize, then moves both
        /// top-level elements without changing their visibility.
        /// </summary>
        public void Resize()
        {
            posX = SCREEN_MANAGER.Device.Viewport.Width / 2 - journalWidth / 2;
            posY = SCREEN_MANAGER.Device.Viewport.Height / 2 - journalHeight / 2;

            widgetPos = new Vector2(trackerPosX, posY + 38);
            nameUnderRec = new Rectangle(trackerPosX, posY, 168, 29);

            // A hidden window is placed one element width to the left of its open position, and
            // the close wrapper one of its own widths to the left of its open spot; a visible one
            // goes straight to the centered position.
            if (!journalCanvas.ElementAt(0).isVisible)
            {
                journalCanvas.ElementAt(0).reposition(posX - journalCanvas.ElementAt(0).width, posY,false);
                journalCanvas.ElementAt(1).reposition(posX + journalWidth - 80 - journalCanvas.ElementAt(1).width, posY + journalHeight + 8,false);

            }
            else
            {
                journalCanvas.ElementAt(0).reposition(posX, posY, false);
                journalCanvas.ElementAt(1).reposition(posX + journalWidth - 80, posY + journalHeight + 8, false);
            }
        }

        ///Open and close segment
        private void Open(GuiElement sender)
        {
            Open();
        }

        public void Close(GuiElement sender)
        {
            Close();
        }

        /// <summary>
        /// Clears journalActive and starts a fade-out on both top-level elements; the elements stay
        /// in journalCanvas and are still updated and drawn.
        /// </summary>
        public void Close()
        {
            journalActive = false;
            journalCanvas.ElementAt(0).setVisibilityFadeSelf(false);
            journalCanvas.ElementAt(1).setVisibilityFadeSelf(false);
        }

        /// <summary>
        /// Sets journalActive and starts a fade-in on both top-level elements.
        /// </summary>
        public void Open()
        {
            journalActive = true;
            journalCanvas.ElementAt(0).setVisibilityFadeSelf(true);
            journalCanvas.ElementAt(1).setVisibilityFadeSelf(true);
        }

        /// <summary>
        /// No-op handler with the callback signature, for elements that need one.
        /// </summary>
        public void Empty(GuiElement sender)
        { }
        //***END Open and close segment

        public void Update(float elapsed, MouseAction clickState, Rectangle mousePos, float alphaMulti)
        {
            // Mouse hover and clicks are checked only while the game window is active, but update
            // still runs for every element so fades and other animation keep going in the
            // background.
            foreach (var canvas in journalCanvas)
            {
                if (Game1.instance.IsActive)
                {
                    canvas.mouseCheck(mousePos, clickState);
                }
                canvas.update(
                    elapsed,
                    mousePos,
                    clickState);
            }
        }



        /// <summary>
        /// Stores the entry as the focus even when it is null, then fills the stat slots only when
        /// the entry has a quest and both progress and descriptionText exist.
        /// </summary>
        public void DisplayDetails(JournalEntry entry)
        {
            focusedEntry = entry;

            if (focusedEntry != null && entry.quest != null && progress != null && descriptionText != null)
            {
                TriggerEvent description = entry.quest;
                int rowCollection = 0;
                // Clears every slot first so stats from a previously shown entry do not remain.
                for (int i = 0; i < progress.Count(); i ++)
                {
                    progress[i].name = "";
                }

                //Put the string values into the description name and value slots
                descriptionText.name = description.tip.description;
                // Only exact TipStatLarge and TipStatSmall types are matched, because GetType()
                // equality skips subclasses; other tip elements are ignored.
                foreach (TipElement tip in description.tip.elements)
                {
                    if (tip.GetType() == typeof(CoOpSpRpG.TipStatLarge))
                    {
                        TipStatLarge lTip = (TipStatLarge)tip as TipStatLarge;
                        string name = lTip.name;
                        string value = lTip.value;
                        // Each stat takes two slots, name then value. With four stats the slots go
                        // 0-1, 2-3, 4-5, 6-7, and rowCollection reaches 8, which is above 7, so
                        // the method returns and further stats are dropped.
                        progress[rowCollection].name = name;
                        rowCollection++;
                        progress[rowCollection].name = value;
                        rowCollection++;
                        if (rowCollection > 7)
                        { return; }
                    }
                    if (tip.GetType() == typeof(CoOpSpRpG.TipStatSmall))
                    {
                        TipStatSmall lTip = (TipStatSmall)tip as TipStatSmall;
                        string name = lTip.name;
                        string value = lTip.value;
                        progress[rowCollection].name = name;
                        rowCollection++;
                        progress[rowCollection].name = value;
                        rowCollection++;
                        if (rowCollection > 7)
                        { return; }
                    }

                }
            }
        }

        /// <summary>
        /// Every green arrow whose source is this quest passes its position and grid to the entry
        /// through SetTarget, one call per matching arrow.
        /// </summary>
        private void getDistance(TriggerEvent quest, JournalEntry entry)
        {
            foreach (GreenArrow arrow in PLAYER.greenArrows.Values)
            {
                if (arrow.source == quest)
                {
                    entry.SetTarget(arrow.position, arrow.grid);

                }
            }
        }

        /// <summary>
        /// The sender is cast straight to JournalEntry, so this handler may only be attached to
        /// journal entries; any other element would throw InvalidCastException.
        /// </summary>
        private void toggleTrack(GuiElement inp)
        {
            JournalEntry entry = (JournalEntry)inp;
            // The tracked flag is flipped only when the entry has a quest with a tip and a track
            // button.
            if (entry.quest != null && entry.quest.tip != null && entry.trackButton != null)
            {
                entry.quest.tracked = !entry.quest.tracked;
            }
        }

        /// <summary>
        /// Rebuilds the left list from the current game's active quests, one 56 px entry per quest
        /// that has a tip, and keeps the detail view on the previously focused quest if it is still
        /// listed.
        /// </summary>
        public void LoadQuests()
        {
            JournalEntry savedEntry = null;
            // Clearing the list also removes the category buttons added in Inicialize.
            ScrollCanvas.elementList.Clear();
            ScrollCanvas.reposition(false);
            if (PLAYER.currentGame != null)
            {
                foreach (TriggerEvent quest in PLAYER.currentGame.activeQuests)
                {
                    if (quest.tip != null)
                    {
                        ScrollCanvas.AddJournalEntry("Track base", SCREEN_MANAGER.white, 4, 2, journalTrackerWidth - 20, 56, SortType.vertical, DisplayDetails, toggleTrack);
                        // AddJournalEntry appends, so the last element is the entry just created.
                        JournalEntry entry = (JournalEntry)ScrollCanvas.elementList.Last();

                        entry.SetupEntry(quest, quest.tip.tip);
                        getDistance(quest, entry);
                        // Quests are matched by name, and savedEntry keeps the old focusedEntry
                        // object rather than the newly built entry.
                        if (focusedEntry != null && focusedEntry.quest != null && focusedEntry.quest.name == entry.quest.name)
                        {
                            savedEntry = focusedEntry;
                        }
                    }
                }
            }
            // When no listed quest matches, this passes null, which clears the focus and leaves
            // the slots unchanged.
            DisplayDetails(savedEntry);
        }


        public void Draw(SpriteBatch batch, float alphaMulti)
        {
            
            // Elements are drawn in list order, so the close-button wrapper is drawn over the
            // window underlay.
            foreach (var canvas in journalCanvas)
            {
                canvas.Draw(batch);
            }


            
            
        }
    }
}
