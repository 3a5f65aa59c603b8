/*
 * Switches the interface to a named screen when a crew member activates this module. activate
 * copies modString into the static stringData, leaving the previous value when modString is null,
 * then pushes the screen and fires the room event. setActiveTiles makes each non-blocking tile a
 * trigger for this module.
 */
namespace CoOpSpRpG
{
    using Microsoft.Xna.Framework;

    /** When interacted with transports the user to a different screen in interface control. */
    public class ScreenAccess : Module, Activateable
    {
        public string screen;
        public string modString;
        /// <summary>
        /// Static, so one value is shared by every instance and holds until the next activation
        /// with a non-null modString.
        /// </summary>
        public static string stringData;
        public string announcement = "";

        public ScreenAccess(ModTile[] list) : base(list) 
        {
            this.type = ModuleType.screen_access;
            this.active = true;
        }

        public ScreenAccess() 
        {
            this.type = ModuleType.screen_access;
            this.active = true;
        }

        public void activate(Crew crew, MicroCosm cosm, Vector2 target)
        {
            if (this.modString != null)
            {
                ScreenAccess.stringData = this.modString;
            }
            SCREEN_MANAGER.push_screen(this.screen);
            EVENTS.activateScreenRoom(this.screen);
        }

        public string getTip()
        {
            return this.announcement;
        }

        public void trip(ShipActor crew, MicroCosm cosm)
        {
        }

        public void setActiveTiles(MicroCosm cosm)
        {
            foreach (ModTile t in this.tiles)
            {
                if (!t.blocking)
                {
                    t.setTrigger(this);
                }
            }
        }
    }
}
