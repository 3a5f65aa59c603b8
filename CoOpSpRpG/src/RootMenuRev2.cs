/*
 * Runs the main menu screen. It has a bar of top-level buttons whose hover handlers fade in one
 * submenu row at a time, an exit column that can also hold cheat buttons, a profile button, a
 * disclaimer box and an optional multi-adapter warning. It also has popups for deleting, loading
 * and naming worlds, and an arena picker. The constructor builds every element once through
 * createElements, and resize then moves them to fit the viewport by relying on the order they were
 * added. Click handlers either fill LoadingWorldScreen fields before switching screens, or build a
 * world and session directly for the arenas and the open multiplayer Connect path. Init and
 * Shutdown pair the text-input subscription, and Update and Draw walk the three canvas lists in a
 * fixed order every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;
using WaywardExtensions;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;
using System.Management;

using Steamworks;

using Keys = Microsoft.Xna.Framework.Input.Keys;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;

namespace CoOpSpRpG
{
    /// <summary>
    /// The screen keeps three canvas lists with different input rules. baseCanvas and secondCanvas
    /// are hit-tested only while no popup or profile widget is open, while popupCanvas is always
    /// hit-tested. All three are updated every frame.
    /// </summary>
    public class RootMenuRev2 : Screen
    {
        //classic basic lists
        KeyboardState oldState;
        MouseState oldMouse;
        /// <summary>
        /// Update calls update on every entry each frame. setButtons replaces the whole list
        /// instead of clearing it, so earlier buttons are simply dropped.
        /// </summary>
        List<Clickable> buttons;
        Vector2 selectedPos;
        Vector2 mpStatePos;
        Vector2 logoPos;
        Vector2 versPos;
        Vector2 darkPos;

        ScrollingBackdrop backdrop;

        /// <summary>
        /// Records that setButtons has run once the menu art was loaded. If Init ran before loading
        /// finished, Update builds the buttons on the first frame where SCREEN_MANAGER.loaded is
        /// true.
        /// </summary>
        bool buttonsSet = false;
        bool testButtonAdded = false;

        KeyboardState newState;

        WidgetProfile widgetProfile;
        
        /// <summary>
        /// Only the alpha channel changes. Draw raises it while the profile widget is open and
        /// lowers it afterwards, and it tints the blurred backdrop texture.
        /// </summary>
        Color overlayColor = Color.White;

        /// <summary>
        /// Filled from backdrop.drawUnder on each Draw. It is checked for null and disposal before
        /// use, because the backdrop owns it.
        /// </summary>
        Texture2D blurRT;

        /// <summary>
        /// These hold cumulative wheel positions, not deltas. Only their difference is used, as the
        /// scroll amount for the load list.
        /// </summary>
        float scrollWheelOld;
        float scrollWheelNew;

        /// <summary>
        /// The delete and load popups are centred with half of each size. For example, the 220 by
        /// 82 delete popup on a 1920 by 1080 screen starts at X 960 - 110 = 850.
        /// </summary>
        Vector2 popupAsize = new Vector2(220, 82);
        Vector2 popupSettingSize = new Vector2(400, 720);
        Vector2 popupLoadSize = new Vector2(300, 400);

        WidgetSettings settings;
        GuiElement popupSettingsRoot;
        #region ssettings
        GuiElement settings_FullScreen;
        GuiElement settings_Windowed;
        GuiElement settings_Borderless;
        GuiElement settings_FS_X;
        GuiElement settings_FS_Y;
        GuiElement settings_Win_X;
        GuiElement settings_Win_Y;
        GuiElement settings_BCG_Full;
        GuiElement settings_BCG_Limited;
        GuiElement settings_BCG_Low;
        GuiElement settings_Post_LightShafts;
        GuiElement settings_Post_Bloom;
        GuiElement settings_Post_FXAA;
        GuiElement settings_Autosave;
        GuiElement settings_showGUI;
        GuiElement settings_dragArrow;
        GuiElement settings_floatText;
        GuiElement settings_hwCursor;
        GuiElement settings_sfxVolume;
        GuiElement settings_musicVolume;
        GuiElement settings_cameraUnlocked;
        GuiElement settings_cameraCentered;
        GuiElement settings_minCameraDist;
        GuiElement settings_Interior_Full;
        GuiElement settings_Interior_Normal;

        /// <summary>
        /// True when the worldsaves folder exists, even if it holds no .wdb files.
        /// mouseOverCampaign uses it to choose between the full campaign submenu and the New World
        /// only one.
        /// </summary>
        bool saveExist = false;
        #endregion ssettings
        GuiElement menuUnder;
        GuiElement menuCore;
        GuiElement subMenuCampaign;
        GuiElement subMenuCampaignNew;
        GuiElement subMenu;

        GuiElement profileMenu;
        GuiElement popupDelete;
        GuiElement popupLoad;
        ScrollCanvas scrollLoadCanvas;

        /// <summary>
        /// Only fields in this list receive typed characters. Index 0 is the new-world name field,
        /// which actionStartNewWorld reads and clears.
        /// </summary>
        List<GuiElement> inputFieldList;
        /// <summary>
        /// Matches the core buttons outside open multiplayer: 278 + (4 + 198) + (4 + 250) + (4 +
        /// 180) = 918. In open multiplayer the bar holds Connect and Settings, 278 + 4 + 250 = 532,
        /// which resize and createElements use instead.
        /// </summary>
        int coreMenuWidth = 918;

        //set links to sub-menus
        GuiElement subMenuArena;
        GuiElement subMenuExtra;
        GuiElement subMenuSettings;
        //mouse
        MouseState lastMouse;
        MouseState currentMouse;

        int screenHeight;
        int screenWidth;
        /// <summary>
        /// A 1 by 1 rectangle at the cursor that is handed to every mouseCheck and update call.
        /// Only its X and Y change after construction.
        /// </summary>
        Rectangle mousePos;

        /// <summary>
        /// Index order matters: resize reads baseCanvas entries 0 and 2 by position, so new base
        /// elements must be added after the exit column or those indices shift.
        /// </summary>
        List<GuiElement> baseCanvas;
        List<GuiElement> popupCanvas;
        List<GuiElement> secondCanvas;
        /// <summary>
        /// Gates base input and popup drawing. Each popup opener sets it, while the close handlers,
        /// the settings widget callback and Init clear it.
        /// </summary>
        bool popupActive = false;

        FancyRectangle2 disclaimBacker;
        String disclaimer;

        /// <summary>
        /// Shared by every instance and kept for the life of the process, so Init applies the
        /// starting resolution only on the first entry.
        /// </summary>
        static bool resSet = false;

        GuiElement popupNewWorld;
        /// <summary>
        /// Passed to backdrop.drawUnder each frame. It stays true here, so a blur target is always
        /// requested.
        /// </summary>
        bool blurBackground = true;

        StackCanvas stackCanvas;
        ShipEntry testEntry;

        ProfileButton profileButton;
        GuiElement GPUListWidget;
        GuiElement GPUPromptWidget;

        /// <summary>
        /// The last save entry clicked in the load list. actionOpenLoad rebuilds the list but does
        /// not reset this, so an earlier selection still holds its name after the popup is
        /// reopened.
        /// </summary>
        SaveEntry focusedSave;

        GuiElement declaimerCanv;

        /// <summary>
        /// The widgets are created before createElements, with their callbacks. The settings widget
        /// calls closeSettings when it closes, and the profile widget calls refreshProfile.
        /// </summary>
        public RootMenuRev2(GraphicsDevice device, String name) : base(device, name)
        {
            buttons = new List<Clickable>();

            mousePos = new Rectangle(0, 0, 1, 1);

            // The viewport size at construction is used for the first layout. resize recomputes it
            // later.
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;

            inputFieldList = new List<GuiElement>();


            selectedPos = new Vector2(480, 350);
            mpStatePos = new Vector2(480, 450);

            baseCanvas = new List<GuiElement>();
            popupCanvas = new List<GuiElement>();
            secondCanvas = new List<GuiElement>();

            logoPos = new Vector2(280, 40);
            versPos = new Vector2(20, SCREEN_MANAGER.Device.Viewport.Height - 22);

            settings = new WidgetSettings(this.closeSettings);
            widgetProfile = new WidgetProfile(refreshProfile);

            // Everything is built with the viewport size at construction time. Positions set here
            // are provisional, because Init calls resize, which moves most of them again.
            createElements();
        }

        /// <summary>
        /// Lays out every element for the current viewport. It recomputes the core bar X, offsets
        /// each submenu canvas from it, recentres the popups, and rebuilds the button list once
        /// assets are loaded.
        /// </summary>
        public override void resize()
        {
            versPos.X = 10;
            versPos.Y = SCREEN_MANAGER.Device.Viewport.Height-20;

            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;

            // setButtons reads MenuArt widths, so it only runs once SCREEN_MANAGER.loaded is true.
            // Otherwise Update builds the buttons later.
            if (SCREEN_MANAGER.loaded)
            {
                setButtons(false);
                buttonsSet = true;
            }

            // Runs before the layout below and needs backdrop to be set already. Init creates the
            // backdrop before it calls resize.
            backdrop.resize(SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height);

            // In open multiplayer the core bar is 532 px wide, which is two 266 px halves, and it
            // is centred on that width. Otherwise it is centred on 918 px. For example, on a 1920
            // wide screen coreX is 501, or 694 in open multiplayer.
            int coreX = (screenWidth / 2) - (coreMenuWidth / 2);
            if (!CONFIG.openMP)
            {
                coreX = (screenWidth / 2) - (coreMenuWidth / 2);
            }
            else
            {
                coreX = (screenWidth / 2) - ((266*2) / 2);
            }

            // offsetX places the core bar inside menuUnder, which spans the full screen width from
            // X 0.
            menuCore.offsetX = coreX;

            // These indices depend on the order things are added in createElements: 0 is the
            // underlay, 1 is the sub menu and 2 is the exit canvas. Adding to baseCanvas earlier
            // in that method would shift them.
            baseCanvas.ElementAt(0).reposition(0, screenHeight / 2, screenWidth, 100);//big under
            // At 1920 by 1080 the exit column lands at (1800, 840). It starts 120 px from the
            // right edge, which equals its own width.
            baseCanvas.ElementAt(2).reposition(screenWidth - 120, screenHeight / 2 + 300, false);//exit

            // The campaign submenu starts 30 px left of the core bar and the New World only
            // submenu 40 px right of it. With coreX 501 these come to 471 and 541, and the arena
            // submenu comes to 795.
            subMenuCampaign.offsetX = (coreX - (2 * 15));
            subMenuCampaignNew.offsetX = (coreX + (2 * 20));
            subMenuArena.offsetX = (coreX + 147 * 2);
            // Outside open multiplayer the Settings button begins after 278 + 4 + 198 + 4 = 484
            // px, so its submenu starts near there at coreX + 488. In open multiplayer Settings is
            // the second button, starting at 282 px, so the submenu sits at coreX + 280.
            if (!CONFIG.openMP)
            {
                subMenuSettings.offsetX = (coreX + 244 * 2);
            }
            else
            {
                subMenuSettings.offsetX = (coreX + 140 * 2);
            }
            subMenuExtra.offsetX = (coreX + 705);
            // The menu bar spans from the vertical middle down 100 px, so a submenu row at middle
            // + 104 sits 4 px under it. For example, at 1080 high the row is at Y 644.
            subMenu.reposition(0, (screenHeight / 2) + 104, screenWidth, 40);

            if (!CONFIG.openMP)
            {
                // profileMenu only exists outside open multiplayer.
                profileMenu.reposition((coreX + 141 * 2), (screenHeight / 2) - profileMenu.height - 4, false);
            }

            // Centred horizontally and raised 120 px above centre. At 1920 by 1080 this gives
            // (850, 379).
            popupDelete.reposition((screenWidth / 2) - ((int)popupAsize.X / 2), (screenHeight / 2) - ((int)popupAsize.Y / 2) - 120, false);
            // Unlike createElements, which also subtracts 120, resize centres the load popup
            // exactly. At 1920 by 1080 it sits at (810, 340).
            popupLoad.reposition((screenWidth / 2) - ((int)popupLoadSize.X / 2), (screenHeight / 2) - ((int)popupLoadSize.Y / 2), false);

            popupNewWorld.reposition((screenWidth / 2) - popupNewWorld.region.Height / 2, (screenHeight / 2) - 60, false);

            // 130 * 2 is half the box's 520 px width, so the box is centred horizontally. At 1920
            // by 1080 it lands at (700, 240).
            declaimerCanv.reposition((screenWidth / 2) - 130*2, (screenHeight / 2) - 160 - 140, false);

            widgetProfile.Resize();

            // The GPU widgets are only created when more than one adapter is found.
            if (GPUListWidget != null && GPUPromptWidget != null)
            {
                // The prompt is 420 px wide and the list starts 440 px after the prompt's X,
                // leaving a 20 px gap. At 1920 by 1080 the prompt is at X 630 and the list at
                // 1070, both at Y 710.
                GPUListWidget.reposition((screenWidth / 2) - 330 + 220*2, (screenHeight / 2) + 170, false);
                GPUPromptWidget.reposition((screenWidth / 2) - 330, (screenHeight / 2) + 170, false);
            }

            // Right-aligned so the button's right edge meets the screen edge, at a fixed Y of 80.
            profileButton.reposition(screenWidth - profileButton.width, 80, false);

            //reposition the little helper menus
            if (arenaMenu.isVisible)
            {
                arenaMenu.reposition((screenWidth / 2) - 495, (screenHeight / 2) + 148, false);
            }
            else
            {
                arenaMenu.reposition((screenWidth / 2) - 495-arenaMenu.width, (screenHeight / 2) + 148, false);
            }


            settings.Resize();
        }

        /// <summary>
        /// Builds all elements once. baseCanvas gets, in order, the menu underlay, the submenu row,
        /// the exit column, the profile menu (only outside open multiplayer), the disclaimer, the
        /// profile button and any GPU widgets. Popups go to popupCanvas and the arena picker to
        /// secondCanvas.
        /// </summary>
        private void createElements()
        {
            // A full-width strip 100 px tall starting at the vertical middle. The core bar is
            // added inside it as a child.
            baseCanvas.Add(new Canvas("underlay", SCREEN_MANAGER.white, 0, screenHeight / 2, 0, 0, screenWidth, 100, SortType.horizontal, new Color(0, 0, 0, 160)));
            menuUnder = baseCanvas.Last();
            Color buttonColor = new Color(226, 252, 255, 210);
            Color subButtonColor = new Color(196, 250, 255, 210);
            Color coreColor = new Color(35, 45, 46, 112);
            // For a 1920 px screen this gives 960 - 459 = 501, or 960 - 266 = 694 in open
            // multiplayer.
            int coreX = (screenWidth / 2) - (coreMenuWidth / 2);
            if (!CONFIG.openMP)
            {
                coreX = (screenWidth / 2) - (coreMenuWidth / 2);
                menuUnder.AddCanvas("core", SCREEN_MANAGER.white, coreX, 0, coreMenuWidth, 100, SortType.horizontal, coreColor);
            }
            else
            {
                coreX = (screenWidth / 2) - 266;
                menuUnder.AddCanvas("core", SCREEN_MANAGER.white, coreX, 0, 532, 100, SortType.horizontal, coreColor);
            }
            // The core bar is the last child added to menuUnder. The top-level buttons below are
            // laid out horizontally inside it.
            menuCore = menuUnder.elementList.Last();
            if (CONFIG.openMP)
            {
                // In open multiplayer the first button is Connect and starts the networked session
                // through actionVisitWiki. Campaign, Arena, Settings and Extra use placeholderF
                // for clicks, because they act through their mouse-over handlers.
                menuCore.AddButton("Connect", SCREEN_MANAGER.white, 0, 0, 278, 100, new BasicButton.ClickEvent(actionVisitWiki), new BasicButton.MouseOverEvent(mouseOverCampaign), SCREEN_MANAGER.FF46, buttonColor);
            }
            else
            {
                menuCore.AddButton("Campaign", SCREEN_MANAGER.white, 0, 0, 278, 100, new BasicButton.ClickEvent(placeholderF), new BasicButton.MouseOverEvent(mouseOverCampaign), SCREEN_MANAGER.FF46, buttonColor);
            }
            if (!CONFIG.openMP)
            {
                // The 4 before each later button matches the 4 px gaps counted into coreMenuWidth.
                menuCore.AddButton("Arena", SCREEN_MANAGER.white, 4, 0, 198, 100, new BasicButton.ClickEvent(placeholderF), new BasicButton.MouseOverEvent(mouseOverArena), SCREEN_MANAGER.FF46, buttonColor);
            }
            menuCore.AddButton("Settings", SCREEN_MANAGER.white, 4, 0, 250, 100, new BasicButton.ClickEvent(placeholderF), new BasicButton.MouseOverEvent(mouseOverSettings), SCREEN_MANAGER.FF46, buttonColor);
            if (!CONFIG.openMP)
            {
                menuCore.AddButton("Extra", SCREEN_MANAGER.white, 4, 0, 180, 100, new BasicButton.ClickEvent(placeholderF), new BasicButton.MouseOverEvent(mouseOverExtra), SCREEN_MANAGER.FF46, buttonColor);
            }

            int subHeight = 40;
            // The row is created at middle + 200, and resize later moves it to middle + 104. Its
            // five child canvases are placed by offsetX in resize, not by sorting.
            baseCanvas.Add(new Canvas("sub Campaign", SCREEN_MANAGER.white, 0, screenHeight / 2 + 200, 0, 0, screenWidth, subHeight, SortType.none, coreColor));
            subMenu = baseCanvas.Last();
            // Created at coreX - 80 here. resize moves it to coreX - 30.
            subMenu.AddCanvas("Campaign Core", SCREEN_MANAGER.white, coreX - 80, 0, 350, subHeight, SortType.horizontal);
            subMenuCampaign = subMenu.elementList.Last();
            if (CONFIG.openMP)
            {
                // In open multiplayer the campaign submenu holds only Connect, which goes to the
                // same handler as the top-level Connect button.
                subMenuCampaign.AddButton("Connect", SCREEN_MANAGER.white, 4, 0, 114, subHeight, new BasicButton.ClickEvent(actionVisitWiki), SCREEN_MANAGER.FF16, subButtonColor);
            }
            else
            {
                subMenuCampaign.AddButton("Continue", SCREEN_MANAGER.white, 0, 0, 104, subHeight, new BasicButton.ClickEvent(continueGame), SCREEN_MANAGER.FF16, subButtonColor);
                subMenuCampaign.AddButton("New World", SCREEN_MANAGER.white, 4, 0, 114, subHeight, new BasicButton.ClickEvent(actionOpenNewWorldDia), SCREEN_MANAGER.FF16, subButtonColor);
                subMenuCampaign.AddButton("Load World", SCREEN_MANAGER.white, 4, 0, 124, subHeight, new BasicButton.ClickEvent(actionOpenLoad), SCREEN_MANAGER.FF16, subButtonColor);
            }
            subMenu.AddCanvas("Arena Core", SCREEN_MANAGER.white, coreX, 0, 174, subHeight, SortType.horizontal);
            subMenuArena = subMenu.elementList.Last();
            subMenuArena.AddButton("Survival", SCREEN_MANAGER.white, 0, 0, 90, subHeight, new BasicButton.ClickEvent(actionSurvivalArena), SCREEN_MANAGER.FF16, subButtonColor);
            // Hovering Sandbox shows the arena picker, while clicking it starts the sandbox with
            // the stored preset, which is Blue unless a preset button was used.
            subMenuArena.AddButton("Sandbox", SCREEN_MANAGER.white, 4, 0, 80, subHeight, new BasicButton.ClickEvent(actionTestArena), new BasicButton.MouseOverEvent(actionArenaChoice), SCREEN_MANAGER.FF16, subButtonColor);
            subMenu.AddCanvas("Settings Core", SCREEN_MANAGER.white, coreX, 0, 254, subHeight, SortType.horizontal);
            subMenuSettings = subMenu.elementList.Last();
            subMenuSettings.AddButton("Video & General", SCREEN_MANAGER.white, 0, 0, 160, subHeight, new BasicButton.ClickEvent(actionGameplay), SCREEN_MANAGER.FF16, subButtonColor);
            subMenuSettings.AddButton("Keybinds", SCREEN_MANAGER.white, 4, 0, 90, subHeight, new BasicButton.ClickEvent(actionKeybinds), SCREEN_MANAGER.FF16, subButtonColor);
            Color iconColor = new Color(124, 162, 167, 110);
            subMenu.AddCanvas("Extra Core", SCREEN_MANAGER.white, coreX, 0, 316, subHeight, SortType.horizontal);
            subMenuExtra = subMenu.elementList.Last();
            subMenuExtra.AddButton("Upload flotila", SCREEN_MANAGER.white, 0, 0, 120, subHeight, new BasicButton.ClickEvent(actionUploadFlotilla), SCREEN_MANAGER.FF16, subButtonColor);
            subMenuExtra.AddButton("Wiki", SCREEN_MANAGER.white, 4, 0, 60, subHeight, new BasicButton.ClickEvent(actionVisitWiki), SCREEN_MANAGER.FF16, subButtonColor);
            // Three 40 px icon-only buttons with empty labels. Each opens an external community
            // page through the shell.
            subMenuExtra.AddButton("", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[266], 4, 0, 40, subHeight, new BasicButton.ClickEvent(actionVisitFacebook), iconColor);
            subMenuExtra.AddButton("", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[267], 4, 0, 40, subHeight, new BasicButton.ClickEvent(actionVisitTwitter), iconColor);
            subMenuExtra.AddButton("", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[268], 4, 0, 40, subHeight, new BasicButton.ClickEvent(actionVisitDiscord), iconColor);
            // Fifth child of subMenu, index 4, shown instead of the full campaign submenu when no
            // worldsaves folder exists.
            subMenu.AddCanvas("Campaign Core New", SCREEN_MANAGER.white, coreX, 0, 114, subHeight, SortType.horizontal);
            subMenuCampaignNew = subMenu.elementList.Last();
            subMenuCampaignNew.AddButton("New World", SCREEN_MANAGER.white, 0, 0, 114, subHeight, new BasicButton.ClickEvent(actionOpenNewWorldDia), SCREEN_MANAGER.FF16, subButtonColor);

            // Each button is 40 px tall, so three cheat buttons plus Exit need 160, and Exit alone
            // needs 40.
            int exitHeight = CONFIG.enableCheatButtons ? 160 : 40;
            baseCanvas.Add(new Canvas("underlay", SCREEN_MANAGER.white, screenWidth - 200, screenHeight / 2 + 300, 0, 0, 120, exitHeight, SortType.vertical, new Color(0, 0, 0, 180)));
            GuiElement exitCanvas = baseCanvas.Last();
            if (CONFIG.enableCheatButtons)
            {
                exitCanvas.AddButton("Grant Profile", SCREEN_MANAGER.white, 0, 0, 120, 40, new BasicButton.ClickEvent(actionGrantProfile), SCREEN_MANAGER.FF14, Color.Orange);
                exitCanvas.AddButton("Grant Weapons", SCREEN_MANAGER.white, 0, 0, 120, 40, new BasicButton.ClickEvent(actionGrantWeapons), SCREEN_MANAGER.FF14, Color.Orange);
                exitCanvas.AddButton("Grant Modules", SCREEN_MANAGER.white, 0, 0, 120, 40, new BasicButton.ClickEvent(actionGrantModules), SCREEN_MANAGER.FF14, Color.Orange);
            }
            exitCanvas.AddButton("Exit", SCREEN_MANAGER.white, 0, 0, 120, 40, new BasicButton.ClickEvent(actionExit), SCREEN_MANAGER.FF20, CONFIG.textColorRed);
            // Exit is the last element added, so Last returns it. Its base colour is then replaced
            // with a dark translucent red.
            BasicButton exitButton = (BasicButton)exitCanvas.elementList.Last();
            Color exitColor = new Color(120, 0, 0, 120);
            exitButton.baseColor = exitColor;

            if (!CONFIG.openMP)
            {
                // Two 28 px buttons with a 4 px gap total 60 px, the canvas height. resize places
                // it just above the menu bar, aligned near the Arena button.
                baseCanvas.Add(new Canvas("underlay", SCREEN_MANAGER.white, 500, screenHeight / 2 - 10, 0, 0, 198, 60, SortType.vertical, new Color(0, 0, 0, 180)));
                profileMenu = baseCanvas.Last();
                profileMenu.AddButton("Select Ship", SCREEN_MANAGER.white, 0, 0, 198, 28, new BasicButton.ClickEvent(actionSelectProfile), SCREEN_MANAGER.FF16, subButtonColor);
                profileMenu.AddButton("Edit Ship", SCREEN_MANAGER.white, 0, 4, 198, 28, new BasicButton.ClickEvent(actionEditProfile), SCREEN_MANAGER.FF16, subButtonColor);
            }

            // Initial value. Init recomputes it each time the menu is entered, and
            // actionConfirmDelete clears it.
            if (Directory.Exists(Path.Combine(Directory.GetCurrentDirectory(), "worldsaves")))
            {
                saveExist = true;
            }
            else
            {
                saveExist = false;
            }

            // The subMenu child indices go 0 campaign, 1 arena, 2 settings, 3 extra and 4
            // new-world-only. The mouse-over handlers depend on this order.
            subMenu.setVisibilityFade(0, false);
            subMenu.setVisibilityFade(1, false);
            subMenu.setVisibilityFade(2, false);
            subMenu.setVisibilityFade(3, false);
            subMenu.setVisibilityFade(4, false);

            List<string> gpuList;
            // If the WMI query fails, the list is treated as empty and the GPU warning is left
            // out.
            try
            {
                // Asks WMI for the Name of every video controller, giving one string per adapter.
                gpuList = getComponent("Win32_VideoController", "Name");
            }
            catch
            {
                gpuList = new List<string>();
            }

            if (CONFIG.openMP)
            {
                disclaimer = "This is a limited duration TEST. It is not an MMO. We are hosting a single dedicated server to see how many people it can support and how stable it is. It might do nothing but crash, or it might not even connect, and there's no guarantee it will be fun. If it breaks then please rejoice, for you have created useful data! (Data not guaranteed to be recorded)";
            }
            else
            {
                disclaimer = CONFIG.mainMenuDisclaimerText;
            }

            // Placed provisionally here. resize centres it near the top of the screen.
            baseCanvas.Add(new Canvas("Declaimer under", SCREEN_MANAGER.white, screenWidth / 2 + 200, screenHeight / 2 - 400, 0, 0, 520, 160, SortType.vertical, new Color(0, 0, 0, 110)));
            declaimerCanv = baseCanvas.Last();
            declaimerCanv.AddTextBox(disclaimer, SCREEN_MANAGER.FF14, 0, 0, 520, 160, subButtonColor, VerticalAlignment.top, 18, 1f, 10f, 1f);

            // The profile button is added to baseCanvas like the canvases, so Update hit-tests it
            // and Draw casts it to Canvas with the others.
            baseCanvas.Add(new ProfileButton("N/A", screenWidth - 140, 80, 0, 0, 220, 80, new ProfileButton.ClickProfileEvent(OpenProfileScreen)));
            profileButton = (ProfileButton)baseCanvas.Last();

            // With one adapter or none the warning is not built, and GPUListWidget and
            // GPUPromptWidget stay null, which resize checks for.
            if (gpuList.Count > 1)
            {
                baseCanvas.Add(new Canvas("GPU List under", SCREEN_MANAGER.white, screenWidth / 2 + 200 + 200, screenHeight / 2 + 100, 0, 0, 220, 160, SortType.vertical, new Color(31, 34, 35, 200)));
                GPUListWidget = baseCanvas.Last();
                GPUListWidget.AddCanvas("List name under", SCREEN_MANAGER.white, 0, 0, 220, 30, SortType.horizontal);
                GPUListWidget.elementList.Last().addLabel("GPU list:", SCREEN_MANAGER.FF12, 4, 0, 200, 30, CONFIG.textBrightColor);
                String vendor = "";
                // These two flags decide which tutorial rows the prompt shows, based only on the
                // first word of each adapter name.
                bool hasNvidia = false;
                bool hasAmd = false;
                foreach (String gpu in gpuList)
                {
                    // The vendor is taken as the first word of the adapter name, which is also the
                    // whole name when there is no space. Only the exact words "NVIDIA" and "AMD"
                    // are recognised.
                    int vendorEnd = gpu.IndexOf(" ");
                    vendor = vendorEnd >= 0 ? gpu.Substring(0, vendorEnd) : gpu;
                    if (vendor == "NVIDIA")
                    {
                        hasNvidia = true;
                    }
                    else if (vendor == "AMD")
                    {
                        hasAmd = true;
                    }
                    // One 22 px label is added per adapter, in the order WMI returned them.
                    GPUListWidget.addLabel(gpu, SCREEN_MANAGER.FF14, 4, 0, 160, 22, subButtonColor);
                }

                baseCanvas.Add(new Canvas("GPU under", SCREEN_MANAGER.white, screenWidth / 2 + 200, screenHeight / 2 + 100, 0, 0, 420, 160, SortType.vertical, new Color(0, 0, 0, 160)));
                GPUPromptWidget = baseCanvas.Last();
                GPUPromptWidget.addLabel("multiple GPUs detected:", SCREEN_MANAGER.FF14, 4, 0, 220, 40, subButtonColor);
                GPUPromptWidget.addLabel("Please make sure to set application to use high performance GPU", SCREEN_MANAGER.FF12, 4, 0, 220, 24, CONFIG.textColorRed);
                // One vendor gets only its own tutorial link. Both vendors, or neither, get both
                // links.
                if (hasNvidia && !hasAmd)
                {
                    GuiElement nvidiaRow = GPUPromptWidget.AddCanvas("Nvidia", SCREEN_MANAGER.white, 0, 2, 420, 30, SortType.horizontal);
                    nvidiaRow.addLabel("Link to Nvidia GPU tutorial", SCREEN_MANAGER.FF12, 4, 0, 258, 30, subButtonColor);
                    nvidiaRow.AddButton("", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[274], 0, 0, 158, 30, new BasicButton.ClickEvent(actionVisitNvidia), iconColor);
                }
                else if (!hasNvidia && hasAmd)
                {
                    GuiElement amdRow = GPUPromptWidget.AddCanvas("Amd", SCREEN_MANAGER.white, 0, 2, 420, 30, SortType.horizontal);
                    amdRow.addLabel("Link to Nvidia AMD tutorial", SCREEN_MANAGER.FF12, 4, 0, 284, 30, subButtonColor);
                    amdRow.AddButton("", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[275], 0, 0, 132, 30, new BasicButton.ClickEvent(actionVisitAMD), iconColor);
                }
                else
                {
                    GuiElement nvidiaRow = GPUPromptWidget.AddCanvas("Nvidia", SCREEN_MANAGER.white, 0, 2, 420, 30, SortType.horizontal);
                    nvidiaRow.addLabel("Link to Nvidia GPU tutorial", SCREEN_MANAGER.FF12, 4, 0, 220, 30, subButtonColor);
                    nvidiaRow.AddButton("", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[274], 4, 0, 158, 30, new BasicButton.ClickEvent(actionVisitNvidia), iconColor);
                    GuiElement amdRow = GPUPromptWidget.AddCanvas("Amd", SCREEN_MANAGER.white, 0, 2, 420, 30, SortType.horizontal);
                    amdRow.addLabel("Link to Nvidia AMD tutorial", SCREEN_MANAGER.FF12, 4, 0, 132, 30, subButtonColor);
                    amdRow.AddButton("", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[275], 4, 0, 30, 30, new BasicButton.ClickEvent(actionVisitAMD), iconColor);
                }
                // Shows the description of the adapter the graphics device actually runs on, so
                // the player can compare it with the list.
                GPUPromptWidget.addLabel("Application is currently using: " + SCREEN_MANAGER.graphics.GraphicsDevice.Adapter.Description, SCREEN_MANAGER.FF12, 4, 0, 220, 40, CONFIG.textBrightColor);
            }

            Color popupColor = new Color(0, 0, 0, 150);
            // The delete popup starts hidden. Its label and a row of two 108 px buttons make up
            // its 82 px height.
            popupCanvas.Add(new Canvas("underlay", SCREEN_MANAGER.white, (screenWidth / 2) - ((int)popupAsize.X / 2), (screenHeight / 2) - ((int)popupAsize.Y / 2) - 120, 0, 0, (int)popupAsize.X, (int)popupAsize.Y, SortType.vertical, popupColor));
            popupDelete = popupCanvas.Last();
            popupDelete.addLabel("Confirm delete", SCREEN_MANAGER.FF20, 32, 0, 220, 40, subButtonColor);
            popupDelete.AddCanvas("Campaign Core New", SCREEN_MANAGER.white, 0, 2, (int)popupAsize.X, 40, SortType.horizontal);
            GuiElement deleteOptions = popupDelete.elementList.Last();
            deleteOptions.AddButton("Confirm", SCREEN_MANAGER.white, 0, 0, 108, 40, new BasicButton.ClickEvent(actionConfirmDelete), SCREEN_MANAGER.FF20, CONFIG.textColorRed);
            deleteOptions.AddButton("Cancel", SCREEN_MANAGER.white, 4, 0, 108, 40, new BasicButton.ClickEvent(actionCancelDelete), SCREEN_MANAGER.FF20, subButtonColor);
            popupDelete.isVisible = false;

            // Its Y here is 120 px above centre, and resize later centres it fully.
            popupCanvas.Add(new Canvas("load underlay", SCREEN_MANAGER.white, (screenWidth / 2) - ((int)popupLoadSize.X / 2), (screenHeight / 2) - ((int)popupLoadSize.Y / 2) - 120, 0, 0, (int)popupLoadSize.X, (int)popupLoadSize.Y, SortType.vertical, new Color(29, 37, 38, 195)));
            // Each button is 300 / 2 - 2 - 1 = 147 px wide. With a 2 px margin each, two buttons
            // take 298 px of the 300 px row.
            int loadWidth = 300;
            popupLoad = popupCanvas.Last();
            // The 2 px margin, the 358 px scroll area and the 40 px options row add up to the 400
            // px popup height.
            scrollLoadCanvas = (ScrollCanvas)popupLoad.AddScrollCanvas("load scroll", SCREEN_MANAGER.white, 0, 2, loadWidth, 358, SortType.vertical);
            GuiElement loadOptions = popupLoad.AddCanvas("options", SCREEN_MANAGER.white, 0, 0, loadWidth, 40, SortType.horizontal);
            loadOptions.AddButton("Load", SCREEN_MANAGER.white, 2, 2, loadWidth / 2 - 2 - 1, 36, new BasicButton.ClickEvent(loadGame), SCREEN_MANAGER.FF16, buttonColor);
            loadOptions.AddButton("Close", SCREEN_MANAGER.white, 2, 2, loadWidth / 2 - 2 - 1, 36, new BasicButton.ClickEvent(actionCloseLoad), SCREEN_MANAGER.FF16, buttonColor);

            // 300 by 80: a 40 px name field above a 40 px row of two 150 px buttons. The position
            // 600, 600 is provisional until resize.
            popupCanvas.Add(new Canvas("new world can", SCREEN_MANAGER.white, 600, 600, 0, 0, 300, 80, SortType.vertical, new Color(14, 18, 19, 245)));
            popupNewWorld = popupCanvas.Last();
            // Adding the field to inputFieldList is what routes typed characters into it.
            inputFieldList.Add(popupNewWorld.AddInputField("Enter name", SCREEN_MANAGER.white, 0, 0, 300, 40, null, SCREEN_MANAGER.FF14, CONFIG.textBrightColor, TextInputType.chars));
            GuiElement newWorldOptions = popupNewWorld.AddCanvas("new world options", SCREEN_MANAGER.white, 0, 0, 300, 40, SortType.horizontal);
            newWorldOptions.AddButton("Accept", SCREEN_MANAGER.white, 0, 0, 150, 40, new BasicButton.ClickEvent(actionStartNewWorld), SCREEN_MANAGER.FF16, CONFIG.textBrightColor);
            newWorldOptions.AddButton("Cancel", SCREEN_MANAGER.white, 0, 0, 150, 40, new BasicButton.ClickEvent(actionCancelNewWorld), SCREEN_MANAGER.FF16, CONFIG.textBrightColor);

            // Four 240 px buttons with three 10 px gaps make 240 * 4 + 30 = 990, the canvas width.
            secondCanvas.Add(new Canvas("Arena Core", SCREEN_MANAGER.white, screenWidth / 2 - 495, screenHeight / 2 + 200, 0, 0, 990, 142, SortType.horizontal, new Color(0, 0, 0, 190)));
            arenaMenu = secondCanvas.Last();
            // Each picker button calls one of the preset methods, which set the arena key and grid
            // cell and then share actionTestArena.
            BasicButton redButton = (BasicButton)arenaMenu.AddButton("Arena Red", SCREEN_MANAGER.MenuArt[297], 0, 0, 240, 142, new BasicButton.ClickEvent(actionStartRedArena));
            redButton.lowAlpha = 200;
            redButton.highAlpha = 255;
            BasicButton greyButton = (BasicButton)arenaMenu.AddButton("Arena Grey", SCREEN_MANAGER.MenuArt[298], 10, 0, 240, 142, new BasicButton.ClickEvent(actionStartGreyArena));
            greyButton.lowAlpha = 200;
            greyButton.highAlpha = 255;
            BasicButton greenButton = (BasicButton)arenaMenu.AddButton("Arena Green", SCREEN_MANAGER.MenuArt[300], 10, 0, 240, 142, new BasicButton.ClickEvent(actionStartGreenArena));
            greenButton.lowAlpha = 200;
            greenButton.highAlpha = 255;
            BasicButton blueButton = (BasicButton)arenaMenu.AddButton("Arena Blue", SCREEN_MANAGER.MenuArt[299], 10, 0, 240, 142, new BasicButton.ClickEvent(actionStartBlueArena));
            blueButton.lowAlpha = 200;
            blueButton.highAlpha = 255;

            popupLoad.isVisible = false;
            popupNewWorld.isVisible = false;
            // Everything built here starts hidden. The picker uses the fade form, so it can later
            // fade in on hover.
            arenaMenu.setVisibilityFadeSelf(false);
        }

        /// <summary>
        /// Each arena preset sets the backdrop key and the grid cell, then starts through the
        /// shared sandbox path. The values have to be set before actionTestArena reads them.
        /// </summary>
        public void actionStartRedArena(Object sender)
        {
            // The first value is overwritten right away, so only (11,11,11) is used.
            arenaKey = new Color(6,6,6);
            arenaKey = new Color(11, 11, 11);
            arenaGridX = 27;
            arenaGridY = 32;
            actionTestArena(sender);
        }

        /// <summary>
        /// The four presets differ only in key and grid X. Grid Y is 32 for all of them.
        /// </summary>
        public void actionStartGreyArena(Object sender)
        {
            arenaKey = new Color(9, 9, 9);
            arenaGridX = 31;
            arenaGridY = 32;
            actionTestArena(sender);
        }

        public void actionStartGreenArena(Object sender)
        {
            arenaKey = new Color(7, 7, 7);
            arenaGridX = 38;
            arenaGridY = 32;
            actionTestArena(sender);
        }

        public void actionStartBlueArena(Object sender)
        {
            arenaKey = new Color(10, 10, 10);
            arenaGridX = 33;
            arenaGridY = 32;
            actionTestArena(sender);
        }

        /// <summary>
        /// Closes without applying anything. The values typed in the dialog are simply left
        /// unapplied.
        /// </summary>
        public void actionCloseSettings(Object sender)
        {
            popupActive = false;
            popupSettingsRoot.isVisible=false;
        }
        
        /// <summary>
        /// Apply runs first, so if applySettings throws while parsing a resolution field, the lines
        /// that close the popup are not reached and it stays open.
        /// </summary>
        public void actionApplyCloseSettings(Object sender)
        {
            applySettings(null);
            popupActive = false;
            popupSettingsRoot.isVisible = false;
        }

        /// <summary>
        /// Formats total play seconds as days, hours and minutes, each padded to two digits. For
        /// example, 100000 seconds gives 1 day, 3 hours and 46 minutes, shown as 01d:03h:46m.
        /// Seconds are dropped.
        /// </summary>
        public void refreshProfile(Object sender)
        {
            TimeSpan elapsed = TimeSpan.FromSeconds(CHARACTER_DATA.playTime);
            String playTime = String.Format("{0:D2}d:{1:D2}h:{2:D2}m", elapsed.Days, elapsed.Hours, elapsed.Minutes);

            this.profileButton.SetData(CHARACTER_DATA.selected, playTime);
        }

        /// <summary>
        /// Callback passed to WidgetSettings. It only clears popupActive, so the base canvases take
        /// input again.
        /// </summary>
        public void closeSettings(Object sender)
        {
            popupActive = false;
        }
        public void actionOpenLoad(Object sender)
        {
            popupActive = true;
            // The list is cleared and built again from the *.wdb files each time the popup opens.
            // The folder is created first, so GetFiles never fails on a missing directory.
            scrollLoadCanvas.elementList.Clear();
            if (!Directory.Exists(Path.Combine(Directory.GetCurrentDirectory(), "worldsaves")))
            {
                Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "worldsaves"));
            }
            DirectoryInfo d = new DirectoryInfo(Path.Combine(Directory.GetCurrentDirectory(), "worldsaves"));
            // GetFiles gives no order guarantee and the result is not sorted here, so the entries
            // appear in whatever order the file system returns.
            FileInfo[] Files = d.GetFiles("*.wdb");
            foreach (FileInfo file in Files)
            {
                DateTime dateModified = file.LastWriteTime;
                // The date is formatted with a fixed en-US culture, so the list looks the same
                // whatever the system locale is.
                String dataPretty = dateModified.ToString("f", CONFIG.culture_en_US);

                // Each entry is 286 px wide inside the 300 px scroll area, with a 4 px gap above.
                // selectEntry is the click callback that records which entry is focused.
                this.scrollLoadCanvas.AddSaveEntry(Path.GetFileNameWithoutExtension(file.Name), dataPretty, CoOpSpRpG.SCREEN_MANAGER.white, 0, 4, 286, 52, CoOpSpRpG.SortType.vertical, this.selectEntry, null);

            }
            popupLoad.isVisible = true;
        }

        /// <summary>
        /// Only records the entry. Loading waits for the Load button.
        /// </summary>
        void selectEntry(SaveEntry entry)
        {
            focusedSave = entry;
        }

        public void actionCloseLoad(Object sender)
        {
            popupActive = false;
            popupLoad.isVisible = false;
        }

        /// <summary>
        /// Does nothing until an entry has been clicked, so pressing Load on a fresh list is
        /// ignored.
        /// </summary>
        void loadGame(GuiElement inp)
        {
            if (focusedSave != null)
            {
                // The entry name is the file name without its extension. The load screen is
                // expected to add the folder and the extension again.
                String path = this.focusedSave.name;
                this.databaseLoadSpecified(path);
            }
        }
        /// <summary>
        /// The load screen's fields are filled before goto_screen, so they are set when that screen
        /// takes over. continueFileName is set too, so Continue reopens this world later in the
        /// session.
        /// </summary>
        private void databaseLoadSpecified(String filename)
        {
            LoadingWorldScreen loadScreen = SCREEN_MANAGER.get_screen("loadWorld") as LoadingWorldScreen;
            loadScreen.mode = LoadScreenType.database_continue;
            loadScreen.loadSelectName = filename;
            CHARACTER_DATA.continueFileName = loadScreen.loadSelectName;
            loadScreen.loadSelectSet = true;
            CoOpSpRpG.SCREEN_MANAGER.goto_screen("loadWorld");
            // The Left Shift state comes from the last UpdateInput call, which only runs while the
            // game window is active.
            if (newState.IsKeyDown(Keys.LeftShift))
            {
                PLAYER.debugMode = true;
            }
            else
            {
                PLAYER.debugMode = false;
            }
        }

        /// <summary>
        /// Same hand-off as databaseLoadSpecified but in nuke_load_game mode, and it leaves
        /// continueFileName unchanged.
        /// </summary>
        private void nukeCurrentGameLoadSave(String filename)
        {
            LoadingWorldScreen loadScreen = SCREEN_MANAGER.get_screen("loadWorld") as LoadingWorldScreen;
            loadScreen.mode = LoadScreenType.nuke_load_game;
            loadScreen.loadSelectName = filename;
            loadScreen.loadSelectSet = true;
            CoOpSpRpG.SCREEN_MANAGER.goto_screen("loadWorld");
            if (newState.IsKeyDown(Keys.LeftShift))
            {
                PLAYER.debugMode = true;
            }
            else
            {
                PLAYER.debugMode = false;
            }
        }

        public void OpenProfileScreen(GuiElement sender)
        {
            widgetProfile.Open();
        }

        /// <summary>
        /// This runs a WMI query over root\CIMV2 and returns one property of every instance as a
        /// string. A null property becomes an empty string.
        /// </summary>
        private List<string> getComponent(string hwclass, string syntax)
        {
            List<string> list = new List<string>();

            // Selects every property of every instance of hwclass, and only the one named by
            // syntax is kept.
            ManagementObjectSearcher mos = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM " + hwclass);

            // Get runs the query. A WMI failure throws out of this method, and createElements
            // catches it and uses an empty list.
            foreach (ManagementObject mo in mos.Get())
                list.Add(Convert.ToString(mo[syntax]));

            return list;
        }

        /// <summary>
        ///  Please apply settings no matter what
        /// </summary>
        /// <param name="sender"></param>
        public void applySettings(Object sender)
        {
            // Starting at 720 keeps maxHeight at least equal to the Y lower bound even if every
            // display mode is shorter.
            int maxHeight = 720;
            int maxWidth = 0;
            // Height keeps the tallest monitor, starting from 720. Width adds up the widths of all
            // monitors, so a window may span several screens. For example, two 1920x1080 monitors
            // give 3840 wide by 1080 high.
            for (int i = 0; i < GraphicsAdapter.Adapters.Count; i++)
            {
                maxHeight = Math.Max(maxHeight, GraphicsAdapter.Adapters[i].CurrentDisplayMode.Height);
                maxWidth = maxWidth + GraphicsAdapter.Adapters[i].CurrentDisplayMode.Width;
            }

            // Typed values are parsed as floats and then truncated to whole numbers. The lower
            // bounds are 1280 and 720. The upper bound for width is the total desktop width. With
            // one monitor narrower than 1280, Clamp gives maxWidth, since its max is applied last.
            // Text that cannot be parsed throws here, before any setting is applied.
            CONFIG.fpreferredResX = MathHelper.Clamp((int)float.Parse(settings_FS_X.inputFieldValue), 1280, maxWidth);
            CONFIG.fpreferredResY = MathHelper.Clamp((int)float.Parse(settings_FS_Y.inputFieldValue), 720, maxHeight);
            CONFIG.preferredResX = MathHelper.Clamp((int)float.Parse(settings_Win_X.inputFieldValue), 1280, maxWidth);
            CONFIG.preferredResY = MathHelper.Clamp((int)float.Parse(settings_Win_Y.inputFieldValue), 720, maxHeight);

            // The three post-process toggles are copied straight from their checkbox states.
            CONFIG.lightShafts = settings_Post_LightShafts.state;
            CONFIG.bloom = settings_Post_Bloom.state;
            CONFIG.fxaa = settings_Post_FXAA.state;

            // If no background quality radio is set, the code falls back to Full.
            if (settings_BCG_Full.state)
            {
                CONFIG.backdropQuality = BackdropRenderQuality.ultra;
            }
            else if (settings_BCG_Limited.state)
            {
                CONFIG.backdropQuality = BackdropRenderQuality.medium;
            }
            else if (settings_BCG_Low.state)
            {
                CONFIG.backdropQuality = BackdropRenderQuality.potato;
            }
            else
            {
                CONFIG.backdropQuality = BackdropRenderQuality.ultra;
            }

            CONFIG.autoSave = settings_Autosave.state;
            SCREEN_MANAGER.showUI = settings_showGUI.state;
            CONFIG.arrowDragging = settings_dragArrow.state;
            CONFIG.floatyNumbers = settings_floatText.state;
            CONFIG.hardwareCursor = settings_hwCursor.state;
            // Sound and music volumes are passed to SOUND, not written to CONFIG here.
            // loadSettings reads them back from CONFIG.volume and CONFIG.musicVolume.
            SOUND.setVolume(settings_sfxVolume.currentValue);
            SOUND.setMusicVolume(settings_musicVolume.currentValue);
            CONFIG.minCameraDist = settings_minCameraDist.currentValue;
            // Interior light has two levels, and anything other than Full being checked gives
            // normal.
            if (settings_Interior_Full.state)
            {
                CONFIG.interiorLight = InteriorQuality.high;
            }
            else
            {
                CONFIG.interiorLight = InteriorQuality.normal;
            }

            // Only the Centered toggle is read. The Unlocked toggle is shown in loadSettings as
            // its opposite but does not affect what is saved.
            if (settings_cameraCentered.state)
            {
                CONFIG.lockViewCam = true;
            }
            else
            {
                CONFIG.lockViewCam = false;
            }

            // The three window-mode checks are independent. If more than one toggle is on, the
            // last one to match wins, in the order fullscreen, borderless, windowed.
            if (settings_FullScreen.state)
            {
                CONFIG.switchToFullScreen();
                CONFIG.windowMode = WindowMode.fullscreen;
                CONFIG.borderless = false;
            }

            if (settings_Borderless.state)
            {
                CONFIG.switchToBorderless();
                CONFIG.windowMode = WindowMode.borderless;
                CONFIG.borderless = true;
            }

            if (settings_Windowed.state)
            {
                CONFIG.switchToWindowed();
                CONFIG.windowMode = WindowMode.windowed;
                CONFIG.borderless = false;
            }

            // Settings are marked as changed and saved before the backdrop is flushed, so the
            // backdrop is rebuilt with the new quality.
            CONFIG.configChanged = true;

            // Saving happens after every CONFIG field above is set, so the stored file holds the
            // whole new state, including the window mode just switched.
            CONFIG.save();

            BACKDROP.flush();
        }

        /// <summary>
        ///  Please load settings gonna use this when I open the settings menu
        /// </summary>
        public void loadSettings()
        {
            // Borderless is not a graphics-device mode, so it is detected from the game window.
            var form = SCREEN_MANAGER.game.Window;
            // The first matching case sets its toggle. Full screen is checked on the graphics
            // manager, and borderless is checked only when not full screen.
            if (SCREEN_MANAGER.graphics.IsFullScreen)
            {
                settings_FullScreen.state = true;
            }
            else if (!SCREEN_MANAGER.graphics.IsFullScreen && form.IsBorderless)
            {
                settings_Borderless.state = true;
            }
            else
            {
                settings_Windowed.state = true;
            }
            // The four resolution fields show the stored preferred sizes as text, and
            // applySettings parses them back with float.Parse.
            this.settings_FS_X.inputFieldValue = CONFIG.fpreferredResX.ToString(CONFIG.culture_en_US);
            this.settings_FS_Y.inputFieldValue = CONFIG.fpreferredResY.ToString(CONFIG.culture_en_US);
            this.settings_Win_X.inputFieldValue = CONFIG.preferredResX.ToString(CONFIG.culture_en_US);
            this.settings_Win_Y.inputFieldValue = CONFIG.preferredResY.ToString(CONFIG.culture_en_US);
            this.settings_Post_LightShafts.state = CONFIG.lightShafts;
            this.settings_Post_Bloom.state = CONFIG.bloom;
            this.settings_Post_FXAA.state = CONFIG.fxaa;

            // The five stored quality levels map onto three radios. UltraLimited shows as Full,
            // and Reduced shows as Limited. Saving from the dialog then writes only Full, Limited
            // or Low.
            switch (CONFIG.backdropQuality)
            {
                case BackdropRenderQuality.ultra:
                    settings_BCG_Full.state = true;
                    settings_BCG_Limited.state = false;
                    settings_BCG_Low.state = false;
                    break;
                //intermingle
                case BackdropRenderQuality.high:
                    settings_BCG_Full.state = true;
                    settings_BCG_Limited.state = false;
                    settings_BCG_Low.state = false;
                    break;
                case BackdropRenderQuality.medium:
                    settings_BCG_Full.state = false;
                    settings_BCG_Limited.state = true;
                    settings_BCG_Low.state = false;
                    break;
                //intermingle
                case BackdropRenderQuality.low:
                    settings_BCG_Full.state = false;
                    settings_BCG_Limited.state = true;
                    settings_BCG_Low.state = false;
                    break;
                case BackdropRenderQuality.potato:
                    settings_BCG_Full.state = false;
                    settings_BCG_Limited.state = false;
                    settings_BCG_Low.state = true;
                    break;
            }

            // Only the two known interior levels are mapped. Any other stored value leaves both
            // radios as they were.
            switch (CONFIG.interiorLight)
            {
                case InteriorQuality.high:
                    settings_Interior_Full.state = true;
                    settings_Interior_Normal.state = false;
                    break;
                case InteriorQuality.normal:
                    settings_Interior_Full.state = false;
                    settings_Interior_Normal.state = true;
                    break;
            }

            this.settings_Autosave.state = CONFIG.autoSave;
            this.settings_showGUI.state = SCREEN_MANAGER.showUI;
            this.settings_dragArrow.state = CONFIG.arrowDragging;
            this.settings_floatText.state = CONFIG.floatyNumbers;
            this.settings_hwCursor.state = CONFIG.hardwareCursor;
            // The sliders start from the stored volumes. Their values are written back through
            // SOUND only when Apply is pressed.
            this.settings_sfxVolume.currentValue = CONFIG.volume;
            this.settings_musicVolume.currentValue = CONFIG.musicVolume;
            // The two camera radios mirror the one lockViewCam flag, so exactly one of them starts
            // checked.
            this.settings_cameraUnlocked.state = !CONFIG.lockViewCam;
            this.settings_cameraCentered.state = CONFIG.lockViewCam;
            // The slider is clamped to the range 450 to 1500, so a stored value outside it is
            // pulled back in when shown. The stored value is only overwritten once Apply is
            // pressed.
            this.settings_minCameraDist.currentValue = MathHelper.Clamp(CONFIG.minCameraDist, 450,1500);
        }

        private void actionConfirmDelete(Object sender)
        {
            // Deleting removes the whole worldsaves folder, with every world in it. Errors are
            // ignored, yet saveExist is still cleared. The campaign submenu is then shown again so
            // it matches the new state.
            if (Directory.Exists(Path.Combine(Directory.GetCurrentDirectory(), "worldsaves")))
            {
                try
                {
                    Directory.Delete(Path.Combine(Directory.GetCurrentDirectory(), "worldsaves"), true);
                }
                catch
                {

                }
                saveExist = false;
                // With saveExist now false, mouseOverCampaign switches the submenu row to the New
                // World only set, so Continue and Load disappear at once.
                mouseOverCampaign(null);
            }
            popupActive = false;
            popupDelete.isVisible = false;
        }

        private void actionCancelDelete(Object sender)
        {
            popupActive = false;
            popupDelete.isVisible = false;
        }



        private void actionCancelNewWorld(Object sender)
        {
            popupActive = false;
            popupNewWorld.isVisible = false;
        }

        /// <summary>
        /// When profiles have not loaded yet, the loading screen is shown instead of the selector.
        /// </summary>
        private void actionSelectProfile(Object sender)
        {
            SCREEN_MANAGER.GameSounds[1].play();
            if (SCREEN_MANAGER.profilesLoaded)
            {
                SCREEN_MANAGER.goto_screen("profileSelect");
            }
            else
            {
                SCREEN_MANAGER.goto_screen("loading");
            }
        }
        /// <summary>
        /// Three outcomes: the loading screen if assets are not loaded, the fitting screen with a
        /// selected profile, or the profile selector with a message otherwise.
        /// </summary>
        private void actionEditProfile(Object sender)
        {
            if (SCREEN_MANAGER.loaded)
            {
                SCREEN_MANAGER.GameSounds[1].play();
                if (PLAYER.profile != null)
                {
                    SCREEN_MANAGER.goto_screen("fitting");
                }
                else
                {
                    // debug1 is drawn at the top-left corner by this screen's Draw, so the message
                    // stays visible until something replaces or clears it.
                    SCREEN_MANAGER.debug1 = "You need to have a ship profile selected.";
                    SCREEN_MANAGER.goto_screen("profileSelect");
                }
            }
            else
            {
                SCREEN_MANAGER.goto_screen("loading");
            }
        }

        /// <summary>
        /// Shows the name popup and blocks base input. Only Accept with a usable name or Cancel
        /// closes it.
        /// </summary>
        private void actionOpenNewWorldDia(Object sender)
        {
            popupActive = true;
            popupNewWorld.isVisible = true;
        }

        private void actionStartNewWorld(Object sender)
        {
            // Holding Left Shift while accepting starts the new world in debug mode and also skips
            // the intro.
            if (newState.IsKeyDown(Keys.LeftShift))
            {
                PLAYER.debugMode = true;
                CONFIG.skipIntro = true;
            }
            else
            {
                PLAYER.debugMode = false;
            }
            // The genome is taken from character data before the load screen is set up, whether or
            // not the name is accepted below.
            PLAYER.genome = CHARACTER_DATA.getGenome();
            LoadingWorldScreen loadScreen = SCREEN_MANAGER.get_screen("loadWorld") as LoadingWorldScreen;
            // The name is used exactly as typed, with no trimming, so a name made only of spaces
            // passes the empty check below.
            loadScreen.loadSelectName = this.inputFieldList[0].inputFieldValue;
            loadScreen.mode = LoadScreenType.make_new_game;
            // A refused name keeps the popup open with the name typed, so the player can change it
            // or cancel; only an accepted name is kept for Continue.
            if (loadScreen.loadSelectName != null)
            {
                if (loadScreen.loadSelectName != "")
                {
                    // A world counts as existing when the file <name>.wdb is found under
                    // worldsaves in the current directory. This is the same folder and extension
                    // that the load list reads.
                    if (!File.Exists(Path.Combine(Directory.GetCurrentDirectory(), "worldsaves", loadScreen.loadSelectName + ".wdb")))
                    {
                        // The field is cleared and the popup hidden, but popupActive stays set
                        // here. Init clears it through actionCloseLoad when the menu is entered
                        // again.
                        inputFieldList[0].inputFieldValue = "";
                        this.popupNewWorld.isVisible = false;
                        // Recording the name here means Continue will reload this new world once
                        // it exists.
                        CHARACTER_DATA.continueFileName = loadScreen.loadSelectName;
                        CoOpSpRpG.SCREEN_MANAGER.goto_screen("loadWorld");
                    }
                    else
                    {
                        SCREEN_MANAGER.alerts.Enqueue("World name already exists");
                    }
                }
                else
                {
                    SCREEN_MANAGER.alerts.Enqueue("Please enter a world name");
                }
            }
            else
            {
                SCREEN_MANAGER.alerts.Enqueue("Please enter a world name");
            }
        }

        private void continueGame(Object sender)
        {
            String path = CHARACTER_DATA.continueFileName;
            // Continue does nothing when no world has been played this session, because
            // continueFileName is null.
            if (path != null)
            {
                SCREEN_MANAGER.GameSounds[1].play();
                // Same load-screen hand-off as databaseLoadSpecified, but debug mode is chosen
                // before the screen switch here.
                LoadingWorldScreen loadScreen = SCREEN_MANAGER.get_screen("loadWorld") as LoadingWorldScreen;
                loadScreen.mode = LoadScreenType.database_continue;
                loadScreen.loadSelectName = path;
                loadScreen.loadSelectSet = true;
                if (newState.IsKeyDown(Keys.LeftShift))
                {
                    PLAYER.debugMode = true;
                }
                else
                {
                    PLAYER.debugMode = false;
                }
                CoOpSpRpG.SCREEN_MANAGER.goto_screen("loadWorld");
            }
        }

        private void actionVideoAudio(Object sender)
        {
            SCREEN_MANAGER.GameSounds[1].play();
            SCREEN_MANAGER.push_screen("settings");
        }

        private void actionExit(Object sender)
        {
            SCREEN_MANAGER.GameSounds[1].play();
            SCREEN_MANAGER.exit();
        }

        /// <summary>
        /// Opens the settings widget and marks a popup active. This stops base input and makes Draw
        /// show the dark overlay and the settings. The delete popup is hidden so it cannot show
        /// underneath.
        /// </summary>
        private void actionGameplay(Object sender)
        {
            SCREEN_MANAGER.GameSounds[1].play();
            this.settings.OpenSettings();
            popupActive = true;
            popupDelete.isVisible = false;
        }

        /// <summary>
        /// Writes one dictionary-add source line per distinct hull hash, built from the AI hull
        /// textures at indices 14 to 111, into nameDictionary.txt under a Dumps folder.
        /// </summary>
        private void getHash()
        {
            // The writer is opened before the try block, so if the Dumps folder is missing the
            // exception leaves the method before any hull is read.
            StreamWriter debugStream = new StreamWriter(Path.Combine(Directory.GetCurrentDirectory(), "Dumps", "nameDictionary.txt"));

            Texture2D tex;
            //loop through different ship hull sets
            Dictionary<String, String> dict = new Dictionary<String, String>();
            Color transKey = new Color(0, 0, 0, 0);
            // The loop covers hull sets 14 to 111. Any set that fails, for example a missing
            // texture, is skipped without a message.
            for (int u = 14; u <= 111; u++)
            {
                try
                {
                    //initialise top result
                    Color[] result = new Color[SHIPBAG.aiTops[u].Width*SHIPBAG.aiTops[u].Height];
                    SHIPBAG.aiTops[u].GetData<Color>(result);
                    tex = SHIPBAG.aiTops[u];
                    // All the arrays are sized from the height of the top texture. A layer of a
                    // different height makes GetData throw, and that set is skipped.
                    Color[] emitResult = new Color[SHIPBAG.aiEmits[u].Width * SHIPBAG.aiTops[u].Height];
                    SHIPBAG.aiEmits[u].GetData<Color>(emitResult);
                    Color[] specResult = new Color[SHIPBAG.aiSpecs[u].Width * SHIPBAG.aiTops[u].Height];
                    SHIPBAG.aiSpecs[u].GetData<Color>(specResult);
                    Color[] normResult = new Color[SHIPBAG.aiNorms[u].Width * SHIPBAG.aiTops[u].Height];
                    SHIPBAG.aiNorms[u].GetData<Color>(normResult);
                    Color[] botResult = new Color[SHIPBAG.aiBots[u].Width * SHIPBAG.aiTops[u].Height];
                    SHIPBAG.aiBots[u].GetData<Color>(botResult);

                    //standardisation of data
                    //apply default sizing to data
                    for (int x=0;x<result.Length;x++)
                    {
                        //remove default texture
                        if (botResult[x].R == 255 && botResult[x].G == 255 && botResult[x].B == 255)
                        {
                            botResult[x] = transKey;
                        }
                        //check for tile block by checking if the tile color is non zero
                        if (botResult[x].R != 0 || botResult[x].G != 0 || botResult[x].B != 0)
                        {
                            if (!TILEBAG.isShieldTileColor(ref botResult[x]))//check for shield tile
                            {
                                //restore top
                                result[x].A = 255;
                            }
                            else
                            {
                                result[x] = transKey;
                            }
                        }
                        else
                        {
                            result[x] = transKey;
                        }
                        //turn bot blocks to max
                        if (botResult[x].R != 0 || botResult[x].G != 0 || botResult[x].B != 0)
                        {
                            botResult[x].A = 255;
                        }
                    }

                    //generate hash
                    string hash = Hull.makeShipHash(result, emitResult, specResult, normResult);
                    //get Dictionary (Key, Values) -- make sure not to repeat key entires
                    if (!dict.ContainsKey(hash))
                    {
                        dict.Add(hash, tex.Name);
                        debugStream.WriteLine("shipNameDic.Add(\""+hash+"\",\""+tex.Name+"\");");
                    }
                }
                catch
                {

                }
            }
            // Failures inside the loop are caught per hull set, so the writer is closed whenever
            // it was opened successfully.
            debugStream.Close();
        }

        private void actionKeybinds(Object sender)
        {
            SCREEN_MANAGER.GameSounds[1].play();
            SCREEN_MANAGER.push_screen("keys");
        }

        private void actionSurvivalArena(Object sender)
        {
            SCREEN_MANAGER.GameSounds[1].play();
            // A profile screen is only sent to when profiles are loaded and none is selected. If
            // profiles are not loaded yet, the loading screen is shown instead.
            if (PLAYER.profile == null && SCREEN_MANAGER.profilesLoaded)
            {
                SCREEN_MANAGER.goto_screen("profileSelect");
            }
            else
            {
                if (!SCREEN_MANAGER.loaded)
                {
                    SCREEN_MANAGER.goto_screen("loading");
                }
                else
                {
                    // If enterShip returns false, nothing happens and the menu stays open with no
                    // message.
                    if (PLAYER.enterShip())
                    {
                        PLAYER.currentWorld = new World();
                        // The seed is chosen at random in the range [-1000, 1000).
                        PLAYER.currentWorld.seed = -1000f + (float)(RANDOM.NextDouble() * 2000);
                        BattleSessionSA tempSession = new BattleSessionSA();

                        PLAYER.currentSession = tempSession;

                        //hmm can change stuff before HUD starts taking over
                        PLAYER.currentShip.setID(2);
                        PLAYER.currentShip.setFaction(2);
                        PLAYER.currentSession.addLocalShip(PLAYER.currentShip, CoOpSpRpG.SessionEntry.preexisting);

                        PLAYER.debugMode = false;

                        // Survival always uses grid cell 315, -183, with the ship at the local
                        // origin of that cell.
                        PLAYER.currentShip.grid.X = 315;
                        PLAYER.currentShip.grid.Y = -183;

                        PLAYER.currentShip.position.X = 0;
                        PLAYER.currentShip.position.Y = 0;

                        // Every crew member except the player's avatar is removed from the current
                        // cosm before the arena starts. TryRemove on a ConcurrentDictionary is
                        // allowed while it is being enumerated.
                        foreach (Crew faune in PROCESS_REGISTER.currentCosm.crew.Values)
                        {
                            if (faune != PLAYER.avatar)
                            {
                                Crew trash;
                                PROCESS_REGISTER.currentCosm.crew.TryRemove(faune.id, out trash);
                            }
                        }

                        // The session grid is assigned after the ship grid is set, so both hold
                        // the survival cell.
                        PLAYER.currentSession.grid = PLAYER.currentShip.grid;
                        // Terrain is built by the survival session itself with a fixed key, not
                        // through the world as the sandbox does.
                        tempSession.buildTerrain(new Color(4, 4, 4));

                        // The avatar is given an Extinguisher in its first slot before the cosm is
                        // set up.
                        PLAYER.avatar.placeInFirstSlot(new Extinguisher());
                        PROCESS_REGISTER.currentCosm.rearm = true;
                        PROCESS_REGISTER.currentCosm.init();
                        // Processing starts only after the cosm is initialised, and the backdrop
                        // is loaded for the same grid cell before the screen switch.
                        PROCESS_REGISTER.start();

                        BACKDROP.loadNow(PLAYER.currentShip.grid);

                        CoOpSpRpG.SCREEN_MANAGER.goto_screen("Ship Navigation");
                    }
                }
            }
        }

        /// <summary>
        /// The arena picker canvas in secondCanvas. It is shown by hovering Sandbox and hidden by
        /// the Campaign, Settings and Extra hover handlers.
        /// </summary>
        GuiElement arenaMenu;//popups

        private void actionArenaChoice(Object sender)
        {
            arenaMenu.setVisibilityFadeSelf(true);
        }

        /// <summary>
        /// These defaults match the Blue preset, so Sandbox started straight from the submenu uses
        /// that arena.
        /// </summary>
        Color arenaKey = new Color(10, 10, 10);
        int arenaGridX = 33;
        int arenaGridY = 32;

        /// <summary>
        /// Shared by Sandbox and the four presets. It reads arenaKey, arenaGridX and arenaGridY, so
        /// a preset sets them first. Without a preset the field defaults apply.
        /// </summary>
        private void actionTestArena(Object sender)
        {
            SCREEN_MANAGER.GameSounds[1].play();
            if (PLAYER.profile == null && SCREEN_MANAGER.profilesLoaded)
            {
                SCREEN_MANAGER.goto_screen("profileSelect");
            }
            else
            {
                if (!SCREEN_MANAGER.loaded)
                {
                    SCREEN_MANAGER.goto_screen("loading");
                }
                else
                {
                    if (PLAYER.enterShip())
                    {
                        // The arena world gets the stored key as its default backdrop, and the
                        // same key is passed for the session terrain below.
                        PLAYER.currentWorld = new WorldArena();
                        PLAYER.currentWorld.defaultBackdrop = arenaKey;
                        PLAYER.currentSession = new BattleSessionTA();

                        // ID and faction are set before the ship is added to the session, since
                        // the session reads them when it registers the ship.
                        PLAYER.currentShip.setID(2);
                        PLAYER.currentShip.setFaction(2); 

                        // Debug mode is always on in this arena, whatever keys are held.
                        PLAYER.debugMode = true;

                        PLAYER.currentShip.grid.X = arenaGridX;
                        PLAYER.currentShip.grid.Y = arenaGridY;

                        PLAYER.currentShip.position.X = 0;
                        PLAYER.currentShip.position.Y = 0;
                        PLAYER.currentSession.grid = PLAYER.currentShip.grid;
                        // Terrain and clouds are built, and the session is entered, before the
                        // ship is added with fly-in entry.
                        PLAYER.currentWorld.getSimpleSessionTerrain(PLAYER.currentSession, arenaKey);
                        PLAYER.currentSession.buildCloudGeometry();

                        PLAYER.currentWorld.enterSession(PLAYER.currentSession);
                        PLAYER.currentSession.addLocalShip(PLAYER.currentShip, SessionEntry.flyin);

                        // The cosm is marked to rearm and set up again before the process register
                        // starts.
                        PROCESS_REGISTER.currentCosm.rearm = true;
                        PROCESS_REGISTER.currentCosm.init();
                        PROCESS_REGISTER.start();


                        CoOpSpRpG.SCREEN_MANAGER.goto_screen("Ship Navigation");
                    }
                }
            }
        }

        private void actionVisitDiscord(Object sender)
        {
            SCREEN_MANAGER.GameSounds[1].play();
            // UseShellExecute makes the system open the address with its default handler. It has
            // to be set, since it defaults to false on .NET Core and later.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://chat.example/invite") { UseShellExecute = true });
        }

        private void actionVisitTwitter(Object sender)
        {
            SCREEN_MANAGER.GameSounds[1].play();
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://social.example/gamedevs") { UseShellExecute = true });
        }

        private void actionVisitFacebook(Object sender)
        {
            SCREEN_MANAGER.GameSounds[1].play();
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://community.example/gamepage/") { UseShellExecute = true });
        }

        private void actionVisitAMD(Object sender)
        {
            SCREEN_MANAGER.GameSounds[1].play();
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://www.abvent.com/support/faq/1606-how-to-change-graphics-card-settings-to-use-your-dedicated-gpu-with-artlantis-on-windows-computer.html") { UseShellExecute = true });
        }

        private void actionVisitNvidia(Object sender)
        {
            SCREEN_MANAGER.GameSounds[1].play();
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://wiki.example/Set_ModLab_to_use_Dedicated_Graphics") { UseShellExecute = true });
        }

        private void actionUploadFlotilla(Object sender)
        {
            SCREEN_MANAGER.push_screen("modupload");
        }

        private void actionVisitWiki(Object sender)
        {
            if (!CONFIG.openMP)
            {
                SCREEN_MANAGER.GameSounds[1].play();
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://wiki.example/Main_Page") { UseShellExecute = true });
            }
            else
            {
                // In open multiplayer the Connect buttons go here instead of the wiki. The avatar
                // is built and processing starts before the networked session is created and
                // entered.
                PLAYER.avatar = CHARACTER_DATA.getCrew();
                PROCESS_REGISTER.start();

                PLAYER.currentWorld = new BackdropsOnlyWorld();

                BattleSessionSC testSession = new BattleSessionSC();
                // netInit runs before the session is stored in PLAYER and entered, so the session
                // is set up for networking first.
                testSession.netInit();
                PLAYER.currentSession = testSession;

                PLAYER.currentWorld.enterSession(PLAYER.currentSession);

                SCREEN_MANAGER.goto_screen("mpview");
            }
        }

        private void actionGrantProfile(Object sender)
        {
            // The hull is only granted outside open multiplayer with a profile selected. Sound 101
            // plays when the grant is refused.
            if (PLAYER.profile != null && !CONFIG.openMP)
            {
                int imageWidth = PLAYER.profile.top.Width;
                int imageHeight = PLAYER.profile.top.Height;
                // All five arrays use the top texture's size. For example, a 64 by 48 top gives
                // 3072 entries, and GetData throws if another layer has a different pixel count.
                int imageSize = imageWidth * imageHeight;

                Color[] topData = new Color[imageSize];
                Color[] botData = new Color[imageSize];
                Color[] emitData = new Color[imageSize];
                Color[] specData = new Color[imageSize];
                Color[] normData = new Color[imageSize];

                PLAYER.profile.top.GetData<Color>(topData);
                PLAYER.profile.bot.GetData<Color>(botData);
                PLAYER.profile.emit.GetData<Color>(emitData);
                PLAYER.profile.spec.GetData<Color>(specData);
                PLAYER.profile.bump.GetData<Color>(normData);

                Color transKey = new Color(0, 0, 0, 0);

                //standardisation of data
                //apply default sizing to data
                for (int x = 0; x < topData.Length; x++)
                {
                    //remove default texture
                    if (botData[x].R == 255 && botData[x].G == 255 && botData[x].B == 255)
                    {
                        botData[x] = transKey;
                    }
                    //check for tile block by checking if the tile color is non zero
                    if (botData[x].R != 0 || botData[x].G != 0 || botData[x].B != 0)
                    {
                        if (!TILEBAG.isShieldTileColor(ref botData[x]))//check for shield tile
                        {
                            //restore top
                            topData[x].A = 255;
                        }
                        else
                        {
                            topData[x] = transKey;
                        }
                    }
                    else
                    {
                        topData[x] = transKey;
                    }
                    //turn bot blocks to max
                    if (botData[x].R != 0 || botData[x].G != 0 || botData[x].B != 0)
                    {
                        botData[x].A = 255;
                    }
                    else
                    {
                        botData[x].A = 0;
                    }
                }

                // The standardised layers and the size are handed to character data, and sound 100
                // signals success.
                CHARACTER_DATA.unlockHull(topData, botData, emitData, specData, normData, imageWidth, imageHeight);
                SCREEN_MANAGER.GameSounds[100].play();
            }
            else
            {
                SCREEN_MANAGER.GameSounds[101].play();
            }
        }

        private void actionGrantWeapons(Object sender)
        {

            // Every turret type that has an entry in TURRET_BAG.turNames is unlocked.
            foreach (TurretType type in TURRET_BAG.turNames.Keys)
            {
                CHARACTER_DATA.unlockTurret(type);
            }
            SCREEN_MANAGER.GameSounds[1].play();
        }

        private void actionGrantModules(Object sender)
        {
            // Every module colour returned by TILEBAG.allAllMods is unlocked in turn.
            foreach (Color color in TILEBAG.allAllMods())
            {
                CHARACTER_DATA.unlockModule(color);
            }
            SCREEN_MANAGER.GameSounds[1].play();
        }

        /// <summary>
        /// Click handler for the top-level buttons, which do their work on hover instead of on
        /// click.
        /// </summary>
        public void placeholderF(Object sender)
        {

        }

        private void mouseOverCampaign(Object sender)
        {
            arenaMenu.setVisibilityFadeSelf(false);
            if (!CONFIG.openMP)
            {
                // With saves present, the full campaign set is shown at index 0. Without them,
                // only New World at index 4 is shown.
                if (saveExist)
                {
                    subMenu.setVisibilityFade(0, true);
                    subMenu.setVisibilityFade(1, false);
                    subMenu.setVisibilityFade(2, false);
                    subMenu.setVisibilityFade(3, false);
                    subMenu.setVisibilityFade(4, false);
                }
                else
                {
                    subMenu.setVisibilityFade(0, false);
                    subMenu.setVisibilityFade(1, false);
                    subMenu.setVisibilityFade(2, false);
                    subMenu.setVisibilityFade(3, false);
                    subMenu.setVisibilityFade(4, true);
                }
            }
            else
            {
                // Update clears gateActive before the hit tests, and this handler sets it during
                // them. It therefore stays true only while the hover event keeps firing.
                if (backdrop is MenuBackground)
                {
                    (backdrop as MenuBackground).gateActive = true;
                }
            }
        }

        /// <summary>
        /// Unlike the other hover handlers, this one leaves the arena picker alone, so a picker
        /// opened from Sandbox stays up while Arena is hovered.
        /// </summary>
        private void mouseOverArena(Object sender)
        {
            subMenu.setVisibilityFade(0, false);
            subMenu.setVisibilityFade(1, true);
            subMenu.setVisibilityFade(2, false);
            subMenu.setVisibilityFade(3, false);
            subMenu.setVisibilityFade(4, false);
        }

        /// <summary>
        /// Hides the picker and shows only the settings submenu at index 2.
        /// </summary>
        private void mouseOverSettings(Object sender)
        {
            arenaMenu.setVisibilityFadeSelf(false);
            subMenu.setVisibilityFade(0, false);
            subMenu.setVisibilityFade(1, false);
            subMenu.setVisibilityFade(2, true);
            subMenu.setVisibilityFade(3, false);
            subMenu.setVisibilityFade(4, false);
        }

        /// <summary>
        /// Hides the picker and shows only the extra submenu at index 3.
        /// </summary>
        private void mouseOverExtra(Object sender)
        {
            arenaMenu.setVisibilityFadeSelf(false);
            subMenu.setVisibilityFade(0, false);
            subMenu.setVisibilityFade(1, false);
            subMenu.setVisibilityFade(2, false);
            subMenu.setVisibilityFade(3, true);
            subMenu.setVisibilityFade(4, false);
        }


        /// <summary>
        /// testButtonAdded makes repeated calls add the nine buttons only once, until setButtons
        /// resets the flag.
        /// </summary>
        private void addTestButtons()
        {
            if (CONFIG.isFullVersion)
            {
                if (!testButtonAdded)
                {
                    testButtonAdded = true;
                    //extra testing buttons
                    buttons.Add(new Button("GENERATE FRESH WORLD", new Vector2(100, 200), 18));
                    //Ice zone
                    buttons.Add(new Button("ICE ZONE", new Vector2(100, 300), 8));
                    //Warm zone
                    buttons.Add(new Button("WARM ZONE", new Vector2(100, 350), 9));
                    //Desert Zone
                    buttons.Add(new Button("DESERT ZONE", new Vector2(100, 400), 10));
                    //Extra zone 1
                    buttons.Add(new Button("OTHER...ZONE?", new Vector2(100, 450), 11));
                    //Storm zone
                    buttons.Add(new Button("NEBULA STORM", new Vector2(100, 500), 12));
                    //nebula
                    buttons.Add(new Button("BLUE DUST", new Vector2(100, 550), 13));
                    //nebula
                    buttons.Add(new Button("CRIMSON", new Vector2(100, 600), 14));
                    //nebula
                    buttons.Add(new Button("EMPTY BLACK", new Vector2(100, 650), 15));
                }
            }
        }

        /// <summary>
        /// The button list is built again from scratch on each call, and the test-button flag is
        /// reset, so repeated resizes never stack up duplicates.
        /// </summary>
        private void setButtons(bool confirm)
        {
            testButtonAdded = false;

            buttons = new List<Clickable>();
            // The art-based X is replaced on the next line by a fixed centre minus 300, which
            // matches the 600 px width of disclaimBacker.
            logoPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2 - SCREEN_MANAGER.MenuArt[3].Width / 2, 60);
            logoPos.X = SCREEN_MANAGER.Device.Viewport.Width / 2 - 300;
            darkPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2 - SCREEN_MANAGER.MenuArt[6].Width / 2, 100);
            disclaimBacker = new FancyRectangle2((int)logoPos.X, (int)logoPos.Y + 20, 600, 80);
            if (CONFIG.isFullVersion)
            {
                if (confirm)
                {
                    // The confirm button ends 40 px left of the centre and the cancel button
                    // starts 40 px right of it, so the two sit side by side.
                    Vector2 confirmPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 350);
                    confirmPos.X -= Button.measure("CONFIRM DELETE").X;
                    confirmPos.X -= 40;
                    buttons.Add(new AnimatedButton("CONFIRM DELETE", confirmPos, 16, true));

                    // Example: if the measured widths are 200 for CONFIRM DELETE and 80 for CANCEL
                    // on a 1920 px screen, confirm starts at 960 - 200 - 40 = 720, and cancel at
                    // 960 + 100 - 80 + 40 = 1020.
                    confirmPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 350);
                    confirmPos.X += Button.measure("CONFIRM DELETE").X / 2;
                    confirmPos.X -= Button.measure("CANCEL").X;
                    confirmPos.X += 40;
                    buttons.Add(new AnimatedButton("CANCEL", confirmPos, 17, false));
                }
                else
                {
                    //home menu
                    Vector2 campaignPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 200);
                    int buttonSizeX = 80;
                    // The first home button depends on the worldsaves folder: Delete save when it
                    // exists, New game when it does not. Resume game is added only when it exists.
                    if (Directory.Exists(Path.Combine(Directory.GetCurrentDirectory(), "worldsaves")))
                    {
                        AnimatedButton tempAniButton = new AnimatedButton("Delete save", campaignPos, 0, false);
                        tempAniButton.width = buttonSizeX;
                        // Each button is centred on the screen by subtracting half its region
                        // width after the width is set.
                        tempAniButton.position = new Vector2(campaignPos.X - tempAniButton.region.Width / 2, campaignPos.Y);
                        buttons.Add(tempAniButton);
                    }
                    else
                    {
                        AnimatedButton tempAniButton = new AnimatedButton("New game", campaignPos, 0, false);
                        tempAniButton.width = buttonSizeX;
                        tempAniButton.position = new Vector2(campaignPos.X - tempAniButton.region.Width / 2, campaignPos.Y);
                        buttons.Add(tempAniButton);
                    }
                    if (Directory.Exists(Path.Combine(Directory.GetCurrentDirectory(), "worldsaves")))
                    {
                        campaignPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 250);
                        AnimatedButton tempAniButton = new AnimatedButton("Resume game", campaignPos, 1, false);
                        tempAniButton.width = buttonSizeX;
                        tempAniButton.position = new Vector2(campaignPos.X - tempAniButton.region.Width / 2, campaignPos.Y);
                        buttons.Add(tempAniButton);
                    }
                    selectedPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 400);
                    selectedPos.X -= Button.measure("LECT PROFILE").X / 2;

                    campaignPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 300);
                    AnimatedButton entBtn = new AnimatedButton("Test ship", campaignPos, 5, false);
                    entBtn.width = buttonSizeX;
                    entBtn.position = new Vector2(campaignPos.X - entBtn.region.Width / 2, campaignPos.Y);
                    buttons.Add(entBtn);
                    //enterbattle
                    campaignPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 350);
                    AnimatedButton aniButton = new AnimatedButton("Enter battle", campaignPos, 19, false);
                    aniButton.width = buttonSizeX;
                    aniButton.position = new Vector2(campaignPos.X - aniButton.region.Width / 2, campaignPos.Y);
                    buttons.Add(aniButton);
                    campaignPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 400);
                    aniButton = new AnimatedButton("Select profile", campaignPos, 6, false);
                    aniButton.width = buttonSizeX;
                    aniButton.position = new Vector2(campaignPos.X - aniButton.region.Width / 2, campaignPos.Y);
                    buttons.Add(aniButton);
                    campaignPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 450);
                    aniButton = new AnimatedButton("Design ship", campaignPos, 7, false);
                    aniButton.width = buttonSizeX;
                    aniButton.position = new Vector2(campaignPos.X - aniButton.region.Width / 2, campaignPos.Y);
                    buttons.Add(aniButton);
                    campaignPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 500);
                    aniButton = new AnimatedButton("Visit the wiki", campaignPos, 2, false);
                    aniButton.width = buttonSizeX;
                    aniButton.position = new Vector2(campaignPos.X - aniButton.region.Width / 2, campaignPos.Y);
                    buttons.Add(aniButton);
                    campaignPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 550);
                    aniButton = new AnimatedButton("Settings", campaignPos, 3, false);
                    aniButton.width = buttonSizeX;
                    aniButton.position = new Vector2(campaignPos.X - aniButton.region.Width / 2, campaignPos.Y);
                    buttons.Add(aniButton);

                    bool dev = false;
                    if (SteamAPI.IsSteamRunning())
                    {
                        try
                        {
                            int num = SteamFriends.GetClanCount();
                            // GetClanCount is only called after IsSteamRunning returns true.
                            for (int i = 0; i < num; i++)
                            {
                                CSteamID clanID = SteamFriends.GetClanByIndex(i);
                                // Membership of the Steam group with this account ID turns on
                                // design debug mode and adds the listed turrets. Any Steam failure
                                // is treated as not being a member.
                                if (clanID.GetAccountID().m_AccountID == 28940353)
                                {
                                    dev = true;
                                }
                            }
                        }
                        catch
                        {
                            dev = false;
                        }
                    }

                    // Membership turns on debugDesign and adds 47 turret types to the unlocked
                    // list. This runs on every setButtons call, which includes each Init and
                    // resize after loading.
                    if (dev)
                    {
                        CONFIG.debugDesign = true;
                        //unlock premium turrets
                        PROGRESS.TurretsUnlocked.Add(TurretType.PacA);
                        PROGRESS.TurretsUnlocked.Add(TurretType.PacB);
                        PROGRESS.TurretsUnlocked.Add(TurretType.PacC);
                        PROGRESS.TurretsUnlocked.Add(TurretType.PacD);
                        PROGRESS.TurretsUnlocked.Add(TurretType.PacE);
                        PROGRESS.TurretsUnlocked.Add(TurretType.PacF);
                        PROGRESS.TurretsUnlocked.Add(TurretType.PacG);
                        PROGRESS.TurretsUnlocked.Add(TurretType.PacH);
                        PROGRESS.TurretsUnlocked.Add(TurretType.VoidRay);
                        PROGRESS.TurretsUnlocked.Add(TurretType.Photon);
                        PROGRESS.TurretsUnlocked.Add(TurretType.PhotonMini);
                        PROGRESS.TurretsUnlocked.Add(TurretType.Pulsar);
                        PROGRESS.TurretsUnlocked.Add(TurretType.Quark);
                        PROGRESS.TurretsUnlocked.Add(TurretType.Emerald);
                        PROGRESS.TurretsUnlocked.Add(TurretType.Saphire);
                        PROGRESS.TurretsUnlocked.Add(TurretType.BlastLong);
                        PROGRESS.TurretsUnlocked.Add(TurretType.BlastShort);
                        PROGRESS.TurretsUnlocked.Add(TurretType.Tachyon);
                        PROGRESS.TurretsUnlocked.Add(TurretType.TachyonMini);
                        PROGRESS.TurretsUnlocked.Add(TurretType.MCannon);
                        PROGRESS.TurretsUnlocked.Add(TurretType.MCannonMini);
                        PROGRESS.TurretsUnlocked.Add(TurretType.MCannonS);
                        PROGRESS.TurretsUnlocked.Add(TurretType.ParticleSmall);
                        PROGRESS.TurretsUnlocked.Add(TurretType.ParticleMedium);
                        PROGRESS.TurretsUnlocked.Add(TurretType.ParticleLarge);
                        PROGRESS.TurretsUnlocked.Add(TurretType.RailSmall);
                        PROGRESS.TurretsUnlocked.Add(TurretType.RailMedium);
                        PROGRESS.TurretsUnlocked.Add(TurretType.RailLarge);
                        PROGRESS.TurretsUnlocked.Add(TurretType.Spark);
                        PROGRESS.TurretsUnlocked.Add(TurretType.SparkMini);
                        PROGRESS.TurretsUnlocked.Add(TurretType.Shock);
                        PROGRESS.TurretsUnlocked.Add(TurretType.ShockMini);
                        PROGRESS.TurretsUnlocked.Add(TurretType.AG);
                        PROGRESS.TurretsUnlocked.Add(TurretType.LaserS1_Med);
                        PROGRESS.TurretsUnlocked.Add(TurretType.LaserS2_Lrg);
                        PROGRESS.TurretsUnlocked.Add(TurretType.LaseOK_Max);
                        PROGRESS.TurretsUnlocked.Add(TurretType.LaserS3_Rch);
                        PROGRESS.TurretsUnlocked.Add(TurretType.LaserS4_Pwr);
                        PROGRESS.TurretsUnlocked.Add(TurretType.LaserS5_Pls);
                        PROGRESS.TurretsUnlocked.Add(TurretType.LaserPhoton);
                        PROGRESS.TurretsUnlocked.Add(TurretType.LaserPhotonMini);
                        PROGRESS.TurretsUnlocked.Add(TurretType.Venetian);
                        PROGRESS.TurretsUnlocked.Add(TurretType.VenetianMini);
                        PROGRESS.TurretsUnlocked.Add(TurretType.Smite);
                        PROGRESS.TurretsUnlocked.Add(TurretType.SmiteMini);
                        PROGRESS.TurretsUnlocked.Add(TurretType.ARC);
                        PROGRESS.TurretsUnlocked.Add(TurretType.ARCMini);
                    }

                    AnimatedButton attaButton;
                    campaignPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 600);
                    attaButton = new AnimatedButton("Upload Mod", campaignPos, 18, false);
                    attaButton.width = buttonSizeX;
                    attaButton.position = new Vector2(campaignPos.X - attaButton.region.Width / 2, campaignPos.Y);
                    buttons.Add(attaButton);
                    campaignPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 650);
                    attaButton = new AnimatedButton("Quit", campaignPos, 4, true);
                    attaButton.width = buttonSizeX;
                    attaButton.position = new Vector2(campaignPos.X - attaButton.region.Width / 2, campaignPos.Y);
                    buttons.Add(attaButton);
                }
            }
            else
            {
                // The shorter list is used when not running the full version: 90 px wide buttons
                // with no save, battle or upload entries, and Quit at Y 580.
                Vector2 campaignPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 300);
                AnimatedButton entBtn = new AnimatedButton("Test ship", campaignPos, 5, false);
                int buttonSizeX = 90;
                entBtn.width = buttonSizeX;
                entBtn.position = new Vector2(campaignPos.X - entBtn.region.Width / 2, campaignPos.Y);
                buttons.Add(entBtn);

                campaignPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 350);
                entBtn = new AnimatedButton("Select profile", campaignPos, 6, false);
                entBtn.width = buttonSizeX;
                entBtn.position = new Vector2(campaignPos.X - entBtn.region.Width / 2, campaignPos.Y);
                buttons.Add(entBtn);
                campaignPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 400);
                entBtn = new AnimatedButton("Design ship", campaignPos, 7, false);
                entBtn.width = buttonSizeX;
                entBtn.position = new Vector2(campaignPos.X - entBtn.region.Width / 2, campaignPos.Y);
                buttons.Add(entBtn);
                campaignPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 450);
                entBtn = new AnimatedButton("Visit the wiki", campaignPos, 2, false);
                entBtn.width = buttonSizeX;
                entBtn.position = new Vector2(campaignPos.X - entBtn.region.Width / 2, campaignPos.Y);
                buttons.Add(entBtn);
                campaignPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 500);
                entBtn = new AnimatedButton("Settings", campaignPos, 3, false);
                entBtn.width = buttonSizeX;
                entBtn.position = new Vector2(campaignPos.X - entBtn.region.Width / 2, campaignPos.Y);
                buttons.Add(entBtn);
                campaignPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, 580);
                entBtn = new AnimatedButton("Quit", campaignPos, 4, true);
                entBtn.width = buttonSizeX;
                entBtn.position = new Vector2(campaignPos.X - entBtn.region.Width / 2, campaignPos.Y);
                buttons.Add(entBtn);
            }
        }
        /// <summary>
        /// Resets player, events and audio state for a fresh menu, rebuilds the buttons and
        /// backdrop, re-reads whether saves exist, forces a collection, subscribes to text input
        /// and lays everything out before calling the base Init.
        /// </summary>
        public override Boolean Init()
        {
            PLAYER.clear();
            EVENTS.cleanEvents();
            CHARACTER_DATA.loaded = true;
            if (SCREEN_MANAGER.loaded)
            {
                setButtons(false);
                buttonsSet = true;
            }
            SOUND.stopMusic();
            // The screen stack is cleared, so the menu becomes the only screen when it is entered.
            SCREEN_MANAGER.clearStack();
            if (SCREEN_MANAGER.questLog != null)
            {
                SCREEN_MANAGER.questLog.clearTips();
            }


            // Closing the load popup also clears popupActive. This way a popup left open when the
            // menu was last left does not block input.
            actionCloseLoad(null);

            logoPos.X = SCREEN_MANAGER.Device.Viewport.Width / 2 - 300;
            refreshProfile(null);

            // The open multiplayer backdrop is the one whose gateActive the Campaign hover handler
            // drives.
            if (CONFIG.openMP)
            {
                backdrop = new MenuBackground();
            }
            else
            {
                backdrop = new NebShadBackdrop();
            }
            PLAYER.currentShip = null;
            PLAYER.sessionEnding = false;

            scrollWheelOld = scrollWheelNew;

            SOUND.killSessionAudio();

            // Re-read on each entry, since a world may have been created while the menu was away.
            if (Directory.Exists(Path.Combine(Directory.GetCurrentDirectory(), "worldsaves")))
            {
                saveExist = true;
            }
            else
            {
                saveExist = false;
            }

            // Time scale is reset to normal in case a session left it changed.
            SCREEN_MANAGER.bulletTime = 1f;

            // A full blocking collection is run on entering the menu. This frees whatever the
            // world or session just left behind before the menu runs.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);

            // The static flag makes the starting resolution get applied once per process, not each
            // time the menu comes back.
            if (!resSet)
            {
                CONFIG.startingResolution();
                resSet = true;
            }

            // Init subscribes to KeyPress each time the screen is entered, and Shutdown takes the
            // handler off again. A missing Shutdown would leave a second subscription, and every
            // character would then be typed twice.
            SCREEN_MANAGER.game.winForm.TextInput += Window_TextInput;
            // resize runs after the backdrop is created, since it resizes the backdrop, and after
            // the subscription, so the layout matches the current viewport.
            resize();

            return base.Init();
        }

        public override void Shutdown()
        {
            // A new delegate for the same method and the same target is equal to the one added in
            // Init, so this line does remove that subscription.
            SCREEN_MANAGER.game.winForm.TextInput -= Window_TextInput;
            // Dropping the backdrop makes Update and Draw skip it until Init creates a new one.
            backdrop = null;
        }

        /// <summary>
        /// Each frame: build the buttons once loaded, read keyboard input while the window is
        /// active, turn the mouse into one MouseAction, hit-test and update the canvases in list
        /// order, update both widgets, then store the mouse and wheel state for the next frame.
        /// </summary>
        public override void Update(float elapsed)
        {
            if (!buttonsSet && SCREEN_MANAGER.loaded)
            {
                setButtons(false);
                buttonsSet = true;
            }

            foreach (Clickable button in buttons)
            {
                button.update(elapsed);
            }

            // Keyboard input is read only while the game window is active. An open dialogue is
            // flagged for removal instead, so the menu takes no key input on that frame.
            if (Game1.instance.IsActive)
            {
                #region declaimer
                if (SCREEN_MANAGER.dialogue != null)
                {
                    SCREEN_MANAGER.dialogue.removeMe = true;
                }
                else
                {
                    versPos = new Vector2(10, SCREEN_MANAGER.Device.Viewport.Height - 20);

                    UpdateInput();
                }
                #endregion declaimer
            }

            currentMouse = Mouse.GetState();
            // Create a rectangle the size of the cursor
            mousePos.X = currentMouse.X;
            mousePos.Y = currentMouse.Y;

            scrollWheelNew = currentMouse.ScrollWheelValue;

            // Example: left released this frame after being pressed last frame gives leftClick,
            // but if the right button was also released after a press on the same frame,
            // rightClick replaces it.
            MouseAction mouseAction = MouseAction.none;
            //get mouse value
            if (currentMouse.LeftButton == ButtonState.Released)
            {
                mouseAction = MouseAction.leftRelease;
            }
            // This check runs after the plain release check and overrides it. A press followed by
            // a release counts as a click and not just as a release.
            if (currentMouse.LeftButton == ButtonState.Released && lastMouse.LeftButton == ButtonState.Pressed)
            {
                mouseAction = MouseAction.leftClick;
            }
            if (currentMouse.LeftButton == ButtonState.Pressed && lastMouse.LeftButton == ButtonState.Pressed)
            {
                mouseAction = MouseAction.leftDrag;
            }
            // Right button checks come after the left ones. If both buttons change on the same
            // frame, the right button action is the one that counts.
            if (currentMouse.RightButton == ButtonState.Pressed && lastMouse.RightButton == ButtonState.Pressed)
            {
                mouseAction = MouseAction.rightDrag;
            }
            if (currentMouse.RightButton == ButtonState.Released && lastMouse.RightButton == ButtonState.Pressed)
            {
                mouseAction = MouseAction.rightClick;
            }
            // Shift with a click is tested last so it replaces any other action set on that frame.
            // The keyboard is read again here because newState is only refreshed while the window
            // is active.
            if (currentMouse.LeftButton == ButtonState.Released && lastMouse.LeftButton == ButtonState.Pressed)
            {
                KeyboardState stateNow = Keyboard.GetState();
                if (stateNow.IsKeyDown(Keys.LeftShift))
                {
                    mouseAction = MouseAction.shiftLeftClick;
                }
            }
            // Cleared before the hit tests, so the Campaign hover handler can set it again during
            // mouseCheck.
            if (backdrop is MenuBackground)
            {
                (backdrop as MenuBackground).gateActive = false;
            }

            // Old minus new, so scrolling the wheel down gives a positive delta. scrollWheelOld is
            // copied from scrollWheelNew at the end of each Update and in Init, so the first frame
            // after entering the screen gives no jump.
            scrollLoadCanvas.scrollWhellDelta = scrollWheelOld - scrollWheelNew;
            foreach (GuiElement gui in baseCanvas)
            {
                // While a popup or the profile widget is open, the base canvases still animate
                // through update but ignore hovering and clicks. Popup canvases below are always
                // hit-tested, so only the popup takes input.
                if (!popupActive && !widgetProfile.active && Game1.instance.IsActive)
                {
                    gui.mouseCheck(mousePos, mouseAction);
                }
                // update runs for every canvas whether or not it was hit-tested, so fades and
                // animations continue behind a popup.
                gui.update(elapsed, mousePos, mouseAction);
            }
            foreach (GuiElement gui in secondCanvas)
            {
                if (!popupActive && !widgetProfile.active && Game1.instance.IsActive)
                {
                    gui.mouseCheck(mousePos, mouseAction);
                }
                gui.update(elapsed, mousePos, mouseAction);
            }
            // Popups are hit-tested whenever the window is active, so their buttons work while
            // base input is blocked.
            foreach (GuiElement gui in popupCanvas)
            {
                if (Game1.instance.IsActive)
                {
                    gui.mouseCheck(mousePos, mouseAction);
                }
                gui.update(elapsed, mousePos, mouseAction);
            }

            // Both widgets get the same cursor and action every frame, after all canvases.
            this.settings.Update(elapsed, mousePos, mouseAction);
            this.widgetProfile.Update(elapsed, mousePos, mouseAction);

            // Stored last, so the next frame's click and drag checks compare against this frame.
            lastMouse = currentMouse;
            scrollWheelOld = scrollWheelNew;
            if (backdrop != null)
            {
                backdrop.Update(Vector2.Zero, Vector2.Zero, 1f, elapsed, false);
            }
            base.Update(elapsed);
        }

        /// <summary>
        /// Character events come from the window subscription made in Init, not from polling, so
        /// the typed text follows the system's key handling.
        /// </summary>
        void Window_TextInput(object sender, TextInputEventArgs e)
        {
            this.keyboardCharacterEntered(e.Character);
        }

        private void keyboardCharacterEntered(char character)
        {
            // Character 13 is carriage return. Enter is not typed into fields, and it is not
            // passed to the settings or profile widgets.
            if (character != 13)
            {
                // Every focused field gets the character, but only while the game window is
                // active.
                foreach (InputField field in inputFieldList)
                {
                    if (Game1.instance.IsActive)
                    {
                        if (field.hasFocus)
                        {
                            field.InputCharacter(character);
                        }
                    }
                }
                if (this.settings.active)
                {
                    this.settings.InputChar(character);
                }
                if (widgetProfile.active)
                {
                    this.widgetProfile.InputChar(character);
                }
            }
        }


        private void UpdateInput()
        {
            newState = Keyboard.GetState();
            MouseState mouseState = Mouse.GetState();
            Rectangle mouseRectangle = new Rectangle(mouseState.X, mouseState.Y, 1, 1);

            // Full screen is toggled once on the frame when Alt+Enter is let go. Here that means
            // the previous frame had both Enter and Alt down and this frame does not. Holding the
            // keys down does not keep toggling.
            if (!newState.IsKeyDown(Keys.Enter) || (!newState.IsKeyDown(Keys.LeftAlt) && !newState.IsKeyDown(Keys.RightAlt)))
            {
                if (oldState.IsKeyDown(Keys.Enter))
                {
                    if (oldState.IsKeyDown(Keys.LeftAlt) || oldState.IsKeyDown(Keys.RightAlt))
                    {
                        CONFIG.toggleFullScreen();
                    }
                }
            }

            // Old state must be stored after the toggle check. If it were stored before, the
            // release could never be seen.
            oldState = newState;
            oldMouse = mouseState;
        }

        /// <summary>
        /// Draws in three passes: the canvases and, while a popup is active, the overlay, popups
        /// and settings; then the blurred backdrop through colour grading; then the profile widget
        /// on top.
        /// </summary>
        public override void Draw(GameTime gameTime, SpriteBatch batch)
        {
            SCREEN_MANAGER.Device.Clear(Color.Black);

            //draw under first for big blur
            if (backdrop != null)
            {
                // drawUnder returns the blur target used in the second pass. With no backdrop,
                // blurRT keeps whatever it held from earlier frames.
                blurRT = backdrop.drawUnder(batch, Rectangle.Empty, blurBackground);
            }

            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic, null);

            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicScreen;

            // If the text in debug1 cannot be drawn, for example because it has characters the
            // font lacks, the text is cleared. This stops the failure from happening again on
            // every frame.
            try
            {
                batch.DrawString(SCREEN_MANAGER.Font1, SCREEN_MANAGER.debug1, Vector2.Zero, CONFIG.textColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
            }
            catch
            {
                SCREEN_MANAGER.debug1 = "";
            }
            // The version text is drawn at versPos, which Update keeps 20 px above the bottom
            // edge.
            batch.DrawString(SCREEN_MANAGER.FF10, CONFIG.version, versPos, CONFIG.textColorDark);
            // Every entry is cast to Canvas, so any element added to these lists, including the
            // profile button, has to derive from Canvas or the cast throws.
            foreach (GuiElement gc in baseCanvas)
            {
                ((Canvas)gc).Draw(batch);
            }
            foreach (GuiElement gc in secondCanvas)
            {
                ((Canvas)gc).Draw(batch);
            }
            // The dark overlay, the popups and the settings widget are drawn only while a popup is
            // active. Popups with isVisible set still stay hidden when popupActive is false.
            if (popupActive)
            {
                // A black rectangle at alpha 178 over the whole screen dims everything drawn
                // before it.
                batch.Draw(SCREEN_MANAGER.white, new Rectangle(0, 0, screenWidth, screenHeight), new Color(0, 0, 0, 178));
                foreach (GuiElement gc in popupCanvas)
                {
                    ((Canvas)gc).Draw(batch);
                }
                settings.Draw(batch);
            }

            batch.End();

            // The second pass draws the blurred backdrop through the colour-grading effect, using
            // LUT index 4. The profile widget is then drawn last in a plain pass so that it sits
            // on top.
            SCREEN_MANAGER.colorGrading.Parameters["LUT"].SetValue(SCREEN_MANAGER.LUTs[4]);
            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, SCREEN_MANAGER.colorGrading);

            // The blur overlay fades in by 12 alpha per frame while the profile widget is open and
            // is capped at 255. For example it goes 0, 12 and so on up to 240, then on to 252, and
            // then, since 252 is not below 243, it is set to 255. Without the cap the byte would
            // wrap around.
            if (blurRT != null && !blurRT.IsDisposed && widgetProfile.active)
            {
                if (overlayColor.A < 243)
                {
                    overlayColor.A += 12;
                }
                else
                {
                    overlayColor.A = 255;
                }
                batch.Draw(blurRT, Vector2.Zero, overlayColor);
            }
            else if (overlayColor.A != 0 && blurRT != null && !blurRT.IsDisposed)
            {
                if (overlayColor.A > 8)
                {
                    overlayColor.A -= 8;
                }
                else
                {
                    overlayColor.A = 0;
                }
                batch.Draw(blurRT, Vector2.Zero, overlayColor);
            }

            batch.End();

            // A plain pass with no effect, so the profile widget is drawn without colour grading
            // and above everything else.
            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise);

            this.widgetProfile.Draw(batch);

            batch.End();

            base.Draw(gameTime, batch);
        }
    }
}
