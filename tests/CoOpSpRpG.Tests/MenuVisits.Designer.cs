using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace CoOpSpRpG.Tests
{
    // A stop of the start test's tour of the main menu (StartTests.cs): the campaign's ship designer.

    /// <summary>
    /// Load World opens the world the second tutorial's stop saved, with the campaign pilot on the
    /// home base by the logistics console. The pilot uses Logistics, its Spawn ship list's New
    /// Design, types a name and confirms: the ship designer opens on the new design with the
    /// pilot's starting modules, no log written. With the mouse, the right button takes a reactor
    /// off the design and the left one places a starting module there; the design saved, its
    /// stored bottom art changes. The designer's Exit goes back to Logistics, and the door key out
    /// to the base, where the pause menu's Exit saves the world.
    /// </summary>
    public class E2_ShipDesignerVisit : B4_LoadSavedWorldVisit
    {
        const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        const string design = "Tour Design";
        IEnumerator<string> script;
        bool played;
        string[] logsBefore;

        protected override string world { get { return "tourtutorial"; } }

        public override TimeSpan timeout { get { return TimeSpan.FromMinutes(3); } }

        static string[] logs()
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "logs");
            return Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
        }

        public override void open(RootMenuRev2 menu)
        {
            logsBefore = logs();
            base.open(menu);
            script = play().GetEnumerator();
        }

        /// <summary>Plays a frame's worth of the stop; arrived once it is back on the base.</summary>
        public override bool arrived()
        {
            if (!played)
                played = !script.MoveNext();
            return played && base.arrived();
        }

        IEnumerable<string> play()
        {
            foreach (string s in until(() => base.arrived(), "loading")) yield return s;
            Assert.Equal(PLAYER.currentGame.homeBaseId, PLAYER.currentShip.id);
            foreach (string s in useLogistics()) yield return s;
            // Spawn ship's action opens the hull list; New Design asks for a name.
            LogisticsScreenRev3 logistics = (LogisticsScreenRev3)SCREEN_MANAGER.ActiveScreen;
            WidgetLogistic widget = (WidgetLogistic)typeof(LogisticsScreenRev3).GetField("widgetLogistic", hidden).GetValue(logistics);
            widget.Open();
            foreach (string s in until(() => widget.scrollBase.alphaMultiplier == 1, "hull list")) yield return s;
            string hull = widget.scrollBase.focusedEntry.name;
            widget.scrollBase.mouseCheck(find(widget.scrollBase, "New Design").region, MouseAction.leftClick);
            Assert.True(widget.popupActive);
            // The window's typed characters, as its TextInput handler hands them on.
            foreach (char c in design)
                typeof(LogisticsScreenRev3).GetMethod("keyboardCharacterEntered", hidden).Invoke(logistics, new object[] { c });
            GuiElement popup = (GuiElement)typeof(WidgetLogistic).GetField("popupNewClone", hidden).GetValue(widget);
            popup.mouseCheck(find(popup, "Confirm").region, MouseAction.leftClick);
            foreach (string s in until(() => SCREEN_MANAGER.ActiveScreen is ShipDesignRev4, "designer")) yield return s;
            ShipDesignRev4 designer = (ShipDesignRev4)SCREEN_MANAGER.ActiveScreen;
            for (int i = 0; i < 10; i++)
                yield return "designer up";
            Assert.Same(designer, SCREEN_MANAGER.ActiveScreen);
            Assert.Equal(logsBefore, logs());
            Color[] stored = CHARACTER_DATA.getBot(hull, design);
            Color[] cells = (Color[])typeof(ShipDesignRev4).GetField("design", hidden).GetValue(designer);

            // Every cell of the hull holds a module or floor: a right click takes a reactor off.
            // Then a starting module is the brush (as a history preview's click picks one), placed
            // on the empty cell with the left button.
            int cell = Array.FindIndex(cells, c => TILEBAG.getModule(c) is Reactor);
            foreach (string s in pointAt(designer, cell)) yield return s;
            foreach (string s in click(3)) yield return s;
            Assert.True(TILEBAG.isEmptyTileColor(ref cells[cell]), "no reactor taken off: " + cells[cell]);
            Color module = LOOTBAG.modules[400300];
            typeof(ShipDesignRev4).GetMethod("selectModSelectorByColor", hidden).Invoke(designer, new object[] { module });
            foreach (string s in click(1)) yield return s;
            Assert.Equal(module, cells[cell]);
            // The file menu's Save, then its Exit back to Logistics, and out of Logistics.
            GuiElement fileMenu = (GuiElement)typeof(ShipDesignRev4).GetField("fileMenu", hidden).GetValue(designer);
            fileMenu.mouseCheck(find(fileMenu, "Save").region, MouseAction.leftClick);
            Color[] saved = CHARACTER_DATA.getBot(hull, design);
            Assert.NotEqual(stored, saved);
            Assert.Equal(module, saved[cell]);
            fileMenu.mouseCheck(find(fileMenu, "Exit").region, MouseAction.leftClick);
            foreach (string s in until(() => SCREEN_MANAGER.ActiveScreen.Name == "logistics", "back to logistics")) yield return s;
            foreach (string s in tap(CONFIG.keyBindings[KeyConfig.enterDoor].bind)) yield return s;
            foreach (string s in until(() => SCREEN_MANAGER.ActiveScreen is ShipNavigationRev3, "out of logistics")) yield return s;
            Assert.Equal(logsBefore, logs());
        }

        /// <summary>Puts the pointer over a design cell, through the designer's camera.</summary>
        static IEnumerable<string> pointAt(ShipDesignRev4 designer, int cell)
        {
            int width = (int)typeof(ShipDesignRev4).GetField("designWidth", hidden).GetValue(designer);
            // The designer unprojects the pointer with its Y flipped.
            Vector3 at = SCREEN_MANAGER.Device.Viewport.Project(new Vector3(cell % width * 16 + 8, cell / width * 16 + 8, 0),
                (Matrix)typeof(ShipDesignRev4).GetField("globalProjection", hidden).GetValue(designer),
                (Matrix)typeof(ShipDesignRev4).GetField("globalView", hidden).GetValue(designer), Matrix.Identity);
            Mouse.SetPosition((int)Math.Round(at.X), SCREEN_MANAGER.Device.Viewport.Height - (int)Math.Round(at.Y));
            foreach (string s in until(() => (int)typeof(ShipDesignRev4).GetField("mouseIndex", hidden).GetValue(designer) == cell, "pointer on cell " + cell + " at " + at)) yield return s;
        }

        /// <summary>
        /// Presses a pointer button for a few frames and lets it go. SDL asks the X server for the
        /// buttons again after the pointer is put somewhere: it is put where it is, each frame.
        /// </summary>
        static IEnumerable<string> click(uint button)
        {
            foreach (bool down in new[] { true, false })
            {
                Pointer.button(button, down);
                for (int i = 0; i < 4; i++)
                {
                    MouseState at = Mouse.GetState();
                    Mouse.SetPosition(at.X, at.Y);
                    yield return "button " + button + (down ? " down" : " up");
                }
            }
        }

        /// <summary>The X server's pointer buttons, pressed or let go as a player's hand does (XTEST).</summary>
        static class Pointer
        {
            [DllImport("libX11.so.6")]
            static extern IntPtr XOpenDisplay(IntPtr name);

            [DllImport("libX11.so.6")]
            static extern int XSync(IntPtr display, bool discard);

            [DllImport("libXtst.so.6")]
            static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool press, ulong delay);

            static IntPtr display;

            public static void button(uint button, bool press)
            {
                if (display == IntPtr.Zero)
                    display = XOpenDisplay(IntPtr.Zero);
                XTestFakeButtonEvent(display, button, press, 0);
                // Once the server has it, the game's next look at the pointer finds it.
                XSync(display, false);
            }
        }

        static IEnumerable<string> until(Func<bool> condition, string what)
        {
            while (!condition())
                yield return what;
        }

        /// <summary>Presses and lets go of a key, as the game reads it once a frame.</summary>
        static IEnumerable<string> tap(Keys key)
        {
            ConsoleWalk.keys.Add(key);
            for (int i = 0; i < 3; i++)
                yield return "tap " + key;
            ConsoleWalk.keys.Remove(key);
            for (int i = 0; i < 3; i++)
                yield return "tap " + key;
        }

        /// <summary>Walks to the base's logistics console with the movement keys and uses it with the interact key.</summary>
        static IEnumerable<string> useLogistics()
        {
            MicroCosm cosm = PROCESS_REGISTER.currentCosm;
            ScreenAccess console = cosm.modules.OfType<ScreenAccess>().First(m => m.screen == "logistics");
            // The node whose first corner is the console's tile.
            int tile = console.tiles[0].X;
            Vector2 target = cosm.walkingLocation(tile % cosm.width + tile / cosm.width * (cosm.width - 1));
            while (Vector2.Distance(PLAYER.avatar.position, target) > 5)
            {
                Vector2 d = target - PLAYER.avatar.position;
                Keys[] walk = { CONFIG.keyBindings[2].bind, CONFIG.keyBindings[1].bind, CONFIG.keyBindings[3].bind, CONFIG.keyBindings[0].bind };
                bool[] down = { d.X > 3, d.X < -3, d.Y > 3, d.Y < -3 };
                for (int i = 0; i < 4; i++)
                {
                    ConsoleWalk.keys.Remove(walk[i]);
                    if (down[i])
                        ConsoleWalk.keys.Add(walk[i]);
                }
                yield return "walk to the console";
            }
            foreach (Keys k in new[] { CONFIG.keyBindings[0].bind, CONFIG.keyBindings[1].bind, CONFIG.keyBindings[2].bind, CONFIG.keyBindings[3].bind })
                ConsoleWalk.keys.Remove(k);
            foreach (string s in tap(CONFIG.keyBindings[4].bind)) yield return s;
            foreach (string s in until(() => SCREEN_MANAGER.ActiveScreen.Name == "logistics", "logistics")) yield return s;
        }

        /// <summary>An element by name, a Logistics hull list's selector panel included.</summary>
        static GuiElement find(GuiElement element, string name)
        {
            if (element.name == name)
                return element;
            foreach (GuiElement child in element.elementList ?? new List<GuiElement>())
            {
                GuiElement found = find(child, name);
                if (found != null)
                    return found;
            }
            if (element is LogisticCanvas)
                return find((GuiElement)typeof(LogisticCanvas).GetField("selectorCanvas", hidden).GetValue(element), name);
            return null;
        }
    }
}
