using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static CoOpSpRpG.Tests.B7_SecondTutorialVisit;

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
    public class E2_ShipDesignerVisit : TutorialWorldVisit
    {
        const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        const string design = "Tour Design";

        public override TimeSpan timeout { get { return TimeSpan.FromMinutes(3); } }

        protected override IEnumerable<string> play()
        {
            foreach (string s in until(() => base.arrived(), "loading")) yield return s;
            Assert.Equal(PLAYER.currentGame.homeBaseId, PLAYER.currentShip.id);
            // The pilot's design of that name that an earlier run saved is deleted first, as the hull
            // list's Delete does; Logistics lists the designs as it opens.
            foreach (string h in CHARACTER_DATA.unlockedHulls())
                CHARACTER_DATA.deleteDesign(h, design);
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
        internal static class Pointer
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
    }
}
