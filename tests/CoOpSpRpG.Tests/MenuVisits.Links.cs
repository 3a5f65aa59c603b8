using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

namespace CoOpSpRpG.Tests
{
    // Stops of the start test's tour of the main menu (StartTests.cs): the link buttons.

    /// <summary>
    /// A click on the Extra submenu's Wiki button, made in the menu's own update, starts the wiki's
    /// address through the shell (a stand-in xdg-open, first on PATH, records it) and logs no crash.
    /// </summary>
    public class A4_WikiLinkVisit : MenuVisit
    {
        /// <summary>Runs its step once, from the menu's update of its popups.</summary>
        class Step : GuiElement
        {
            public Action step;
            public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState)
            {
                Action run = step;
                step = null;
                run?.Invoke();
            }
        }

        readonly string folder = Path.Combine(Path.GetTempPath(), "xdg-open-" + Guid.NewGuid().ToString("N"));
        string recorded, path;
        List<GuiElement> popups;
        Step click;

        static T field<T>(RootMenuRev2 menu, string name)
        {
            return (T)typeof(RootMenuRev2).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
        }

        public override void open(RootMenuRev2 menu)
        {
            Directory.CreateDirectory(folder);
            recorded = Path.Combine(folder, "url");
            string opener = Path.Combine(folder, "xdg-open");
            File.WriteAllText(opener, "#!/bin/sh\nprintf '%s' \"$1\" > \"$0.part\" && mv \"$0.part\" '" + recorded + "'\n");
            File.SetUnixFileMode(opener, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + path);
            GuiElement wiki = field<GuiElement>(menu, "subMenuExtra").elementList.First(e => e.name == "Wiki");
            popups = field<List<GuiElement>>(menu, "popupCanvas");
            click = new Step { step = () => wiki.mouseCheck(wiki.region, MouseAction.leftClick) };
            popups.Add(click);
        }

        static bool crashLogged()
        {
            string logs = Path.Combine(Directory.GetCurrentDirectory(), "logs");
            return Directory.Exists(logs) && Directory.GetFiles(logs).Any(f => File.ReadAllText(f).Contains("actionVisitWiki"));
        }

        public override bool arrived() { return File.Exists(recorded) || crashLogged(); }

        public override void back()
        {
            popups.Remove(click);
            Environment.SetEnvironmentVariable("PATH", path);
            bool crashed = crashLogged();
            string url = File.Exists(recorded) ? File.ReadAllText(recorded) : null;
            Directory.Delete(folder, true);
            Assert.False(crashed, "the Wiki button's click was logged as a crash");
            Assert.Equal("https://wiki.example/Main_Page", url);
        }
    }
}
