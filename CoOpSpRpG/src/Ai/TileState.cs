/*
 * Snapshot of one tile: its index, damage flag and claiming crew.
 */
namespace CoOpSpRpG.Ai {
    public class TileState
    {
        public int index;
        public bool damaged;
        public Crew claimed;
    }
}
