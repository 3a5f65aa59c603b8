/*
 * Snapshot of one ship: enemy and disabled flags plus module states.
 */
using System.Collections.Generic;

namespace CoOpSpRpG.Ai {
    public class ShipState
    {
        public bool enemy;
        public bool disabled;
        public Ship ship;
        public List<ModState> mods;
    }
}
