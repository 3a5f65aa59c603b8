using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG.Tests
{
    // Stops of the start test's tour of the main menu (StartTests.cs): the Arena submenu.

    /// <summary>
    /// An arena needs a selected ship profile. One is made as the profile screen makes one
    /// (setTop, setBot), from a small hull with a bed for its crew, since the placeholder hull art
    /// is blank; it is selected as that screen's selectProfile does.
    /// </summary>
    public abstract class ArenaVisit : MenuVisit
    {
        protected static void selectProfile()
        {
            if (PLAYER.profile != null)
                return;
            // A 12 by 12 hull: a structure rim around grey floor, with one bed to spawn the crew.
            Color[] hull = new Color[12 * 12], floor = new Color[12 * 12];
            for (int i = 0; i < hull.Length; i++)
            {
                int x = i % 12, y = i / 12;
                hull[i] = Color.White;
                floor[i] = x == 0 || y == 0 || x == 11 || y == 11 ? TILEBAG.getEmptyTileColor() : TILEBAG.getGreyTileColor();
            }
            floor[5 * 12 + 4] = new Color(255, 176, 107);
            Texture2D top = new Texture2D(SCREEN_MANAGER.Device, 12, 12), bot = new Texture2D(SCREEN_MANAGER.Device, 12, 12);
            top.SetData(hull);
            bot.SetData(floor);
            Profile profile = new Profile("Arena Test");
            profile.setTop(top);
            profile.setBot(bot);
            // Added after the loaded profiles, as that screen adds a new one.
            int index = PROGRESS.ShipProfiles.Length;
            System.Array.Resize(ref PROGRESS.ShipProfiles, index + 1);
            PROGRESS.ShipProfiles[index] = profile;
            PLAYER.profile = PROGRESS.ShipProfiles[index];
        }

        public override bool arrived() { return SCREEN_MANAGER.ActiveScreen is ShipNavigationRev3; }
        public override int frames { get { return 300; } }
    }

    /// <summary>
    /// The Arena submenu's Survival button starts a survival arena in the ship's view; once the
    /// barkeep's opening dialogue is answered (its first option each time, as key 1 picks it), the
    /// first wave comes in.
    /// </summary>
    public class C1_SurvivalVisit : ArenaVisit
    {
        public override void open(RootMenuRev2 menu)
        {
            selectProfile();
            press(menu, "actionSurvivalArena");
        }

        const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        bool waveIn;

        public override bool arrived()
        {
            if (!base.arrived())
                return false;
            if (waveIn)
                return true;
            DialogueSelectRev2 dialogue = SCREEN_MANAGER.dialogue;
            if (dialogue != null && !dialogue.removeMe)
            {
                var tree = (DialogueTree)typeof(DialogueSelectRev2).GetField("tree", hidden).GetValue(dialogue);
                var keys = (List<string>)typeof(DialogueSelectRev2).GetField("optionKey", hidden).GetValue(dialogue);
                typeof(DialogueSelectRev2).GetMethod("present", hidden).Invoke(dialogue, new object[] { tree.options[keys[0]] });
            }
            waveIn = PLAYER.currentSession.allShips.Count > 1;
            return waveIn;
        }
    }

    /// <summary>The Arena submenu's Sandbox button starts the sandbox arena in the ship's view.</summary>
    public class C2_SandboxVisit : ArenaVisit
    {
        public override void open(RootMenuRev2 menu)
        {
            selectProfile();
            press(menu, "actionTestArena");
        }
    }

    /// <summary>
    /// Pointing at Sandbox shows the choice of coloured arenas; the red one starts the sandbox on
    /// its own backdrop and grid cell.
    /// </summary>
    public class C3_ArenaChoiceVisit : ArenaVisit
    {
        public override void open(RootMenuRev2 menu)
        {
            selectProfile();
            press(menu, "actionArenaChoice");
            press(menu, "actionStartRedArena");
        }
    }
}
