/*
 * Builds and runs a key-binding list panel: one translucent underlay canvas holds a scrolling list
 * with an Apply/Close strip beneath it. Construction builds the canvases and fills a label table
 * indexed by binding id, along with category headings. It then walks the configured bindings,
 * adding a heading label whenever the index reaches a category start, followed by one entry per
 * binding. Each frame, Update forwards mouse input and per-frame updates to the top-level
 * elements, and Draw renders them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoOpSpRpG
{
    class WidgetKeybinds
    {
        /// <summary>
        /// Top-level elements. createElements adds only one Canvas, which Draw relies on when it
        /// casts each element to Canvas.
        /// </summary>
        List<GuiElement> baseCanvas;
        /// <summary>
        /// Scrolling list that loadKeybinds fills with headings and binding entries.
        /// </summary>
        GuiElement scrollSaveCanvas;

        /// <summary>
        /// Display text indexed by (int)BIND_WORDS value, so slot i labels CONFIG.keyBindings[i].
        /// </summary>
        string[] controlNames;

        int screenWidth, screenHeight;

        /// <summary>
        /// Index of the next category heading to emit during loadKeybinds; it is reset to 0
        /// afterwards.
        /// </summary>
        int categoryPos;

        /// <summary>
        /// Heading text plus the binding index at which that heading is inserted into the list.
        /// </summary>
        struct Categories
        {
            public string name;
            public int startId;
        }
        Categories[] categories;

        public WidgetKeybinds()
        {
            createElements();
        }

        /// <summary>
        /// Caches the current viewport size from the graphics device.
        /// </summary>
        public void Resize()
        {
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;
        }

        void createElements()
        {
            baseCanvas = new List<GuiElement>();

            int baseX = 400;
            int baseY = 720;

            baseCanvas.Add(new Canvas("underlay", SCREEN_MANAGER.white, 900, 240, 0, 0, baseX, baseY, SortType.vertical, new Color(29, 37, 38, 170)));
            
            // Height 720 - 34 = 686 leaves exactly the 34 pixels used by the options strip below,
            // so both together match the 720 given to the underlay.
            scrollSaveCanvas = baseCanvas.Last().AddScrollCanvas("Scroll canvas", SCREEN_MANAGER.white, 0, 0, baseX, 720 - 34, SortType.vertical);

            GuiElement saveCanvas = baseCanvas.Last().AddCanvas("options", SCREEN_MANAGER.white, 0, 2, baseX, 34, SortType.horizontal);
            // Button widths 198 and 196 plus a 2-pixel offset each add up to 398, which fits
            // within the 400-wide strip.
            saveCanvas.AddButton("Apply", SCREEN_MANAGER.white, 2, 2, 198, 30, placeholder, SCREEN_MANAGER.FF14, CONFIG.textBrightColor);
            saveCanvas.AddButton("Close", SCREEN_MANAGER.white, 2, 2, 196, 30, placeholder, SCREEN_MANAGER.FF14, CONFIG.textBrightColor);
            
            // Names and categories must exist before loadKeybinds, which reads both.
            setupNames();
            loadKeybinds();
        }

        void setupNames()
        {
            // Five categories with startIds 0, 5, 10, 24 and 36 give group sizes of 5, 5, 14, 12
            // and 12, which sum to the 48 slots of controlNames.
            categories = new Categories[5];

            controlNames = new string[48];

            // A startId must equal the BIND_WORDS value of its group's first entry, and the ids
            // must ascend. loadKeybinds emits a heading only on an exact index match and checks
            // the categories strictly in order, so a mismatch drops that heading and every later
            // one.
            categories[0].startId = 0;
            categories[0].name = "Movement";
            controlNames[(int)BIND_WORDS.FORWARD_SHIP] = "Move up / accelerate ship";
            controlNames[(int)BIND_WORDS.MOV_LEFT] = "Move left";
            controlNames[(int)BIND_WORDS.MOV_RIGHT] = "Move right";
            controlNames[(int)BIND_WORDS.MOV_DOWN] = "Move down / decelerate ship";
            controlNames[(int)BIND_WORDS.ACTION] = "Activate";

            categories[1].startId = 5;
            categories[1].name = "Crew control";
            controlNames[(int)BIND_WORDS.ACTION_CREW] = "Use held item (crew)";
            controlNames[(int)BIND_WORDS.COMMAND_MODIFIER] = "Crew commands modifier (hold + MB1)";
            controlNames[(int)BIND_WORDS.COMMAND_MASTER] = "Command crew";
            controlNames[(int)BIND_WORDS.OPEN_INVENTORY] = "Open Inventory";
            controlNames[(int)BIND_WORDS.AIM_CREW] = "Aim mode (crew)";

            categories[2].startId = 10;
            categories[2].name = "Ship flight";
            controlNames[(int)BIND_WORDS.AIM_SHIP] = "Aim mode (ship)";
            controlNames[(int)BIND_WORDS.SHIP_FIRE_MASTER] = "Fire primary weapons (ship)";
            controlNames[(int)BIND_WORDS.FIRE_MODE] = "Toggle fire mode";
            controlNames[(int)BIND_WORDS.LAUNCH_MISSILES] = "Launch missiles";
            controlNames[(int)BIND_WORDS.DEPLOYABLE_MODE] = "Toggle deployable mode";
            controlNames[(int)BIND_WORDS.TRAVEL_DRIVE_MODE] = "Toggle travel drive";
            controlNames[(int)BIND_WORDS.DOCKING_MODE] = "Toggle docking mode";
            controlNames[(int)BIND_WORDS.UNDOCK] = "Undock";
            controlNames[(int)BIND_WORDS.DOCK] = "Dock";
            controlNames[(int)BIND_WORDS.TOGGLE_SCOOP] = "Toggle cargo scoop";
            controlNames[(int)BIND_WORDS.OPEN_MAP] = "Open Map";
            controlNames[(int)BIND_WORDS.ZOOM_IN] = "Zoom in";
            controlNames[(int)BIND_WORDS.ZOOM_OUT] = "Zoom out";
            controlNames[(int)BIND_WORDS.QUICK_SAVE] = "Quick save";

            categories[3].startId = 24;
            categories[3].name = "System slots";
            controlNames[(int)BIND_WORDS.SYSTEM_SLOT_0] = "System slot 1";
            controlNames[(int)BIND_WORDS.SYSTEM_SLOT_1] = "System slot 2";
            controlNames[(int)BIND_WORDS.SYSTEM_SLOT_2] = "System slot 3";
            controlNames[(int)BIND_WORDS.SYSTEM_SLOT_3] = "System slot 4";
            controlNames[(int)BIND_WORDS.SYSTEM_SLOT_4] = "System slot 5";
            controlNames[(int)BIND_WORDS.CONSOLE] = "Exit console";
            controlNames[(int)BIND_WORDS.OPEN_RESEARCH] = "Open research screen";
            controlNames[(int)BIND_WORDS.VOLLEY] = "Toggle volley fire";
            controlNames[(int)BIND_WORDS.AMMO_CONSERVE] = "Toggle ammo conservation";
            controlNames[(int)BIND_WORDS.TOGGLE_HUD] = "Toggle User Interface";
            controlNames[(int)BIND_WORDS.MANUAL_TURRET] = "Manual turret reload";
            controlNames[(int)BIND_WORDS.OPEN_MASTERY] = "Open pilot mastery";

            categories[4].startId = 36;
            categories[4].name = "Power routes";

            controlNames[(int)BIND_WORDS.TOGGLE_ROUTE_1] = "Toggle route 1";
            controlNames[(int)BIND_WORDS.TOGGLE_ROUTE_2] = "Toggle route 2";
            controlNames[(int)BIND_WORDS.TOGGLE_ROUTE_3] = "Toggle route 3";
            controlNames[(int)BIND_WORDS.TOGGLE_ROUTE_4] = "Toggle route 4";
            controlNames[(int)BIND_WORDS.TOGGLE_ROUTE_5] = "Toggle route 5";
            controlNames[(int)BIND_WORDS.TOGGLE_ROUTE_6] = "Toggle route 6";
            controlNames[(int)BIND_WORDS.TOGGLE_ROUTE_7] = "Toggle route 7";
            controlNames[(int)BIND_WORDS.TOGGLE_ROUTE_8] = "Toggle route 8";
            controlNames[(int)BIND_WORDS.TARGET_SHIP] = "Target ship";
            controlNames[(int)BIND_WORDS.STRAFE_LEFT] = "Strafe left";
            controlNames[(int)BIND_WORDS.STRAFE_RIGHT] = "Strafe right";
            controlNames[(int)BIND_WORDS.LOCK_CAMERA] = "Lock Camera on Target";

        }

        /// <summary>
        /// mouseCheck runs only while the game window is active, so hovering and clicks are ignored
        /// in the background. update still runs every frame.
        /// </summary>
        public void Update(float elapsed, Rectangle mousePos, MouseAction clickState)
        {
            foreach (GuiElement gui in baseCanvas)
            {
                if (Game1.instance.IsActive)
                    gui.mouseCheck(mousePos, clickState);

                gui.update(elapsed, mousePos, clickState);
            }
        }
        
        /// <summary>
        /// For each binding index i, it first adds the next heading if that heading's startId
        /// equals i. It then adds an entry showing controlNames[i] and the current binding, tagged
        /// with i. Example: at i = 5 the "Crew control" label is added just before the "Use held
        /// item (crew)" entry.
        /// </summary>
        void loadKeybinds()
        {
            // CONFIG.keyBindings should hold at most 48 entries, since each index also reads
            // controlNames[i].
            for (int i = 0; i < CONFIG.keyBindings.Count(); i++)
            {
                if (categoryPos < categories.Count() && categories[categoryPos].startId == i)
                {
                    scrollSaveCanvas.addLabel(categories[categoryPos].name, SCREEN_MANAGER.FF16, 8, 2, 376, 32, CONFIG.textColorMedium);
                    categoryPos++;
                }
                scrollSaveCanvas.AddKeybindEntry(controlNames[i], SCREEN_MANAGER.white, 1, 2, 384, 32, placeholder, SCREEN_MANAGER.FF12, CONFIG.textBrightColor, Color.White, CONFIG.keyBindings[i], i);
            }
            // Resetting lets a later call add headings again starting from the first category.
            categoryPos = 0;
        }

        /// <summary>
        /// Empty click callback shared by the Apply and Close buttons and every keybind entry.
        /// </summary>
        public void placeholder(GuiElement inp)
        {
            
        }

        public void Draw(SpriteBatch batch)
        {
            foreach (GuiElement gui in baseCanvas)
            {
                ((Canvas)gui).Draw(batch);
            }
        }
    }
}
