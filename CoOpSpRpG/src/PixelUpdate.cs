/*
 * Holds a start index, isTop and isDamage flags, and a byte value.
 */
namespace CoOpSpRpG
{
    public struct PixelUpdate
    {
        public uint startIndex;
        public bool isTop;
        public bool isDamage;
        public byte val;
    }
}
