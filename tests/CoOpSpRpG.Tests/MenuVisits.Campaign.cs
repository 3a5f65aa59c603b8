using System.Collections.Generic;
using System.Reflection;
using Xunit;

namespace CoOpSpRpG.Tests
{
    // Stops of the start test's tour of the main menu (StartTests.cs): the Campaign buttons. Their
    // dialogs open over the menu itself.

    /// <summary>A Campaign stop whose dialog is one of the menu's popups.</summary>
    public abstract class CampaignVisit : MenuVisit
    {
        protected RootMenuRev2 menu;

        protected T field<T>(string name)
        {
            return (T)typeof(RootMenuRev2).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
        }

        protected void call(string action)
        {
            typeof(RootMenuRev2).GetMethod(action, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                .Invoke(menu, new object[] { null });
        }
    }

    /// <summary>New World opens the world name dialog; Accept refuses an empty name and keeps the dialog.</summary>
    public class B1_NewWorldVisit : CampaignVisit
    {
        public override void open(RootMenuRev2 menu)
        {
            this.menu = menu;
            press(menu, "actionOpenNewWorldDia");
        }

        public override bool arrived()
        {
            return SCREEN_MANAGER.ActiveScreen == menu && field<GuiElement>("popupNewWorld").isVisible;
        }

        public override void back()
        {
            string alert;
            while (SCREEN_MANAGER.alerts.TryDequeue(out alert)) ;
            field<List<GuiElement>>("inputFieldList")[0].inputFieldValue = "";
            call("actionStartNewWorld");
            Assert.True(SCREEN_MANAGER.alerts.TryDequeue(out alert));
            Assert.Equal("Please enter a world name", alert);
            Assert.Same(menu, SCREEN_MANAGER.ActiveScreen);
            // The dialog stays for another name: its Cancel takes a click as the menu's update hands it on.
            GuiElement popup = field<GuiElement>("popupNewWorld");
            popup.mouseCheck(popup.elementList[1].elementList[1].region, MouseAction.leftClick);
            Assert.False(field<bool>("popupActive"));
        }
    }

    /// <summary>Load World opens the list of the worlds saved in the worldsaves folder.</summary>
    public class B2_LoadWorldVisit : CampaignVisit
    {
        const string saved = "tourworld";
        string file;

        public override void open(RootMenuRev2 menu)
        {
            this.menu = menu;
            string folder = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "worldsaves");
            System.IO.Directory.CreateDirectory(folder);
            file = System.IO.Path.Combine(folder, saved + ".wdb");
            System.IO.File.WriteAllBytes(file, new byte[0]);
            press(menu, "actionOpenLoad");
        }

        public override bool arrived()
        {
            return SCREEN_MANAGER.ActiveScreen == menu && field<GuiElement>("popupLoad").isVisible;
        }

        public override void back()
        {
            Assert.Contains(field<ScrollCanvas>("scrollLoadCanvas").elementList, e => e is SaveEntry && e.name == saved);
            call("actionCloseLoad");
            Assert.False(field<GuiElement>("popupLoad").isVisible);
            System.IO.File.Delete(file);
        }
    }

    /// <summary>A Campaign stop that enters a world; the pause menu's Exit saves it and leaves.</summary>
    public abstract class WorldVisit : CampaignVisit
    {
        public override bool arrived()
        {
            return SCREEN_MANAGER.ActiveScreen is ShipNavigationRev3 && PLAYER.currentShip != null;
        }

        public override void back()
        {
            typeof(InGameMenuRev2).GetMethod("exit", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(SCREEN_MANAGER.get_screen("pause"), new object[] { null });
        }
    }

    /// <summary>
    /// New World with a name generates a world and enters it in the pilot's start ship; the pause
    /// menu's Exit saves the world and goes back to the main menu.
    /// </summary>
    public class B3_NewWorldStartsVisit : WorldVisit
    {
        public override int frames { get { return 120; } }

        /// <summary>The name the new world is saved under.</summary>
        protected virtual string world { get { return "tournewworld"; } }

        public override void open(RootMenuRev2 menu)
        {
            this.menu = menu;
            // The menu refuses the name of a world that an earlier run saved.
            System.IO.File.Delete(System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "worldsaves", world + ".wdb"));
            // The pilot that an earlier run played keeps its loot and spent credits: the run's first
            // world deletes it, as the profile window's Delete does (the later stops that open as
            // this one does go on with the new pilot).
            if (GetType() == typeof(B3_NewWorldStartsVisit))
                CHARACTER_DATA.deleteCharacter("Tour Pilot");
            CHARACTER_DATA.createCharacter("Tour Pilot");
            press(menu, "actionOpenNewWorldDia");
            field<List<GuiElement>>("inputFieldList")[0].inputFieldValue = world;
            call("actionStartNewWorld");
        }
    }

    /// <summary>Load World's Load opens the world that B3 saved (a later stop names another) and enters it again.</summary>
    public class B4_LoadSavedWorldVisit : WorldVisit
    {
        /// <summary>The saved world the stop loads.</summary>
        protected virtual string world { get { return "tournewworld"; } }

        public override void open(RootMenuRev2 menu)
        {
            this.menu = menu;
            press(menu, "actionOpenLoad");
            SaveEntry saved = (SaveEntry)field<ScrollCanvas>("scrollLoadCanvas").elementList.Find(e => e is SaveEntry && e.name == world);
            typeof(RootMenuRev2).GetMethod("selectEntry", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, new object[] { saved });
            call("loadGame");
        }
    }

    /// <summary>
    /// A stop that loads the world the second tutorial's stop saved in phase 1 and plays there with
    /// the game's keys and screens, a step a frame; the pause menu's Exit saves the world.
    /// </summary>
    public abstract class TutorialWorldVisit : B4_LoadSavedWorldVisit
    {
        IEnumerator<string> script;
        bool played;
        /// <summary>The logs there were when the stop opened.</summary>
        protected string[] logsBefore;

        protected override string world { get { return "tourtutorial"; } }

        public override void open(RootMenuRev2 menu)
        {
            logsBefore = B7_SecondTutorialVisit.logs();
            base.open(menu);
            script = play().GetEnumerator();
        }

        /// <summary>Plays a frame's worth of the stop; arrived once it has ended.</summary>
        public override bool arrived()
        {
            if (!played && !waiting())
                played = !script.MoveNext();
            return played && base.arrived();
        }

        /// <summary>True while the stop lets a frame pass without a step of its play.</summary>
        protected virtual bool waiting() { return false; }

        /// <summary>The stop's play, a step a frame.</summary>
        protected abstract IEnumerable<string> play();

        public override string ToString() { return base.ToString() + " at " + (script == null ? "" : script.Current); }
    }
}
