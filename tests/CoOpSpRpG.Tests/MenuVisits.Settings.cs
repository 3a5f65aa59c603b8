using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

namespace CoOpSpRpG.Tests
{
    // A stop of the start test's tour of the main menu (StartTests.cs): the menu's settings popup.

    /// <summary>
    /// Settings > Video &amp; General opens the menu's settings popup over the menu. Its rows stack
    /// inside it, so every control lies on the window, and its own Close, clicked, gives the menu
    /// its input back.
    /// </summary>
    public class A3_SettingsPopupVisit : MenuVisit
    {
        const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
        RootMenuRev2 menu;
        object widget;
        GuiElement root;

        public override void open(RootMenuRev2 menu)
        {
            this.menu = menu;
            press(menu, "actionGameplay");
            widget = typeof(RootMenuRev2).GetField("settings", hidden).GetValue(menu);
            root = (GuiElement)widget.GetType().GetField("popupSettingsRoot", hidden).GetValue(widget);
        }

        public override bool arrived() { return root.alphaMultiplier == 1 && !root.animateRegion; }

        /// <summary>Every element inside a canvas, its nested canvases' too.</summary>
        internal static IEnumerable<GuiElement> controls(GuiElement canvas)
        {
            foreach (GuiElement element in canvas.elementList)
            {
                yield return element;
                if (element.elementList != null)
                    foreach (GuiElement inner in controls(element))
                        yield return inner;
            }
        }

        public override void back()
        {
            Assert.True(SCREEN_MANAGER.Device.Viewport.Bounds.Contains(root.region), "the popup is off the window: " + root.region);
            GuiElement close = null;
            foreach (GuiElement element in controls(root))
            {
                Assert.True(root.region.Contains(element.region), element.name + " at " + element.region + " lies outside the popup at " + root.region);
                if (element is BasicButton && element.name == "Close")
                    close = element;
            }
            Rectangle mouse = new Rectangle(close.region.Center.X, close.region.Center.Y, 1, 1);
            widget.GetType().GetMethod("Update").Invoke(widget, new object[] { 0.016f, mouse, MouseAction.leftClick });
            Assert.False((bool)typeof(RootMenuRev2).GetField("popupActive", hidden).GetValue(menu), "the menu stays locked behind the popup");
        }
    }
}
