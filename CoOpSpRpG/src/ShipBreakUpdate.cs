/*
 * Data record for one ship break. The constructor sizes whichTiles to one flag per cell of a width
 * by height grid, for example 12 flags for 4 by 3.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class ShipBreakUpdate
    {
        public ulong parentId, sid;

        public int startIndex;
        public ushort width, height;
        public float addRotation;
        public TurretType[] turrets;

        public Vector2 addVelocity;

        public bool[] whichTiles;
        public Crew[] crew;

        public Ship shipReference;
        
        public ShipBreakUpdate(ushort widthparam,ushort heightparam)
        {
            width = widthparam;
            height = heightparam;
            whichTiles = new bool[width * height];
        }
    }
}
