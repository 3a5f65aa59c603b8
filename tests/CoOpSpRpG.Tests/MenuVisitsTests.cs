namespace CoOpSpRpG.Tests
{
    // Stops of the start test's tour of the main menu (StartTests.cs), visited in name order.

    /// <summary>The menu's video and audio settings button opens the settings screen.</summary>
    public class A1_SettingsVisit : MenuVisit
    {
        public override void open(RootMenuRev2 menu) { press(menu, "actionVideoAudio"); }
        public override bool arrived() { return SCREEN_MANAGER.ActiveScreen is Settings; }
        public override void back() { SCREEN_MANAGER.pop_screen("menu"); }
    }

    /// <summary>The menu's keybinds button opens the key bindings screen.</summary>
    public class A2_KeybindsVisit : MenuVisit
    {
        public override void open(RootMenuRev2 menu) { press(menu, "actionKeybinds"); }
        public override bool arrived() { return SCREEN_MANAGER.ActiveScreen is KeysConfig; }
        public override void back() { SCREEN_MANAGER.pop_screen("menu"); }
    }
}
