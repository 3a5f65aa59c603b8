/*
 * Holds a string hash and guid plus a grid cell and position.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public struct POSData
    {
        public string hash;
        public string guid;
        public Point grid;
        public Vector2 position;
    }
}
