using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace CoOpSpRpG.Tests
{
    // Stops of the start test's tour of the main menu (StartTests.cs): the link buttons.

    /// <summary>
    /// A click on the Extra submenu's Wiki button starts the wiki's address through the shell (a
    /// stand-in xdg-open, first on PATH, records it); the click throws nothing.
    /// </summary>
    public class A4_WikiLinkVisit : MenuVisit
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "xdg-open-" + Guid.NewGuid().ToString("N"));
        string recorded, path;

        public override void open(RootMenuRev2 menu)
        {
            Directory.CreateDirectory(folder);
            recorded = Path.Combine(folder, "url");
            string opener = Path.Combine(folder, "xdg-open");
            File.WriteAllText(opener, "#!/bin/sh\nprintf '%s' \"$1\" > \"$0.part\" && mv \"$0.part\" '" + recorded + "'\n");
            File.SetUnixFileMode(opener, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + path);
            GuiElement extra = (GuiElement)typeof(RootMenuRev2).GetField("subMenuExtra", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
            GuiElement wiki = extra.elementList.First(e => e.name == "Wiki");
            wiki.mouseCheck(wiki.region, MouseAction.leftClick);
        }

        public override bool arrived() { return File.Exists(recorded); }

        public override void back()
        {
            Environment.SetEnvironmentVariable("PATH", path);
            string url = File.ReadAllText(recorded);
            Directory.Delete(folder, true);
            Assert.Equal("https://wiki.example/Main_Page", url);
        }
    }
}
