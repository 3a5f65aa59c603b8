/*
 * Drives the profile menu: a list of saved characters with research progress and play time, a
 * dialog to create a profile, and a dialog that deletes one once DELETE is typed. The three
 * canvases sit in baseCanvas at fixed indices: 0 the list, 1 the create dialog, 2 the delete
 * dialog. Each button handler switches between them by fading one out and another in. Returning to
 * the list rebuilds it from CHARACTER_DATA, and picking an entry selects that character and closes
 * the menu through the closeEvent callback.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CoOpSpRpG
{
    class WidgetProfile
    {
        List<GuiElement> baseCanvas;
        /// <summary>
        /// Index 0 is the new-profile name field and index 1 the delete confirmation field; the
        /// handlers read them by these positions.
        /// </summary>
        List<GuiElement> inputFieldList;
        GuiElement profileCanvas;
        /// <summary>
        /// After createElements this points at the delete dialog, canvas 2.
        /// </summary>
        GuiElement delProfileCanvas;

        InputField inputField;
        ScrollCanvas scrollCanvas;

        int screenWidth, screenHeight;
        int menuWidth = 600, menuHeight = 320;
        /// <summary>
        /// Name of the entry whose delete button was pressed, held until the confirmation succeeds.
        /// </summary>
        private string toDeleteName;

        public bool active = false;

        public delegate void CloseEvent(GuiElement sender);
        public CloseEvent closeEvent;

        /// <summary>
        /// SetProfiles runs before closeEvent is stored, so building the list cannot rely on the
        /// callback.
        /// </summary>
        public WidgetProfile(CloseEvent closeMethod)
        {
            baseCanvas = new List<GuiElement>();
            createElements();
            SetProfiles();
            closeEvent = closeMethod;
        }

        /// <summary>
        /// Visible canvases are centred; hidden ones are placed one width further to the left. For
        /// a 1920x1080 viewport the 600x320 list sits at (660, 380) when shown and at (60, 380)
        /// when hidden.
        /// </summary>
        public void Resize()
        {
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;

            if (profileCanvas.isVisible == true)
                profileCanvas.reposition((screenWidth / 2) - (profileCanvas.width / 2), (screenHeight / 2) - (profileCanvas.height / 2), false);
            else
                profileCanvas.reposition((screenWidth / 2) - (profileCanvas.width / 2) - profileCanvas.width, (screenHeight / 2) - (profileCanvas.height / 2), false);

            if (delProfileCanvas.isVisible == true)
                delProfileCanvas.reposition((screenWidth / 2) - (delProfileCanvas.width / 2), (screenHeight / 2) - (delProfileCanvas.height / 2), false);
            else
                delProfileCanvas.reposition((screenWidth / 2) - (delProfileCanvas.width / 2) - delProfileCanvas.width, (screenHeight / 2) - (delProfileCanvas.height / 2), false);

            GuiElement newProfileCanvas = baseCanvas.ElementAt(1);
            if (newProfileCanvas.isVisible == true)
                newProfileCanvas.reposition((screenWidth / 2) - (newProfileCanvas.width / 2), (screenHeight / 2) - (newProfileCanvas.height / 2), false);
            else
                newProfileCanvas.reposition((screenWidth / 2) - (newProfileCanvas.width / 2) - newProfileCanvas.width, (screenHeight / 2) - (newProfileCanvas.height / 2), false);

        }

        /// <summary>
        /// The list is added first and the create and delete dialogs after it, then both dialogs
        /// are hidden; this order sets the indices that every handler uses. Sets active to true, so
        /// the menu starts open.
        /// </summary>
        private void createElements()
        {
            inputFieldList = new List<GuiElement>();

            baseCanvas.Add(new Canvas("underlay", SCREEN_MANAGER.white, 500, 500, 0, 0, menuWidth, menuHeight, SortType.vertical,
                new Color(14, 18, 19, 245)));

            profileCanvas = baseCanvas.Last();

            baseCanvas.Last().AddButton("Create New Profile", SCREEN_MANAGER.white, 0, 0, menuWidth, 40, new BasicButton.ClickEvent(OpenNewProfil), SCREEN_MANAGER.FF14, CONFIG.textBrightColor);

            scrollCanvas = (ScrollCanvas)(baseCanvas.Last().AddScrollCanvas("save scroll", SCREEN_MANAGER.white, 0, 2, menuWidth, menuHeight - 40 - 2, SortType.vertical));

            baseCanvas.Add(new Canvas("new profile can", SCREEN_MANAGER.white, 600, 600, 0, 0, 300, 80, SortType.vertical,
                new Color(14, 18, 19, 245)));

            delProfileCanvas = baseCanvas.Last();
            GuiElement canvas = baseCanvas.Last();

            // CreateNewProfile refuses a name equal to this label, ignoring case.
            inputFieldList.Add(canvas.AddInputField("Enter name", SCREEN_MANAGER.white, 0, 0, 300, 40, null, SCREEN_MANAGER.FF14, CONFIG.textBrightColor, TextInputType.nonUTFchars));

            canvas = canvas.AddCanvas("new profile options", SCREEN_MANAGER.white, 0, 0, 300, 40, SortType.horizontal);
            canvas.AddButton("Accept", SCREEN_MANAGER.white, 0, 0, 150, 40, new BasicButton.ClickEvent(CreateNewProfile), SCREEN_MANAGER.FF16, CONFIG.textBrightColor);
            canvas.AddButton("Cancel", SCREEN_MANAGER.white, 0, 0, 150, 40, new BasicButton.ClickEvent(CloseNewProfil), SCREEN_MANAGER.FF16, CONFIG.textBrightColor);

            active = true;

            //Del menu
            baseCanvas.Add(new Canvas("delete profile can", SCREEN_MANAGER.white, 600, 600, 0, 0, 300, 80 + 28, SortType.vertical,
                new Color(14, 18, 19, 245)));

            delProfileCanvas = baseCanvas.Last();
            canvas = baseCanvas.Last();

            delProfileCanvas.AddLabel("Type DELETE and confirm", SCREEN_MANAGER.FF14, 0, 0, 300, 28, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.left, 5);
            inputFieldList.Add(canvas.AddInputField("", SCREEN_MANAGER.white, 0, 0, 300, 40, null, SCREEN_MANAGER.FF14, CONFIG.textBrightColor, TextInputType.chars));

            canvas = canvas.AddCanvas("new profile options", SCREEN_MANAGER.white, 0, 0, 300, 40, SortType.horizontal);
            canvas.AddButton("Confirm", SCREEN_MANAGER.white, 0, 0, 150, 40, new BasicButton.ClickEvent(DelConfirmProfile), SCREEN_MANAGER.FF16, CONFIG.textBrightColor);
            canvas.AddButton("Cancel", SCREEN_MANAGER.white, 0, 0, 150, 40, new BasicButton.ClickEvent(CloseDelProfile), SCREEN_MANAGER.FF16, CONFIG.textBrightColor);

            baseCanvas.ElementAt(1).setVisibilityFadeSelf(false);
            baseCanvas.ElementAt(2).setVisibilityFadeSelf(false);

        }

        /// <summary>
        /// DELETE is accepted in any letter case. Any other text does nothing, and the dialog stays
        /// open with that text. On success the field is cleared, the character is deleted, and
        /// CloseDelProfile rebuilds the list.
        /// </summary>
        private void DelConfirmProfile(GuiElement sender)
        {
            if (inputFieldList[1].inputFieldValue.Equals("DELETE", StringComparison.OrdinalIgnoreCase))
            {
                //Delete
                inputFieldList[1].inputFieldValue = "";

                CHARACTER_DATA.deleteCharacter(toDeleteName);

                toDeleteName = "";

                CloseDelProfile(sender);
            }
        }

        /// <summary>
        /// The list is rebuilt before it fades back in, so a deleted profile is already gone.
        /// </summary>
        private void CloseDelProfile(GuiElement sender)
        {
            SetProfiles();

            baseCanvas.ElementAt(0).setVisibilityFadeSelf(true);
            baseCanvas.ElementAt(2).setVisibilityFadeSelf(false);
        }

        /// <summary>
        /// Creation runs on a thread behind the loading screen. The lambda reads the name field
        /// when that thread runs, not when the button is pressed.
        /// </summary>
        private void CreateNewProfile(GuiElement sender)
        {
            if (!inputFieldList[0].inputFieldValue.Equals("Enter name", StringComparison.OrdinalIgnoreCase))
            {
                SCREEN_MANAGER.game.loadingScreenThis(new ThreadStart(() =>
                {
                    CHARACTER_DATA.createCharacter(inputFieldList[0].inputFieldValue);
                }));

                // loadingScreenThis returns only once the creation thread has ended, so SetProfiles
                // lists the new profile.
                CloseNewProfil(sender);
            }
        }

        /// <summary>
        /// Each typed character goes to every field that has focus, and only while the game window
        /// is active.
        /// </summary>
        public void InputChar(char character)
        {
            foreach (InputField field in inputFieldList)
            {
                if (Game1.instance.IsActive && field.hasFocus)
                {
                    field.InputCharacter(character);
                }
            }
        }

        // STRUCTURE
        private void SetProfiles()
        {
            // Clearing first keeps entries from doubling, since this runs each time a dialog
            // returns to the list.
            scrollCanvas.elementList.Clear();

            int width = menuWidth - 16;
            int height = 84;
            int yIndetetion = 2;

            foreach (string path in CHARACTER_DATA.getCharacterList())
            {
                //GENERATE TIER PROGRESS AND TIME PLAYED
                ProfileEntry element = (ProfileEntry)scrollCanvas.AddProfileEntry(path, 0, yIndetetion, width, height, new ProfileEntry.ClickProfileEvent(SelectProfile), new ProfileEntry.ClickProfileDelEvent(DeleteProfileDialog));
                
                // Selecting each character in turn is what makes researchTierProgress and playTime
                // refer to it; after the loop the last listed character stays selected.
                CHARACTER_DATA.select(path);

                element.tier1prog.currentValue = CHARACTER_DATA.researchTierProgress(1);
                element.tier2prog.currentValue = CHARACTER_DATA.researchTierProgress(2);
                element.tier3prog.currentValue = CHARACTER_DATA.researchTierProgress(3);


                // Play time is read as seconds: 93784 gives 1 day, 2 h, 3 min, shown as
                // 01d:02h:03m. Seconds are dropped, and D2 is only a minimum width, so 100 days
                // prints three digits.
                TimeSpan time = TimeSpan.FromSeconds(CHARACTER_DATA.playTime);

                string timePlayed = string.Format("{0:D2}d:{1:D2}h:{2:D2}m",
                    time.Days, time.Hours, time.Minutes);

                element.SetData(path, timePlayed);
            }
        }

        /// <summary>
        /// Takes the clicked entry's name as the profile to delete and swaps the list for the
        /// delete dialog.
        /// </summary>
        private void DeleteProfileDialog(GuiElement sender)
        {
            toDeleteName = sender.name;

            baseCanvas.ElementAt(0).setVisibilityFadeSelf(false);
            baseCanvas.ElementAt(2).setVisibilityFadeSelf(true);
        }

        /// <summary>
        /// Hides only the list, then notifies the owner with a null sender.
        /// </summary>
        public void Close()
        {
            active = false;

            baseCanvas.ElementAt(0).setVisibilityFadeSelf(false);

            closeEvent(null);
        }

        public void Open()
        {
            active = true;

            baseCanvas.ElementAt(0).setVisibilityFadeSelf(true);
        }

        /// <summary>
        /// Swaps the list for the create dialog; the name field keeps whatever it held before.
        /// </summary>
        public void OpenNewProfil(GuiElement sender)
        {
            baseCanvas.ElementAt(0).setVisibilityFadeSelf(false);
            baseCanvas.ElementAt(1).setVisibilityFadeSelf(true);
        }

        public void CloseNewProfil(GuiElement sender)
        {
            SetProfiles();

            baseCanvas.ElementAt(0).setVisibilityFadeSelf(true);
            baseCanvas.ElementAt(1).setVisibilityFadeSelf(false);
        }

        /// <summary>
        /// Selects the clicked character by the entry's name before closing, so the selection is in
        /// place when closeEvent fires.
        /// </summary>
        public void SelectProfile(GuiElement sender)
        {
            CHARACTER_DATA.select(sender.name);

            Close();
        }

        /// <summary>
        /// Mouse hits are tested only while the game window is active; element updates run on every
        /// call.
        /// </summary>
        public void Update(float elapsed, Rectangle mousePos, MouseAction clickState)
        {
            foreach (GuiElement element in baseCanvas)
            {
                if (Game1.instance.IsActive)
                    element.mouseCheck(mousePos, clickState);
                element.update(elapsed, mousePos, clickState);
            }
        }

        public void Draw(SpriteBatch batch)
        {
            foreach (GuiElement element in baseCanvas)
                element.Draw(batch);
        }
        
    }
}
