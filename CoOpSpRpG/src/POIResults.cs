/*
 * Pairs a grid cell with lists of POEIcon and CargoPod values.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using WaywardExtensions;

namespace CoOpSpRpG
{
    public struct POIResults
    {
        public Point grid;
        public List<POEIcon> icons;
        public List<CargoPod> cargoPods;
    }
}
