using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

namespace CoOpSpRpG.Tests
{
    // A stop of the start test's tour of the main menu (StartTests.cs): the hulls a new profile takes.

    /// <summary>
    /// A new profile on an unlocked hull (23, the first that PROGRESS.unlockShip gives), made as the
    /// profile screen makes one, opens in the ship design screen with cells to place a module on.
    /// </summary>
    public class D4_UnlockedHullVisit : D2_EditShipVisit
    {
        protected override int hull { get { return 23; } }

        public override void back()
        {
            var screen = (ShipDesignRev4)SCREEN_MANAGER.ActiveScreen;
            const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
            int width = (int)typeof(ShipDesignRev4).GetField("designWidth", hidden).GetValue(screen);
            int height = (int)typeof(ShipDesignRev4).GetField("designHeight", hidden).GetValue(screen);
            // A structure piece, one of the modules the designer offers.
            Module module = TILEBAG.getModule(new Color(145, 0, 24));
            int cells = 0;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    if (screen.testPlacement(module, x, y))
                        cells++;
            Assert.True(cells > 0, "no cell of hull 23 takes a module");
            base.back();
        }
    }
}
