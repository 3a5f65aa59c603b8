/*
 * Builds and runs the corner HUD. It has a 130x45 block whose button toggles a resource list, and
 * a row of buttons that push the research, mastery or rank screens or toggle the station panel and
 * the tutorial list. It also has a station panel with deploy, teleport and research cards. All
 * top-level elements live in baseCanvas, whose order is both the draw order and the index the
 * station open/close methods rely on. Resource entries are rebuilt from character data when the
 * list is opened or the resourcesChanged event fires. Each Update reads cooldowns and glory from
 * the session when it is a BattleSessionSC, then lets every element handle input and update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
    public class WidgetResources
    {
        /// <summary>
        /// Top-level elements in creation order: 0 the corner block, 1 the button row, 2 the
        /// station panel, 3 the resource scroll, 4 the tutorial scroll. Update and Draw walk it in
        /// this order, so later entries are drawn over earlier ones.
        /// </summary>
        private List<GuiElement> baseCanvas;
        private GuiElement       baseUnderlay;
        private ScrollCanvas     textScroll;
        private Label            creditLabel;
        private Label            capLabel;
        public SectorProgressBar progressBar;
        public HighlightButton   baseButton;
        public HighlightButton   researchButton;
        public HighlightButton   masteryButton;
        public HighlightButton   rankButton;
        private HighlightButton stationButton;
        /// <summary>
        /// glory holds the last value read from a battle session and keeps it while no battle
        /// session is active. oldGlory is the value recorded on an earlier Update, so
        /// RankScreen.UpdateGlory is only called on a change.
        /// </summary>
        ulong glory = 0;
        ulong oldGlory = 0;

        #region Station
        GuiElement stationUnder;
        GuiElement deployCanvas;
        HighlightButton deployButton;
        Label deployTimerLabel;

        GuiElement heartCanvas;
        HighlightButton ResearchButton;
        HighlightButton heartButton;
        Label heartTimerLabel;
        Label ResearchTimerLabel;
        #endregion

        #region resource screen
        ScrollCanvas resourceCanvas;
        #endregion

        #region Tutorial screen
        private HighlightButton tutorialButton;
        /// <summary>
        /// LoadTutorials sizes category rows and tutorial buttons to this width minus 13, e.g. 240
        /// - 13 = 227.
        /// </summary>
        int tutorialCanvasWidth = 240;

        int tutorialCanvasHeight = 400;

        ScrollCanvas tutorialCanvas;
        #endregion

        /// <summary>
        /// All elements exist before RankScreen.RankInit runs, and every instance subscribes to
        /// EVENTS.resourcesChanged while they are built.
        /// </summary>
        public WidgetResources()
        {
            baseCanvas = new List<GuiElement>();
            CreateElemenets();
            RankScreen.RankInit();
        }

        public void Resize()
        {
        }

        private void CreateElemenets()
        {
            int bWidth       = 130;
            int bHeight      = 45;
            int startX       = 0;
            int startY       = 0;
            Color gloombliss = new Color(174, 250, 255, 210);
            // Index 0: a 130x45 block at the top-left with a full-size button that toggles the
            // resource list, overlaid by two labels 23 pixels high stacked at y 0 and y 23.
            baseCanvas.Add(new Canvas("underlay", SCREEN_MANAGER.white, startX, startY, 0, 0, bWidth, bHeight, SortType.none, CONFIG.transparentBlack));
            GuiElement lastCanvas = baseCanvas.Last();
            baseButton = (HighlightButton)lastCanvas.AddHighlightButton(null, SCREEN_MANAGER.GameArt[191], 0, 0, bWidth, bHeight, ToggleResources, new Rectangle(0, 45, 130, 45), Rectangle.Empty, new Rectangle(0, 0, 130, 45), Color.White, Color.White);
            baseButton.hasIcon = false;

            creditLabel = (Label)lastCanvas.AddLabel("", SCREEN_MANAGER.FF12, 0, 0, bWidth, 23, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.right, 23);
            capLabel    = (Label)lastCanvas.AddLabel("", SCREEN_MANAGER.FF12, 0, 23, bWidth, 23, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.right, 23);

            // Index 1: the 195-wide, horizontally sorted button row, starting right after the
            // 130-wide block.
            baseCanvas.Add(new Canvas("button under", SCREEN_MANAGER.white, bWidth, 0, 0, 0, 195, bHeight, SortType.horizontal, CONFIG.transparentBlack));
            lastCanvas = baseCanvas.Last();

            //Reserch Button
            researchButton         = (HighlightButton)lastCanvas.AddHighlightButton("Research", SCREEN_MANAGER.GameArt[191]
                , 3, 0, 45, 45, SwitchToResearch, new Rectangle(140, 0, 1, 1), new Rectangle(134, 45, 45, 45), new Rectangle(183, 0, 45, 45), new Color(197, 250, 255, 75), new Color(197, 250, 255, 55));

            ////Mastery Button
            if (!CONFIG.openMP)
            {
                // With CONFIG.openMP off, only the mastery button is created. With it on, the rank
                // and station buttons are created instead, and the other fields stay null.
                masteryButton = (HighlightButton)lastCanvas.AddHighlightButton("Masteries", SCREEN_MANAGER.GameArt[191]
            , 3, 0, 45, 45, SwitchToMastery, new Rectangle(140, 0, 1, 1), new Rectangle(182, 45, 45, 45), new Rectangle(183, 0, 45, 45), new Color(197, 250, 255, 75), new Color(197, 250, 255, 55));
            }

            if (CONFIG.openMP)
            {
                rankButton = (HighlightButton)lastCanvas.AddHighlightButton("Rank", SCREEN_MANAGER.GameArt[191]
            , 3, 0, 45, 45, SwitchToRank, new Rectangle(140, 0, 1, 1), new Rectangle(232, 45, 45, 45), new Rectangle(183, 0, 45, 45), new Color(197, 250, 255, 75), new Color(197, 250, 255, 55));
            }

            if (CONFIG.openMP)
            {
                stationButton = (HighlightButton)lastCanvas.AddHighlightButton("Station", SCREEN_MANAGER.GameArt[191]
            , 3, 0, 45, 45, OpenStation, new Rectangle(140, 0, 1, 1), new Rectangle(281, 45, 45, 45), new Rectangle(183, 0, 45, 45), new Color(197, 250, 255, 75), new Color(197, 250, 255, 55));
            }

            //Tutorial button
            tutorialButton         = (HighlightButton)lastCanvas.AddHighlightButton("Tutorial", SCREEN_MANAGER.GameArt[191]
                    , 3, 0, 45, 45, ToggleTutorials, new Rectangle(140, 0, 1, 1), new Rectangle(329, 45, 45, 45), new Rectangle(183, 0, 45, 45), new Color(197, 250, 255, 75), new Color(197, 250, 255, 55));


            #region station
            // Index 2: the 652x388 station panel at (240, 95). CloseStation and OpenStation find
            // it by this index, so the number of elements added before it must stay at two.
            baseCanvas.Add(new Canvas("underlay", SCREEN_MANAGER.MenuArt[295], 240, 95, 0, 0, 652, 388, SortType.none, Color.White, new Rectangle(0, 0, 652, 388)));
            stationUnder = baseCanvas.Last();

            // The close button starts at x 621 and is 31 wide, so it ends exactly at the panel's
            // right edge, 652.
            var buttonTemp   = (BasicButton)stationUnder.AddButton("Close", SCREEN_MANAGER.MenuArt[296], 621, 0, 31, 26, CloseStation);
            buttonTemp.baseColor = Color.White;

            buttonTemp.highAlpha = 255;
            buttonTemp.lowAlpha  = 220;

            Color  gloombliss2 = new Color(127, 161, 164, 255);

            #region station
            // Each action card is a 187x55 canvas holding a full-size button plus two labels: a
            // title in the top 27 pixels and a status line at y 29 that Update rewrites for deploy
            // and teleport.
            deployCanvas             = stationUnder.AddCanvas("", SCREEN_MANAGER.white, 60, 32, 187, 55, SortType.none, CONFIG.transparentBlack);
            deployButton = (HighlightButton)deployCanvas.AddHighlightButton(null, SCREEN_MANAGER.MenuArt[295], 0, 0, 187, 55, UseDeploy, Rectangle.Empty, new Rectangle(0, 503, 187, 55), new Rectangle(0, 393, 187, 55), CONFIG.transparentBlack, CONFIG.transparentBlack);
            deployCanvas.AddLabel("Deploy station", SCREEN_MANAGER.FF12, 0, 0, bWidth, 27, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.left, 4);
            deployTimerLabel = (Label)deployCanvas.AddLabel("30m 00s", SCREEN_MANAGER.FF12, 0, 29, bWidth, 26, gloombliss2, VerticalAlignment.center, 0, HorizontalAlignment.left, 4);

            heartCanvas             = stationUnder.AddCanvas("", SCREEN_MANAGER.white, 460, 204, 187, 55, SortType.none, CONFIG.transparentBlack);
            heartButton = (HighlightButton)heartCanvas.AddHighlightButton(null, SCREEN_MANAGER.MenuArt[295], 0, 0, 187, 55, UseHearth, Rectangle.Empty, new Rectangle(0, 558, 187, 55), new Rectangle(0, 393, 187, 55), CONFIG.transparentBlack, CONFIG.transparentBlack);
            heartCanvas.AddLabel("Teleport to Station", SCREEN_MANAGER.FF12, 0, 0, bWidth, 27, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.left, 4);
            heartTimerLabel = (Label)heartCanvas.AddLabel("Ready", SCREEN_MANAGER.FF12, 0, 29, bWidth, 26, gloombliss2, VerticalAlignment.center, 0, HorizontalAlignment.left, 4);

            // heartCanvas is reassigned to the research card here, so after construction it refers
            // to this canvas and not to the teleport card.
            heartCanvas                   = stationUnder.AddCanvas("", SCREEN_MANAGER.white, 460, 110, 187, 55, SortType.none, CONFIG.transparentBlack);
            // Uses the same SwitchToResearch handler as the research button in the top row.
            ResearchButton                = (HighlightButton)heartCanvas.AddHighlightButton(null, SCREEN_MANAGER.MenuArt[295], 0, 0, 187, 55, SwitchToResearch, Rectangle.Empty, new Rectangle(0, 448, 187, 55), new Rectangle(0, 393, 187, 55), CONFIG.transparentBlack, CONFIG.transparentBlack);
            heartCanvas.AddLabel("Research Lab", SCREEN_MANAGER.FF12, 0, 0, bWidth, 27, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.left, 4);
            ResearchTimerLabel = (Label)heartCanvas.AddLabel("Stand by", SCREEN_MANAGER.FF12, 0, 29, bWidth, 26, gloombliss2, VerticalAlignment.center, 0, HorizontalAlignment.left, 4);

            #endregion
            // The station panel starts hidden.
            CloseStation(null);

            #endregion

            #region resources

            int width = 130;
            //Scroll Area
            baseCanvas.Add(new ScrollCanvas("Resource scroll", SCREEN_MANAGER.white, 0, 48, 0, 0, width, 230, SortType.vertical));

            // Index 3: the resource list just below the 45-pixel block, hidden until
            // ToggleResources shows it.
            resourceCanvas                              = (ScrollCanvas)baseCanvas.Last();
            resourceCanvas.baseColor                    = new Color(9, 12, 12, 120);
            resourceCanvas.setVisibilityFadeSelf(false);
            #endregion

            #region tutorial


            tutorialCanvasWidth = 240;
            //Scroll Area
            baseCanvas.Add(new ScrollCanvas("Tutorial scroll", SCREEN_MANAGER.white, 133, 48, 0, 0, tutorialCanvasWidth, 230, SortType.vertical));

            // Index 4: the tutorial list at x 133, beside the resource list, hidden until
            // ToggleTutorials shows it.
            tutorialCanvas                              = (ScrollCanvas)baseCanvas.Last();
            tutorialCanvas.baseColor                    = new Color(9, 12, 12, 120);
            tutorialCanvas.setVisibilityFadeSelf(false);

            #endregion





            // Resource entries are rebuilt on every change, whether or not the list is currently
            // shown.
            EVENTS.resourcesChanged += respondResourceChanged;
        }

        public void PlaceholderFunction(GuiElement sender) { }

        private void respondResourceChanged()
        {
            SetResources(CHARACTER_DATA.getAllResources());
        }

        /// <summary>
        /// Discards every entry and resets the scroll head. It then adds one 117-wide (130 - 13)
        /// row per resource type, with that type's default icon, tip and count. An empty dictionary
        /// leaves the list empty.
        /// </summary>
        public void SetResources(Dictionary<InventoryItemType, int> available)
        {
            resourceCanvas.elementList.Clear();
            resourceCanvas.headPosition = 0;
            int width = 130;
            foreach (var item in available)
            {
                ResourceLogisticEntry resourceEntry = (ResourceLogisticEntry)resourceCanvas.AddResourceEntry("entry", SCREEN_MANAGER.white, 0, 1, width - 13, 30);
                resourceEntry.SetupEntry(ITEMBAG.defaultIcons[item.Key], ITEMBAG.defaultTip[item.Key].tip, item.Value, item.Key);
            }
        }

        public void ToggleTutorials(GuiElement sender)
        {
            tutorialCanvas.setVisibilityFadeSelf(!tutorialCanvas.isVisible);
        }

        /// <summary>
        /// The contents are refreshed only when isVisible reads true after the flip, so opening the
        /// list shows current counts and closing it does no work.
        /// </summary>
        public void ToggleResources(GuiElement sender)
        {
            resourceCanvas.setVisibilityFadeSelf(!resourceCanvas.isVisible);
            if (resourceCanvas.isVisible)
            {
                SetResources(CHARACTER_DATA.getAllResources());
            }
        }

        /// <summary>
        /// Relies on the station panel being baseCanvas index 2. sender is ignored, which lets
        /// construction call this with null.
        /// </summary>
        public void CloseStation(GuiElement sender)
        {
            baseCanvas.ElementAt(2).setVisibilityFadeSelf(false);
        }

        /// <summary>
        /// Flips the station panel's visibility, again found at baseCanvas index 2.
        /// </summary>
        public void OpenStation(GuiElement sender)
        {
            if (baseCanvas.ElementAt(2).isVisible)
            {
                baseCanvas.ElementAt(2).setVisibilityFadeSelf(false);
            }
            else
            {
                baseCanvas.ElementAt(2).setVisibilityFadeSelf(true);
            }
        }

        /// <summary>
        /// Clears the button highlight before pushing the research screen. Both the top-row button
        /// and the station's Research Lab card call this.
        /// </summary>
        private void SwitchToResearch(object sender)
        {
            researchButton.highligted = false;
            SCREEN_MANAGER.push_screen("research");
        }

        private void SwitchToMastery(object sender)
        {
            masteryButton.highligted = false;
            SCREEN_MANAGER.push_screen("mastery");
        }

        private void SwitchToRank(object sender)
        {
            rankButton.highligted = false;
            SCREEN_MANAGER.push_screen("rank");
        }

        /// <summary>
        /// Sets the flag that SwitchToMastery clears when the mastery screen is opened.
        /// </summary>
        public void HighLightMastery()
        {
            masteryButton.highligted = true;
        }

        /// <summary>
        /// For each category, appends a header row and a vertical inner canvas of tutorial buttons;
        /// the header's 24x24 toggle shows or hides that inner canvas. The label gets 227 - 24 =
        /// 203 pixels, so label and toggle together fill the row. Calling this again appends more
        /// rows without clearing earlier ones.
        /// </summary>
        public void LoadTutorials(Dictionary<string, List<TutorialTemplate>> categories)
        {
            int buttonHeight = 24;

            int width = 80;

            int total     = tutorialCanvasWidth - 13;
            Texture2D art = SCREEN_MANAGER.GameArt[147];

            Rectangle r1 = new Rectangle(25, 0, 24, 24);
            Rectangle r2 = new Rectangle(51, 0, 24, 24);
            Rectangle r3 = new Rectangle(77, 0, 24, 24);

            foreach (var item1 in categories)
            {
                GuiElement Category = tutorialCanvas.AddCanvas("Category canvas", art, 0, 0, tutorialCanvasWidth - 13, buttonHeight, SortType.horizontal, Color.White);

                Category.AddLabel(item1.Key, SCREEN_MANAGER.FF14, 0, 0, total - buttonHeight, buttonHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.left, 4);

                Canvas innerCanvas = (Canvas)tutorialCanvas.AddCanvas("Category inner canvas", SCREEN_MANAGER.white, 0, 0, tutorialCanvasWidth - 13, 80, SortType.vertical);

                Category.AddAdvancedButton("Unroll widget", SCREEN_MANAGER.GameArt[146], r1, r2, r3, 0, 0, buttonHeight, buttonHeight, innerCanvas.ToggleVisibility, true);

                foreach (var item in item1.Value)
                {
                    innerCanvas.AddButton(item.name, SCREEN_MANAGER.white, 0, 1, tutorialCanvasWidth - 13, 20, item.LoadToScreen, SCREEN_MANAGER.FF12, Color.White);
                }

                // Lays out the inner canvas again once all its buttons have been added.
                innerCanvas.reposition(true);
            }
        }

        /// <summary>
        /// The value becomes the research button's progress phase.
        /// </summary>
        public void UpdateResearch(float percentage)
        {
            researchButton.progressPhase = percentage;
        }

        /// <summary>
        /// Shows the credits text. capLabel is set to the fixed text Resources.
        /// </summary>
        public void SetResources(string credits, string capacity)
        {
            creditLabel.setText(credits);
            capLabel.setText("Resources");
        }

        /// <summary>
        /// Acts only when the session's runtime type is exactly BattleSessionSC; a subclass or any
        /// other session type does nothing.
        /// </summary>
        private void UseHearth(GuiElement sender)
        {
            if(PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
            {
                ((PLAYER.currentSession as BattleSessionSC)).goHome();
            }
           
        }

        private void UseDeploy(GuiElement sender)
        {
            if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
            {
                ((PLAYER.currentSession as BattleSessionSC)).deployPOS();
            }
        }

        public void Update(float elapsed, MouseAction clickState, Rectangle mousePos)
        {
            if(PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
            {
                BattleSessionSC session = PLAYER.currentSession as BattleSessionSC;
               

                if (session.hearthCD > 0)
                {
                    // Shows two-digit minutes and seconds. For 125 seconds, (int)(125 / 60) % 60 =
                    // 2 and 125 % 60 = 5, giving 02:05. Minutes wrap at 60, so 3725 also shows
                    // 02:05. Zero or less shows Ready.
                    heartTimerLabel.setText(String.Format("{0:00}:{1:00}", (int)(session.hearthCD / 60) % 60, (int)(session.hearthCD % 60)));
                }
                else
                {
                    heartTimerLabel.setText("Ready");
                }
                if (session.deployCD > 0)
                {
                    deployTimerLabel.setText(String.Format("{0:00}:{1:00}", (int)(session.deployCD / 60) % 60, (int)(session.deployCD % 60)));
                }
                else
                {
                    deployTimerLabel.setText("Ready");
                }
                glory = session.glory;
            }

            if(oldGlory != glory)
            {
                // RankScreen is told about glory only when it differs from the recorded value.
                RankScreen.UpdateGlory(glory);
            }

            if(rankButton != null)
            {
                oldGlory = glory;
                // The rank button's fill follows RankScreen.rankPhase, recomputed after any glory
                // update above.
                rankButton.progressPhase = RankScreen.rankPhase;
            }
             

            foreach (var item in baseCanvas)
            {
                // Mouse input reaches elements only while the game window is active, but every
                // element still updates each frame.
                if (Game1.instance.IsActive)
                {
                    item.mouseCheck(mousePos, clickState);
                }
                item.update(elapsed, mousePos, clickState);
            }
        }

        public void Draw(SpriteBatch batch)
        {
            // Draws in list order, so the station panel is covered by the resource and tutorial
            // scrolls where they overlap.
            foreach (var item in baseCanvas)
            {
                item.Draw(batch);
            }
        }
    }
}
