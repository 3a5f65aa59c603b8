/*
 * Runs the game's main menu screen. It lays out a column of centred buttons, and which buttons
 * appear depends on whether the full version is active and whether a worldsaves folder exists in
 * the working directory. Each frame it updates those buttons, watches keyboard and mouse for
 * edges, and turns a clicked button's action number into a screen change, a world setup or an
 * exit. Init builds the buttons if SCREEN_MANAGER already reports loading done; otherwise Update
 * builds them once loading finishes. setButtons also runs again on resize and after delete or
 * cancel, and it replaces the whole list each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Steamworks;
using System.IO;

namespace CoOpSpRpG
{
    /// <summary>
    /// Screen subclass whose clickable buttons are told apart only by their integer action, which
    /// UpdateInput switches on.
    /// </summary>
    public class RootMenu: Screen
    {
        /// <summary>
        /// Keyboard state from the previous UpdateInput call, kept so Alt+Enter is acted on once,
        /// when the chord is released.
        /// </summary>
        private KeyboardState oldState;
        /// <summary>
        /// Mouse state from the previous UpdateInput call, used to detect the frame where the left
        /// button goes from pressed to released.
        /// </summary>
        private MouseState oldMouse;
        /// <summary>
        /// Rebuilt from scratch by setButtons, so any button added elsewhere is dropped on the next
        /// rebuild.
        /// </summary>
        private List<Clickable> buttons = new List<Clickable>();
        /// <summary>
        /// Starts at a fixed point and is recomputed in setButtons' normal layout from the viewport
        /// centre and the measured width of a label.
        /// </summary>
        private Vector2 selectedPos = new Vector2(480, 350);
        private Vector2 mpStatePos = new Vector2(480, 450);
        private Vector2 logoPos;
        private Vector2 versPos;
        private Vector2 darkPos;
        private ScrollingBackdrop backdrop;
        /// <summary>
        /// True once setButtons has run after SCREEN_MANAGER.loaded became true, so Update builds
        /// the list only once.
        /// </summary>
        private bool buttonsSet = false;
        /// <summary>
        /// Guards addTestButtons so its extra buttons go in at most once per list; setButtons
        /// clears it whenever the list is replaced.
        /// </summary>
        private bool testButtonAdded = false;
        private List<GuiElement> baseCanvas;
        private FancyRectangle2 disclaimBacker;
        private string disclaimer;
        /// <summary>
        /// Static, so CONFIG.applyResolution runs only on the first Init of any RootMenu in the
        /// process, not on every return to the menu.
        /// </summary>
        private static bool resSet = false;

        /// <summary>
        /// Computes the version label's position right away, so it has a place even before Init or
        /// resize run.
        /// </summary>
        public RootMenu(GraphicsDevice device, String name)
            : base(device, name)
        {
            // The canvas list starts empty; createElements is the method that adds its underlay
            // canvas.
            baseCanvas = new List<GuiElement>();
            logoPos = new Vector2(280, 40);
            // Right-aligns the version text with a 20 px margin, 16 px above the bottom edge: on a
            // 1280x720 viewport with a 60 px wide string this gives (1200, 704).
            versPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width - 20 - SCREEN_MANAGER.Font1.MeasureString(CONFIG.version).X, SCREEN_MANAGER.Device.Viewport.Height - 16);
        }

        /// <summary>
        /// Called when the viewport changes; it moves the version label and rebuilds the buttons so
        /// their centred positions match the new width.
        /// </summary>
        public override void resize()
        {
            // Uses a fixed 90 px offset instead of measuring the text; Update recomputes the
            // measured position each active frame anyway.
            versPos.X = SCREEN_MANAGER.Device.Viewport.Width - 90;
            versPos.Y = SCREEN_MANAGER.Device.Viewport.Height - 16;
            // Buttons are only built after loading completes, because setButtons reads MenuArt
            // textures and the save folder.
            if(SCREEN_MANAGER.loaded)
            {
                setButtons(false);
                buttonsSet = true;
            }
            // Needs backdrop, which Init creates, so this expects Init to have run first.
            backdrop.resize(SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height);
        }

        /// <summary>
        /// Adds one vertically sorted white canvas at (10, 20) with size 230x600 to baseCanvas.
        /// </summary>
        private void createElements()
        {
            baseCanvas.Add(new Canvas("underlay", SCREEN_MANAGER.white, 10, 20, 0, 0, 230, 600, SortType.vertical));
        }

        /// <summary>
        /// Appends a second column of buttons at x = 100 with action numbers 18 and 8 to 15, but
        /// only in the full version and only once until setButtons resets the flag.
        /// </summary>
        private void addTestButtons()
        {
            if(CONFIG.isFullVersion && !testButtonAdded)
            {
                testButtonAdded = true;
                buttons.Add(new Button("GENERATE FRESH WORLD", new Vector2(100, 200), 18));
                buttons.Add(new Button("ICE ZONE", new Vector2(100, 300), 8));
                buttons.Add(new Button("WARM ZONE", new Vector2(100, 350), 9));
                buttons.Add(new Button("DESERT ZONE", new Vector2(100, 400), 10));
                buttons.Add(new Button("OTHER...ZONE?", new Vector2(100, 450), 11));
                buttons.Add(new Button("NEBULA STORM", new Vector2(100, 500), 12));
                buttons.Add(new Button("BLUE DUST", new Vector2(100, 550), 13));
                buttons.Add(new Button("CRIMSON", new Vector2(100, 600), 14));
                buttons.Add(new Button("EMPTY BLACK", new Vector2(100, 650), 15));
            }
        }

        /// <summary>
        /// Replaces the button list and recomputes the art positions; confirm = true builds only
        /// the two-button delete confirmation, while false builds the normal menu.
        /// </summary>
        private void setButtons(bool confirm)
        {
            // Reset together with the new list, so addTestButtons can add its buttons to this
            // fresh list.
            testButtonAdded = false;
            buttons = new List<Clickable>();
            // The X computed from MenuArt[3] is overwritten on the next line, so the logo ends up
            // 300 px left of centre at y = 60.
            this.logoPos = new Vector2((SCREEN_MANAGER.Device.Viewport.Width / 2) - (SCREEN_MANAGER.MenuArt[3].Width / 2), 60);
            this.logoPos.X = (SCREEN_MANAGER.Device.Viewport.Width / 2) - 300;
            this.darkPos = new Vector2((SCREEN_MANAGER.Device.Viewport.Width / 2) - (SCREEN_MANAGER.MenuArt[6].Width / 2), 100);
            // The 600x80 backing rectangle sits 20 px below the logo's top edge and shares its X.
            disclaimBacker = new FancyRectangle2((int)logoPos.X, (int)logoPos.Y + 20, 600, 80);

            if(CONFIG.isFullVersion)
            {
                if(confirm)
                {
                    // Confirmation layout around the viewport centre at y = 350. For example, with
                    // width 1280, "CONFIRM DELETE" measuring 200 and "CANCEL" measuring 80,
                    // CONFIRM goes at 640-200-40 = 400 and CANCEL at 640+100-80+40 = 700.
                    Vector2 pos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 350);
                    pos.X -= Button.measure("CONFIRM DELETE").X;
                    pos.X -= 40;
                    buttons.Add(new AnimatedButton("CONFIRM DELETE", pos, 16, true));
                    pos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 350);
                    pos.X += (Button.measure("CONFIRM DELETE").X / 2);
                    pos.X -= Button.measure("CANCEL").X;
                    pos.X += 40;
                    buttons.Add(new AnimatedButton("CANCEL", pos, 17, false));
                }
                else
                {
                    // Passed to every button in this branch; the centring below uses each button's
                    // region width, not this value directly.
                    int width = 80;
                    Vector2 pos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 200);
                    // An existing worldsaves folder turns the first slot into "Delete save";
                    // action 0 then asks for confirmation instead of starting a new game.
                    if (Directory.Exists(Path.Combine(Directory.GetCurrentDirectory(), "worldsaves")))
                    {
                        AnimatedButton ab = new AnimatedButton("Delete save", pos, 0, false);
                        ab.width = width;
                        // Centres the button on pos.X by moving it left by half its region width:
                        // a region 160 wide on a 1280 viewport lands at x = 560.
                        ab.position = new Vector2(pos.X - (ab.region.Width / 2), pos.Y);
                        buttons.Add(ab);
                    }
                    else
                    {
                        AnimatedButton ab = new AnimatedButton("New game", pos, 0, false);
                        ab.width = width;
                        ab.position = new Vector2(pos.X - (ab.region.Width / 2), pos.Y);
                        buttons.Add(ab);
                    }
                    // "Resume game" (action 1) appears only when a save folder exists, at y = 250,
                    // so the slots below keep fixed rows at 50 px steps.
                    if (Directory.Exists(Path.Combine(Directory.GetCurrentDirectory(), "worldsaves")))
                    {
                        pos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 250);
                        AnimatedButton ab = new AnimatedButton("Resume game", pos, 1, false);
                        ab.width = width;
                        ab.position = new Vector2(pos.X - (ab.region.Width / 2), pos.Y);
                        buttons.Add(ab);
                    }
                    // Recomputed from the measured label width and the viewport centre.
                    this.selectedPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 400);
                    this.selectedPos.X -= Button.measure("LECT PROFILE").X / 2;
                    pos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 300);
                        AnimatedButton ab1 = new AnimatedButton("Test ship", pos, 5, false);
                        ab1.width = width;
                        ab1.position = new Vector2(pos.X - (ab1.region.Width / 2), pos.Y);
                        buttons.Add(ab1);
                    pos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 350);
                        AnimatedButton ab2 = new AnimatedButton("Enter battle", pos, 19, false);
                        ab2.width = width;
                        ab2.position = new Vector2(pos.X - (ab2.region.Width / 2), pos.Y);
                        buttons.Add(ab2);
                    pos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 400);
                        AnimatedButton ab3 = new AnimatedButton("Select profile", pos, 6, false);
                        ab3.width = width;
                        ab3.position = new Vector2(pos.X - (ab3.region.Width / 2), pos.Y);
                        buttons.Add(ab3);
                    pos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 450);
                        AnimatedButton ab4 = new AnimatedButton("Design ship", pos, 7, false);
                        ab4.width = width;
                        ab4.position = new Vector2(pos.X - (ab4.region.Width / 2), pos.Y);
                        buttons.Add(ab4);
                    pos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 500);
                        AnimatedButton ab5 = new AnimatedButton("Visit the wiki", pos, 2, false);
                        ab5.width = width;
                        ab5.position = new Vector2(pos.X - (ab5.region.Width / 2), pos.Y);
                        buttons.Add(ab5);
                    pos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 550);
                        AnimatedButton ab6 = new AnimatedButton("Settings", pos, 3, false);
                        ab6.width = width;
                        ab6.position = new Vector2(pos.X - (ab6.region.Width / 2), pos.Y);
                        buttons.Add(ab6);
                    // Becomes true only if Steam is running and one of the user's Steam groups has
                    // the account ID compared below; any exception during the lookup leaves it
                    // false.
                    bool qualified = false;
                if(SteamAPI.IsSteamRunning())
                {
                    try
                    {
                        // Walks every group the Steam friends API reports for the current user; it
                        // does not stop after a match.
                        int count = SteamFriends.GetClanCount();
                        for (int i = 0; i < count; i++)
                        {
                            CSteamID clan = SteamFriends.GetClanByIndex(i);
                            if (clan.GetAccountID().m_AccountID == 28940353)
                            {
                                qualified = true;
                            }
                        }
                    }
                    catch
                    {
                        qualified = false;
                    }
                }

                // On a match, design debug mode is switched on and a fixed list of turret types is
                // added to the unlocked set. This happens on every rebuild with confirm = false,
                // so repeated adds depend on how TurretsUnlocked handles duplicates.
                if (qualified)
                {
                    CONFIG.debugDesign = true;
                    PROGRESS.TurretsUnlocked.Add(TurretType.repair);
                    PROGRESS.TurretsUnlocked.Add(TurretType.repair_fixed);
                    PROGRESS.TurretsUnlocked.Add(TurretType.repair_fixed_small);
                    PROGRESS.TurretsUnlocked.Add(TurretType.repair_small);
                    PROGRESS.TurretsUnlocked.Add(TurretType.loaderaddon);
                    PROGRESS.TurretsUnlocked.Add(TurretType.passiveshieldregen);
                    PROGRESS.TurretsUnlocked.Add(TurretType.passiveshieldregen_small);
                    PROGRESS.TurretsUnlocked.Add(TurretType.automated_repair);
                    PROGRESS.TurretsUnlocked.Add(TurretType.automated_repair_small);
                    PROGRESS.TurretsUnlocked.Add(TurretType.automated_repair_fixed);
                    PROGRESS.TurretsUnlocked.Add(TurretType.automated_repair_fixed_small);
                    PROGRESS.TurretsUnlocked.Add(TurretType.precisionturret);
                    PROGRESS.TurretsUnlocked.Add(TurretType.highpowerturret);
                    PROGRESS.TurretsUnlocked.Add(TurretType.highpowerturretmissile);
                    PROGRESS.TurretsUnlocked.Add(TurretType.capless);
                    PROGRESS.TurretsUnlocked.Add(TurretType.harpointsc);
                    PROGRESS.TurretsUnlocked.Add(TurretType.disposable);
                    PROGRESS.TurretsUnlocked.Add(TurretType.rapidlychargingturret);
                    PROGRESS.TurretsUnlocked.Add(TurretType.auxcaps);
                    PROGRESS.TurretsUnlocked.Add(TurretType.auxcaps_fixed);
                    PROGRESS.TurretsUnlocked.Add(TurretType.auxcaps_fixed_small);
                    PROGRESS.TurretsUnlocked.Add(TurretType.auxcaps_small);
                    PROGRESS.TurretsUnlocked.Add(TurretType.shieldrepair_fixed);
                    PROGRESS.TurretsUnlocked.Add(TurretType.powerup);
                    PROGRESS.TurretsUnlocked.Add(TurretType.scrapslow);
                    PROGRESS.TurretsUnlocked.Add(TurretType.testbox);
                    PROGRESS.TurretsUnlocked.Add(TurretType.testmine);
                    PROGRESS.TurretsUnlocked.Add(TurretType.deployable_walkway);
                    PROGRESS.TurretsUnlocked.Add(TurretType.mapprojector);
                    PROGRESS.TurretsUnlocked.Add(TurretType.gridprojector);
                    PROGRESS.TurretsUnlocked.Add(TurretType.supercap);
                    PROGRESS.TurretsUnlocked.Add(TurretType.supercap_fixed);
                    PROGRESS.TurretsUnlocked.Add(TurretType.supercap_fixed_small);
                    PROGRESS.TurretsUnlocked.Add(TurretType.supercap_small);
                    PROGRESS.TurretsUnlocked.Add(TurretType.hsc);
                    PROGRESS.TurretsUnlocked.Add(TurretType.lsc);
                    PROGRESS.TurretsUnlocked.Add(TurretType.pderu);
                    PROGRESS.TurretsUnlocked.Add(TurretType.pderh);
                    PROGRESS.TurretsUnlocked.Add(TurretType.pderhs);
                    PROGRESS.TurretsUnlocked.Add(TurretType.hydrogenEngine);
                    PROGRESS.TurretsUnlocked.Add(TurretType.basicShield);
                    PROGRESS.TurretsUnlocked.Add(TurretType.scrapReclaimer);
                    PROGRESS.TurretsUnlocked.Add(TurretType.speedturret);
                    PROGRESS.TurretsUnlocked.Add(TurretType.speedturret_fixed);
                    PROGRESS.TurretsUnlocked.Add(TurretType.thrustloader_fixed);
                    PROGRESS.TurretsUnlocked.Add(TurretType.thrustloader_fixed_small);
                    PROGRESS.TurretsUnlocked.Add(TurretType.thrustloader);
                    PROGRESS.TurretsUnlocked.Add(TurretType.thrustloader_small);
                    PROGRESS.TurretsUnlocked.Add(TurretType.accelloader);
                    PROGRESS.TurretsUnlocked.Add(TurretType.accelloader_fixed);
                    PROGRESS.TurretsUnlocked.Add(TurretType.accelloader_fixed_small);
                    PROGRESS.TurretsUnlocked.Add(TurretType.accelloader_small);
                }
                    // The last two rows are added after the group check, so they stay at y = 600
                    // and 650 whatever its result.
                    pos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 600);
                        AnimatedButton ab7 = new AnimatedButton("Upload Mod", pos, 18, false);
                        ab7.width = width;
                        ab7.position = new Vector2(pos.X - (ab7.region.Width / 2), pos.Y);
                        buttons.Add(ab7);
                    pos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 650);
                        // The true flag is passed only for Quit here and CONFIRM DELETE above.
                        AnimatedButton ab8 = new AnimatedButton("Quit", pos, 4, true);
                        ab8.width = width;
                        ab8.position = new Vector2(pos.X - (ab8.region.Width / 2), pos.Y);
                        buttons.Add(ab8);
                }
            }
            else
            {
                // Non-full layout: six buttons from y = 300 to 580 with width 90, and no save,
                // battle or mod upload entries.
                Vector2 pos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 300);
                        AnimatedButton ab9;
                        int width = 90;
                    ab9 = new AnimatedButton("Test ship", pos, 5, false);
                    ab9.width = width;
                    ab9.position = new Vector2(pos.X - (ab9.region.Width / 2), pos.Y);
                    buttons.Add(ab9);
                pos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 350);
                        AnimatedButton ab10;
                    ab10 = new AnimatedButton("Select profile", pos, 6, false);
                    ab10.width = width;
                    ab10.position = new Vector2(pos.X - (ab10.region.Width / 2), pos.Y);
                    buttons.Add(ab10);
                pos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 400);
                        AnimatedButton ab11;
                    ab11 = new AnimatedButton("Design ship", pos, 7, false);
                    ab11.width = width;
                    ab11.position = new Vector2(pos.X - (ab11.region.Width / 2), pos.Y);
                    buttons.Add(ab11);
                pos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 450);
                        AnimatedButton ab12;
                    ab12 = new AnimatedButton("Visit the wiki", pos, 2, false);
                    ab12.width = width;
                    ab12.position = new Vector2(pos.X - (ab12.region.Width / 2), pos.Y);
                    buttons.Add(ab12);
                pos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 500);
                        AnimatedButton ab13;
                    ab13 = new AnimatedButton("Settings", pos, 3, false);
                    ab13.width = width;
                    ab13.position = new Vector2(pos.X - (ab13.region.Width / 2), pos.Y);
                    buttons.Add(ab13);
                // Quit sits 80 px below Settings instead of the usual 50.
                pos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 580);
                        AnimatedButton ab14;
                    ab14 = new AnimatedButton("Quit", pos, 4, true);
                    ab14.width = width;
                    ab14.position = new Vector2(pos.X - (ab14.region.Width / 2), pos.Y);
                    buttons.Add(ab14);
            }
        }

        /// <summary>
        /// Resets player state, builds the buttons if loading is done, clears the screen stack and
        /// quest tips, creates a new backdrop, and forces a full garbage collection before the base
        /// Init.
        /// </summary>
        public override bool Init()
        {
            CHARACTER_DATA.loaded = true;
            PLAYER.clear();
            if(SCREEN_MANAGER.loaded)
            {
                // If loading isn't finished yet, buttonsSet stays false and Update builds the list
                // on a later frame.
                setButtons(false);
                buttonsSet = true;
            }
            SCREEN_MANAGER.clearStack();
            if(SCREEN_MANAGER.questLog != null)
            {
                SCREEN_MANAGER.questLog.clearTips();
            }
            logoPos.X = (SCREEN_MANAGER.Device.Viewport.Width / 2) - 300;
            // Wraps the notice to 600 px in the FFMed font, matching the width of disclaimBacker.
            disclaimer = SCREEN_MANAGER.wrapText(SCREEN_MANAGER.FFMed, "Brightkeel Studio is made by 2 full time devs. Early access frees us from the overhead of publishers, a board of directors, and massive debt, but it forces us to deliver content before it is ready. Please be patient and consider giving feedback on the steam community forums.", 600);
            // A new backdrop on each Init; Shutdown sets it to null, so Update, Draw and resize
            // rely on Init having run again first.
            backdrop = new MenuBackground();
            // Forced collection of all generations; it runs each time the menu is entered, after
            // the previous game state has been cleared.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            if(!resSet)
            {
                CONFIG.applyResolution();
                resSet = true;
            }
            return base.Init();
        }

        public override void Shutdown()
        {
            backdrop = null;
        }

        /// <summary>
        /// Builds the buttons lazily, ticks their animations even when the window is inactive, and
        /// only reads input while the game window has focus and no dialogue is open.
        /// </summary>
        public override void Update(float elapsed)
        {
            if(!buttonsSet && SCREEN_MANAGER.loaded)
            {
                setButtons(false);
                buttonsSet = true;
            }
            foreach (Clickable any in this.buttons)
            {
                any.update(elapsed);
            }
            if (Game1.instance.IsActive)
            {
                // While a dialogue exists it is only marked for removal; input is skipped that
                // frame and processed on a later one, once the dialogue is gone.
                if(SCREEN_MANAGER.dialogue != null)
                {
                    SCREEN_MANAGER.dialogue.removeMe = true;
                }
                else
                {
                    // Re-measures the version string every active frame, so the label stays
                    // right-aligned after any resolution change.
                    versPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width - 20 - SCREEN_MANAGER.Font1.MeasureString(CONFIG.version).X, SCREEN_MANAGER.Device.Viewport.Height - 16);
                    UpdateInput();
                }
            }
            // The backdrop is advanced with zero position and velocity and a factor of 1, so the
            // menu scene doesn't follow any ship.
            backdrop.Update(Vector2.Zero, Vector2.Zero, 1, elapsed, false);
            base.Update(elapsed);
        }

        /// <summary>
        /// Handles the Alt+Enter fullscreen toggle, hover highlighting, and click dispatch; the old
        /// states must be stored at the end for the edge checks to work next frame.
        /// </summary>
        private void UpdateInput()
        {
            KeyboardState newState = Keyboard.GetState();
            MouseState newMouse = Mouse.GetState();
            // Toggles fullscreen on the first frame where Enter plus either Alt is no longer held,
            // after being held the frame before, so holding the keys toggles only once.
            if (!newState.IsKeyDown(Keys.Enter) || (!newState.IsKeyDown(Keys.LeftAlt) && !newState.IsKeyDown(Keys.RightAlt)))
            {
                if (oldState.IsKeyDown(Keys.Enter) && (oldState.IsKeyDown(Keys.LeftAlt) || oldState.IsKeyDown(Keys.RightAlt)))
                {
                    CONFIG.toggleFullScreen();
                }
            }
            // A 1x1 rectangle at the cursor, used for both hover and hit tests against each
            // button's region.
            Rectangle hover = new Rectangle(newMouse.X, newMouse.Y, 1, 1);
            foreach (Clickable any in buttons)
            {
                any.hover(hover);
            }
            // A click is the release following a press; any button whose region contains the
            // cursor on that frame runs its action.
            if (newMouse.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed)
            {
                // foreach reads this.buttons once, so setButtons replacing the field inside the
                // loop doesn't disturb this enumeration; the rest of the loop walks the old list.
                foreach (Clickable any in this.buttons)
                {
                    if (hover.Intersects(any.region))
                    {
                        switch (any.action)
                        {
                            // CONFIRM DELETE removes the save folder recursively; if that throws,
                            // a message goes to debug1, and the menu is rebuilt either way, so a
                            // folder left behind still shows "Delete save".
                            case 16:
                                if (Directory.Exists(Path.Combine(Directory.GetCurrentDirectory(), "worldsaves")))
                                {
                                    try
                                    {
                                        Directory.Delete(Path.Combine(Directory.GetCurrentDirectory(), "worldsaves"), true);
                                    }
                                    catch
                                    {
                                        SCREEN_MANAGER.debug1 = "save directory locked by operating system, may be partially deleted";
                                    }
                                    this.setButtons(false);
                                }
                                break;
                            // CANCEL just rebuilds the normal layout.
                            case 17:
                                this.setButtons(false);
                                break;
                            // Action 0 means "Delete save" when saves exist, which opens the
                            // confirmation layout; otherwise it starts a new game, and holding
                            // Left Shift turns on debug mode first.
                            case 0:
                                if (Directory.Exists(Path.Combine(Directory.GetCurrentDirectory(), "worldsaves")))
                                {
                                    this.setButtons(true);
                                }
                                else
                                {
                                    SCREEN_MANAGER.showUI = true;
                                    if(newState.IsKeyDown(Keys.LeftShift))
                                    {
                                        PLAYER.debugMode = true;
                                        SCREEN_MANAGER.alerts.Enqueue("debug mode active");
                                    }
                                    (SCREEN_MANAGER.get_screen("loadWorld") as LoadingWorldScreen).mode = LoadScreenType.make_new_game;
                                    SCREEN_MANAGER.goto_screen("loadWorld");
                                }
                                break;
                            // Resume opens the save-loading screen; it is only shown when a save
                            // folder exists.
                            case 1:
                                SCREEN_MANAGER.GameSounds[1].play();
                                SCREEN_MANAGER.goto_screen("loadsave");
                                break;
                            // With Left Shift and Left Control held, this sets up a fresh world
                            // and session at grid (16, 16) and opens the debug screen; otherwise
                            // it opens the wiki link with the system's default handler.
                            case 2:
                                if (newState.IsKeyDown(Keys.LeftShift) && newState.IsKeyDown(Keys.LeftControl))
                                {
                                    PROCESS_REGISTER.start();
                                    PLAYER.currentWorld = new World();
                                    PLAYER.currentSession = new BattleSessionTA();
                                    PLAYER.currentSession.grid.X = 16;
                                    PLAYER.currentSession.grid.Y = 16;
                                    PLAYER.currentWorld.enterSession(PLAYER.currentSession);
                                    SCREEN_MANAGER.goto_screen("debug");
                                }
                                else
                                {
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    System.Diagnostics.Process.Start("http://waywardterranfrontier.gamepedia.com/Wayward_Terran_Frontier_Wiki");
                                }
                                break;
                            case 3:
                                SCREEN_MANAGER.GameSounds[1].play();
                                SCREEN_MANAGER.push_screen("settings");
                                break;
                            case 4:
                                SCREEN_MANAGER.GameSounds[1].play();
                                SCREEN_MANAGER.exit();
                                break;
                            // Test ship, in order: pick a profile if none is chosen and profiles
                            // are loaded, wait on the loading screen if content isn't loaded,
                            // otherwise set up a session only if PLAYER.enterShip returns true.
                            case 5:
                                SCREEN_MANAGER.GameSounds[1].play();
                                if (PLAYER.profile == null && SCREEN_MANAGER.profilesLoaded)
                                {
                                    SCREEN_MANAGER.goto_screen("profileSelect");
                                }
                                else if (!SCREEN_MANAGER.loaded)
                                {
                                    SCREEN_MANAGER.goto_screen("loading");
                                }
                                else  if (PLAYER.enterShip())
                                {
                                    PLAYER.currentWorld = new World();
                                    PLAYER.currentSession = new BattleSessionTA();
                                    // Gives the ship ID and faction 2 and places it at the origin
                                    // of grid (16, 16), then has the session use that grid before
                                    // the ship flies in.
                                    PLAYER.currentShip.setID(2);
                                    PLAYER.currentShip.setFaction(2);
                                    PLAYER.debugMode = true;
                                    PLAYER.currentShip.grid.X = 16;
                                    PLAYER.currentShip.grid.Y = 16;
                                    PLAYER.currentShip.position.X = 0;
                                    PLAYER.currentShip.position.Y = 0;
                                    PLAYER.currentSession.grid = PLAYER.currentShip.grid;
                                    PLAYER.currentSession.addLocalShip(PLAYER.currentShip, SessionEntry.flyin);
                                    PLAYER.currentWorld.enterSession(PLAYER.currentSession);
                                    // The cosm is told to rearm and re-initialised before the
                                    // process register starts, and only then does the navigation
                                    // screen open.
                                    PROCESS_REGISTER.currentCosm.rearm = true;
                                    PROCESS_REGISTER.currentCosm.init();
                                    PROCESS_REGISTER.start();
                                    SCREEN_MANAGER.goto_screen("Ship Navigation");
                                }
                                break;
                            // Goes to profile selection once profiles have loaded; until then it
                            // shows the loading screen.
                            case 6:
                                SCREEN_MANAGER.GameSounds[1].play();
                                if (SCREEN_MANAGER.profilesLoaded)
                                {
                                    SCREEN_MANAGER.goto_screen("profileSelect");
                                }
                                else
                                {
                                    SCREEN_MANAGER.goto_screen("loading");
                                }
                                break;
                            // The designer needs loaded content and a chosen profile; without a
                            // profile, a message is put in debug1 and the profile screen opens
                            // instead.
                            case 7:
                                if (SCREEN_MANAGER.loaded)
                                {
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    if (PLAYER.profile != null)
                                    {
                                        SCREEN_MANAGER.goto_screen("fitting");
                                    }
                                    else
                                    {
                                        SCREEN_MANAGER.debug1 = "You need to have a ship profile selected.";
                                        SCREEN_MANAGER.goto_screen("profileSelect");
                                    }
                                }
                                else
                                {
                                    SCREEN_MANAGER.goto_screen("loading");
                                }
                                break;
                            case 18:
                                SCREEN_MANAGER.push_screen("modupload");
                                break;
                            // Enter battle uses the same profile and loading checks as Test ship,
                            // but builds a battle session with a random world seed and generated
                            // terrain.
                            case 19:
                                SCREEN_MANAGER.GameSounds[1].play();
                                if (PLAYER.profile == null && SCREEN_MANAGER.profilesLoaded)
                                {
                                    SCREEN_MANAGER.goto_screen("profileSelect");
                                }
                                else if (!SCREEN_MANAGER.loaded)
                                {
                                    SCREEN_MANAGER.goto_screen("loading");
                                }
                                else  if (PLAYER.enterShip())
                                {
                                    PLAYER.currentWorld = new World();
                                    // The seed is -1000 plus 2000 times NextDouble, so a draw of
                                    // 0.25 gives -500.
                                    PLAYER.currentWorld.seed = -1000 + (float)(RANDOM.NextDouble() * 2000);
                                    PLAYER.currentWorld.defaultBackdrop = new Microsoft.Xna.Framework.Color(4, 4, 4);
                                    BattleSessionSA ssa = new BattleSessionSA();
                                    PLAYER.currentSession = ssa;
                                    PLAYER.currentShip.setID(2);
                                    PLAYER.currentShip.setFaction(2);
                                    // The ship joins as preexisting instead of flying in, with
                                    // debug mode off, at the origin of grid (315, -183).
                                    PLAYER.currentSession.addLocalShip(PLAYER.currentShip, SessionEntry.preexisting);
                                    PLAYER.debugMode = false;
                                    PLAYER.currentShip.grid.X = 315;
                                    PLAYER.currentShip.grid.Y = -183;
                                    PLAYER.currentShip.position.X = 0;
                                    PLAYER.currentShip.position.Y = 0;
                                    // Removes every crew member from the current cosm except the
                                    // player's avatar, so the battle starts with only the player
                                    // aboard.
                                    foreach(Crew crewMember in PROCESS_REGISTER.currentCosm.crew.Values)
                                    {
                                        if (crewMember != PLAYER.avatar)
                                        {
                                            Crew entity;
                                            PROCESS_REGISTER.currentCosm.crew.TryRemove(crewMember.id, out entity);
                                        }
                                    }
                                    // The session takes the ship's grid before the terrain is
                                    // built, and the backdrop for that grid is loaded just before
                                    // the screen switch.
                                    PLAYER.currentSession.grid = PLAYER.currentShip.grid;
                                    ssa.buildTerrain(new Microsoft.Xna.Framework.Color(4, 4, 4));
                                    // Puts an extinguisher in the avatar's first slot.
                                    PLAYER.avatar.placeInFirstSlot(new Extinguisher());
                                    PROCESS_REGISTER.currentCosm.rearm = true;
                                    PROCESS_REGISTER.currentCosm.init();
                                    PROCESS_REGISTER.start();
                                    BACKDROP.loadNow(PLAYER.currentShip.grid);
                                    SCREEN_MANAGER.goto_screen("Ship Navigation");
                                }
                                break;
                        }
                    }
                }
            }

            // Stored on every call, including frames where a click rebuilt the buttons, so the
            // next frame's edge checks compare with this frame.
            oldState = newState;
            oldMouse = newMouse;
        }

        /// <summary>
        /// Clears to black, draws the backdrop beneath, then draws debug text, the version label
        /// and the buttons in one front-to-back batch.
        /// </summary>
        public override void Draw(GameTime gameTime, SpriteBatch batch)
        {
            SCREEN_MANAGER.Device.Clear(Color.Black);
            backdrop.drawUnder(batch, Rectangle.Empty);
            batch.Begin(SpriteSortMode.FrontToBack, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, null);
            // If drawing the debug message throws, the message is cleared so later frames don't
            // hit the same failure.
            try
            {
                // The debug message is drawn at the top-left corner at layer depth 0.5.
                batch.DrawString(SCREEN_MANAGER.Font1, SCREEN_MANAGER.debug1, Vector2.Zero, CONFIG.textColor, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
            }
            catch
            {
                SCREEN_MANAGER.debug1 = "";
            }
            batch.DrawString(SCREEN_MANAGER.Font1, CONFIG.version, versPos, CONFIG.textColor);
            foreach (Clickable any in buttons)
            {
                any.Draw(batch);
            }
            batch.End();
            // The base Draw runs after this screen's batch has ended.
            base.Draw(gameTime, batch);
        }
    }

}
