using Xunit;

namespace CoOpSpRpG.Tests
{
    // Stops of the start test's tour of the main menu (StartTests.cs): the profile's buttons. Game1
    // logs an exception from a screen's update and goes back to the menu, so each stop checks on
    // leaving that its screen is still the one up.

    /// <summary>The menu's Select Ship button opens the ship profile selection screen.</summary>
    public class D1_SelectShipVisit : MenuVisit
    {
        public override void open(RootMenuRev2 menu) { press(menu, "actionSelectProfile"); }
        public override bool arrived() { return SCREEN_MANAGER.ActiveScreen is ProfileSelection; }
        public override void back()
        {
            Assert.True(arrived(), "the profile screen stopped: " + SCREEN_MANAGER.ActiveScreen);
            base.back();
        }
    }

    /// <summary>With a profile selected, the menu's Edit Ship button opens the ship design screen.</summary>
    public class D2_EditShipVisit : MenuVisit
    {
        public override void open(RootMenuRev2 menu)
        {
            // A profile made as the selection screen's New profile makes one from a hull: its top
            // art and the bottom art SHIPBAG matches to it.
            var profile = new Profile("Tour Ship");
            profile.setTop(SCREEN_MANAGER.ShipTops[0]);
            profile.setBot(SCREEN_MANAGER.ShipBots[SHIPBAG.bestMatchBot[0]]);
            PLAYER.profile = profile;
            press(menu, "actionEditProfile");
        }

        public override bool arrived() { return SCREEN_MANAGER.ActiveScreen is ShipDesignRev4; }

        public override void back()
        {
            Assert.True(arrived(), "the ship design screen stopped: " + SCREEN_MANAGER.ActiveScreen);
            base.back();
        }
    }
}
