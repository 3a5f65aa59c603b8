/*
 * Collects a player's saved name, ship bytes, ids, location and EVA flag; found is false by
 * default.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public struct PlayerSaveInfo
    {
        public bool found;
        public string name;
        public byte[] ship;
        public ulong id;
        public byte crewId;
        public Point grid;
        public Vector2 position;
        public Vector2 crewPosition;
        public bool eva;
    }
}
