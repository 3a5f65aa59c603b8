/*
 * Shows an overlay pause menu with a column of buttons that open save, load, exit-confirmation and
 * settings panels; each panel is one Canvas held in its own list. Init pauses the current session,
 * hooks window text input and picks which buttons show, and Shutdown undoes those and hides every
 * panel, so the next opening starts on the main buttons. Each frame, Update derives one
 * MouseAction from the current and previous mouse states and feeds it to every panel. It also
 * watches key releases for Escape, Enter and a key sequence that turns on debug mode. Button
 * callbacks swap panels by fading one canvas out and another in, and fill the save and load lists
 * from .wsav files in the worldsaves folder. To load or exit, they set the loadWorld screen's mode
 * and then switch to it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using CoOpSpRpG;

namespace CoOpSpRpG
{
    /// <summary>
    /// Actual in game menu.
    /// </summary>
    public class InGameMenuRev2 : Screen
    {
        /// <summary>
        /// UI elements appended to baseCanvas;
        /// </summary>
        List<GuiElement> baseCanvas;
        /// <summary>
        /// UI elements appended to exitCanvas;
        /// </summary>
        List<GuiElement> exitCanvas;
        /// <summary>
        /// UI elements appended to saveCanvas;
        /// </summary>
        List<GuiElement> saveCanvas;
        /// <summary>
        /// UI elements appended to loadCanvas;
        /// </summary>
        List<GuiElement> loadCanvas;

        /// <summary>
        /// Width of the in game menu area.
        /// </summary>
        int menuWidth = 300;

        /// <summary>
        /// Container holding buttons for in game menu.
        /// </summary>  
        GuiElement menuUnder;

        /// <summary>
        /// Last mouse state (0-1)
        /// </summary>
        MouseState lastMouse;
        /// <summary>
        /// Current mouse state (0-1)
        /// </summary>
        MouseState currentMouse;

        /// <summary>
        /// Rectangle containing current mouse pos.
        /// </summary>
        Rectangle mousePos;
        /// <summary>
        /// Screen height (constantly changing on fullscreen).
        /// </summary>
        int screenHeight;
        /// <summary>
        /// Screen width (constantly changing on fullscreen).
        /// </summary>
        int screenWidth;
        /// <summary>
        /// Scroll view of save game options.
        /// </summary>
        ScrollCanvas scrollSaveCanvas;
        /// <summary>
        /// Scroll view of load game options.
        /// </summary>
        ScrollCanvas scrollLoadCanvas;
        /// <summary>
        /// Labels on the exit dialog, created in createElements with fixed starting text.
        /// </summary>
        GuiElement saveCompareLabel;
        GuiElement saveDescLabel;

        /// <summary>
        /// Set by the first Delete press on a selected save; the second press removes the file.
        /// Cleared whenever an entry is selected or the save dialog is reopened.
        /// </summary>
        bool deleteArmed = false;

        /// <summary>
        /// Delete button backgrounds: darkRedUnder while a delete is armed, defaultUnder otherwise.
        /// </summary>
        Color darkRedUnder = new Color(140, 0, 0, 80);
        Color defaultUnder = new Color(124, 162, 167, 110);

        /// <summary>
        /// Progress through the debug key sequence: konamiStage counts correct key releases so far
        /// (0 to 9), and konamiTimer accumulates elapsed time since the last one; going past 1
        /// restarts the sequence.
        /// </summary>
        float konamiTimer = 0;
        int konamiStage = 0;

        /// <summary>
        /// Origin of mouse cursor.
        /// </summary>
        Vector2 mouseOrigin = new Vector2(4, 4);
        /// <summary>
        /// Source of mouse cursor.
        /// </summary>
        Rectangle mouseSource = new Rectangle(0, 0, 24, 27);

        /// <summary>
        /// True only if player is trying to respawn.
        /// </summary>
        bool readyToKill = false;

        /// <summary>
        /// Currently selected save/load entry.
        /// </summary>
        SaveEntry focusedSave;
        /// <summary>
        /// Input field containing save name.
        /// </summary>
        InputField inputField;

        /// <summary>
        /// Save folder path.
        /// </summary>
        string saveCurrentPath;

        /// <summary>
        /// Wheel readings from this frame and the last; their difference becomes the scroll delta
        /// of whichever list dialog is visible.
        /// </summary>
        float scrollWheelNew = 0;
        float scrollWheelOld = 0;

        /// <summary>
        /// Keyboard states shifted at the end of each Update; a key counts as released when it is
        /// down in oldState and up in newState.
        /// </summary>
        KeyboardState newState;
        KeyboardState oldState;

        /// <summary>
        /// Kept so deleteSave and selectEntry can recolor it to show the armed or disarmed state.
        /// </summary>
        BasicButton deleteButt;

        /// <summary>
        /// Settings widget, updated and drawn alongside the panels; it calls closeSettings when it
        /// closes.
        /// </summary>
        WidgetSettings settings;

        /// <summary>
        /// The viewport size is read before createElements, because every panel's starting position
        /// is computed from screenWidth and screenHeight. The four lists must exist before
        /// createElements fills them.
        /// </summary>
        public InGameMenuRev2(GraphicsDevice device, string name)
            : base(device, name)
        {
            //members                
            mousePos = new Rectangle(0, 0, 1, 1);
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;
            baseCanvas = new List<GuiElement>();
            saveCanvas = new List<GuiElement>();
            loadCanvas = new List<GuiElement>();
            exitCanvas = new List<GuiElement>();
            isOverlay = true;
            createElements();
            settings = new WidgetSettings(new WidgetSettings.CloseEvent(closeSettings));
        }

        public override bool Init()
        {
            scrollWheelOld = scrollWheelNew;
            // The viewport size is read again on each opening because it can change while the menu
            // is closed; resize() below places the panels from these values.
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;
            // The session is paused only when one exists; Shutdown unpauses it under the same
            // check.
            if (PLAYER.currentSession != null)
            {
                PLAYER.currentSession.pause();
            }
            // Subscribed here and removed in Shutdown. Init and Shutdown must stay paired, or each
            // typed character reaches keyboardCharacterEntered more than once.
            SCREEN_MANAGER.game.winForm.TextInput += Window_TextInput;

            readyToKill = false;
            // Elements 1 and 2 of menuUnder are shown only when a game exists and debug mode is
            // on; element 4 is shown whenever a game exists.
            if (PLAYER.currentGame == null || !PLAYER.debugMode)
            {
                menuUnder.setVisibility(1, false);
                menuUnder.setVisibility(2, false);
            }
            else
            {
                menuUnder.setVisibility(1, true);
                menuUnder.setVisibility(2, true);
            }

            if (PLAYER.currentGame == null)
            {
                menuUnder.setVisibility(4, false);
            }
            else
            {
                menuUnder.setVisibility(4, true);
            }
            resize();
            return base.Init();
        }

        /// <summary>
        /// A visible panel is placed with its left edge 400 left of screen centre and its top 200
        /// above centre; a hidden one is pushed a further panel width to the left. Example: on a
        /// 1920 by 1080 viewport, a visible menuUnder goes to (560, 340) and a hidden one to (260,
        /// 340), since it is 300 wide. Each list holds one panel, so Last() is the same element as
        /// ElementAt(0) elsewhere.
        /// </summary>
        public override void resize()
        {
            if (menuUnder.isVisible)
            {
                menuUnder.reposition(screenWidth / 2 - 400, screenHeight / 2 - 200, true);
            }
            else
            {
                menuUnder.reposition(screenWidth / 2 - 400 - menuUnder.width, screenHeight / 2 - 200, true);
            }

            if (saveCanvas.Last().isVisible)
            {
                saveCanvas.Last().reposition(screenWidth / 2 - 400, screenHeight / 2 - 200, false);
            }
            else
            {
                saveCanvas.Last().reposition(screenWidth / 2 - 400 - saveCanvas.Last().width, screenHeight / 2 - 200, false);
            }

            if (loadCanvas.Last().isVisible)
            {
                loadCanvas.Last().reposition(screenWidth / 2 - 400, screenHeight / 2 - 200, false);
            }
            else
            {
                loadCanvas.Last().reposition(screenWidth / 2 - 400 - saveCanvas.Last().width, screenHeight / 2 - 200, false);
            }

            if (exitCanvas.Last().isVisible)
            {
                exitCanvas.Last().reposition(screenWidth / 2 - 400, screenHeight / 2 - 200, false);
            }
            else
            {
                exitCanvas.Last().reposition(screenWidth / 2 - 400 - saveCanvas.Last().width, screenHeight / 2 - 200, false);
            }
            settings.Resize();
        }

        /// <summary>
        /// Creates UI elements.
        /// </summary>
        private void createElements()
        {
            // Each list gets exactly one Canvas here, and menuUnder keeps a direct reference to
            // the main button column.
            baseCanvas.Add(new Canvas("underlay", SCREEN_MANAGER.white, screenWidth / 2 - 400, screenHeight / 2 - 200, 0, 0, menuWidth, 240, SortType.vertical));
            menuUnder = baseCanvas.Last();

            Color menuReadyButtonColor = new Color(226, 252, 255, 210);
            menuUnder.AddButton("Resume Game", SCREEN_MANAGER.white, 0, 0, menuWidth, 40, close, SCREEN_MANAGER.FF16, menuReadyButtonColor);
            menuUnder.AddButton("Save Game", SCREEN_MANAGER.white, 0, 0, menuWidth, 40, openSaveDia, SCREEN_MANAGER.FF16, menuReadyButtonColor);
            menuUnder.AddButton("Load Game", SCREEN_MANAGER.white, 0, 0, menuWidth, 40, openLoadDia, SCREEN_MANAGER.FF16, menuReadyButtonColor);
            menuUnder.AddButton("Settings", SCREEN_MANAGER.white, 0, 0, menuWidth, 40, openSettings, SCREEN_MANAGER.FF16, menuReadyButtonColor);
            // The cast to BasicButton allows its font and base colors to be changed after
            // creation.
            BasicButton respawnButt = (BasicButton)menuUnder.AddButton("Respawn", SCREEN_MANAGER.white, 0, 0, menuWidth, 40, respawn, SCREEN_MANAGER.FF16, menuReadyButtonColor);
            respawnButt.fontColor = CONFIG.textColorRed;
            respawnButt.baseColor = new Color(140, 0, 0, 90);
            menuUnder.AddButton("Keybinds", SCREEN_MANAGER.white, 0, 0, menuWidth, 40, openKeybinds, SCREEN_MANAGER.FF16, menuReadyButtonColor);
            menuUnder.AddButton("Exit", SCREEN_MANAGER.white, 0, 0, menuWidth, 40, openExitDia, SCREEN_MANAGER.FF16, menuReadyButtonColor);

            //create save dialog, no longer appended to main base canvas (x and y are screen centered) 
            saveCanvas.Add(new Canvas("underlay", SCREEN_MANAGER.white, screenWidth / 2 - 400, screenHeight / 2 - 200, 0, 0, menuWidth, 400, SortType.vertical, new Color(29, 37, 38, 170)));
            // The field starts with the text New save, which Window_TextInput clears on the first
            // typed character. placeholder is a no-op callback.
            inputField = (InputField)saveCanvas.Last().AddInputField("New save", SCREEN_MANAGER.white, 0, 0, menuWidth, 30, placeholder, SCREEN_MANAGER.FF14, menuReadyButtonColor, TextInputType.chars);
            // Heights fit the 400-high dialog: 30 for the input field, 328 for the list and 40 for
            // the button row make 398.
            scrollSaveCanvas = (ScrollCanvas)saveCanvas.Last().AddScrollCanvas("save scroll", SCREEN_MANAGER.white, 0, 2, menuWidth, 328, SortType.vertical);//accomodate input field, remove 8 to get total height of all possible elements 
            GuiElement saveBtCanvas = saveCanvas.Last().AddCanvas("options", SCREEN_MANAGER.white, 0, 0, menuWidth, 40, SortType.horizontal);
            // Widths are 300/3 - 2 = 98 for the first two buttons and 96 for the last; with the x
            // offsets of 2 included, the row spans 2+98+2+98+2+96 = 298 of 300.
            saveBtCanvas.AddButton("Save", SCREEN_MANAGER.white, 2, 2, menuWidth / 3 - 2, 36, saveGame, SCREEN_MANAGER.FF16, menuReadyButtonColor);
            deleteButt = (BasicButton)saveBtCanvas.AddButton("Delete", SCREEN_MANAGER.white, 2, 2, menuWidth / 3 - 2, 36, deleteSave, SCREEN_MANAGER.FF16, menuReadyButtonColor);
            saveBtCanvas.AddButton("Close", SCREEN_MANAGER.white, 2, 2, menuWidth / 3 - 2 - 2, 36, closeSave, SCREEN_MANAGER.FF16, menuReadyButtonColor);
            // The dialog is hidden once built; openSaveDia shows it.
            saveCanvas.ElementAt(0).setVisibilityFadeSelf(false);

            //create load dialog (x and y are screen centered) 
            loadCanvas.Add(new Canvas("underlay", SCREEN_MANAGER.white, screenWidth / 2 - 400, screenHeight / 2 - 200, 0, 0, menuWidth, 400, SortType.vertical, new Color(29, 37, 38, 170)));
            // With no input field, the load list takes 358, and 358 plus the 40-high button row
            // makes 398 of 400.
            scrollLoadCanvas = (ScrollCanvas)loadCanvas.Last().AddScrollCanvas("load scroll", SCREEN_MANAGER.white, 0, 2, menuWidth, 358, SortType.vertical);
            GuiElement loadBtCanvas = loadCanvas.Last().AddCanvas("options", SCREEN_MANAGER.white, 0, 0, menuWidth, 40, SortType.horizontal);
            // Each button is 300/2 - 2 - 1 = 147 wide; with the x offsets of 2, the row spans
            // 2+147+2+147 = 298.
            loadBtCanvas.AddButton("Load", SCREEN_MANAGER.white, 2, 2, menuWidth / 2 - 2 - 1, 36, loadGame, SCREEN_MANAGER.FF16, menuReadyButtonColor);
            loadBtCanvas.AddButton("Close", SCREEN_MANAGER.white, 2, 2, menuWidth / 2 - 2 - 1, 36, closeLoad, SCREEN_MANAGER.FF16, menuReadyButtonColor);
            loadCanvas.ElementAt(0).setVisibilityFadeSelf(false);

            int exitCanvasWidth = 320;

            //exit game dialog, shown when player attempts to leave
            exitCanvas.Add(new Canvas("underlay", SCREEN_MANAGER.white, screenWidth / 2 - 400, screenHeight / 2 - 200, 0, 0, exitCanvasWidth, 90, SortType.vertical, new Color(29, 37, 38, 170)));
            saveDescLabel = exitCanvas.Last().AddLabel("Your latest save is older than one minute:", SCREEN_MANAGER.FF14, 6, 0, exitCanvasWidth, 30, CONFIG.textColorMedium, VerticalAlignment.center, -16);
            saveCompareLabel = exitCanvas.Last().AddLabel("1", SCREEN_MANAGER.FF14, 20, 0, exitCanvasWidth, 30, CONFIG.textBrightColor, VerticalAlignment.center, -18);
            GuiElement exitDiaOptButts = exitCanvas.Last().AddCanvas("Exit options", SCREEN_MANAGER.white, 0, 0, exitCanvasWidth, 30, SortType.horizontal);
            // With integer division, 320/3 = 106, so the widths are 120, 88 and 108; adding the
            // two offsets of 2 gives exactly 320.
            BasicButton exitAnyway = (BasicButton)exitDiaOptButts.AddButton("Exit Anyway", SCREEN_MANAGER.white, 0, 0, exitCanvasWidth / 3 - 2 + 16, 30, exit, SCREEN_MANAGER.FF14, CONFIG.textColorRed);
            // This Save button reuses openSaveDia, which hides the exit dialog itself.
            exitDiaOptButts.AddButton("Save", SCREEN_MANAGER.white, 2, 0, exitCanvasWidth / 3 - 2 - 16, 30, openSaveDia, SCREEN_MANAGER.FF14, CONFIG.textColor);
            exitDiaOptButts.AddButton("Cancel", SCREEN_MANAGER.white, 2, 0, exitCanvasWidth / 3 - 2 + 4, 30, cancelExit, SCREEN_MANAGER.FF14, CONFIG.textColor);
            exitAnyway.baseColor = new Color(120, 0, 0, 120);
            exitCanvas.ElementAt(0).setVisibilityFadeSelf(false);
        }

        /// <summary>
        /// Needs two presses: the first only sets readyToKill, and the second marks the player's
        /// avatar dead and pops back to the Ship Navigation screen. Init clears readyToKill, so an
        /// armed press does not carry over to the next opening.
        /// </summary>
        private void respawn(GuiElement inp)
        {
            if (readyToKill)
            {
                PLAYER.avatar.state = CrewState.dead;
                SCREEN_MANAGER.pop_screen("Ship Navigation");
            }
            else
            {
                readyToKill = true;
            }
        }

        /// <summary>
        /// Hides the exit dialog, brings the main column back and places it with the same rule
        /// resize() uses.
        /// </summary>
        private void cancelExit(GuiElement inp)
        {
            exitCanvas.ElementAt(0).setVisibilityFadeSelf(false);
            baseCanvas.ElementAt(0).setVisibilityFadeSelf(true);

            if (menuUnder.isVisible)
            {
                menuUnder.reposition(screenWidth / 2 - 400, screenHeight / 2 - 200, true);
            }
            else
            {
                menuUnder.reposition(screenWidth / 2 - 400 - menuUnder.width, screenHeight / 2 - 200, true);
            }
        }

        /// <summary>
        /// Sets a save entry to selected.
        /// </summary>
        /// <param name="entry"></param>
        private void selectEntry(SaveEntry entry)
        {
            // Callback for entries in both the save and the load list. Copying the name into the
            // input field means Save overwrites that file; any armed delete is cancelled because
            // the target has changed.
            focusedSave = entry;
            inputField.inputFieldValue = entry.name;
            deleteArmed = false;
            deleteButt.baseColor = defaultUnder;
            deleteButt.fontColor = CONFIG.textColor;
        }

        /// <summary>
        /// Does nothing with no entry selected. Holding left shift when Load is pressed turns debug
        /// mode on, otherwise it is cleared; newState is the keyboard state read at the end of the
        /// previous Update.
        /// </summary>
        private void loadGame(GuiElement inp)
        {
            if (focusedSave != null)
            {
                //debug mode?
                if (newState.IsKeyDown(Keys.LeftShift))
                {
                    PLAYER.debugMode = true;
                }
                else
                {
                    PLAYER.debugMode = false;
                }

                string loadTarget = focusedSave.name;
                nukeCurrentGameLoadSave(loadTarget);
            }
        }

        /// <summary>
        /// Deletes current world and skips to the loading screen to load the save baby!
        /// </summary>
        private void nukeCurrentGameLoadSave(string filename)
        {
            // The loading screen's mode and target name are set before switching to it, so it
            // starts with them already in place.
            LoadingWorldScreen loadScreen = (LoadingWorldScreen)SCREEN_MANAGER.get_screen("loadWorld");
            loadScreen.mode = LoadScreenType.nuke_load_game;
            loadScreen.loadSelectName = filename;
            loadScreen.loadSelectSet = true; 
            SCREEN_MANAGER.goto_screen("loadWorld");
        }

        /// <summary>
        /// Also reached from the exit dialog, so both the main column and the exit dialog are
        /// hidden. The list is rebuilt from disk on every call, which is how deleteSave refreshes
        /// it after removing a file.
        /// </summary>
        private void openSaveDia(GuiElement inp)
        {
            baseCanvas.ElementAt(0).setVisibilityFadeSelf(false);
            exitCanvas.ElementAt(0).setVisibilityFadeSelf(false);
            scrollSaveCanvas.elementList.Clear();
            inputField.inputFieldValue = "New save";
            inputField.hasFocus = true;
            // Clearing focusedSave and disarming delete keeps a selection from an earlier opening
            // from being deleted.
            focusedSave = null;
            deleteArmed = false;
            deleteButt.baseColor = defaultUnder;
            deleteButt.fontColor = CONFIG.textColor;

            DirectoryInfo saveFileDir = new DirectoryInfo(Path.Combine(Directory.GetCurrentDirectory(), "worldsaves"));
            foreach (var file in saveFileDir.GetFiles("*.wsav"))
            {
                string readableDate = file.LastWriteTime.ToString("f", CONFIG.culture_en_US);
                // Entry width is 300 - 8 - 6 = 286.
                scrollSaveCanvas.AddSaveEntry(Path.GetFileNameWithoutExtension(file.Name), readableDate, SCREEN_MANAGER.white, 0, 4, menuWidth - 8 - 6, 52, SortType.vertical, selectEntry);
            } 
            saveCanvas.ElementAt(0).setVisibilityFadeSelf(true);
        }

        private void openLoadDia(GuiElement inp)
        {
            baseCanvas.ElementAt(0).setVisibilityFadeSelf(false);
            exitCanvas.ElementAt(0).setVisibilityFadeSelf(false);

            // Same listing as the save dialog, but there is no input field to reset here.
            scrollLoadCanvas.elementList.Clear();
            DirectoryInfo saveFileDir = new DirectoryInfo(Path.Combine(Directory.GetCurrentDirectory(), "worldsaves"));
            foreach (var file in saveFileDir.GetFiles("*.wsav"))
            {
                string readableDate = file.LastWriteTime.ToString("f", CONFIG.culture_en_US);
                scrollLoadCanvas.AddSaveEntry(Path.GetFileNameWithoutExtension(file.Name), readableDate, SCREEN_MANAGER.white, 0, 4, menuWidth - 8 - 6, 52, SortType.vertical, selectEntry);
            } 
            loadCanvas.ElementAt(0).setVisibilityFadeSelf(true);
        }

        private void openKeybinds(GuiElement sender)
        {
            SCREEN_MANAGER.GameSounds[1].play();
            // The keybind screen is pushed on top of this menu rather than replacing it.
            SCREEN_MANAGER.push_screen("keys");
        }

        private void openSettings(GuiElement sender)
        {
            // Only the main column is hidden; the settings widget draws and updates itself from
            // here on.
            settings.OpenSettings();
            baseCanvas.ElementAt(0).setVisibilityFadeSelf(false);
        }

        /// <summary>
        /// Passed to WidgetSettings in the constructor as its close callback.
        /// </summary>
        private void closeSettings(GuiElement sender)
        {
            baseCanvas.ElementAt(0).setVisibilityFadeSelf(true);

            if (menuUnder.isVisible)
            {
                menuUnder.reposition(screenWidth / 2 - 400, screenHeight / 2 - 200, true);
            }
            else
            {
                menuUnder.reposition(screenWidth / 2 - 400 - menuUnder.width, screenHeight / 2 - 200, true);
            }
        }

        /// <summary>
        /// Parameterless so Shutdown can call it; the GuiElement overload below is the button
        /// callback.
        /// </summary>
        private void closeSave()
        {
            saveCanvas.ElementAt(0).setVisibilityFadeSelf(false);
            baseCanvas.ElementAt(0).setVisibilityFadeSelf(true);

            if (menuUnder.isVisible)
            {
                menuUnder.reposition(screenWidth / 2 - 400, screenHeight / 2 - 200, true);
            }
            else
            {
                menuUnder.reposition(screenWidth / 2 - 400 - menuUnder.width, screenHeight / 2 - 200, true);
            }
        }

        private void closeLoad()
        {
            loadCanvas.ElementAt(0).setVisibilityFadeSelf(false);
            baseCanvas.ElementAt(0).setVisibilityFadeSelf(true);

            if (menuUnder.isVisible)
            {
                menuUnder.reposition(screenWidth / 2 - 400, screenHeight / 2 - 200, true);
            }
            else
            {
                menuUnder.reposition(screenWidth / 2 - 400 - menuUnder.width, screenHeight / 2 - 200, true);
            }
        }

        private void closeSave(GuiElement inp)
        {
            closeSave();
        }
        private void closeLoad(GuiElement inp)
        {
            closeLoad();
        }


        /// <summary>
        /// Unpauses the session paused in Init and unhooks text input to match it. Every dialog is
        /// hidden and the main column is brought back, so the next opening starts on the main
        /// buttons.
        /// </summary>
        public override void Shutdown()
        {
            if (PLAYER.currentSession != null)
            {
                PLAYER.currentSession.unpause();
            }
            SCREEN_MANAGER.game.winForm.TextInput -= Window_TextInput;
            closeSave();
            closeLoad();
            exitCanvas.ElementAt(0).setVisibilityFadeSelf(false);
            settings.actionCloseSettings(null);
            base.Shutdown();
        }

        /// <summary>
        /// Runs for every character typed while the menu is open, whether or not the field has
        /// focus. It first clears the New save starting text so that typing replaces it; other
        /// text, such as Come on from saveGame, is not cleared.
        /// </summary>
        private void Window_TextInput(object sender, TextInputEventArgs e)
        {
            if (inputField.inputFieldValue == "New save")
            {
                inputField.inputFieldValue = "";
            }
            keyboardCharacterEntered(e.Character);
        }

        private void close(GuiElement inp)
        {
            // Pops this overlay back to the Ship Navigation screen, as Escape does in Update.
            SCREEN_MANAGER.pop_screen("Ship Navigation");
        }

        private void openExitDia(GuiElement inp)
        {
            // Swaps the main column for the exit dialog; cancelExit reverses this.
            baseCanvas.ElementAt(0).setVisibilityFadeSelf(false);
            exitCanvas.ElementAt(0).setVisibilityFadeSelf(true);
        }

        /// <summary>
        /// Exit to main menu. Careful if  on hosted server.
        /// </summary>
        private void exit(GuiElement inp)
        {
            // With a game loaded, the loadWorld screen is entered in database_shutdown mode; with
            // none, the main menu opens directly.
            SCREEN_MANAGER.GameSounds[1].play();

            if (PLAYER.currentGame != null)
            {
                LoadingWorldScreen loadScreen = (LoadingWorldScreen)SCREEN_MANAGER.get_screen("loadWorld");
                loadScreen.mode = LoadScreenType.database_shutdown;                
                SCREEN_MANAGER.goto_screen("loadWorld");
            }
            else
            {
                SCREEN_MANAGER.goto_screen("menu");
            }
        }

        /// <summary>
        /// Save! w00p! 
        /// </summary>
        public void saveGame(GuiElement inp)
        {
            // Only the exact names empty and a single space are rejected, so a name of two spaces
            // passes. The name becomes the game's defaultFileName before saving. On a rejected
            // name the field shows Come on and keeps focus. Update also calls this when Enter is
            // released, passing null; inp is unused.
            if (inputField.inputFieldValue != "" && PLAYER.currentGame != null && inputField.inputFieldValue != " ")
            {
                PLAYER.currentGame.defaultFileName = inputField.inputFieldValue; //Sets the default save name to whatever we've named it
                PLAYER.currentGame.save(PLAYER.currentGame.defaultFileName);
                SCREEN_MANAGER.pop_screen("Ship Navigation");
            }
            else
            {
                inputField.hasFocus = false;
                inputField.inputFieldValue = "Come on";
                inputField.hasFocus = true;
            }
        }

        private void keyboardCharacterEntered(char character)
        {

            // Carriage return (13) is dropped here because Update handles Enter, saving on its
            // release.
            if (character == (char)(13))
                return;


            // Characters go to the input field only while the game window is active and the field
            // has focus. Settings receives them separately whenever it is active, so one character
            // can reach both.
            if (Game1.instance.IsActive)
            {
                if (inputField.hasFocus)
                {
                    inputField.InputCharacter(character);
                }
            }
            if (settings.active)
            {
                settings.InputChar(character);
            }
        }

        /// <summary>
        /// ALL wrapped up baby ready to go fo sho!
        /// </summary>
        public override void Update(float elapsed)
        {
            //mouse & keyboard input giggadiddit
            currentMouse = Mouse.GetState();
            mousePos.X = currentMouse.X;
            mousePos.Y = currentMouse.Y;
            scrollWheelNew = currentMouse.ScrollWheelValue;

            // Escape acts on release. Because newState is read at the end of Update, this and the
            // other key checks compare the previous two frames.
            if (!newState.IsKeyDown(Keys.Escape) && oldState.IsKeyDown(Keys.Escape))
            {
                SCREEN_MANAGER.pop_screen("Ship Navigation");
            }
            // The world and session keep being updated while the menu is shown, even though Init
            // paused the session.
            if (PLAYER.currentSession != null)
            {
                PLAYER.currentWorld.update(elapsed);
                PLAYER.currentSession.update(elapsed);
            }

            // Enter saves only while the save dialog is visible and the field has focus.
            if (!newState.IsKeyDown(Keys.Enter) && oldState.IsKeyDown(Keys.Enter) && inputField.hasFocus && saveCanvas.ElementAt(0).isVisible)
            {
                saveGame(null);
            }
            // Later checks overwrite earlier ones, so one action wins per frame: right click beats
            // right drag, which beats left drag, left click and left release. Example: if left is
            // released after being pressed while right is held in both frames, the result is
            // rightDrag.
            MouseAction action = MouseAction.none;
            if (currentMouse.LeftButton == ButtonState.Released)
            {
                action = MouseAction.leftRelease;
            }
            if (currentMouse.LeftButton == ButtonState.Released && lastMouse.LeftButton == ButtonState.Pressed)
            {
                action = MouseAction.leftClick;
            }
            if (currentMouse.LeftButton == ButtonState.Pressed && lastMouse.LeftButton == ButtonState.Pressed)
            {
                action = MouseAction.leftDrag;
            }
            if (currentMouse.RightButton == ButtonState.Pressed && lastMouse.RightButton == ButtonState.Pressed)
            {
                action = MouseAction.rightDrag;
            }
            if (currentMouse.RightButton == ButtonState.Released && lastMouse.RightButton == ButtonState.Pressed)
            {
                action = MouseAction.rightClick;
            }
            //shift clicking
            if (currentMouse.LeftButton == ButtonState.Released && lastMouse.LeftButton == ButtonState.Pressed)
            {
                // Keyboard is read fresh here rather than from newState. A left click with left
                // shift held becomes shiftLeftClick, overriding even a right click or right drag
                // set above.
                KeyboardState localKeys = Keyboard.GetState();
                if (localKeys.IsKeyDown(Keys.LeftShift))
                {
                    action = MouseAction.shiftLeftClick;
                }
            }

            // The delta is old minus new, so wheel movement that raises ScrollWheelValue by 120
            // gives -120. Only a visible dialog's list receives it.
            if (loadCanvas.ElementAt(0).isVisible)
            {
                scrollLoadCanvas.scrollWhellDelta = scrollWheelOld - scrollWheelNew;
            }

            if (saveCanvas.ElementAt(0).isVisible)
            {
                scrollSaveCanvas.scrollWhellDelta = scrollWheelOld - scrollWheelNew;
            }

            // Panels handle the mouse only while the game window is active, but update runs every
            // frame either way. Panels are processed in the order main, save, load, exit, then
            // settings.
            foreach (GuiElement element in baseCanvas)
            {
                if (Game1.instance.IsActive)
                {
                    element.mouseCheck(mousePos, action);
                }
                element.update(elapsed, mousePos, action);
            }

            foreach (GuiElement element in saveCanvas)
            {
                if (Game1.instance.IsActive)
                {
                    element.mouseCheck(mousePos, action);
                }
                element.update(elapsed, mousePos, action);
            }

            foreach (GuiElement element in loadCanvas)
            {
                if (Game1.instance.IsActive)
                {
                    element.mouseCheck(mousePos, action);
                }
                element.update(elapsed, mousePos, action);
            }

            foreach (GuiElement element in exitCanvas)
            {
                if (Game1.instance.IsActive)
                {
                    element.mouseCheck(mousePos, action);
                }
                element.update(elapsed, mousePos, action);
            }

            settings.Update(elapsed, mousePos, action);

            //Konami code for debug mode
            if (konamiStage > 0)
            {
                // Time since the last correct key accumulates only mid-sequence, and past 1 the
                // sequence restarts. A wrong key never resets progress; only the timeout does.
                konamiTimer += elapsed;
                if (konamiTimer > 1)
                {
                    konamiStage = 0;
                }
            }
            else
            {
                konamiTimer = 0;
            }
            // The sequence is Up, Up, Down, Down, Left, Right, Left, Right, B, A, each counted on
            // key release, and it is checked only while debug mode is off.
            if (!PLAYER.debugMode)
            {
                switch (konamiStage)
                {
                    case 0:
                        if (!newState.IsKeyDown(Keys.Up) && oldState.IsKeyDown(Keys.Up))
                        {
                            konamiStage++;
                            konamiTimer = 0;
                        }
                        break;
                    case 1:
                        if (!newState.IsKeyDown(Keys.Up) && oldState.IsKeyDown(Keys.Up))
                        {
                            konamiStage++;
                            konamiTimer = 0;
                        }
                        break;
                    case 2:
                        if (!newState.IsKeyDown(Keys.Down) && oldState.IsKeyDown(Keys.Down))
                        {
                            konamiStage++;
                            konamiTimer = 0;
                        }
                        break;
                    case 3:
                        if (!newState.IsKeyDown(Keys.Down) && oldState.IsKeyDown(Keys.Down))
                        {
                            konamiStage++;
                            konamiTimer = 0;
                        }
                        break;
                    case 4:
                        if (!newState.IsKeyDown(Keys.Left) && oldState.IsKeyDown(Keys.Left))
                        {
                            konamiStage++;
                            konamiTimer = 0;
                        }
                        break;
                    case 5:
                        if (!newState.IsKeyDown(Keys.Right) && oldState.IsKeyDown(Keys.Right))
                        {
                            konamiStage++;
                            konamiTimer = 0;
                        }
                        break;
                    case 6:
                        if (!newState.IsKeyDown(Keys.Left) && oldState.IsKeyDown(Keys.Left))
                        {
                            konamiStage++;
                            konamiTimer = 0;
                        }
                        break;
                    case 7:
                        if (!newState.IsKeyDown(Keys.Right) && oldState.IsKeyDown(Keys.Right))
                        {
                            konamiStage++;
                            konamiTimer = 0;
                        }
                        break;
                    case 8:
                        if (!newState.IsKeyDown(Keys.B) && oldState.IsKeyDown(Keys.B))
                        {
                            konamiStage++;
                            konamiTimer = 0;
                        }
                        break;
                    case 9:
                        if (!newState.IsKeyDown(Keys.A) && oldState.IsKeyDown(Keys.A))
                        {
                            // On the final key the stage resets and debug mode plus both debug
                            // config flags are turned on.
                            konamiStage = 0;
                            PLAYER.debugMode = true;

                            //unlock advanced components and debug screens
                            CONFIG.debugGuns = true;
                            CONFIG.debugDesign = true;

                            //cue the sw jingle
                            SCREEN_MANAGER.GameSounds[1].play();
                            SCREEN_MANAGER.alerts.Enqueue("Debug mode activated");
                        }
                        break;

                }
            }
            // States are shifted so the next Update compares this frame with the last; newState is
            // read last so it holds the keyboard as the frame ends.
            lastMouse = currentMouse;
            oldState = newState;
            newState = Keyboard.GetState();

            scrollWheelOld = scrollWheelNew;//must be at the end of the method
            MouseState thisMouse = Mouse.GetState();
        }

        /// <summary>
        /// Works in two steps. The first press, with an entry selected, arms the delete and turns
        /// the button red. The second press deletes worldsaves/&lt;name&gt;.wsav and calls
        /// openSaveDia, which rebuilds the list and disarms. With nothing selected, neither step
        /// does anything.
        /// </summary>
        public void deleteSave(GuiElement inp)
        {
            if (!deleteArmed)
            {
                if (focusedSave != null)
                {
                    deleteArmed = true;
                    deleteButt.baseColor = darkRedUnder;
                    deleteButt.fontColor = CONFIG.textColorRed;
                    return;
                }
            }
            if (focusedSave != null)
            {
                try
                {
                    string filePath = Path.Combine(Directory.GetCurrentDirectory(), "worldsaves", focusedSave.name + ".wsav");//this can throw an error if file in use                
                    File.Delete(filePath);
                    openSaveDia(inp);
                }
                catch
                {
                    // Any exception from the delete is reported as an alert; the armed state and
                    // selection stay as they were.
                    SCREEN_MANAGER.alerts.Enqueue("Unable to delete");
                }
                return;
            }
        }

        /// <summary>
        /// No-op callback given to the input field in createElements.
        /// </summary>
        public void placeholder(GuiElement inp)
        { }

        public override void Draw(GameTime gameTime, SpriteBatch batch)
        {
            // Immediate mode with non-premultiplied blending draws each sprite as it is submitted,
            // so later panels paint over earlier ones.
            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.LinearWrap, DepthStencilState.None, RasterizerState.CullNone, null, null);//here for 2d UI elements

            // The lists are typed as GuiElement but cast to Canvas here; every element
            // createElements adds to them is a Canvas.
            foreach (Canvas element in baseCanvas)
            {
                element.Draw(batch);
            }

            foreach (Canvas element in saveCanvas)
            {
                element.Draw(batch);
            }

            foreach (Canvas element in loadCanvas)
            {
                element.Draw(batch);
            }

            foreach (Canvas element in exitCanvas)
            {
                element.Draw(batch);
            }

            // The settings widget is drawn after the panels so it sits above them.
            settings.Draw(batch);

            if (!CONFIG.hardwareCursor)
            {
                // Subtracting mouseOrigin puts the hotspot 4 pixels into the 24 by 27 image: with
                // the mouse at (100, 100), the image is drawn from (96, 96). It is drawn last so
                // it stays on top.
                batch.Draw(SCREEN_MANAGER.AnimSheets[14], (mousePos.Location.ToVector2() - mouseOrigin), mouseSource, Color.White);
            }
            batch.End();
        }
    }
}
