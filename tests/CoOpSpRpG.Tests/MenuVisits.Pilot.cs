using System.Collections.Generic;
using System.Reflection;
using Xunit;

namespace CoOpSpRpG.Tests
{
    // The first stop of the start test's tour (StartTests.cs): the profile window that covers the
    // main menu at the start.

    /// <summary>
    /// The profile window's Create New Profile opens its name dialog, whose Accept and Cancel lie
    /// inside it; Accept makes the pilot, whose entry holds its Select and Delete; Select chooses
    /// the pilot and closes the window.
    /// </summary>
    public class A0_PilotVisit : MenuVisit
    {
        const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
        const string pilot = "Window Pilot";
        object widget;
        GuiElement dialog;

        public override void open(RootMenuRev2 menu)
        {
            CHARACTER_DATA.deleteCharacter(pilot);
            widget = typeof(RootMenuRev2).GetField("widgetProfile", hidden).GetValue(menu);
            dialog = ((List<GuiElement>)widget.GetType().GetField("baseCanvas", hidden).GetValue(widget))[1];
            call("OpenNewProfil", null);
        }

        public override bool arrived() { return dialog.alphaMultiplier == 1 && !dialog.animateRegion; }

        void call(string method, GuiElement sender)
        {
            widget.GetType().GetMethod(method, hidden).Invoke(widget, new object[] { sender });
        }

        static void inside(GuiElement outer)
        {
            foreach (GuiElement element in A3_SettingsPopupVisit.controls(outer))
                if (element is BasicButton)
                    Assert.True(outer.region.Contains(element.region), element.name + " at " + element.region + " lies outside " + outer.region);
        }

        public override void back()
        {
            inside(dialog);
            ((List<GuiElement>)widget.GetType().GetField("inputFieldList", hidden).GetValue(widget))[0].inputFieldValue = pilot;
            call("CreateNewProfile", null);
            ScrollCanvas list = (ScrollCanvas)widget.GetType().GetField("scrollCanvas", hidden).GetValue(widget);
            ProfileEntry entry = (ProfileEntry)list.elementList.Find(e => e.name == pilot);
            inside(entry);
            entry.SelectClick(null);
            Assert.False((bool)widget.GetType().GetField("active").GetValue(widget));
            Assert.Equal(pilot, CHARACTER_DATA.selected);
            base.back();
        }
    }
}
