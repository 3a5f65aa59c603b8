/*
 * Holds a ping's type, id, grid cell, spot, faction and ushort chat IDs.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace CoOpSpRpG
{
    public struct Ping
    {
        public byte type;
        public ulong id;
        public Point grid;
        public Vector2 spot;
        public ulong faction;
        public List<ushort> chatIDs;
    }
}
