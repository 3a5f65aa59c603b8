/*
 * Shows the player's faction rank as an overlay. Static tables map each rank index to a name, a
 * reward and a glory threshold, and UpdateGlory turns a glory total into a whole rank plus a
 * fraction of progress toward the next rank. RankInit must run before UpdateGlory, because
 * UpdateGlory reads the threshold table that RankInit builds. Init picks a faction mode from the
 * player's avatar and rebuilds the GUI only when that mode changed since the last opening, then
 * calls UpdateGlory so the static labels show current values. Each Update copies the static
 * progress figures into the progress bar, passes mouse input to the GUI and keeps the world and
 * session running underneath; Escape or Close pops back to ship navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
    public class RankScreen : Screen
    {
        int screenWidth;
        int screenHeight;
        Rectangle scaleBar;
        Texture2D shipPreview;
        Rectangle previewRegion;
        ResearchEntry selectedEntry;
        

        List<GuiElement> baseCanvas;
            

        KeyboardState oldState;
        MouseState oldMouse;
        Vector2 mouseOrigin;
        Vector2 mousePosVec;
        Rectangle mouseSource;

        int bodyWidth;

        MouseState currentMouse;
        MouseState lastMouse;

        int scrollWheelOld;
        int scrollWheelNew;

        /// <summary>
        /// Whole rank index set by UpdateGlory, clamped to 0 through the last key of factionAranks,
        /// which is 7.
        /// </summary>
        public static ushort currentRank = 0;
        /// <summary>
        /// Init sets this before its UpdateGlory call; UpdateGlory writes "none" into the next-rank
        /// labels only once it is true.
        /// </summary>
        public static bool inicialized = false;
        /// <summary>
        /// Fraction of the way from the current rank's threshold to the next one; it is 0 at the
        /// top rank.
        /// </summary>
        public static float rankPhase = 0f;

        /// <summary>
        /// Rank plus rankPhase once UpdateGlory finishes, for example 2.5; Update hands it to the
        /// progress bar as the bar's current value.
        /// </summary>
        private static double overallRank;
        /// <summary>
        /// Glory earned past the current rank's threshold. At the top rank this field and
        /// rankGloryReq both hold the excess over the top threshold.
        /// </summary>
        private static ulong currentRankGlory;
        /// <summary>
        /// Glory between the current rank's threshold and the next rank's threshold.
        /// </summary>
        private static ulong rankGloryReq;
        /// <summary>
        /// Threshold of rank 1; with the default exponent of 2, each later rank doubles it.
        /// UpdateGlory's logarithm uses these same two values, so changing them after SetupRanks
        /// puts the stored thresholds and the logarithm out of step.
        /// </summary>
        public static float gloryLevelBase = 512;
        public static float gloryBaseExponent = 2f;
        /// <summary>
        /// Rank tables keyed 0 to 7, built by SetupRanks. Every threshold that UpdateGlory uses
        /// comes from factionAranks through GetRankGlory, whichever faction is shown.
        /// </summary>
        private static Dictionary<UInt16, RankDetail> factionAranks;
        private static Dictionary<UInt16, RankDetail> factionBranks;
        /// <summary>
        /// Table whose names and rewards fill the labels. RankInit points it at factionAranks and
        /// Init switches it by faction; the neutral case leaves it unchanged.
        /// </summary>
        private static Dictionary<UInt16, RankDetail> factionRanks;
        /// <summary>
        /// Static so that the static UpdateGlory can write to these elements; only CreateElemenets
        /// assigns them.
        /// </summary>
        static GloryProgressBar progressBar;
        static Label nextRankLabel;

        GuiElement headerCanvas;

        static Label rankLabel;
        static Label rewardLabel;

        static ulong currentGlory;

        Color textColor;
        String factionName;

        GuiElement bodyCanvas;
        int bodyHeight = 260;

        /// <summary>
        /// unincialized is only the starting value of prevFactionMode, so the first Init always
        /// builds the GUI.
        /// </summary>
        private enum FactionMode { reds, blues, neutrals, unincialized };
        FactionMode factionMode;
        private FactionMode prevFactionMode = FactionMode.unincialized;

        GuiElement closeCanvas;

        public struct RankDetail
        {
            public string name;
            public string reward;
            public ulong glory;
            public RankDetail(string n, string r, ulong g) { name = n; reward = r; glory = g; }
        }
        /// <summary>
        /// Threshold for a rank: 0 for rank 0, otherwise gloryLevelBase times gloryBaseExponent to
        /// the power rank - 1. With the defaults, rank 1 needs 512, rank 3 needs 2048 and rank 7
        /// needs 32768; the cast to ulong drops any fraction.
        /// </summary>
        public static ulong AssignRankGlory(int rank)
        {
            if (rank != 0) return (ulong)(gloryLevelBase * Math.Pow(gloryBaseExponent, rank - 1));
            return 0;
        }
        /// <summary>
        /// Builds both tables and sets the display table to the first faction's table. Call this
        /// before UpdateGlory, which dereferences factionAranks and indexes factionRanks.
        /// </summary>
        public static void RankInit() {
            SetupRanks();
            RankScreen.factionRanks = RankScreen.factionAranks;
        }
        /// <summary>
        /// Each Add passes the table's count taken before the add, so key k of factionAranks gets
        /// AssignRankGlory(k). Running this again replaces both dictionaries.
        /// </summary>
        public static void SetupRanks() {
            factionAranks = new Dictionary<UInt16, RankDetail>();
            factionAranks.Add(0, new RankDetail("Initiate", "", RankScreen.AssignRankGlory(factionAranks.Count())));
            factionAranks.Add(1, new RankDetail("Apprentice", "", RankScreen.AssignRankGlory(factionAranks.Count())));
            factionAranks.Add(2, new RankDetail("Accolyte", "", RankScreen.AssignRankGlory(factionAranks.Count())));
            factionAranks.Add(3, new RankDetail("Adept", "", RankScreen.AssignRankGlory(factionAranks.Count())));
            factionAranks.Add(4, new RankDetail("Guide", "", RankScreen.AssignRankGlory(factionAranks.Count())));
            factionAranks.Add(5, new RankDetail("Paragon", "", RankScreen.AssignRankGlory(factionAranks.Count())));
            factionAranks.Add(6, new RankDetail("Hero", "", RankScreen.AssignRankGlory(factionAranks.Count())));
            factionAranks.Add(7, new RankDetail("Harbinger", "", RankScreen.AssignRankGlory(factionAranks.Count())));

            factionBranks = new Dictionary<UInt16, RankDetail>();
            factionBranks.Add(0, new RankDetail("Intern", "", RankScreen.AssignRankGlory(factionAranks.Count())));
            factionBranks.Add(1, new RankDetail("Associate", "", RankScreen.AssignRankGlory(factionAranks.Count())));
            factionBranks.Add(2, new RankDetail("Executive", "", RankScreen.AssignRankGlory(factionAranks.Count())));
            factionBranks.Add(3, new RankDetail("Administrator", "", RankScreen.AssignRankGlory(factionAranks.Count())));
            factionBranks.Add(4, new RankDetail("Lieutenant", "", RankScreen.AssignRankGlory(factionAranks.Count())));
            factionBranks.Add(5, new RankDetail("Commander", "", RankScreen.AssignRankGlory(factionAranks.Count())));
            factionBranks.Add(6, new RankDetail("Captain", "", RankScreen.AssignRankGlory(factionAranks.Count())));
            factionBranks.Add(7, new RankDetail("Major", "", RankScreen.AssignRankGlory(factionAranks.Count())));
        }

        /// <summary>
        /// Sets the 24 by 27 source rectangle of the cursor sprite and the 4,4 hotspot offset that
        /// Draw uses, and marks the screen as an overlay.
        /// </summary>
        public RankScreen(GraphicsDevice device, String name) : base(device, name) 
        {
            this.mouseOrigin = new Vector2(4, 4);
            this.mouseSource = new Rectangle(0, 0, 24, 27);
            this.isOverlay = true;

        }

        public override bool Init()
        {
            // Hides the system cursor when the software cursor is in use; Shutdown sets visibility
            // back from the same config flag.
            if (!CONFIG.hardwareCursor) SCREEN_MANAGER.game.IsMouseVisible = false;
            //set up faction detaul visual info
            if (PLAYER.avatar != null)
            {
                // Compares the avatar's faction with enum values cast to ulong. Any other faction,
                // or no avatar, gets the neutral colour and name and leaves factionRanks as it
                // was.
                switch (PLAYER.avatar.faction)
                {
      
                    case (ulong)Faction.enardsOfKort:
                        factionRanks = factionAranks;
                        this.factionMode = FactionMode.reds;
                        this.textColor = new Color(255, 062, 062, 255);
                        this.factionName = "Immortal Legion";
                        break;
                    case (ulong)Faction.ripley:
                        factionRanks = factionBranks;
                        this.factionMode = FactionMode.blues;
                        this.textColor = new Color(000, 174, 255, 255);
                        this.factionName = "Vindicated Alliance";
                        break;
                    default:
                        this.factionMode = FactionMode.neutrals;
                        this.textColor = new Color(255, 171, 062, 255);
                        this.factionName = "Independent";
                        break;
                }
            }
            else
            {
                this.factionMode = FactionMode.neutrals;
                this.textColor = new Color(255, 171, 062, 255);
                this.factionName = "Independent";
            }



            this.scaleBar = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[76].Height);

            PLAYER.goInside = false;

            if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
            {
                var credits = ((BattleSessionSC)PLAYER.currentSession).credits;
            }
            else
            {
                var credits = CHARACTER_DATA.credits;
            }

            // The list is kept across openings, so the built elements are reused while the faction
            // mode stays the same.
            if (baseCanvas == null) baseCanvas = new List<GuiElement>();
            
            scrollWheelOld = scrollWheelNew;

            PLAYER.unfocus = true;

            // Rebuilds only when the faction differs from the previous opening. Clearing first
            // drops the old elements so that two layouts never stack.
            if (this.prevFactionMode != this.factionMode)
            {
                this.baseCanvas.Clear();
                switch (this.factionMode)
                {
                    case FactionMode.reds:
                        CreateElemenets();
                        break;
                    case FactionMode.blues:
                        CreateElemenets();
                        break;
                    default:
                        CreateElemenetsNeut();
                        break;
                }
            }
            this.prevFactionMode = this.factionMode;

            // Must be set before UpdateGlory so the top-rank branch can write its "none" labels;
            // UpdateGlory then refreshes every label from the stored glory total.
            inicialized = true;
            UpdateGlory(currentGlory);

            // Places the elements for the current viewport size, which may have changed while the
            // screen was closed.
            resize();

            return base.Init();
        }

        /// <summary>
        /// Builds the faction layout, centred on a 1020-pixel width: a progress bar, a header with
        /// rank and faction name, a body with next-rank and reward rows beside a text box, and a
        /// close button. It assigns the static progressBar and the labels that UpdateGlory writes
        /// to, and its positions must match those in resize.
        /// </summary>
        private void CreateElemenets() {
            //Setup the structure of the screen
            this.bodyWidth = 1020;
            this.screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            this.screenHeight = SCREEN_MANAGER.Device.Viewport.Height;
            int leftDetailsWidth = 370;

            //progress bar
            Color progressColor = new Color(197, 250, 255);
            // The maximum value is the last rank index, 7, so overallRank maps straight onto the
            // bar. For a 1920-wide viewport, x is 960 - 510 = 450.
            baseCanvas.Add(new GloryProgressBar("Progress bar", SCREEN_MANAGER.GameArt[143], screenWidth / 2 - bodyWidth / 2, screenHeight / 3, 0, 0, bodyWidth, 38, SCREEN_MANAGER.FF14, factionRanks.Count() - 1, progressColor, null));
            // Each element is read back with Last right after Add so a reference to it is kept.
            progressBar = (GloryProgressBar)baseCanvas.Last();
            //headder           
            Color labelColor = new Color(186, 186, 186, 255);
            Color rankColor = new Color(233, 233, 233, 255);
            baseCanvas.Add(new Canvas("Header", SCREEN_MANAGER.white, screenWidth / 2 - bodyWidth / 2, screenHeight / 3 - 92, 0, 0, bodyWidth, 30, SortType.vertical));
            this.headerCanvas = baseCanvas.Last();
            // UpdateGlory, called at the end of Init, replaces this text with the current rank's
            // name; it does the same for the next-rank and reward labels below.
            rankLabel = (Label)headerCanvas.AddLabel("Accolyte", SCREEN_MANAGER.FF20, 0, 0, bodyWidth, 32, rankColor, VerticalAlignment.center, 0, HorizontalAlignment.center, 0);
            headerCanvas.AddLabel(this.factionName, SCREEN_MANAGER.FF20, 0, 0, bodyWidth, 40, this.textColor, VerticalAlignment.center, 0, HorizontalAlignment.center, 0);

            //body
            int rightDetailsWidth = 380;
            this.baseCanvas.Add(new Canvas("Body", SCREEN_MANAGER.white, screenWidth / 2 - bodyWidth / 2, screenHeight / 3 + 52 + 24, 0, 0, bodyWidth, bodyHeight, SortType.horizontal, CONFIG.transparentBlack));
            bodyCanvas = baseCanvas.Last();
            int itemHeight = 32;
            // The left column is 378 wide (rightDetailsWidth - 2) and holds 370-wide rows; the
            // right column takes the remaining 640 of the body width.
            GuiElement leftDetails = bodyCanvas.AddCanvas("Left details", SCREEN_MANAGER.white, 0, 0, rightDetailsWidth - 2, 200, SortType.vertical, new Color(0, 0, 0, 75));
            GuiElement rankPanel = leftDetails.AddCanvas("Rank Canvas", SCREEN_MANAGER.white, 2, 0, leftDetailsWidth, itemHeight, SortType.horizontal, CONFIG.transparentBlack);
            rankPanel.AddLabel("Next Rank:", SCREEN_MANAGER.FF16, 0, 0, leftDetailsWidth / 2, itemHeight, labelColor, VerticalAlignment.center, 0, HorizontalAlignment.left, 0);
            nextRankLabel = (Label)rankPanel.AddLabel("Commander", SCREEN_MANAGER.FF20, 0, 0, leftDetailsWidth / 2, itemHeight, this.textColor, VerticalAlignment.center, 0, HorizontalAlignment.right, 0);
            GuiElement rewardPanel = leftDetails.AddCanvas("Reward Canvas", SCREEN_MANAGER.white, 2, 0, leftDetailsWidth, itemHeight, SortType.horizontal, CONFIG.transparentBlack);
            rewardPanel.AddLabel("Next Reward:", SCREEN_MANAGER.FF16, 0, 0, leftDetailsWidth / 2, itemHeight, labelColor, VerticalAlignment.center, 0, HorizontalAlignment.left, 0);
            rewardLabel = (Label)rewardPanel.AddLabel("Tunning kit", SCREEN_MANAGER.FF16, 0, 0, leftDetailsWidth / 2, itemHeight, rankColor, VerticalAlignment.center, 0, HorizontalAlignment.right, 0);
            GuiElement rightDetails = bodyCanvas.AddCanvas("Right details", SCREEN_MANAGER.white, 2, 0, bodyWidth - rightDetailsWidth, 200, SortType.vertical, new Color(0, 0, 0, 65));
            String rankDetailText = "Ut tempus purus at lorem. Pellentesque sapien. Phasellus et lorem id felis nonummy placerat. Integer rutrum, orci vestibulum ullamcorper ultricies, lacus quam ultricies odio, vitae placerat pede sem sit amet enim. Nullam lectus justo, vulputate eget mollis sed, tempor sed magna. Nullam faucibus mi quis velit. Aenean vel massa quis mauris vehicula lacinia. Aliquam erat volutpat. Etiam commodo dui eget wisi. Donec ipsum massa, ullamcorper in, auctor et, scelerisque sed, est. ";
            rightDetails.AddTextBox(rankDetailText, SCREEN_MANAGER.FF12reg, 0, 0, bodyWidth - rightDetailsWidth, 200, new Color(131,142,143,255), VerticalAlignment.top, 0, 0.2f, 5f, 0.2f);


            //Close button on body right bottom corner
            baseCanvas.Add(new Canvas("Close Canvas", SCREEN_MANAGER.white, screenWidth / 2 + bodyWidth / 2 - 80, screenHeight / 2 + bodyHeight / 2, 0, 0, 80, 40, SortType.vertical, new Color(0, 0, 0, 0)));
            // The button sits at the body's right edge, at x = centre + 510 - 80, with y = half
            // the screen height + half the body height. At 1920 by 1080 that is 1390, 670, and
            // resize repeats the same formula.
            closeCanvas = baseCanvas.Last();
            // Close calls GoInsideAction, which pops back in the same way Escape does in Update.
            baseCanvas.Last().AddButton("Close", SCREEN_MANAGER.white, 0, 0, 80, 40, new BasicButton.ClickEvent(GoInsideAction), SCREEN_MANAGER.FF16, CONFIG.textBrightColor);

            //setup thresholds in milestone
            SetupThresholds();
        }

        /// <summary>
        /// Neutral layout: a header with only the faction name, a full-width text body and the
        /// close button. It does not assign progressBar, rankLabel, nextRankLabel or rewardLabel.
        /// </summary>
        private void CreateElemenetsNeut() {
            //Setup the structure of the screen
            this.bodyWidth = 1020;
            this.screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            this.screenHeight = SCREEN_MANAGER.Device.Viewport.Height;

            //progress bar
            Color progressColor = new Color(197, 250, 255);
            //headder           
            Color labelColor = new Color(186, 186, 186, 255);
            Color rankColor = new Color(233, 233, 233, 255);
            baseCanvas.Add(new Canvas("Header", SCREEN_MANAGER.white, screenWidth / 2 - bodyWidth / 2, screenHeight / 3 - 92, 0, 0, bodyWidth, 30, SortType.vertical));
            this.headerCanvas = baseCanvas.Last();
            headerCanvas.AddLabel(this.factionName, SCREEN_MANAGER.FF20, 0, 0, bodyWidth, 40, this.textColor, VerticalAlignment.center, 0, HorizontalAlignment.center, 0);

            //body
            this.baseCanvas.Add(new Canvas("Body", SCREEN_MANAGER.white, screenWidth / 2 - bodyWidth / 2, screenHeight / 3 + 52 + 24, 0, 0, bodyWidth, bodyHeight, SortType.horizontal, CONFIG.transparentBlack));
            bodyCanvas = baseCanvas.Last();
            GuiElement rightDetails = bodyCanvas.AddCanvas("Right details", SCREEN_MANAGER.white, 2, 0, bodyWidth, 200, SortType.vertical, new Color(0, 0, 0, 65));
            String rankDetailText = "Ut tempus purus at lorem. Pellentesque sapien. Phasellus et lorem id felis nonummy placerat. Integer rutrum, orci vestibulum ullamcorper ultricies, lacus quam ultricies odio, vitae placerat pede sem sit amet enim. Nullam lectus justo, vulputate eget mollis sed, tempor sed magna. Nullam faucibus mi quis velit. Aenean vel massa quis mauris vehicula lacinia. Aliquam erat volutpat. Etiam commodo dui eget wisi. Donec ipsum massa, ullamcorper in, auctor et, scelerisque sed, est. ";
            rightDetails.AddTextBox(rankDetailText, SCREEN_MANAGER.FF12reg, 0, 0, bodyWidth, 200, new Color(131, 142, 143, 255), VerticalAlignment.top, 0, 0.2f, 5f, 0.2f);


            //Close button on body right bottom corner
            baseCanvas.Add(new Canvas("Close Canvas", SCREEN_MANAGER.white, screenWidth / 2 + bodyWidth / 2 - 80, screenHeight / 2 + bodyHeight / 2, 0, 0, 80, 40, SortType.vertical, new Color(0, 0, 0, 0)));
            closeCanvas = baseCanvas.Last();
            baseCanvas.Last().AddButton("Close", SCREEN_MANAGER.white, 0, 0, 80, 40, new BasicButton.ClickEvent(GoInsideAction), SCREEN_MANAGER.FF16, CONFIG.textBrightColor);

        }

        /// <summary>
        /// Adds a milestone at each rank key, labelled with that rank's name from the current
        /// faction table.
        /// </summary>
        void SetupThresholds()
        {
            foreach (var kvp in factionRanks)
            {
                progressBar.addMilesStone(kvp.Key, kvp.Value.name, SCREEN_MANAGER.FF12);
            }
        }

        void placeholderF(Object sender)
        {

        }
        
        /// <summary>
        /// Recomputes the creation-time positions from the current viewport; the null checks cover
        /// elements the chosen layout never built. At 1920 by 1080 the left edge is 450, the bar is
        /// at y 360, the header at 268 and the body at 436.
        /// </summary>
        public override void resize()
        {
            this.screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            this.screenHeight = SCREEN_MANAGER.Device.Viewport.Height;

            if (progressBar != null) progressBar.reposition(screenWidth / 2 - this.bodyWidth / 2, screenHeight / 3);
            if (headerCanvas != null) headerCanvas.reposition(screenWidth / 2 - this.bodyWidth / 2, screenHeight / 3 - 92);
            if (bodyCanvas != null) bodyCanvas.reposition(screenWidth / 2 - this.bodyWidth / 2, screenHeight / 3 + 52 + 24);
            if (closeCanvas != null) closeCanvas.reposition(screenWidth / 2 + bodyWidth / 2 - 80, screenHeight / 2 + bodyHeight / 2);

        }

        /// <summary>
        /// Sets cursor visibility back from the config flag, unpauses the session, clears the
        /// PLAYER.unfocus flag that Init set, and removes updateProgress from the research event.
        /// </summary>
        public override void Shutdown()
        {
            if (CONFIG.hardwareCursor) SCREEN_MANAGER.game.IsMouseVisible = true;
            else
                SCREEN_MANAGER.game.IsMouseVisible = false;

            PLAYER.currentSession.unpause();

            PLAYER.unfocus = false;

            
            EVENTS.researchItemCompleted -= updateProgress;


            base.Shutdown();
        }

        public void updateProgress(ResearchProgress item)
        {

        }



        /// <summary>
        /// Runs once per frame: it samples input, keeps the world and session running, turns button
        /// edges into one MouseAction for every GUI element, handles Escape, then copies the static
        /// rank figures into the progress bar.
        /// </summary>
        public override void Update(float elapsed)
        {
            Rectangle mousePos = new Rectangle(0, 0, 1, 1);

            KeyboardState state = Keyboard.GetState();

            this.currentMouse = Mouse.GetState();

            this.mousePosVec.X = mousePos.X = currentMouse.X;
            this.mousePosVec.Y = mousePos.Y = currentMouse.Y;

            // The world and session keep updating while this overlay is open; both are skipped
            // only when there is no session.
            if (PLAYER.currentSession != null)
            {
                PLAYER.currentWorld.update(elapsed);
                PLAYER.currentSession.update(elapsed);
            }

            this.scrollWheelNew = currentMouse.ScrollWheelValue;

            // Later checks overwrite earlier ones, so precedence runs leftRelease, leftClick,
            // leftDrag, rightDrag, rightClick, shiftLeftClick. For example, releasing left while
            // right is held gives rightDrag unless Shift is down. A left press on its first frame
            // stays none if the right button is idle.
            MouseAction mouseAction = MouseAction.none;
            if (currentMouse.LeftButton == ButtonState.Released) mouseAction = MouseAction.leftRelease;
            if (currentMouse.LeftButton == ButtonState.Released && lastMouse.LeftButton == ButtonState.Pressed) mouseAction = MouseAction.leftClick;
            if (currentMouse.LeftButton == ButtonState.Pressed && lastMouse.LeftButton == ButtonState.Pressed) mouseAction = MouseAction.leftDrag;
            if (currentMouse.RightButton == ButtonState.Pressed && lastMouse.RightButton == ButtonState.Pressed) mouseAction = MouseAction.rightDrag;
            if (currentMouse.RightButton == ButtonState.Released && lastMouse.RightButton == ButtonState.Pressed) mouseAction = MouseAction.rightClick;
            if (currentMouse.LeftButton == ButtonState.Released && lastMouse.LeftButton == ButtonState.Pressed)
            {
                if (Keyboard.GetState().IsKeyDown(Keys.LeftShift)) mouseAction = MouseAction.shiftLeftClick;
            }

            if (baseCanvas != null)
            {
                foreach (GuiElement elem in baseCanvas)
                {
                    // Hover and click checks run only while the game window is active, but element
                    // updates run every frame.
                    if (Game1.instance.IsActive) elem.mouseCheck(mousePos, mouseAction);
                    elem.update(elapsed, mousePos, mouseAction);
                }
            }

            // Acts on the frame Escape is released, so holding the key pops only once.
            if (oldState.IsKeyDown(Keys.Escape) && !state.IsKeyDown(Keys.Escape))
            {
                SCREEN_MANAGER.pop_screen("Ship Navigation");
            }

            // Copies the values UpdateGlory computed and recomputes nothing, so the bar changes
            // only after UpdateGlory is called again.
            if (progressBar != null)
            {
                progressBar.currentRankGlory = currentRankGlory;
                progressBar.nextRankGlory = rankGloryReq;
                progressBar.currentValue = (float)overallRank;
            }



            // Stored last so the next frame can detect press and release edges.
            this.lastMouse = currentMouse;
            this.oldState = state;
            scrollWheelOld = scrollWheelNew;
        }

        /// <summary>
        /// Close button handler; it calls pop_screen with "Ship Navigation", just as Escape does.
        /// </summary>
        public void GoInsideAction(GuiElement sender)
        {
            SCREEN_MANAGER.pop_screen("Ship Navigation");
        }

        /// <summary>
        /// Passes the LOOTBAG entry for the research id to TILEBAG.getModule, only when the
        /// research exists and LOOTBAG has that id; the return value is not kept.
        /// </summary>
        private void SelectEntry(ResearchEntry inp)
        {
            if(inp.research != null &&  LOOTBAG.modules.ContainsKey(inp.research.id))
            {
                TILEBAG.getModule(LOOTBAG.modules[inp.research.id]);
            }            
        }

       
        /// <summary>
        /// Stores the glory total, finds the rank from its logarithm in gloryBaseExponent, then
        /// measures linear progress between that rank's threshold and the next. With the defaults,
        /// log2(512) = 9, so overallRank starts as log2(glory) - 8. Glory 1536 gives 2.585, so rank
        /// 2; thresholds 1024 and 2048 then give currentRankGlory 512, rankGloryReq 1024 and
        /// rankPhase 0.5, and overallRank ends as 2.5.
        /// </summary>
        public static void UpdateGlory(ulong glory) {
            currentGlory = glory;
            double baseAlt = gloryLevelBase;
            baseAlt = Math.Log(baseAlt, gloryBaseExponent);
            overallRank = Math.Log(currentGlory, gloryBaseExponent) - (baseAlt - 1);
            // Clamped to 0 through 7. Glory 0 gives a logarithm of negative infinity, which Max
            // turns into rank 0, and any glory below 512 also lands in rank 0.
            RankScreen.currentRank = (UInt16)Math.Min(factionAranks.Count - 1, Math.Floor(Math.Max(0, overallRank)));
            // Names come from the faction's table, while thresholds and the rank count come from
            // factionAranks.
            if(rankLabel != null)
            rankLabel.setText(factionRanks[RankScreen.currentRank].name);

            //next rank glory &
            //current rank glory

            //has rank
            if (currentRank + 1 < factionAranks.Count)
            {
                // Rank 0's threshold is 0, so glory 300 gives currentRankGlory 300, rankGloryReq
                // 512 and rankPhase about 0.59.
                currentRankGlory = currentGlory - GetRankGlory(RankScreen.currentRank);
                rankGloryReq = GetRankGlory((UInt16)(currentRank + 1)) - GetRankGlory(RankScreen.currentRank);
                RankScreen.rankPhase = (float)(currentRankGlory / (double)rankGloryReq);
                if (nextRankLabel != null)
                {
                    nextRankLabel.setText(factionRanks[(UInt16)(currentRank + 1)].name);
                    rewardLabel.setText(factionRanks[(UInt16)(currentRank + 1)].reward);
                }
            }
            else//no rank
            {
                // At the top rank the required glory equals the excess, so the bar's current and
                // next values match, and rankPhase 0 leaves overallRank at exactly 7.
                currentRankGlory = currentGlory - GetRankGlory(RankScreen.currentRank);
                rankGloryReq = currentRankGlory;
                RankScreen.rankPhase = 0f;
                if ((inicialized) && nextRankLabel != null)
                {
                    nextRankLabel.setText("none");
                    rewardLabel.setText("none");
                }
            }
            // Replaces the logarithmic value with rank plus a linear fraction, which Update hands
            // to the progress bar.
            overallRank = currentRank + rankPhase;
        }

        /// <summary>
        /// Always reads thresholds from factionAranks and throws for a key outside 0 to 7.
        /// </summary>
        private static ulong GetRankGlory(UInt16 rank) { return RankScreen.factionAranks[rank].glory; }

        /// <summary>
        /// Draws the faction's background art centred on the viewport (nothing for neutrals), then
        /// every element of baseCanvas, then the software cursor, all in one BackToFront batch.
        /// </summary>
        public override void Draw(GameTime gameTime, SpriteBatch batch)
        {
            batch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise);
            switch (factionMode)
            {
                    
                case FactionMode.reds:
                    batch.Draw(SCREEN_MANAGER.GameArt[193],
                         new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2 - SCREEN_MANAGER.GameArt[193].Width / 2, 
                             SCREEN_MANAGER.Device.Viewport.Height/2 - SCREEN_MANAGER.GameArt[193].Height/2),
                            Color.White);
                    break;
                case FactionMode.blues:
                    batch.Draw(SCREEN_MANAGER.GameArt[192],
                         new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2 - SCREEN_MANAGER.GameArt[192].Width / 2,
                             SCREEN_MANAGER.Device.Viewport.Height / 2 - SCREEN_MANAGER.GameArt[192].Height / 2),
                            Color.White);
                    break;
            }

            foreach (GuiElement gui in baseCanvas)
            {
                ((Canvas)gui).Draw(batch);
            }

            // Offsetting by mouseOrigin puts the sprite's 4,4 point under the mouse position
            // recorded in Update.
            if (!CONFIG.hardwareCursor)batch.Draw(SCREEN_MANAGER.AnimSheets[14], mousePosVec - mouseOrigin, mouseSource, Color.White);

            batch.End();              
            
            base.Draw(gameTime, batch);
        }

    }
}
