using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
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
        /// <summary>The hull the profile is made from.</summary>
        protected virtual int hull { get { return 0; } }

        public override void open(RootMenuRev2 menu)
        {
            // A profile made as the selection screen's New profile makes one from a hull: its top
            // art and the bottom art SHIPBAG matches to it.
            var profile = new Profile("Tour Ship");
            profile.setTop(SCREEN_MANAGER.ShipTops[hull]);
            profile.setBot(SCREEN_MANAGER.ShipBots[SHIPBAG.bestMatchBot[hull]]);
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

    /// <summary>
    /// Select Ship's New profile, a name and Confirm make a profile on the first unlocked hull and
    /// open the ship design screen with it.
    /// </summary>
    public class D3_NewShipProfileVisit : MenuVisit
    {
        const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        ProfileSelection screen;

        public override void open(RootMenuRev2 menu) { press(menu, "actionSelectProfile"); }

        public override bool arrived()
        {
            if (screen == null && SCREEN_MANAGER.ActiveScreen is ProfileSelection selection)
            {
                screen = selection;
                // New acts on a click's release over its button: the pointer is put there and the
                // last frame's mouse held the left button down.
                var buttons = (List<AnimatedButton>)typeof(ProfileSelection).GetField("buttons", hidden).GetValue(screen);
                Mouse.SetPosition(buttons[0].region.Center.X, buttons[0].region.Center.Y);
                typeof(ProfileSelection).GetField("oldMouse", hidden).SetValue(screen, new MouseState(
                    buttons[0].region.Center.X, buttons[0].region.Center.Y, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
                typeof(ProfileSelection).GetMethod("UpdateInput", hidden).Invoke(screen, null);
                foreach (char c in "Tour Hull")
                    typeof(ProfileSelection).GetMethod("keyboardCharacterEntered", hidden).Invoke(screen, new object[] { c });
                typeof(ProfileSelection).GetMethod("creatSubmitAction", hidden).Invoke(screen, null);
            }
            return SCREEN_MANAGER.ActiveScreen is ShipDesignRev4;
        }

        public override void back()
        {
            Assert.True(arrived(), "the ship design screen stopped: " + SCREEN_MANAGER.ActiveScreen);
            Assert.Equal("Tour Hull", PLAYER.profile.name);
            Assert.Same(PROGRESS.ShipProfiles[PROGRESS.ShipProfiles.Length - 1], PLAYER.profile);
            System.IO.Directory.Delete(System.IO.Path.Combine(Profile.directory, "Tour Hull"), true);
            base.back();
        }
    }
}
