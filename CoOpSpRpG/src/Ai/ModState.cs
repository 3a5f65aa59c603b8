/*
 * Snapshot of one module: whether it functions, plus its tiles' states.
 */
using System.Collections.Generic;

namespace CoOpSpRpG.Ai {
    public class ModState
    {
        public bool functioning;
        public Module mod;

        public List<TileState> tiles;
    }
}
