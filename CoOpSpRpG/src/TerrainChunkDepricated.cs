/*
 * Holds a start index and bounding Rectangle for one terrain chunk.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public struct TerrainChunkDepricated
    {
        public int startIndex;
        public Rectangle bBox;
    }

}
