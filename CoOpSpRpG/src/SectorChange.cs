/*
 * Declares a callback receiving the old and new grid Points.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public delegate void SectorChange(Point oldGrid, Point newGrid);
}
